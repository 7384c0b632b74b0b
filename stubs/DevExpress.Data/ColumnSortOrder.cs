/*
 * Stand-in for DevExpress.Data: the sort order of a grid or tree-list column.
 */

namespace DevExpress.Data
{
	public enum ColumnSortOrder
	{
		None,
		Ascending,
		Descending
	}
}
