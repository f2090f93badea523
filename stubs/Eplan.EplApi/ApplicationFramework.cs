// Заглушка API Eplan (Eplan.EplApi.ApplicationFramework): Eplan здесь нет, только то, что вызывает аддин.
using global::System;
using global::System.Collections.Generic;
using global::System.Xml;

namespace Eplan.EplApi.ApplicationFramework
{
    public interface IEplAddIn
    {
        bool OnRegister(ref bool bLoadOnStart);
        bool OnUnregister();
        bool OnInit();
        bool OnInitGui();
        bool OnExit();
    }

    public interface IEplAddInShadowCopy
    {
        void OnBeforeInit(string strOriginalAssemblyPath);
    }

    public interface IEplAction
    {
        bool OnRegister(ref string Name, ref int Ordinal);
        bool Execute(ActionCallingContext oActionCallingContext);
        void GetActionProperties(ref ActionProperties actionProperties);
    }

    public class ActionProperties { }

    public class ActionCallingContext
    {
        internal readonly Dictionary<string, string> Parameters = new Dictionary<string, string>();

        public void AddParameter(string name, string value) => Parameters[name] = value;
    }

    /// <summary>
    /// Выполняет действие Eplan по имени. Здесь есть только импорт изделий partsmanagementapi.
    /// </summary>
    public class CommandLineInterpreter
    {
        public bool Execute(string actionName, ActionCallingContext context)
        {
            // Unlike Eplan, which runs any registered action, this stub accepts only a
            // partsmanagementapi import with IMPORTFILE set, then just parses the file as XML and
            // prints its root name without importing parts.
            if (actionName != "partsmanagementapi"
                || !context.Parameters.TryGetValue("TYPE", out string type) || type != "IMPORT"
                || !context.Parameters.TryGetValue("IMPORTFILE", out string file))
                return false;
            try
            {
                var document = new XmlDocument();
                document.Load(file);
                Console.WriteLine($"Импорт изделий: {file} ({document.DocumentElement.Name})");
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Импорт изделий: {file} не выполнен. {ex.Message}");
                return false;
            }
        }
    }
}
