/*
 * The display modes of the view control's calendar view. Calendar writes the number into the
 * view XML's mode node and keeps it under HomePageCalendarMode, so the values are the numbers
 * that node takes.
 */
namespace NordeRixSuiteForms
{
	public enum OutlookCalendarDisplayOption
	{
		Day = 0,
		WorkWeek = 1,
		Week = 2,
		Month = 3,
	}
}
