/*
 * Opens a note by entry id in its own window and closes that window once the note leaves its
 * folder. The constructor records the note's parent folder id, and a two-second timer rereads it.
 * A different result, including a failed read, forces the window closed. The note control decides
 * whether any close goes ahead; the form registers with Connect when created and unregisters when
 * a close succeeds or when the note cannot be opened during construction.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;

using NordeRixSuiteAddIn;
using NordeRixSuiteAddIn.HelperClasses;

namespace NordeRixSuiteForms
{
  public class NordeRixNoteForm : Form
  {
    private NordeRixNoteControl fNordeRixNoteControl;
    /// <summary>
    /// Windows Forms timer, so its ticks run on the UI thread alongside the form.
    /// </summary>
    private System.Windows.Forms.Timer m_deleteWatchTimer = new System.Windows.Forms.Timer();
    private bool m_forceClose;
    private string m_entryID;
    private string m_parentID;

    private System.ComponentModel.IContainer components = null;

    public NordeRixNoteForm(string entryID)
    {
      // Tag holds the entry id, and registration happens before InitializeComponent.
      Tag = entryID;
      Connect.RegisterInfinoteForm(this);

      InitializeComponent();

      m_entryID = entryID;
      // An open failure is rethrown after unregistering, so a note that cannot be opened makes the
      // constructor throw.
      try
      {
      using (Garviria.Mapi.Message m = (Garviria.Mapi.Message)Connect.MessageStore.OpenEntry(OutlookHelper.GetByteEntryID(m_entryID), Garviria.Mapi.AccessFlags.Write))
      {
        Garviria.Data.Row r = m.GetProps(new Garviria.Data.ColumnMap(true, Garviria.Mapi.MapiFields.Field_PR_PARENT_ENTRYID));
        m_parentID = OutlookHelper.GetStringEntryID(r.GetField(Garviria.Mapi.MapiFields.Field_PR_PARENT_ENTRYID, new byte[] { }));
      }
      }
      catch
      {
        Connect.UnRegisterInfinoteForm(this);
        throw;
      }

      fNordeRixNoteControl.EntryID = entryID;
      m_deleteWatchTimer.Tick += new EventHandler(m_deleteWatchTimer_Tick);
      m_deleteWatchTimer.Interval = 2000;
      m_deleteWatchTimer.Start();
    }

    private void m_deleteWatchTimer_Tick(object sender, EventArgs e)
    {
      string parent = "";
      try
      {
        // A failed open leaves parent empty, which differs from the recorded id, so a deleted note
        // also closes the window.
        using (Garviria.Mapi.Message m = (Garviria.Mapi.Message)Connect.MessageStore.OpenEntry(OutlookHelper.GetByteEntryID(m_entryID), Garviria.Mapi.AccessFlags.Write))
        {
          Garviria.Data.Row r = m.GetProps(new Garviria.Data.ColumnMap(true, Garviria.Mapi.MapiFields.Field_PR_PARENT_ENTRYID));
          parent = OutlookHelper.GetStringEntryID(r.GetField(Garviria.Mapi.MapiFields.Field_PR_PARENT_ENTRYID, new byte[] { }));
        }
      }
      catch {}
      if (parent != m_parentID)
      {
        m_deleteWatchTimer.Stop();
        ForceClose();
     }
    }

    private void ForceClose()
    {
      // Does nothing once the form is hidden or disposed.
      if (Visible && !IsDisposed)
      {
        m_forceClose = true;
        Close();
      }
    }

    private void NordeRixNoteForm_FormClosing(object sender, FormClosingEventArgs e)
    {
      // The note control's Close returns whether the form may close; m_forceClose is true only for
      // closes started by ForceClose.
      e.Cancel = !fNordeRixNoteControl.Close(m_forceClose);
      if (!e.Cancel)
      {
        Connect.UnRegisterInfinoteForm(this);
      }
    }

    protected override void Dispose( bool disposing )
    {
      if( disposing )
      {
        m_deleteWatchTimer.Stop();
        m_deleteWatchTimer.Dispose();
        if (components != null) 
        {
          components.Dispose();
        }
      }
      base.Dispose( disposing );
    }

    #region Windows Form Designer generated code

    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NordeRixNoteForm));
      this.fNordeRixNoteControl = new NordeRixSuiteForms.NordeRixNoteControl();
      this.SuspendLayout();
      // 
      // fNordeRixNoteControl
      // 
      this.fNordeRixNoteControl.AccessibleRole = System.Windows.Forms.AccessibleRole.None;
      this.fNordeRixNoteControl.Dock = System.Windows.Forms.DockStyle.Fill;
      this.fNordeRixNoteControl.Location = new System.Drawing.Point(0, 0);
      this.fNordeRixNoteControl.Name = "fNordeRixNoteControl";
      this.fNordeRixNoteControl.Size = new System.Drawing.Size(613, 392);
      this.fNordeRixNoteControl.TabIndex = 0;
      // 
      // NordeRixNoteForm
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(613, 392);
      this.Controls.Add(this.fNordeRixNoteControl);
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.Name = "NordeRixNoteForm";
      this.Text = "Infinote";
      this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.NordeRixNoteForm_FormClosing);
      this.ResumeLayout(false);

    }
    #endregion NordeRixNote
  }
}
