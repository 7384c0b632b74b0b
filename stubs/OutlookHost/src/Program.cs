/*
 * The stand-in Outlook program. It plays Outlook's part for the suite's add-in and no more:
 * opens the store, loads and connects the add-in named in its settings (or on the command line:
 * /addin:<type, assembly> /addinpath:<file> /store:<folder>) and shows one explorer window.
 */
using System;
using System.Configuration;
using System.IO;
using System.Windows.Forms;

namespace OutlookHost
{
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            string addIn = ConfigurationManager.AppSettings["AddIn"];
            string addInPath = ConfigurationManager.AppSettings["AddInPath"];
            string store = ConfigurationManager.AppSettings["StorePath"];
            foreach (string arg in args)
            {
                if (arg.StartsWith("/addin:", StringComparison.OrdinalIgnoreCase)) addIn = arg.Substring(7);
                else if (arg.StartsWith("/addinpath:", StringComparison.OrdinalIgnoreCase)) addInPath = arg.Substring(11);
                else if (arg.StartsWith("/store:", StringComparison.OrdinalIgnoreCase)) store = arg.Substring(7);
            }
            if (string.IsNullOrEmpty(store))
            {
                store = MapiStore.Profiles.GetStorePath(MapiStore.Profiles.DefaultProfile);
            }
            if (!string.IsNullOrEmpty(addInPath) && !Path.IsPathRooted(addInPath))
            {
                addInPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, addInPath);
            }
            Application.EnableVisualStyles();
            // The add-in runs on the window thread, as in Outlook: item events it subscribes to reach it there.
            System.Threading.SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            Host host = new Host(store);
            try
            {
                host.Start(addIn, addInPath);
            }
            catch (Exception ex)
            {
                MessageBox.Show("The add-in " + addIn + " could not be loaded:\n" + ex, "Outlook");
                if (host.Explorer == null)
                {
                    host.Start(null, null);
                }
            }
            Application.Run(new ExplorerForm(host));
            return 0;
        }
    }
}
