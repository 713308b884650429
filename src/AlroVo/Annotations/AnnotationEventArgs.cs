/*
 * Event data naming a PDF viewer, a page number and an annotation name; each value is set once by
 * the constructor and cannot be changed afterwards.
 */
using System;
using System.Windows.Forms;
using DevExpress.XtraBars.Ribbon;
using DevExpress.XtraEditors;
using DevExpress.XtraPdfViewer;
using AlroVo.Helpers;
using AlroVo.Signatures;

namespace AlroVo.Annotations
{
	internal sealed class AnnotationEventArgs : EventArgs
	{
		internal AnnotationEventArgs(PdfViewer viewer, int pageNumber, string annotationName)
		{
			this.Viewer = viewer;
			this.PageNumber = pageNumber;
			this.AnnotationName = annotationName;
		}

		internal PdfViewer Viewer { get; private set; }
		internal int PageNumber { get; private set; }
		internal string AnnotationName { get; private set; }
	}
}
