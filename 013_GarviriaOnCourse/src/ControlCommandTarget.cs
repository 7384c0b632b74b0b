/*
 * Routes editing commands to the control stored as the current target and reports whether each
 * command is available there. The instance members read the stored target and pass it to static
 * dispatchers. These choose a text box or browser path by the target's runtime type, then by the
 * command's type. WebBrowser here means the Garviria.Win32 browser, not the Windows Forms one. Any
 * other target, including null, reports false and executes nothing.
 */
namespace Garviria.OnCourse {
	using System.ComponentModel;
	using System.Windows.Forms;
	using Garviria.Win32;
	using WebBrowser = Garviria.Win32.WebBrowser;

	public class ControlCommandTarget : System.ComponentModel.Component, ICommandTarget {
		public ControlCommandTarget() {
			InitializeComponent();
		}

		/// <summary>
		/// Adding itself to the container means the container disposes this component along with
		/// its others.
		/// </summary>
		public ControlCommandTarget(System.ComponentModel.IContainer container) {
			///
			/// Required for Windows.Forms Class Composition Designer support
			///
			container.Add(this);
			InitializeComponent();
		}

		protected override void Dispose( bool disposing ) {
			if( disposing ) {
                if (components != null) {
                    components.Dispose();
                }
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		private void InitializeComponent() {
             components = new System.ComponentModel.Container();
		}
		#endregion

        #region Fields
        private IContainer components = null;
        /// <summary>
        /// The control that receives commands. While it is null, every command reports unavailable
        /// and is ignored.
        /// </summary>
        object fTarget = null;
        #endregion

        #region Command Target
        public object Target {
			get { return fTarget; }
			set { fTarget = value; }
		}

		public void ExecuteCommand( Command command ) {
			ExecuteCommand( fTarget, command );
		}

		public bool GetCommandStatus( Command command ) {
			return GetCommandStatus( fTarget, command );
		}
		#endregion

		#region Public Implementation
		/// <summary>
		/// The is checks also match subclasses of TextBox or the browser. Targets of other types
		/// are silently ignored.
		/// </summary>
		public static void ExecuteCommand( object target, Command command ) {
			if( target is TextBox )
				ExecuteTextBoxCommand( target as TextBox, command );

			else if( target is WebBrowser )
				ExecuteWebBrowserCommand( target as WebBrowser, command );
		}

		public static bool GetCommandStatus( object target, Command command ) {
			if( target is TextBox )
				return GetTextBoxStatus( target as TextBox, command );

			else if( target is WebBrowser )
				return GetWebBrowserStatus( target as WebBrowser, command );

			else return false;
		}
		#endregion

		#region Private Implementation
		/// <summary>
		/// Delete, cut and copy need a non-empty selection. Paste only checks for clipboard text.
		/// Redo has no text box path, so it reports false.
		/// </summary>
		private static bool GetTextBoxStatus( TextBox textBox, Command command ) {
			if( command is DeleteCommand )
				return textBox.SelectionLength > 0;

			else if( command is CutCommand )
				return textBox.SelectionLength > 0;

			else if( command is CopyCommand )
				return textBox.SelectionLength > 0;

			else if( command is PasteCommand )
				return Clipboard.ContainsText();

			else if( command is UndoCommand )
				return textBox.CanUndo;

			else return false;
		}

		private static void ExecuteTextBoxCommand( TextBox textBox, Command command ) {
			// Delete empties the selected text, which removes it without touching the clipboard,
			// unlike cut.
			if( command is DeleteCommand )
				textBox.SelectedText = "";

			else if( command is CutCommand )
				textBox.Cut();

			else if( command is CopyCommand )
				textBox.Copy();

			else if( command is PasteCommand )
				textBox.Paste();

			else if( command is UndoCommand )
				textBox.Undo();
		}

		/// <summary>
		/// Availability comes straight from the browser's own flags. Delete is not handled, so it
		/// reports false.
		/// </summary>
		static bool GetWebBrowserStatus( WebBrowser browser, Command command ) {
			if( command is CutCommand )
				return browser.CanCut;

			else if( command is CopyCommand )
				return browser.CanCopy;

			else if( command is PasteCommand )
				return browser.CanPaste;

			else if( command is UndoCommand )
				return browser.CanUndo;

			else if( command is RedoCommand )
				return browser.CanRedo;

			else return false;
		}

		/// <summary>
		/// Delete has no branch, so it does nothing for a browser target.
		/// </summary>
		static void ExecuteWebBrowserCommand( WebBrowser browser, Command command ) {
			if( command is CutCommand )
				browser.Cut();

			else if( command is CopyCommand )
				browser.Copy();

			else if( command is PasteCommand )
				browser.Paste();

			else if( command is UndoCommand )
				browser.Undo();

			else if( command is RedoCommand )
				browser.Redo();
		}
		#endregion
	}
}
