using System.Diagnostics;

namespace DataModels.Entities
{
    internal static class Document
    {
        /// <summary>
        /// Opens the file manager with the file selected.
        /// </summary>
        public static void OpenExplorerFileLocation(string path)
        {
            // Not through the shell, so explorer.exe is found on the path wherever it runs.
            Process.Start(new ProcessStartInfo("explorer.exe", "/select,\"" + path + "\"") { UseShellExecute = false });
        }
    }
}
