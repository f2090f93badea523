/*
 * Tests AddinModule against the Eplan stubs: OnBeforeInit copying add-in DLLs into the shadow-copy
 * folder, OnRegister and OnUnregister adding and removing the A-Core toolbar, version-specific
 * console notices, and the filtering of thread exceptions. The tests share process-wide state: the
 * EPLAN_DATA and EPLAN_VERSION variables read by the stubs, Console.Out swapped by ConsoleOutput,
 * and the handler that OnBeforeInit installs. A test that leaves EPLAN_VERSION unset gets the
 * stub's default of 2.9.0.0.
 */
using Eplan.EplApi.DataModel;
using Eplan.EplApi.Gui;
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Xunit;

// OnBeforeInit перехватывает исключения всего процесса, а тесты читают консоль
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Eplan.EplAddin.TelsaNix.Tests
{
    public class AddinModuleTests
    {
        /// <summary>
        /// Each call gives a new, empty folder named by a 32-digit GUID under the temp
        /// TelsaNixTests folder; RuleInterpreterDefaultTests uses it too.
        /// </summary>
        internal static string NewFolder()
        {
            string path = Path.Combine(Path.GetTempPath(), "TelsaNixTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// The finally block puts the previous writer back even when the action throws, so later
        /// tests never write into this StringWriter.
        /// </summary>
        private static string ConsoleOutput(Action action)
        {
            var output = new StringWriter();
            var old = Console.Out;
            Console.SetOut(output);
            try { action(); } finally { Console.SetOut(old); }
            return output.ToString();
        }

        [Fact]
        public void OnBeforeInit_CopiesAddinDllsIntoShadowFolder()
        {
            // Папку теневых копий создаёт Eplan
            string shadowDir = new FileInfo(Application.UserAppDataPath).Directory.Parent.Parent.FullName + "\\EPLAN\\ShadowCopyAssemblies\\" + Process.GetCurrentProcess().Id;
            // The path above is built the same way as in the host stub: for a UserAppDataPath
            // ending in Roaming\Co\Prod\1.0, Directory gives Roaming\Co\Prod and the two Parent
            // steps give Roaming, so the folder is Roaming\EPLAN\ShadowCopyAssemblies\<process
            // id>.
            Directory.CreateDirectory(shadowDir);
            string addinDir = NewFolder();
            // A random name with an upper-case .DLL extension; each file below holds its own name,
            // so the content check proves this exact file was copied.
            string helper = Guid.NewGuid().ToString("N") + ".DLL";
            foreach (var name in new[] { "Eplan.EplAddin.TelsaNix.dll", helper, "Eplan.EplAddin.Calculation04.dll", "appsetting.json" })
                File.WriteAllText(Path.Combine(addinDir, name), name);
            try
            {
                new AddinModule().OnBeforeInit(Path.Combine(addinDir, "Eplan.EplAddin.TelsaNix.dll"));

                Assert.Equal(helper, File.ReadAllText(Path.Combine(shadowDir, helper)));
                Assert.True(File.Exists(Path.Combine(shadowDir, "Eplan.EplAddin.TelsaNix.dll")));
                Assert.False(File.Exists(Path.Combine(shadowDir, "Eplan.EplAddin.Calculation04.dll")));
                Assert.False(File.Exists(Path.Combine(shadowDir, "appsetting.json")));
            }
            finally
            {
                Directory.Delete(shadowDir, true);
            }
        }

        [Fact]
        public void OnRegister_Eplan2x_CreatesToolbarWithBitmap_OnUnregisterRemovesIt()
        {
            // Points the stub's PathInfo at a fresh folder, so the bitmap read below can only come
            // from this OnRegister call.
            Environment.SetEnvironmentVariable("EPLAN_DATA", NewFolder());
            var addin = new AddinModule();
            bool loadOnStart = false;
            bool exists = false;

            Assert.True(addin.OnRegister(ref loadOnStart));
            new Toolbar().ExistsToolbar("A-Core", ref exists);
            Assert.True(exists);
            byte[] bitmap = File.ReadAllBytes(new PathInfo().Images + "\\DP\\a-core.bmp");
            // BM is the two-byte signature that opens every BMP file.
            Assert.Equal("BM", Encoding.ASCII.GetString(bitmap, 0, 2));

            Assert.True(addin.OnUnregister());
            new Toolbar().ExistsToolbar("A-Core", ref exists);
            Assert.False(exists);
        }

        [Fact]
        public void Build1756_AsksToAssignActionByHand()
        {
            // For this version string the test expects console notices that DataPortalAction must
            // be assigned and unassigned by hand; the finally block unsets it again.
            Environment.SetEnvironmentVariable("EPLAN_VERSION", "2022.0.3.1756");
            try
            {
                var addin = new AddinModule();
                bool loadOnStart = false;
                Assert.Contains("DataPortalAction необходимо назначить вручную", ConsoleOutput(() => addin.OnRegister(ref loadOnStart)));
                Assert.Contains("DataPortalAction необходимо отвязать вручную", ConsoleOutput(() => addin.OnUnregister()));
            }
            finally
            {
                Environment.SetEnvironmentVariable("EPLAN_VERSION", null);
            }
        }

        /// <summary>
        /// Returns the exception the action really throws, so it carries a stack trace and, for the
        /// JSON case, whatever type Newtonsoft raises; an action that throws nothing is itself an
        /// error.
        /// </summary>
        private static Exception Thrown(Action action)
        {
            try { action(); } catch (Exception ex) { return ex; }
            throw new InvalidOperationException("Исключения не было");
        }

        [Fact]
        public void H_FixMessage_DropsKnownMessages_PassesOthersToSystemMessages()
        {
            new AddinModule().OnBeforeInit(Path.Combine(NewFolder(), "Eplan.EplAddin.TelsaNix.dll"));
            var known = Thrown(() => throw new TimeoutException("Время ожидания операции истекло."));
            var json = Thrown(() => Newtonsoft.Json.JsonConvert.DeserializeObject<int>("{"));
            var other = Thrown(() => throw new InvalidOperationException("Неизвестная ошибка"));

            Assert.Equal("", ConsoleOutput(() => Application.OnThreadException(known)));
            Assert.Equal("", ConsoleOutput(() => Application.OnThreadException(json)));
            Assert.Contains("Системное сообщение: Сообщение:\nНеизвестная ошибка", ConsoleOutput(() => Application.OnThreadException(other)));
        }
    }
}
