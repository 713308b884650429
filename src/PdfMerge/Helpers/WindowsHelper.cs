/*
 * Reports whether a point given as top, left falls inside the working area of any connected
 * screen, a region that excludes taskbars.
 */
using System;
using System.Windows.Forms;

namespace PdfMerge.Helpers
{
    internal static class WindowsHelper
    {
        public static bool IsOnScreen(int top, int left)
        {
            foreach (Screen sc in Screen.AllScreens)
            {
                var point = new System.Drawing.Point(left, top);

                if (sc.WorkingArea.Contains(point))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
