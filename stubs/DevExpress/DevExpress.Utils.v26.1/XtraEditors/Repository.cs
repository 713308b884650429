// Stand-in for DevExpress: the editors' Properties objects and item events (DevExpress.XtraEditors.Repository), written from the program's calls.
using System;
using System.ComponentModel;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;

namespace DevExpress.XtraEditors.Repository
{
    public class ItemEventArgs : EventArgs
    {
        public ItemEventArgs(int index)
        {
            Index = index;
        }

        /// <summary>The item clicked (for the rating control, the star, from 0).</summary>
        public int Index { get; }
    }

    public delegate void ItemEventHandler(object sender, ItemEventArgs e);

    /// <summary>Settings of an editor; the editor applies them when they change.</summary>
    public class RepositoryItem : ISupportInitialize
    {
        int initCount;

        internal event EventHandler PropertiesChanged;

        public void BeginInit()
        {
            initCount++;
        }

        public void EndInit()
        {
            if (initCount > 0 && --initCount == 0)
                OnPropertiesChanged();
        }

        protected void OnPropertiesChanged()
        {
            if (initCount == 0)
                PropertiesChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public class RepositoryItemTextEdit : RepositoryItem
    {
        int maxLength;

        /// <summary>0 means no limit.</summary>
        public int MaxLength
        {
            get { return maxLength; }
            set { maxLength = Math.Max(0, value); OnPropertiesChanged(); }
        }
    }

    public class RepositoryItemSpinEdit : RepositoryItem
    {
        decimal minValue = decimal.MinValue;
        decimal maxValue = decimal.MaxValue;
        bool isFloatValue = true;

        public decimal MinValue
        {
            get { return minValue; }
            set { minValue = value; OnPropertiesChanged(); }
        }

        public decimal MaxValue
        {
            get { return maxValue; }
            set { maxValue = value; OnPropertiesChanged(); }
        }

        /// <summary>False keeps the value a whole number.</summary>
        public bool IsFloatValue
        {
            get { return isFloatValue; }
            set { isFloatValue = value; OnPropertiesChanged(); }
        }
    }

    public class ColorDialogOptions
    {
        /// <summary>False keeps picked colours opaque.</summary>
        public bool AllowTransparency { get; set; } = true;
    }

    public class RepositoryItemColorPickEdit : RepositoryItem
    {
        public RepositoryItemColorPickEdit()
        {
            ColorDialogOptions = new ColorDialogOptions();
        }

        // The stand-in picks colours with the Windows Forms colour dialog, which has no web,
        // system or automatic page; these are kept for the caller only.
        public bool ShowWebColors { get; set; } = true;
        public bool ShowSystemColors { get; set; } = true;
        public bool ShowAutomaticButton { get; set; } = true;
        public ColorDialogOptions ColorDialogOptions { get; }
    }

    public class RepositoryItemTrackBar : RepositoryItem
    {
        int minimum;
        int maximum = 10;
        int smallChange = 1;
        int largeChange = 5;
        System.Windows.Forms.TickStyle tickStyle = System.Windows.Forms.TickStyle.BottomRight;
        bool autoSize = true;

        public int Minimum
        {
            get { return minimum; }
            set { minimum = value; OnPropertiesChanged(); }
        }

        public int Maximum
        {
            get { return maximum; }
            set { maximum = value; OnPropertiesChanged(); }
        }

        public int SmallChange
        {
            get { return smallChange; }
            set { smallChange = value; OnPropertiesChanged(); }
        }

        public int LargeChange
        {
            get { return largeChange; }
            set { largeChange = value; OnPropertiesChanged(); }
        }

        public System.Windows.Forms.TickStyle TickStyle
        {
            get { return tickStyle; }
            set { tickStyle = value; OnPropertiesChanged(); }
        }

        /// <summary>Shows the value as the track's tool tip.</summary>
        public bool ShowValueToolTip { get; set; }

        public bool AutoSize
        {
            get { return autoSize; }
            set { autoSize = value; OnPropertiesChanged(); }
        }
    }

    public class RepositoryItemImageComboBox : RepositoryItem
    {
        System.Windows.Forms.ImageList smallImages;

        public RepositoryItemImageComboBox()
        {
            Items = new NotifyingCollection<ImageComboBoxItem>();
            Items.Changed += (s, e) => OnPropertiesChanged();
        }

        public NotifyingCollection<ImageComboBoxItem> Items { get; }

        public System.Windows.Forms.ImageList SmallImages
        {
            get { return smallImages; }
            set { smallImages = value; OnPropertiesChanged(); }
        }

        /// <summary>The stand-in's list never takes typed text, whatever the style; kept for the caller only.</summary>
        public TextEditStyles TextEditStyle { get; set; }
    }
}
