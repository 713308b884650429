/*
 * Shows a popup list of the user's saved signatures and keeps them as protected files for each
 * user. Each time the popup opens, RebuildList asks SignatureStore.GetAll for the signatures. It
 * builds one row per signature, with a thumbnail, a pick button and a delete button, and ends with
 * an add button. Picking a signature raises SignatureSelected and the add button raises
 * AddRequested, both after the popup is hidden. Deleting calls SignatureStore.Delete and rebuilds
 * the list. SignatureStore writes each signature as a versioned binary record, protected with the
 * Windows data protection API, and returns them in creation order.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using AlroVo.Annotations;
using AlroVo.Helpers;
using DevExpress.Utils;
using DevExpress.XtraBars;
using DevExpress.XtraBars.Ribbon;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;

namespace AlroVo.Signatures
{
	internal sealed class SignaturePopup : PopupControlContainer
	{
		/// <summary>
		/// Unscaled pixel sizes; every use passes them through Scale so the layout follows UiScale.
		/// </summary>
		private const int PopupWidth = 340;
		private const int RowHeight = 68;
		private const int ThumbWidth = 84;
		private const int ThumbHeight = 52;
		private const int AddButtonHeight = 44;
		private const int DeleteButtonSize = 48;
		private const int TrashIconSize = 24;
		/// <summary>
		/// Shared by all popups and keyed by scaled pixel size, so each size is drawn only once.
		/// </summary>
		private static readonly Dictionary<int, Image> trashIcons = new Dictionary<int, Image>();
		/// <summary>
		/// Thumbnails made for the current rows; they stay alive while the buttons show them and
		/// are disposed on the next rebuild or on Dispose.
		/// </summary>
		private readonly List<Image> thumbnails = new List<Image>();

		internal event EventHandler<SignatureSelectedEventArgs> SignatureSelected;
		internal event EventHandler AddRequested;

		internal SignaturePopup(RibbonControl ribbon)
		{
			this.Ribbon = ribbon;
			this.BorderStyle = BorderStyles.NoBorder;
			this.ShowCloseButton = false;
			this.ShowSizeGrip = false;
			this.Padding = new Padding(this.Scale(6));
			// Rebuilding before every opening keeps the list in step with the files on disk,
			// including changes made since the last opening.
			this.BeforePopup += delegate
			{
				this.RebuildList();
			};
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				this.ClearThumbnails();
			base.Dispose(disposing);
		}

		private void RebuildList()
		{
			this.SuspendLayout();
			try
			{
				// The controls are copied out first so they can still be disposed after Clear has
				// removed them from the collection.
				Control[] controls = new Control[this.Controls.Count];
				this.Controls.CopyTo(controls, 0);
				this.Controls.Clear();
				foreach (Control control in controls)
					control.Dispose();
				this.ClearThumbnails();

				IList<SavedSignature> signatures;
				try
				{
					signatures = SignatureStore.GetAll();
				}
				catch (Exception ex)
				{
					// If listing fails, the popup still opens and shows only the add button.
					signatures = new List<SavedSignature>();
					LogHelper.LogEvent("Signatures could not be listed: " + ex.Message);
				}

				int top = this.Padding.Top;
				int width = this.Scale(PopupWidth) - this.Padding.Horizontal;
				foreach (SavedSignature signature in signatures)
				{
					this.Controls.Add(this.CreateRow(signature, new Rectangle(this.Padding.Left, top, width, this.Scale(RowHeight))));
					top += this.Scale(RowHeight) + this.Scale(2);
				}

				SimpleButton add = new SimpleButton
				{
					Text = LocalizationHelper.TranslateText("Add new signature")
				};
				// The extra gap only appears when rows exist. For example, if Scale returns its
				// input unchanged, two rows start at 6 and 76, the add button sits at 146 + 4 =
				// 150, and the popup is 194 + 6 = 200 pixels high and 340 wide.
				add.Bounds = new Rectangle(this.Padding.Left, (top + (signatures.Count > 0 ? this.Scale(4) : 0)), width, this.Scale(AddButtonHeight));
				add.ImageOptions.ImageUri.Uri = "Add;Size16x16";
				add.ImageOptions.Location = ImageLocation.MiddleLeft;
				add.Click += delegate
				{
					this.HidePopup();
					if (this.AddRequested != null)
						this.AddRequested(this, EventArgs.Empty);
				};
				this.Controls.Add(add);
				this.Size = new Size(this.Scale(PopupWidth), add.Bottom + this.Padding.Bottom);
			}
			finally
			{
				this.ResumeLayout();
			}
		}

		private Control CreateRow(SavedSignature signature, Rectangle bounds)
		{
			Image thumbnail = null;
			try
			{
				// The full-size image is disposed at once; only the thumbnail is kept. If anything
				// here throws, the row is still built, just without an image.
				using (Image image = signature.CreateImage())
					thumbnail = SignatureImage.CreateThumbnail(image, this.Scale(ThumbWidth), this.Scale(ThumbHeight));
				this.thumbnails.Add(thumbnail);
			}
			catch (Exception ex)
			{
				LogHelper.LogEvent("Signature thumbnail failed: " + ex.Message);
			}

			PanelControl row = new PanelControl { Bounds = bounds, BorderStyle = BorderStyles.NoBorder };
			// The delete button is capped at the row height. With the default sizes at unit scale
			// it is 48 pixels, which leaves the pick button 328 - 48 - 4 = 276 wide and centres
			// the delete button at y = (68 - 48) / 2 = 10.
			int deleteSize = Math.Min(this.Scale(DeleteButtonSize), bounds.Height);
			SimpleButton item = new SimpleButton
			{
				Text = signature.Name,
				PaintStyle = PaintStyles.Light,
				Bounds = new Rectangle(0, 0, bounds.Width - deleteSize - this.Scale(4), bounds.Height),
				ToolTip = LocalizationHelper.TranslateText("Place this signature in the document")
			};
			item.ImageOptions.Image = thumbnail;
			item.ImageOptions.Location = ImageLocation.MiddleLeft;
			item.ImageOptions.ImageToTextIndent = this.Scale(12);
			item.Appearance.TextOptions.HAlignment = HorzAlignment.Near;
			item.Appearance.TextOptions.Trimming = Trimming.EllipsisCharacter;
			item.Click += delegate
			{
				this.HidePopup();
				if (this.SignatureSelected != null)
					this.SignatureSelected(this, new SignatureSelectedEventArgs(signature));
			};

			SimpleButton delete = new SimpleButton
			{
				PaintStyle = PaintStyles.Light,
				Bounds = new Rectangle(bounds.Width - deleteSize, (bounds.Height - deleteSize) / 2, deleteSize, deleteSize),
				ToolTip = LocalizationHelper.TranslateText("Delete saved signature")
			};
			// The icon comes from the shared static cache, so the rows never own or dispose it.
			delete.ImageOptions.Image = GetTrashIcon(this.Scale(TrashIconSize));
			delete.ImageOptions.Location = ImageLocation.MiddleCenter;
			delete.Click += delegate
			{
				// The deletion is deferred until the click handler has returned, because
				// RebuildList disposes this very button.
				this.BeginInvoke((Action)(() => this.DeleteSignature(signature)));
			};

			row.Controls.Add(item);
			row.Controls.Add(delete);
			return row;
		}

		private void DeleteSignature(SavedSignature signature)
		{
			try
			{
				SignatureStore.Delete(signature.Id);
			}
			catch (Exception ex)
			{
				// Even when deletion fails, the list is still rebuilt below.
				XtraMessageBox.Show(ex.Message, Application.ProductName + " - Error occurred (delete signature)", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
			int heightBefore = this.Height;
			this.RebuildList();
			Form form = this.FindForm();
			// The hosting form is grown or shrunk by the same amount the popup changed, so the
			// form keeps fitting the shorter or longer list.
			if (form != null && this.Height != heightBefore)
				form.Height += (this.Height - heightBefore);
		}

		private int Scale(int value)
		{
			return UiScale.Scale(value);
		}

		// A small trash can icon, cached per size.
		private static Image GetTrashIcon(int size)
		{
			Image existing;
			// Cached images are returned as they are and never disposed, so callers must not
			// dispose them.
			if (trashIcons.TryGetValue(size, out existing))
				return existing;
			Bitmap image = new Bitmap(size, size);
			using (Graphics g = Graphics.FromImage(image))
			using (Pen pen = new Pen(Color.FromArgb(128, 128, 128), 1.4f))
			{
				g.SmoothingMode = SmoothingMode.AntiAlias;
				g.Clear(Color.Transparent);
				g.ScaleTransform(size / 16f, size / 16f);  // drawn on a 16x16 grid
				g.DrawLine(pen, 2.5f, 4f, 13.5f, 4f);      // lid
				g.DrawLines(pen, new PointF[] {
					new PointF(6f, 4f), new PointF(6f, 2f),
					new PointF(10f, 2f), new PointF(10f, 4f),  // handle
				});
				g.DrawLines(pen, new PointF[] {
					new PointF(4f, 5f), new PointF(5f, 14f),
					new PointF(11f, 14f), new PointF(12f, 5f),  // can, slightly tapered
				});
				g.DrawLine(pen, 6.8f, 7f, 7f, 12f);        // ribs
				g.DrawLine(pen, 9.2f, 7f, 9f, 12f);
			}
			trashIcons[size] = image;
			return image;
		}

		private void ClearThumbnails()
		{
			foreach (Image image in this.thumbnails)
				image.Dispose();
			this.thumbnails.Clear();
		}
	}

	internal sealed class SavedSignature
	{
		public string Id { get; set; }
		public string Name { get; set; }
		public DateTime Created { get; set; }
		public byte[] PngData { get; set; }

		public Image CreateImage()
		{
			// Image.FromStream needs its stream to stay open, so the pixels are copied into a new
			// Bitmap before the stream is closed.
			using (System.IO.MemoryStream stream = new System.IO.MemoryStream(this.PngData))
			using (Image image = Image.FromStream(stream))
				return new Bitmap(image);
		}
	}

	/// <summary>
	/// Keeps one file per signature in a folder under the user's application data; the file name is
	/// the signature Id plus the extension.
	/// </summary>
	internal static class SignatureStore
	{
		internal const int MaxSignatures = 5;
		private const int FormatVersion = 1;
		private const string FileExtension = ".sig";
		private static readonly byte[] Entropy = System.Text.Encoding.UTF8.GetBytes("Mellator.PdfStudio.Signature.v1");

		private static string Folder
		{
			get
			{
				return System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Mellator", "PDF Studio", "Signatures");
			}
		}

		internal static IList<SavedSignature> GetAll()
		{
			List<SavedSignature> signatures = new List<SavedSignature>();
			if (!System.IO.Directory.Exists(Folder))
				return signatures;
			// Files that fail to decrypt or parse are logged and skipped, so one bad file does not
			// hide the others.
			foreach (string file in System.IO.Directory.GetFiles(Folder, "*" + FileExtension))
			{
				try
				{
					signatures.Add(Read(file));
				}
				catch (Exception ex)
				{
					LogHelper.LogEvent("Signature file could not be read: " + System.IO.Path.GetFileName(file) + " (" + ex.Message + ")");
				}
			}
			// Sorting by Created, oldest first, sets the order of the rows in the popup.
			return signatures.OrderBy(x => x.Created).ToList();
		}

		internal static int Count
		{
			// Counts files by extension alone, without reading them.
			get { return System.IO.Directory.Exists(Folder) ? System.IO.Directory.GetFiles(Folder, "*" + FileExtension).Length : 0; }
		}

		internal static SavedSignature Add(Image image, string name)
		{
			// The limit is checked against the current file count before anything is written.
			if (Count >= MaxSignatures)
				throw new InvalidOperationException(LocalizationHelper.TranslateFormat("You can save a maximum of {0} signatures.", MaxSignatures));
			SavedSignature signature = new SavedSignature
			{
				Id = Guid.NewGuid().ToString("N"),
				Name = string.IsNullOrWhiteSpace(name) ? "Signature" : name.Trim(),
				Created = DateTime.UtcNow,
				PngData = ToPng(image)
			};
			System.IO.Directory.CreateDirectory(Folder);
			Write(signature, System.IO.Path.Combine(Folder, signature.Id + FileExtension));
			return signature;
		}

		internal static void Delete(string id)
		{
			// Rejecting invalid file-name characters keeps the id a single file name inside the
			// folder; empty or rejected ids, and files that do not exist, are ignored without
			// error.
			if (string.IsNullOrEmpty(id) || id.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) >= 0)
				return;
			string path = System.IO.Path.Combine(Folder, id + FileExtension);
			if (System.IO.File.Exists(path))
				System.IO.File.Delete(path);
		}

		internal static byte[] ToPng(Image image)
		{
			using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
			{
				image.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
				return stream.ToArray();
			}
		}

		private static SavedSignature Read(string file)
		{
			byte[] protectedData = System.IO.File.ReadAllBytes(file);
			// With CurrentUser scope, only the same Windows user can unprotect the file, and the
			// Entropy bytes must match those that Write used.
			byte[] data = System.Security.Cryptography.ProtectedData.Unprotect(protectedData, Entropy, System.Security.Cryptography.DataProtectionScope.CurrentUser);
			using (System.IO.BinaryReader reader = new System.IO.BinaryReader(new System.IO.MemoryStream(data), System.Text.Encoding.UTF8))
			{
				int version = reader.ReadInt32();
				if (version != FormatVersion)
					throw new System.IO.InvalidDataException("Unsupported signature file version " + version);
				// The Id is not stored in the record; it is taken from the file name. The fields
				// are read in the same order Write wrote them.
				return new SavedSignature
				{
					Id = System.IO.Path.GetFileNameWithoutExtension(file),
					Name = reader.ReadString(),
					Created = DateTime.FromBinary(reader.ReadInt64()),
					PngData = reader.ReadBytes(reader.ReadInt32())
				};
			}
		}

		private static void Write(SavedSignature signature, string file)
		{
			byte[] data;
			using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
			using (System.IO.BinaryWriter writer = new System.IO.BinaryWriter(stream, System.Text.Encoding.UTF8))
			{
				// Record layout: int32 version, length-prefixed UTF-8 name, int64 Created, int32
				// PNG length, then the PNG bytes.
				writer.Write(FormatVersion);
				writer.Write(signature.Name);
				// ToBinary keeps the DateTimeKind, so the UTC time set in Add comes back as UTC
				// through FromBinary.
				writer.Write(signature.Created.ToBinary());
				writer.Write(signature.PngData.Length);
				writer.Write(signature.PngData);
				writer.Flush();
				data = stream.ToArray();
			}
			byte[] protectedData = System.Security.Cryptography.ProtectedData.Protect(data, Entropy, System.Security.Cryptography.DataProtectionScope.CurrentUser);
			System.IO.File.WriteAllBytes(file, protectedData);
		}
	}
}
