/*
 * Spitfile databases as the add-in's gadget sync uses them: records written by one instance reach
 * another instance (as another program would write them) as outside changes.
 */
using System;
using System.Collections;
using System.IO;
using Garviria.Spitfile;
using Xunit;

namespace Garviria.Tests
{
    public class SpitfileTests
    {
        [Fact]
        public void ChangesMadeByAnotherInstanceAreRaisedAsOutsideChanges()
        {
            // The directory is named from a new GUID, so databases left by other runs cannot show
            // up in GetAllDatabases or raise events here.
            string root = Path.Combine(Path.GetTempPath(), "spitfile-" + Guid.NewGuid().ToString("N"));
            // Both Database instances are built after this variable is set, so both read and write
            // under the temp root; the finally block clears it and deletes the tree.
            Environment.SetEnvironmentVariable("SPITFILE_ROOT", root);
            try
            {
                using (Database gadget = new Database("Tasks1"))
                using (Database addIn = new Database("Tasks1"))
                {
                    // Each event is kept as a string in arrival order, so the one assertion at the
                    // end checks both which events came and their order.
                    ArrayList seen = new ArrayList();
                    addIn.Created += delegate(object sender, DatabaseFileChangedEventArgs e) { seen.Add("created " + e.Filename + " " + e.InternalChange); };
                    addIn.Updated += delegate(object sender, DatabaseFileChangedEventArgs e) { seen.Add("updated " + e.InternalChange + " " + ((IDictionary)e.Data["Task"])["Name"]); };
                    addIn.Deleted += delegate(object sender, DatabaseFileChangedEventArgs e) { seen.Add("deleted " + ((IDictionary)e.Data["Task"])["Name"]); };

                    Hashtable attributes = new Hashtable();
                    attributes["DatabasePath"] = "Outlook";
                    Hashtable task = new Hashtable();
                    task["Name"] = "Call <Bob> & co";
                    task["attributes"] = attributes;
                    // Markup characters in Name and a null Notes field check that a record comes
                    // back as written.
                    task["Notes"] = null;
                    Hashtable record = new Hashtable();
                    record["Task"] = task;
                    gadget["t1.xml"] = record;
                    // The reading instance only picks up the other instance's file after its own
                    // Flush; the read and the Created event are checked after it.
                    addIn.Flush();

                    IDictionary read = addIn["t1.xml"];
                    Assert.Equal("Call <Bob> & co", ((IDictionary)read["Task"])["Name"]);
                    Assert.Equal("Outlook", ((IDictionary)((IDictionary)read["Task"])["attributes"])["DatabasePath"]);
                    Assert.Equal(new[] { "t1.xml" }, addIn.Files);

                    task["Name"] = "Call Ann";
                    gadget["t1.xml"] = record;
                    addIn.Flush();
                    // Assigning null removes the file, yet the Deleted event still carries the
                    // record's last data, so its Name is the updated one.
                    gadget["t1.xml"] = null;
                    addIn.Flush();
                    // A write made through addIn itself raises Created with InternalChange True;
                    // the three earlier changes, made through gadget, report False.
                    addIn["t2.xml"] = record;

                    Assert.Equal(new object[] { "created t1.xml False", "updated False Call Ann", "deleted Call Ann", "created t2.xml True" }, seen.ToArray());
                    Assert.Contains("Tasks1", Database.GetAllDatabases());
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("SPITFILE_ROOT", null);
                Directory.Delete(root, true);
            }
        }
    }
}
