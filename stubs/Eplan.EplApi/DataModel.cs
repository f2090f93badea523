// Заглушка API Eplan (Eplan.EplApi.DataModel и Eplan.EplApi.System): папки и версия Eplan берутся из переменных окружения.
using global::System;
using global::System.IO;

namespace Eplan.EplApi.DataModel
{
    public class PathInfo
    {
        private static string Data => Environment.GetEnvironmentVariable("EPLAN_DATA") ?? Path.Combine(Path.GetTempPath(), "EPLAN");
        public string Documents => Path.Combine(Data, "Documents");
        public string Images => Path.Combine(Data, "Images");
        public string Macros => Path.Combine(Data, "Macros");
    }
}

namespace Eplan.EplApi.System
{
    public class EplApplication
    {
        public string Version => global::System.Environment.GetEnvironmentVariable("EPLAN_VERSION") ?? "2.9.0.0";
    }
}
