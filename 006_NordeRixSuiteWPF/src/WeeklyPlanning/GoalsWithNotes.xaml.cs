/*
 * Code-behind for a user control whose markup places a GoalsControl beside a GridSplitter inside a
 * GridWithPersistedSettings; the constructor only loads that markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Resources;
using System.Windows.Interop;
using NordeRixSuiteAddIn.HelperClasses;
using NordeRixSuiteWPF.HelperClasses;
using NordeRixSuiteAddIn;
using Garviria.Data;
using Garviria.Mapi;

namespace NordeRixSuiteWPF.WeeklyPlanning
{
    /// <summary>
    /// Interaction logic for GoalsWithNotes.xaml
    /// </summary>
    public partial class GoalsWithNotes : UserControl
    {
        public GoalsWithNotes()
        {
            InitializeComponent();
        }
    }
}
