/*
 * Editable toolbar list of font sizes that shows and sets the size of the current command target.
 * Update, called by the owner, fills in the preset sizes once, moves the Ctrl+Shift+S/P shortcut
 * hook to the new target's Scribble, and shows the target's size unless the user is editing.
 * Picking or entering a size goes through OnSelectedIndexChanged, which sends a FontSize
 * FormatCommand and returns focus to the target. fIgnoreChange surrounds Update's own Text writes
 * so they are not sent back as commands.
 */
using Garviria.OnCourse.Ink.Tools;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Garviria.OnCourse;
using System.Drawing;
using Garviria.OnCourse.Properties;
using Garviria.OnCourse.Ink;

namespace Garviria.OnCourse.Ink.Tools
{
    public class FontSizeCombo : ToolStripComboBox, ICommandSource
    {
        protected override void Dispose(bool disposing)
		{
			if (disposing && fTarget is Control)
			{
				Scribble scribble = FindScribble(fTarget as Control);
				if (scribble != null) { scribble.KeyDown -= new KeyEventHandler(Scribble_KeyDown); }
			}
			if (disposing && components != null) {components.Dispose();}
			base.Dispose(disposing);
		}
		
		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
		
		private System.ComponentModel.IContainer components = null;
		#endregion
		
        private ICommandTarget fTarget = null;
		/// <summary>
		/// False until Update has added the preset sizes; selection changes before then send
		/// nothing.
		/// </summary>
		private bool fInitialized = false;
		/// <summary>
		/// True while Update writes Text, so the resulting selection change isn't echoed to the
		/// target.
		/// </summary>
		private bool fIgnoreChange = false;
		
		public FontSizeCombo()
		{
			InitializeComponent();

			AutoSize = false;
			AutoCompleteMode = AutoCompleteMode.Append;
			AutoCompleteSource = AutoCompleteSource.ListItems;
        }

        /// <summary>
        /// The setter ignores the given value and recomputes the width through SetSize.
        /// </summary>
        public override Size Size
        {
            get
            {
                return base.Size;
            }
            set
            {
                this.SetSize();
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (!e.Handled)
            {
                // Enter commits typed text: a numeric entry not yet listed, such as 13, is added
                // as an item and selected, which sends the size through OnSelectedIndexChanged. A
                // '%' is removed only for the number test.
                if (e.KeyData == Keys.Return)
                {
                    float i;
                    if (!Items.Contains(this.Text) && float.TryParse(this.Text.Replace("%", ""), out i))
                    {
                        Items.Add(this.Text);
                    }
                    int j = Items.IndexOf(this.Text);
                    if (j >= 0)
                    {
                        this.SelectedIndex = j;
                    }

                    // Focus then moves back to the target, so typing continues in the note.
                    if (fTarget is Control)
                    {
                        (fTarget as Control).Focus();
                    }
                }
            }
        }

		protected override void OnSelectedIndexChanged(EventArgs e)
        {
			base.OnSelectedIndexChanged(e);

			if (fTarget != null && fInitialized && !fIgnoreChange)
            {
                float size;
                if (float.TryParse(this.Text, out size))
                {
                    FormatCommand cmdFormat = new FormatCommand();
                    cmdFormat.State.FontSize = size;
                    fTarget.ExecuteCommand(cmdFormat);
                }

                // Focus is returned only once the list is closed, so browsing the open list keeps
                // focus here.
                if (!DroppedDown && fTarget is Control)
                {
                    (fTarget as Control).Focus();
                }
			}
		}

        /// <summary>
        /// Depth-first search of child controls; returns the first Scribble found, or null.
        /// </summary>
        private Scribble FindScribble( Control control)
        {
            foreach (Control childControl in control.Controls)
            {
                if (childControl is Scribble) { return childControl as Scribble; }
                else
                {
                    if (childControl.Controls.Count > 0)
                    {
                        // Recursivly find Scribble control.
                        Scribble scribble = FindScribble(childControl);
                        if (scribble != null) { return scribble; }
                    }
                }
            }
            return null;
        }

    
        protected override void OnParentChanged(ToolStrip oldParent, ToolStrip newParent)
        {
            base.OnParentChanged(oldParent, newParent);
            this.SetSize();
        }

        private void SetSize()
        {
            if (this.Parent != null) // Only apply the size change when the control can show.
            {
                // The width fits the text "480" in the current font plus a vertical scroll bar's
                // width, enough for three-digit sizes.
                using (Graphics g = Graphics.FromHwnd(IntPtr.Zero))
                {
                    int width = (int)g.MeasureString("480", this.Font).Width + SystemInformation.VerticalScrollBarWidth;
                    base.Size = new Size(width, this.Height);
                }
            }
        }
		
		public void Update( ICommandTarget target )
        {
        	if (!this.DesignMode && !fInitialized)
        	{
        	    this.Items.AddRange(new string[] { "8", "9", "10", "11", "12", "14", "16", "18", "20", "22", "24", "26", "28", "36", "48", "72" });
				fInitialized = true;
			}

			fIgnoreChange = true;
			// When the target changes, the KeyDown handler moves from the old target's Scribble to
			// the new one's, so only one Scribble forwards the shortcut.
			if( fTarget != target )
			{
				Scribble scribble;
				if (fTarget is Control)
				{
					scribble = FindScribble(fTarget as Control);
					if (scribble != null)
					{
						scribble.KeyDown -= new KeyEventHandler(Scribble_KeyDown);
					}
				}
				
	        	fTarget = target;
				if (fTarget is Control)
				{
					scribble = FindScribble(fTarget as Control);
					if (scribble != null)
					{
						scribble.KeyDown += new KeyEventHandler(Scribble_KeyDown);
					}
				}
			}
			
			// Skipped while the user types or has the list open, so their entry isn't overwritten.
			if( fTarget != null && !Focused && !DroppedDown )
			{
            	FormatCommand cmdFormat = new FormatCommand();
				fTarget.GetCommandStatus( cmdFormat );
				
				Format state = cmdFormat.State;
				string text = "";
				
				// When FontSizeValid is false, the box is shown empty.
				if( state.FontSizeValid )
				{
					text = state.FontSize.ToString();
				}
				
				if( text != Text )
				{
					Text = text;
				}
				
				bool enabled = cmdFormat.IsPropertyEnabled( FormatFlags.FontSize );
				if( enabled != Enabled) { Enabled = enabled; }
			}
			fIgnoreChange = false;
        }

		void Scribble_KeyDown(object sender, KeyEventArgs e)
		{
			// Ctrl+Shift+S or Ctrl+Shift+P in the Scribble moves focus to this box, unless the key
			// was already handled.
			if (!e.Handled &&
                (e.KeyData == (Keys.S | Keys.Shift | Keys.Control) ||
                e.KeyData == (Keys.P | Keys.Shift | Keys.Control)))
			{
				Focus();
			}
		}
	}
}
