using System.Resources;

namespace AlroVo
{
    /// <summary>
    /// The tips of the day (TipResources.resx), string resources named 1 to N, in the shape of a
    /// designer resource class.
    /// </summary>
    internal class TipResources
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            get { return resourceMan ?? (resourceMan = new ResourceManager("AlroVo.TipResources", typeof(TipResources).Assembly)); }
        }
    }
}
