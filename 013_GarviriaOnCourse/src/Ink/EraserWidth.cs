namespace Garviria.OnCourse.Ink
{
	/// <summary>
	/// Summary description for EraserWidth.
	/// </summary>
	public sealed class EraserWidth
	{
		private EraserWidth()
		{
		}

		public const int Small = 212;
		public const int Medium = 400;
		public const int Large = 800;
	}
}
