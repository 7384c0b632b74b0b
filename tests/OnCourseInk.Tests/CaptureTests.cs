using System;
using System.Drawing;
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
	}
}
