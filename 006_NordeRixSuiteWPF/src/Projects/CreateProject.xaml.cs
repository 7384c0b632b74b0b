/*
 * Window that carries the settings for a new project: a name, a template file name, and flags for
 * which task fields to import, covering priority and rank, dates, flag, expansion, categories,
 * notes, status and work figures. Each value sits in a private field and is exposed only through a
 * get-only property, so callers can read the choices but not change them.
 */
using System.Windows;
using System.Windows.Controls;
using NordeRixSuiteWPF.HelperClasses;
using NordeRixSuiteAddIn;

namespace NordeRixSuiteWPF.Projects
{
    /// <summary>
    /// Interaction logic for CreateProject.xaml
    /// </summary>
    public partial class CreateProject : Window
    {
        /// <summary>
        /// The strings default to null and the import flags to false until assigned.
        /// </summary>
        private string m_projectName;
        private string m_templateFileName;
        /// <summary>
        /// One flag per importable field, each returned unchanged by its matching Import property
        /// below.
        /// </summary>
        private bool m_importPriorityAndRank;
        private bool m_importStartDate;
        private bool m_importDueDate;
        private bool m_importFlag;
        private bool m_importExpanded;
        private bool m_importCategories;
        private bool m_importNotes;
        private bool m_importStatus;
        private bool m_importPercentComplete;
        private bool m_importWorkToDate;
        private bool m_importTotalWork;

        public CreateProject()
        {
            InitializeComponent();
        }

        public string ProjectName { get { return m_projectName; } }
        public string TemplateFileName { get { return m_templateFileName; } }
        public bool ImportPriorityAndRank { get { return m_importPriorityAndRank; } }
        public bool ImportStartDate { get { return m_importStartDate; } }
        public bool ImportDueDate { get { return m_importDueDate; } }
        public bool ImportFlag { get { return m_importFlag; } }
        public bool ImportExpanded { get { return m_importExpanded; } }
        public bool ImportCategories { get { return m_importCategories; } }
        public bool ImportNotes { get { return m_importNotes; } }
        public bool ImportStatus { get { return m_importStatus; } }
        public bool ImportPercentComplete { get { return m_importPercentComplete; } }
        public bool ImportWorkToDate { get { return m_importWorkToDate; } }
        public bool ImportTotalWork { get { return m_importTotalWork; } }
    }
}
