// Stand-in for DevExpress: the editors (DevExpress.XtraEditors), plain Windows Forms controls underneath, written from the program's calls.
using System;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Skins;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraEditors
{
    /// <summary>Base of the editors: the event raised when the edited value changes.</summary>
    public abstract class BaseEdit : Control
    {
        protected BaseEdit()
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            Skinning.Attach(this, ApplySkin);
        }

        public event EventHandler EditValueChanged;

        protected void RaiseEditValueChanged()
        {
            EditValueChanged?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void ApplySkin()
        {
            Invalidate(true);
        }
    }

    /// <summary>An editor whose work is done by one Windows Forms control filling it.</summary>
    public abstract class WrappedEdit<T> : BaseEdit where T : Control
    {
        protected WrappedEdit(T inner)
        {
            SetStyle(ControlStyles.Selectable, false);
            Inner = inner;
            Controls.Add(Inner);
            ApplySkin();
        }

        internal T Inner { get; }

        protected override void OnLayout(LayoutEventArgs levent)
        {
            base.OnLayout(levent);
            if (Inner != null)
                Inner.Bounds = new Rectangle(0, 0, Width, Inner.AutoSize ? Inner.Height : Height);
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            Inner.Focus();
        }

        protected override void ApplySkin()
        {
            if (Inner == null)
                return;
            SkinContainer skin = Skinning.Current;
            BackColor = skin.Window;
            Inner.BackColor = skin.Editor;
            Inner.ForeColor = skin.WindowText;
        }
    }

    public class TextEdit : WrappedEdit<TextBox>
    {
        public TextEdit() : base(new TextBox())
        {
            Properties = new RepositoryItemTextEdit();
            Properties.PropertiesChanged += (s, e) => Inner.MaxLength = Properties.MaxLength == 0 ? 32767 : Properties.MaxLength;
            Inner.TextChanged += (s, e) => { OnTextChanged(e); RaiseEditValueChanged(); };
            Size = new Size(100, Inner.Height);
        }

        public RepositoryItemTextEdit Properties { get; }

        public override string Text
        {
            get { return Inner.Text; }
            set { Inner.Text = value; }
        }

        /// <summary>The size the editor needs for one line of text.</summary>
        public Size CalcBestSize()
        {
            return new Size(Math.Max(Width, TextRenderer.MeasureText(Text ?? string.Empty, Font).Width + 8), Inner.PreferredHeight);
        }
    }

    public class CheckEdit : WrappedEdit<CheckBox>
    {
        public CheckEdit() : base(new CheckBox { AutoSize = false, TextAlign = ContentAlignment.MiddleLeft })
        {
            Inner.CheckedChanged += (s, e) => { CheckedChanged?.Invoke(this, EventArgs.Empty); RaiseEditValueChanged(); };
            Size = new Size(75, 19);
        }

        public event EventHandler CheckedChanged;

        public bool Checked
        {
            get { return Inner.Checked; }
            set { Inner.Checked = value; }
        }

        public override string Text
        {
            get { return Inner.Text; }
            set { Inner.Text = value; }
        }

        protected override void ApplySkin()
        {
            if (Inner == null)
                return;
            BackColor = Color.Transparent;
            Inner.BackColor = Color.Transparent;
            Inner.ForeColor = Skinning.Current.WindowText;
        }

        public override Size GetPreferredSize(Size proposedSize)
        {
            return new Size(Math.Max(Width, TextRenderer.MeasureText(Text ?? string.Empty, Font).Width + 24), Height);
        }
    }

    public class SpinEdit : WrappedEdit<NumericUpDown>
    {
        public SpinEdit() : base(new NumericUpDown { DecimalPlaces = 2, Minimum = decimal.MinValue, Maximum = decimal.MaxValue })
        {
            Properties = new RepositoryItemSpinEdit();
            Properties.PropertiesChanged += (s, e) => ApplyProperties();
            Inner.ValueChanged += (s, e) => RaiseEditValueChanged();
            Size = new Size(100, Inner.Height);
        }

        public RepositoryItemSpinEdit Properties { get; }

        /// <summary>Kept between Properties.MinValue and MaxValue (a whole number unless IsFloatValue).</summary>
        public decimal Value
        {
            get { return Inner.Value; }
            set { Inner.Value = Fit(value); }
        }

        decimal Fit(decimal value)
        {
            if (!Properties.IsFloatValue)
                value = Math.Round(value);
            return Math.Max(Properties.MinValue, Math.Min(Properties.MaxValue, value));
        }

        void ApplyProperties()
        {
            Inner.DecimalPlaces = Properties.IsFloatValue ? 2 : 0;
            // Widen first so the current value never falls outside while the bounds move.
            Inner.Minimum = Math.Min(Inner.Minimum, Properties.MinValue);
            Inner.Maximum = Math.Max(Inner.Maximum, Properties.MaxValue);
            Inner.Value = Fit(Inner.Value);
            Inner.Minimum = Properties.MinValue;
            Inner.Maximum = Properties.MaxValue;
        }
    }

    /// <summary>A font family name, typed or chosen from the installed families.</summary>
    public class FontEdit : WrappedEdit<ComboBox>
    {
        static string[] families;

        public FontEdit() : base(new ComboBox { DropDownStyle = ComboBoxStyle.DropDown, AutoCompleteMode = AutoCompleteMode.SuggestAppend, AutoCompleteSource = AutoCompleteSource.ListItems, MaxDropDownItems = 16 })
        {
            Inner.Items.AddRange(Families());
            Inner.TextChanged += (s, e) => { OnTextChanged(e); RaiseEditValueChanged(); };
            Size = new Size(150, Inner.Height);
        }

        static object[] Families()
        {
            if (families == null)
            {
                var names = new System.Collections.Generic.SortedSet<string>(StringComparer.CurrentCultureIgnoreCase);
                foreach (FontFamily family in FontFamily.Families)
                    names.Add(family.Name);
                families = new string[names.Count];
                names.CopyTo(families);
            }
            return families;
        }

        public override string Text
        {
            get { return Inner.Text; }
            set { Inner.Text = value; }
        }

        public object EditValue
        {
            get { return Inner.Text; }
            set { Inner.Text = value as string ?? string.Empty; }
        }
    }

    /// <summary>A track bar with an int Value between Properties.Minimum and Maximum.</summary>
    public class TrackBarControl : WrappedEdit<TrackBar>
    {
        public TrackBarControl() : base(new TrackBar())
        {
            Properties = new RepositoryItemTrackBar();
            Properties.PropertiesChanged += (s, e) => ApplyProperties();
            Inner.ValueChanged += (s, e) =>
            {
                if (Properties.ShowValueToolTip)
                    SimpleButton.SharedToolTip.SetToolTip(Inner, Inner.Value.ToString());
                RaiseEditValueChanged();
            };
            ApplyProperties();
            Size = new Size(150, Inner.Height);
        }

        public RepositoryItemTrackBar Properties { get; }

        public int Value
        {
            get { return Inner.Value; }
            set { Inner.Value = Math.Max(Inner.Minimum, Math.Min(Inner.Maximum, value)); }
        }

        void ApplyProperties()
        {
            Inner.AutoSize = Properties.AutoSize;
            Inner.SetRange(Properties.Minimum, Math.Max(Properties.Minimum, Properties.Maximum));
            Inner.SmallChange = Properties.SmallChange;
            Inner.LargeChange = Properties.LargeChange;
            Inner.TickStyle = Properties.TickStyle;
            PerformLayout();
        }

        protected override void ApplySkin()
        {
            if (Inner == null)
                return;
            BackColor = Skinning.Current.Window;
            Inner.BackColor = Skinning.Current.Window;
            Inner.ForeColor = Skinning.Current.WindowText;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                SimpleButton.SharedToolTip.SetToolTip(Inner, null);
            base.Dispose(disposing);
        }
    }

    /// <summary>A drop-down list of items with pictures; EditValue is the chosen item's Value.</summary>
    public class ImageComboBoxEdit : WrappedEdit<ComboBox>
    {
        public ImageComboBoxEdit() : base(new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, DrawMode = DrawMode.OwnerDrawFixed })
        {
            Properties = new RepositoryItemImageComboBox();
            Properties.PropertiesChanged += (s, e) => ApplyProperties();
            Inner.DrawItem += DrawItem;
            Inner.SelectedIndexChanged += (s, e) => RaiseEditValueChanged();
            Size = new Size(150, Inner.Height);
        }

        public RepositoryItemImageComboBox Properties { get; }

        public object EditValue
        {
            get
            {
                var item = Inner.SelectedItem as Controls.ImageComboBoxItem;
                return item != null ? item.Value : null;
            }
            set
            {
                for (int i = 0; i < Properties.Items.Count; i++)
                    if (Equals(Properties.Items[i].Value, value))
                    {
                        Inner.SelectedIndex = i;
                        return;
                    }
                Inner.SelectedIndex = -1;
            }
        }

        void ApplyProperties()
        {
            object value = EditValue;
            Inner.BeginUpdate();
            Inner.Items.Clear();
            foreach (Controls.ImageComboBoxItem item in Properties.Items)
                Inner.Items.Add(item);
            Inner.EndUpdate();
            int imageHeight = Properties.SmallImages != null ? Properties.SmallImages.ImageSize.Height : 0;
            Inner.ItemHeight = Math.Max(imageHeight, Font.Height) + 2;
            EditValue = value;
            Height = Inner.Height;
        }

        void DrawItem(object sender, DrawItemEventArgs e)
        {
            SkinContainer skin = Skinning.Current;
            bool selected = (e.State & DrawItemState.Selected) != 0;
            using (var back = new SolidBrush(selected ? skin.Accent : skin.Editor))
                e.Graphics.FillRectangle(back, e.Bounds);
            if (e.Index < 0 || e.Index >= Inner.Items.Count)
                return;
            var item = (Controls.ImageComboBoxItem)Inner.Items[e.Index];
            int x = e.Bounds.Left + 2;
            ImageList images = Properties.SmallImages;
            if (images != null && item.ImageIndex >= 0 && item.ImageIndex < images.Images.Count)
            {
                Image image = images.Images[item.ImageIndex];
                e.Graphics.DrawImage(image, x, e.Bounds.Top + (e.Bounds.Height - image.Height) / 2, image.Width, image.Height);
                x += image.Width + 4;
            }
            TextRenderer.DrawText(e.Graphics, item.Description, Font, new Rectangle(x, e.Bounds.Top, e.Bounds.Right - x, e.Bounds.Height),
                selected ? Color.White : skin.WindowText, TextFormatFlags.VerticalCenter | TextFormatFlags.Left | TextFormatFlags.EndEllipsis);
        }
    }
}
