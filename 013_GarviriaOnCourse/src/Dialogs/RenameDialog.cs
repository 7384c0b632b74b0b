/*
 * Edits one text value in a modal dialog: OK turns off whenever the text becomes empty, and on OK
 * any ValidateValue handler may cancel, which keeps the dialog open with the text reselected.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Garviria.OnCourse.Dialogs
{
  public partial class RenameDialog : Form
  {
    public RenameDialog()
    {
      InitializeComponent();
      I18N.LocalizeControl( this );
    }

    public event CancelEventHandler ValidateValue;

    public string Value
    {
      get { return fValue.Text; }
      set { fValue.Text = value; }
    }

    protected override void OnLoad( EventArgs e )
    {
      base.OnLoad( e );
      fValue.SelectAll();
    }

    private void Value_TextChanged( object sender, EventArgs e )
    {
      fOK.Enabled = fValue.Text.Length > 0;
    }

    private void OK_Click( object sender, EventArgs e )
    {
      if ( null != ValidateValue )
      {
        CancelEventArgs a = new CancelEventArgs();
        ValidateValue( this, a );
        if ( a.Cancel )
        {
          fValue.SelectAll();
          fValue.Focus();

          // The OK button's own DialogResult would otherwise close the form, so None keeps it open
          // for correction.
          DialogResult = DialogResult.None;
        }
      }
    }
  }
}
