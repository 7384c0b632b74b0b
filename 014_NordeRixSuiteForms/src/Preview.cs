/*
 * Shows a message item in a user control as one of three views stacked in the same space: a
 * read-only rich text box, an embedded web browser, or a scrolling panel painted by a Renderer.
 * Each setter fills its view, brings it to the front and hides the other two. SetBodyObject reads
 * the item's MAPI properties and picks a view: the HTML body first, then the RTF body (rebuilding
 * HTML when the RTF holds \fromhtml), then plain text. Inline images in HTML are written as files
 * in the temp folder and tracked in a list, so Clear, Dispose and the next HTML body can delete
 * them. Browser navigation is blocked while a body is written in, and http, https or mailto links
 * are started outside the control.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using System.IO;
using mshtml;
using System.Text;
using System.Diagnostics;

using Garviria.OnCourse.Ink;
using Garviria.Data;
using Garviria.Mapi;
using NordeRixSuiteAddIn.HelperClasses;

namespace NordeRixSuiteForms
{
	public class Preview : UserControl
	{
		private RichTextBox RTFWindow;
		private AxSHDocVw.AxWebBrowser HTMLWindow;
		private Panel InfinoteWindow;
		private Panel PaintPanel;
		/// <summary>
		/// When null, the paint panel shows placeholder text and fills the whole window. When set,
		/// the panel is made 20 pixels narrower than its window.
		/// </summary>
		private Renderer m_infinoteRenderer;
		/// <summary>
		/// False only while SetBodyHTML writes innerHTML. During that time
		/// HTMLWindow_BeforeNavigate2 cancels every navigation.
		/// </summary>
		private bool m_bAllowNavigation = true;
		/// <summary>
		/// Full paths of temp files written for inline images. The list is null when there are
		/// none, is created by AddObjectFile, and is set back to null by DeleteObjectFiles.
		/// </summary>
		private ArrayList objectFilenames;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public Preview()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			InfinoteWindow.AutoScroll = true;
			// The paint panel is placed inside InfinoteWindow, so the auto-scrolling container
			// holds and scrolls it.
			PaintPanel = new Panel();
			PaintPanel.Parent = InfinoteWindow;
			PaintPanel.Paint += new PaintEventHandler(PaintPanel_Paint);
			PaintPanel.Size = InfinoteWindow.Size;
			// The HTML call runs last, so the browser view ends up on top. Loading about:blank
			// gives the browser a Document that SetBodyHTML can later cast and fill.
			SetBodyRTF("");
			SetBodyHTML("about:blank", null);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				// Deletes the temp image files before the control goes away.
				DeleteObjectFiles();
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Preview));
			this.RTFWindow = new System.Windows.Forms.RichTextBox();
			this.HTMLWindow = new AxSHDocVw.AxWebBrowser();
			this.InfinoteWindow = new System.Windows.Forms.Panel();
			((System.ComponentModel.ISupportInitialize)(this.HTMLWindow)).BeginInit();
			this.SuspendLayout();
			// 
			// RTFWindow
			// 
			this.RTFWindow.BackColor = System.Drawing.SystemColors.Window;
			this.RTFWindow.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.RTFWindow.Dock = System.Windows.Forms.DockStyle.Fill;
			this.RTFWindow.Location = new System.Drawing.Point(0, 0);
			this.RTFWindow.Name = "RTFWindow";
			this.RTFWindow.ReadOnly = true;
			this.RTFWindow.Size = new System.Drawing.Size(464, 376);
			this.RTFWindow.TabIndex = 0;
			this.RTFWindow.Text = "Not initiallized";
			// 
			// HTMLWindow
			// 
			this.HTMLWindow.Dock = System.Windows.Forms.DockStyle.Fill;
			this.HTMLWindow.Enabled = true;
			this.HTMLWindow.Location = new System.Drawing.Point(0, 0);
			this.HTMLWindow.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("HTMLWindow.OcxState")));
			this.HTMLWindow.Size = new System.Drawing.Size(464, 376);
			this.HTMLWindow.TabIndex = 1;
			this.HTMLWindow.BeforeNavigate2 += new AxSHDocVw.DWebBrowserEvents2_BeforeNavigate2EventHandler(this.HTMLWindow_BeforeNavigate2);
			// 
			// InfinoteWindow
			// 
			this.InfinoteWindow.Dock = System.Windows.Forms.DockStyle.Fill;
			this.InfinoteWindow.Location = new System.Drawing.Point(0, 0);
			this.InfinoteWindow.Name = "InfinoteWindow";
			this.InfinoteWindow.Size = new System.Drawing.Size(464, 376);
			this.InfinoteWindow.TabIndex = 2;
			this.InfinoteWindow.Resize += new System.EventHandler(this.ItemWindow_Resize);
			// 
			// Preview
			// 
			this.Controls.Add(this.InfinoteWindow);
			this.Controls.Add(this.HTMLWindow);
			this.Controls.Add(this.RTFWindow);
			this.Name = "Preview";
			this.Size = new System.Drawing.Size(464, 376);
			((System.ComponentModel.ISupportInitialize)(this.HTMLWindow)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		private void PaintPanel_Paint(object sender, PaintEventArgs e)
		{
			if (m_infinoteRenderer == null)
			{
				using (Font font = new Font("Arial", 12))
				{
					e.Graphics.DrawString("No item specified", font, Brushes.Black, 10, 10);
				}
				return;
			}

			// Treats one drawing unit as 1/2540 inch. At 96 dpi the scale is about 0.0378, so a
			// 400-pixel-wide panel gives a clip 10583 units wide.
			float xScale = e.Graphics.DpiX / 2540f;
			float yScale = e.Graphics.DpiY / 2540f;
			System.Drawing.Rectangle clip = new System.Drawing.Rectangle(0, 0, 
				(int)(PaintPanel.Width / xScale), (int)(PaintPanel.Height / yScale));

			// After this transform the renderer draws in those units. The clip above was computed
			// in the same units.
			e.Graphics.ScaleTransform(xScale, yScale);
			// Only page 0 of the renderer's document is drawn.
			m_infinoteRenderer.Draw(e.Graphics, 0, clip, 
				m_infinoteRenderer.Document.Pages[0].Size);
		}

		public void Clear()
		{
			// Removes the temp image files only. The visible view and its contents stay as they
			// are.
			DeleteObjectFiles();
		}

		private void DeleteObjectFiles()
		{
			if (objectFilenames != null)
			{
				foreach (Object filename in objectFilenames)
				{
					try
					{
						// A failed delete is ignored. The file stays on disk, and its path is lost
						// once the list is cleared below.
						File.Delete(filename.ToString());
					}
					catch (Exception)
					{
					}
				}
				objectFilenames = null;
			}
		}

		private void AddObjectFile(string path)
		{
			if (objectFilenames == null)
			{
				objectFilenames = new ArrayList();
			}
			objectFilenames.Add(path);
		}

		private bool FindObjectFile(string path)
		{
			if (objectFilenames == null)
			{
				return false;
			}
			foreach (Object filename in objectFilenames)
			{
				// The comparison ignores case, so two paths that differ only in letter case count
				// as the same file.
				if (String.Compare(filename.ToString(), path, true) == 0)
				{
					return true;
				}
			}
			return false;
		}

		private void ItemWindow_Resize(object sender, EventArgs e)
		{
			if (m_infinoteRenderer == null)
			{
				PaintPanel.Size = InfinoteWindow.Size;
			}
			else
			{
				// Keeps the same 20-pixel-narrower width that SetInfinoteRenderer uses.
				PaintPanel.Size = new Size(InfinoteWindow.Size.Width - 20, InfinoteWindow.Size.Height);
			}
			PaintPanel.Invalidate();
		}

		/////////////////////////////////////////////////////////////////////////////////////////
		#region BodyRTF
		public string BodyRTF
		{
			get
			{
				// Returns plain text, even when the value was set as RTF markup.
				return RTFWindow.Text;
			}
			set
			{
				SetBodyRTF(value);
			}
		}

		private delegate void SetBodyRTFDelegate(string newValue);
		private void SetBodyRTF(string newValue)
		{
			// A value starting with {\rtf is loaded as RTF markup. Anything else, such as "Hello",
			// is shown literally.
			if (newValue.StartsWith(@"{\rtf"))
			{
				RTFWindow.Rtf = newValue;
			}
			else
			{
				RTFWindow.Text = newValue;
			}

			// Move RTF window to front
			RTFWindow.Visible = true;
			RTFWindow.BringToFront();
			HTMLWindow.Visible = false;
			InfinoteWindow.Visible = false;
		}
		#endregion

		//////////////////////////////////////////////////////////////////////////////////////////
		#region BodyHTML
		private delegate void SetBodyHTMLDelegate(string newValue, Object outlookItem);
		public void SetBodyHTML(string newValue, Object outlookItem)
		{
			// Calls from other threads are re-run on the UI thread through Invoke.
			if (InvokeRequired)
			{
				SetBodyHTMLDelegate set = new SetBodyHTMLDelegate(SetBodyHTML);
				Invoke(set, new Object[] { newValue, outlookItem });
				return;
			}

			object parm = null;

			try
			{
				// An empty value or about:blank only navigates the browser. Temp files from an
				// earlier body are kept in this case.
				if ((newValue.Length == 0) || (newValue  == "about:blank"))
				{
					HTMLWindow.Navigate("about:blank", ref parm, ref parm, ref parm, ref parm);
				}
				else
				{
					// Removes the previous body's image files before the new body is written in.
					DeleteObjectFiles();

					// Writing innerHTML can raise navigation events. This flag makes the handler
					// cancel them until the body is in place.
					m_bAllowNavigation = false;

					HTMLDocument doc = (HTMLDocument)HTMLWindow.Document;

					doc.body.innerHTML = newValue;

					doc.parentWindow.scrollTo(0, 0);

					m_bAllowNavigation = true;

					// Need to fix up image paths - copy attachments to temporary folder
					foreach (IHTMLElement element in doc.images)
					{
						try
						{
							IHTMLImgElement img = (IHTMLImgElement)element;
							string src = img.src;
							// An image reference can come back prefixed with about:blank (11
							// characters), which is stripped here. For example,
							// "about:blanklogo.png" becomes "logo.png".
							if (src.StartsWith("about:blank"))
							{
								src = src.Substring(11);
							}
							string attachmentName;
							if (src.StartsWith("cid:"))
							{
								// strip off a trailing qualifying domain if we have one
								int atSign = src.IndexOf("@");
								if (atSign > 0)
								{
									// For "cid:logo.png@host" the @ is at index 12, so
									// Substring(4, 8) gives "logo.png".
									attachmentName = src.Substring(4, atSign - 4);
								}
								else
								{
									attachmentName = src.Substring(4);
								}
							}
							else if (src.StartsWith("about:"))
							{
								// For "about:logo.png" this gives "logo.png".
								attachmentName = src.Substring(6);
							}
							else
							{
								int lastSlash = src.LastIndexOf("/");
								attachmentName = src.Substring(lastSlash + 1);
							}

							string tempFolder = System.IO.Path.GetFullPath(System.IO.Path.GetTempPath());
							string path = System.IO.Path.GetFullPath(System.IO.Path.Combine(tempFolder, attachmentName));
							// Both paths are made full first. The image is skipped if the resolved
							// path leaves the temp folder (for example "..\x.png") or is the
							// folder itself.
							if (!path.StartsWith(tempFolder, StringComparison.OrdinalIgnoreCase) ||
								path.Length == tempFolder.Length)
							{
								continue;
							}
							// An image already written for this body reuses its file instead of
							// reading the attachment again.
							if (FindObjectFile(path))
							{
								img.src = "file://" + path;
							}
							else
							{
								// Finds the first attachment whose display name equals the name
								// and copies its binary data to the path. Any failure, such as no
								// matching row, is caught for this image only: its src stays
								// unchanged and the other images are still processed.
								using (Garviria.Mapi.Message msg = (Garviria.Mapi.Message)OutlookHelper.GetMapiPropFromOutlookObject(outlookItem))
								{
									using (Garviria.Mapi.MapiTable table = msg.GetAttachmentTable())
									{
										SqlQueryWithParameters query = new SqlQueryWithParameters(new SqlQuery(
											new SqlSelect(MapiFields.Field_PR_ATTACH_NUM), SqlWhere.Parse(
											String.Format("{0} = '{1}'", MapiFields.Field_PR_DISPLAY_NAME, attachmentName)), null));

										RowCollection rc = table.Query(query.Query, query.Parameters);

										int attachmentNum = (int)rc[0][MapiFields.Field_PR_ATTACH_NUM];
										using (Garviria.Mapi.Attachment attachment = msg.OpenAttachment(attachmentNum, AccessFlags.BestAccess))
										{
											Row row = attachment.GetProps(new ColumnMap(true, MapiFields.Field_PR_ATTACH_DATA_BIN));
											Blob blob = (Blob)row[MapiFields.Field_PR_ATTACH_DATA_BIN];
											// FileMode.Create replaces any file already at this
											// path.
											using (FileStream stream = new FileStream(path, FileMode.Create))
											{
												blob.CopyTo(stream);
												stream.Close();
												img.src = "file://" + path;
												// The path is recorded only after the data has been
												// written.
												AddObjectFile(path);
											}
										}
									}
								}
							}
						}
						catch (Exception)
						{
						}
					}
				}
			}
			catch (Exception)
			{
			}

			// Move HTML window to front
			HTMLWindow.Visible = true;
			// Runs even if building the body failed, so the HTML view is always shown.
			HTMLWindow.BringToFront();
			RTFWindow.Visible = false;
			InfinoteWindow.Visible = false;
		}
		#endregion

		/////////////////////////////////////////////////////////////////////////////////////////
		#region InfinoteRenderer
		public Renderer InfinoteRenderer
		{
			get
			{
				return m_infinoteRenderer;
			}
			set
			{
				SetInfinoteRenderer(value);
			}
		}

		private delegate void SetInfinoteRendererDelegate(Renderer newValue);
        private void SetInfinoteRenderer(Renderer newValue)
        {
			if (InvokeRequired)
			{
				SetInfinoteRendererDelegate set = new SetInfinoteRendererDelegate(SetInfinoteRenderer);
				Invoke(set, new Object[] { newValue });
			}
			else
			{
				// A null value is stored, but the current view is kept. The panel paints its
				// placeholder the next time it repaints.
				m_infinoteRenderer = newValue;
				if (newValue == null)
				{
					return;
				}

				PaintPanel.Size = new Size(InfinoteWindow.Size.Width - 20, InfinoteWindow.Size.Height);
				PaintPanel.Invalidate();

				InfinoteWindow.Visible = true;
				InfinoteWindow.BringToFront();
				HTMLWindow.Visible = false;
				RTFWindow.Visible = false;
			}
        }
		#endregion

		/////////////////////////////////////////////////////////////////////////////////////////
		#region BodyObject
		public Object BodyObject
		{
			get
			{
				// Always returns null, so the property only works for setting a value.
				return null;
			}
			set
			{
				SetBodyObject(value);
			}
		}

		private delegate void SetBodyObjectDelegate(Object itemObj);
		private void SetBodyObject(Object itemObj)
		{
			// A null item leaves the current view unchanged.
			if (itemObj == null)
			{
				return;
			}

			try
			{
				// Check for HTML body
				string content = GetHTMLBody(itemObj);
				// GetHTMLBody and GetRTFBody return "" on any failure, so a failed read falls
				// through to the next body format.
				if (content.Length > 0)
				{
					SetBodyHTML(content, itemObj);
					return;
				}
				content = GetRTFBody(itemObj);
				if (content.Length > 0)
				{
					// If RTF body has a special escape
					//		{\*\htmltag1 xxx}
					// then it indicates the original HTML is 'lossless' encoded
					// as RTF.
					if (IsRtfHtml(content))
					{
						// IsRtfHtml decides this by looking for \fromhtml in the RTF.
						SetBodyHTML(ExtractHtmlFromRtf(content), itemObj);
						return;
					}

					SetBodyRTF(content);
				}
				else
				{
					// Not guarded like the other reads. A COMException here is handled below, and
					// any other exception reaches the caller.
					SetBodyRTF(GetPlainTextBody(itemObj));
				}
			}
			catch (System.Runtime.InteropServices.COMException ex)
			{
				// Changes were made to two copies of this item.  Resolve the conflict 
				// by opening the item.
				string error = ex.Message;
				// Chosen by finding this HRESULT text inside the exception message.
				if (error.IndexOf("HRESULT[80041000]") != -1)
				{
					SetBodyRTF(String.Format("Changes were made to two copies of this item.  Resolve the conflict by opening the item."));
				}
				else
				{
					SetBodyRTF(String.Format("Error Accessing Item:\r\n{0}", ex.Message));
				}
			}
		}

		private string GetRTFBody(Object obj)
		{
			try
			{
				using (MapiProp mp = OutlookHelper.GetMapiPropFromOutlookObject(obj))
				{
					Row row = mp.GetProps(new ColumnMap(true, MapiFields.FieldBody_Rtf));
					Blob rtfStream = (Blob)row[MapiFields.FieldBody_Rtf];
					// The RTF stream is read as ASCII.
					using (StreamReader reader = new StreamReader(rtfStream.Open(BlobAccess.Read, FileShare.Read),
						Encoding.ASCII))
					{
						return reader.ReadToEnd();
					}
				}
			}
			catch
			{
			}
			return "";
		}

		private string GetHTMLBody(Object obj)
		{
			try
			{
				using (MapiProp mp = OutlookHelper.GetMapiPropFromOutlookObject(obj))
				{
					Row row = mp.GetProps(new ColumnMap(true, MapiFields.Field_PR_BODY_HTML));
					Blob blob = (Blob)row[MapiFields.Field_PR_BODY_HTML];
					// Reads with the system default code page unless a byte order mark is found,
					// in which case the marked encoding is used.
					using (StreamReader reader = new StreamReader(blob.Open(BlobAccess.Read, FileShare.Read),
						Encoding.Default, true))
					{
						return reader.ReadToEnd();
					}
				}
			}
			catch
			{
			}
			return "";
		}

		private string GetPlainTextBody(Object obj)
		{
			using (MapiProp mp = OutlookHelper.GetMapiPropFromOutlookObject(obj))
			{
				Row row = mp.GetProps(new ColumnMap(true, MapiFields.Field_PR_BODY));
				// Returns "" when the row has no body field.
				return row.GetField(MapiFields.Field_PR_BODY, "");
			}
		}

		private string ExtractHtmlFromRtf(String rtf)
		{
			/*
			// RTF encoded HTML example
			{\rtf1\splnglng1033??\{\*\htmltag64
			htmltag64
			~
			\htmlrtf \htmlrtf0 }??\deff15\deftab720 {\fonttbl{\f0\fswiss\fprq2\fcharset0 Verdana;}{\f1\fswiss\fprq2\fcharset0 Arial;}}\pard 
			\htmlrtf {}
			This is test message
			\htmlrtf0 }??\par}
			*/

			// Search for {\*\htmltag
			// Read up until closing '}' - continue reading rtf until \*\htmlattr

			ArrayList badChars = new ArrayList();
			// On output:
			// \r = space
			// \n = space
			// \\ = \
			badChars.Add('\n');
			badChars.Add('\r');
			badChars.Add('\\');
			badChars.Add('{');
			badChars.Add('}');

			int n = 0;
			StringBuilder output = new StringBuilder();
			string tag = @"\*\htmltag";
			// Scanning starts at the first \*\htmltag, so the RTF header before it is left out of
			// the output.
			n = rtf.IndexOf(tag, n);

			// Each pass copies a run of ordinary characters, then handles the one special
			// character that ended the run.
			while (n < rtf.Length)
			{
				int start = n;

				// Find the first occurrance of a character that trigger eithr 
				// real RTF formatting or an escape sequence.
				while ((n < rtf.Length) && (!badChars.Contains(rtf[n])))
				{
					n++;
				}
				// Given the non-special characters
				if (n > start)
				{
					output.Append(rtf.Substring(start, n - start));
				}

				// Line breaks and brackets are skipped
				if ((rtf[n] == '\r') || (rtf[n] == '\n') || (rtf[n] == '{') || (rtf[n] == '}'))
				{
					// Line breaks and bare braces are dropped from the output.
					n++;
					continue;
				}

				// Handle the escape logic - actual RTF formatting commands just get copied into 
				// the code we'll feed to the html rendering engine

				if (SkipMatch(rtf, ref n, @"\\"))
				{
					output.Append(@"\");
				}
				else if (SkipMatch(rtf, ref n, @"\li"))
				{
					// Indent values such as \li720 are dropped along with their digits.
					while (Char.IsDigit(rtf[n]))
					{
						n++;
					}
				}
				else if (SkipMatch(rtf, ref n, @"\fi-"))
				{
					while (Char.IsDigit(rtf[n]))
					{
						n++;
					}
				}
				else if (SkipMatch(rtf, ref n, @"\{"))
				{
					output.Append("{");
				}
				else if (SkipMatch(rtf, ref n, @"\}"))
				{
					output.Append("}");
				}
				else if (SkipMatch(rtf, ref n, @"\par"))
				{
					output.Append("\r\n");
				}
				else if (SkipMatch(rtf, ref n, @"\tab"))
				{
					output.Append("    ");
				}
				else if (SkipMatch(rtf, ref n, @"\*\htmltag"))
				{
					while (Char.IsDigit(rtf[n]))
					{
						n++;
					}
					SkipMatch(rtf, ref n, " ");
				}
				else if (SkipMatch(rtf, ref n, @"\*\mhtmltag"))
				{
					while (Char.IsDigit(rtf[n]))
					{
						n++;
					}
					// The whole \*\mhtmltag group is skipped.
					SkipToEndBracket(rtf, ref n);
				}
				// One character hex
				else if (SkipMatch(rtf, ref n, @"\'"))
				{
					// Reads two hex digits as one character code: \'41 becomes 'A'.
					string hex = rtf.Substring(n, 2);
					int code = Convert.ToInt32(hex, 16);
					output.Append(Convert.ToChar(code));
					n += 2;
				}
				// escaped title needs to be skipped all together
				else if (SkipMatch(rtf, ref n, @"\pntext"))
				{
					SkipToEndBracket(rtf, ref n);
				}
				else if (SkipMatch(rtf, ref n, @"\htmlrtf"))
				{
					// Moves one character at a time until \htmlrtf0, so everything between the two
					// markers is dropped.
					while ((n < rtf.Length) && (!SkipMatch(rtf, ref n, @"\htmlrtf0")))
					{
						n++;
					}
					SkipMatch(rtf, ref n, " ");
				}
				else
				{
					// A backslash with no known control word is copied as text, and scanning
					// continues after it.
					output.Append(rtf[n]);
					n++;
				}
			}
			return output.ToString();
		}

		/// <summary>
		/// Moves index past match only on an exact, case-sensitive match. Out-of-range positions
		/// return false instead of throwing.
		/// </summary>
		private bool SkipMatch(string rtf, ref int index, string match)
		{
			if (index >= 0 && index + match.Length <= rtf.Length &&
				rtf.Substring(index, match.Length).Equals(match))
			{
				index = index + match.Length;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Expects index to be inside one open group (depth 1) and leaves it just after that
		/// group's closing brace. From index 0 in "a{b}c}d", depth goes 2, 1, 0 and index stops at
		/// 'd'. If no closing brace is found, index ends at the string's length.
		/// </summary>
		private void SkipToEndBracket(string rtf, ref int index)
		{
			ArrayList brackets = new ArrayList();
			brackets.Add('{');
			brackets.Add('}');
			int bracketDepth = 1;

			while (index < rtf.Length)
			{
				if (!brackets.Contains(rtf[index]))
				{
					index++;
				}
				else if (SkipMatch(rtf, ref index, "{"))
				{
					bracketDepth++;
				}
				else if (SkipMatch(rtf, ref index, "}"))
				{
					bracketDepth--;
					if (bracketDepth == 0)
					{
						return;
					}
				}
			}
		}

		private bool IsRtfHtml(String rtf)
		{
			return rtf.IndexOf(@"\fromhtml") >= 0;
		}

		private void HTMLWindow_BeforeNavigate2(object sender, AxSHDocVw.DWebBrowserEvents2_BeforeNavigate2Event e)
		{
			// If suppressing navigations then cancel all navigate events
			// other than the initial "comming from HTMLWindow.Navigate"
			if (!m_bAllowNavigation)
			{
				// Every navigation is cancelled while a body is being written in.
				e.cancel = true;
				return;
			}

			// Open any other navigation outside the preview
			if (!(e.uRL.ToString().StartsWith("about:blank")))
			{
				Uri uri;
				if (Uri.TryCreate(e.uRL.ToString(), UriKind.Absolute, out uri) &&
					(uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps ||
					uri.Scheme == Uri.UriSchemeMailto))
				{
					Process childProcess = new Process();
					childProcess.StartInfo.FileName = uri.AbsoluteUri;
					childProcess.Start();
				}
				e.cancel = true;
			}
		}
		#endregion
	}
}
