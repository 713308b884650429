/*
 * Builds the main window: a ribbon with Home (File and Edit groups) and Help pages above a
 * PdfViewer, with each button routed to the viewer, a dialog or the AnnotationToolManager. The
 * window's position and size come from the settings in the constructor and are saved on closing. A
 * file handed to the constructor is loaded in OnLoad, and every load raises DocumentChanged, which
 * re-attaches the tools and the attachment pane buttons and refreshes the caption. Minimising
 * sends the window to a TrayIcon through ShowInTray, and after the window is first shown an update
 * check runs on a worker thread and hands its dialog back to the UI thread.
 */
using System;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraBars.Ribbon;
using DevExpress.XtraPdfViewer;
using DevExpress.XtraPdfViewer.Commands;
using AlroVo.Annotations;
using AlroVo.Helpers;
using AlroVo.Properties;
using AlroVo.Signatures;
using AlroVo.Tray;

namespace AlroVo
{
    /// <summary>
    /// The main window: the ribbon over the viewer. Minimising moves it to the notification area.
    /// </summary>
    public class MainForm : Form
    {
        /// <summary>
        /// The caption when no document is open, and the suffix after the file name when one is.
        /// </summary>
        private const string ProductTitle = "PDF Studio";

        private readonly string startFile;
        private readonly PdfViewer viewer;
        private readonly RibbonControl ribbon;
        /// <summary>
        /// Shared by the Picture, Signature, Text and Draw buttons and by both style popups; its
        /// ActiveToolChanged event keeps the Text and Draw buttons pressed or released.
        /// </summary>
        private readonly AnnotationToolManager tools;
        /// <summary>
        /// Null while the window is on screen; ShowInTray(true) sets it and ShowInTray(false)
        /// clears it, so it is not readonly.
        /// </summary>
        private TrayIcon trayIcon;
        private readonly SignaturePopup signaturePopup;
        private readonly TextPropertiesPopup textPopup;
        private readonly InkPropertiesPopup inkPopup;
        private readonly BarButtonItem textButton;
        private readonly BarButtonItem inkButton;
        /// <summary>
        /// The state seen at the previous resize; it starts as Normal, so the first minimise counts
        /// as a change.
        /// </summary>
        private FormWindowState lastWindowState;

        /// <summary>
        /// filePath, when not empty, is opened once the window loads.
        /// </summary>
        public MainForm(string filePath)
        {
            LocalizationHelper.Localize(this);
            startFile = filePath;

            Text = ProductTitle;
            Icon = Resources.pdf32ico;
            Size = new Size(1100, 800);
            StartPosition = FormStartPosition.CenterScreen;
            // The saved position is used only when its top-left corner is on a screen.
            Point location = Settings.Default.WindowLocation;
            Size size = Settings.Default.WindowSize;
            // A saved size with zero width or height keeps the centred 1100 by 800 default.
            if (size.Width > 0 && size.Height > 0 && WindowsHelper.IsOnScreen(location.Y, location.X))
            {
                StartPosition = FormStartPosition.Manual;
                Location = location;
                Size = size;
            }

            viewer = new PdfViewer { Dock = DockStyle.Fill };
            ribbon = new RibbonControl();
            tools = new AnnotationToolManager();

            RibbonPage homePage = new RibbonPage(LocalizationHelper.TranslateText("Home"));
            RibbonPageGroup fileGroup = new RibbonPageGroup(LocalizationHelper.TranslateText("File"));
            RibbonPageGroup editGroup = new RibbonPageGroup(LocalizationHelper.TranslateText("Edit"));
            homePage.Groups.Add(fileGroup);
            homePage.Groups.Add(editGroup);
            RibbonPage helpPage = new RibbonPage(LocalizationHelper.GetString("Main_Tab_Help", "Help"));
            RibbonPageGroup helpGroup = new RibbonPageGroup(LocalizationHelper.GetString("Main_Group_Help", "Help"));
            helpPage.Groups.Add(helpGroup);
            ribbon.Pages.Add(homePage);
            ribbon.Pages.Add(helpPage);

            AddButton(fileGroup, LocalizationHelper.GetString("Main_Open", "Open"), OpenButton_ItemClick);
            AddButton(fileGroup, LocalizationHelper.GetString("Main_SaveAs", "Save as"), SaveAsButton_ItemClick);
            AddButton(fileGroup, LocalizationHelper.TranslateText("Document properties"), PropertiesButton_ItemClick);

            // Picking a stored signature starts placing its image; the add entry opens
            // AddSignatureForm instead.
            signaturePopup = new SignaturePopup(ribbon);
            signaturePopup.SignatureSelected += SignaturePopup_SignatureSelected;
            signaturePopup.AddRequested += SignaturePopup_AddRequested;
            BarButtonItem signatureButton = AddButton(editGroup, LocalizationHelper.TranslateText("Signature"), null);
            signatureButton.ButtonStyle = BarButtonStyle.DropDown;
            // With no click handler and ActAsDropDown on, any click on the button only opens the
            // signature list.
            signatureButton.ActAsDropDown = true;
            signatureButton.DropDownControl = signaturePopup;

            AddButton(editGroup, LocalizationHelper.TranslateText("Picture"), PictureButton_ItemClick);

            // Text and Draw start their tool from the button part; the arrow opens the style.
            textPopup = new TextPropertiesPopup(ribbon);
            // The popup is filled from the tools' current style each time it opens, and each edit
            // is pushed back at once, so the popup and the tools never hold two different styles.
            textPopup.BeforePopup += (s, e) => textPopup.ShowStyle(tools.CurrentTextStyle);
            textPopup.PropertiesChanged += (s, e) => tools.SetTextStyle(textPopup.ReadStyle());
            textButton = AddButton(editGroup, LocalizationHelper.TranslateText("Text"), TextButton_ItemClick);
            textButton.ButtonStyle = BarButtonStyle.DropDown;
            // With ActAsDropDown off the button is split: its main part runs TextButton_ItemClick,
            // and only the arrow opens textPopup.
            textButton.ActAsDropDown = false;
            textButton.DropDownControl = textPopup;

            inkPopup = new InkPropertiesPopup(ribbon);
            inkPopup.BeforePopup += (s, e) => inkPopup.ShowStyle(tools.CurrentInkStyle);
            inkPopup.PropertiesChanged += (s, e) => tools.SetInkStyle(inkPopup.ReadStyle());
            inkButton = AddButton(editGroup, LocalizationHelper.TranslateText("Draw"), InkButton_ItemClick);
            inkButton.ButtonStyle = BarButtonStyle.DropDown;
            inkButton.ActAsDropDown = false;
            inkButton.DropDownControl = inkPopup;

            AddButton(helpGroup, LocalizationHelper.TranslateText("Feedback"), FeedbackButton_ItemClick);
            AddButton(helpGroup, LocalizationHelper.GetString("Main_ProgramOptions", "Program options"), OptionsButton_ItemClick);

            // The viewer is added first, so the ribbon docks at the top before the viewer fills
            // the rest.
            Controls.Add(viewer);
            Controls.Add(ribbon);

            // Installed once, before any document is loaded, so every Save as that the viewer runs
            // later goes through this factory.
            AnnotationCommandFactoryService.Install(viewer);
            viewer.DocumentChanged += Viewer_DocumentChanged;
            tools.ActiveToolChanged += Tools_ActiveToolChanged;
            // DocumentMetadataStore.Changed is a static event; OnFormClosed removes this handler
            // so the store no longer holds the closed form.
            DocumentMetadataStore.Changed += UpdateCaption;
        }

        /// <summary>
        /// show true puts the window in the notification area; false removes the icon again and
        /// leaves showing the window to the caller.
        /// </summary>
        public void ShowInTray(bool show)
        {
            if (show)
            {
                // A new icon for each stay in the tray: under Mono an icon once hidden does not
                // dock again.
                if (trayIcon == null)
                {
                    trayIcon = new TrayIcon();
                }
                trayIcon.Display();
                Hide();
            }
            else if (trayIcon != null)
            {
                // The field is cleared before the icon is hidden, so a later ShowInTray(true)
                // makes a fresh icon rather than reusing the one about to be disposed.
                TrayIcon shown = trayIcon;
                trayIcon = null;
                shown.Hide();
                // Disposed later, since the icon's own click or menu handler is still running.
                BeginInvoke(new Action(shown.Dispose));
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // A null or empty path opens nothing, and the caption stays ProductTitle.
            if (!string.IsNullOrEmpty(startFile))
            {
                LoadFile(startFile);
            }
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            if (Settings.Default.ShowTipAtStartup)
            {
                using (TipForm tipForm = new TipForm())
                {
                    // ShowDialog blocks, so the update check below starts only after the tip
                    // window is closed.
                    tipForm.ShowDialog(this);
                }
            }
            // CheckForUpdate catches and logs its own exceptions, so the task is neither awaited
            // nor observed.
            Task.Run(new Action(CheckForUpdate));
        }

        /// <summary>
        /// Only the change into the minimised state moves the window to the tray: under Mono the
        /// state still reads Minimized for a while after the tray restored the window.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            FormWindowState state = WindowState;
            // Example: Normal to Minimized moves the window to the tray; a further resize that
            // still reads Minimized sees lastWindowState already Minimized and does nothing.
            if (state == FormWindowState.Minimized && lastWindowState != FormWindowState.Minimized)
            {
                ShowInTray(true);
            }
            lastWindowState = state;
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            // A handler that cancelled the close leaves the saved placement untouched.
            if (e.Cancel)
            {
                return;
            }
            // When the window is maximised or minimised, RestoreBounds holds its normal bounds, so
            // a maximised window saves the size it had before maximising.
            Rectangle bounds = WindowState == FormWindowState.Normal ? Bounds : RestoreBounds;
            Settings.Default.WindowLocation = bounds.Location;
            Settings.Default.WindowSize = bounds.Size;
            Settings.Default.Save();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            DocumentMetadataStore.Changed -= UpdateCaption;
            tools.Dispose();
            // Only hidden here: the tray menu's Exit closes the window from inside the icon's own
            // handler, and under Mono disposing the icon there hangs the process on its way out.
            if (trayIcon != null)
            {
                trayIcon.Hide();
            }
            base.OnFormClosed(e);
        }

        protected override void Dispose(bool disposing)
        {
            // An icon still held after closing is disposed together with the form.
            if (disposing && trayIcon != null)
            {
                trayIcon.Dispose();
                trayIcon = null;
            }
            base.Dispose(disposing);
        }

        private BarButtonItem AddButton(RibbonPageGroup group, string caption, ItemClickEventHandler click)
        {
            // A button must be in ribbon.Items and linked into a group to appear; a null click
            // leaves a button whose only action is its drop-down.
            BarButtonItem item = new BarButtonItem { Caption = caption };
            if (click != null)
            {
                item.ItemClick += click;
            }
            ribbon.Items.Add(item);
            group.ItemLinks.Add(item);
            return item;
        }

        private void LoadFile(string path)
        {
            try
            {
                viewer.LoadDocument(path);
            }
            catch (Exception ex)
            {
                // A file that fails to load is reported in a message box, and no exception leaves
                // this method.
                MessageBox.Show(this, ex.Message, Application.ProductName + " - " + LocalizationHelper.TranslateText("Error occurred"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }

        /// <summary>
        /// Runs after every load, including the reload after a save with changed document
        /// information.
        /// </summary>
        private void Viewer_DocumentChanged(object sender, PdfDocumentChangedEventArgs e)
        {
            // Attach runs on every load, so the tools always work against the document the viewer
            // currently shows.
            tools.Attach(viewer);
            AttachmentPaneButtons.Install(viewer);
            UpdateCaption();
        }

        private void UpdateCaption()
        {
            // Only the file name is used; with no open document, or no file path, the caption is
            // just ProductTitle.
            string name = viewer.IsDocumentOpened ? Path.GetFileName(viewer.DocumentFilePath) : null;
            if (string.IsNullOrEmpty(name))
            {
                Text = ProductTitle;
                return;
            }
            // The star marks document information that is only written on the next Save as.
            Text = name + (DocumentMetadataStore.HasChanges(viewer) ? " *" : string.Empty) + " - " + ProductTitle;
        }

        private void Tools_ActiveToolChanged(object sender, EventArgs e)
        {
            // Both states come from the single ActiveTool, so at most one button is down, and
            // Placement or None releases both.
            textButton.Down = tools.ActiveTool == AnnotationTool.Text;
            inkButton.Down = tools.ActiveTool == AnnotationTool.Ink;
        }

        private void OpenButton_ItemClick(object sender, ItemClickEventArgs e)
        {
            // An empty or null path means the dialog was cancelled.
            string path = FileHelper.Open();
            if (!string.IsNullOrEmpty(path))
            {
                LoadFile(path);
            }
        }

        private void SaveAsButton_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (!viewer.IsDocumentOpened)
            {
                return;
            }
            // The factory installed in the constructor hands out the annotation-aware command.
            viewer.GetService<IPdfViewerCommandFactoryService>().CreateCommand(PdfViewerCommandId.SaveAsFile).Execute();
        }

        private void PropertiesButton_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (!viewer.IsDocumentOpened)
            {
                return;
            }
            // Only page 1's crop box is measured, so the size shown is that of the first page.
            var cropBox = viewer.GetPageInfo(1).CropBox;
            using (DocumentPropertiesForm form = new DocumentPropertiesForm())
            {
                form.DocumentProperties = viewer.DocumentProperties;
                form.NumberOfPages = viewer.PageCount;
                // Page points are 1/72 inch.
                form.PageSize = string.Format("{0:0} x {1:0} mm", cropBox.Width * 25.4 / 72, cropBox.Height * 25.4 / 72);
                form.Viewer = viewer;
                form.ShowDialog(this);
            }
        }

        private void SignaturePopup_SignatureSelected(object sender, SignatureSelectedEventArgs e)
        {
            tools.StartPlacement(viewer, e.Signature.CreateImage(), AnnotationKind.Signature);
        }

        private void SignaturePopup_AddRequested(object sender, EventArgs e)
        {
            using (AddSignatureForm form = new AddSignatureForm())
            {
                // A cancelled form, or one without a prepared image, neither saves a signature nor
                // starts a placement.
                if (form.ShowDialog(this) != DialogResult.OK || form.PreparedImage == null)
                {
                    return;
                }
                if (form.SaveSignature)
                {
                    // A failure to store the signature only shows a warning; the signature is
                    // still placed below.
                    try
                    {
                        SignatureStore.Add(form.PreparedImage, form.SignatureName);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(this, ex.Message, Application.ProductName + " - " + LocalizationHelper.TranslateText("Error occurred"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }
                // A copy, since the form disposes its own picture.
                tools.StartPlacement(viewer, new Bitmap(form.PreparedImage), AnnotationKind.Signature);
            }
        }

        private void PictureButton_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (!viewer.IsDocumentOpened)
            {
                return;
            }
            string path;
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Title = LocalizationHelper.TranslateText("Choose picture");
                dialog.Filter = LocalizationHelper.TranslateText("Images") + "|*.png;*.jpg;*.jpeg;*.bmp;*.gif;*.tif;*.tiff";
                if (dialog.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }
                path = dialog.FileName;
            }
            Bitmap image;
            // A picture that cannot be loaded is reported, and no placement starts.
            try
            {
                image = SignatureImage.LoadFromFile(path);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, Application.ProductName + " - " + LocalizationHelper.TranslateText("Error occurred"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            tools.StartPlacement(viewer, image, AnnotationKind.Image);
        }

        private void TextButton_ItemClick(object sender, ItemClickEventArgs e)
        {
            // A second click on the pressed button ends the tool.
            if (tools.ActiveTool == AnnotationTool.Text)
            {
                tools.CancelAll();
            }
            else
            {
                // StartText makes Text the active tool; ActiveToolChanged then presses the button.
                tools.StartText(viewer);
            }
        }

        private void InkButton_ItemClick(object sender, ItemClickEventArgs e)
        {
            // Follows the same toggle as the Text button: a click while drawing is active ends it,
            // and any other click starts drawing.
            if (tools.ActiveTool == AnnotationTool.Ink)
            {
                tools.CancelAll();
            }
            else
            {
                tools.StartInk(viewer);
            }
        }

        private void FeedbackButton_ItemClick(object sender, ItemClickEventArgs e)
        {
            using (FeedbackForm form = new FeedbackForm())
            {
                form.ShowDialog(this);
            }
        }

        private void OptionsButton_ItemClick(object sender, ItemClickEventArgs e)
        {
            using (OptionsForm form = new OptionsForm())
            {
                form.ShowDialog(this);
            }
        }

        /// <summary>
        /// Runs off the UI thread; only the update dialog is shown, on the UI thread. A failed
        /// check is logged.
        /// </summary>
        private void CheckForUpdate()
        {
            try
            {
                UpdateHelper.UpdateCheckData data = UpdateHelper.GetUpdateCheckData(true);
                // Without an answer the silent check returns null rather than throwing.
                if (data == null)
                {
                    LogHelper.LogEvent("Update check failed: the update server gave no version.");
                    return;
                }
                if (string.IsNullOrEmpty(data.LatestVersion)
                    || !UpdateHelper.IsNewerVersion(data.LatestVersion)
                    || data.LatestVersion == Settings.Default.SkipThisVersion)
                {
                    return;
                }
                Models.VersionHistory history = UpdateHelper.GetVersionHistory(data.LatestVersion, data);
                // The window may have closed while the version data was being fetched; no dialog
                // is queued for a disposed form.
                if (history == null || IsDisposed)
                {
                    return;
                }
                BeginInvoke(new Action(() =>
                {
                    using (UpdateForm form = new UpdateForm())
                    {
                        form.versionHistory = history;
                        // The dialog is shown on the UI thread and owned by this window.
                        form.ShowDialog(this);
                    }
                }));
            }
            catch (Exception ex)
            {
                LogHelper.LogEvent("Update check failed: " + ex.Message);
            }
        }
    }
}
