/*
 * Fills a 400-wide popup window with a subject label and an RTF body, places it at a screen point,
 * and shows it. ShowNotes moves the window left or up when it would run past the virtual screen
 * edge. Any exception inside ShowNotes is swallowed, so a failure leaves the popup unshown.
 * GetHandle exposes the native window handle and caches it once it exists.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Interop;
using System.IO;
using NordeRixSuiteWPF.HelperClasses;

namespace NordeRixSuiteWPF.HomePageControls
{
  /// <summary>
  /// Interaction logic for NotesPopup.xaml
  /// </summary>
  public partial class NotesPopup : Window
  {
    private IntPtr m_handle = IntPtr.Zero;

    public NotesPopup()
    {
    	this.InitializeComponent();
    }

      public void ShowNotes(int xScreenCoordinate, int yScreenCoordinate, string subject, string body)
      {
          try
          {
              m_subject.Content = subject;
              TextRange tr = new TextRange(m_richTextBox.Document.ContentStart, m_richTextBox.Document.ContentEnd);
              // A null or empty body clears the rich text box instead of loading, so no earlier
              // note's text is left behind.
              if (string.IsNullOrEmpty(body))
              {
                  tr.Text = "";
              }
              else
              {
                  using (MemoryStream stream = new MemoryStream())
                  {
                      using (StreamWriter writer = new StreamWriter(stream))
                      {
                          writer.Write(body);
                          writer.Flush();
                          // The stream must be rewound before loading, because after writing its
                          // position is at the end and Load reads from the current position.
                          stream.Seek(0, SeekOrigin.Begin);
                          tr.Load(stream, System.Windows.DataFormats.Rtf);
                          tr.ApplyPropertyValue(TextElement.BackgroundProperty, new System.Windows.Media.SolidColorBrush(Color.FromArgb(0, 255, 242, 221)));
                      }
                  }
              }

              this.WindowStartupLocation = System.Windows.WindowStartupLocation.Manual;

              // 400 matches the window's Width. If the popup would pass the right edge it opens to
              // the left of the point instead, so x = 1700 on a 1920-wide screen becomes 1300.
              if ( (xScreenCoordinate + 400) > SystemParameters.VirtualScreenWidth)
              {
                  xScreenCoordinate -= 400;
              }

              this.Left = xScreenCoordinate;
            
              m_subject.Measure(new System.Windows.Size(this.Width, Double.PositiveInfinity));
              m_richTextBox.Measure(new System.Windows.Size(this.Width, Double.PositiveInfinity));

              // The height is measured at the window width with unlimited height, plus 10. For
              // example, top 900 and height 300 on a 1080-high screen give diff 120, so top
              // becomes 780, and it is never set above 10.
              double height = m_subject.DesiredSize.Height + m_richTextBox.DesiredSize.Height + 10;
              double top = yScreenCoordinate;

              double diff = (top + height) - SystemParameters.VirtualScreenHeight;

                if (diff > 0)
                {
                    top -= diff;
                    top = (top < 10) ? 10 : top;
                }
                this.Top = top;
                this.Show();
          }
          catch (Exception)
          {
          }

      }

      public IntPtr GetHandle()
      {
          // The handle stays zero until the native window exists. A zero result is therefore never
          // kept, and the lookup repeats on later calls.
          if (m_handle == IntPtr.Zero)
          {
              WindowInteropHelper wndIntPtrHelper = new WindowInteropHelper(this);
              m_handle = wndIntPtrHelper.Handle;
          }
          return m_handle;
      }
  }
}
