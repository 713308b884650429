/*
 * Small Windows helpers: the OS major version read through RegistryHelper, a test whether a point
 * lies inside any screen's working area, and a WMI lookup of a process's command line. The methods
 * share no state and can be called in any order.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using System.Text;
using System.Management;

namespace AlroVo.Helpers
{
    internal static class WindowsHelper
    {
        /// <summary>
        /// retunerer WindowsVersionen ved brug RegistryHelperen
        /// </summary>
        /// <returns>WindowsVersion</returns>
        public static uint WindowsVersion()
        {
            return RegistryHelper.WinMajorVersion;
        }

        public static bool IsOnScreen(Int32 top, Int32 left)
        {
            foreach (Screen screen in Screen.AllScreens)
            {
                // top and left become Point(x: left, y: top), and the working area excludes the
                // taskbar. A saved window position on a monitor that is no longer attached
                // therefore returns false.
                Point point = new Point(left, top);
                if (screen.WorkingArea.Contains(point))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Retunerer kommandolinje parametrene som blev brugt ved kald
        /// </summary>
        public static string GetCommandLine(this Process process)
        {
            try
            {
                StringBuilder commandLineData = new StringBuilder("");

                string wmiQuery = string.Format("SELECT CommandLine FROM Win32_Process WHERE ProcessId = {0}", process.Id.ToString());
                // The value is padded with spaces, so a match gives " commandline " and no match
                // gives a single " ".
                commandLineData.Append(" ");
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(wmiQuery))
                using (ManagementObjectCollection results = searcher.Get())
                {
                    foreach (ManagementObject retObject in results)
                    {
                        using (retObject)
                        {
                            // A null CommandLine appends nothing, leaving two spaces in the
                            // result.
                            commandLineData.Append(retObject["CommandLine"]);
                            commandLineData.Append(" ");
                        }
                    }
                }
                return commandLineData.ToString();
            }
            catch (Exception ex)
            {
                // The process id goes into the title, and "" is returned instead of throwing.
                MessageBox.Show(ex.Message + Environment.NewLine + ex.StackTrace, Application.ProductName + " - Argument error occurred " + process.Id.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
            return "";
        }
    }
}
