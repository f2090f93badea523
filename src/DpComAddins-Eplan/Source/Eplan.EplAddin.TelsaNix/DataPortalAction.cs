/*
 * Provides the host action named DataPortalAction, which the ribbon command and the toolbar button
 * run, and opens the portal window modally.
 */
using Eplan.EplApi.ApplicationFramework;
using System.Windows.Forms;
using System.Windows.Threading;

namespace Eplan.EplAddin.TelsaNix
{
    class DataPortalAction : IEplAction
    {
        public DataPortalAction() { }
        public bool OnRegister(ref string Name, ref int Ordinal)
        {
            Name = "DataPortalAction";
            Ordinal = 30;
            return true;
        }
        public bool Execute(ActionCallingContext oActionCallingContext)
        {
            // The host main window handle becomes the dialog's owner, so ShowDialog blocks it
            // until the window closes.
            var windowWrapper = new WindowWrapper(System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle); //Возвращает дескриптор приложения Eplan
            var FRM = new FrmMainWPF(windowWrapper.Handle);
            FRM.ShowDialog();
            return true;
        }
        public void GetActionProperties(ref ActionProperties actionProperties) { }
    }
}
