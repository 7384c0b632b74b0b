/*
 * Stand-in for DevExpress.XtraTab: where a detail view's tab headers sit (a setting only).
 */

namespace DevExpress.XtraTab
{
	public enum TabHeaderLocation
	{
		Top,
		Bottom,
		Left,
		Right
	}
}
