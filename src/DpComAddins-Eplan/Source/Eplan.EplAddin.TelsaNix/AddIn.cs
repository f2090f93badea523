/*
 * Hooks the add-in into the EPLAN host. Before loading, it copies the add-in's DLLs into a
 * per-process shadow folder and attaches three global exception hooks. At GUI start it registers a
 * dockable MainUserControl, and on register or unregister it adds or removes an "A-Core" entry
 * that runs DataPortalAction. The host version string decides how: ribbon objects reached by
 * reflection, a classic toolbar, or only a notice for a build containing 1756. All three exception
 * hooks feed H_FixMessage, which drops known messages and logs the rest.
 */
using Eplan.EplAddin.TelsaNix.Properties;
using Eplan.EplApi.Base;

using Eplan.EplApi.DataModel;
using Eplan.EplApi.Gui;
using Eplan.EplApi.System;
using Eplan.EplSDK.WPF;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Windows.Forms;

namespace Eplan.EplAddin.TelsaNix
{
    public class AddinModule : Eplan.EplApi.ApplicationFramework.IEplAddIn, Eplan.EplApi.ApplicationFramework.IEplAddInShadowCopy
    {
        /// <summary>
        /// Re-entrancy guard shared by all threads. While one first-chance report runs, any
        /// exception raised meanwhile, on this or another thread, is ignored. This stops exceptions
        /// thrown inside H_FixMessage from re-entering the handler.
        /// </summary>
        private static volatile bool _insideFirstChanceExceptionHandler = false;
        #region Загрузка
        /// <summary>
        /// Per-user WebView folder under the EPLAN documents path; FrmMainWPF builds the same paths
        /// from its own fields.
        /// </summary>
        public static readonly string webViewFolder = new Eplan.EplApi.DataModel.PathInfo().Documents + $"\\DP\\";
        public static readonly string downLoadFolderPath = webViewFolder + "\\Download";
        /// <summary>
        /// Set in OnBeforeInit and read by FrmMainWPF.OnLoad to find appsetting.json beside the
        /// original DLL, so it stays null until OnBeforeInit has run.
        /// </summary>
        public static string strOriginalAssemblyPath;
        /// <summary>
        /// Called by the host with the DLL's original location before the shadow copy is loaded.
        /// </summary>
        public void OnBeforeInit(string _strOriginalAssemblyPath)
        {
            strOriginalAssemblyPath = _strOriginalAssemblyPath;
            FileInfo fileInfo = new FileInfo(_strOriginalAssemblyPath);
            string originalAssemblyFolder = fileInfo.DirectoryName;
            FileInfo userAppDataInfo = new FileInfo(Application.UserAppDataPath);
            // Treating UserAppDataPath as a file and then taking two parents climbs three levels
            // from it. The EPLAN shadow-copy folder is then appended, keyed by the current process
            // id, so each running host gets its own copy folder.
            var shadowDir = userAppDataInfo.Directory.Parent.Parent.FullName + "\\EPLAN\\ShadowCopyAssemblies\\" + Process.GetCurrentProcess().Id;

            string[] extensions = new[] { ".dll" };

            // Takes every .dll in the original folder, comparing the extension without case,
            // except the Calculation04 assembly. Each one is paired with a same-named target in
            // the shadow folder.
            var copies = from file in Directory.EnumerateFiles(originalAssemblyFolder)
                         where extensions.Contains(Path.GetExtension(file), StringComparer.InvariantCultureIgnoreCase) && !file.Contains(@"Eplan.EplAddin.Calculation04.dll")
                         select new { Source = file, Destination = Path.Combine(shadowDir, Path.GetFileName(file)) };


            foreach (var copy in copies)
            {
                // Existing targets are left alone, so a second call in the same process neither
                // overwrites nor fails on files already copied.
                if (!File.Exists(copy.Destination))
                {
                    File.Copy(copy.Source, copy.Destination);
                }
            }

            // FirstChanceException fires for every thrown exception, even ones caught later, so
            // handled exceptions anywhere in the process also reach H_FixMessage. The hooks are
            // attached after the copy, so copy errors are not routed there.
            AppDomain.CurrentDomain.FirstChanceException += FirstChanceException;
            Application.ThreadException += new ThreadExceptionEventHandler(Application_ThreadException);
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
        }

        private static void FirstChanceException(object sender, FirstChanceExceptionEventArgs e)
        {
            if (_insideFirstChanceExceptionHandler)
                return;

            _insideFirstChanceExceptionHandler = true;
            try
            {
                H_FixMessage(e.Exception);
            }
            catch (Exception ex)
            {
                // If reporting itself fails, the failure text is shown in a plain OK dialog
                // instead.
                new Decider().Decide(EnumDecisionType.eOkDecision, ex.Message, "Внимание!", EnumDecisionReturn.eOK, EnumDecisionReturn.eOK);
            }
            finally
            {
                // Cleared in finally so a failed report does not leave every later first-chance
                // exception muted.
                _insideFirstChanceExceptionHandler = false;
            }
        }
        private static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            H_FixMessage(e.Exception);
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            H_FixMessage(e.ExceptionObject as Exception);
        }

        public bool OnExit()
        {
            return true;
        }

        public bool OnInit()
        {
            return true;
        }

        public bool OnInitGui()
        {
            // Registers MainUserControl as a dockable dialog bar that may be moved freely; the
            // returned factory object is not stored.
            DialogBarFactory dialogBarFactory =
            new DialogBarFactory("MainUserControl", typeof(MainUserControl), DialogDockingOptions.AllowMoveAll, 0);
            return true;
        }

        /// <summary>
        /// Регистация аддина
        /// </summary>
        public bool OnRegister(ref bool bLoadOnStart)
        {

            // The length of the first dot-separated segment of the version selects the UI. Four
            // characters take the ribbon path and one character the toolbar path. Any other length
            // registers nothing, and the method returns true on every path.
            var version = new EplApplication().Version;
            if (version.Split('.')[0].Length == 4)
            {
                if (!version.Contains("1756"))
                {
                    try
                    {
                        // Ribbon types are reached by reflection on an already loaded assembly
                        // matched by full name. If the assembly or any member is missing, a null
                        // dereference throws, the empty catch swallows it, and the method still
                        // returns true.
                        Assembly gui = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(asmbl => asmbl.FullName == "Eplan.EplApi.Guiu, Version=1.0.0.0, Culture=neutral, PublicKeyToken=57aaa27e22f7b107");
                        var ribbonBarType = gui.GetType("Eplan.EplApi.Gui.RibbonBar");
                        var ribbonBar = Activator.CreateInstance(ribbonBarType);
                        var getTabMethodInfo = ribbonBarType.GetMethod("GetTab", new System.Type[] { typeof(string) });
                        var addTabMethodInfo = ribbonBarType.GetMethod("AddTab", new System.Type[] { typeof(string) });
                        // Get-or-add: an existing "A-Core" tab is reused, otherwise one is added,
                        // so repeated registration creates no duplicate. The "Продукты" group
                        // below follows the same rule.
                        var tab = getTabMethodInfo.Invoke(ribbonBar, new object[] { "A-Core" }) ??
                                  addTabMethodInfo.Invoke(ribbonBar, new object[] { "A-Core" });

                        var ribbonTabType = gui.GetType("Eplan.EplApi.Gui.RibbonTab");
                        var getCommandGroupMethodInfo = ribbonTabType.GetMethod("GetCommandGroup", new System.Type[] { typeof(string) });
                        var addCommandGroupMethodInfo = ribbonTabType.GetMethod("AddCommandGroup", new System.Type[] { typeof(string) });

                        var commandGroup = getCommandGroupMethodInfo.Invoke(tab, new object[] { "Продукты" }) ??
                                           addCommandGroupMethodInfo.Invoke(tab, new object[] { "Продукты" });
                        var ribbonCommandGroupType = gui.GetType("Eplan.EplApi.Gui.RibbonCommandGroup");
                        var getCommandMethodInfo = ribbonCommandGroupType.GetMethod("GetCommand", new System.Type[] { typeof(string) });

                        var ribbonIconType = gui.GetType("Eplan.EplApi.Gui.RibbonIcon");
                        // When the host has a RibbonIcon type, an existing icon with identical
                        // SvgContent is reused, otherwise the resource SVG is added once. Without
                        // that type, the command is added through the two-argument AddCommand with
                        // no icon.
                        if (ribbonIconType != null)
                        {
                            var icons = ribbonBarType.GetProperty("Icons").GetValue(ribbonBar);
                            var svgConentPropertyInfo = ribbonIconType.GetProperty("SvgContent");
                            var ribbonIconTypeConstructor = ribbonIconType.GetMethod("RibbonIcon", new System.Type[] { typeof(string) });
                            var list = new List<object>();
                            var addIconMethodInfo = ribbonBarType.GetMethod("AddIcon", new System.Type[] { typeof(string) });
                            object icon = null;
                            foreach (var item in icons as System.Collections.IEnumerable)
                            {
                                if (svgConentPropertyInfo.GetValue(item) != null
                                    && svgConentPropertyInfo.GetValue(item).ToString() == Resources.svgContent)
                                {
                                    list.Add(item);
                                }
                            }
                            // If several icons carry the same SVG, only the first match is used.
                            if (list.Count == 0)
                            {
                                icon = addIconMethodInfo.Invoke(ribbonBar, new object[] { Resources.svgContent });
                            }
                            else
                            {
                                icon = list[0];
                            }
                            var addCommandMethodInf = ribbonCommandGroupType.GetMethod("AddCommand", new System.Type[] { typeof(string), typeof(string), ribbonIconType });
                            // The command is keyed by the name DataPortalAction, the name
                            // DataPortalAction.OnRegister registers. It is added only when the
                            // group does not already hold it.
                            if (getCommandMethodInfo.Invoke(commandGroup,
                                                       new object[] { "DataPortalAction" }) == null)
                            {
                                addCommandMethodInf.Invoke(commandGroup, new object[] { "Портал данных", "DataPortalAction", icon });
                            }
                        }
                        else
                        {
                            var addCommandMethodInf = ribbonCommandGroupType.GetMethod("AddCommand", new System.Type[] { typeof(string), typeof(string) });
                            if (getCommandMethodInfo.Invoke(commandGroup,
                                                       new object[] { "DataPortalAction" }) == null)
                            {
                                addCommandMethodInf.Invoke(commandGroup, new object[] { "Портал данных", "DataPortalAction" });
                            }
                        }

                    }
                    catch (Exception)
                    {

                    }
                }
                else if (version.Contains("1756"))
                {
                    // For a version containing 1756, no ribbon change is attempted and the user is
                    // told to bind the action manually.
                    new Decider().Decide(EnumDecisionType.eOkDecision, "Для сборки Eplan 2022.0.3.1756 операцию DataPortalAction необходимо назначить вручную!", "Внимание", EnumDecisionReturn.eOK, EnumDecisionReturn.eOK);
                }

            }
            else if (version.Split('.')[0].Length == 1)
            {
                Toolbar toolbar = new Toolbar();
                bool isExists = false;
                // ExistsToolbar reports through the ref flag; if the toolbar already exists,
                // nothing is changed, including its button.
                toolbar.ExistsToolbar("A-Core", ref isExists);
                if (!isExists)
                {
                    toolbar.CreateCustomToolbar("A-Core", Toolbar.ToolBarDockPos.DP_TOP, 0, 20, false);

                    // The button needs an image file, so the embedded a_core bitmap is written
                    // once into DP under the EPLAN images path, creating the folder first if
                    // needed.
                    FileInfo destFile = new FileInfo(new PathInfo().Images + "\\DP\\a-core.bmp");
                    if (!destFile.Directory.Exists)
                    {
                        Directory.CreateDirectory(destFile.DirectoryName);
                    }
                    if (!destFile.Exists)
                    {
                        Resources.a_core.Save(destFile.FullName, ImageFormat.Bmp);
                    }

                    // The button at position 0 runs DataPortalAction; OnUnregister removes this
                    // same position before deleting the toolbar.
                    toolbar.AddButton("A-Core", 0, "DataPortalAction", destFile.FullName, "Портал данных");
                }
            }
            return true;
        }
        /// <summary>
        /// Отмена регистрации аддина
        /// </summary>
        public bool OnUnregister()
        {
            // Uses the same version split as OnRegister so removal mirrors registration.
            var version = new EplApplication().Version;
            if (version.Split('.')[0].Length == 4)
            {
                if (!version.Contains("1756"))
                {
                    try
                    {
                        Assembly gui = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(asmbl => asmbl.FullName == "Eplan.EplApi.Guiu, Version=1.0.0.0, Culture=neutral, PublicKeyToken=57aaa27e22f7b107");
                        Type ribbonBarType = gui.GetType("Eplan.EplApi.Gui.RibbonBar");
                        var ribbonBar = Activator.CreateInstance(ribbonBarType);
                        var tabMethodInfo = ribbonBarType.GetMethod("GetTab", new System.Type[] { typeof(string) });
                        var tab = tabMethodInfo.Invoke(ribbonBar, new object[] { "A-Core" });

                        var ribbonTabType = gui.GetType("Eplan.EplApi.Gui.RibbonTab");
                        // Remove is called on the tab itself, so the whole A-Core tab goes, along
                        // with any other groups in it. If GetTab returned null, the invoke throws
                        // and the empty catch swallows it.
                        var removeMethodInfo = ribbonTabType.GetMethod("Remove");
                        removeMethodInfo.Invoke(tab, null);
                    }
                    catch (Exception)
                    {

                    }
                }
                else if (version.Contains("1756"))
                {
                    new Decider().Decide(EnumDecisionType.eOkDecision, "Для сборки Eplan 2022.0.3.1756 операцию DataPortalAction необходимо отвязать вручную!", "Внимание", EnumDecisionReturn.eOK, EnumDecisionReturn.eOK);
                }
            }
            else if (version.Split('.')[0].Length == 1)
            {
                Toolbar toolbar = new Toolbar();
                toolbar.RemoveButton("A-Core", 0);
                toolbar.RemoveCustomToolbar("A-Core");
            }
            return true;
        }
        #endregion
        #region Перехват ошибок DOTNET

        public static void H_FixMessage(Exception exc)
        {
            // The report holds the message, source and target method; inner exceptions are not
            // included.
            string fixMessage = String.Format("Сообщение:\n{0}\nИсточник исключения:\n{1}\nМетод, вызвавший исключение:\n{2}", exc.Message, exc.Source, exc.TargetSite);
            // Messages that are never reported. The final check compares whole messages for
            // equality, not substrings, so a message with other wording or line breaks is still
            // reported.
            List<string> lString = new List<string>() {
                    "Недействительный ид. номер. Возможно, этот объект уже удален.",
                    "Путь содержит недопустимые знаки.",
                    "Отменена задача.",
                    "Время ожидания операции истекло.",
                    "Недействительный ид. номер. Возможно, этот объект уже удален.",
                    "Удаленный сервер возвратил ошибку: (404) Не найден.",
                    "Неподдерживаемая культура.\\r\\nИмя параметра: name\\r\\nimages - недопустимый идентификатор культуры.",
                    "Невозможно задать логические свойства для функции без точек подключения.",
                    "Удостоверение приложения не задано.",
                    "Доступ к ликвидированному объекту невозможен.\r\nИмя объекта: \"System.Net.TlsStream\".",
                    "Вызванный член не поддерживается в динамической сборке.",
                    "Browser has been disposed\r\nObject name: 'browser'.",
                    "Browser has been disposed\r\nИмя объекта: \"browser\".",
                    "Browser has been disposed Object name: 'browser'.",
                    "The invoked member is not supported in a dynamic assembly.",};
            // These checks widen the filter by appending the current message to the list, so the
            // final equality test suppresses it. For example, a message containing HRESULT:
            // 0x800700E8 is added, Contains then finds it, and no BaseException is raised.
            if (exc.Message.Contains("Класс не зарегистрирован") && !lString.Contains(exc.Message))
                lString.Add(exc.Message);
            if (exc.Source.Contains("Newtonsoft") && !lString.Contains(exc.Message))
                lString.Add(exc.Message);
            if (exc.Message.Contains("HRESULT: 0x800700E8"))
                lString.Add(exc.Message);
            if (exc.Message.Contains("HRESULT: 0xFFFF8300"))
                lString.Add(exc.Message);
            if (!lString.Contains(exc.Message))
            {
                BaseException baseException = new BaseException(fixMessage, MessageLevel.MLOK);
                baseException.FixMessage();
            }
        }
        #endregion
    }
}
