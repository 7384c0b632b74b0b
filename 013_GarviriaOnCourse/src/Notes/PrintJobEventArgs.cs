/*
 * Carries a print job's name, file name and source to event handlers. It derives from
 * HandledEventArgs, so a handler can set Handled to tell the raiser it dealt with the job.
 */
using System.ComponentModel;

namespace Garviria.OnCourse.Notes {
    public class PrintJobEventArgs : HandledEventArgs {
        public PrintJobEventArgs(string jobName, string fileName, string source) {
            fJobName = jobName;
            fFileName = fileName;
            fSource = source;
        }

        /// <summary>
        /// These empty defaults are always replaced by the constructor arguments, so a null
        /// argument makes the property return null.
        /// </summary>
        private string fFileName = string.Empty;
        private string fJobName = string.Empty;
        private string fSource = string.Empty;

        public string JobName {
            get { return fJobName; }
        }

        public string Filename {
            get { return fFileName; }
        }

        public string Source {
            get { return fSource; }
            // Source is the only value a handler can change after construction.
            set { fSource = value;  }
        }
    }
}
