// Хост-заглушка вместо Eplan: загружает аддин и вызывает его так, как это делает Eplan при запуске.
// Запуск: Eplan.EplApi.exe <путь к Eplan.EplAddin.*.dll> [действие ...] [--unregister]
using Eplan.EplApi.ApplicationFramework;
using global::System;
using global::System.Diagnostics;
using global::System.IO;
using global::System.Linq;
using global::System.Reflection;
using global::System.Windows.Forms;

namespace Eplan.EplApi.Host
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("Использование: Eplan.EplApi.exe <путь к Eplan.EplAddin.*.dll> [действие ...] [--unregister]");
                return 1;
            }
            string addinPath = Path.GetFullPath(args[0]);

            // Папка теневых копий Eplan: %appdata%\EPLAN\ShadowCopyAssemblies\<ид. процесса>
            var shadowDir = new FileInfo(Application.UserAppDataPath).Directory.Parent.Parent.FullName + "\\EPLAN\\ShadowCopyAssemblies\\" + Process.GetCurrentProcess().Id;
            Directory.CreateDirectory(shadowDir);

            // Как Eplan: зависимости аддина берутся из его папки, какая бы версия ни была запрошена
            AppDomain.CurrentDomain.AssemblyResolve += (sender, e) =>
            {
                string file = Path.Combine(Path.GetDirectoryName(addinPath), new AssemblyName(e.Name).Name + ".dll");
                return File.Exists(file) ? Assembly.LoadFrom(file) : null;
            };
            Assembly assembly = Assembly.LoadFrom(addinPath);
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                types = ex.Types.Where(t => t != null).ToArray();
            }
            var addin = (IEplAddIn)Activator.CreateInstance(types.First(Implements<IEplAddIn>));

            if (addin is IEplAddInShadowCopy shadowCopy)
                Step("OnBeforeInit", () => { shadowCopy.OnBeforeInit(addinPath); return true; });
            bool loadOnStart = true;
            // The loadOnStart value that OnRegister sets is never read here, and OnInit and
            // OnInitGui always run, whereas Eplan uses it to decide whether to load the add-in at
            // each start.
            Step("OnRegister", () => addin.OnRegister(ref loadOnStart));
            Step("OnInit", addin.OnInit);
            Step("OnInitGui", addin.OnInitGui);

            var actions = new global::System.Collections.Generic.Dictionary<string, IEplAction>();
            foreach (Type type in types.Where(Implements<IEplAction>))
            {
                var action = (IEplAction)Activator.CreateInstance(type);
                string name = type.Name;
                int ordinal = 0;
                if (Step("Регистрация действия " + type.Name, () => action.OnRegister(ref name, ref ordinal)))
                    actions[name] = action;
            }

            foreach (string name in args.Skip(1).Where(a => a != "--unregister"))
            {
                if (actions.TryGetValue(name, out var action))
                    Step("Действие " + name, () => action.Execute(new ActionCallingContext()));
                else
                    Console.WriteLine($"Действие {name} не найдено");
            }

            Step("OnExit", addin.OnExit);
            if (args.Contains("--unregister"))
                Step("OnUnregister", addin.OnUnregister);
            return 0;
        }

        // Классы WPF без PresentationFramework не загружаются: такие типы пропускаются
        private static bool Implements<T>(Type type)
        {
            try
            {
                return typeof(T).IsAssignableFrom(type) && !type.IsAbstract;
            }
            catch (TypeLoadException)
            {
                return false;
            }
        }

        private static bool Step(string name, Func<bool> step)
        {
            try
            {
                bool result = step();
                Console.WriteLine($"{name}: {result}");
                return result;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"{name}: ошибка. {ex.Message}");
                return false;
            }
        }
    }
}
