// Stand-in for DevExpress: the PDF viewer control. It shows the pages as blank sheets with their annotations' outlines; it does not render page content.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using DevExpress.Pdf;
using DevExpress.XtraPdfViewer.Commands;

namespace DevExpress.XtraPdfViewer
{
    /// <summary>
    /// Holds one document, loaded through PdfDocumentProcessor, and shows it in a PdfPageSurface
    /// beside a navigation pane with the document's attachments. Changes made through
    /// GetDocumentFacade() are made in the held document, so SaveDocument writes them.
    /// </summary>
    public class PdfViewer : Control
    {
        /// <summary>Screen pixels per page point at 100 %.</summary>
        const double PixelsPerPointAt100 = 96.0 / 72.0;
        const float MinZoom = 10f;
        const float MaxZoom = 1000f;

        readonly PdfPageSurface surface;
        readonly PdfNavigationPane navigationPane;
        readonly Dictionary<Type, object> services = new Dictionary<Type, object>();
        PdfDocumentProcessor processor;
        PdfDocumentProperties documentProperties;
        PdfZoomMode zoomMode = PdfZoomMode.ActualSize;
        float zoomFactor = 100f;
        int currentPageNumber;

        public PdfViewer()
        {
            surface = new PdfPageSurface(this) { Dock = DockStyle.Fill };
            navigationPane = new PdfNavigationPane(this) { Dock = DockStyle.Left, Visible = false };
            // The pane is added last so that it is docked first and the surface fills the rest.
            Controls.Add(surface);
            Controls.Add(navigationPane);
            services[typeof(IPdfViewerCommandFactoryService)] = new PdfViewerCommandFactoryService(this);
        }

        public event EventHandler<PdfZoomChangedEventArgs> ZoomChanged;

        public event EventHandler<PdfScrollPositionChangedEventArgs> ScrollPositionChanged;

        public event EventHandler<PdfCurrentPageChangedEventArgs> CurrentPageChanged;

        public event EventHandler<PdfDocumentChangedEventArgs> DocumentChanged;

        public event EventHandler<PdfDocumentClosingEventArgs> DocumentClosing;

        public bool IsDocumentOpened
        {
            get { return processor != null; }
        }

        /// <summary>The file the document was loaded from or last saved to.</summary>
        public string DocumentFilePath { get; private set; }

        public int PageCount
        {
            get { return IsDocumentOpened ? processor.Document.Pages.Count : 0; }
        }

        /// <summary>1-based; 0 without a document. Setting it scrolls that page to the top.</summary>
        public int CurrentPageNumber
        {
            get { return currentPageNumber; }
            set
            {
                if (!IsDocumentOpened)
                {
                    return;
                }
                int page = Math.Max(1, Math.Min(value, PageCount));
                surface.ScrollToPage(page);
                SetCurrentPage(page);
            }
        }

        public PdfZoomMode ZoomMode
        {
            get { return zoomMode; }
            set
            {
                zoomMode = value;
                if (value == PdfZoomMode.ActualSize)
                {
                    ZoomAbout(100f, Point.Empty);
                }
            }
        }

        /// <summary>In percent: at 100 one page point is 96/72 screen pixels.</summary>
        public float ZoomFactor
        {
            get { return zoomFactor; }
            set
            {
                zoomMode = PdfZoomMode.Custom;
                ZoomAbout(value, Point.Empty);
            }
        }

        /// <summary>The facts of the loaded file and its document information; null without a document.</summary>
        public PdfDocumentProperties DocumentProperties
        {
            get { return documentProperties; }
        }

        public int NavigationPaneWidth
        {
            get { return navigationPane.Width; }
            set { navigationPane.Width = Math.Max(0, value); }
        }

        /// <summary>What the viewer keeps about the loaded document; null without a document.</summary>
        internal PdfDocumentState DocumentState { get; private set; }

        internal double PixelsPerPoint
        {
            get { return zoomFactor / 100.0 * PixelsPerPointAt100; }
        }

        internal IList<PdfPage> DocumentPages
        {
            get { return IsDocumentOpened ? processor.Document.Pages : (IList<PdfPage>)new PdfPage[0]; }
        }

        internal IReadOnlyList<PdfPageFacade> FacadePages
        {
            get { return IsDocumentOpened ? processor.DocumentFacade.Pages : null; }
        }

        /// <summary>
        /// Loads a PDF file, closing the one shown before. The file is read whole and not kept open.
        /// </summary>
        public void LoadDocument(string path)
        {
            PdfDocumentProcessor loaded = new PdfDocumentProcessor();
            try
            {
                using (MemoryStream stream = new MemoryStream(File.ReadAllBytes(path)))
                {
                    loaded.LoadDocument(stream, true);
                }
            }
            catch
            {
                loaded.Dispose();
                throw;
            }
            CloseDocument();
            processor = loaded;
            DocumentFilePath = Path.GetFullPath(path);
            documentProperties = new PdfDocumentProperties(DocumentFilePath, processor.Document);
            DocumentState = new PdfDocumentState(processor.Document);
            navigationPane.Visible = true;
            navigationPane.Attachments.Clear();
            navigationPane.Attachments.EnsureAttachments();
            if (zoomMode == PdfZoomMode.ActualSize)
            {
                zoomFactor = 100f;
            }
            surface.UpdateLayout();
            surface.ScrollToPage(1);
            DocumentChanged?.Invoke(this, new PdfDocumentChangedEventArgs());
            SetCurrentPage(1);
        }

        /// <summary>Closes the document, raising DocumentClosing first.</summary>
        public void CloseDocument()
        {
            if (!IsDocumentOpened)
            {
                return;
            }
            DocumentClosing?.Invoke(this, new PdfDocumentClosingEventArgs());
            processor.Dispose();
            processor = null;
            DocumentFilePath = null;
            documentProperties = null;
            DocumentState = null;
            navigationPane.Attachments.Clear();
            navigationPane.Visible = false;
            surface.UpdateLayout();
            DocumentChanged?.Invoke(this, new PdfDocumentChangedEventArgs());
            SetCurrentPage(0);
        }

        /// <summary>Writes the held document, with every change made to it, to a file.</summary>
        public void SaveDocument(string path)
        {
            if (!IsDocumentOpened)
            {
                throw new InvalidOperationException("No document is open.");
            }
            processor.SaveDocument(path, new PdfSaveOptions());
            DocumentFilePath = Path.GetFullPath(path);
            documentProperties = new PdfDocumentProperties(DocumentFilePath, processor.Document);
        }

        /// <summary>The annotation facade of the held document; null without a document.</summary>
        public PdfDocumentFacade GetDocumentFacade()
        {
            return IsDocumentOpened ? processor.DocumentFacade : null;
        }

        public PdfPageInfo GetPageInfo(int pageNumber)
        {
            if (pageNumber < 1 || pageNumber > PageCount)
            {
                throw new ArgumentOutOfRangeException("pageNumber");
            }
            return new PdfPageInfo(processor.Document.Pages[pageNumber - 1].CropBox);
        }

        /// <summary>
        /// The page and page-space point (y up, the page's rotation undone) under a point of this
        /// control's client area. Off the pages it is null when inPageBounds is true, else the
        /// point is taken on the nearest page. Null without a document.
        /// </summary>
        public PdfDocumentPosition GetDocumentPosition(PointF clientPoint, bool inPageBounds)
        {
            if (!IsDocumentOpened)
            {
                return null;
            }
            return surface.PositionAt(new PointF(clientPoint.X - surface.Left, clientPoint.Y - surface.Top), inPageBounds);
        }

        /// <summary>A document position as a point of this control's client area.</summary>
        public PointF GetClientPoint(PdfDocumentPosition position)
        {
            PointF point = surface.ToSurface(position);
            return new PointF(point.X + surface.Left, point.Y + surface.Top);
        }

        public T GetService<T>()
        {
            object service;
            return services.TryGetValue(typeof(T), out service) ? (T)service : default(T);
        }

        public void AddService(Type serviceType, object serviceInstance)
        {
            services[serviceType] = serviceInstance;
        }

        public void RemoveService(Type serviceType)
        {
            services.Remove(serviceType);
        }

        /// <summary>
        /// Sets the zoom factor, keeping the document point under the given point of the page
        /// surface where it was.
        /// </summary>
        internal void ZoomAbout(float factor, Point surfacePoint)
        {
            factor = Math.Max(MinZoom, Math.Min(MaxZoom, factor));
            if (factor == zoomFactor)
            {
                return;
            }
            PdfDocumentPosition anchor = surface.PositionAt(surfacePoint, false);
            zoomFactor = factor;
            surface.UpdateLayout();
            if (anchor != null)
            {
                surface.ScrollPositionTo(anchor, surfacePoint);
            }
            ZoomChanged?.Invoke(this, new PdfZoomChangedEventArgs());
        }

        void SetCurrentPage(int page)
        {
            if (page == currentPageNumber)
            {
                return;
            }
            currentPageNumber = page;
            CurrentPageChanged?.Invoke(this, new PdfCurrentPageChangedEventArgs());
        }

        internal void OnSurfaceScrolled()
        {
            ScrollPositionChanged?.Invoke(this, new PdfScrollPositionChangedEventArgs());
            if (IsDocumentOpened)
            {
                SetCurrentPage(Math.Max(1, surface.MostVisiblePage()));
            }
        }

        /// <summary>Invalidating the viewer repaints the pages, with the annotations read again.</summary>
        protected override void OnInvalidated(InvalidateEventArgs e)
        {
            base.OnInvalidated(e);
            surface.Invalidate();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && processor != null)
            {
                processor.Dispose();
                processor = null;
            }
            base.Dispose(disposing);
        }
    }
}
