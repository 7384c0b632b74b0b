/*
 * The kinds of item in the note explorer's file list; each value is the item's index in the
 * list's image lists (folder.png, document.png).
 */
namespace Garviria.OnCourse.Notes
{
	internal enum ListItemTypes
	{
		Directory = 0,
		File = 1,
	}
}
