/*
 * Exposes navigation to COM callers: each public method passes its step count or title request
 * straight to the wrapped INavHost and returns that result unchanged.
 */
using System.Windows.Forms;
using System.Runtime.InteropServices;
using mshtml;

namespace Garviria.OnCourse
{
    /// <summary>
    /// Without ComVisible, COM callers cannot reach these public members.
    /// </summary>
    [ComVisible(true)]
    public class DomHost
    {
        private INavHost fHost;

        internal DomHost(INavHost host)
        {
            fHost = host;
        }

        #region php interfaces
        public void back(int index)
        {
            fHost.Back(index);
        }

        public void forward(int index)
        {
            fHost.Forward(index);
        }

        public string[] getBackTitles()
        {
            return fHost.GetBackTitles();
        }

        public string[] getForwardTitles()
        {
            return fHost.GetForwardTitles();
        }
        #endregion
    }
}
