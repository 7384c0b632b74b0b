/*
 * Defines the editing and formatting commands as plain objects of the abstract Command type. The
 * editing commands carry no data. Bold and Italic carry an on/off State, and Color carries a
 * colour State, Empty by default.
 */
namespace Garviria.Common.Command
{
	public abstract class Command
	{
		protected Command()
		{
		}
	}

	#region Edit commands
	public class Cut : Command
	{
		public Cut() : base() { }
	}

	public class Copy : Command
	{
		public Copy() : base() { }
	}

	public class Paste : Command
	{
		public Paste() : base() { }
	}

	public class Delete : Command
	{
		public Delete() : base() { }
	}

	public class Undo : Command
	{
		public Undo() : base() { }
	}

	public class Redo : Command
	{
		public Redo() : base() { }
	}
	#endregion

	#region Format commands
	public class Bold : Command
	{
		private bool fState;
		public Bold() : base() 
		{
			fState = false;
		}

		public Bold(bool state) : base()
		{
			fState = state;
		}

		public bool State
		{
			get { return fState; }
			set { fState = value; }
		}
	}

	public class Italic : Command
	{
		private bool fState;
		public Italic() : base() 
		{
			fState = false;
		}

		public Italic(bool state) : base()
		{
			fState = state;
		}

		public bool State
		{
			get { return fState; }
			set { fState = value; }
		}
	}

	/// <summary>
	/// The class name hides System.Drawing.Color inside this namespace, so the colour type is
	/// written out in full.
	/// </summary>
	public class Color : Command
	{
		private System.Drawing.Color fState;
		public Color() : base() 
		{
			fState = System.Drawing.Color.Empty;
		}

		public Color(System.Drawing.Color state) : base()
		{
			fState = state;
		}

		public System.Drawing.Color State
		{
			get { return fState; }
			set { fState = value; }
		}
	}
	#endregion
}
