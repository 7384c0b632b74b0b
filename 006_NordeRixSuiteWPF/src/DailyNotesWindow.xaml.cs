/*
 * Window whose only content is a daily notes control declared in its markup; the code just loads
 * that markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace NordeRixSuiteWPF
{
    /// <summary>
    /// Interaction logic for DailyNotesWindow.xaml
    /// </summary>
    public partial class DailyNotesWindow : Window
    {
        public DailyNotesWindow()
        {
            InitializeComponent();
        }
    }
}
