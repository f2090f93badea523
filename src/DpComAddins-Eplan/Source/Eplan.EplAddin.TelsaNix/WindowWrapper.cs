using System;
using System.Windows.Forms;

namespace Eplan.EplAddin.TelsaNix
{
    /// <summary>
    /// Вспомогательный класс для работы с диалогами WPF в WinForms
    /// </summary>
    public class WindowWrapper : IWin32Window
    {
        private IntPtr _hwnd;

        public WindowWrapper(IntPtr handle)
        {
            _hwnd = handle;
        }

        public IntPtr Handle => _hwnd;
    }
}
