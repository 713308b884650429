using System;
using Microsoft.Win32;

namespace AlroVo.Helpers
{
    internal static class RegistryHelper
    {
        /// <summary>
        /// The Windows major version the registry reports (10 on Windows 10 and 11); 0 when the
        /// value is absent or cannot be read.
        /// </summary>
        public static uint WinMajorVersion
        {
            get
            {
                try
                {
                    using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"))
                    {
                        object value = key != null ? key.GetValue("CurrentMajorVersionNumber") : null;
                        return value != null ? Convert.ToUInt32(value) : 0;
                    }
                }
                catch
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// The ProgId the user chose to open .pdf files with; empty when there is no choice.
        /// </summary>
        public static string GetCurrentDefaultViewer()
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Explorer\FileExts\.pdf\UserChoice"))
                {
                    return key != null ? key.GetValue("ProgId") as string ?? "" : "";
                }
            }
            catch
            {
                return "";
            }
        }
    }
}
