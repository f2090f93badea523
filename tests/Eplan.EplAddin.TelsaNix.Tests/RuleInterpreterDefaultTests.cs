/*
 * Checks that RuleInterpreterDefault.Run returns true for a minimal part XML file in a fresh
 * folder and false for a file that does not exist.
 */
using System.IO;
using Xunit;

namespace Eplan.EplAddin.TelsaNix.Tests
{
    public class RuleInterpreterDefaultTests
    {
        [Fact]
        public void Run_ImportsPartXml_FailsOnMissingFile()
        {
            string folder = AddinModuleTests.NewFolder();
            var part = new FileInfo(Path.Combine(folder, "part.xml"));
            File.WriteAllText(part.FullName, "<EplanPxfRoot><O76 P22001=\"TN.001\" /></EplanPxfRoot>");

            Assert.True(new RuleInterpreterDefault().Run(part));
            Assert.False(new RuleInterpreterDefault().Run(new FileInfo(Path.Combine(folder, "missing.xml"))));
        }
    }
}
