using System.IO;
using System.Reflection;

namespace AlroVo.Helpers
{
    internal static class ProgramHelper
    {
        /// <summary>The program's version in four parts, such as "1.0.0.0".</summary>
        public static string CurrentVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        /// <summary>The folder that holds the program's exe.</summary>
        public static string GetProgramPath()
        {
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }
    }
}
