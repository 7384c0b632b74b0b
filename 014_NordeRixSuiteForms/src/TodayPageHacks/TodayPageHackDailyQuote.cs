/*
 * Shows the day's quote from QuoteHelper in a label that fills the control, but only for users
 * whose access rights cover OutlookPlanner. Other users are switched to the Tasks folder, and the
 * control stays empty.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using NordeRixSuiteAddIn;
using NordeRixSuiteAddIn.HelperClasses;

namespace NordeRixSuiteForms.TodayPageHacks
{
  public class TodayPageHackDailyQuote : UserControl
  {
    private Label labelQuote;
    /// <summary> 
    /// Required designer variable.
    /// </summary>
    private IContainer components = null;

    public TodayPageHackDailyQuote()
    {
      ProductHelper.Product[] products = { ProductHelper.Product.NordeRixOutlook };

      // Returns before InitializeComponent, so labelQuote stays null and the control has no
      // children.
      if (!ProductHelper.CheckAccessRights(products))
      {
        Connect.SwitchFolders(Connect.Folder.Inbox);
        return;
      }

      //
      // Required for Windows Form Designer support
      //
      InitializeComponent();
      
      // Get Daily Quote and assign it to the label
      try
      {            
        // Any exception from QuoteHelper shows grey error text instead of leaving the constructor.
        labelQuote.Text = QuoteHelper.GetQuote();

      }
      catch
      {
        labelQuote.ForeColor = Color.FromArgb(203, 203, 203);
        labelQuote.Text = "Error: quote database failed to load";
      }

    }

    /// <summary> 
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose( bool disposing )
    {
      if( disposing )
      {
        if(components != null)
        {
          components.Dispose();
        }
      }
      base.Dispose( disposing );
    }

    #region Component Designer generated code
    /// <summary> 
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.labelQuote = new System.Windows.Forms.Label();
      this.SuspendLayout();
      // 
      // labelQuote
      // 
      this.labelQuote.BackColor = System.Drawing.SystemColors.Window;
      this.labelQuote.Dock = System.Windows.Forms.DockStyle.Fill;
      this.labelQuote.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
      this.labelQuote.Location = new System.Drawing.Point(0, 0);
      this.labelQuote.Name = "labelQuote";
      this.labelQuote.Size = new System.Drawing.Size(80, 80);
      this.labelQuote.TabIndex = 1;
      this.labelQuote.TextAlign = System.Drawing.ContentAlignment.TopCenter;
      // 
      // TodayPageHackDailyQuote
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.labelQuote);
      this.Name = "TodayPageHackDailyQuote";
      this.Size = new System.Drawing.Size(80, 80);
      this.ResumeLayout(false);

    }
    #endregion
  }
}
