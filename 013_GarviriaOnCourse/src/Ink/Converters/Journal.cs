/*
 * Converts a handwritten-note file into a Document. The raw stream goes to the
 * Microsoft.Ink.JournalReader assembly, loaded by reflection, which returns an XML stream. That
 * XML is then walked once with a forward-only reader. ImportScribble reads the root's default page
 * size, then its Stationery and JournalPage children. ParsePage builds each page and passes
 * content nodes to ParseNode, which dispatches recursively to the group, paragraph, line, word,
 * drawing, text, image and flag parsers. Every parser enters on its start element and leaves the
 * reader on the node after that element's end, so each caller's loop can keep testing NodeType;
 * ink is pasted into the page's shared Ink and kept as stroke ids.
 */
using System;
using System.IO;
using System.Globalization;
using System.Reflection;
using System.Collections;
using System.Xml;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Drawing.Imaging;
using Microsoft.Ink;

using Garviria.OnCourse.Properties;

namespace Garviria.OnCourse.Ink.Converters
{
	/// <summary>
	/// Holds only static import routines. The private constructor stops anyone from creating an
	/// instance.
	/// </summary>
	public sealed class Journal
	{
		private Journal() 
		{ }

		/// <summary>
		/// Reports progress at 50 after conversion and at 100 after parsing; if the callback
		/// returns true either time, the import is cancelled and null is returned, with the
		/// converted stream still disposed by the finally block.
		/// </summary>
		public static Document ImportScribble (Stream stream, ProgressCallback progressCallback)
		{
			Document document = new Document();

			Assembly assembly =
				Assembly.LoadWithPartialName ("Microsoft.Ink.JournalReader");

			if (assembly == null) {
				throw new FileNotFoundException ("Unable to load Microsoft.Ink.JournalReader assembly.", "Microsoft.Ink.JournalReader");
			}
			// Passing true makes GetType throw TypeLoadException when the type is absent, instead
			// of returning null and failing later at GetMethod.
			Type jrType = assembly.GetType ("Microsoft.Ink.JournalReader", true);
			// ReadFromStream is invoked as a static method, so the target argument passed to
			// Invoke is ignored by reflection. The returned stream is owned here and disposed in
			// the finally block.
			Stream ink = (Stream)jrType.GetMethod ("ReadFromStream").Invoke (jrType, new object[] { stream });

			try
			{
				if (progressCallback != null && progressCallback (50) == true)
					return null;

				// Rewinds the stream so the XML reader starts at its first byte, wherever the
				// conversion left the position.
				ink.Seek (0, SeekOrigin.Begin);
		
				XmlTextReader xml = new XmlTextReader (ink);
				// Dropping whitespace nodes means the loops below only meet elements, end tags and
				// the odd text or comment node, which they skip.
				xml.WhitespaceHandling = WhitespaceHandling.None;

        		// These stay 0 when the root has no DefaultPageWidth or DefaultPageHeight
        		// attributes. They become the minimum size of the document-level stationery.
        		int minWidth = 0;
        		int minHeight = 0;
				// This default is used by any JournalPage that comes before a Stationery element.
				// A Stationery element affects only the pages that follow it.
				Stationery stationery = new Stationery();
    
				// MoveToContent skips the XML declaration and lands on the root element, whose
				// attributes are scanned next.
				xml.MoveToContent();
				while (xml.MoveToNextAttribute ()) {
					switch (xml.Name)
					{
						case "DefaultPageWidth":
							minWidth = Convert.ToInt32(xml.Value, CultureInfo.InvariantCulture);
							break;
						case "DefaultPageHeight":
							minHeight = Convert.ToInt32(xml.Value, CultureInfo.InvariantCulture);
							break;
					}
				}

				// Returns from the last attribute to the element itself, so IsEmptyElement
				// describes the root and not an attribute.
				xml.MoveToElement();
				if (xml.IsEmptyElement == false)
				{
					xml.Read();
					while (xml.NodeType != XmlNodeType.EndElement)
					{
						if (xml.NodeType == XmlNodeType.Element)
						{
							switch (xml.Name)
							{
								case "Stationery":
									stationery = ParseStationery (xml, minWidth, minHeight);
									break;
								
								case "JournalPage":
									// Each page receives a clone of the current stationery, so
									// later changes to a page's stationery never reach other
									// pages.
									document.Pages.Add (ParsePage (document, xml, stationery));
									break;
							
								default:
									xml.Skip();
									break;
							}
						}
						else {
							xml.Skip();
						}
					}
				}

				// Consumes the root end tag, or the root itself when it is an empty element.
				xml.Read();
			}
			finally
			{
				if (ink != null)
					ink.Dispose ();
			}

			if (progressCallback != null && progressCallback (100) == true)
				return null;

			return document;
		}

		/// <summary>
		/// Builds a fresh Stationery on every call, so any setting the element omits takes the
		/// Stationery defaults and is not carried over from earlier stationery. Callers pass the
		/// page size that becomes the minimum size.
		/// </summary>
		private static Stationery ParseStationery (XmlReader xml, int minWidth, int minHeight)
		{
			Stationery document = new Stationery ();
			document.MinWidth = minWidth;
			document.MinHeight = minHeight;

			if (xml.IsEmptyElement == false)
			{
				xml.Read();
				while (xml.NodeType != XmlNodeType.EndElement)
				{
					if (xml.NodeType == XmlNodeType.Element)
					{
						switch (xml.Name)
						{
							case "Background":
								while (xml.MoveToNextAttribute())
								{
									switch (xml.Name)
									{
										case "Style":
											// Enum.Parse ignores case here. An unknown name throws
											// ArgumentException, which ends the whole import.
											document.BackgroundColorStyle = (StationeryColorStyle)Enum.Parse(typeof(StationeryColorStyle), xml.Value, true);
											break;
										case "Color":
											// ColorTranslator.FromHtml accepts "#RRGGBB" forms as
											// well as named colours.
											document.BackgroundColor = ColorTranslator.FromHtml(xml.Value);
											break;
									}
								}
									
								xml.MoveToElement();
								if (xml.IsEmptyElement == false)
								{
									xml.Read();
									while (xml.NodeType != XmlNodeType.EndElement)
									{
										if (xml.NodeType == XmlNodeType.Element && xml.Name == "Image")
										{
											while (xml.MoveToNextAttribute())
											{
												switch (xml.Name)
												{
													case "Style":
														document.BackgroundImageStyle = (StationeryImageStyle)Enum.Parse(typeof(StationeryImageStyle), xml.Value, true);
														// Any image Style attribute also turns on alignment
														// of the image with the minimum page size.
														document.AlignImageWithMinSize = true;
														break;
													
													case "Fade":
														int imageOpacity = Convert.ToInt32(xml.Value, CultureInfo.InvariantCulture);
														// Fade is an opacity from 0 to 255 and is turned
														// into a transparency fraction. For example, Fade
														// 255 gives 0.0, Fade 0 gives 1.0, and Fade 64 gives
														// 1 - 64/255 ≈ 0.749.
														document.BackgroundImageTransparency = 1.0f - (imageOpacity  / 255.0f);
														break;
												}
											}
										
											xml.MoveToElement();
											if (xml.IsEmptyElement == false)
											{
												xml.Read();
												while (xml.NodeType != XmlNodeType.EndElement)
												{
													if (xml.NodeType == XmlNodeType.Element && xml.Name == "Bitmap")
													{
														// ReadElementString returns the text and moves past
														// the Bitmap end tag, so the loop continues without
														// another Read.
														string base64 = xml.ReadElementString();
														byte[] image;
														// Only the first seven characters are compared, so
														// the "base64:" prefix is optional and is stripped
														// when present.
														if (String.Compare(base64, 0, "base64:", 0, 7) == 0)
														{
															image = Convert.FromBase64String(base64.Substring(7));
														}
														else
														{
															image = Convert.FromBase64String(base64);
														}
														Stream s = new MemoryStream (image);
														document.BackgroundImageData = s;
														s.Close ();
													}
													else {
														xml.Skip();
													}
												}
											}
											// Consumes the Image end tag, or the empty Image
											// element itself, leaving the reader on the next
											// sibling.
											xml.Read();
										}
										else {
											xml.Skip();
										}
									}
								}
								// Consumes the Background end tag or the empty Background element.
								xml.Read();
								break;
						
							case "LineLayout":
								if (xml.IsEmptyElement == false)
								{
									xml.Read();
									while (xml.NodeType != XmlNodeType.EndElement)
									{
										if (xml.NodeType == XmlNodeType.Element)
										{
											switch (xml.Name)
											{
												case "Horizontal":
													while (xml.MoveToNextAttribute())
													{
														switch (xml.Name)
														{
															case "Style":
																document.HorizontalLineStyle = (StationeryLineStyle)Enum.Parse(typeof(StationeryLineStyle), xml.Value, true);
																break;
								
															case "Color":
																document.HorizontalLineColor = ColorTranslator.FromHtml(xml.Value);
																break;
								
															case "SpacingBefore":
																document.HorizontalLineSpaceBefore = Convert.ToInt32(xml.Value, CultureInfo.InvariantCulture);
																break;
								
															case "SpacingBetween":
																document.HorizontalLineSpaceBetween = Convert.ToInt32(xml.Value, CultureInfo.InvariantCulture);
																break;
														}
													}
													xml.MoveToElement();
													// Horizontal, Vertical and Margin carry only
													// attributes. Skip moves past the whole element,
													// including any children.
													xml.Skip ();
													break;

												case "Vertical":
													while (xml.MoveToNextAttribute())
													{
														switch (xml.Name)
														{
															case "Style":
																document.VerticalLineStyle = (StationeryLineStyle)Enum.Parse(typeof(StationeryLineStyle), xml.Value, true);
																break;
								
															case "Color":
																document.VerticalLineColor = ColorTranslator.FromHtml(xml.Value);
																break;
								
															case "SpacingBefore":
																document.VerticalLineSpaceBefore = Convert.ToInt32(xml.Value, CultureInfo.InvariantCulture);
																break;
								
															case "SpacingBetween":
																document.VerticalLineSpaceBetween = Convert.ToInt32(xml.Value, CultureInfo.InvariantCulture);
																break;
														}
													}
													xml.MoveToElement();
													xml.Skip ();
													break;

												case "Margin":
													while (xml.MoveToNextAttribute())
													{
														switch (xml.Name)
														{
															case "Style":
																document.LeftMarginLineStyle = (StationeryLineStyle)Enum.Parse(typeof(StationeryLineStyle), xml.Value, true);
																break;
								
															case "Color":
																document.LeftMarginLineColor = ColorTranslator.FromHtml(xml.Value);
																break;
								
															case "Spacing":
																document.LeftMarginLineSpacing = Convert.ToInt32(xml.Value, CultureInfo.InvariantCulture);
																break;
														}
													}
													xml.MoveToElement();
													xml.Skip ();
													break;

												default:
													xml.Skip();
													break;
											}
										}
										else {
											xml.Skip();
										}
									}
								}
								xml.Read();
								break;

							case "Title":
								while (xml.MoveToNextAttribute())
								{
									switch (xml.Name)
									{
										case "DateStyle":
											document.TitleDateStyle = (StationeryDateStyle)Enum.Parse(typeof(StationeryDateStyle), xml.Value, true);
											break;
									
										// Title styles are mapped by explicit names because the
										// file's names such as "SolidRoundRect" differ from the
										// enum members. An unknown value falls back to SolidSquare
										// instead of throwing as the Enum.Parse cases do.
										case "Style":
											switch (xml.Value)
											{
												case "SolidSquare":
													document.TitleRectangleStyle = StationeryRectangleStyle.SolidSquare;
													break;

												case "OutlineSquare":
													document.TitleRectangleStyle = StationeryRectangleStyle.OutlineSquare;
													break;

												case "SolidRoundRect":
													document.TitleRectangleStyle = StationeryRectangleStyle.SolidRoundRectangle;
													break;

												case "OutlineRoundRect":
													document.TitleRectangleStyle = StationeryRectangleStyle.OutlineRoundRectangle;
													break;
								
												case "SolidRoundRectDottedBaseline":
													document.TitleRectangleStyle = StationeryRectangleStyle.SolidRoundRectangleDottedBaseline;
													break;

												default:
													document.TitleRectangleStyle = StationeryRectangleStyle.SolidSquare;
													break;
											}
											break;
									
										case "Color":
											document.TitleForegroundColor = ColorTranslator.FromHtml(xml.Value);
											break;
									}
								}

								// Copies the background colour read so far. If Background comes
								// after Title in the file, the title keeps the default colour
								// instead.
								document.TitleBackgroundColor = document.BackgroundColor;
								// Resource text is the default title, replaced only when a Text
								// child is present.
								document.TitleText = Properties.Resources.NoteTitle;
								// A fixed baseline spacing is applied to every imported title,
								// whatever the file says.
								document.TitleBaselineSpaceAfter = 550;
	
								xml.MoveToElement();
								if (xml.IsEmptyElement == false)
								{
									xml.Read();
									while (xml.NodeType != XmlNodeType.EndElement)
									{
										if (xml.NodeType == XmlNodeType.Element)
										{
											switch (xml.Name)
											{
												case "Text":
													document.TitleText = xml.ReadElementString("Text");
													break;
												
												case "TitleArea":
													// Any of Left, Top, Width or Height missing from
													// TitleArea stays 0.
													Rectangle titleRectangle = Rectangle.Empty;
													while (xml.MoveToNextAttribute()) {
														switch (xml.Name)
														{
															case "Left":
																titleRectangle.X = Convert.ToInt32(xml.Value, CultureInfo.InvariantCulture);
																break;
															case "Top":
																titleRectangle.Y = Convert.ToInt32(xml.Value, CultureInfo.InvariantCulture);
																break;
															case "Width":
																titleRectangle.Width = Convert.ToInt32(xml.Value, CultureInfo.InvariantCulture);
																break;
															case "Height":
																titleRectangle.Height = Convert.ToInt32(xml.Value, CultureInfo.InvariantCulture);
																break;
														}
													}
													document.TitleRectangle = titleRectangle;
													xml.MoveToElement();
													xml.Skip ();
													break;

												default:
													xml.Skip();
													break;
											}
										}
										else {
											xml.Skip();
										}
									}
								}
								xml.Read();
								break;
							
							default:
								xml.Skip();
								break;
						}
					}
					else {
						xml.Skip();
					}
				}
			}

			// Consumes the Stationery end tag, or the empty Stationery element itself.
			xml.Read();
			return document;
		}

		/// <summary>
		/// Reads the element's base64 ink text and loads it, with line breaks removed and the
		/// "base64:" prefix added, into a temporary Ink. Its strokes are copied out as clipboard
		/// data in ExtractOnly mode, pasted into the page's shared ink at the origin, and scaled to
		/// the element's box. For example, with box (1000, 2000, 500, 300) the pasted strokes are
		/// stretched to fill exactly that rectangle.
		/// </summary>
		private static Strokes ParseInkObject (XmlReader xml, Rectangle box, Microsoft.Ink.Ink ink)
		{
			string inkstr = xml.ReadElementString("InkObject");
			// The encoded text is wrapped over several lines in the file. Removing the CRLF pairs
			// leaves one continuous base64 run for Ink.Load.
			inkstr = inkstr.Replace ("\r\n", "");
			Microsoft.Ink.Ink inkXX = new Microsoft.Ink.Ink ();
			
			System.Windows.Forms.IDataObject data = null;
			// Any failure to load or copy is swallowed. data then stays null and an empty stroke
			// collection from the page ink is returned, so a corrupt ink object only loses that
			// element's strokes.
			try
			{
				inkstr = "base64:" + inkstr;
				inkXX.Load (System.Text.Encoding.UTF8.GetBytes (inkstr));
				data = inkXX.ClipboardCopy (InkClipboardFormats.InkSerializedFormat, InkClipboardModes.ExtractOnly);
			}
			catch (Exception)
			{}

			if (data != null)
			{
				Strokes s = ink.ClipboardPaste (new Point (0, 0), data);
				s.ScaleToRectangle (box);
				return s;
			}
			
			return ink.CreateStrokes ();
		}

		/// <summary>
		/// Gives the page a cloned stationery and reads its Width and Height. Its Stationery,
		/// DocImage and Content children then override the stationery, add a background metafile
		/// and supply the ink and drawing elements.
		/// </summary>
		private static Page ParsePage (Document doc, XmlReader xml, Stationery stationery)
		{
			Page page = new Page (doc, stationery.Clone () as Stationery);

			while (xml.MoveToNextAttribute ()) {
				switch (xml.Name)
				{
				case "Width":
					page.Width = Convert.ToInt32 (xml.Value, CultureInfo.InvariantCulture);
					break;
				case "Height":
					page.Height = Convert.ToInt32 (xml.Value, CultureInfo.InvariantCulture);
					break;
				}
			}
			xml.MoveToElement ();

			// A tolerance of one unit absorbs rounding. For example, a page 8502 high on
			// stationery with minimum 8500 gets its own minimum, but 8501 keeps the shared one.
			if ((Math.Abs (page.Stationery.MinWidth - page.Width) > 1) ||
				(Math.Abs (page.Stationery.MinHeight - page.Height) > 1))
			{
				page.Stationery = page.Stationery.Clone () as Stationery;
				page.Stationery.MinWidth = page.Width;
				page.Stationery.MinHeight = page.Height;
			}
			
			if (xml.IsEmptyElement == false)
			{
				xml.Read ();
				while (xml.NodeType != XmlNodeType.EndElement)
				{
					if (xml.NodeType == XmlNodeType.Element)
					{
						switch (xml.Name)
						{
						case "Stationery":
							// Page-level stationery replaces the inherited one completely, with
							// this page's size as its minimum. It is not merged with the
							// document-level settings.
							page.Stationery = ParseStationery (xml, page.Width, page.Height);
							break;
								
						case "DocImage":
							ParseDocumentImage (page, xml);
							break;

						case "Content":
							if (xml.IsEmptyElement == false)
							{
								xml.Read();
								while (xml.NodeType != XmlNodeType.EndElement)
								{
									if (xml.NodeType == XmlNodeType.Element)
									{
										// Results that derive from InkElement go to the ink list
										// and all others go to the draw list. A null result, from
										// an unknown node or an empty text or image, is dropped.
										Element elem = ParseNode (page, xml);
										if (elem != null) {
											if (elem is InkElement) {
												page.InkElements.Add (elem);
											}
											else {
												page.DrawElements.Add (elem);
											}
										}
									}
									else {
										xml.Skip();
									}
								}
							}
							// Consumes the Content end tag, or the empty Content element itself.
							xml.Read();
							break;

						default:
							xml.Skip();
							break;
						}
					}
					else {
						xml.Skip();
					}
				}
			}
			
			// Consumes the JournalPage end tag, or the empty element itself.
			xml.Read ();
			return page;
		}
		
		/// <summary>
		/// Decodes the base64 body and loads it with System.Drawing only to find out its type. Only
		/// a Metafile is imported, by passing the original bytes to Image.ImportEmf and storing the
		/// result in page.IBinder; any other image format is ignored. Image.FromStream throws on
		/// data that is not an image.
		/// </summary>
		private static void ParseDocumentImage (Page page, XmlReader xml)
		{
			if (xml.IsEmptyElement == false)
			{
				byte[] image = null;
				// ReadElementString also moves past the DocImage end tag, so this branch needs no
				// closing Read.
				string base64 = xml.ReadElementString ();
				if (String.Compare (base64, 0, "base64:", 0, 7) == 0)
				{
					image = Convert.FromBase64String (base64.Substring(7));
				}
				else
				{
					image = Convert.FromBase64String (base64);
				}
				if (image != null)
				{
					using (Stream s = new MemoryStream (image))
					using (System.Drawing.Image img = System.Drawing.Image.FromStream (s))
					if (img is Metafile) {
						page.IBinder = Image.ImportEmf (image, null);
					}
				}
			}
			else {
				xml.Read ();
			}
		}

		/// <summary>
		/// Dispatches on the element name. Each handler consumes its whole element, and unknown
		/// elements are skipped with a null result. Text, Image and Flag can also yield null when
		/// their element is empty.
		/// </summary>
		private static Element ParseNode (Page page, XmlReader xml)
		{
			switch (xml.Name) {
			case "GroupNode": return ParseGroup (page, xml);
			case "Paragraph": return ParseParagraph (page, xml);
			case "InkWord": return ParseWord (page, xml);
			case "Drawing": return ParseDrawing (page, xml);
			case "Text": return ParseText (page, xml);
			case "Image": return ParseImage (page, xml);
			case "Flag": return ParseFlag (page, xml);
			}
			
			xml.Skip ();
			return null;
		}

		/// <summary>
		/// Reads the group's box from attributes and parses each child through ParseNode. Groups
		/// can therefore nest and may hold any mix of element kinds, all kept in one collection
		/// typed as Element.
		/// </summary>
		private static GroupElement ParseGroup (Page page, XmlReader xml)
		{
			Elements children = new Elements (page.Document, typeof (Element));
			Rectangle box = Rectangle.Empty;

			while (xml.MoveToNextAttribute ()) {
				switch (xml.Name)
				{
				case "Left":
					box.X = Convert.ToInt32 (xml.Value, CultureInfo.InvariantCulture);
					break;
				case "Top":
					box.Y = Convert.ToInt32 (xml.Value, CultureInfo.InvariantCulture);
					break;
				case "Width":
					box.Width = Convert.ToInt32 (xml.Value, CultureInfo.InvariantCulture);
					break;
				case "Height":
					box.Height = Convert.ToInt32 (xml.Value, CultureInfo.InvariantCulture);
					break;
				}
			}
			xml.MoveToElement ();

			if (xml.IsEmptyElement == false)
			{
				xml.Read ();
				while (xml.NodeType != XmlNodeType.EndElement)
				{
					if (xml.NodeType == XmlNodeType.Element)
					{
						Element elem = ParseNode (page, xml);
						if (elem != null) {
							children.Add (elem);
						}
					}
					else {
						xml.Skip();
					}
				}
			}

			xml.Read ();
			return new GroupElement (page, box, children);
		}
		
		/// <summary>
		/// The body is RTF, loaded into an off-screen RichTextBox and copied one character at a
		/// time. Each character keeps its own font and colour, while alignment, baseline and list
		/// format are forced to the defaults. For example, "Hi" with a bold H becomes two inserts,
		/// the first carrying the bold font.
		/// </summary>
		private static TextElement ParseText (Page page, XmlReader xml)
		{
			TextElement textElement = null;
			Rectangle box = Rectangle.Empty;

			while (xml.MoveToNextAttribute ()) {
				switch (xml.Name)
				{
				case "Left":
					box.X = Convert.ToInt32 (xml.Value, CultureInfo.InvariantCulture);
					break;
				case "Top":
					box.Y = Convert.ToInt32 (xml.Value, CultureInfo.InvariantCulture);
					break;
				case "Width":
					box.Width = Convert.ToInt32 (xml.Value, CultureInfo.InvariantCulture);
					break;
				case "Height":
					box.Height = Convert.ToInt32 (xml.Value, CultureInfo.InvariantCulture);
					break;
				}
			}

			xml.MoveToElement ();
			
			if (xml.IsEmptyElement == false)
			{
				RichTextBox richText = new RichTextBox();
				richText.Rtf = xml.ReadElementString();
				// This font is only the element's starting attributes. GetSafeFontStyle is asked
				// for a style of Times New Roman matching Regular, and every inserted character
				// brings its own font anyway.
				Font font = new Font ("Times New Roman", 10, Format.GetSafeFontStyle (new FontFamily ("Times New Roman"), FontStyle.Regular));
			
				textElement = new TextElement (page, box.X, box.Y, box.Width, new TextAttributes (font));
				// Formatting is suspended around the per-character inserts and turned back on
				// once, after all of them.
				textElement.SuspendFormatter = true;
				for (int i=0; i<richText.TextLength; i++)
				{
					richText.Select(i, 1);
					textElement.Insert (
						textElement.Length,
						richText.SelectedText,
						new TextAttributes (
							richText.SelectionFont,
							richText.SelectionColor,
							(string)null,
							Baseline.Normal,
							Alignment.Left,
							ListFormat.None,
							0,
							0
						)
					);
				}
				textElement.SuspendFormatter = false;
				richText.Dispose ();

				Rectangle boundingBox = textElement.BoundingBox;
				// The box keeps the size computed from the text, but its top is set a fixed 317
				// units above the Top attribute. For example, Top 5000 gives Y 4683.
				boundingBox.Y = box.Y-317;
				textElement.BoundingBox = boundingBox;
			}
			else {
				// An empty Text element is consumed and null is returned, so the caller adds
				// nothing.
				xml.Read ();
			}
			
			return textElement;
		}

		/// <summary>
		/// Reads the box from attributes and decodes the optional "base64:"-prefixed body into
		/// bytes. Those bytes are handed unchanged to a PictureElement, and an empty element yields
		/// null.
		/// </summary>
		private static PictureElement ParseImage (Page page, XmlReader xml)
		{
			PictureElement picture = null;
			Rectangle box = Rectangle.Empty;

			while (xml.MoveToNextAttribute ()) {
				switch (xml.Name)
				{
				case "Left":
					box.X = Convert.ToInt32 (xml.Value, CultureInfo.InvariantCulture);
					break;
				case "Top":
					box.Y = Convert.ToInt32 (xml.Value, CultureInfo.InvariantCulture);
					break;
				case "Width":
					box.Width = Convert.ToInt32 (xml.Value, CultureInfo.InvariantCulture);
					break;
				case "Height":
					box.Height = Convert.ToInt32 (xml.Value, CultureInfo.InvariantCulture);
					break;
				}
			}
			xml.MoveToElement ();

			if (xml.IsEmptyElement == false)
			{
				byte[] image = null;
				string base64 = xml.ReadElementString ();
				if (String.Compare (base64, 0, "base64:", 0, 7) == 0)
				{
					image = Convert.FromBase64String (base64.Substring(7));
				}
				else
				{
					image = Convert.FromBase64String (base64);
				}
				if (image != null)
				{
					picture = new PictureElement (page, box, image);
				}
			}
			else
			{
				xml.Read();
			}

			return picture;
		}

		/// <summary>
		/// A flag is parsed exactly like an image and then gets one Flag built from fixed
		/// arguments. When the image element is empty, null is returned and no flag is created.
		/// </summary>
		private static PictureElement ParseFlag (Page page, XmlReader xml)
		{
			PictureElement picture = ParseImage (page, xml);
			if (picture != null)
			{
				// Create flag
				Flags flags = new Flags ();
				flags.Add (new Flag ("Journal Flag", 80, 80, false, Color.Empty, Color.Empty));
				picture.SetFlags (flags);
			}

			return picture;
		}

		/// <summary>
		/// Reads the box and takes strokes from the InkObject child, scaled into that box in the
		/// page's shared ink. If several InkObject children appear, the last one wins. The strokes
		/// are stored as ids from page.InkIds rather than as the Strokes object.
		/// </summary>
		private static InkDrawingElement ParseDrawing (Page page, XmlReader xml)
		{
			Rectangle box = Rectangle.Empty;
			while (xml.MoveToNextAttribute ()) {
				switch (xml.Name)
				{
				case "Left":
					box.X = Convert.ToInt32 (xml.Value, CultureInfo.InvariantCulture);
					break;
				case "Top":
					box.Y = Convert.ToInt32 (xml.Value, CultureInfo.InvariantCulture);
					break;
				case "Width":
					box.Width = Convert.ToInt32 (xml.Value, CultureInfo.InvariantCulture);
					break;
				case "Height":
					box.Height = Convert.ToInt32 (xml.Value, CultureInfo.InvariantCulture);
					break;
				}
			}
			xml.MoveToElement ();

			Strokes strokes = null;
			if (xml.IsEmptyElement == false) {
				xml.Read ();
				while (xml.NodeType != XmlNodeType.EndElement) {
					if (xml.NodeType == XmlNodeType.Element && xml.Name == "InkObject") {
						strokes = ParseInkObject (xml, box, page.Ink);
					}
					else {
						xml.Skip();
					}
				}
			}

			xml.Read ();
			return new InkDrawingElement (page.Document, box, page.InkIds.CreateStrokeIds (strokes));
		}
		
		/// <summary>
		/// Reads the paragraph box and collects its Line children. Every Baseline under
		/// ParagraphLineMetrics adds a rotation about the box centre, and the combined matrix goes
		/// to the paragraph element, staying the identity when there are no baselines.
		/// </summary>
		private static InkParagraphElement ParseParagraph (Page page, XmlReader xml)
		{
			Elements children = new Elements (page.Document, typeof (InkLineElement));
			Rectangle box = Rectangle.Empty;
			Matrix rot = new Matrix ();

			while (xml.MoveToNextAttribute ()) {
				switch (xml.Name)
				{
				case "Left":
					box.X = Convert.ToInt32 (xml.Value, CultureInfo.InvariantCulture);
					break;
				case "Top":
					box.Y = Convert.ToInt32 (xml.Value, CultureInfo.InvariantCulture);
					break;
				case "Width":
					box.Width = Convert.ToInt32 (xml.Value, CultureInfo.InvariantCulture);
					break;
				case "Height":
					box.Height = Convert.ToInt32 (xml.Value, CultureInfo.InvariantCulture);
					break;
				}
			}
			xml.MoveToElement ();

			if (xml.IsEmptyElement == false)
			{
				xml.Read ();
				while (xml.NodeType != XmlNodeType.EndElement)
				{
					if (xml.NodeType == XmlNodeType.Element)
					{
						switch (xml.Name)
						{
						case "ParagraphLineMetrics":
							if (xml.IsEmptyElement == false)
							{
								xml.Read();
								while (xml.NodeType != XmlNodeType.EndElement)
								{
									if (xml.NodeType == XmlNodeType.Element && xml.Name == "Baseline")
									{
										double startX = 0;
										double startY = 0;
										double endX = 0;
										double endY = 0;
										while (xml.MoveToNextAttribute())
										{
											switch (xml.Name)
											{
												case "StartX":
													startX = Convert.ToDouble(xml.Value, CultureInfo.InvariantCulture);
													break;
												case "StartY":
													startY = Convert.ToDouble(xml.Value, CultureInfo.InvariantCulture);
													break;
												case "EndX":
													endX = Convert.ToDouble(xml.Value, CultureInfo.InvariantCulture);
													break;
												case "EndY":
													endY = Convert.ToDouble(xml.Value, CultureInfo.InvariantCulture);
													break;
											}
										}

										double dx = endX - startX;
										double dy = endY - startY;
										// A level baseline (dy 0, dx not 0) gives Atan(0) = 0, so
										// nothing is rotated. A vertical one (dx 0) gives 90 when
										// it runs down the page or is a single point, and 270 when
										// it runs up.
										double a = (dx == 0) ? ((dy >= 0) ? 90 : 270) : Math.Atan (dy / dx) * 180.0 / Math.PI;

										// The centre uses integer division before the conversion
										// to float. For example, Left 100 and Right 301 give an x
										// of 200, not 200.5. Each baseline's rotation is
										// multiplied into the same matrix, so several baselines
										// add up.
										rot.RotateAt ((float)a, new PointF ((box.Left + box.Right) / 2, (box.Top + box.Bottom) / 2));
										xml.MoveToElement();
										xml.Skip();
									}
									else {
										xml.Skip();
									}
								}
							}
							xml.Read();
							break;
						
						case "Line":
							InkLineElement le = ParseLine (page, xml);
							children.Add (le);
							break;
						
						default:
							xml.Skip();
							break;
						}
					}
					else {
						xml.Skip();
					}
				}
			}
			xml.Read ();

			return new InkParagraphElement (page.Document, box, page.InkIds, rot, children);
		}
			
		/// <summary>
		/// Lines have no position attributes of their own. The box is the union of the word boxes,
		/// starting from the first word's box. For example, words at (0, 0, 10, 10) and (20, 5, 10,
		/// 10) give (0, 0, 30, 15).
		/// </summary>
		private static InkLineElement ParseLine (Page page, XmlReader xml)
		{
			Elements children = new Elements (page.Document, typeof (InkWordElement));
			Rectangle box = Rectangle.Empty;

			if (xml.IsEmptyElement == false)
			{
				xml.Read();
				while (xml.NodeType != XmlNodeType.EndElement)
				{
					if (xml.NodeType == XmlNodeType.Element && xml.Name == "InkWord")
					{
						InkWordElement iw = ParseWord (page, xml);				
						children.Add (iw);

						// Rectangle.IsEmpty is true only while all four fields are zero, so a
						// first word whose box is all zeros leaves the line box unset for the next
						// word.
						if (box.IsEmpty) {
							box = iw.BoundingBox;
						}
						else {
							box = Rectangle.Union (box, iw.BoundingBox);
						}
					}
					else {
						xml.Skip();
					}
				}
			}
			xml.Read ();

			return new InkLineElement (page.Document, box, page.InkIds, children);
		}
			
		/// <summary>
		/// Reads the box, recognition alternates, confidence and ink in any child order. Alternates
		/// are built only after the loop, so the confidence applies to the first alternate wherever
		/// it appears. Each stroke's bold and italic extended properties are then turned into pen
		/// changes, a shear and format flags.
		/// </summary>
		private static InkWordElement ParseWord (Page page, XmlReader xml)
		{
			Rectangle box = Rectangle.Empty;

			while (xml.MoveToNextAttribute ()) {
				switch (xml.Name)
				{
				case "Left":
					box.X = Convert.ToInt32 (xml.Value, CultureInfo.InvariantCulture);
					break;
				case "Top":
					box.Y = Convert.ToInt32 (xml.Value, CultureInfo.InvariantCulture);
					break;
				case "Width":
					box.Width = Convert.ToInt32 (xml.Value, CultureInfo.InvariantCulture);
					break;
				case "Height":
					box.Height = Convert.ToInt32 (xml.Value, CultureInfo.InvariantCulture);
					break;
				}
			}
			xml.MoveToElement ();

			Strokes strokes = null;
			RecognitionConfidence recognitionConfidence = RecognitionConfidence.Strong;
			ArrayList alternateStrings = new ArrayList ();
			
			if (xml.IsEmptyElement == false) {
				xml.Read();
				while (xml.NodeType != XmlNodeType.EndElement) {
					if (xml.NodeType == XmlNodeType.Element) {
						switch (xml.Name) {
						case "AlternateList":
							ParseAlternates (alternateStrings, xml);
							break;

						case "Confidence":
							// The number in the file is cast directly to Microsoft.Ink's
							// RecognitionConfidence. Without a Confidence element, the first
							// alternate is treated as Strong.
							recognitionConfidence = (RecognitionConfidence)Convert.ToInt32 (xml.ReadElementString("Confidence"), CultureInfo.InvariantCulture);
							break;

						case "InkObject":
							strokes = ParseInkObject (xml, box, page.Ink);
							break;

						default:
							xml.Skip();
							break;
						}
					}
					else {
						xml.Skip();
					}
				}
			}

			xml.Read ();
			
			Alternates list = new Alternates (page.Document);
			// Only the first alternate keeps the parsed confidence, and every later one is marked
			// Poor. For example, "cat", "cot", "cut" with Strong give Strong, Poor, Poor.
			foreach (string str in alternateStrings) {
				list.Add (new Alternate (page.Document, str, recognitionConfidence));
				recognitionConfidence = RecognitionConfidence.Poor;
			}

			// The word bounds are taken once, before any stroke is sheared, so every italic stroke
			// in the word pivots about the same corner.
			Rectangle wordBounds = strokes.GetBoundingBox ();
			foreach (Stroke strk in strokes)
			{
				FormatFlags style = FormatFlags.None;
				FormatFlags mask = FormatFlags.Bold | FormatFlags.Italic;
				foreach (ExtendedProperty ep in strk.DrawingAttributes.ExtendedProperties)
				{
					if (ep.Id == GUID_INK_STYLE_BOLD)
					{
						// The property data is a byte array whose first byte is treated as the
						// flag. Any nonzero value counts as set.
						if (Convert.ToBoolean (((byte[])ep.Data)[0]) == true)
						{
							style |= FormatFlags.Bold;
							// Bold is shown by widening the pen. For example, width 53 becomes
							// 79.5, and the height is scaled the same way.
							strk.DrawingAttributes.Width *= 1.5f;
							strk.DrawingAttributes.Height *= 1.5f;
						}
					}
					if (ep.Id == GUID_INK_STYLE_ITALICS)
					{
						if (Convert.ToBoolean (((byte[])ep.Data)[0]) == true)
						{
							style |= FormatFlags.Italic;
							float sXX = (-0.35f);
							int ixX = wordBounds.Left;
							int iyX = wordBounds.Bottom;
							// Moves the stroke so the word's bottom-left corner is at the origin,
							// shears with the fixed multipliers 0 and -0.35, then moves it back.
							// That corner stays fixed while the rest of the stroke slants.
							strk.Move ((float)(-ixX), (float)(-iyX));
							strk.Shear (0, sXX);
							strk.Move ((float)(ixX), (float)(iyX));
						}
					}
				}
				// The mask always covers both Bold and Italic, and style records which of them
				// applied. A stroke with neither property therefore gets both explicitly cleared.
				Format.SetMask (strk.DrawingAttributes, mask);
				Format.SetStyle (strk.DrawingAttributes, style);
			}

			return new InkWordElement (page.Document, box, page.InkIds.CreateStrokeIds (strokes), list);
		}
			
		/// <summary>
		/// Appends the text of each Alternate child in document order, so the first one listed
		/// becomes the top alternate. It then consumes the AlternateList end tag or the empty
		/// element.
		/// </summary>
		private static void ParseAlternates (ArrayList strings, XmlReader xml)
		{
			if (xml.IsEmptyElement == false)
			{
				xml.Read ();
				while (xml.NodeType != XmlNodeType.EndElement)
				{
					if (xml.NodeType == XmlNodeType.Element && xml.Name == "Alternate")
					{
						string str = xml.ReadElementString ();
						strings.Add (str);
					}
					else {
						xml.Skip ();
					}
				}
			}
			xml.Read ();
		}
		private static Guid GUID_HIGHLIGHTER = new Guid ("{9B6267B8-3968-4048-AB74-F490406A2DFA}");
		/// <summary>
		/// Extended-property ids that ParseWord looks for on each stroke's drawing attributes.
		/// </summary>
		private static Guid GUID_INK_STYLE_BOLD = new Guid ("{E02FB5C1-9693-4312-A434-00DE7F3AD493}");
		private static Guid GUID_INK_STYLE_ITALICS = new Guid ("{05253B51-49C6-4a04-8993-64DD9ABD842A}");
	}
}
