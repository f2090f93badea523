/*
 * Hands an XML parts file to Eplan's partsmanagementapi action for import and returns whether the
 * action succeeded.
 */
using Eplan.EplApi.ApplicationFramework;
using System.IO;

namespace Eplan.EplAddin.TelsaNix
{
    /// <summary>
    /// Импорт XML изделия в базу изделий Eplan
    /// </summary>
    public class RuleInterpreterDefault
    {
        public bool Run(FileInfo file)
        {
            ActionCallingContext context = new ActionCallingContext();
            // TYPE set to IMPORT selects import mode, and IMPORTFILE carries the file's absolute
            // path.
            context.AddParameter("TYPE", "IMPORT");
            context.AddParameter("IMPORTFILE", file.FullName);
            return new CommandLineInterpreter().Execute("partsmanagementapi", context);
        }
    }
}
