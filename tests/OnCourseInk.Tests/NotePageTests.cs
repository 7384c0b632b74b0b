/*
 * Tests note pages both through a NotePad, whose Form and Scribble are driven with stylus modes,
 * toolbar clicks, strokes, clicks and drags given in pixels, and directly through Document, Page
 * and element objects. Most tests change the page, then check its Ink.Strokes and DrawElements.
 * Several save with Document.Save to a temp file after the pad's using block and load a fresh
 * Document, so what they check comes only from the file. Tests that read the screen or a browser
 * wait or retry, because windows from other test projects share the display. The print test writes
 * a printer list to a temp directory and reads the printed job back.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Printing;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Garviria.OnCourse.Ink;
using Garviria.OnCourse.Ink.Tools;
using Garviria.OnCourse.Notes;
using Microsoft.Ink;
using Xunit;

namespace OnCourseInk.Tests
{
	/// <summary>
	/// O4: a note page is written on, erased, lassoed and moved, typed into and given a page, then
	/// saved and reopened with everything kept; and the rules those edits rest on.
	/// </summary>
	public class NotePageTests
	{
		/// <summary>
		/// Returns the first item on the strip that is a T and satisfies the predicate, or null if
		/// none does; callers use the result directly, so a missing item fails with a
		/// NullReferenceException rather than an assertion.
		/// </summary>
		private static T Item<T>(ToolStrip strip, Predicate<T> which) where T : ToolStripItem
		{
			foreach (ToolStripItem item in strip.Items)
			{
				// The type check comes before the cast, so the predicate only ever sees items of
				// type T.
				if (item is T && which((T)item)) return (T)item;
			}
			return null;
		}

		[Fact]
		public void TheNoteHostsToolsWriteColourWidenHighlightEraseDrawAndFlagAndAreKept()
		{
			// The file is written inside the using block and read after the pad is disposed.
			string file = NotePad.TempFile("tools.ant");
			using (NotePad pad = new NotePad(new NotePageFullToolbars()))
			{
				// Pumping comes before any bounds are read, so the strips are measured after the
				// form has laid them out.
				NotePad.Pump(100);
				// Every tool is in view: no strip covers another, no button is pushed off its strip.
				ToolStripPanel top = NotePad.Find<ToolStripPanel>(pad.Form);
				// Every pair of strips is compared, including a strip with itself, which the strip
				// == other test lets through.
				foreach (Control strip in top.Controls)
				{
					foreach (Control other in top.Controls)
					{
						Assert.True(strip == other || !strip.Bounds.IntersectsWith(other.Bounds), strip.Name + " covers " + other.Name);
					}
				}
				// The colour strip is found on the form by type and checked along with the panel's
				// strips.
				foreach (ToolStrip strip in new ArrayList(top.Controls) { NotePad.Find<ColorToolStrip>(pad.Form) })
				{
					foreach (ToolStripItem item in strip.Items)
					{
						Assert.False(item.IsOnOverflow, strip.Name + ": " + item.ToolTipText);
					}
				}
				ToolStrip stylus = NotePad.Find<StylusStateToolStrip>(pad.Form);
				// The split button whose Pen is true draws ink; the one with Pen false, clicked
				// below, gives the MaskPen stroke checked at index 3.
				WritingInstrumentSplitButton pen = Item<WritingInstrumentSplitButton>(stylus, delegate(WritingInstrumentSplitButton b) { return b.Pen; });
				pen.PerformButtonClick();
				// The four strokes are, by index: 0 default pen, 1 red, 2 marker width, 3
				// highlighter.
				pad.Stroke(new Point(100, 100), new Point(400, 100));
				// Colours are compared by ARGB because Color equality also compares names, and a
				// named Red does not equal an unnamed colour with the same value.
				Item<ColorButton>(NotePad.Find<ColorToolStrip>(pad.Form), delegate(ColorButton b) { return b.Color.ToArgb() == Color.Red.ToArgb(); }).PerformClick();
				pad.Stroke(new Point(100, 160), new Point(400, 160));
				pen.ShowDropDown();
				foreach (ToolStripItem item in pen.DropDownItems)
				{
					// Every drop-down item whose text starts with "Marker" is clicked, in order.
					if (item.Text.StartsWith("Marker")) item.PerformClick();
				}
				pen.HideDropDown();
				pad.Stroke(new Point(100, 220), new Point(400, 220));
				Item<WritingInstrumentSplitButton>(stylus, delegate(WritingInstrumentSplitButton b) { return !b.Pen; }).PerformButtonClick();
				pad.Stroke(new Point(100, 280), new Point(400, 280));
				Strokes strokes = pad.Page.Ink.Strokes;
				Assert.Equal(4, strokes.Count);
				Assert.Equal(Color.Red.ToArgb(), strokes[1].DrawingAttributes.Color.ToArgb());
				Assert.True(strokes[2].DrawingAttributes.Width > strokes[1].DrawingAttributes.Width);
				Assert.Equal(RasterOperation.MaskPen, strokes[3].DrawingAttributes.RasterOperation);

				// The eraser stroke at x = 250 from y = 80 to 120 crosses only stroke 0 at y =
				// 100, so the count drops from 4 to 3.
				Item<EraserSplitButton>(stylus, delegate { return true; }).PerformButtonClick();
				pad.Stroke(new Point(250, 80), new Point(250, 120));
				Assert.Equal(3, pad.Page.Ink.Strokes.Count);

				Item<StylusStateButton>(stylus, delegate(StylusStateButton b) { return b.StylusStateButtonType == StylusStateButtonType.Shapes; }).PerformClick();
				pad.Stroke(NotePad.Rectangle(500, 100, 700, 250));
				// Assert.Single returns the only element, and IsType checks it is a rectangle.
				Assert.IsType<RectangleElement>(Assert.Single(pad.Page.DrawElements));

				Item<StylusStateButton>(stylus, delegate(StylusStateButton b) { return b.StylusStateButtonType == StylusStateButtonType.Mouse; }).PerformClick();
				// The mouse click sets where the text goes; the flag is then applied to that text.
				pad.Click(120, 400);
				pad.Scribble.InsertText("Buy milk");
				NotePad.Pump(100);
				Item<ToolStripItem>(NotePad.Find<FlagsToolStrip>(pad.Form), delegate(ToolStripItem b) { return b.Text == "To Do"; }).PerformClick();
				pad.Document.Save(file, true);
			}

			Document reopened = new Document();
			reopened.Load(file);
			Strokes kept = reopened.Pages[0].Ink.Strokes;
			// Stroke 0 was erased, so the red stroke now sits at index 0 and the highlighter at
			// index 2.
			Assert.Equal(3, kept.Count);
			Assert.Equal(Color.Red.ToArgb(), kept[0].DrawingAttributes.Color.ToArgb());
			Assert.Equal(RasterOperation.MaskPen, kept[2].DrawingAttributes.RasterOperation);
			Assert.IsType<RectangleElement>(reopened.Pages[0].DrawElements[0]);
			// The rectangle was added first, so the typed text follows it at index 1.
			TextElement text = Assert.IsType<TextElement>(reopened.Pages[0].DrawElements[1]);
			// The first flag of the first paragraph must be the one clicked on the flags strip.
			Assert.Equal("To Do", text.GetParagraphFlags(0)[0].TypeName);
		}

		[Fact]
		public void ASelectionDraggedWithTheMouseMovesThere()
		{
			using (NotePad pad = new NotePad(new NotePageFullToolbars()))
			{
				// The stroke runs from x 100 to 300 at y 150; the lasso below encloses it with a
				// box from 80 to 320 and 120 to 180, closing just short of its start point.
				pad.Scribble.StylusMode = new PenMode();
				pad.Stroke(new Point(100, 150), new Point(300, 150));
				pad.Scribble.StylusMode = new LassoMode();
				pad.Stroke(new Point(80, 120), new Point(320, 120), new Point(320, 180), new Point(80, 180), new Point(80, 122));
				Assert.False(pad.Scribble.Selection.IsEmpty);
				// Taken in ink units, like the box read after each drag.
				Rectangle before = pad.Page.Ink.Strokes[0].GetBoundingBox();

				// The display is shared with the other test projects, whose pointer grabs can take a
				// drag's events: a drag that moved nothing is tried again.
				Rectangle after = before;
				// Stops as soon as the box changes, and after at most three drags.
				for (int attempt = 0; attempt < 3 && after == before; attempt++)
				{
					// The drag starts on the selected stroke at (200, 150) and ends 60 pixels
					// right and 150 down.
					pad.Drag(new Point(200, 150), new Point(260, 300));
					after = pad.Page.Ink.Strokes[0].GetBoundingBox();
				}
				// The expected offset is the difference of two mapped points rather than a mapped
				// difference, so any offset in the pixel-to-ink mapping cancels out.
				Point moved = pad.Scribble.PixelToInkSpace(new Point(260, 300));
				moved.Offset(-pad.Scribble.PixelToInkSpace(new Point(200, 150)).X, -pad.Scribble.PixelToInkSpace(new Point(200, 150)).Y);
				// Each axis may miss the expected move by up to 800 ink units either way.
				Assert.InRange(after.Y - before.Y, moved.Y - 800, moved.Y + 800);
				Assert.InRange(after.X - before.X, moved.X - 800, moved.X + 800);
			}
		}
		[Fact]
		public void WriteEraseSelectTypeAddPageSaveAndReopen()
		{
			string file = NotePad.TempFile("job.ant");
			Point[] written;
			using (NotePad pad = new NotePad())
			{
				Scribble scribble = pad.Scribble;
				scribble.StylusMode = new PenMode();
				// Stroke 0 zigzags between y 100 and 130; stroke 1 runs from (100, 200) to (300,
				// 210).
				pad.Stroke(new Point(100, 100), new Point(150, 120), new Point(200, 100), new Point(250, 130));
				pad.Stroke(new Point(100, 200), new Point(300, 210));
				Assert.Equal(2, pad.Page.Ink.Strokes.Count);

				// The stroke eraser takes the whole stroke it crosses.
				scribble.StylusMode = new EraserMode();
				// The eraser's vertical pass at x 200 from y 185 to 235 crosses only stroke 1,
				// leaving stroke 0.
				pad.Stroke(new Point(200, 185), new Point(200, 235));
				Assert.Single(pad.Page.Ink.Strokes);

				// A lasso round the first stroke selects it; moving the selection moves the ink.
				scribble.StylusMode = new LassoMode();
				// The lasso box, 80 to 280 by 80 to 170, encloses the remaining stroke, which
				// spans x 100 to 250 and y 100 to 130.
				pad.Stroke(new Point(80, 80), new Point(280, 80), new Point(280, 170), new Point(80, 170), new Point(80, 82));
				Assert.IsType<ElementSelection>(scribble.Selection);
				Assert.False(scribble.Selection.IsEmpty);
				Rectangle before = pad.Page.Ink.Strokes[0].GetBoundingBox();
				// Same size, moved 1000 ink units right and 500 down.
				Rectangle after = new Rectangle(before.X + 1000, before.Y + 500, before.Width, before.Height);
				scribble.MoveSelection(before, after);
				// Only the location is compared; the stroke's size is not checked.
				Assert.Equal(after.Location, pad.Page.Ink.Strokes[0].GetBoundingBox().Location);

				scribble.StylusMode = new MouseMode();
				pad.Click(120, 400);
				scribble.InsertText("Hello ink world");
				Assert.Equal("Hello ink world", pad.Text);

				// The points are taken after this insert and compared with page 0 of the reopened
				// file, so the test expects pad.Page to still be the first page.
				scribble.InsertPage(1);
				Assert.Equal(2, pad.Document.Pages.Count);
				written = pad.Page.Ink.Strokes[0].GetPoints();
				pad.Document.Save(file, true);
			}

			Document reopened = new Document();
			reopened.Load(file);
			Assert.Equal(2, reopened.Pages.Count);
			Assert.Single(reopened.Pages[0].Ink.Strokes);
			Assert.Equal(written, reopened.Pages[0].Ink.Strokes[0].GetPoints());
			TextElement text = null;
			// Keeps the last TextElement in the list: ?? holds the earlier match when a later
			// element is not text.
			foreach (object element in reopened.Pages[0].DrawElements)
			{
				text = element as TextElement ?? text;
			}
			Assert.NotNull(text);
			Assert.Equal("Hello ink world", text.GetPlainText());
		}

		[Fact]
		public void CopyCutAndPasteBetweenNotesThenSelectAllAndDelete()
		{
			string file = NotePad.TempFile("pasted.ant");
			using (NotePad from = new NotePad())
			using (NotePad to = new NotePad())
			{
				Scribble scribble = from.Scribble;
				scribble.StylusMode = new PenMode();
				from.Stroke(new Point(100, 100), new Point(200, 130), new Point(300, 100));
				scribble.StylusMode = new MouseMode();
				// (600, 500) is an empty spot; clicking there puts no caret in text, here before
				// the picture goes in and below before Select All.
				from.Click(600, 500);
				// The picture's box is in ink units; its 40 by 30 bitmap is blank.
				scribble.InsertElement(new PictureElement(from.Page, new Rectangle(12000, 2000, 1000, 750), new Bitmap(40, 30)));
				from.Click(120, 400);
				scribble.InsertText("Axolotl gills regrow");

				// With no caret in text, Select All takes the page's ink and elements; they go over
				// the clipboard into the other note.
				from.Click(600, 500);
				scribble.SelectAll();
				scribble.Copy();
				to.Scribble.StylusMode = new MouseMode();
				to.Click(120, 200);
				to.Scribble.Paste();
				Assert.Single(to.Page.Ink.Strokes);
				// The predicate overload passes only if exactly one element in the array is a
				// picture.
				Assert.Single(to.Page.DrawElements.ToArray(), element => element is PictureElement);
				Assert.Equal("Axolotl gills regrow", to.Text);

				// With the caret in text, Select All takes the text to its end; cut, it is pasted as text.
				from.Click(130, 400);
				scribble.SelectAll();
				scribble.Cut();
				// The cut leaves the source note with no text.
				Assert.Equal(string.Empty, from.Text);
				to.Click(120, 550);
				to.Scribble.Paste();
				// Splitting on the phrase gives one more piece than it has matches, so Length - 1
				// == 2 means it appears twice: from the first paste and from this one.
				Assert.Equal(2, to.Text.Split(new string[] { "Axolotl gills regrow" }, StringSplitOptions.None).Length - 1);

				from.Click(600, 500);
				scribble.SelectAll();
				scribble.Delete();
				// After the delete, neither the stroke nor any element, text included, stays on
				// the source page.
				Assert.Empty(from.Page.Ink.Strokes);
				Assert.Empty(from.Page.DrawElements);
				to.Document.Save(file, true);
			}

			Document reopened = new Document();
			reopened.Load(file);
			// The reopened target note holds the one stroke and the one picture pasted earlier.
			Assert.Single(reopened.Pages[0].Ink.Strokes);
			Assert.Single(reopened.Pages[0].DrawElements.ToArray(), element => element is PictureElement);
		}

		[Fact]
		public void SelectAllOnAnEmptyPageFramesItAndDeleteKeepsThePage()
		{
			using (NotePad pad = new NotePad())
			{
				Scribble scribble = pad.Scribble;
				scribble.StylusMode = new MouseMode();
				scribble.SelectAll();
				// On an empty page Select All gives a PageSelection rather than an element
				// selection.
				Assert.IsType<PageSelection>(scribble.Selection);

				// The dotted frame is drawn one pixel wide (in ink units Mono took minutes on screen).
				int left = scribble.InkSpaceToPixel(new Point(100, 100)).X;
				int dark = 0;
				using (Bitmap bitmap = new Bitmap(scribble.Width, scribble.Height))
				{
					scribble.DrawToBitmap(bitmap, new Rectangle(Point.Empty, bitmap.Size));
					for (int y = 0; y < bitmap.Height; y++)
					{
						// Counts the pixels in that column with brightness below 0.3.
						if (bitmap.GetPixel(left, y).GetBrightness() < 0.3f) dark++;
					}
				}
				// More than a quarter of the control's height must be dark, which a vertical line
				// gives and stray marks do not.
				Assert.True(dark > scribble.Height / 4, "no frame at " + left);

				scribble.Delete();
				// Deleting a page selection empties the page but leaves the document with its one
				// page.
				Assert.Single(pad.Document.Pages);
				Assert.True(pad.Page.IsEmpty);
			}
		}

		[Fact]
		public void TextIsDrawnWhereItsCaretsAndFindBoxesStand()
		{
			Document document = new Document();
			Page page = new Page(document);
			document.Pages.Add(page);
			// The text starts at the ink origin, so its first caret's X maps straight onto the
			// bitmap.
			TextElement text = new TextElement(page, 0, 0, 0, TextAttributes.Default);
			text.Insert(0, "\tThe duck has a bill and webbed feet, and a long line of words follows its bill.", TextAttributes.Default);
			using (Bitmap bitmap = new Bitmap(1000, 40))
			using (Graphics graphics = Graphics.FromImage(bitmap))
			{
				graphics.Clear(Color.White);
				// Ink units are hundredths of a millimetre, 2540 to the inch, so this maps them to
				// pixels at the bitmap's resolution; at 96 dpi one unit is about 0.038 px.
				graphics.ScaleTransform(graphics.DpiX / 2540, graphics.DpiY / 2540);
				text.Draw(new DrawElementArgs(graphics, text.BoundingBox));
				// first and last end up as the leftmost and rightmost columns that hold a pixel
				// darker than 0.5.
				int first = -1, last = -1;
				for (int x = 0; x < bitmap.Width; x++)
				{
					for (int y = 0; y < bitmap.Height; y++)
					{
						if (bitmap.GetPixel(x, y).GetBrightness() < 0.5f)
						{
							first = first < 0 ? x : first;
							last = x;
						}
					}
				}
				// After the tab and at the end of the line, the glyphs sit at the carets around them.
				float scale = graphics.DpiX / 2540;
				// The first glyph after the tab must start between 1 px before and 3 px after the
				// caret at position 1.
				Assert.InRange(first, text.GetCursorCaret(1, 1, 1).X * scale - 1, text.GetCursorCaret(1, 1, 1).X * scale + 3);
				// The last dark column must lie between 4 px before and 1 px after the caret at
				// the end of the text.
				Assert.InRange(last, text.GetCursorCaret(text.Length, 1, 1).X * scale - 4, text.GetCursorCaret(text.Length, 1, 1).X * scale + 1);
			}
		}

		[Fact]
		public void PointingAtAWideTextShowsItsGradientBarWithoutAnError()
		{
			using (NotePad pad = new NotePad())
			{
				Scribble scribble = pad.Scribble;
				scribble.StylusMode = new MouseMode();
				pad.Click(30, 400);
				string line = "A typed line that runs over most of the width of the page, as the lines of a text file imported as a note do when it is opened.";
				// Three copies of the long line, started near the left edge, make a text box wider
				// than the visible page.
				scribble.InsertText(line + " " + line + " " + line);
				// The mouse timer shows the text's bar over its box, a gradient filled in pixels (in
				// ink units as wide as this, Mono's fill failed with OutOfMemory on screen).
				Exception error = null;
				// Records any exception raised through Application.ThreadException; it is removed
				// in finally so it does not outlive this test.
				ThreadExceptionEventHandler painting = delegate(object sender, ThreadExceptionEventArgs e) { error = e.Exception; };
				Application.ThreadException += painting;
				using (Bitmap screen = new Bitmap(scribble.Width, scribble.Height))
				{
					Rectangle box = ((DrawElement)pad.Page.DrawElements[0]).BoundingBox;
					// The row sampled is 150 ink units below the top of the text's box, in pixels;
					// the column starts 2 px inside the box's left edge, clamped to the control.
					int y = scribble.InkSpaceToPixel(new Point(box.X, box.Y + 150)).Y;
					int left = Math.Max(0, scribble.InkSpaceToPixel(box.Location).X) + 2;
					try
					{
						// The cursor is placed over the typed text so the mouse timer shows the
						// bar.
						Cursor.Position = scribble.PointToScreen(new Point(200, 420));
						NotePad.Pump(300);
						// A window of another test project may cover the page for a moment, so the
						// screen is read again, for up to five seconds, until the bar shows.
						for (int attempt = 0; attempt < 20; attempt++)
						{
							pad.Form.BringToFront();
							scribble.Refresh();
							using (Graphics graphics = Graphics.FromImage(screen))
							{
								graphics.CopyFromScreen(scribble.PointToScreen(Point.Empty), Point.Empty, screen.Size);
							}
							Color first = screen.GetPixel(left, y);
							// A pixel counts as bar when its blue exceeds its red by more than 40.
							if (first.B - first.R > 40) break;
							NotePad.Pump(250);
						}
					}
					finally
					{
						Application.ThreadException -= painting;
					}
					Assert.Null(error);
					// The bar is blue across the window, not streaked with the page under it.
					for (int x = left; x < scribble.Width - 20; x += 10)
					{
						Color pixel = screen.GetPixel(x, y);
						Assert.True(pixel.B - pixel.R > 40, "the bar at " + x + "," + y + " is " + pixel);
					}
				}
			}
		}

		[DllImport("libdl.so.2")]
		private static extern IntPtr dlopen(string file, int mode);

		[Fact]
		public void PrintedInkIsAsWideAsThePageScaleMakesIt()
		{
			// A printer of the print system stand-in, whose printer list Mono reads through its libcups.so.2.
			string printSystem = Path.Combine(Path.GetTempPath(), "oncourse-ink-print-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(printSystem);
			// Lists one printer, named as the PrintDocument's printer below.
			File.WriteAllText(Path.Combine(printSystem, "printers"), "Ink Printer\n");
			// Set before anything prints, so the printer list is read from this directory.
			Environment.SetEnvironmentVariable("PRINT_SYSTEM_DIR", printSystem);
			// The library's path is built from the test's base directory and loaded before the
			// PrintDocument is made.
			dlopen(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/PrintSystem/bin/Debug/libcups.so.2"), 0x102);
			NotePageFullToolbars host = new NotePageFullToolbars();
			using (NotePad pad = new NotePad(host))
			{
				pad.Scribble.StylusMode = new PenMode();
				pad.Stroke(new Point(100, 300), new Point(400, 300));
				// The width is set on the stroke after drawing, so only the printed stroke's width
				// is in question.
				pad.Page.Ink.Strokes[0].DrawingAttributes.Width = PenWidth.Marker3;
				PrintDocument document = new PrintDocument();
				document.PrinterSettings.PrinterName = "Ink Printer";
				document.OriginAtMargins = true;
				// Every printed page draws note page 0 through the host.
				document.PrintPage += delegate(object sender, PrintPageEventArgs e) { host.PrintPage(e, 0, true, 0, 0); };
				document.Print();
			}
			// The widest line of the job is the stroke, on a page printed no larger than life: about the
			// pen's 3.5 mm (9.9 points) at most, not its width in printer pixels taken as points.
			float widest = 0;
			// Reads the first .ps file in the printer's jobs directory.
			foreach (string line in File.ReadAllLines(Directory.GetFiles(Path.Combine(printSystem, "jobs/Ink Printer"), "*.ps")[0]))
			{
				// Lines ending in " w" carry a line width before it; it is parsed with the
				// invariant culture because the file uses a dot as decimal separator.
				if (line.EndsWith(" w")) widest = Math.Max(widest, float.Parse(line.Substring(0, line.Length - 2), CultureInfo.InvariantCulture));
			}
			// Marker3 in ink units times 72 / 2540 gives points; for a 3.5 mm pen that is about
			// 9.9, so the range runs from about 5.0 to 10.9 points.
			Assert.InRange(widest, PenWidth.Marker3 * 72f / 2540 / 2, PenWidth.Marker3 * 72f / 2540 * 1.1f);
		}

		[Fact]
		public void UndoAndRedoTakeBackTypingAndInk()
		{
			using (NotePad pad = new NotePad())
			{
				Scribble scribble = pad.Scribble;
				scribble.StylusMode = new PenMode();
				pad.Stroke(new Point(100, 100), new Point(300, 120));
				scribble.StylusMode = new MouseMode();
				pad.Click(120, 300);
				scribble.InsertText("abc");
				// Both edits mark the note as modified.
				Assert.True(scribble.Modified);

				// Undo goes back in reverse order: first the typing, then the stroke; redo replays
				// them stroke first. The text is trimmed so leftover whitespace still passes.
				scribble.Undo();
				Assert.Equal(string.Empty, pad.Text.Trim());
				scribble.Undo();
				Assert.Empty(pad.Page.Ink.Strokes);

				scribble.Redo();
				Assert.Single(pad.Page.Ink.Strokes);
				scribble.Redo();
				Assert.Equal("abc", pad.Text);
			}
		}

		[Fact]
		public void PointEraserCutsAStrokeInTwo()
		{
			using (NotePad pad = new NotePad())
			{
				Scribble scribble = pad.Scribble;
				scribble.StylusMode = new PenMode();
				pad.Stroke(new Point(100, 200), new Point(200, 200), new Point(300, 200), new Point(400, 200));
				// Point erase is set both before and after the switch to EraserMode, so the
				// overlay is in that mode whatever the switch does to it.
				scribble.Overlay.EraserMode = InkOverlayEraserMode.PointErase;
				scribble.StylusMode = new EraserMode();
				scribble.Overlay.EraserMode = InkOverlayEraserMode.PointErase;
				// A vertical pass at x 250 crosses the horizontal stroke at y 200 between its
				// second and third points.
				pad.Stroke(new Point(250, 170), new Point(250, 185), new Point(250, 200), new Point(250, 215), new Point(250, 230));

				Strokes strokes = pad.Page.Ink.Strokes;
				Assert.Equal(2, strokes.Count);
				// The erased place, in ink units.
				int middle = scribble.PixelToInkSpace(new Point(250, 200)).X;
				foreach (Stroke stroke in strokes)
				{
					Point[] points = stroke.GetPoints();
					// Each piece's ends must both lie on one side of the erased place, so no piece
					// bridges the gap.
					int left = Math.Min(points[0].X, points[points.Length - 1].X);
					int right = Math.Max(points[0].X, points[points.Length - 1].X);
					Assert.False(left < middle && middle < right, "a piece still crosses the erased place");
				}
			}
		}

		[Fact]
		public void ItalicSlantsAnUprightStrokeSideways()
		{
			using (NotePad pad = new NotePad())
			{
				pad.Scribble.StylusMode = new PenMode();
				pad.Stroke(new Point(200, 100), new Point(200, 200), new Point(200, 300));
				Rectangle before = pad.Page.Ink.Strokes[0].GetBoundingBox();
				pad.Scribble.SelectAll();
				Format format = new Format();
				format.Italic = true;
				pad.Scribble.Format(format);
				Rectangle after = pad.Page.Ink.Strokes[0].GetBoundingBox();
				// Italic must keep the height within 2 units.
				Assert.InRange(after.Height, before.Height - 2, before.Height + 2);
				// The width must grow by more than a quarter of the height, which an upright line
				// of zero width only does if it leans.
				Assert.True(after.Width > before.Width + before.Height / 4, "the stroke does not lean");
			}
		}

		[Fact]
		public void StrokesWithOneTipReportThatTip()
		{
			using (NotePad pad = new NotePad())
			{
				pad.Scribble.StylusMode = new PenMode();
				pad.Stroke(new Point(200, 100), new Point(200, 200));
				pad.Stroke(new Point(300, 100), new Point(300, 200));
				pad.Scribble.SelectAll();
				Garviria.OnCourse.FormatCommand command = new Garviria.OnCourse.FormatCommand();
				// GetCommandStatus fills the command's State from the current selection.
				pad.Scribble.GetCommandStatus(command);
				// Both strokes use the default pen, so the selection has one tip and reports it as
				// valid.
				Assert.True(command.State.PenTipValid);
			}
		}

		[Fact]
		public void AStrokeErasedInTwoInAGroupIsUndoneAfterARedo()
		{
			using (NotePad pad = new NotePad())
			{
				Scribble scribble = pad.Scribble;
				scribble.StylusMode = new PenMode();
				pad.Stroke(new Point(100, 200), new Point(200, 200), new Point(300, 200), new Point(400, 200));
				scribble.SelectAll();
				// The stroke is grouped before it is erased in two.
				scribble.Group();
				scribble.StylusMode = new EraserMode();
				scribble.Overlay.EraserMode = InkOverlayEraserMode.PointErase;
				pad.Stroke(new Point(250, 170), new Point(250, 200), new Point(250, 230));
				// The point erase split the grouped stroke into two pieces.
				Assert.Equal(2, pad.Page.Ink.Strokes.Count);

				scribble.Undo();
				Assert.Equal(1, pad.Page.Ink.Strokes.Count);
				// Redo followed by Undo must again give the one stroke, still inside its group,
				// which stays the page's first element.
				scribble.Redo();
				scribble.Undo();
				Assert.Equal(1, pad.Page.Ink.Strokes.Count);
				Assert.IsType<GroupElement>(pad.Page.DrawElements[0]);
			}
		}

		[Fact]
		public void PastedHtmlWithAnEmptyColourAndAPicaSizeKeepsItsTextAndSize()
		{
			using (NotePad pad = new NotePad())
			{
				pad.Scribble.StylusMode = new MouseMode();
				pad.Click(120, 200);
				// The font tag has an empty colour, and the span's size is 1pc, one pica, which is
				// 12 points.
				string html = "<html><body><font color=\"\">Minutes</font> <span style=\"font-size:1pc\">agreed</span></body></html>";
				pad.Scribble.Paste(new DataObject(DataFormats.Html, html), 120, 200);
				TextElement text = (TextElement)pad.Page.DrawElements[0];
				Assert.Equal("Minutes agreed", text.GetPlainText().Trim());
				// Position IndexOf + 1 sits inside "agreed", so its attributes are read.
				Assert.Equal(12f, text.GetCursorAttributes(text.GetPlainText().IndexOf("agreed") + 1).Font.SizeInPoints);
			}
		}

		[Fact]
		public void ARectangleDrawnInShapeModeBecomesARectangleElement()
		{
			using (NotePad pad = new NotePad())
			{
				pad.Scribble.StylusMode = new ShapeMode();
				pad.Stroke(NotePad.Rectangle(500, 100, 700, 250));
				// In ShapeMode the recognised rectangle replaces the stroke, so no ink stays on
				// the page.
				Assert.Empty(pad.Page.Ink.Strokes);
				Assert.Single(pad.Page.DrawElements);
				Assert.IsType<RectangleElement>(pad.Page.DrawElements[0]);
			}
		}

		[Fact]
		public void ACopiedShapeKeepsItsFlags()
		{
			Document document = new Document();
			Page page = new Page(document);
			document.Pages.Add(page);
			Flags important = new Flags();
			// The flag at index 2 of the standard flags is asserted by name below.
			important.Add(Flags.StandardFlags[2]);
			Rectangle box = new Rectangle(1000, 1000, 2000, 1000);
			// Six shape kinds, all in the same box, each cloned after being flagged.
			foreach (ShapeElement shape in new ShapeElement[] { new RectangleElement(page, box), new EllipseElement(page, box),
				new DiamondElement(page, box), new TriangleElement(page, box, TriangleType.IsoscelesUp), new StarElement(page, box), new LineElement(page, box) })
			{
				shape.SetFlags(important);
				Assert.Equal("Important", ((ShapeElement)shape.Clone()).GetFlags()[0].TypeName);
			}
		}

		[Fact]
		public void TextKeepsParagraphsLevelsAndFontsThroughSaveAndLoad()
		{
			Document document = new Document();
			Page page = new Page(document);
			document.Pages.Add(page);
			Font bold = new Font("Arial", 14, FontStyle.Bold);
			TextElement text = new TextElement(page, 1000, 1000, 0, TextAttributes.Default);
			// The "\n" starts a second paragraph, and all of the text is bold 14 point.
			text.Insert(0, "first\nsecond line", new TextAttributes(bold));
			// The second paragraph is moved to level 2.
			text.ShiftLevel(text.GetStartOfParagraphCursor(1), 0, 2);
			page.DrawElements.Add(text);
			Assert.Equal(2, text.Paragraphs);
			Assert.True(text.BoundingBox.Width > 0 && text.BoundingBox.Height > 0);

			string file = NotePad.TempFile("text.ant");
			document.Save(file, true);
			Document loaded = new Document();
			loaded.Load(file);
			TextElement back = (TextElement)loaded.Pages[0].DrawElements[0];
			// The paragraph break reads back as "\r\n".
			Assert.Equal("first\r\nsecond line", back.GetPlainText());
			Assert.Equal(0, back.GetParagraphLevel(0));
			Assert.Equal(2, back.GetParagraphLevel(1));
			Assert.True(back.GetCursorAttributes(3).Font.Bold);
			Assert.Equal(14f, back.GetCursorAttributes(3).Font.SizeInPoints);
			// The reloaded text must lay out to exactly the same box.
			Assert.Equal(text.BoundingBox, back.BoundingBox);
		}

		[Fact]
		public void CopiedTextAsHtmlKeepsAParagraphInTheColumnItWasMovedTo()
		{
			using (NotePad pad = new NotePad())
			{
				TextElement text = new TextElement(pad.Page, 1270, 4000, 0, TextAttributes.Default);
				text.Insert(0, "Name\nAge", TextAttributes.Default);
				// The second paragraph is shifted two columns right, into the third column.
				text.ShiftColumn(text.GetStartOfParagraphCursor(1), 0, 2);
				pad.Page.DrawElements.Add(text);
				// Selects the whole text so the copy takes both paragraphs.
				pad.Scribble.Selection = ElementSelection.CreateSelection(pad.Page, text, 0, text.Length);
				pad.Scribble.Copy();
				// The third cell holds "Age"; the second stays empty.
				Assert.Contains("</td><td/><td>Age", (string)Clipboard.GetData(DataFormats.Html));
			}
		}

		[Fact]
		public void TypedTextIsFoundFormattedAndTheFormatUndone()
		{
			using (NotePad pad = new NotePad())
			{
				Scribble scribble = pad.Scribble;
				scribble.StylusMode = new MouseMode();
				pad.Click(120, 200);
				scribble.InsertText("Find this word please");
				// The break gives the text a second paragraph, so the element holds two.
				scribble.InsertParagraphBreak();
				scribble.InsertText("second");
				TextElement text = (TextElement)pad.Page.DrawElements[0];
				Assert.Equal(2, text.Paragraphs);

				Assert.NotNull(scribble.Find("second"));

				scribble.SelectAll();
				Format format = new Format();
				format.Bold = true;
				scribble.Format(format);
				Assert.True(text.GetCursorAttributes(3).Font.Bold);
				// Undo removes the bold again from the same text element.
				scribble.Undo();
				Assert.False(text.GetCursorAttributes(3).Font.Bold);
			}
		}

		[Fact]
		public void AWordOfAWebPartIsMarkedOnceWhenTwoSearchTermsMatchIt()
		{
			// Started before the page gets web parts and stopped in finally, even when an
			// assertion fails.
			Garviria.OnCourse.Web.WebServer.StartDefaultWebServer();
			try
			{
				using (NotePad pad = new NotePad())
				{
					WebPartsBuilder parts = new WebPartsBuilder();
					parts.Size = new Size(10000, 5000);
					parts.Add(new WebPart("<p>A cell divides.</p>", "text/html", "utf-8", "page.htm"));
					pad.Page.WebParts = parts.ToWebParts();
					// Two hits differ only in case; the expected source has one marker span around
					// "cell", not two.
					pad.Scribble.Highlight(new object[] { new Garviria.OnCourse.HighlightHit("cell", Color.Yellow), new Garviria.OnCourse.HighlightHit("Cell", Color.Green) });
					Garviria.Win32.WebBrowser browser = NotePad.Find<Garviria.Win32.WebBrowser>(pad.Scribble);
					DateTime end = DateTime.Now.AddSeconds(10);
					while (browser.GetSource().Length == 0 && DateTime.Now < end) NotePad.Pump(50);
					// A leading byte order mark is stripped before comparing.
					Assert.Equal("<p>A <span class=\"garviria-scribble-keyword-marker\">cell</span> divides.</p>", browser.GetSource().TrimStart('\uFEFF'));
				}
			}
			finally
			{
				Garviria.OnCourse.Web.WebServer.StopDefaultWebServer();
			}
		}

		[Fact]
		public void ActionButtonsHiddenAndShownOnAPageWithoutWebPartsStayInPlace()
		{
			using (NotePad pad = new NotePad())
			{
				CheckBox gear = NotePad.Find<CheckBox>(pad.Container);
				// Each control's Left is recorded before the buttons are hidden and shown again.
				int[] lefts = new int[pad.Container.Controls.Count];
				for (int i = 0; i < lefts.Length; i++) lefts[i] = pad.Container.Controls[i].Left;
				pad.Container.ShowActionButtons = false;
				pad.Container.ShowActionButtons = true;
				// The page has no web parts, so the gear stays hidden even with action buttons
				// shown.
				Assert.False(gear.Visible);
				pad.Document.Pages.Add(new Page(pad.Document));
				pad.Container.PageIndex = 1;
				// After switching to a new, empty page, every control must be back where it was.
				for (int i = 0; i < lefts.Length; i++) Assert.Equal(lefts[i], pad.Container.Controls[i].Left);
				// No two visible buttons may overlap.
				foreach (Control a in pad.Container.Controls)
					foreach (Control b in pad.Container.Controls)
						Assert.False(a != b && a is ButtonBase && b is ButtonBase && a.Visible && b.Visible && a.Bounds.IntersectsWith(b.Bounds));
			}
		}

		[Fact]
		public void HiddenActionButtonsLeaveNoButtonOverTheTabs()
		{
			using (NotePad pad = new NotePad())
			{
				pad.Container.ShowActionButtons = false;
				foreach (Control control in pad.Container.Controls)
					Assert.False(control is ButtonBase && control.Visible, control.Name + " is shown");
			}
		}

		[Fact]
		public void AGroupMovedAndResizedTakesItsContentAlong()
		{
			Document document = new Document();
			Page page = new Page(document);
			document.Pages.Add(page);
			Garviria.OnCourse.Elements elements = new Garviria.OnCourse.Elements(document, typeof(Element));
			RectangleElement box = new RectangleElement(page, new Rectangle(5000, 5000, 2000, 1000));
			elements.Add(box);
			// The group's box is the rectangle's own box, so the rectangle fills it.
			GroupElement group = new GroupElement(page, box.BoundingBox, elements);
			// Moving and doubling the group from (5000, 5000, 2000x1000) to (1000, 1000,
			// 4000x2000) must give the rectangle the same box, since it filled the group.
			group.BoundingBox = new Rectangle(1000, 1000, 4000, 2000);
			Assert.Equal(new Rectangle(1000, 1000, 4000, 2000), box.BoundingBox);
		}

		/// <summary>An automatic group as a note keeps it, of one stroke recognised as each word given.</summary>
		private static GroupElement RecognisedGroup(Page page, params string[] words)
		{
			// Word i gets a two-point stroke from (2000 + 3000i, 5000) to (4000 + 3000i, 5600), so
			// the words sit 3000 ink units apart, and one strong alternate holding the word.
			Garviria.OnCourse.Elements elements = new Garviria.OnCourse.Elements(page.Document, typeof(Element));
			for (int i = 0; i < words.Length; i++)
			{
				Strokes strokes = page.Ink.CreateStrokes();
				strokes.Add(page.Ink.CreateStroke(new Point[] { new Point(2000 + 3000 * i, 5000), new Point(4000 + 3000 * i, 5600) }));
				StrokeIds ids = page.InkIds.CreateStrokeIds(strokes);
				Alternates alternates = new Alternates(page.Document);
				alternates.Add(new Alternate(page.Document, words[i], RecognitionConfidence.Strong));
				elements.Add(new InkWordElement(page.Document, strokes.GetBoundingBox(), ids, alternates));
			}
			// The group gets an empty box; only its elements and Automatic flag are set.
			GroupElement group = new GroupElement(page, Rectangle.Empty, elements);
			group.Automatic = true;
			page.DrawElements.Add(group);
			return group;
		}

		/// <summary>
		/// Counts the page's draw elements that are of type T.
		/// </summary>
		private static int Count<T>(Page page)
		{
			int count = 0;
			foreach (object element in page.DrawElements)
			{
				if (element is T) count++;
			}
			return count;
		}

		[Fact]
		public void AnAutomaticGroupOfWordsConvertsToOneTextAndIsUndone()
		{
			using (NotePad pad = new NotePad())
			{
				GroupElement words = RecognisedGroup(pad.Page, "Hello", "there", "world");
				// Selects the group as a whole, with no text element.
				pad.Scribble.Selection = ElementSelection.CreateSelection(pad.Page, null, new DrawElement[] { words });
				pad.Scribble.ConvertToText();
				Assert.Equal(1, Count<TextElement>(pad.Page));
				// The three recognised words are joined by spaces into one text.
				Assert.Equal("Hello there world", pad.Text);
				Assert.Equal(0, Count<GroupElement>(pad.Page));
				pad.Scribble.Undo();
				Assert.Equal(0, Count<TextElement>(pad.Page));
				// Undo restores the same group instance, not a copy.
				Assert.Same(words, pad.Page.DrawElements[0]);
			}
		}

		[Fact]
		public void ACopiedPictureOrGroupKeepsItsFlags()
		{
			Document document = new Document();
			Page page = new Page(document);
			document.Pages.Add(page);
			Flags important = new Flags();
			important.Add(Flags.StandardFlags[2]);
			PictureElement picture = new PictureElement(page, new Rectangle(1000, 1000, 1000, 750), new Bitmap(4, 3));
			picture.SetFlags(important);
			Garviria.OnCourse.Elements elements = new Garviria.OnCourse.Elements(document, typeof(Element));
			elements.Add(new RectangleElement(page, new Rectangle(5000, 5000, 2000, 1000)));
			GroupElement group = new GroupElement(page, new Rectangle(5000, 5000, 2000, 1000), elements);
			group.SetFlags(important);
			// Each clone must keep the flag set on its source.
			Assert.Equal("Important", ((DrawElement)picture.Clone()).GetFlags()[0].TypeName);
			Assert.Equal("Important", ((DrawElement)group.Clone()).GetFlags()[0].TypeName);
		}

		[Fact]
		public void TextInAFormatsFontIsLaidOut()
		{
			Document document = new Document();
			Page page = new Page(document);
			document.Pages.Add(page);
			Format format = new Format();
			format.FontName = "Arial";
			format.FontSize = 12;
			// The text and its first insert both use the Format's font, which must lay out to a
			// non-zero width.
			TextElement text = new TextElement(page, 1000, 1000, 0, new TextAttributes(format.Font));
			text.Insert(0, "converted", new TextAttributes(format.Font));
			Assert.True(text.BoundingBox.Width > 0);
		}

		[Fact]
		public void APagesListAnsweredAsAListReportsWhetherItHoldsAPage()
		{
			Document document = new Document();
			Page page = new Page(document);
			// The pages list is read through the non-generic IList interface, before and after the
			// page is added.
			IList pages = document.Pages;
			Assert.False(pages.Contains(page));
			document.Pages.Add(page);
			Assert.True(pages.Contains(page));
		}

		[Fact]
		public void StrokeIdsWithAnErasedStrokeStillGiveTheOtherStrokes()
		{
			Microsoft.Ink.Ink ink = new Microsoft.Ink.Ink();
			Stroke kept = ink.CreateStroke(new Point[] { new Point(0, 0), new Point(100, 100) });
			Stroke erased = ink.CreateStroke(new Point[] { new Point(0, 100), new Point(100, 0) });
			// The ids are made from the ink, and both strokes' ids are added before one stroke is
			// deleted.
			StrokeIds ids = new InkIds(ink).CreateStrokeIds();
			ids.Add(kept.Id);
			ids.Add(erased.Id);
			ink.DeleteStroke(erased);
			// The deleted stroke's id is skipped, and the kept stroke comes back as the same
			// object.
			Strokes strokes = ids.GetStrokes();
			Assert.Equal(1, strokes.Count);
			Assert.Same(kept, strokes[0]);
		}

		[Fact]
		public void TextWithInkCharactersReadsBackAsTyped()
		{
			// Plain text holding |, { and } must come back unchanged through an InkString.
			Assert.Equal("a|b{c}", InkString.FromPlainText("a|b{c}").ToPlainText());
			// A string of two closing braces passed to the constructor must also read back
			// unchanged.
			Assert.Equal("}}", new InkString("}}").ToPlainText());
		}
	}
}
