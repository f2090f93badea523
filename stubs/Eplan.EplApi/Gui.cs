// Заглушка API Eplan (Eplan.EplApi.Gui и Eplan.EplSDK.WPF): панели инструментов живут в памяти процесса, диалоги только запоминаются.
using global::System;
using global::System.Collections.Generic;

namespace Eplan.EplApi.Gui
{
    public class Toolbar
    {
        public enum ToolBarDockPos { DP_TOP }

        private static readonly Dictionary<string, Dictionary<int, string>> toolbars = new Dictionary<string, Dictionary<int, string>>();

        public bool ExistsToolbar(string name, ref bool exists)
        {
            exists = toolbars.ContainsKey(name);
            return true;
        }

        /// <summary>
        /// Unlike Eplan, this stub ignores row, column and hidden, and keeps toolbars only in a
        /// static in-memory dictionary.
        /// </summary>
        public bool CreateCustomToolbar(string name, ToolBarDockPos dockPos, int row, int column, bool hidden)
        {
            toolbars[name] = new Dictionary<int, string>();
            Console.WriteLine($"Панель инструментов {name} создана ({dockPos})");
            return true;
        }

        public bool AddButton(string toolbar, int position, string action, string bitmapPath, string tooltip)
        {
            toolbars[toolbar][position] = action;
            Console.WriteLine($"Панель инструментов {toolbar}: кнопка {position} \"{tooltip}\" -> {action} ({bitmapPath})");
            return true;
        }

        public bool RemoveButton(string toolbar, int position)
        {
            Console.WriteLine($"Панель инструментов {toolbar}: кнопка {position} удалена");
            return toolbars.TryGetValue(toolbar, out var buttons) && buttons.Remove(position);
        }

        public bool RemoveCustomToolbar(string name)
        {
            Console.WriteLine($"Панель инструментов {name} удалена");
            return toolbars.Remove(name);
        }
    }

    public enum DialogDockingOptions { AllowMoveAll }

    public class DialogBarFactory
    {
        /// <summary>
        /// This stub only prints: id is ignored and no dialog bar is registered, unlike Eplan's
        /// factory.
        /// </summary>
        public DialogBarFactory(string name, Type dialogType, DialogDockingOptions options, int id)
        {
            Console.WriteLine($"Панель {name} зарегистрирована: {dialogType.FullName} ({options})");
        }
    }
}

namespace Eplan.EplSDK.WPF.Interfaces
{
    public interface IDialogComponent { }

    public interface IElementStateCollection
    {
        void Load(string name);
    }

    public interface IDialog
    {
        string Caption { get; set; }
        bool IsTabsheet { get; set; }
        int UniqueBarID { get; set; }
        IDialogComponent Component { get; set; }
        object Context { get; set; }
        DialogServices.IDialogStateManager DialogStateManager { get; set; }
        IElementStateCollection ElementStateCollection { get; set; }
        void init();
        bool isValid();
        void reload();
        void save();
        void close();
    }
}

namespace Eplan.EplSDK.WPF.Interfaces.DialogServices
{
    public interface IDialogStateManager { }
}

namespace Eplan.EplSDK.WPF.Controls.Persistency
{
    public class ElementStateCollection : Interfaces.IElementStateCollection
    {
        public string Name { get; private set; }

        /// <summary>
        /// Only the name is stored; no saved element states are loaded, unlike the Eplan SDK class.
        /// </summary>
        public void Load(string name) => Name = name;
    }
}
