/*
 * Holds the page title and three HTML fragments, a top banner, a separator between items and a
 * bottom block, as settable strings with defaults; it is a plain settings container.
 */
namespace Garviria.OnCourse.Ink.Converters {
	public sealed class MhtmlInformation {
		private string fTitle    = "";
		private string fTopText  = "<P>InfiNotes controls by <a href=\"http://www.notes-vendor.example\">Garviria Labs</a>.</P>\r\n";
		/// <summary>
		/// Defaults to a horizontal rule.
		/// </summary>
		private string fBreakText = "<hr>";
		private string fBottomText = "";

		public MhtmlInformation() {
		}

		public string Title {
			get { return fTitle; }
			set { fTitle = value; }
		}

		public string TopText {
			get { return fTopText; }
			set { fTopText = value; }
		}

		public string BreakText {
			get { return fBreakText; }
			set { fBreakText = value; }
		}

		public string BottomText {
			get { return fBottomText; }
			set { fBottomText = value; }
		}
	}
}
