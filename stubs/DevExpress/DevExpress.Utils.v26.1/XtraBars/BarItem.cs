// Stand-in for DevExpress: bar items and their links (DevExpress.XtraBars), written from the program's calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;

namespace DevExpress.XtraBars
{
    public enum BarButtonStyle
    {
        Default,
        Check,
        DropDown
    }

    public class ItemClickEventArgs : EventArgs
    {
        public ItemClickEventArgs(BarItem item, BarItemLink link)
        {
            Item = item;
            Link = link;
        }

        public BarItem Item { get; }
        public BarItemLink Link { get; }
    }

    public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);

    public class BarItemImageOptions : DevExpress.Utils.ImageOptionsBase
    {
    }

    /// <summary>A command shown by a Bar or a ribbon group as a button (one per link).</summary>
    public class BarItem : Component
    {
        string caption;
        string hint;
        bool enabled = true;

        public BarItem()
        {
            ImageOptions = new BarItemImageOptions();
            ImageOptions.Changed += (s, e) => OnChanged();
        }

        public event ItemClickEventHandler ItemClick;

        /// <summary>Raised when anything shown changes, so the buttons showing the item repaint.</summary>
        internal event EventHandler Changed;

        public BarItemImageOptions ImageOptions { get; }
        public BarManager Manager { get; internal set; }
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

        public bool Enabled
        {
            get { return enabled; }
            set { enabled = value; OnChanged(); }
        }

        /// <summary>Raises ItemClick (when enabled), as a click on the item's button does.</summary>
        public void PerformClick()
        {
            OnClick(null);
        }

        internal virtual void OnClick(BarItemLink link)
        {
            if (enabled)
                ItemClick?.Invoke(this, new ItemClickEventArgs(this, link));
        }

        protected void OnChanged()
        {
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }

    public class BarButtonItem : BarItem
    {
        BarButtonStyle buttonStyle;
        bool down;
        PopupControlContainer dropDownControl;
        bool actAsDropDown;

        public BarButtonItem()
        {
        }

        public BarButtonItem(BarManager manager, string caption)
        {
            Caption = caption;
            if (manager != null)
                manager.Items.Add(this);
        }

        public BarButtonStyle ButtonStyle
        {
            get { return buttonStyle; }
            set { buttonStyle = value; OnChanged(); }
        }

        /// <summary>Shown pressed. A Check-style button toggles it when clicked, before ItemClick.</summary>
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

        internal override void OnClick(BarItemLink link)
        {
            if (!Enabled)
                return;
            if (buttonStyle == BarButtonStyle.Check)
                Down = !Down;
            base.OnClick(link);
        }
    }

    /// <summary>One place where an item is shown (a Bar or a ribbon group); Bounds is its button's, in its container.</summary>
    public class BarItemLink
    {
        internal BarItemLink(BarItem item)
        {
            Item = item;
        }

        public BarItem Item { get; }

        internal BarItemButton Button { get; set; }

        public Rectangle Bounds
        {
            get { return Button != null && !Button.IsDisposed ? Button.Bounds : Rectangle.Empty; }
        }
    }

    public class BarItemLinkCollection : IEnumerable<BarItemLink>
    {
        readonly List<BarItemLink> links = new List<BarItemLink>();

        internal event EventHandler Changed;

        public int Count { get { return links.Count; } }

        public BarItemLink this[int index] { get { return links[index]; } }

        public BarItemLink Add(BarItem item)
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item));
            var link = new BarItemLink(item);
            links.Add(link);
            Changed?.Invoke(this, EventArgs.Empty);
            return link;
        }

        public IEnumerator<BarItemLink> GetEnumerator()
        {
            return links.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>The items a BarManager (or a ribbon) owns.</summary>
    public class BarItems : IEnumerable<BarItem>
    {
        readonly List<BarItem> items = new List<BarItem>();
        readonly BarManager manager;

        internal BarItems(BarManager manager)
        {
            this.manager = manager;
        }

        public int Count { get { return items.Count; } }

        public BarItem this[int index] { get { return items[index]; } }

        public void Add(BarItem item)
        {
            if (item == null || items.Contains(item))
                return;
            items.Add(item);
            if (manager != null)
                item.Manager = manager;
        }

        public IEnumerator<BarItem> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>Owns bar items; a Bar or its items need one only to be created the usual way.</summary>
    public class BarManager : Component
    {
        public BarManager()
        {
            Items = new BarItems(this);
        }

        public BarManager(IContainer container) : this()
        {
            if (container != null)
                container.Add(this);
        }

        public BarItems Items { get; }
    }
}
