/*
 * Converts sizes given for 96 DPI into pixels for the screen's horizontal DPI. At 144 DPI the
 * factor is 1.5, so Scale(26) returns 39.
 */
using System;

namespace AlroVo.Annotations {
    // Scales sizes that are measured in DPI independent pixels to the current monitor
    internal static class UiScale {
        static float factor;

        internal static float Factor {
            get {
                // Computed on first use and then cached. Below 96 DPI, or if reading the DPI
                // fails, the factor is 1, so sizes are never shrunk.
                if(factor <= 0)
                    try {
                        using(System.Drawing.Graphics graphics = System.Drawing.Graphics.FromHwnd(IntPtr.Zero))
                            factor = Math.Max(1F, graphics.DpiX / 96F);
                    }
                    catch {
                        factor = 1F;
                    }
                return factor;
            }
        }

        internal static int Scale(int value) {
            return (int)Math.Round(value * Factor);
        }
    }
}
