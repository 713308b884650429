/*
 * Adds Attach and Delete buttons to the PDF viewer's attachments pane and keeps the pane's list in
 * step with the document's file attachments. Install finds the pane, reads its bar and bar manager
 * from non-public fields, and wires the new buttons to AddAttachment and DeleteAttachment. Adding
 * checks the effective standard before the file dialog opens and again for each chosen file, while
 * deleting acts on the list's selection after the user confirms. Attach and Remove both change the
 * document, rebuild the viewer's own attachment list and the pane, then mark the metadata as
 * changed. The static listed map records which document each pane last showed, so a repeated
 * Install rebuilds the list only when the document has changed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.Pdf;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using DevExpress.XtraPdfViewer;
using AlroVo.Helpers;

namespace AlroVo.Annotations
{
    /// <summary>
    /// Add and Delete buttons on the toolbar of the viewer's Attachments pane.
    ///
    /// The pane is the viewer's PdfAttachmentsViewerControl. The buttons are added
    /// to its bar, which is reached through the control's fields together with
    /// its bar manager.
    ///
    /// The pane's list is rebuilt here from the document's file attachments
    /// whenever attachments are added or deleted in code.
    /// </summary>
    static class AttachmentPaneButtons
    {
        /// <summary>
        /// Every reflection lookup here uses these flags, since the pane's bar, manager and list
        /// box, and the list item constructor, are reached through members that need not be public.
        /// </summary>
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        /// <summary>
        /// Install looks for an item with this name to tell whether a bar already has the buttons,
        /// so the name must stay unique to the item created here.
        /// </summary>
        const string AddName = "bullzipAttachmentAddBarButtonItem";
        const string DeleteName = "bullzipAttachmentDeleteBarButtonItem";

        /// <summary>
        /// Install may run more than once for the same viewer. Every failure is logged rather than
        /// thrown, so a pane whose layout differs is left without the buttons and the viewer keeps
        /// working.
        /// </summary>
        internal static void Install(PdfViewer viewer)
        {
            if (viewer == null)
            {
                return;
            }
            try
            {
                // Find searches the whole control tree depth first, so the first pane found is the
                // one used.
                var panel = Find(viewer, "PdfAttachmentsViewerControl");
                if (panel == null)
                {
                    return;
                }

                // Read returns null when a field is missing or holds another type, and Install
                // then stops without changing anything.
                var bar = Read<Bar>(panel, "attachmentsViewerBar");
                var manager = Read<BarManager>(panel, "attachmentsViewerManager");
                if (bar == null || manager == null)
                {
                    return;
                }
                // A bar that already has the Add button only gets its list rebuilt if that list
                // was built for another document.
                if (bar.ItemLinks.Cast<BarItemLink>().Any(link => link.Item != null && link.Item.Name == AddName))
                {
                    RefreshIfStale(viewer, panel);
                    return;
                }

                // The caption is empty, so the bar shows just the icon and the translated hint.
                var add = new BarButtonItem(manager, string.Empty)
                {
                    Name = AddName,
                    Hint = LocalizationHelper.TranslateText("Attach file"),
                };
                SetIcon(add, AddSvg, CreateAddIcon);
                // The handlers capture the viewer rather than the document, so each click acts on
                // whatever document is loaded at that moment.
                add.ItemClick += (s, e) => AddAttachment(viewer);

                var delete = new BarButtonItem(manager, string.Empty)
                {
                    Name = DeleteName,
                    Hint = LocalizationHelper.TranslateText("Delete attachment"),
                };
                SetIcon(delete, DeleteSvg, CreateDeleteIcon);
                delete.ItemClick += (s, e) => DeleteAttachment(viewer);

                // Both items must be on the bar before MakeRoom runs, because it multiplies by the
                // bar's link count.
                bar.AddItem(add);
                bar.AddItem(delete);
                MakeRoom(viewer, panel, bar);

                // LayoutChanged is called by name only if the bar has a parameterless method with
                // that name, and it is skipped otherwise.
                CallOn(bar, "LayoutChanged");
                bar.ForceUpdateLayout();

                Refresh(viewer, panel);
            }
            catch (Exception error)
            {
                LogHelper.LogEvent("The attachment buttons could not be added: " + error.Message);
            }
        }

        /// <summary>
        /// The standard is checked with no path first, so a document whose standard allows no
        /// attachments is refused before the dialog opens. Any exception is shown to the user
        /// instead of being logged.
        /// </summary>
        static void AddAttachment(PdfViewer viewer)
        {
            try
            {
                if (PdfAttachmentHelper.LiveDocument(viewer) == null)
                {
                    return;
                }
                // The standard behind the document: the saved property first, then
                // the compatibility of the loaded document.
                var standard = EffectiveStandard(viewer);
                string reason;
                if (!PdfAttachmentHelper.Allows(standard, null, out reason))
                {
                    Refuse(viewer, reason);
                    return;
                }

                using (var dialog = new OpenFileDialog())
                {
                    dialog.Title = LocalizationHelper.TranslateText("Attach file");
                    dialog.Filter = LocalizationHelper.TranslateText("All files") + " (*.*)|*.*";
                    dialog.Multiselect = true;
                    if (dialog.ShowDialog(viewer.FindForm()) != DialogResult.OK)
                    {
                        return;
                    }

                    // Attach returns one refusal per rejected file, and each is shown in its own
                    // message box after the dialog closes. For example, three chosen files with
                    // one refused attach two and show one box.
                    List<string> refusals;
                    var added = Attach(viewer, standard, dialog.FileNames, out refusals);
                    foreach (var reasonText in refusals)
                    {
                        Refuse(viewer, reasonText);
                    }

                    // The caveat is shown only when at least one file was added, and CaveatFor
                    // returning null means there is nothing to show.
                    var caveat = added > 0
                        ? PdfAttachmentHelper.CaveatFor(standard)
                        : null;
                    if (caveat != null)
                    {
                        XtraMessageBox.Show(viewer.FindForm(), caveat,
                            LocalizationHelper.TranslateText("Attach file"),
                            MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }
            }
            catch (Exception error)
            {
                XtraMessageBox.Show(viewer.FindForm(), error.Message,
                    Application.ProductName + " - Error occurred (attach)",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Deleting needs a loaded document, the pane and a selected list entry, and only a Yes
        /// answer to the confirmation goes ahead.
        /// </summary>
        static void DeleteAttachment(PdfViewer viewer)
        {
            try
            {
                var document = PdfAttachmentHelper.LiveDocument(viewer);
                var panel = Find(viewer, "PdfAttachmentsViewerControl");
                if (document == null || panel == null)
                {
                    return;
                }
                var attachment = SelectedAttachment(panel);
                if (attachment == null)
                {
                    XtraMessageBox.Show(viewer.FindForm(),
                        LocalizationHelper.TranslateText("Select the attachment to delete first."),
                        LocalizationHelper.TranslateText("Delete attachment"),
                        MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }

                // The attachment's file name fills the {0} placeholder of the translated question.
                var question = string.Format(LocalizationHelper.TranslateText("Delete {0} from the document?"), attachment.FileName);
                if (XtraMessageBox.Show(viewer.FindForm(), question,
                        LocalizationHelper.TranslateText("Delete attachment"),
                        MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                {
                    return;
                }
                Remove(viewer, attachment);
            }
            catch (Exception error)
            {
                XtraMessageBox.Show(viewer.FindForm(), error.Message,
                    Application.ProductName + " - Error occurred (attach)",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Attaches the files the standard allows, refusing the rest.
        /// </summary>
        internal static int Attach(PdfViewer viewer, PdfStandard standard,
            IEnumerable<string> filePaths, out List<string> refusals)
        {
            // Refusals is set before any early return, so callers can always loop over it, even
            // when no document is loaded.
            refusals = new List<string>();
            var document = PdfAttachmentHelper.LiveDocument(viewer);
            if (document == null)
            {
                return 0;
            }
            // Allowed files are collected first, so the document is changed and the list rebuilt
            // once for the whole batch. When nothing is allowed, both stay untouched and 0 is
            // returned.
            var allowed = new List<string>();
            foreach (var path in filePaths)
            {
                string reason;
                if (PdfAttachmentHelper.Allows(standard, path, out reason))
                {
                    allowed.Add(path);
                }
                else
                {
                    // Each refusal reads as the reason, a blank line, then just the file's name
                    // without its folder.
                    refusals.Add(reason + Environment.NewLine + Environment.NewLine + System.IO.Path.GetFileName(path));
                }
            }
            if (allowed.Count == 0)
            {
                return 0;
            }
            // The document is changed first, the pane is rebuilt from it next, and the metadata is
            // marked changed last.
            PdfAttachmentHelper.Add(document, allowed);
            Refresh(viewer, Find(viewer, "PdfAttachmentsViewerControl"));
            MarkChanged(viewer);
            return allowed.Count;
        }

        /// <summary>
        /// Remove does nothing without a document or attachment. Otherwise it follows the same
        /// change, rebuild and mark order as Attach.
        /// </summary>
        internal static void Remove(PdfViewer viewer, PdfFileAttachment attachment)
        {
            var document = PdfAttachmentHelper.LiveDocument(viewer);
            if (document == null || attachment == null)
            {
                return;
            }
            PdfAttachmentHelper.Delete(document, attachment);
            Refresh(viewer, Find(viewer, "PdfAttachmentsViewerControl"));
            MarkChanged(viewer);
        }

        static void MarkChanged(PdfViewer viewer)
        {
            // The viewer's current DocumentProperties are passed along with the viewer.
            DocumentMetadataStore.MarkChanged(viewer, viewer.DocumentProperties);
        }

        static PdfStandard EffectiveStandard(PdfViewer viewer)
        {
            // A saved standard of Other counts as unset and falls through to the loaded document's
            // compatibility. With no document at all, the result is Normal.
            var metadata = DocumentMetadataStore.Get(viewer);
            if (metadata != null && metadata.Standard != PdfStandard.Other)
            {
                return metadata.Standard;
            }
            var document = PdfAttachmentHelper.LiveDocument(viewer);
            return document == null
                ? PdfStandard.Normal
                : PdfStandardHelper.FromCompatibility(document.PdfACompatibility);
        }

        static void Refuse(PdfViewer viewer, string reason)
        {
            // The translated hint about the Document Properties window is appended after a blank
            // line.
            var message = reason + Environment.NewLine + Environment.NewLine
                + LocalizationHelper.TranslateText("Change the standard on the Document Properties window to attach files.");
            XtraMessageBox.Show(viewer.FindForm(), message,
                LocalizationHelper.TranslateText("Attach file"),
                MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        // The navigation pane is widened when the pane is narrower than the bar's
        // buttons plus one more button's width.
        static void MakeRoom(PdfViewer viewer, Control panel, Bar bar)
        {
            // The widest link that has a positive width is taken, or ButtonSize times
            // UiScale.Factor if none has been laid out. That width is then multiplied by the link
            // count plus one. With factor 1.5 and two unmeasured links, this gives 39 × 3 = 117.
            var needed = bar.ItemLinks.Cast<BarItemLink>()
                .Select(link => link.Bounds.Width).Where(width => width > 0)
                .DefaultIfEmpty((int)Math.Round(ButtonSize * UiScale.Factor)).Max() * (bar.ItemLinks.Count + 1);
            if (panel.Width >= needed)
            {
                return;
            }
            // Only the shortfall is added, so a 100-pixel pane needing 117 widens the navigation
            // pane by 17. The width is never reduced.
            viewer.NavigationPaneWidth += needed - panel.Width;
        }

        /// <summary>
        /// Maps each pane to the document object its list was last built for, compared by
        /// reference. Disposed panes are removed only in RefreshIfStale.
        /// </summary>
        static readonly Dictionary<Control, PdfDocument> listed = new Dictionary<Control, PdfDocument>();

        /// <summary>
        /// Rebuilds the viewer's internal attachment list in place, with one list item per file
        /// attachment made through a non-public constructor taking the attachment and an icon
        /// service. It then asks the pane to reread the list. Any missing piece returns without a
        /// change, and exceptions are logged.
        /// </summary>
        static void Refresh(PdfViewer viewer, Control panel)
        {
            if (panel == null)
            {
                return;
            }
            try
            {
                var document = PdfAttachmentHelper.LiveDocument(viewer);
                var items = DocumentStateAttachments(viewer);
                if (document == null || items == null || ListItemType == null)
                {
                    return;
                }

                // Take the icon service the list was built with rather than
                // building a second one.
                object iconService = null;
                // An empty list has no item to borrow from, so the shared instance from
                // IconService is used instead, and that may be null.
                if (items.Count > 0)
                {
                    var existing = items[0].GetType().GetField("iconService", Any);
                    iconService = existing != null ? existing.GetValue(items[0]) : null;
                }
                iconService = iconService ?? IconService();

                // Clearing has to wait until the icon service has been read from the first
                // existing item.
                items.Clear();
                var attachments = document.FileAttachments;
                if (attachments != null)
                {
                    foreach (PdfFileAttachment attachment in attachments)
                    {
                        // If no constructor matches these two arguments, the exception is caught
                        // and logged below.
                        items.Add(Activator.CreateInstance(ListItemType, Any, null,
                            new object[] { attachment, iconService }, null));
                    }
                }
                // Both pane methods are called by name and skipped if the pane lacks a
                // parameterless method of that name.
                Call(panel, "Clear");
                Call(panel, "EnsureAttachments");
                // The document is recorded only after a full rebuild, so an early return or an
                // exception leaves the pane counted as stale, and the next Install tries again.
                listed[panel] = document;
            }
            catch (Exception error)
            {
                LogHelper.LogEvent("The attachment list could not be brought up to date: " + error.Message);
            }
        }

        /// <summary>
        /// Refreshes the pane's list when it was last built for another document,
        /// or never built for this pane. Disposed panes are forgotten first.
        /// </summary>
        static void RefreshIfStale(PdfViewer viewer, Control panel)
        {
            // The keys are copied with ToList so that entries can be removed without changing the
            // dictionary while it is being enumerated.
            foreach (var key in listed.Keys.Where(key => key.IsDisposed).ToList())
            {
                listed.Remove(key);
            }
            var document = PdfAttachmentHelper.LiveDocument(viewer);
            if (document == null)
            {
                return;
            }
            PdfDocument shown;
            // A pane never listed, or listed for any other document object, is rebuilt.
            if (!listed.TryGetValue(panel, out shown) || !ReferenceEquals(shown, document))
            {
                Refresh(viewer, panel);
            }
        }

        // The attachment list held by the viewer's document state.
        static IList DocumentStateAttachments(PdfViewer viewer)
        {
            // DocumentState and its FileAttachments are found by name. Any missing step returns
            // null, which Refresh treats as nothing to do.
            var stateProp = typeof(PdfViewer).GetProperty("DocumentState", Any);
            var state = stateProp != null ? stateProp.GetValue(viewer, null) : null;
            var prop = state != null ? state.GetType().GetProperty("FileAttachments", Any) : null;
            return prop != null ? prop.GetValue(state, null) as IList : null;
        }

        static Type ListItemType
        {
            get
            {
                // A found type is cached. A null result is not cached, because the null-coalescing
                // assignment runs the lookup again on the next call.
                return listItemType ?? (listItemType = typeof(PdfFileAttachment).Assembly
                    .GetType("DevExpress.Pdf.Native.PdfFileAttachmentListItem"));
            }
        }

        static Type listItemType;

        // The viewer's own file type icon lookup.
        static object iconServiceInstance;

        /// <summary>
        /// Searches every loaded assembly for the icon type and caches the first instance that
        /// constructs. Construction failures are logged and the search moves on to the next
        /// assembly, returning null if none succeed.
        /// </summary>
        static object IconService()
        {
            if (iconServiceInstance != null)
            {
                return iconServiceInstance;
            }
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                var type = assembly.GetType("DevExpress.Pdf.Drawing.Win32IconService", false);
                if (type == null)
                {
                    continue;
                }
                try
                {
                    return iconServiceInstance = Activator.CreateInstance(type);
                }
                catch (Exception error)
                {
                    LogHelper.LogEvent("The file type icons are not available: " + error.Message);
                }
            }
            return null;
        }

        static void Call(Control panel, string method)
        {
            CallOn(panel, method);
        }

        static void CallOn(object instance, string method)
        {
            // Only a parameterless method matches, and when none exists the call is skipped
            // without error.
            var call = instance.GetType().GetMethod(method, Any, null, Type.EmptyTypes, null);
            if (call != null)
            {
                call.Invoke(instance, null);
            }
        }

        static PdfFileAttachment SelectedAttachment(Control panel)
        {
            // The chosen attachment is the list's SelectedItem, either the
            // attachment itself or an item wrapping it.
            var box = Read<object>(panel, "attachmentsListBoxControl");
            if (box == null)
            {
                return null;
            }
            var selected = box.GetType().GetProperty("SelectedItem", Any) != null
                ? box.GetType().GetProperty("SelectedItem", Any).GetValue(box, null) : null;
            if (selected == null)
            {
                return null;
            }
            var direct = selected as PdfFileAttachment;
            if (direct != null)
            {
                return direct;
            }
            // Public and non-public instance properties are tried in order, and the first that
            // yields an attachment wins. Indexers are skipped because they need arguments, and
            // getters that throw are ignored.
            foreach (var property in selected.GetType().GetProperties(Any))
            {
                if (property.GetIndexParameters().Length != 0)
                {
                    continue;
                }
                object value = null;
                try
                {
                    value = property.GetValue(selected, null);
                }
                catch
                {
                }
                var attachment = value as PdfFileAttachment;
                if (attachment != null)
                {
                    return attachment;
                }
                // A PdfFileAttachmentListItem holds the attachment in one of its
                // own properties.
                if (value != null && value.GetType().Name == "PdfFileAttachmentListItem")
                {
                    // These inner properties are not filtered for indexers, so a getter called
                    // without its arguments throws and is skipped by the empty catch.
                    foreach (var innerProperty in value.GetType().GetProperties(Any))
                    {
                        object held = null;
                        try
                        {
                            held = innerProperty.GetValue(value, null);
                        }
                        catch
                        {
                        }
                        var nested = held as PdfFileAttachment;
                        if (nested != null)
                        {
                            return nested;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Matches on the simple type name alone, checks the root before its children, and searches
        /// depth first.
        /// </summary>
        static Control Find(Control root, string typeName)
        {
            if (root.GetType().Name == typeName)
            {
                return root;
            }
            foreach (Control child in root.Controls)
            {
                var found = Find(child, typeName);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns null when the field is missing or its value is not a T.
        /// </summary>
        static T Read<T>(object instance, string fieldName) where T : class
        {
            var field = instance.GetType().GetField(fieldName, Any);
            return field != null ? field.GetValue(instance) as T : null;
        }

        /// <summary>
        /// If parsing the SVG fails, the failure is logged and a 16-pixel bitmap from the drawing
        /// function is used instead.
        /// </summary>
        static void SetIcon(BarButtonItem item, string svg, Func<int, Bitmap> drawing)
        {
            try
            {
                using (var stream = new System.IO.MemoryStream(System.Text.Encoding.UTF8.GetBytes(svg)))
                {
                    item.ImageOptions.SvgImage = DevExpress.Utils.Svg.SvgImage.FromStream(stream);
                }
            }
            catch (Exception error)
            {
                LogHelper.LogEvent("The attachment button icon could not be drawn: " + error.Message);
                item.ImageOptions.Image = drawing(16);
                return;
            }
        }

        /// <summary>
        /// Used only by MakeRoom as the width of a button before any link on the bar has a measured
        /// width.
        /// </summary>
        const float ButtonSize = 26f;

        // One inline SVG document (viewBox 0 0 32 32, no defs/gradients) per
        // button; the GDI+ drawing below stays as the fallback.
        const string AddSvg = "<svg xmlns='http://www.w3.org/2000/svg' viewBox='0 0 32 32'><g fill='none' stroke='#4C4C4C' stroke-width='2.4' stroke-linecap='round' stroke-linejoin='round'>"
            + "<path d='M21 12.5 L12.5 21 a3.5 3.5 0 0 0 5 5 L26 17.5 a6 6 0 0 0-8.5-8.5 L9 17.5'/>"
            + "<path d='M9 17.5 a6 6 0 0 0 4 10'/></g>"
            + "<circle cx='23' cy='24' r='8' fill='#FFFFFF'/>"
            + "<g stroke='#217A3C' stroke-width='3.2' stroke-linecap='round'><path d='M18.5 24 h9 M23 19.5 v9'/></g></svg>";

        /// <summary>
        /// SetIcon parses this markup for the Delete button, and CreateDeleteIcon draws the raster
        /// used if parsing fails.
        /// </summary>
        const string DeleteSvg = "<svg xmlns='http://www.w3.org/2000/svg' viewBox='0 0 32 32'><g fill='none' stroke='#4C4C4C' stroke-width='2.4' stroke-linecap='round' stroke-linejoin='round'>"
            + "<path d='M5 9 H27'/><path d='M12.5 9 V5 h7 V9'/><path d='M8.5 9 L10 27 h12 L23.5 9'/>"
            + "<path d='M13.5 13.5 V22.5 M18.5 13.5 V22.5'/></g></svg>";

        // A paper clip with a green plus sign.
        internal static Bitmap CreateAddIcon(int size)
        {
            // The caller owns and disposes the bitmap that is returned.
            var bitmap = new Bitmap(size, size);
            using (var graphics = Graphics.FromImage(bitmap))
            {
                graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                graphics.Clear(Color.Transparent);
                // All coordinates are on a 16-unit grid multiplied by the scale, so size 32 gives
                // scale 2 and a pen 3 wide.
                var scale = size / 16f;
                // The 1.3 floor keeps strokes visible below 16 pixels; at size 8 the scaled width
                // of 0.75 is raised to 1.3.
                using (var pen = new Pen(Color.FromArgb(0x46, 0x46, 0x46), Math.Max(1.3f, 1.5f * scale)))
                {
                    pen.StartCap = pen.EndCap = System.Drawing.Drawing2D.LineCap.Round;
                    // The clip is built from an upper half-circle, its left side, a lower
                    // half-circle and a shorter right side.
                    graphics.DrawArc(pen, 3.4f * scale, 1.2f * scale, 5.2f * scale, 5.2f * scale, 180f, 180f);
                    graphics.DrawLine(pen, 3.4f * scale, 3.8f * scale, 3.4f * scale, 9.6f * scale);
                    graphics.DrawArc(pen, 3.4f * scale, 7.4f * scale, 5.2f * scale, 5.2f * scale, 0f, 180f);
                    graphics.DrawLine(pen, 8.6f * scale, 3.8f * scale, 8.6f * scale, 7.8f * scale);
                }
                using (var pen = new Pen(Color.FromArgb(0x20, 0x78, 0x3C), Math.Max(1.6f, 2f * scale)))
                {
                    // The plus is centred at grid point (12, 11.8) with arms 2.6 each way, placing
                    // it over the clip's lower right.
                    var x = 12f * scale;
                    var y = 11.8f * scale;
                    var arm = 2.6f * scale;
                    graphics.DrawLine(pen, x - arm, y, x + arm, y);
                    graphics.DrawLine(pen, x, y - arm, x, y + arm);
                }
            }
            return bitmap;
        }

        // A waste bin.
        internal static Bitmap CreateDeleteIcon(int size)
        {
            var bitmap = new Bitmap(size, size);
            using (var graphics = Graphics.FromImage(bitmap))
            {
                graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                graphics.Clear(Color.Transparent);
                var scale = size / 16f;
                // This pen's ends stay square because, unlike the Add icon, no round caps are set.
                using (var pen = new Pen(Color.FromArgb(0x46, 0x46, 0x46), Math.Max(1.3f, 1.5f * scale)))
                {
                    // These lines draw the lid, then the three-sided handle, the tapering sides,
                    // the base and two inner slats.
                    graphics.DrawLine(pen, 2.6f * scale, 4.4f * scale, 13.4f * scale, 4.4f * scale);
                    graphics.DrawLine(pen, 6.2f * scale, 2.6f * scale, 9.8f * scale, 2.6f * scale);
                    graphics.DrawLine(pen, 6.2f * scale, 2.6f * scale, 6.2f * scale, 4.4f * scale);
                    graphics.DrawLine(pen, 9.8f * scale, 2.6f * scale, 9.8f * scale, 4.4f * scale);
                    graphics.DrawLine(pen, 4.0f * scale, 4.4f * scale, 4.9f * scale, 13.4f * scale);
                    graphics.DrawLine(pen, 12.0f * scale, 4.4f * scale, 11.1f * scale, 13.4f * scale);
                    graphics.DrawLine(pen, 4.9f * scale, 13.4f * scale, 11.1f * scale, 13.4f * scale);
                    graphics.DrawLine(pen, 6.8f * scale, 6.4f * scale, 7.0f * scale, 11.4f * scale);
                    graphics.DrawLine(pen, 9.2f * scale, 6.4f * scale, 9.0f * scale, 11.4f * scale);
                }
            }
            return bitmap;
        }
    }
}
