using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Garviria.OnCourse;
using Garviria.OnCourse.Ink;
using Xunit;

namespace OnCourseInk.Tests
{
	/// <summary>
	/// O9: the screen captured into a note, as the main frame's Screen Capture does it: what a
	/// window shows on the screen comes back in the captured picture, which pastes into the note
	/// page and is kept through save and reopen.
	/// </summary>
	public class CaptureTests
	{
		[Fact]
		public void TheCapturedScreenPastesIntoTheNoteAndIsKept()
		{
			string file = NotePad.TempFile("capture.ant");
			using (Form marker = new Form())
			using (NotePad pad = new NotePad())
			{
				marker.StartPosition = FormStartPosition.Manual;
				marker.FormBorderStyle = FormBorderStyle.None;
				marker.ShowInTaskbar = false;
				marker.BackColor = Color.Red;
				marker.Bounds = new Rectangle(1000, 800, 200, 150);
				marker.Show();
				NotePad.Pump(300);

				ScreenCapture.CaptureConfiguration config = new ScreenCapture.CaptureConfiguration();
				config.Source = CaptureSource.Screen;
				Bitmap screen = new ScreenCapture().Capture(config);
				Assert.Equal(Color.Red.ToArgb(), screen.GetPixel(1100, 875).ToArgb());

				Bitmap part = screen.Clone(new Rectangle(1000, 800, 200, 150), screen.PixelFormat);
				pad.Scribble.Paste(new DataObject(DataFormats.Bitmap, part), 0, 0);
				Assert.Single(pad.Page.DrawElements);
				Assert.IsType<PictureElement>(pad.Page.DrawElements[0]);
				pad.Document.Save(file, true);
			}

			Document reopened = new Document();
			reopened.Load(file);
			PictureElement picture = Assert.IsType<PictureElement>(Assert.Single(reopened.Pages[0].DrawElements));
			Assert.True(picture.BoundingBox.Width > picture.BoundingBox.Height);
		}

		/// <summary>
		/// Captures with the preview, where the mouse does what input does once the preview shows; a
		/// preview still open 5 seconds later is closed and counts as a failure.
		/// </summary>
		private static Bitmap CaptureWith(CaptureSource source, Point[] input)
		{
			DisplayLock.Hold();
			ScreenCapture.CaptureConfiguration config = new ScreenCapture.CaptureConfiguration();
			config.Source = source;
			Exception thrown = null;
			bool stayedOpen = false;
			DateTime given = DateTime.MaxValue;
			Timer timer = new Timer();
			timer.Interval = 100;
			timer.Tick += delegate
			{
				foreach (Form preview in Application.OpenForms)
				{
					if (preview.Modal && preview.Visible)
					{
						if (given == DateTime.MaxValue)
						{
							given = DateTime.Now;
							try
							{
								for (int i = 0; i < input.Length; i++)
								{
									string name = i == 0 ? "OnMouseDown" : i == input.Length - 1 ? "OnMouseUp" : "OnMouseMove";
									typeof(Control).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(preview,
										new object[] { new MouseEventArgs(MouseButtons.Left, 1, input[i].X, input[i].Y, 0) });
								}
							}
							catch (TargetInvocationException e)
							{
								thrown = e.InnerException;
								preview.Close();
							}
						}
						else if (DateTime.Now > given.AddSeconds(5))
						{
							stayedOpen = true;
							preview.Close();
						}
						return;
					}
				}
			};
			timer.Start();
			Bitmap image = new ScreenCapture().Capture(config);
			timer.Dispose();
			Assert.Null(thrown);
			Assert.False(stayedOpen);
			return image;
		}

		[Fact]
		public void AStraightDragOrAPenTapOnThePreviewEndsTheCaptureWithoutAnError()
		{
			// A rectangle dragged straight across has no height: nothing is captured.
			Assert.Null(CaptureWith(CaptureSource.Rectangle, new Point[] { new Point(100, 100), new Point(300, 100), new Point(300, 100) }));
			// A tap in stroke mode cuts out the spot it covers.
			Assert.NotNull(CaptureWith(CaptureSource.Stroke, new Point[] { new Point(200, 200), new Point(200, 200) }));
		}
	}
}
