/*
 * Base for undoable page edits. Each operation keeps the Doodle it acts on, and derived types
 * implement Undo and Redo, which take the current selection and return the selection to show
 * afterwards. Size gives a fixed 1000-byte estimate unless a derived type overrides it.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Garviria.OnCourse.Ink.EditOperations
{
	/// <summary>
	/// Abstract base class for edit operations done on a
	/// <see cref="Page"/>.
	/// </summary>
	internal abstract class EditOperation
	{
		private Doodle fDoodle;

		/// <summary>
		/// Reverses the application of this edit operation,
		/// possibly reapplying an operation that undid this
		/// edit operation earlier.
		/// </summary>
		public abstract Selection Undo(Selection selection);
		/// <summary>
		/// Reapplies the application of this edit operation,
		/// possibly reversing it with an earlier undo.
		/// </summary>
		public abstract Selection Redo(Selection selection);

		/// <summary>
		/// Gets the approximate memory size for this edit operation
		/// in bytes.
		/// </summary>
		public virtual int Size
		{
			get
			{
				// A flat estimate used by every operation that does not override Size.
				return 1000;
			}
		}
		/// <summary>
		/// Initializes a new instance of a <see cref="EditOperation"/>
		/// for the specified <see cref="Doodle"/>.
		/// </summary>
		/// <param name="doodle">The <see cref="Doodle"/>.</param>
		public EditOperation(Doodle doodle)
		{
			fDoodle = doodle;
		}
		/// <summary>
		/// Gets the <see cref="Doodle"/> of this <see cref="EditOperation"/>
		/// </summary>
		public Doodle Doodle
		{
			get
			{
				return fDoodle;
			}
		}
	}
}
