// Stand-in for DevExpress: editor enums and combo items (DevExpress.XtraEditors.Controls), written from the program's calls.

namespace DevExpress.XtraEditors.Controls
{
    public enum BorderStyles
    {
        Default,
        NoBorder
    }

    public enum PaintStyles
    {
        Default,
        Light
    }

    public enum TextEditStyles
    {
        Standard,
        DisableTextEditor
    }

    /// <summary>An item of an ImageComboBoxEdit: its text, its value (the editor's EditValue) and its picture.</summary>
    public class ImageComboBoxItem
    {
        public ImageComboBoxItem(string description, object value, int imageIndex)
        {
            Description = description;
            Value = value;
            ImageIndex = imageIndex;
        }

        public string Description { get; }
        public object Value { get; }
        public int ImageIndex { get; }

        public override string ToString()
        {
            return Description ?? string.Empty;
        }
    }
}
