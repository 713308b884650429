/*
 * Exposes each embedded image as a typed static property that fetches it by name from one shared
 * ResourceManager.
 */
using System.Drawing;
using System.Resources;

namespace AlroVo.Properties
{
    /// <summary>
    /// The program's images, written by hand in the shape of a designer resource class over
    /// Resources.resx. The images are blank placeholders.
    /// </summary>
    internal class Resources
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            // The manager is created on first use and then reused; the base name must match the
            // embedded resources name, or every lookup throws MissingManifestResourceException.
            get { return resourceMan ?? (resourceMan = new ResourceManager("AlroVo.Properties.Resources", typeof(Resources).Assembly)); }
        }

        internal static Icon pdf32ico
        {
            // GetObject returns null for an unknown name, and the cast passes that null through; a
            // resource of another type makes the cast throw InvalidCastException.
            get { return (Icon)ResourceManager.GetObject("pdf32ico"); }
        }

        internal static Bitmap PDF32
        {
            get { return (Bitmap)ResourceManager.GetObject("PDF32"); }
        }

        internal static Bitmap settings1
        {
            get { return (Bitmap)ResourceManager.GetObject("settings1"); }
        }

        internal static Bitmap examples128
        {
            get { return (Bitmap)ResourceManager.GetObject("examples128"); }
        }

        internal static Bitmap bullzip
        {
            get { return (Bitmap)ResourceManager.GetObject("bullzip"); }
        }

        internal static Bitmap Comment_add48
        {
            get { return (Bitmap)ResourceManager.GetObject("Comment_add48"); }
        }
    }
}
