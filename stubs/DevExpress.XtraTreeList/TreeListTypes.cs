/*
 * Stand-in for the DevExpress.XtraTreeList enums, hit information, event arguments and delegates.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.Utils.Drawing;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Nodes;

namespace DevExpress.XtraTreeList
{
	/// <summary>
	/// Enums, hit information and event-argument classes for the tree list, with their handler
	/// delegates; each argument object keeps what its constructor is given. Hit information starts
	/// as HitInfoType.None and can be set only inside this assembly. Handlers pass results back
	/// through the settable members CanDrag (which starts true), ImageIndex, CellText,
	/// RepositoryItem, Result and Handled. CustomDrawEventArgs.Graphics is read through its cache
	/// on every call.
	/// </summary>
	public enum LineStyle
	{
		None,
		Percent50,
		Dark,
		Light,
		Wide,
		Large,
		Solid
	}

	public enum HitInfoType
	{
		None,
		Empty,
		Cell,
		Button,
		StateImage,
		SelectImage,
		Row,
		RowIndent,
		RowIndicator,
		Column,
		ColumnEdge,
		ColumnButton,
		EmptyRow,
		LastEmpty,
		LastEmptyRow,
		VScrollBar
	}

	public class TreeListHitInfo
	{
		public TreeListHitInfo()
		{
			HitInfoType = HitInfoType.None;
		}

		public HitInfoType HitInfoType { get; internal set; }
		public TreeListNode Node { get; internal set; }
		public TreeListColumn Column { get; internal set; }
		public Point MousePoint { get; internal set; }
		public Rectangle Bounds { get; internal set; }
	}

	public class FocusedNodeChangedEventArgs : EventArgs
	{
		public FocusedNodeChangedEventArgs(TreeListNode oldNode, TreeListNode node)
		{
			OldNode = oldNode;
			Node = node;
		}

		public TreeListNode OldNode { get; private set; }
		public TreeListNode Node { get; private set; }
	}

	public delegate void FocusedNodeChangedEventHandler(object sender, FocusedNodeChangedEventArgs e);

	public class NodeEventArgs : EventArgs
	{
		public NodeEventArgs(TreeListNode node)
		{
			Node = node;
		}

		public TreeListNode Node { get; private set; }
	}

	public delegate void NodeEventHandler(object sender, NodeEventArgs e);

	public class CellValueChangedEventArgs : NodeEventArgs
	{
		public CellValueChangedEventArgs(TreeListNode node, TreeListColumn column, object value)
			: base(node)
		{
			Column = column;
			Value = value;
		}

		public TreeListColumn Column { get; private set; }
		public object Value { get; private set; }
	}

	public delegate void CellValueChangedEventHandler(object sender, CellValueChangedEventArgs e);

	public class NodeClickEventArgs : NodeEventArgs
	{
		public NodeClickEventArgs(TreeListNode node, Point point)
			: base(node)
		{
			Point = point;
		}

		public Point Point { get; private set; }
	}

	public delegate void NodeClickEventHandler(object sender, NodeClickEventArgs e);

	public class BeforeDragNodeEventArgs : NodeEventArgs
	{
		public BeforeDragNodeEventArgs(TreeListNode node, int imageIndex)
			: base(node)
		{
			CanDrag = true;
			ImageIndex = imageIndex;
		}

		public bool CanDrag { get; set; }
		public int ImageIndex { get; set; }
	}

	public delegate void BeforeDragNodeEventHandler(object sender, BeforeDragNodeEventArgs e);

	public class CalcNodeDragImageIndexEventArgs : NodeEventArgs
	{
		public CalcNodeDragImageIndexEventArgs(TreeListNode node, int imageIndex, Point ptClient, DragEventArgs dragArgs)
			: base(node)
		{
			ImageIndex = imageIndex;
			PtClient = ptClient;
			DragArgs = dragArgs;
		}

		public int ImageIndex { get; set; }
		public Point PtClient { get; private set; }
		public DragEventArgs DragArgs { get; private set; }
	}

	public delegate void CalcNodeDragImageIndexEventHandler(object sender, CalcNodeDragImageIndexEventArgs e);

	public class CustomDrawEventArgs : EventArgs
	{
		public CustomDrawEventArgs(GraphicsCache cache, Rectangle bounds, AppearanceObject appearance)
		{
			Cache = cache;
			Bounds = bounds;
			Appearance = appearance;
		}

		public GraphicsCache Cache { get; private set; }
		public Graphics Graphics { get { return Cache.Graphics; } }
		public Rectangle Bounds { get; private set; }
		public AppearanceObject Appearance { get; private set; }
		public bool Handled { get; set; }
	}

	public class CustomDrawNodeImagesEventArgs : CustomDrawEventArgs
	{
		public CustomDrawNodeImagesEventArgs(GraphicsCache cache, Rectangle bounds, AppearanceObject appearance, TreeListNode node, Rectangle selectRect, Rectangle stateRect, int selectImageIndex, int stateImageIndex)
			: base(cache, bounds, appearance)
		{
			Node = node;
			SelectRect = selectRect;
			StateRect = stateRect;
			SelectImageIndex = selectImageIndex;
			StateImageIndex = stateImageIndex;
		}

		public TreeListNode Node { get; private set; }
		public Rectangle SelectRect { get; private set; }
		public Rectangle StateRect { get; private set; }
		public int SelectImageIndex { get; set; }
		public int StateImageIndex { get; set; }
	}

	public delegate void CustomDrawNodeImagesEventHandler(object sender, CustomDrawNodeImagesEventArgs e);

	public class CustomDrawNodeCellEventArgs : CustomDrawEventArgs
	{
		public CustomDrawNodeCellEventArgs(GraphicsCache cache, Rectangle bounds, AppearanceObject appearance, TreeListNode node, TreeListColumn column, object cellValue, string cellText, bool focused)
			: base(cache, bounds, appearance)
		{
			Node = node;
			Column = column;
			CellValue = cellValue;
			CellText = cellText;
			Focused = focused;
		}

		public TreeListNode Node { get; private set; }
		public TreeListColumn Column { get; private set; }
		public object CellValue { get; private set; }
		public string CellText { get; set; }
		public bool Focused { get; private set; }
	}

	public delegate void CustomDrawNodeCellEventHandler(object sender, CustomDrawNodeCellEventArgs e);

	public class ColumnChangedEventArgs : EventArgs
	{
		public ColumnChangedEventArgs(TreeListColumn column)
		{
			Column = column;
		}

		public TreeListColumn Column { get; private set; }
	}

	public delegate void ColumnChangedEventHandler(object sender, ColumnChangedEventArgs e);

	public class GetCustomNodeCellEditEventArgs : NodeEventArgs
	{
		public GetCustomNodeCellEditEventArgs(TreeListNode node, TreeListColumn column, RepositoryItem repositoryItem)
			: base(node)
		{
			Column = column;
			RepositoryItem = repositoryItem;
		}

		public TreeListColumn Column { get; private set; }
		public RepositoryItem RepositoryItem { get; set; }
	}

	public delegate void GetCustomNodeCellEditEventHandler(object sender, GetCustomNodeCellEditEventArgs e);

	public class CompareNodeValuesEventArgs : EventArgs
	{
		public CompareNodeValuesEventArgs(TreeListNode node1, TreeListNode node2, object nodeValue1, object nodeValue2, TreeListColumn column, SortOrder sortOrder)
		{
			Node1 = node1;
			Node2 = node2;
			NodeValue1 = nodeValue1;
			NodeValue2 = nodeValue2;
			Column = column;
			SortOrder = sortOrder;
		}

		public TreeListNode Node1 { get; private set; }
		public TreeListNode Node2 { get; private set; }
		public object NodeValue1 { get; private set; }
		public object NodeValue2 { get; private set; }
		public TreeListColumn Column { get; private set; }
		public SortOrder SortOrder { get; private set; }
		public int Result { get; set; }
	}

	public delegate void CompareNodeValuesEventHandler(object sender, CompareNodeValuesEventArgs e);
}
