// Stand-in for DevExpress: choosing the skin (DevExpress.LookAndFeel), written from the program's calls.
using System;
using DevExpress.Skins;

namespace DevExpress.LookAndFeel
{
    public class UserLookAndFeel
    {
        static readonly UserLookAndFeel defaultLookAndFeel = new UserLookAndFeel();

        public static UserLookAndFeel Default { get { return defaultLookAndFeel; } }

        public string SkinName { get { return Skinning.Current.SkinName; } }

        /// <summary>Makes the named registered skin the active one; an unknown name is ignored.</summary>
        public void SetSkinStyle(string skinName)
        {
            SkinContainer skin = SkinManager.Default.Find(skinName);
            if (skin != null)
                Skinning.Current = skin;
        }
    }

    public static class LookAndFeelHelper
    {
        /// <summary>Makes every stand-in form and control with a window repaint in the active skin.</summary>
        public static void ForceDefaultLookAndFeelChanged()
        {
            Skinning.RaiseChanged();
        }
    }
}
