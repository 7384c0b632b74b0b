/*
 * Defines the command objects the editor passes to request actions such as clipboard and undo,
 * selection, pages and stationery, formatting, search highlighting, zoom and printing. None of
 * them has behaviour of its own: the type names the action, and any properties carry its
 * arguments. Most properties can be set after construction, so a receiver can also write values
 * back, as with ZoomCommand's availability flags or PrintCommand.Handled. ZoomCommand is the only
 * one with state logic, and it keeps the available operations and the requested operation in
 * separate flag sets.
 */
namespace Garviria.OnCourse
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Drawing.Printing;

	using Garviria.OnCourse.Ink;

	#region Commands

	/// <summary>
	/// The protected constructor means only subclasses can be created, and any method can take them
	/// all as a Command.
	/// </summary>
	public abstract class Command
	{
		protected Command()
		{
		}
	}

	public class CutCommand : Command
	{
		public CutCommand()
		{
		}
	}

	public class CopyCommand : Command
	{
		public CopyCommand()
		{
		}
	}

	public class PasteCommand : Command
	{
		public PasteCommand()
		{
		}
	}

	public class DeleteCommand : Command
	{
		public DeleteCommand()
		{
		}
	}

	public class UndoCommand : Command
	{
		public UndoCommand()
		{
		}	
	}

	public class RedoCommand : Command
	{
		public RedoCommand()
		{
		}	
	}

	public class CopyAsTextCommand : Command
	{
		public CopyAsTextCommand()
		{
		}	
	}
	
	public class SnapToGridCommand : Command
	{
		/// <summary>
		/// True unless the state-taking constructor or the setter says otherwise.
		/// </summary>
		private bool fState = true;

		public SnapToGridCommand()
		{
		}

		public SnapToGridCommand(bool state)
		{
			fState = state;
		}

		public bool State
		{
			get
			{
				return fState;
			}

			set
			{
				fState = value;
			}
		}
	}

	public class InsertPageCommand: Command
	{
		public InsertPageCommand()
		{
		}
	}

	public class ShowChangeStationeryCommand: Command
	{
		public ShowChangeStationeryCommand()
		{
		}
	}

	public class ChangeStationeryCommand: Command
	{
		/// <summary>
		/// Stored as given with no null check, so a null stationery passes through to whatever
		/// handles the command.
		/// </summary>
		private Garviria.OnCourse.Ink.Stationery fStationery;

		public ChangeStationeryCommand(Garviria.OnCourse.Ink.Stationery stationery)
		{
			fStationery = stationery;
		}

		public Garviria.OnCourse.Ink.Stationery Stationery
		{
			get
			{
				return fStationery;
			}

			set
			{
				fStationery = value;
			}
		}
	}

	public class FitToWidthCommand : Command
	{
		public FitToWidthCommand()
		{
		}
	}

	public class FitToHeightCommand : Command
	{
		public FitToHeightCommand()
		{
		}
	}

	public class FitToPageCommand : Command
	{
		public FitToPageCommand()
		{
		}
	}	

	public class SaveCommand : Command
	{
		public SaveCommand()
		{
		}
	}

	public class SaveAsCommand : Command
	{
		public SaveAsCommand()
		{
		}
	}

	public class RenameCommand : Command
	{
		public RenameCommand()
		{
		}
	}

	public class NewFolderCommand : Command
	{
		public NewFolderCommand()
		{
		}
	}

	public class ShowGoToCommand : Command
	{
		public ShowGoToCommand()
		{
		}
	}

	public class OpenItemCommand : Command
	{
		/// <summary>
		/// Starts as an empty string, so it is null only if the setter is given null.
		/// </summary>
		public string DisplayText
		{
			get
			{
				return fText;
			}

			set
			{
				fText = value;
			}
		}

		public OpenItemCommand()
		{
		}

		private string fText = string.Empty;
	}

	public class DeleteItemCommand : Command
	{
		public string DisplayText
		{
			get
			{
				return fText;
			}

			set
			{
				fText = value;
			}
		}

		public DeleteItemCommand()
		{
		}

		private string fText = string.Empty;
	}

	public class PickleCommand : Command
	{
		public bool UsePrinter
		{
			get
			{
				return fUsePrinter;
			}

			set
			{
				fUsePrinter = value;
			}
		}

		public string Source
		{
			get
			{
				return fSource;
			}

			set
			{
				fSource = value;
			}
		}

		/// <summary>
		/// This is the only constructor, so the argument always overwrites the true initializer on
		/// fUsePrinter.
		/// </summary>
		public PickleCommand(bool usePrinter)
		{
			fUsePrinter = usePrinter;
		}

		private bool	fUsePrinter = true;
		private string	fSource = string.Empty;
	}

	public class GetPickleSourceCommand : Command
	{
		public GetPickleSourceCommand()
		{
		}

		public string Source
		{
			get
			{
				return fSource;
			}

			set
			{
				fSource = value;
			}
		}

		/// <summary>
		/// Empty by default; filled in through the Source setter.
		/// </summary>
		private string fSource = string.Empty;
	}

	public class ApplyFlagCommand : Command
	{
		/// <summary>
		/// Flag has no setter, so the flag a command carries is fixed for its lifetime.
		/// </summary>
		public ApplyFlagCommand(Garviria.OnCourse.Ink.Flag flag)
		{
			fFlag = flag;
		}

		public Garviria.OnCourse.Ink.Flag Flag
		{
			get
			{
				return fFlag;
			}
		}

		private Garviria.OnCourse.Ink.Flag fFlag;
	}

	public class BringToFrontCommand : Command
	{
		public BringToFrontCommand()
		{
		}
	}

	public class SendToBackCommand : Command
	{
		public SendToBackCommand()
		{
		}
	}

	public class ConvertToTextCommand : Command
	{
		public ConvertToTextCommand()
		{
		}
	}

	public class EditHyperlinkCommand : Command
	{
		public EditHyperlinkCommand()
		{
		}
	}

	public class ExtendPageCommand : Command
	{
		public ExtendPageCommand()
		{
		}

		public ExtendPageCommand(ExtendPageDirection direction)
		{
			fDirection = direction;
		}

		public ExtendPageDirection Direction
		{
			get
			{
				return fDirection;
			}

			set
			{
				fDirection = value;
			}
		}

		/// <summary>
		/// Down unless the direction-taking constructor or the setter changes it.
		/// </summary>
		private ExtendPageDirection	fDirection = ExtendPageDirection.Down;
	}

	public class FindCommand : Command
	{
		public FindCommand()
		{
		}
	}

	public class FindNextCommand : Command
	{
		public FindNextCommand()
		{
		}
	}

	public class FindPreviousCommand : Command
	{
		public FindPreviousCommand()
		{
		}
	}

	public class ShowFormatCommand : Command
	{
		/// <summary>
		/// This is the only constructor, so the argument always replaces fFontOnly's false
		/// initializer.
		/// </summary>
		public ShowFormatCommand(bool fontOnly)
		{
			fFontOnly = fontOnly;
		}

		public bool FontOnly
		{
			get
			{
				return fFontOnly;
			}

			set
			{
				fFontOnly = value;
			}
		}

		private bool fFontOnly = false;
	}

	public class FormatCommand : Command
	{
		public FormatCommand()
		{
		}

		public FormatCommand(Garviria.OnCourse.Ink.Format format)
		{
			fFormat = format;
		}

		/// <summary>
		/// Starts as a new Format instance rather than null, so a command made with the
		/// parameterless constructor still has a state to read.
		/// </summary>
		public Garviria.OnCourse.Ink.Format State
		{
			get
			{
				return fFormat;
			}

			set
			{
				fFormat = value;
			}
		}

		/// <summary>
		/// Marks which properties of State apply. It is None until set, so by default
		/// IsPropertyEnabled returns false for any non-empty flag set.
		/// </summary>
		public Garviria.OnCourse.Ink.FormatFlags EnabledProperties
		{
			get
			{
				return fEnabledFlags;
			}

			set
			{
				fEnabledFlags = value;
			}
		}

		/// <summary>
		/// True only when every bit of formatProperty is set. Example: with flags A and B enabled,
		/// asking for A gives true and asking for A|C gives false. Asking for None always gives
		/// true, because ANDing with zero yields zero.
		/// </summary>
		public bool IsPropertyEnabled(Garviria.OnCourse.Ink.FormatFlags formatProperty)
		{
			return ((fEnabledFlags & formatProperty) == formatProperty);
		}

		private Garviria.OnCourse.Ink.Format fFormat = new Garviria.OnCourse.Ink.Format();
		private Garviria.OnCourse.Ink.FormatFlags fEnabledFlags = Garviria.OnCourse.Ink.FormatFlags.None;
	}

	public class GroupCommand : Command
	{
		public GroupCommand()
		{
		}
	}

	public class UngroupCommand : Command
	{
		public UngroupCommand()
		{
		}
	}

	public class HighlightCommand : Command
	{
		public HighlightCommand()
		{
		}

		public HighlightCommand(object [] objects)
		{
		}

		/// <summary>
		/// Starts as an empty list; the setter swaps in the caller's list reference.
		/// </summary>
		public ArrayList Objects
		{
			get
			{
				return fObjects;
			}

			set
			{
				fObjects = value;
			}
		}

		ArrayList	fObjects = new ArrayList();
	}

	public class InsertTextCommand : Command
	{
		public InsertTextCommand()
		{
		}

		public InsertTextCommand(string insertText)
		{
			fText = insertText;
		}

		public string Text
		{
			get
			{
				return fText;
			}

			set
			{
				fText = value;
			}
		}

		private string fText = string.Empty;
	}

	public class InsertElementCommand : Command
	{
		public InsertElementCommand(Garviria.OnCourse.Ink.DrawElement element)
		{
			fElement = element;
		}

		public Garviria.OnCourse.Ink.DrawElement Element
		{
			get
			{
				return fElement;
			}

			set
			{
				fElement = value;
			}
		}

		private DrawElement fElement = null;
	}

	public class InsertPictureCommand : Command
	{
		public InsertPictureCommand()
		{
		}
	}

	public class SelectNoneCommand : Command
	{
		public SelectNoneCommand()
		{
		}
	}

	public class SelectPageCommand : Command
	{
		public SelectPageCommand()
		{
		}
	}

	public class SelectAllCommand : Command
	{
		public SelectAllCommand()
		{
		}
	}

	/// <summary>
	/// Pairs a search term with the colour to mark it in; both fields are public and writable.
	/// </summary>
	public class HighlightHit
	{
		public string Term;
		public Color Color;

		public HighlightHit(string term, Color color)
		{
			this.Term = term;
			this.Color = color;
		}
	}

	public class HighlightHitsCommand : Command
	{
		public HighlightHitsCommand(HighlightHit[] hits)
		{
			// AddRange copies the array elements into the command's own list, so later changes to
			// the caller's array do not reach the command. A null array throws
			// ArgumentNullException.
			fHits.AddRange(hits);
		}

		public HighlightHit[] Hits
		{
			get
			{
				// Returns a new array on each call, so callers cannot change the stored list,
				// although the HighlightHit objects themselves are shared.
				return fHits.ToArray();
			}
		}

		private List<HighlightHit> fHits = new List<HighlightHit>();
	}

	/// <summary>
	/// Keeps three pieces of state: fValid holds the operations reported as available, fCurrent
	/// holds the requested operation, and fScale holds the target used with Scale. They are
	/// independent, so requesting an operation does not check fValid.
	/// </summary>
	public class ZoomCommand : Command
	{
		public ZoomCommand()
		{
			Reset();
		}

		public ZoomCommand(Operations operations)
		{
			Reset();
			// Assigned after Reset so that the argument survives. Any flag combination is accepted
			// as is.
			this.fCurrent = operations;
		}

		public void ZoomIn()
		{
			this.fCurrent = Operations.In;
		}

		public void ZoomOut()
		{
			this.fCurrent = Operations.Out;
		}

		public void ZoomTo(float scale)
		{
			// ZoomIn and ZoomOut leave fScale untouched; only this method pairs the Scale request
			// with a value.
			this.fCurrent = Operations.Scale;
			this.fScale = scale;
		}

		/// <summary>
		/// Each value is a distinct bit, so several can be held in fValid at once.
		/// </summary>
		[Flags]
		public enum Operations
		{
			None	= 0,
			In		= 1,
			Out		= 2,
			Scale	= 4
		}

		public bool CanZoom
		{
			get
			{
				return (fValid & Operations.Scale) == Operations.Scale;
			}
			set
			{
				if (value)
				{
					// Sets or clears one bit and leaves the others alone. Example: with fValid =
					// In|Out (3), CanZoom = true gives 7, and then CanZoomIn = false gives 6.
					fValid |= Operations.Scale;
				}
				else
				{
					fValid &= ~Operations.Scale;
				}
			}
		}

		public bool CanZoomIn
		{
			get
			{
				return (fValid & Operations.In) == Operations.In;
			}
			set
			{
				if (value)
				{
					fValid |= Operations.In;
				}
				else
				{
					fValid &= ~Operations.In;
				}
			}
		}

		public bool CanZoomOut
		{
			get
			{
				return (fValid & Operations.Out) == Operations.Out;
			}
			set
			{
				if (value)
				{
					fValid |= Operations.Out;
				}
				else
				{
					fValid &= ~Operations.Out;
				}
			}
		}

		/// <summary>
		/// Clears both flag sets and sets the scale back to 1.0. Both constructors call it first.
		/// </summary>
		public void Reset()
		{
			fValid = Operations.None;
			fCurrent = Operations.None;
			fScale = 1.0f;
		}

		private Operations fValid;
		private Operations fCurrent;
		private float fScale;

		public float Scale
		{
			get
			{
				return fScale;
			}
			// Changes only the value, not Operation; ZoomTo sets both.
			set
			{
				fScale = value;
			}
		}

		/// <summary>
		/// Read-only; it changes only through ZoomIn, ZoomOut, ZoomTo, Reset and the operations
		/// constructor.
		/// </summary>
		public Operations Operation
		{
			get
			{
				return fCurrent;
			}	
		}
	}

	public class PrintCommand : Command
	{
		public string Text
		{
			get
			{
				return fText;
			}

			set
			{
				fText = value;
			}
		}

		public PrintDocument Document
		{
			get
			{
				return fDocument;
			}

			set
			{
				fDocument = value;
			}
		}

		public System.Windows.Forms.Control PrintDialogPropertySheet
		{
			get
			{
				return this.fOptionsPanel;
			}

			set
			{
				this.fOptionsPanel = value;
			}
		}

		public bool AllowSomePages
		{
			get
			{
				return this.fAllowSomePages;
			}

			set
			{
				this.fAllowSomePages = value;
			}
		}

		public bool AllowSelection
		{
			get
			{
				return this.fAllowSelection;
			}

			set
			{
				this.fAllowSelection = value;
			}
		}

		public int NumberOfPages
		{
			get
			{
				return this.fNumberOfPages;
			}

			set
			{
				this.fNumberOfPages = value;
			}
		}

		public bool Handled
		{
			get
			{
				return this.fHandled;
			}

			set
			{
				this.fHandled = value;
			}
		}

		private string fText = string.Empty;
		/// <summary>
		/// Null until a print document is assigned.
		/// </summary>
		private PrintDocument fDocument = null;
		private bool 		fAllowSomePages = false;
		private bool 		fAllowSelection = false;
		/// <summary>
		/// Stays -1 until a value is set.
		/// </summary>
		private int 		fNumberOfPages = -1;
		/// <summary>
		/// The control exposed as PrintDialogPropertySheet; null until set.
		/// </summary>
		private System.Windows.Forms.Control fOptionsPanel = null;
		private bool fHandled = false;
	}

	#endregion
}
