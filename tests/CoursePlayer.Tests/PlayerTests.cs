/*
 * O8 from the program's own frame: x-page://scorm/<package> opens the player page in a tab of the
 * main frame, which shows the first item's page from the local server; its tool strip's next and
 * previous buttons and a click in the contents move through the course; exit suspends, the tab
 * closes and the session is saved beside the package; opening it again resumes where it was. A
 * zipped package plays from inside the zip.
 */
using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Garviria.OnCourse;
using Garviria.OnCourse.Scorm;
using Garviria.OnCourse.Web;
using Xunit;

namespace CoursePlayer.Tests
{
    /// <summary>
    /// xUnit never runs two tests of one collection at the same time; SequencingTests is in the
    /// same collection because both classes point the static Settings at their own temp folder.
    /// </summary>
    [Collection("Scorm")]
    public class PlayerTests
    {
        /// <summary>
        /// Polls done and pumps the message queue with Application.DoEvents every 10 ms, so work
        /// the frame posts to this thread can run; after 15 seconds it gives up and returns false,
        /// which callers turn into a failure with Assert.True.
        /// </summary>
        private static bool PumpUntil(Func<bool> done)
        {
            DateTime end = DateTime.Now.AddSeconds(15);
            while (!done())
            {
                if (DateTime.Now > end)
                    return false;
                Application.DoEvents();
                Thread.Sleep(10);
            }
            return true;
        }

        /// <summary>
        /// Depth-first search in Controls order: each child is tested before its own children and
        /// the first match wins; null when there is none.
        /// </summary>
        private static T Find<T>(Control root) where T : Control
        {
            foreach (Control child in root.Controls)
            {
                T found = child as T ?? Find<T>(child);
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>
        /// Hands the URI to the frame as a command line, then waits until the browser's target is a
        /// PlayerPage whose sequencer has delivered the expected item; player is set on every poll,
        /// so the one returned is the page that passed the check.
        /// </summary>
        private static PlayerPage Open(MainFrame frame, string uri, string item)
        {
            frame.ProcessCommandLine(new[] { uri });
            PlayerPage player = null;
            Assert.True(PumpUntil(delegate
            {
                player = frame.Browser.NavTarget as PlayerPage;
                return player != null && player.Sequencer != null && player.Sequencer.CurrentActivity != null
                    && player.Sequencer.CurrentActivity.Item.Id == item;
            }));
            return player;
        }

        private static string Shown(PlayerPage player, string page)
        {
            Garviria.OnCourse.Scorm.BrowserPage browser = Find<Garviria.OnCourse.Scorm.BrowserPage>(player);
            Assert.True(PumpUntil(delegate { return browser.LocationUri != null && browser.LocationUri.AbsoluteUri.EndsWith(page); }));
            // The page is fetched again straight from the local server, with no proxy, so the
            // caller's assertion reads the served file and not what the browser rendered.
            using (WebClient client = new WebClient())
            {
                client.Proxy = null;
                return client.DownloadString(browser.LocationUri);
            }
        }

        private static void Click(PlayerPage player, string name)
        {
            // Items[name] finds a tool-strip item by its Name and gives null for an unknown one,
            // so a renamed button fails here with a NullReferenceException.
            Find<ToolStrip>(player).Items[name].PerformClick();
        }

        [Fact]
        public void Player_PlaysFolderAndZipPackages_SuspendsAndResumes()
        {
            string root = Packages.NewRoot();
            string folder = Packages.Folder(root, "pkg");
            // The folder "pkg" and the zip "pkg.zip" sit side by side under root; the last segment
            // of the x-page URI picks which one plays.
            Packages.Zip(root, "pkg");
            WebServer.StartDefaultWebServer();
            Settings.Initialize(root);
            MediaHandler.Initialize();

            using (MainFrame frame = new MainFrame())
            {
                frame.Show();
                PlayerPage player = Open(frame, "x-page://scorm/pkg", "I1");
                // The tab takes its title from the organization's title in the manifest.
                Assert.Equal("Two Items", frame.Browser.Title);
                Assert.Contains("Page one", Shown(player, "/scorm/pkg/one.html"));

                Click(player, "fNextItem");
                Assert.True(PumpUntil(delegate { return player.Sequencer.CurrentActivity.Item.Id == "I2"; }));
                Assert.Contains("Page two", Shown(player, "/scorm/pkg/two.html"));
                Click(player, "fPreviousItem");
                Assert.True(PumpUntil(delegate { return player.Sequencer.CurrentActivity.Item.Id == "I1"; }));

                // A mouse click on "Two" in the contents.
                TreeView tree = Find<TreeView>(player);
                // Nodes[0] is the top node and its second child is the second item, "Two",
                // following the manifest's order.
                TreeNode two = tree.Nodes[0].Nodes[1];
                tree.SelectedNode = two;
                // Setting SelectedNode in code reports TreeViewAction.Unknown, so the private
                // handler is called directly with TreeViewAction.ByMouse; it is looked up by name,
                // so renaming it makes GetMethod give null and this line throw.
                typeof(PlayerPage).GetMethod("Tree_AfterSelect", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(player, new object[] { tree, new TreeViewEventArgs(two, TreeViewAction.ByMouse) });
                Assert.True(PumpUntil(delegate { return player.Sequencer.CurrentActivity.Item.Id == "I2"; }));

                // Exit suspends; the tab closes and the session is saved with the package.
                Click(player, "fExitItem");
                Assert.True(PumpUntil(delegate { return player.IsDisposed; }));
                // The session file is written into the package's own folder, beside
                // imsmanifest.xml.
                Assert.Contains("suspended=\"I2\"", File.ReadAllText(Path.Combine(folder, "SequenceData.xml")));
            }

            using (MainFrame frame = new MainFrame())
            {
                frame.Show();
                PlayerPage player = Open(frame, "x-page://scorm/pkg", "I2");
                // Resuming at I2 clears the suspended state, and I1's completion has to come back
                // from the saved file as well.
                Assert.False(player.Sequencer.Suspended);
                Activity one = Sequence.FindActivity(player.Sequencer.RootActivity, "I1");
                Assert.Equal(CompletionStatus.Completed, one.GetAttemptProgress(player.Sequencer).AttemptCompletionStatus);

                player = Open(frame, "x-page://scorm/pkg.zip", "I1");
                Assert.Contains("Page one", Shown(player, "/pkg.zip/one.html"));
                // A page from the zip is served under an /embedded-media/ path instead of from the
                // package folder.
                Assert.Contains("/embedded-media/", Find<Garviria.OnCourse.Scorm.BrowserPage>(player).LocationUri.AbsolutePath);

                // The content abandons its attempt; Next still shows the following page.
                DataModel api = player.Sequencer.CurrentActivity.Data;
                api.Initialize("");
                api.SetValue("adl.nav.request", "abandon");
                api.Terminate("");
                // Lets work posted by Terminate run before Next is pressed.
                Application.DoEvents();
                Click(player, "fNextItem");
                Assert.Contains("Page two", Shown(player, "/pkg.zip/two.html"));
                frame.Close();
            }
        }
    }
}
