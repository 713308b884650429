// Stand-in for DevExpress: bar items and their links (DevExpress.XtraBars), written from the program's calls.
using System;
using System.ComponentModel;
using System.Drawing;
using DevExpress.Utils;

namespace DevExpress.XtraBars
{
    public enum BarButtonStyle
    {
        Default,
        DropDown
    }

    public class ItemClickEventArgs : EventArgs
    {
    }

    public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);

    /// <summary>A command shown by a Bar or a ribbon group as a button (one per link).</summary>
    public class BarButtonItem : Component
    {
        string caption;
        string hint;
        BarButtonStyle buttonStyle;
        bool down;
        PopupControlContainer dropDownControl;
        bool actAsDropDown;

        public BarButtonItem()
        {
            ImageOptions = new ImageOptionsBase();
            ImageOptions.Changed += (s, e) => OnChanged();
        }

        /// <summary>The stand-in's bars need no manager; the item is only given its caption.</summary>
        public BarButtonItem(BarManager manager, string caption) : this()
        {
            Caption = caption;
        }

        public event ItemClickEventHandler ItemClick;

        /// <summary>Raised when anything shown changes, so the buttons showing the item repaint.</summary>
        internal event EventHandler Changed;

        public ImageOptionsBase ImageOptions { get; }
        public string Name { get; set; }

        public string Caption
        {
            get { return caption; }
            set { caption = value; OnChanged(); }
        }

        /// <summary>The tool tip.</summary>
        public string Hint
        {
            get { return hint; }
            set { hint = value; OnChanged(); }
        }

        public BarButtonStyle ButtonStyle
        {
            get { return buttonStyle; }
            set { buttonStyle = value; OnChanged(); }
        }

        /// <summary>Shown pressed.</summary>
        public bool Down
        {
            get { return down; }
            set
            {
                if (down == value)
                    return;
                down = value;
                OnChanged();
            }
        }

        /// <summary>Opened under the button when ButtonStyle is DropDown.</summary>
        public PopupControlContainer DropDownControl
        {
            get { return dropDownControl; }
            set { dropDownControl = value; OnChanged(); }
        }

        /// <summary>True: a click anywhere opens the drop-down. False: the arrow part opens it and the rest raises ItemClick.</summary>
        public bool ActAsDropDown
        {
            get { return actAsDropDown; }
            set { actAsDropDown = value; OnChanged(); }
        }

        internal bool HasDropDown { get { return buttonStyle == BarButtonStyle.DropDown && dropDownControl != null; } }

        internal void OnClick()
        {
            ItemClick?.Invoke(this, new ItemClickEventArgs());
        }

        void OnChanged()
        {
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>One place where an item is shown (a Bar or a ribbon group); Bounds is its button's, in its container.</summary>
    public class BarItemLink
    {
        internal BarItemLink(BarButtonItem item)
        {
            Item = item;
        }

        public BarButtonItem Item { get; }

        internal BarItemButton Button { get; set; }

        public Rectangle Bounds
        {
            get { return Button != null && !Button.IsDisposed ? Button.Bounds : Rectangle.Empty; }
        }
    }

    public class BarItemLinkCollection : NotifyingCollection<BarItemLink>
    {
        public void Add(BarButtonItem item)
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item));
            Add(new BarItemLink(item));
        }
    }

    /// <summary>Stands where the program expects a manager; the stand-in's bars and items need none.</summary>
    public class BarManager : Component
    {
    }
}
