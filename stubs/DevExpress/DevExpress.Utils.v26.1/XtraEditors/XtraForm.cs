// Stand-in for DevExpress: the skinned form and the message box (DevExpress.XtraEditors), written from the program's calls.
using System.Windows.Forms;
using DevExpress.Skins;

namespace DevExpress.XtraEditors
{
    /// <summary>A Windows Forms form in the active skin's colours, recoloured when the skin changes.</summary>
    public class XtraForm : Form
    {
        public XtraForm()
        {
            Skinning.Attach(this, ApplySkin);
        }

        void ApplySkin()
        {
            SkinContainer skin = Skinning.Current;
            if (skin == null)
                return;
            BackColor = skin.Window;
            ForeColor = skin.WindowText;
            Invalidate(true);
        }
    }

    public static class XtraMessageBox
    {
        public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return MessageBox.Show(owner, text, caption, buttons, icon);
        }

        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return MessageBox.Show(text, caption, buttons, icon);
        }
    }
}
