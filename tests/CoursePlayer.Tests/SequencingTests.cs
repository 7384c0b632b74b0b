/*
 * The rules under the course player: manifest parsing (folder or zip, bases, the sequencing
 * collection), sequencing rules, the run-time data model a course's script calls (validation,
 * error codes, navigation requests), rollup of completion, and suspend/resume through the
 * sequence store with the content's values kept. The player here starts each delivered activity
 * on its own data model, as PlayerPage.StartActivity does.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Garviria.OnCourse.Scorm;
using Xunit;

namespace CoursePlayer.Tests
{
    /// <summary>The player side of the sequencer, without a window.</summary>
    internal class Player : IScormPlayer
    {
        /// <summary>
        /// Must be set before any request or probe, since NextValid, PreviousValid and
        /// SequenceRequest all dereference it.
        /// </summary>
        public Sequence Seq;
        public Activity Current;
        /// <summary>
        /// Every delivery appends the item's id in order, so an item delivered twice appears twice.
        /// </summary>
        public List<string> Started = new List<string>();
        /// <summary>
        /// Set when the sequencer ends the session through PostClose.
        /// </summary>
        public bool Closed;

        public void PostClose() { Closed = true; }
        public void PostClearActivity() { Current = null; }
        /// <summary>
        /// Each read asks the sequencer again, so the answer follows the current activity.
        /// </summary>
        public bool NextValid { get { return Seq.CanNavigateContinue(); } }
        public bool PreviousValid { get { return Seq.CanNavigatePrevious(); } }
        public void SequenceRequest(NavigationRequest request, object argument) { Seq.OverallSequencing(request, argument); }
        public Sequence Sequencer { get { return Seq; } }

        /// <summary>
        /// Creates an activity's DataModel only on its first delivery and keeps it after that, so
        /// values from an earlier attempt stay on the same object. The model is pointed at this
        /// player again and reset on every delivery; ResetState is what lets a re-delivered model
        /// accept Initialize again, as the session-time tests rely on.
        /// </summary>
        public void StartActivity(Activity activity)
        {
            Current = activity;
            Started.Add(activity.Item.Id);
            if (activity.Data == null)
            {
                activity.Data = new DataModel(activity, Seq, this);
            }
            activity.Data.Player = this;
            activity.Data.ResetState();
        }
    }

    [Collection("Scorm")]
    public class SequencingTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets a fresh root; the
        /// constructor points Settings.ScormRootPath there and Dispose deletes it. Only an
        /// IOException during the delete is ignored, and any other error propagates.
        /// </summary>
        private readonly string fRoot = Packages.NewRoot();

        public SequencingTests()
        {
            Settings.ScormRootPath = fRoot;
        }

        public void Dispose()
        {
            try { Directory.Delete(fRoot, true); } catch (IOException) { }
        }

        /// <summary>
        /// The sequencer receives the player before player.Seq is assigned, so the Sequence
        /// constructor must not call back into NextValid or PreviousValid.
        /// </summary>
        private static Player Open(Manifest manifest)
        {
            Player player = new Player();
            player.Seq = new Sequence(manifest.Organizations.GetDefault(), player);
            return player;
        }

        /// <summary>Opens the package "pkg" with this manifest and starts it at its first item.</summary>
        private Player Start(string manifest)
        {
            Player player = Open(Manifest.Load(Packages.Folder(fRoot, "pkg", manifest), string.Empty));
            player.SequenceRequest(NavigationRequest.Start, null);
            return player;
        }

        [Fact]
        public void Manifest_LoadsFolderAndZipWithItemsTiedToResources()
        {
            // The same assertions run on the folder and on the zip, which share the name "pkg".
            foreach (string path in new[] { Packages.Folder(fRoot, "pkg"), Packages.Zip(fRoot, "pkg") })
            {
                Manifest manifest = Manifest.Load(path, string.Empty);
                Assert.NotNull(manifest);
                Assert.Equal("2004 3rd Edition", manifest.Metadata.SchemaVersion);
                Assert.Equal("1.0", manifest.Version);
                Organization org = manifest.Organizations.GetDefault();
                Assert.Equal("ORG", org.Id);
                Assert.Same(manifest, org.Manifest);
                Assert.Equal(new[] { "I1", "I2" }, new[] { org.Items[0].Id, org.Items[1].Id });
                Assert.Equal("two.html", org.Items[1].Resource.ResolveHref(manifest));
                Assert.True(org.Sequencing.ControlMode.Flow);
            }
            // A path with no package gives null instead of throwing.
            Assert.Null(Manifest.Load(Path.Combine(fRoot, "none"), string.Empty));
        }

        [Fact]
        public void Manifest_ResolvesSequencingCollectionBasesAndNestedItems()
        {
            // The two xml:base values combine, "course/" on the manifest and "content/" on the
            // resources, so two.html resolves to "course/content/two.html". I2 moves into a
            // cluster C and takes the shared sequencing by IDRef while adding its own
            // deliveryControls. The asserts check that it ends up with both: forwardOnly and
            // preventActivation from the collection, and tracked=false from its own element. C is
            // Items[1] because I1 stays first.
            string manifest = Packages.Manifest
                .Replace("<resources>", "<resources xml:base=\"content/\">")
                .Replace("<manifest identifier=\"M1\"", "<manifest xml:base=\"course/\" identifier=\"M1\"")
                .Replace("<item identifier=\"I2\" identifierref=\"R2\"><title>Two</title></item>",
                    "<item identifier=\"C\"><title>Cluster</title><item identifier=\"I2\" identifierref=\"R2\"><title>Two</title>"
                    + "<imsss:sequencing IDRef=\"shared\"><imsss:deliveryControls tracked=\"false\"/></imsss:sequencing></item></item>")
                .Replace("</organizations>", "</organizations><imsss:sequencingCollection><imsss:sequencing ID=\"shared\">"
                    + "<imsss:controlMode flow=\"true\" forwardOnly=\"true\"/><adlseq:constrainedChoiceConsiderations preventActivation=\"true\"/>"
                    + "</imsss:sequencing></imsss:sequencingCollection>");
            Manifest m = Manifest.Load(Packages.Folder(fRoot, "pkg", manifest), string.Empty);
            Item cluster = m.Organizations.GetDefault().Items[1];
            Item two = cluster.Items[0];
            Assert.Same(cluster, two.Parent);
            Assert.Equal("course/content/two.html", two.Resource.ResolveHref(m));
            Assert.True(two.Sequencing.ControlMode.ForwardOnly);
            Assert.True(two.Sequencing.ConstrainedChoiceConsiderations.PreventActivation);
            Assert.False(two.Sequencing.DeliveryControls.Tracked);
        }

        [Fact]
        public void Sequencer_PreConditionSkipAndForwardOnly_AreObeyed()
        {
            // I2 gets a precondition that always skips it, I3 is added (it reuses R1), and
            // forwardOnly joins the organization's single flow="true". Continue from I1 therefore
            // skips I2 and lands on I3. With forwardOnly, Previous is reported invalid, and a
            // Previous request leaves I3 as the current item.
            string manifest = Packages.Manifest
                .Replace("<item identifier=\"I2\" identifierref=\"R2\"><title>Two</title></item>",
                    "<item identifier=\"I2\" identifierref=\"R2\"><title>Two</title><imsss:sequencing><imsss:sequencingRules><imsss:preConditionRule>"
                    + "<imsss:ruleConditions><imsss:ruleCondition condition=\"always\"/></imsss:ruleConditions><imsss:ruleAction action=\"skip\"/>"
                    + "</imsss:preConditionRule></imsss:sequencingRules></imsss:sequencing></item>"
                    + "<item identifier=\"I3\" identifierref=\"R1\"><title>Three</title></item>")
                .Replace("flow=\"true\"", "flow=\"true\" forwardOnly=\"true\"");
            Player player = Start(manifest);
            player.SequenceRequest(NavigationRequest.Continue, null);
            Assert.Equal("I3", player.Current.Item.Id);
            Assert.False(player.PreviousValid);
            player.SequenceRequest(NavigationRequest.Previous, null);
            Assert.Equal("I3", player.Current.Item.Id);
        }

        [Fact]
        public void Manifest_EmptyDataFromLMS_KeepsTheSequencingAfterIt()
        {
            // An empty dataFromLMS element sits just before the item's sequencing; the parser must
            // still read the sibling that follows it.
            string manifest = Packages.Manifest.Replace("<title>One</title></item>",
                "<title>One</title><adlcp:dataFromLMS/><imsss:sequencing><imsss:controlMode forwardOnly=\"true\"/></imsss:sequencing></item>");
            Item one = Manifest.Load(Packages.Folder(fRoot, "pkg", manifest), string.Empty).Organizations.GetDefault().Items[0];
            Assert.True(one.Sequencing.ControlMode.ForwardOnly);
        }

        [Fact]
        public void Sequencer_ContinueEntersAClusterAndEndsTheSessionAfterTheLastItem()
        {
            // The cluster is never delivered itself, so Started lists only leaves. The first
            // Continue enters C and starts I2; the second runs past the last item, closes the
            // session and starts nothing new.
            string manifest = Packages.Manifest
                .Replace("<item identifier=\"I2\" identifierref=\"R2\"><title>Two</title></item>",
                    "<item identifier=\"C\"><title>Cluster</title><item identifier=\"I2\" identifierref=\"R2\"><title>Two</title></item>"
                    + "<imsss:sequencing><imsss:controlMode flow=\"true\"/></imsss:sequencing></item>");
            Player player = Start(manifest);
            player.SequenceRequest(NavigationRequest.Continue, null);
            Assert.Equal(new[] { "I1", "I2" }, player.Started);
            player.SequenceRequest(NavigationRequest.Continue, null);
            Assert.True(player.Closed);
            Assert.Equal(new[] { "I1", "I2" }, player.Started);
        }

        [Fact]
        public void DataModel_ValuesValidationAndErrorCodes()
        {
            Player player = Start(Packages.Manifest);
            DataModel api = player.Current.Data;

            // The SCORM 2004 error codes checked here: 122 is a read before Initialize, 103 a
            // second Initialize, 406 a value of the wrong type or vocabulary, 404 a write to a
            // read-only element, 401 an undefined element, 407 a value out of range (scaled scores
            // lie from -1 to 1, so 2 fails), and 133 a write after Terminate.
            Assert.Equal("", api.GetValue("cmi.location"));
            Assert.Equal("122", api.GetLastError());
            Assert.Equal("true", api.Initialize(""));
            Assert.Equal("false", api.Initialize(""));
            Assert.Equal("103", api.GetLastError());
            Assert.Equal(Environment.UserName, api.GetValue("cmi.learner_id"));

            Assert.Equal("true", api.SetValue("cmi.location", "page-3"));
            Assert.Equal("page-3", api.GetValue("cmi.location"));
            Assert.Equal("false", api.SetValue("cmi.completion_status", "done"));
            Assert.Equal("406", api.GetLastError());
            Assert.Equal("false", api.SetValue("cmi.learner_id", "x"));
            Assert.Equal("404", api.GetLastError());
            Assert.Equal("false", api.SetValue("cmi.nothing", "x"));
            Assert.Equal("401", api.GetLastError());
            Assert.Equal("false", api.SetValue("cmi.score.scaled", "2"));
            Assert.Equal("407", api.GetLastError());
            Assert.Equal("true", api.SetValue("cmi.score.scaled", "0.5"));
            Assert.Equal("0.5", api.GetValue("cmi.score.scaled"));

            Assert.Equal("true", api.Terminate(""));
            Assert.Equal("false", api.SetValue("cmi.location", "x"));
            Assert.Equal("133", api.GetLastError());
        }

        [Fact]
        public void DataModel_DecimalsReadTheSameInACommaCulture()
        {
            // With a completion threshold of 0.5, a progress measure of 0.5 meets it, so
            // completion_status reads "completed". de-DE writes decimals with a comma, so "0.5"
            // must still parse as one half. The culture is restored in finally so later tests on
            // this thread keep their own.
            string manifest = Packages.Manifest.Replace("<title>One</title>", "<title>One</title><adlcp:completionThreshold>0.5</adlcp:completionThreshold>");
            Player player = Start(manifest);
            DataModel api = player.Current.Data;
            api.Initialize("");
            System.Globalization.CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                Assert.Equal("true", api.SetValue("cmi.progress_measure", "0.5"));
                Assert.Equal("completed", api.GetValue("cmi.completion_status"));
                Assert.Equal("true", api.SetValue("cmi.score.scaled", "0.5"));
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void DataModel_TerminateWithNavRequest_ContinuesAndCompletionRollsUp()
        {
            // Each pass marks the item completed: I1 ends with continue, which delivers I2, and I2
            // ends with exitAll, which finishes the sequencer. With both children completed,
            // completion rolls up to the root.
            Player player = Start(Packages.Manifest);
            foreach (string id in new[] { "I1", "I2" })
            {
                Assert.Equal(id, player.Current.Item.Id);
                DataModel api = player.Current.Data;
                api.Initialize("");
                api.SetValue("cmi.completion_status", "completed");
                api.SetValue("adl.nav.request", id == "I1" ? "continue" : "exitAll");
                api.Terminate("");
            }
            Assert.True(player.Seq.Done);
            Assert.Equal(CompletionStatus.Completed, player.Seq.RootActivity.GetAttemptProgress(player.Seq).AttemptCompletionStatus);
        }

        [Fact]
        public void DataModel_SessionTimes_KeepAValidAndExactTotalTime()
        {
            Player player = Start(Packages.Manifest);
            DataModel api = player.Current.Data;
            api.Initialize("");
            // "P" with no components is not a valid ISO 8601 duration, so it is a type mismatch;
            // "PT0S" is valid and leaves the total at zero.
            Assert.Equal("false", api.SetValue("cmi.session_time", "P"));
            Assert.Equal("406", api.GetLastError());
            Assert.Equal("true", api.SetValue("cmi.session_time", "PT0S"));
            Assert.Equal("true", api.Terminate(""));
            Assert.Equal(TimeSpan.Zero, System.Xml.XmlConvert.ToTimeSpan(api.InternalGetValue("cmi.total_time")));

            // A later session adds to that total, hundredths under a tenth of a second included.
            api.ResetState();
            api.Initialize("");
            // 1 minute 5.07 seconds added to a total of zero gives 1 min 5 s 70 ms, the TimeSpan
            // expected below. The same model object carries the total across ResetState, so the
            // sessions add up.
            api.SetValue("cmi.session_time", "PT1M5.07S");
            Assert.Equal("true", api.Terminate(""));
            Assert.Equal(new TimeSpan(0, 0, 1, 5, 70), System.Xml.XmlConvert.ToTimeSpan(api.InternalGetValue("cmi.total_time")));
        }

        [Fact]
        public void DataModel_Scorm12TotalTime_KeepsHoursPastADayAndHundredths()
        {
            Player player = Start(Packages.Manifest);
            DataModel api = player.Current.Data;
            // SCORM 1.2 calls with hh:mm:ss.ss times: 25:00:00.50 plus 00:00:00.6 is 25 h 0 min
            // 1.1 s, and 1.1 s is the 1 s 100 ms expected below. The hour count must pass 24
            // without being cut back.
            foreach (string session in new[] { "25:00:00.50", "00:00:00.6" })
            {
                api.ResetState();
                api.LMSInitialize("");
                Assert.Equal("true", api.LMSSetValue("cmi.core.session_time", session));
                api.LMSFinish("");
            }
            Assert.Equal(new TimeSpan(0, 25, 0, 1, 100), api.StringToTimeSpan(api.InternalGetValue("cmi.total_time")));
        }

        [Fact]
        public void DataModel_NumericPatternWithoutRange_IsATypeMismatch()
        {
            Player player = Start(Packages.Manifest);
            DataModel api = player.Current.Data;
            api.Initialize("");
            api.SetValue("cmi.interactions.0.id", "q1");
            api.SetValue("cmi.interactions.0.type", "numeric");
            // A numeric interaction's correct-response pattern is a range written "min[:]max", so
            // a bare "5" is a type mismatch.
            Assert.Equal("false", api.SetValue("cmi.interactions.0.correct_responses.0.pattern", "5"));
            Assert.Equal("406", api.GetLastError());
        }

        [Fact]
        public void Sequencer_NavigationProbe_KeepsTheScoreOfAReadMappedObjective()
        {
            // I1's primary objective p maps to a global objective g through a mapInfo that gives
            // only the target. After I1 leaves with a passing score, the CanNavigateContinue probe
            // must not overwrite I1's stored score and success status with what it reads from g.
            string manifest = Packages.Manifest.Replace("<title>One</title></item>", "<title>One</title><imsss:sequencing><imsss:objectives>"
                + "<imsss:primaryObjective objectiveID=\"p\"><imsss:mapInfo targetObjectiveID=\"g\"/></imsss:primaryObjective>"
                + "</imsss:objectives></imsss:sequencing></item>");
            Player player = Start(manifest);
            DataModel one = player.Current.Data;
            one.Initialize("");
            one.SetValue("cmi.score.scaled", "0.9");
            one.SetValue("cmi.success_status", "passed");
            one.SetValue("adl.nav.request", "continue");
            one.Terminate("");
            Assert.Equal("I2", player.Current.Item.Id);
            player.Seq.CanNavigateContinue();
            Assert.Equal("0.9", one.InternalGetValue("cmi.score.scaled"));
            Assert.Equal("passed", one.InternalGetValue("cmi.success_status"));
        }

        [Fact]
        public void SequenceStore_SuspendAndReopen_ResumesWithValuesAndCompletionKept()
        {
            string path = Packages.Folder(fRoot, "pkg");
            Player player = Open(Manifest.Load(path, string.Empty));
            // The sequencer is registered with the store before the start, so the Save below has a
            // session to write.
            SequenceStore.Add(path, string.Empty, player.Seq);
            player.SequenceRequest(NavigationRequest.Start, null);
            DataModel api = player.Current.Data;
            api.Initialize("");
            api.SetValue("cmi.completion_status", "completed");
            api.SetValue("adl.nav.request", "continue");
            api.Terminate("");
            api = player.Current.Data;
            api.Initialize("");
            api.SetValue("cmi.location", "p2");
            api.SetValue("cmi.suspend_data", "state");
            // The interaction's id and type are set before its objectives and pattern, since the
            // pattern is checked against the type, as the numeric test shows.
            Assert.Equal("true", api.SetValue("cmi.interactions.0.id", "q1"));
            Assert.Equal("true", api.SetValue("cmi.interactions.0.type", "choice"));
            Assert.Equal("true", api.SetValue("cmi.interactions.0.objectives.0.id", "o1"));
            Assert.Equal("true", api.SetValue("cmi.interactions.0.correct_responses.0.pattern", "a"));
            api.SetValue("cmi.exit", "suspend");
            api.SetValue("adl.nav.request", "suspendAll");
            api.Terminate("");
            Assert.True(player.Seq.Suspended);
            SequenceStore.Save(path, string.Empty, player.Seq);

            // A new run reads the stored session from the package's data file.
            Sequence stored = new MemorySequenceStore().Get(path, string.Empty);
            Assert.NotNull(stored);
            // The restored sequencer and the new player are wired both ways, because deliveries go
            // through stored.Player.
            Player again = new Player { Seq = stored };
            stored.Player = again;
            Assert.True(stored.Suspended);
            again.SequenceRequest(NavigationRequest.ResumeAll, null);
            Assert.Equal("I2", again.Current.Item.Id);
            api = again.Current.Data;
            api.Initialize("");
            // The entry reads "resume" because the earlier session ended with cmi.exit set to
            // suspend.
            Assert.Equal("resume", api.GetValue("cmi.entry"));
            Assert.Equal("p2", api.GetValue("cmi.location"));
            Assert.Equal("state", api.GetValue("cmi.suspend_data"));
            Assert.Equal("o1", api.GetValue("cmi.interactions.0.objectives.0.id"));
            Assert.Equal("a", api.GetValue("cmi.interactions.0.correct_responses.0.pattern"));
            Activity one = Sequence.FindActivity(stored.RootActivity, "I1");
            Assert.Equal(CompletionStatus.Completed, one.GetAttemptProgress(stored).AttemptCompletionStatus);
        }
    }
}
