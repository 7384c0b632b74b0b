/*
 * Holds a print job's id, name and status as plain values with public setters, so a holder can
 * update a job in place, for example changing its status.
 */
using System.Windows.Forms;
using System.Web;

namespace Garviria.OnCourse.Notes {
    public class PrintJobInfo {
        /// <summary>
        /// Nothing is checked: id may be any int and name may be null.
        /// </summary>
        public PrintJobInfo(int id, string name, PrintJobStatus status) {
            fId = id;
            fName = name;
            fStatus = status;
        }

        private int fId;
        private string fName;
        private PrintJobStatus fStatus;

        public int Id {
            get { return fId; }
            set { fId = value; }
        }

        public string Name {
            get { return fName; }
            set { fName = value; }
        }

        public PrintJobStatus Status {
            get { return fStatus; }
            set { fStatus = value; }
        }
    }
}
