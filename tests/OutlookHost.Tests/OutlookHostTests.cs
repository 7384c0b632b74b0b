/*
 * Tests of the Outlook host stand-in that the add-in's jobs rest on: what is written through the
 * object model is read back through the MAPI store and the reverse (user properties as named
 * properties, Restrict/Find filters, ItemAdd), and the stand-in program's load sequence with a
 * tiny add-in: connect, NewExplorer, startup, a button click, the web view's control, and the
 * explorer's Close before the disconnect; a press through the program's click-focus filter.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Extensibility;
using MapiStore;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using Xunit;

namespace OutlookHost.Tests
{
    /// <summary>
    /// xUnit builds a new instance of this class for each test and calls Dispose after it, so each
    /// test gets its own empty store folder.
    /// </summary>
    public class OutlookHostTests : IDisposable
    {
        private readonly string m_store = Path.Combine(Path.GetTempPath(), "outlookhost-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            // Closing comes before the recursive delete, so the folder is not removed under a
            // store that is still open.
            Store.Close(m_store);
            Directory.Delete(m_store, true);
        }

        [Fact]
        public void ObjectModelAndMapiReadEachOthersItems()
        {
            Microsoft.Office.Interop.Outlook.Application application = new Microsoft.Office.Interop.Outlook.Application(m_store);
            MAPIFolder tasks = application.Session.GetDefaultFolder(OlDefaultFolders.olFolderTasks);
            Items items = tasks.Items;
            List<string> added = new List<string>();
            // Subjects are recorded in the order ItemAdd fires. The test later expects the
            // object-model task first and the MAPI message second, so the event must fire for
            // writes from either side.
            items.ItemAdd += delegate(object item) { added.Add(((TaskItem)item).Subject); };

            TaskItem task = (TaskItem)items.Add(OlItemType.olTaskItem);
            task.Subject = "Plan the week";
            task.DueDate = new DateTime(2026, 12, 24);
            // The two trailing arguments of UserProperties.Add are AddToFolderFields and
            // DisplayFormat. The text property is read back below as a PS_PUBLIC_STRINGS named
            // property of type PT_UNICODE.
            task.UserProperties.Add("A1", OlUserPropertyType.olText, true, 1).Value = "A3";
            task.UserProperties.Add("TYPE", OlUserPropertyType.olNumber, true, 2).Value = 2.0;
            task.Save();

            Store store = Store.Open(m_store);
            // GetIdFromName is called with create false, so each name must already exist from the
            // Save above. PropTag.Make joins the returned id with a property type to give the
            // column tag.
            uint a1 = PropTag.Make(store.GetIdFromName(new NamedProperty(PropTag.PS_PUBLIC_STRINGS, "A1"), false), PropTag.PT_UNICODE);
            uint type = PropTag.Make(store.GetIdFromName(new NamedProperty(PropTag.PS_PUBLIC_STRINGS, "TYPE"), false), PropTag.PT_DOUBLE);
            // The due date is a task named property known by number rather than by string, and it
            // is read as a PT_SYSTIME.
            uint due = PropTag.Make(store.GetIdFromName(new NamedProperty(PropTag.PSETID_Task, 0x8105), false), PropTag.PT_SYSTIME);
            using (Table table = store.GetDefaultFolder(DefaultFolder.Tasks).GetContentsTable(false))
            {
                // The column order fixes the row indexes used below: subject 0, A1 1, TYPE 2, due
                // date 3 and entry id 4.
                table.SetColumns(PropTag.PR_SUBJECT, a1, type, due, PropTag.PR_ENTRYID);
                object[][] rows = table.QueryRows(10);
                Assert.Single(rows);
                Assert.Equal("Plan the week", rows[0][0]);
                Assert.Equal("A3", rows[0][1]);
                Assert.Equal(2.0, rows[0][2]);
                // A DueDate set to local midnight comes back from the store in UTC, so the
                // expected value is converted with ToUniversalTime.
                Assert.Equal(new DateTime(2026, 12, 24).ToUniversalTime(), rows[0][3]);
                // The object model's EntryID is the hex text of MAPI's binary entry id.
                // BitConverter gives the bytes 0x0A and 0xFF as "0A-FF", and dropping the hyphens
                // gives "0AFF".
                Assert.Equal(task.EntryID, BitConverter.ToString((byte[])rows[0][4]).Replace("-", ""));
            }

            MapiStore.Message message = store.GetDefaultFolder(DefaultFolder.Tasks).CreateMessage(false);
            message.SetProp(PropTag.PR_MESSAGE_CLASS, "IPM.Task");
            message.SetProp(PropTag.PR_SUBJECT, "Written through MAPI");
            message.SetProp(a1, "B1");
            message.SaveChanges();

            Assert.Equal(new string[] { "Plan the week", "Written through MAPI" }, added.ToArray());
            // Only the MAPI message has A1 equal to B1, and neither item is complete, so exactly
            // one item matches. The bracketed name A1 resolves to the user property of that name.
            Items restricted = tasks.Items.Restrict("[A1] = 'B1' AND NOT ([Complete] = true)");
            Assert.Equal(1, restricted.Count);
            Assert.Equal("Written through MAPI", ((TaskItem)restricted[1]).Subject);
            // Only the MAPI message was saved without a due date, so it alone matches the null
            // test.
            Assert.Equal("Written through MAPI", ((TaskItem)tasks.Items.Restrict("[DueDate] = null")[1]).Subject);
            Assert.Equal(task.EntryID, ((TaskItem)tasks.Items.Find("[Subject] = \"Plan the week\"")).EntryID);
            Assert.Equal("A3", ((TaskItem)application.Session.GetItemFromID(task.EntryID, null)).UserProperties["A1"].Value);
        }

        [Fact]
        public void HostConnectsTheAddInShowsItsButtonAndPageAndClosesBeforeDisconnecting()
        {
            Host host = new Host(m_store);
            // Start takes the add-in as an assembly-qualified type name ("Namespace.Type,
            // Assembly") and exposes the instance it built as AddIn.
            host.Start(typeof(TestAddIn).FullName + ", " + typeof(TestAddIn).Assembly.GetName().Name, null);
            TestAddIn addIn = (TestAddIn)host.AddIn;
            // The add-in subscribes to NewExplorer inside OnConnection. The host must therefore
            // raise NewExplorer after connecting and before startup completes, or the button and
            // the Close handler would never be added.
            Assert.Equal(new string[] { "OnConnection", "NewExplorer", "OnStartupComplete" }, addIn.Calls.ToArray());
            Assert.Equal(typeof(TestAddIn).FullName, addIn.Instance.ProgId);

            ((CommandBarButton)host.Explorer.CommandBars["Standard"].Controls["Test"]).Execute();
            Assert.Equal("Click", addIn.Calls[addIn.Calls.Count - 1]);

            string page = Path.Combine(m_store, "Test.htm");
            File.WriteAllText(page, "<html><body><object classid=\"" + typeof(TestPage).Assembly.GetName().Name + ".dll#" + typeof(TestPage).FullName + "\"></object></body></html>");
            MAPIFolder folder = host.Application.Session.GetDefaultFolder(OlDefaultFolders.olFolderInbox).Folders.Add("Test", OlDefaultFolders.olFolderTasks);
            folder.WebViewURL = page;
            folder.WebViewOn = true;
            host.Explorer.CurrentFolder = folder;
            // The URL is read back through the explorer's current folder, so this also checks that
            // CurrentFolder keeps the folder set above.
            Assert.IsType<TestPage>(WebView.CreateControl(host.Explorer.CurrentFolder.WebViewURL));

            host.Shutdown();
            // GetRange takes only the last three calls, so the earlier Click entry does not
            // matter. The explorer's Close must come before the add-in's shutdown calls.
            Assert.Equal(new string[] { "Close", "OnBeginShutdown", "OnDisconnection" }, addIn.Calls.GetRange(addIn.Calls.Count - 3, 3).ToArray());
        }
    }

    /// <summary>The stand-in program's click-focus filter.</summary>
    public class ClickFocusTests
    {
        [Fact]
        public void PressedWindowTakesTheKeysSendKeysSends()
        {
            // The press gives the display's input focus to the window, which other test programs' keys then reach.
            DisplayLock.Hold();
            // ClickFocus is a non-public type nested in Program. It is found by reflection and
            // built with nonPublic true, which permits a non-public constructor.
            IMessageFilter clickFocus = (IMessageFilter)Activator.CreateInstance(typeof(Program).GetNestedType("ClickFocus", BindingFlags.NonPublic), true);
            using (Form form = new Form())
            {
                TextBox box = new TextBox();
                form.Controls.Add(box);
                form.Show();
                // Without a window manager, a press through the filter is what makes the window the active one that
                // SendKeys sends to (the pages send Enter on as Down so).
                System.Windows.Forms.Message press = System.Windows.Forms.Message.Create(box.Handle, 0x201, IntPtr.Zero, IntPtr.Zero);
                clickFocus.PreFilterMessage(ref press);
                // SendWait waits until the keys are processed, so the text is already in the box
                // when it is asserted.
                SendKeys.SendWait("x");
                Assert.Equal("x", box.Text);
            }
        }
    }

    public class TestPage : UserControl
    {
    }

    /// <summary>A tiny add-in: records the host's calls and adds one button.</summary>
    public class TestAddIn : IDTExtensibility2
    {
        public readonly List<string> Calls = new List<string>();
        public COMAddIn Instance;

        public void OnConnection(object Application, ext_ConnectMode ConnectMode, object AddInInst, ref Array custom)
        {
            Calls.Add("OnConnection");
            Instance = (COMAddIn)AddInInst;
            ((Microsoft.Office.Interop.Outlook.Application)Application).Explorers.NewExplorer += delegate(Explorer explorer)
            {
                Calls.Add("NewExplorer");
                // The last argument of Controls.Add is Temporary, set to true. The button is found
                // later through the Standard bar's controls by its caption "Test".
                CommandBarButton button = (CommandBarButton)explorer.CommandBars["Standard"].Controls.Add(MsoControlType.msoControlButton, Type.Missing, Type.Missing, Type.Missing, true);
                button.Caption = "Test";
                button.Click += delegate(CommandBarButton Ctrl, ref bool CancelDefault) { Calls.Add("Click"); };
                ((ExplorerEvents_Event)explorer).Close += delegate { Calls.Add("Close"); };
            };
        }

        public void OnDisconnection(ext_DisconnectMode RemoveMode, ref Array custom)
        {
            Calls.Add("OnDisconnection");
        }

        public void OnAddInsUpdate(ref Array custom)
        {
        }

        public void OnStartupComplete(ref Array custom)
        {
            Calls.Add("OnStartupComplete");
        }

        public void OnBeginShutdown(ref Array custom)
        {
            Calls.Add("OnBeginShutdown");
        }
    }
}
