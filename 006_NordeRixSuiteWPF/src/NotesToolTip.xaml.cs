/*
 * Tooltip content for a task: when loaded, it shows the task's subject and, if the task has an RTF
 * body, renders that body in a read-only rich text box. TaskItem must be set before the control
 * loads. Any exception while filling it, including one from a null TaskItem, is swallowed and
 * leaves the tooltip as far as it got.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Garviria.Data;
using NordeRixSuiteForms;
using System.IO;
using NordeRixSuiteAddIn;
using NordeRixSuiteAddIn.HelperClasses;
using NordeRixSuiteAddIn.Images;
using System.Windows.Interop;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Effects;
using NordeRixSuiteWPF.HomePageControls;

namespace NordeRixSuiteWPF
{
	/// <summary>
	/// Interaction logic for NotesToolTip.xaml
	/// </summary>
	public partial class NotesToolTip : UserControl
	{
        public NotesToolTip()
		{
			this.InitializeComponent();

            this.Loaded += new RoutedEventHandler(NotesToolTip_Loaded);
		}

        private void NotesToolTip_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                m_subject.Content = this.TaskItem.Subject;

                TextRange textRange = new TextRange(m_richTextBox.Document.ContentStart, m_richTextBox.Document.ContentEnd);
                if (!this.TaskItem.HasRtfBody)
                {
                    // Replaces the whole document with empty text.
                    textRange.Text = "";
                }
                else
                {
                    // The RTF string goes through a StreamWriter, is flushed so every byte reaches
                    // the memory stream, and the stream is rewound so Load reads from the start;
                    // Load then replaces the whole document content.
                    using(MemoryStream mem = new MemoryStream())
                    {
                        //prime stream with RTF content
                        using (StreamWriter writer = new StreamWriter(mem))
                        {
                            writer.Write(this.TaskItem.RtfBody);
                            writer.Flush();
                            mem.Seek(0, SeekOrigin.Begin);

                            textRange.Load(mem, DataFormats.Rtf);
                            // An alpha of zero makes this background fully transparent.
                            textRange.ApplyPropertyValue(TextElement.BackgroundProperty, new SolidColorBrush(
                                System.Windows.Media.Color.FromArgb(0, 255, 242, 221)));
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        public static readonly DependencyProperty TaskItemProperty = DependencyProperty.Register("TaskItem", typeof(TaskItem), typeof(NotesToolTip));
        public TaskItem TaskItem
        {
            get { return (TaskItem)GetValue(TaskItemProperty); }
            set { SetValue(TaskItemProperty, value); }
        }
	}
}
