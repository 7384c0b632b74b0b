/*
 * Runs SCORM sequencing over a tree of Activity objects built from one organization. A navigation
 * request is first validated into a termination request and a sequencing request. Termination ends
 * attempts and rolls status up the tree. Sequencing then picks the next leaf by flow, choice,
 * retry or resume, and delivery marks the path active and hands the leaf to the player.
 * CanNavigatePrevious and CanNavigateContinue run the same pipeline on cloned state and put the
 * originals back, while rollup is also triggered by a static objective-changed event and Save/Load
 * persist the whole state as one "sequence" XML element.
 */
namespace Garviria.OnCourse.Scorm
{
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Xml;

public class Sequence
{
	/// <summary>
	/// Three-valued result for rule conditions; Unknown propagates through Not, And and Or unless
	/// the other operand alone decides the outcome.
	/// </summary>
	enum TriState
	{
		True,
		False,
		Unknown
	}

	/// <summary>
	/// Direction of a flow or choice step; None is passed as the previous direction when no
	/// reversal is pending, and FindRelation returns it when the two activities cannot be ordered.
	/// </summary>
	enum TraversalDirection
	{
		Forward,
		Backward,
		None
	}

	/// <summary>
	/// Error code of the last failed step; OverallSequencing clears it at the start of every
	/// request, and the CanNavigate methods treat an empty value as success.
	/// </summary>
	private string fLastError = String.Empty;
	private Activity fCurrentActivity = null;
	private Activity fSuspendedActivity = null;
	private Activity fRootActivity = null;
	/// <summary>
	/// When true, the Set* helpers, the objective rollups and the player notifications leave state
	/// untouched.
	/// </summary>
	private bool fWhatIf = false;
	/// <summary>
	/// Reentrancy guard set while ExtendedRollup(List) runs, so objective-changed events raised by
	/// the rollup itself do not start a nested rollup.
	/// </summary>
	private bool fInExtendedRollup = false;
	/// <summary>
	/// Set once an ExitAll or AbandonAll request ends the session without a suspended current
	/// activity.
	/// </summary>
	bool fDone = false;
	private IScormPlayer fPlayer = null;
	private Organization fOrganization = null;
	/// <summary>
	/// Global objective progress owned by this sequencer and saved under an "objectives" element;
	/// separate from the static list held by GlobalObjectiveProgress.
	/// </summary>
	List<GlobalObjectiveProgress> fGlobalObjectives = new List<GlobalObjectiveProgress>();
	/// <summary>
	/// Drives child selection and reordering; seeded from the clock so separate Sequence instances
	/// produce different orders.
	/// </summary>
	private Random fRandom = new Random((int)DateTime.Now.Ticks);
	/// <summary>
	/// Switches are looked up by name in the application configuration; the full switch traces
	/// every sequencing step, the lite one only requests, session ends and deliveries.
	/// </summary>
	private static TraceSwitch sTraceSwitch = new TraceSwitch("SCORMSequencing", "Trace SCORM Sequencing");
	private static TraceSwitch sTraceSwitchLite = new TraceSwitch("SCORMSequencingLite", "Trace Top-Level SCORM Sequencing");

	/// <summary>
	/// Originals parked by StartWhatIf and put back by EndWhatIf; a non-null fSavedGlobalObjectives
	/// is the marker for a what-if run that Log, HandleException, Save and the delivery side
	/// effects test.
	/// </summary>
	Activity fSavedCurrentActivity = null;
	Activity fSavedSuspendedActivity = null;
	Activity fSavedRootActivity = null;
	List<GlobalObjectiveProgress> fSavedGlobalObjectives = null;
	List<GlobalObjectiveProgress> fSavedSystemGlobalObjectives = null;

	/// <summary>
	/// Used only by Load, which sets the organization and builds the tree itself after reading the
	/// element's attributes.
	/// </summary>
	private Sequence()
	{
		GlobalObjectiveProgress.GlobalObjectiveChanged += new EventHandler(GlobalObjectiveProgress_GlobalObjectiveChanged);
	}

	/// <summary>
	/// Builds the activity tree immediately, so the organization must already have its items and
	/// sequencing populated.
	/// </summary>
	public Sequence(Organization organization, IScormPlayer player)
	{
		fOrganization = organization;
		fPlayer = player;
		// CreateRootActivity must run first, because FillTree walks the Items copied onto the new
		// root.
		CreateRootActivity();
		FillTree(fRootActivity);
		// Every Sequence subscribes to the static event; the handler filters out objectives that
		// belong to other sequencers.
		GlobalObjectiveProgress.GlobalObjectiveChanged += new EventHandler(GlobalObjectiveProgress_GlobalObjectiveChanged);
	}

	/// <summary>
	/// Wraps the organization in a synthetic parentless root Activity, copying title, id, items and
	/// sequencing, since the organization element is not itself an item.
	/// </summary>
	private void CreateRootActivity()
	{
		fRootActivity = new Activity(new Item(), null);
		fRootActivity.Item.Title = fOrganization.Title;
		fRootActivity.Item.Id = fOrganization.Id;
		ItemCollectionUtil.ItemsAddRange(fRootActivity.Item.Items, fOrganization.Items);
		fRootActivity.Item.Sequencing = fOrganization.Sequencing;
		// Guarantees the root's objective list is never empty when rollups and rule checks look
		// for an objective on it.
		if (fRootActivity.Item.Sequencing.Objectives.Count == 0)
		{
			fRootActivity.Item.Sequencing.Objectives.Add(new Objective(true));
		}
	}
	
	public bool InExtendedRollup
	{
		get
		{
			using (new ActivityLock(fRootActivity))
			{
				return fInExtendedRollup;
			}
		}
	}

	public bool Done
	{
		get
		{
			using (new ActivityLock(fRootActivity))
			{
				return fDone;
			}
		}
	}
	
	/// <summary>
	/// Starts an extended rollup when a global objective changes, but only for objectives global to
	/// the whole system or created by this sequencer; events raised while an extended rollup is
	/// already running are dropped to avoid recursion.
	/// </summary>
	void GlobalObjectiveProgress_GlobalObjectiveChanged(object sender, EventArgs e)
	{
		using (new ActivityLock(fRootActivity))
		{
			if (fInExtendedRollup) return;
		
			if (sender is GlobalObjectiveProgress)
			{
				GlobalObjectiveProgress objective = sender as GlobalObjectiveProgress;
				if (objective.GlobalToSystem || objective.Sequencer == this)
				{
					ExtendedRollup();
				}
			}
		}
	}

	/// <summary>
	/// Recursively mirrors the Item hierarchy as Activities; each child goes into AllChildren, the
	/// full fixed list, and into Children, the list that selection and randomization later trim and
	/// reorder.
	/// </summary>
	private void FillTree(Activity parent)
	{
		Activity newChild;
		foreach(Item childItem in parent.Item.Items)
		{
			newChild = new Activity(childItem, parent);
			parent.AllChildren.Add(newChild);
			parent.Children.Add(newChild);
			FillTree(newChild);
		}
	}
	
	public Organization Organization
	{
		get
		{
			using (new ActivityLock(fRootActivity))
			{
				return fOrganization;
			}
		}
		// Builds the replacement tree before taking the lock, then swaps it in and re-resolves the
		// current and suspended activities by item id; an id missing from the new tree leaves that
		// pointer null. Nothing happens when the value is the current organization.
		set
		{
			if (fOrganization != value)
			{
				Activity root = new Activity(new Item(), null);
				root.Item.Title = value.Title;
				root.Item.Id = value.Id;
				ItemCollectionUtil.ItemsAddRange(root.Item.Items, value.Items);
				root.Item.Sequencing = value.Sequencing;
				if (root.Item.Sequencing.Objectives.Count == 0)
				{
					root.Item.Sequencing.Objectives.Add(new Objective(true));
				}
				FillTree(root);
				
				using (new ActivityLock(fRootActivity))
				{
					// Ids are captured before the swap because the old Activity objects are not
					// reachable from the new root.
					string currentId = fCurrentActivity == null ? String.Empty : fCurrentActivity.Item.Id;
					string suspendedId = fSuspendedActivity == null ? String.Empty : fSuspendedActivity.Item.Id;
					
					fOrganization = value;
					fRootActivity = root;
					if (!string.IsNullOrEmpty(currentId))
					{
						fCurrentActivity = FindActivity(root, currentId);
					}
					if (!string.IsNullOrEmpty(suspendedId))
					{
						fSuspendedActivity = FindActivity(root, suspendedId);
					}
				}
			}
		}
	}
	
	public IScormPlayer Player
	{
		get
		{
			return fPlayer;
		}
		set
		{
			fPlayer = value;
		}
	}
	
	public Activity RootActivity
	{
		get
		{
			using (new ActivityLock(fRootActivity))
			{
				return fRootActivity;
			}
		}
	}
	
	public Activity CurrentActivity
	{
		get
		{
			using (new ActivityLock(fRootActivity))
			{
				return fCurrentActivity;
			}
		}
	}
	
	public bool Suspended
	{
		get
		{
			using (new ActivityLock(fRootActivity))
			{
				return fSuspendedActivity != null;
			}
		}
	}
	
	/// <summary>
	/// Returns the live list rather than a copy, so callers see later changes and can alter the
	/// sequencer's state.
	/// </summary>
	public List<GlobalObjectiveProgress> GlobalObjectives
	{
		get
		{
			using (new ActivityLock(fRootActivity))
			{
				return fGlobalObjectives;
			}
		}
	}

	/// <summary>
	/// Writes a timestamped line when the full trace switch is at Info or above; output is
	/// suppressed during a what-if run so probing navigation does not fill the trace.
	/// </summary>
	private void Log(string message)
	{
		if (fSavedGlobalObjectives == null)
		{
			Trace.WriteLineIf(sTraceSwitch.TraceInfo, 
				string.Format(CultureInfo.InvariantCulture, "{0} - {1}", DateTime.Now.ToString("h:mm:ss.ff", CultureInfo.InvariantCulture), message), 
				"SCORM Sequencing");
		}
	}

	/// <summary>
	/// Same gating as Log but on the lite switch, used for top-level requests, session end and
	/// delivery.
	/// </summary>
	private void LogLite(string message)
	{
		if (fSavedGlobalObjectives == null)
		{
			Trace.WriteLineIf(sTraceSwitchLite.TraceInfo, 
				string.Format(CultureInfo.InvariantCulture, "{0} - {1}", DateTime.Now.ToString("h:mm:ss.ff", CultureInfo.InvariantCulture), message), 
				"SCORM Sequencing Lite");
		}
	}
	
	/// <summary>
	/// Despite the name, only traces the last error code; nothing is thrown, and it stays silent
	/// during what-if runs.
	/// </summary>
	private void HandleException()
	{
		if (!string.IsNullOrEmpty(fLastError) && fSavedGlobalObjectives == null)
		{
			System.Diagnostics.Trace.WriteLine("Sequencing Error:" + fLastError);
		}
    }

	/// <summary>
	/// Writes one "sequence" element. It refuses to run mid what-if because the fields then point
	/// at the cloned tree.
	/// </summary>
	public void Save(XmlTextWriter writer)
	{
		using (new ActivityLock(fRootActivity))
		{
			if (fSavedGlobalObjectives != null)
			{
				throw new InvalidOperationException("Cannot save a sequencing tree during a 'what-if' scenario.");
			}

			writer.WriteStartElement("sequence");

			// The organization attribute is written only when it differs, ignoring case, from the
			// manifest's default, matching Load's fallback to the default.
			if (fOrganization.Id.ToLowerInvariant() != fOrganization.Manifest.Organizations.GetDefault().Id.ToLowerInvariant())
			{
				writer.WriteAttributeString("organization", fOrganization.Id);
			}

			if (fCurrentActivity != null)
			{
				writer.WriteAttributeString("current", fCurrentActivity.Item.Id);
			}
			
			if (fSuspendedActivity != null)
			{
				writer.WriteAttributeString("suspended", fSuspendedActivity.Item.Id);
			}
			
			fRootActivity.Save(writer);

			// The objectives block is omitted when empty; Load then keeps the empty list the
			// private constructor's field initializer created.
			if (fGlobalObjectives.Count > 0)
			{
				writer.WriteStartElement("objectives");
				foreach (GlobalObjectiveProgress objective in fGlobalObjectives)
				{
					objective.Save(writer);
				}
				writer.WriteEndElement();
			}

			writer.WriteEndElement();
		}
	}

	/// <summary>
	/// Expects the reader on the "sequence" element: attributes are read first, then the tree is
	/// rebuilt from the chosen organization, then child "activity" and "objectives" elements
	/// restore saved state. On return the reader is past the element's end tag, or past the element
	/// itself when it is empty.
	/// </summary>
	public static Sequence Load(XmlTextReader xml, Manifest manifest)
	{
		Sequence sequence = new Sequence();
		string currentId = String.Empty;
		string suspendedId = String.Empty;

		// The default organization is used unless an "organization" attribute names another one;
		// an id matching no organization also leaves the default in place.
		sequence.fOrganization = manifest.Organizations.GetDefault();

		while (xml.MoveToNextAttribute())
		{
			// FormatException and ArgumentException from one attribute are traced and skipped, so
			// one bad value does not abort the load.
			try
			{
				switch (xml.Name)
				{
					case "organization":
						foreach (Organization organization in manifest.Organizations.List)
						{
							if (organization.Id.ToLowerInvariant() == xml.Value.ToLowerInvariant())
							{
								sequence.fOrganization = organization;
								break;
							}
						}
						break;

					case "current":
						currentId = xml.Value;
						break;

					case "suspended":
						suspendedId = xml.Value;
						break;

					default:
						break;
				}
			}
			catch (FormatException e)
			{
				Trace.WriteLine(String.Format(CultureInfo.InvariantCulture, "Exception parsing imsmanifest.xml at line {0} offset {1}: {2}", xml.LineNumber, xml.LinePosition, e));
			}
			catch (ArgumentException e)
			{
				Trace.WriteLine(String.Format(CultureInfo.InvariantCulture, "Exception parsing imsmanifest.xml at line {0} offset {1}: {2}", xml.LineNumber, xml.LinePosition, e));
			}
		}

		// The tree must exist before current and suspended ids can be resolved and before the
		// child elements are read into it.
		sequence.CreateRootActivity();
		sequence.FillTree(sequence.fRootActivity);

		if (!string.IsNullOrEmpty(currentId))
		{
			sequence.fCurrentActivity = FindActivity(sequence.RootActivity, currentId);
		}

		if (!string.IsNullOrEmpty(suspendedId))
		{
			sequence.fSuspendedActivity = FindActivity(sequence.RootActivity, suspendedId);
		}

		// Returns from the attribute list to the element so IsEmptyElement and Read refer to the
		// "sequence" element itself.
		xml.MoveToElement();

		if (!xml.IsEmptyElement)
		{
			xml.Read();
			// Unknown elements and non-element nodes are skipped, and the loop stops at the
			// closing tag, which the following Read consumes; Activity.Load and LoadObjectives
			// must leave the reader after their own element for the loop to advance.
			while ((xml.NodeType != XmlNodeType.EndElement) && !xml.EOF)
			{
				if (xml.NodeType == XmlNodeType.Element)
				{
					switch (xml.Name)
					{
						case "activity":
							Activity.Load(xml, sequence);
							break;

						case "objectives":
							sequence.fGlobalObjectives = GlobalObjectiveProgress.LoadObjectives(xml, sequence);
							break;

						default:
							xml.Skip();
							break;
					}
				}
				else
				{
					xml.Skip();
				}
			}
			xml.Read();
		}
		else
		{
			xml.Read();
		}

		return sequence;
	}

	/// <summary>
	/// Takes the root lock, parks the live root, current, suspended and both global objective
	/// lists, and replaces them with clones, so any sequencing run until EndWhatIf works on copies.
	/// Current and suspended are re-found by id in the clone because the clone holds different
	/// Activity objects.
	/// </summary>
	private void StartWhatIf()
	{
		fRootActivity.Lock();

		fSavedCurrentActivity = fCurrentActivity;
		fSavedSuspendedActivity = fSuspendedActivity;
		fSavedRootActivity = fRootActivity;
		fSavedGlobalObjectives = fGlobalObjectives;
		fSavedSystemGlobalObjectives = GlobalObjectiveProgress.GlobalObjectives;

		fRootActivity = (Activity) fRootActivity.Clone();
		fCurrentActivity = (fSavedCurrentActivity == null)?(null):(FindActivity(fRootActivity, fSavedCurrentActivity.Item.Id));
		fSuspendedActivity = (fSavedSuspendedActivity == null)?(null):(FindActivity(fRootActivity, fSavedSuspendedActivity.Item.Id));

		fGlobalObjectives = new List<GlobalObjectiveProgress>();
		foreach (GlobalObjectiveProgress objective in fSavedGlobalObjectives)
		{
			GlobalObjectiveProgress globalObjective = objective;
			fGlobalObjectives.Add((GlobalObjectiveProgress) globalObjective.Clone());
		}
		
		// The static list is replaced and refilled with clones inside a Lock/Unlock pair, with
		// Unlock in finally so a failing Clone still releases it.
		GlobalObjectiveProgress.Lock();
		try
		{
			GlobalObjectiveProgress.SetGlobalObjectives(new List<GlobalObjectiveProgress>());
			foreach (GlobalObjectiveProgress objective in fSavedSystemGlobalObjectives)
			{
				GlobalObjectiveProgress globalObjective = objective;
				GlobalObjectiveProgress.GlobalObjectives.Add((GlobalObjectiveProgress) globalObjective.Clone());
			}
		}
		finally
		{
			GlobalObjectiveProgress.Unlock();
		}
	}

	/// <summary>
	/// Restores the parked originals and drops the clones. The root must be restored before Unlock,
	/// because Unlock has to reach the same instance StartWhatIf locked; nulling the saved fields
	/// ends what-if mode for Log, Save and delivery.
	/// </summary>
	private void EndWhatIf()
	{
		fCurrentActivity = fSavedCurrentActivity;
		fSuspendedActivity = fSavedSuspendedActivity;
		fRootActivity = fSavedRootActivity;
		fGlobalObjectives = fSavedGlobalObjectives;

		GlobalObjectiveProgress.SetGlobalObjectives(fSavedSystemGlobalObjectives);

		fSavedCurrentActivity = null;
		fSavedSuspendedActivity = null;
		fSavedRootActivity = null;
		fSavedGlobalObjectives = null;
		fSavedSystemGlobalObjectives = null;

		fRootActivity.Unlock();
	}

	/// <summary>
	/// Runs a full Previous request against the clones and reports whether it ended with no error
	/// code. Example: under a forward-only parent, NavigationRequestProcess records an error, so
	/// this returns false; the real tree is unchanged either way.
	/// </summary>
	public bool CanNavigatePrevious()
	{
		StartWhatIf();
		OverallSequencing(NavigationRequest.Previous);
		bool canRun = string.IsNullOrEmpty(fLastError);
		EndWhatIf();
		return canRun;
	}
			
	/// <summary>
	/// Same probe for Continue; a request that ends the session also counts as possible, since
	/// ending it records no error code.
	/// </summary>
	public bool CanNavigateContinue()
	{
		StartWhatIf();
		OverallSequencing(NavigationRequest.Continue);
		bool canRun = string.IsNullOrEmpty(fLastError);
		EndWhatIf();
		return canRun;
	}
			
	/// <summary>
	/// Looks the id up among selected children; an unknown id returns false with both outputs
	/// false, whereas the Activity overload reports such a target as hidden.
	/// </summary>
	public bool CanChoose(string activityId, out bool hidden, out bool visible)
	{
		using (new ActivityLock(fRootActivity))
		{
			hidden = false;
			visible = false;
			
			Activity target = FindActivity(fRootActivity, activityId);
			if (target != null)
			{
				return CanChoose(target, out hidden, out visible);
			}

			return false;
		}
	}

	/// <summary>
	/// Decides choosability in steps: no disabled or limit-exceeded activity from target to root
	/// (CH.1), the choice sequencing checks (CH.2), then sibling ordering rules (CH.3). Only when
	/// the answer is false does CH.4 work out whether the target should also be hidden, and visible
	/// is not-hidden combined with the item's own visibility flag.
	/// </summary>
	public bool CanChoose(Activity activity, out bool hidden, out bool visible)
	{
		using (ActivityLock fRootActivityLock = new ActivityLock(fRootActivity))
		{
			hidden = false;
			bool canRun = true;
			Activity focusedActivity = fCurrentActivity;
			if (focusedActivity == null)
				focusedActivity = fRootActivity;
			// Re-resolves the argument by id, so an Activity from another instance of the tree
			// maps onto this one; a target outside the selected children is hidden.
			Activity target = FindActivity(fRootActivity, activity.Item.Id);
			if (target == null)
			{
				hidden = true;
				visible = false;
				return false;
			}
			
			//CH.1
			Activity ancestor = target;
			// Walks from target to root and stops at the first activity CheckActivity rejects.
			while ((ancestor != null) && canRun)
			{
				if (CheckActivity(ancestor))
				{
					canRun = false;
				}
				else
				{
					ancestor = ancestor.Parent;
				}
			}
			
			//CH.2
			if (canRun)
			{
				// The current pointer is saved and restored because the failing path of
				// ChoiceSequencingRequest can move the current activity.
				Activity currentPointer = fCurrentActivity;
			
				// ancestor is reused only as the out slot for the delivery result; that value is
				// not read afterwards.
				canRun = ChoiceSequencingRequest(target, out ancestor);
				
				fCurrentActivity = currentPointer;
			}
            		
			//CH.3
			if (canRun && target.Parent != null && focusedActivity.Parent == target.Parent)
			{
				int targetIndex = target.Parent.Children.IndexOf(target);
				int focusedIndex = focusedActivity.Parent.Children.IndexOf(focusedActivity);
				if (target.Parent.Item.Sequencing.ControlMode.ForwardOnly && targetIndex < focusedIndex)
				{
					canRun = false;
				}
				else if (targetIndex > focusedIndex)
				{
					for (int i = focusedIndex; i < targetIndex; i++)
					{
						if (RuleAction.None != SequencingRulesCheck(target.Parent.Children[i], RuleAction.StopForwardTraversal))
						{
							canRun = false;
							break;
						}
					}
				}
			}
			
			//CH.4
			if (!canRun)
			{
			// A hidden-from-choice rule on the target itself hides it outright and skips the
			// constraint checks that follow.
			if (RuleAction.None != SequencingRulesCheck(target, RuleAction.HiddenFromChoice))
			{
				hidden = true;
			}
			else
			{
			//CH.4.2
			Activity commonAncestor = FindCommonAncestor(focusedActivity, target);
			// focusedPath runs from the focused activity up to the common ancestor, bottom first,
			// as FindPath always returns.
			List<Activity> focusedPath = FindPath(commonAncestor, focusedActivity);
            
			// An inactive target that prevents activation is hidden unless it is the common
			// ancestor itself.
			if ((!target.Active) && (target != commonAncestor) && target.Item.Sequencing.ConstrainedChoiceConsiderations.PreventActivation)
			{
				hidden = true;
			}
			
			//CH.4.3.1
			if (!hidden && (focusedPath != null) && (focusedPath.Count > 0))
			{
				// Any active activity on the way out that forbids choice exit, other than the
				// common ancestor, blocks leaving the focus, so the target is hidden.
				foreach (Activity ancestorInPath in focusedPath)
				{
					if (ancestorInPath.Active && (!ancestorInPath.Item.Sequencing.ControlMode.ChoiceExit) && (ancestorInPath != commonAncestor))
					{
						hidden = true;
						break;
					}
				}
			}
            
			//CH.4.3.2
			if (!hidden && (focusedPath != null) && (focusedPath.Count > 0) && (!target.Active))
			{
				// Only the common-ancestor entry of the path matters: when it constrains choice,
				// the target must be the next activity reachable from it in the target's
				// direction, lie inside that activity's subtree, or be the ancestor itself;
				// otherwise it is hidden. The common ancestor is the last element of the path, so
				// the break ends the scan.
				foreach (Activity ancestorInPath in focusedPath)
				{
					if (ancestorInPath == commonAncestor)
					{
						if ((ancestorInPath.Children.Count > 0) && ancestorInPath.Item.Sequencing.ConstrainedChoiceConsiderations.ConstrainChoice)
						{
							TraversalDirection relation = FindRelation(ancestorInPath, target);
							Activity activityToCheck = ChoiceFlow(ancestorInPath, relation);
							List<Activity> pathToCheck = FindPath(activityToCheck, target);
							if ((pathToCheck == null || pathToCheck.Count == 0) 
								&& (target != ancestorInPath) && (target != activityToCheck))
							{
								hidden = true;
							}
						}
						break;
					}
				}
			}
			}
			}

			// IsVisible is read from the caller's Activity, not the re-resolved target; both carry
			// the same item id.
			visible = !hidden && activity.Item.IsVisible;
			return canRun;
			//END CH.4
		}
	}

	/// <summary>
	/// Raised once per new tracked attempt during content delivery, never during a what-if run.
	/// </summary>
	public event ActivityEventHandler NewAttempt;
	protected virtual void OnNewAttempt(Activity activity)
	{
		if (NewAttempt != null)
		{
			NewAttempt(this, new ActivityEventArgs(activity));
		}
	}

	public void OverallSequencing(NavigationRequest request)
	{
		OverallSequencing(request, null);
	}
	
	/// <summary>
	/// Drives one navigation request through the pipeline: navigation request process, termination,
	/// sequencing, then delivery. Each stage that fails records an error code in fLastError, traces
	/// it and returns, so callers detect failure by a non-empty fLastError rather than an
	/// exception.
	/// </summary>
	public void OverallSequencing(NavigationRequest request, object arg)
	{
		using (ActivityLock fRootActivityLock = new ActivityLock(fRootActivity))
		{
			this.LogLite(String.Format(CultureInfo.InvariantCulture, "OverallSequencing: request={0}, arg={1}", request, arg));
			this.Log(String.Format(CultureInfo.InvariantCulture, "OverallSequencing: request={0}, arg={1}", request, arg));
			// Cleared per request so fLastError reflects only this request, which the CanNavigate
			// methods rely on.
			fLastError = "";
			Activity deliveryRequest = null;
			SequencingRequest sequencingRequest;
			TerminationRequest terminationRequest;
		
			//OS.1
			if (!NavigationRequestProcess(request, arg, out terminationRequest, out sequencingRequest, out deliveryRequest))
			{
				HandleException();
				return;
			}
			else
			{
				//OS.2
				if (terminationRequest != TerminationRequest.Unknown)
				{
					SequencingRequest terminationSequencingRequest;
					if (!TerminationRequestProcess(terminationRequest, out terminationSequencingRequest))
					{
						HandleException();
						return;
					}
					
					// A termination outcome, such as Retry from a post-condition rule, overrides
					// the navigation's own sequencing request.
					if (terminationSequencingRequest != SequencingRequest.Unknown)
					{
						//OS.3.1
						sequencingRequest = terminationSequencingRequest;
					}
				}
				
				//OS.3
				if (sequencingRequest != SequencingRequest.Unknown)
				{
					//OS.3.2
					Activity nextActivity;
					bool endSession;
					// A failed sequencing step is tolerated when it ended the session, as flowing
					// past the last activity does, so the session-ending branch below still runs.
					if (!SequencingRequestProcess(sequencingRequest, deliveryRequest, out nextActivity, out endSession) && (!endSession))
					{
						HandleException();
						return;
					}
					else
					{
						//OS.3.1.2
						if (endSession)
						{
							this.LogLite("Ending Session");
							if (!fWhatIf && fSavedGlobalObjectives == null)
							{
								// Only ExitAll and AbandonAll with no suspended current activity
								// clear this sequencer's global objectives and set Done; other
								// session ends, such as SuspendAll, keep them.
								if ((request == NavigationRequest.ExitAll || request == NavigationRequest.AbandonAll)
									&& (fCurrentActivity == null || !fCurrentActivity.Suspended))
								{
									fGlobalObjectives.Clear();
									fDone = true;
								}
								if (fPlayer != null)
								{
									fPlayer.PostClearActivity();
									fPlayer.PostClose();
								}
							}
							// The current activity is cleared after notifying the player, so a
							// later Start or ResumeAll sees no current activity.
							SetCurrentActivity(null);
							nextActivity = null;
						}
				
						// No delivery means the request only ended something; an Abandon that
						// delivers nothing tells the player to show no activity.
						if (nextActivity == null)
						{
							if (fPlayer != null && request == NavigationRequest.Abandon && fSavedGlobalObjectives == null)
							{
								fPlayer.StartActivity(null);
							}
							return;
						}
						deliveryRequest = nextActivity;
					}
				}
				
				//OS.4
				if (deliveryRequest != null)
				{
					//OS.4.1
					if (!DeliveryRequestProcess(deliveryRequest))
					{
						this.HandleException();
						return;
					}
					else
					{
						//OS.4.2
						if (!ContentDeliveryEnvironmentProcess(deliveryRequest))
						{
							this.HandleException();
						}
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Validates a navigation request against the current state and translates it into a
	/// termination request, a sequencing request and, for choice, a target. On rejection it stores
	/// an error code and returns false with every output still at its default. Forward and Backward
	/// are always rejected.
	/// </summary>
	private bool NavigationRequestProcess(NavigationRequest request, object arg, out TerminationRequest terminationRequest, out SequencingRequest sequencingRequest, out Activity targetActivity)
	{
		this.Log(String.Format(CultureInfo.InvariantCulture, "NavigationRequestProcess: request={0}, arg={1}", request, arg));
		terminationRequest = TerminationRequest.Unknown;
		sequencingRequest = SequencingRequest.Unknown;
		targetActivity = null;
				
		//NB.2.1.1
		switch (request)
		{
			case NavigationRequest.Start:
				if (fCurrentActivity == null)
				{
					sequencingRequest = SequencingRequest.Start;
				}
				else
				{
					fLastError = "NB.2.1-1";
					return false;
				}
				break;

			case NavigationRequest.ResumeAll:
				if (fCurrentActivity == null)
				{
					if (fSuspendedActivity != null)
					{
						sequencingRequest = SequencingRequest.ResumeAll;
					}
					else
					{
						fLastError = "NB.2.1-3";
						return false;
					}
				}
				else
				{
					fLastError = "NB.2.1-1";
					return false;
				}
				break;
			
			case NavigationRequest.Continue:
				if (fCurrentActivity == null)
				{
					fLastError = "NB.2.1-2";
					return false;
				}
				else
				{
					// Continue needs a current activity below the root whose parent allows flow;
					// an active current activity is exited first, an inactive one is moved from
					// directly.
					if ((fCurrentActivity != fRootActivity) && (fCurrentActivity.Parent != null)
						&& fCurrentActivity.Parent.Item.Sequencing.ControlMode.Flow)
					{
						if (fCurrentActivity.Active)
						{
							terminationRequest = TerminationRequest.Exit;
							sequencingRequest = SequencingRequest.Continue;
						}
						else
						{
							sequencingRequest = SequencingRequest.Continue;
						}
					}
					else
					{
						fLastError = "NB.2.1-4";
						return false;
					}
				}
				break;
			
			case NavigationRequest.Previous:
				if (fCurrentActivity == null)
				{
					fLastError = "NB.2.1-2";
					return false;
				}
				else
				{
					if ((fCurrentActivity != fRootActivity) && (fCurrentActivity.Parent != null))
					{
						// Previous additionally requires the parent not to be forward-only.
						if (fCurrentActivity.Parent.Item.Sequencing.ControlMode.Flow
							&& !fCurrentActivity.Parent.Item.Sequencing.ControlMode.ForwardOnly)
						{
							if (fCurrentActivity.Active)
							{
								terminationRequest = TerminationRequest.Exit;
								sequencingRequest = SequencingRequest.Previous;
							}
							else
							{
								sequencingRequest = SequencingRequest.Previous;
							}
						}
						else
						{
							fLastError = "NB.2.1-5";
							return false;
						}
					}
					else
					{
						fLastError = "NB.2.1-6";
						return false;
					}
				}
				break;

			case NavigationRequest.Forward:
				fLastError = "NB.2.1-7";
				return false;

			case NavigationRequest.Backward:
				fLastError = "NB.2.1-7";
				return false;
				
			case NavigationRequest.Choose:
				// A string argument is treated as an item id and resolved among selected children;
				// anything that is not then an Activity in this tree is rejected with NB.2.1-11.
				if (arg is string)
				{
					arg = FindActivity(fRootActivity, arg.ToString());
				}
			
				if ((arg is Activity) && (InTree(fRootActivity, arg as Activity)))
				{
					Activity target = arg as Activity;
					// The root is always choosable by this test; any other target needs its
					// parent's Choice control mode.
					if ((target == fRootActivity) || target.Parent.Item.Sequencing.ControlMode.Choice)
					{
						if (fCurrentActivity == null)
						{
							targetActivity = target;
							sequencingRequest = SequencingRequest.Choice;
						}
						else
						{
							// For the current activity itself, or a target outside the current's
							// sibling group, every active activity between the current one and the
							// common ancestor, excluding the ancestor, must allow choice exit.
							if ((target == fCurrentActivity) ||
								(target.Parent != null && !target.Parent.Children.Contains(fCurrentActivity)))
							{
							Activity commonAncestor = FindCommonAncestor(target, fCurrentActivity);
							List<Activity> fromCommonAncestorToCurrent = FindPath(commonAncestor, fCurrentActivity);
							
							if ((fromCommonAncestorToCurrent != null) && (fromCommonAncestorToCurrent.Count > 0))
							{
								foreach (Activity ancestor in fromCommonAncestorToCurrent)
								{
									if (ancestor.Active && (!ancestor.Item.Sequencing.ControlMode.ChoiceExit)
										&& (ancestor != commonAncestor))
									{
										fLastError = "NB.2.1-8";
										return false;
									}
								}
							}
							else
							{
								fLastError = "NB.2.1-9";
								return false;
							}
							}
							
							// A still-active current activity must also allow choice exit, and it
							// receives an Exit termination before the choice is sequenced.
							if (fCurrentActivity.Active && (!fCurrentActivity.Item.Sequencing.ControlMode.ChoiceExit))
							{
								fLastError = "NB.2.1-8";
								return false;
							}
							else
							{
								sequencingRequest = SequencingRequest.Choice;
								targetActivity = target;
								if (fCurrentActivity.Active)
								{
									terminationRequest = TerminationRequest.Exit;
								}
							}
						}
					}
					else
					{
						fLastError = "NB.2.1-10";
						return false;
					}
				}
				else
				{
					fLastError = "NB.2.1-11";
					return false;
				}
				break;
	
			// Exit and Abandon require an active current activity; ExitAll, AbandonAll and
			// SuspendAll only require some current activity. All of them pair their termination
			// with an Exit sequencing request.
			case NavigationRequest.Exit:
				if (fCurrentActivity != null)
				{
					if (fCurrentActivity.Active)
					{
						terminationRequest = TerminationRequest.Exit;
						sequencingRequest = SequencingRequest.Exit;
					}
					else
					{
						fLastError = "NB.2.1-12";
						return false;
					}
				}
				else
				{
					fLastError = "NB.2.1-2";
					return false;
				}
				break;
			
			case NavigationRequest.ExitAll:
				if (fCurrentActivity != null)
				{
					terminationRequest = TerminationRequest.ExitAll;
					sequencingRequest = SequencingRequest.Exit;
				}
				else
				{
					fLastError = "NB.2.1-2";
					return false;
				}
				break;

			case NavigationRequest.Abandon:
				if (fCurrentActivity != null)
				{
					if (fCurrentActivity.Active)
					{
						terminationRequest = TerminationRequest.Abandon;
						sequencingRequest = SequencingRequest.Exit;
					}
					else
					{
						fLastError = "NB.2.1-12";
						return false;
					}
				}
				else
				{
					fLastError = "NB.2.1-2";
					return false;
				}
				break;

			case NavigationRequest.AbandonAll:
				if (fCurrentActivity != null)
				{
					terminationRequest = TerminationRequest.AbandonAll;
					sequencingRequest = SequencingRequest.Exit;
				}
				else
				{
					fLastError = "NB.2.1-2";
					return false;
				}
				break;

			case NavigationRequest.SuspendAll:
				if (fCurrentActivity != null)
				{
					terminationRequest = TerminationRequest.SuspendAll;
					sequencingRequest = SequencingRequest.Exit;
				}
				else
				{
					fLastError = "NB.2.1-2";
					return false;
				}
				break;
			
			default:
				fLastError = "NB.2.1-13";
				return false;
		}

		return true;
	}

	/// <summary>
	/// Depth-first pre-order search over selected children for the first activity whose launch URL,
	/// resolved against the resource's and then the manifest's base, equals resourcePath ignoring
	/// case; returns its item id or null. The launch URL is the resource href, or the first file
	/// href when the resource has none.
	/// </summary>
	public static string FindActivityIdFromResource(Sequence sequencer, Activity activity, string resourcePath)
	{
		Resource resource = activity.Item.Resource;
		if (resource != null)
		{
			string href = resource.Href;

			// If the resource href is not present, check the file's href.

			if (string.IsNullOrEmpty(href))
			{
				foreach (ResourceFile file in resource.Files)
				{
					if (!string.IsNullOrEmpty(file.Href))
					{
						href = file.Href;
						break;
					}
				}
			}

			// If the href is present, add it to the list.

			if (!string.IsNullOrEmpty(href))
			{
				Uri fullPath = new Uri(href, UriKind.RelativeOrAbsolute);

				// Qualify partial paths using the xml:base attribute of the resource, if available.

				if (!fullPath.IsAbsoluteUri && resource.Base != null)
				{
					// A relative base is joined by plain string concatenation, so it must end with
					// a separator: base "content/" and href "page.htm" give "content/page.htm". An
					// absolute base uses Uri combination instead.
					if (!resource.Base.IsAbsoluteUri)
					{
						fullPath = new Uri(resource.Base.ToString() + fullPath.ToString(), UriKind.RelativeOrAbsolute);
					}
					else
					{
						fullPath = new Uri(resource.Base, fullPath);
					}
				}
		
				// Qualify partial paths using the xml:base attribute of the package, if available.

				if (!fullPath.IsAbsoluteUri && (sequencer != null) && (sequencer.Organization.Manifest.Base != null))
				{
					if (!sequencer.Organization.Manifest.Base.IsAbsoluteUri)
					{
						fullPath = new Uri(sequencer.Organization.Manifest.Base.ToString() + fullPath.ToString(), UriKind.RelativeOrAbsolute);
					}
					else
					{
						fullPath = new Uri(sequencer.Organization.Manifest.Base, fullPath);
					}
				}

				// A match here ends the search before children are visited, so an ancestor wins
				// over a descendant with the same URL.
				if (fullPath.ToString().ToLowerInvariant() == resourcePath.ToLowerInvariant())
				{
					return activity.Item.Id;
				}
			}
		}

		foreach (Activity child in activity.Children)
		{
			string childPath = FindActivityIdFromResource(sequencer, child, resourcePath);

			if (!string.IsNullOrEmpty(childPath))
			{
				return childPath;
			}
		}
		
		return null;
	}
		
	/// <summary>
	/// Pre-order search by exact, case-sensitive item id over Children, so children removed by
	/// selection are not found; returns the first match or null. Each recursion level constructs
	/// its own ActivityLock on the activity it visits.
	/// </summary>
	public static Activity FindActivity(Activity root, string id)
	{
		using (ActivityLock fRootLock = new ActivityLock(root))
		{
			if (root.Item.Id == id)
			{
				return root;
			}
		
			Activity search;
			foreach (Activity child in root.Children)
			{
				search = FindActivity(child, id);
				if (search != null)
					return search;
			}
			
			return null;
		}
	}
	
	/// <summary>
	/// True when the activity is the root or any selected descendant, or when any of them has the
	/// same item id; matching by id lets an Activity from another instance of the tree count as
	/// present.
	/// </summary>
	private bool InTree(Activity root, Activity activity)
	{
		// Only instances of the same item should be identical.
		if ((root == activity) || (root.Item.Id == activity.Item.Id) || root.Children.Contains(activity))
		{
			return true;
		}
		
		foreach (Activity ancestor in root.Children)
		{			
			if (InTree(ancestor, activity))
				return true;
		}
		
		return false;
	}
		
	/// <summary>
	/// Both paths run from the activity up to the root, so the first element of one path that also
	/// occurs in the other is the deepest shared ancestor. Example: C under B under A under R, and
	/// D under A, give paths [C, B, A, R] and [D, A, R], and the first shared element is A. If
	/// either path is missing, a debug assertion fires and the root is returned.
	/// </summary>
	private Activity FindCommonAncestor(Activity one, Activity two)
	{
		// Once duplicates are removed, TOC will always be in the list.
				
		List<Activity> oneAncestors = FindPath(fRootActivity, one);
		List<Activity> twoAncestors = FindPath(fRootActivity, two);
		
		if ((oneAncestors != null) && (twoAncestors != null))
		{
			for (int i = 0; i < oneAncestors.Count; i++)
			{
				for (int j = 0; j < twoAncestors.Count; j++)
				{
					if (oneAncestors[i] == twoAncestors[j])
					{
						Activity ancestor = oneAncestors[i];
						oneAncestors.RemoveRange(i, oneAncestors.Count - i);
						twoAncestors.RemoveRange(j, twoAncestors.Count - j);
						return ancestor;
					}
				}
			}
		}

		Debug.Fail("Tried to find common ancestor for unrelated activities");
		return fRootActivity;
	}
	
	/// <summary>
	/// Returns the chain from target up to root, target first and root last, or null when target is
	/// not reachable through Children, which includes a null target. Example: R &gt; A &gt; B gives
	/// FindPath(R, B) = [B, A, R] and FindPath(R, R) = [R]. Callers rely on this order: index 0 is
	/// the target, the last index is the start node, and top-down walks iterate from Count-1 to 0.
	/// </summary>
	private List<Activity> FindPath(Activity root, Activity target)
	{
		List<Activity> path = null;
		if (root == target)
		{
			path = new List<Activity>();
			path.Add(root);
		}
		else
		{
			foreach (Activity activity in root.Children)
			{
				path = FindPath(activity, target);
				if (path != null && path.Count > 0)
				{
					path.Add(root);
					break;
				}
			}
		}
		
		return path;
	}
	
	/// <summary>
	/// Checks Exit rules on the current activity's ancestors, from its parent upward, and acts on
	/// the first that fires. All attempts below it are ended, its own attempt is ended, and it
	/// becomes the current activity, which is where post-condition rules are evaluated next.
	/// </summary>
	private void SequencingExitActionRules()
	{
		this.Log("SequencingExitActionRules");
		List<Activity> ancestors = FindPath(fRootActivity, fCurrentActivity.Parent);
		// When the current activity is the root, its parent is null and FindPath returns null, so
		// only the root is checked.
		if (ancestors == null)
		{
			// EDGE CASE: EXIT CHOICE ON ROOT SCO
			ancestors = new List<Activity>();
			ancestors.Add(fRootActivity);
		}

		Activity targetActivity = null;
		foreach (Activity activity in ancestors)
		{
			RuleAction action = SequencingRulesCheck(activity, RuleAction.Exit);
			if (action != RuleAction.None)
			{
				targetActivity = activity;
				break;
			}
		}
		
		if (targetActivity != null)
		{
			TerminateDescendentAttempts(targetActivity);
			EndAttempt(targetActivity);
			SetCurrentActivity(targetActivity);
		}
	}
	
	/// <summary>
	/// Maps the first firing post-condition rule of the current activity to requests; a suspended
	/// current activity is exempt. RetryAll yields both an ExitAll termination and a Retry
	/// sequencing request, which TerminationRequestProcess carries into its ExitAll branch.
	/// </summary>
	private void SequencingPostConditionRules(out TerminationRequest terminationRequest, out SequencingRequest sequencingRequest)
	{
		this.Log("SequencingPostConditionRules");
		terminationRequest = TerminationRequest.Unknown;
		sequencingRequest = SequencingRequest.Unknown;
		if (fCurrentActivity.Suspended)
		{
			return;
		}
		
		RuleAction action = SequencingRulesCheck(fCurrentActivity, RuleAction.AllPostCondition);
		if (action != RuleAction.None)
		{
			switch (action)
			{
				case RuleAction.Retry:
					sequencingRequest = SequencingRequest.Retry;
					break;
				case RuleAction.Continue:
					sequencingRequest = SequencingRequest.Continue;
					break;
				case RuleAction.Previous:
					sequencingRequest = SequencingRequest.Previous;
					break;
				case RuleAction.ExitParent:
					terminationRequest = TerminationRequest.ExitParent;
					break;
				case RuleAction.ExitAll:
					terminationRequest = TerminationRequest.ExitAll;
					break;
				case RuleAction.RetryAll:
					terminationRequest = TerminationRequest.ExitAll;
					sequencingRequest = SequencingRequest.Retry;
					break;
			}
		}
	}
	
	/// <summary>
	/// Ends attempts according to the request and may produce a follow-up sequencing request. Exit
	/// and Abandon need an active current activity, while the All variants work from any current
	/// activity. The Exit branch can escalate to ExitAll via goto, reusing postSequencingRequest so
	/// a Retry from RetryAll survives.
	/// </summary>
	private bool TerminationRequestProcess(TerminationRequest request, out SequencingRequest sequencingRequest)
	{
		this.Log(String.Format(CultureInfo.InvariantCulture, "TerminationRequestProcess: request={0}", request));
		sequencingRequest = SequencingRequest.Unknown;
		SequencingRequest postSequencingRequest = SequencingRequest.Unknown;
		
		//TB.2.3.1
		if (fCurrentActivity == null)
		{
			fLastError = "TB.2.3-1";
			return false;
		}
		else if (((request == TerminationRequest.Exit) || (request == TerminationRequest.Abandon)) 
			&& (!fCurrentActivity.Active))
		{
			fLastError = "TB.2.3-2";
			return false;
		}
		else
		{
			switch (request)
			{
				case TerminationRequest.Exit:
					// TB.2.3.2.1
					EndAttempt(fCurrentActivity);

					// TB.2.3.2.6
					SequencingExitActionRules();

					// Re-evaluates post-conditions after each ExitParent: the parent becomes
					// current, its attempt ends, and its own rules are checked next. Example: a
					// leaf whose rule says ExitParent, under cluster P whose rule says Continue,
					// moves to P on the first pass and returns Continue on the second.
					bool tryingPostCondition = false;
					do
					{
						tryingPostCondition = false;
						TerminationRequest postCondTerminationRequest;
						SequencingPostConditionRules(out postCondTerminationRequest, out postSequencingRequest);
						if (postCondTerminationRequest == TerminationRequest.ExitAll)
						{
							goto case TerminationRequest.ExitAll;
						}
						else
						{
							if (postCondTerminationRequest == TerminationRequest.ExitParent)
							{
								//TB.2.3.2.9
								if ((fCurrentActivity != fRootActivity) && (fCurrentActivity.Parent != null))
								{
									SetCurrentActivity(fCurrentActivity.Parent);
									EndAttempt(fCurrentActivity);
									tryingPostCondition = true;
								}
								else
								{
									fLastError = "TB.2.3-4";
									return false;
								}
								
							}
							else
							{
								// At the root without a Retry there is nothing left to flow to, so
								// the session is exited.
								if ((fCurrentActivity == fRootActivity) && 
									(postSequencingRequest != SequencingRequest.Retry))
								{
									sequencingRequest = SequencingRequest.Exit;
									return true;
								}
							}
						}
					} while (tryingPostCondition);

					if (postSequencingRequest != SequencingRequest.Unknown)
					{
						sequencingRequest = postSequencingRequest;
					}
					return true;
					
				// Ends the current attempt if active, every attempt between it and the root, then
				// the root's own attempt, and leaves the root current so the Exit sequencing
				// request ends the session.
				case TerminationRequest.ExitAll:
					if (fCurrentActivity.Active)
					{
						EndAttempt(fCurrentActivity);
					}
					
					TerminateDescendentAttempts(fRootActivity);
					EndAttempt(fRootActivity);
					SetCurrentActivity(fRootActivity);
					if (postSequencingRequest != SequencingRequest.Unknown)
					{
						sequencingRequest = postSequencingRequest;
					}
					else
					{
						sequencingRequest = SequencingRequest.Exit;
					}
					return true;
				
				// An active or already suspended current activity is rolled up and becomes the
				// suspended activity; otherwise its parent does, and the root alone cannot be
				// suspended this way. Every activity from the suspended one up to the root is then
				// marked inactive and suspended, which delivery later undoes.
				case TerminationRequest.SuspendAll:
					if (fCurrentActivity.Active || fCurrentActivity.Suspended)
					{
						OverallRollup(fCurrentActivity);
						SetSuspendedActivity(fCurrentActivity);
					}
					else
					{
						if ((fCurrentActivity != fRootActivity) && (fCurrentActivity.Parent != null))
						{
							SetSuspendedActivity(fCurrentActivity.Parent);
						}
						else
						{
							fLastError = "TB.2.3-3";
							return false;
						}
					}

					List<Activity> suspendedActivities = FindPath(fRootActivity, fSuspendedActivity);
					if (suspendedActivities == null || suspendedActivities.Count == 0)
					{
						fLastError = "TB.2.3-5";
						return false;
					}
					else
					{
						foreach (Activity activity in suspendedActivities)
						{
							Activity newActivity = activity;
							SetActivityActive(newActivity, false);
							SetActivitySuspended(newActivity, true);
						}
					}
					
					SetCurrentActivity(fRootActivity);
					
					sequencingRequest = SequencingRequest.Exit;
					return true;
						
				// Abandon only marks the current activity inactive, with no rollup and no attempt
				// ending, so its progress is not recorded.
				case TerminationRequest.Abandon:
					SetActivityActive(fCurrentActivity, false);
					return true;
					
				// AbandonAll marks the whole path from the current activity to the root inactive,
				// again without rollup.
				case TerminationRequest.AbandonAll:
					List<Activity> abandonedActivities = FindPath(fRootActivity, fCurrentActivity);
					if (abandonedActivities == null || abandonedActivities.Count == 0)
					{
						fLastError = "TB.2.3-6";
						return false;
					}
					else
					{
						foreach (Activity activity in abandonedActivities)
						{
							Activity newActivity = activity;
							SetActivityActive(newActivity, false);
						}
					}
					
					SetCurrentActivity(fRootActivity);
					
					sequencingRequest = SequencingRequest.Exit;
					return true;
			}
			
			// Reached only for a request none of the cases handles, such as Unknown or ExitParent.
			fLastError = "TB.2.3-7";
			return false;
		}
	}
	
	/// <summary>
	/// Static hook raised before each measure rollup with the Sequence as sender; a handler that
	/// sets Cancel on the event args skips the built-in weighted average for that activity.
	/// </summary>
	public static event ActivityEventHandler PerformingMeasureRollup;
	
	protected static bool OnPerformingMeasureRollup(Sequence sequence, Activity activity)
	{
		ActivityEventArgs e = new ActivityEventArgs(activity);
		if (PerformingMeasureRollup != null)
		{
			PerformingMeasureRollup(sequence, e);
		}
		return e.Cancel;
	}
	
	/// <summary>
	/// Sets the parent's primary measure to the weighted average of its tracked children's primary
	/// measures. Every tracked child with a primary objective adds its weight to the divisor, but
	/// only children with a known measure add to the sum. Example: weights 1 and 0.5 with measures
	/// 0.8 and 0.4 give (0.8 + 0.2) / 1.5 = 0.667; with the second measure unknown, 0.8 / 1.5 =
	/// 0.533. A tracked child lacking a primary objective stops the rollup with the parent
	/// unchanged.
	/// </summary>
	private void MeasureRollup(Activity activity)
	{
		this.Log(String.Format(CultureInfo.InvariantCulture, "MeasureRollup: activity={0}", activity.Item.Id));
		if (OnPerformingMeasureRollup(this, activity))
		{
			return;
		}
		
		float accumulatedNormalizedMeasure = 0.0F;
		bool measureStatus = false;
		float rollupObjectiveMeasureWeight = 0.0F;
		
		Objective primaryObjective = null;
		foreach (Objective objective in activity.Item.Sequencing.Objectives)
		{
			if (objective.Primary)
			{
				primaryObjective = objective;
				break;
			}
		}

		if (primaryObjective != null)
		{
			foreach (Activity child in activity.Children)
			{
				if (child.Item.Sequencing.DeliveryControls.Tracked)
				{
					Objective objective = null;
					foreach (Objective idx in child.Item.Sequencing.Objectives)
					{
						if (idx.Primary)
						{
							objective = idx;
							break;
						}
					}

					if (objective != null)
					{
						rollupObjectiveMeasureWeight+= child.Item.Sequencing.RollupRules.ObjectiveMeasureWeight;
						ObjectiveProgress childObjective = child.GetObjectiveProgress(this, objective);
						if (childObjective != null && childObjective.MeasureStatusForRollup)
						{
							accumulatedNormalizedMeasure += childObjective.NormalizedMeasure * child.Item.Sequencing.RollupRules.ObjectiveMeasureWeight;
							measureStatus = true;
						}
					}
					else
					{
						return;
					}	
				}
			}

			ObjectiveProgress objective2 = activity.GetObjectiveProgress(this, primaryObjective);
			if (!measureStatus)
			{
				objective2.MeasureStatus = false;
			}
			else
			{
				// A zero total weight leaves the measure unknown instead of dividing by zero.
				if (rollupObjectiveMeasureWeight > 0.0F)
				{
					objective2.MeasureStatus = true;
					objective2.NormalizedMeasure = accumulatedNormalizedMeasure / rollupObjectiveMeasureWeight;	
				}
				else
				{
					objective2.MeasureStatus = false;
				}
			}
		}
	}

	/// <summary>
	/// Derives satisfied status from the primary measure when the objective is satisfied by
	/// measure: an unknown measure gives Unknown, otherwise measure &gt;= MinNormalizedMeasure
	/// gives Satisfied. Example: a threshold of 0.6 is met by 0.6 but not by 0.59. An active
	/// activity only gets a verdict when MeasureSatisfactionIfActive is set, else Unknown.
	/// </summary>
	private void ObjectiveRollupUsingMeasure(Activity activity)
	{
		this.Log(String.Format(CultureInfo.InvariantCulture, "ObjectiveRollupUsingMeasure: activity={0}", activity.Item.Id));
		Objective primaryObjective = null;
			
		foreach (Objective objective in activity.Item.Sequencing.Objectives)
		{
			if (objective.Primary)
			{
				primaryObjective = objective;
				break;
			}
		}

		if (primaryObjective != null && !fWhatIf)
		{
			if (primaryObjective.SatisfiedByMeasure)
			{
				ObjectiveProgress objective = activity.GetObjectiveProgress(this, primaryObjective);
				if (!objective.MeasureStatusForRollup)
				{
					objective.ObjectiveSatisfiedStatus = SatisfiedStatus.Unknown;
				}
				else
				{
					if (!activity.Active || (activity.Active && activity.Item.Sequencing.RollupConsiderations.MeasureSatisfactionIfActive))
					{
						if (objective.NormalizedMeasure >= primaryObjective.MinNormalizedMeasure)
						{
							objective.ObjectiveSatisfiedStatus = SatisfiedStatus.Satisfied;
						}
						else
						{
							objective.ObjectiveSatisfiedStatus = SatisfiedStatus.NotStatisfied;
						}
					}
					else
					{
						objective.ObjectiveSatisfiedStatus = SatisfiedStatus.Unknown;
					}
				}
			}
		}
	}

	/// <summary>
	/// Applies the activity's NotSatisfied rules, then its Satisfied rules, so Satisfied wins when
	/// both fire.
	/// </summary>
	private void ObjectiveRollupUsingRules(Activity activity)
	{
		this.Log(String.Format(CultureInfo.InvariantCulture, "ObjectiveRollupUsingRules: activity={0}", activity.Item.Id));
		Objective primaryObjective = null;
		
		foreach (Objective objective in activity.Item.Sequencing.Objectives)
		{
			if (objective.Primary)
			{
				primaryObjective = objective;
				break;
			}
		}

		if (primaryObjective != null && !fWhatIf)
		{
			ObjectiveProgress objective = activity.GetObjectiveProgress(this, primaryObjective);
			if (RollupRuleCheck(activity, RollupAction.NotSatisfied))
			{
				objective.ObjectiveSatisfiedStatus = SatisfiedStatus.NotStatisfied;
			}
			if (RollupRuleCheck(activity, RollupAction.Satisfied))
			{
				objective.ObjectiveSatisfiedStatus = SatisfiedStatus.Satisfied;
			}
		}
	}
	
	/// <summary>
	/// Same pattern for completion: Incomplete rules first, then Completed, so Completed wins a
	/// tie. Leaves and activities without attempt progress are skipped.
	/// </summary>
	private void ActivityProgressRollup(Activity activity)
	{
		this.Log(String.Format(CultureInfo.InvariantCulture, "ActivityProgressRollup: activity={0}", activity.Item.Id));
		AttemptProgress attempt = activity.GetAttemptProgress(this);
		if (attempt == null || activity.Children.Count == 0)
			return;

		if (RollupRuleCheck(activity, RollupAction.Incomplete))
		{
			attempt.AttemptCompletionStatus = CompletionStatus.Incomplete;
		}
		if (RollupRuleCheck(activity, RollupAction.Completed))
		{
			attempt.AttemptCompletionStatus = CompletionStatus.Completed;
		}
	}
	
	/// <summary>
	/// True as soon as one rule with the given action passes CheckRule, in declaration order; no
	/// rule with that action means false.
	/// </summary>
	private bool RollupRuleCheck(Activity activity, RollupAction action)
	{
		this.Log(String.Format(CultureInfo.InvariantCulture, "RollupRuleCheck: activity={0}, action={1}", activity.Item.Id, action));
		List<RollupRule> checkRules = new List<RollupRule>();
		RollupRule rule;
		foreach (RollupRule dummy in activity.Item.Sequencing.RollupRules.Rules)
		{
			rule = dummy;
			if (rule.Action == action)
			{
				checkRules.Add(rule);
			}
		}

		if (checkRules.Count > 0)
		{
			foreach (RollupRule check in checkRules)
			{
				rule = check;
				if (CheckRule(activity, rule, action))
				{
					return true;
				}
			}
		}
		
		return false;
	}
			
	/// <summary>
	/// Kleene negation: True and False swap, Unknown stays Unknown.
	/// </summary>
	private TriState Not(TriState state)
	{
		TriState retval = state;
		if (retval != TriState.Unknown)
		{
			retval = ((retval == TriState.False) ? (TriState.True) : (TriState.False));
		}
		
		return retval;
	}
			
	/// <summary>
	/// False dominates, then Unknown; only True with True gives True.
	/// </summary>
	private TriState And(TriState state1, TriState state2)
	{
		TriState retval = TriState.Unknown;
		if (state1 == TriState.False || state2 == TriState.False)
		{
			retval = TriState.False;
		}
		else if (state1 == TriState.Unknown || state2 == TriState.Unknown)
		{
			retval = TriState.Unknown;
		}
		else
		{
			Debug.Assert(state1 == TriState.True && state2 == TriState.True);
			retval = TriState.True;
		}
		
		return retval;
	}
				
	/// <summary>
	/// True dominates, then Unknown; only False with False gives False.
	/// </summary>
	private TriState Or(TriState state1, TriState state2)
	{
		TriState retval = TriState.Unknown;
		if (state1 == TriState.True || state2 == TriState.True)
		{
			retval = TriState.True;
		}
		else if (state1 == TriState.Unknown || state2 == TriState.Unknown)
		{
			retval = TriState.Unknown;
		}
		else
		{
			Debug.Assert(state1 == TriState.False && state2 == TriState.False);
			retval = TriState.False;
		}
		
		return retval;
	}
				
	/// <summary>
	/// Evaluates each condition against one child's primary objective and attempt, then folds the
	/// results left to right with And for All or Or for Any. A condition is Unknown when the child
	/// has no objective or attempt progress. Example: Attempted True and not-Satisfied Unknown
	/// under Any give Or(True, Unknown) = True; no conditions give Unknown.
	/// </summary>
	private TriState EvaluateRollupConditions(Activity activity, RollupConditions conditions)
	{
		this.Log(String.Format(CultureInfo.InvariantCulture, "EvaluateRollupConditions: activity={0}, conditions.Count={1}", activity.Item.Id, conditions.Conditions.Count));
		TriState retval = TriState.Unknown;

		List<TriState> evaluations = new List<TriState>();
		
		foreach (RollupCondition rollupCondition in conditions.Conditions)
		{
			TriState evaluation = TriState.Unknown;

			ObjectiveProgress objective = activity.GetObjectiveProgress(this, activity.Item.Sequencing.PrimaryObjective);
			AttemptProgress attempt = activity.GetAttemptProgress(this);

			if ((objective != null) && (attempt != null))
			{
				switch (rollupCondition.Condition)
				{
					case RollupConditionCondition.Satisfied:
						switch (objective.ObjectiveSatisfiedStatusForRollup)
						{
							case SatisfiedStatus.Satisfied:
								evaluation = TriState.True;
								break;
							case SatisfiedStatus.NotStatisfied:
								evaluation = TriState.False;
								break;
							default:
								evaluation = TriState.Unknown;
								break;
						}
						break;
			
					case RollupConditionCondition.ObjectiveStatusKnown:
						evaluation = objective.ProgressStatusForRollup ? TriState.True : TriState.False;
						break;
			
					case RollupConditionCondition.ObjectiveMeasureKnown:
						evaluation = objective.MeasureStatusForRollup ? TriState.True : TriState.False;
						break;
			
					case RollupConditionCondition.Completed:
						switch (attempt.AttemptCompletionStatusForRollup)
						{
							case CompletionStatus.Completed:
								evaluation = TriState.True;
								break;
							case CompletionStatus.Incomplete:
								evaluation = TriState.False;
								break;                
							default:
								evaluation = TriState.Unknown;
								break;
						}
						break;
			
					case RollupConditionCondition.ActivityProgressKnown:
						evaluation = activity.ActivityProgress.ProgressStatus ? TriState.True : TriState.False;
						break;
			
					case RollupConditionCondition.Attempted:
						evaluation = (activity.ActivityProgress.AttemptCount > 0) ? TriState.True : TriState.False;
						break;
			
					case RollupConditionCondition.AttemptLimitExceeded:
						// The limit test is count >= limit, so 3 attempts against a limit of 3
						// counts as exceeded.
						evaluation = (activity.Item.Sequencing.LimitConditions.AttemptLimit > 0 && activity.ActivityProgress.AttemptCount >= activity.Item.Sequencing.LimitConditions.AttemptLimit) ? TriState.True : TriState.False;
						break;
			
					case RollupConditionCondition.TimeLimitExceeded:
						evaluation = (attempt.AbsoluteDuration >= activity.Item.Sequencing.LimitConditions.AttemptAbsoluteDurationLimit) ? TriState.True : TriState.False;
						break;
				}
	            
				if (rollupCondition.Not)
				{
					evaluation = this.Not(evaluation);
				}

				objective.Flush();
			}

			evaluations.Add(evaluation);
		}
		
		if (evaluations.Count == 0)
		{
			return TriState.Unknown;
		}
		
		retval = evaluations[0];
		
		for (int i = 1; i < evaluations.Count; i++)
		{
			if (conditions.ConditionCombination == RollupConditionCombination.All)
			{
				retval = this.And(retval, evaluations[i]);
			}
			else if (conditions.ConditionCombination == RollupConditionCombination.Any)
			{
				retval = this.Or(retval, evaluations[i]);
			}
		}
		
		return retval;
	}
	
	/// <summary>
	/// Decides whether a child contributes to a rollup of the given action. The child must first
	/// opt into objective or completion rollup; then the matching required-for restriction may
	/// exclude it: IfNotSuspended excludes an attempted, suspended child, IfAttempted an
	/// unattempted one, and IfNotSkipped one whose Skip rule fires. &amp;&amp; binds tighter than
	/// ||, so each action is paired only with its own setting.
	/// </summary>
	private bool CheckChildForRollup(Activity activity, RollupAction action)
	{
		this.Log(String.Format(CultureInfo.InvariantCulture, "CheckChildForRollup: activity={0}, action={1}", activity.Item.Id, action));
		bool retval = false;
		
		if ((action == RollupAction.Satisfied) || (action == RollupAction.NotSatisfied))
		{
			if (activity.Item.Sequencing.RollupRules.RollupObjectiveSatisfied)
			{
				retval = true;
				
				if ((action == RollupAction.Satisfied) 
					&& activity.Item.Sequencing.RollupConsiderations.RequiredForSatisfied == RollupConsiderationRestriction.IfNotSuspended ||
					(action == RollupAction.NotSatisfied) 
					&& activity.Item.Sequencing.RollupConsiderations.RequiredForNotSatisfied == RollupConsiderationRestriction.IfNotSuspended)
				{
					if (activity.ActivityProgress.AttemptCount > 0 && activity.Suspended)
					{
						retval = false;
					}
				}
				else
				{
					if ((action == RollupAction.Satisfied) 
						&& activity.Item.Sequencing.RollupConsiderations.RequiredForSatisfied == RollupConsiderationRestriction.IfAttempted ||
						(action == RollupAction.NotSatisfied) 
						&& activity.Item.Sequencing.RollupConsiderations.RequiredForNotSatisfied == RollupConsiderationRestriction.IfAttempted)
					{
						if (activity.ActivityProgress.AttemptCount == 0)
						{
							retval = false;
						}
					}
					else
					{
						if ((action == RollupAction.Satisfied) 
							&& activity.Item.Sequencing.RollupConsiderations.RequiredForSatisfied == RollupConsiderationRestriction.IfNotSkipped ||
							(action == RollupAction.NotSatisfied) 
							&& activity.Item.Sequencing.RollupConsiderations.RequiredForNotSatisfied == RollupConsiderationRestriction.IfNotSkipped)
						{
							if (!(SequencingRulesCheck(activity, RuleAction.Skip) == RuleAction.None))
							{
								retval = false;
							}
						}
					}
				}
			}
		}
		
		// Completion actions repeat the pattern with RollupProgressCompletion and the
		// completed/incomplete settings; the two blocks are exclusive because an action belongs to
		// only one of them.
		if ((action == RollupAction.Completed) || (action == RollupAction.Incomplete))
		{
			if (activity.Item.Sequencing.RollupRules.RollupProgressCompletion)
			{
				retval = true;
				
				if ((action == RollupAction.Completed) 
					&& activity.Item.Sequencing.RollupConsiderations.RequiredForCompleted == RollupConsiderationRestriction.IfNotSuspended ||
					(action == RollupAction.Incomplete) 
					&& activity.Item.Sequencing.RollupConsiderations.RequiredForIncomplete == RollupConsiderationRestriction.IfNotSuspended)
				{
					if (activity.ActivityProgress.AttemptCount > 0 && activity.Suspended)
					{
						retval = false;
					}
				}
				else
				{
					if ((action == RollupAction.Completed) 
						&& activity.Item.Sequencing.RollupConsiderations.RequiredForCompleted == RollupConsiderationRestriction.IfAttempted ||
						(action == RollupAction.Incomplete) 
						&& activity.Item.Sequencing.RollupConsiderations.RequiredForIncomplete == RollupConsiderationRestriction.IfAttempted)
					{
						if (activity.ActivityProgress.AttemptCount == 0)
						{
							retval = false;
						}
					}
					else
					{
						if ((action == RollupAction.Completed) 
							&& activity.Item.Sequencing.RollupConsiderations.RequiredForCompleted == RollupConsiderationRestriction.IfNotSkipped ||
							(action == RollupAction.Incomplete) 
							&& activity.Item.Sequencing.RollupConsiderations.RequiredForIncomplete == RollupConsiderationRestriction.IfNotSkipped)
						{
							if (!(SequencingRulesCheck(activity, RuleAction.Skip) == RuleAction.None))
							{
								retval = false;
							}
						}
					}
				}
			}
		}
		
		return retval;
	}
	
	/// <summary>
	/// Rolls up from the given activity to the root, bottom first. Each ancestor gets measure
	/// rollup (clusters only), then objective rollup by measure, by its own rules or by default
	/// rules, then completion rollup by its rules or default rules. Returns the path, or null or
	/// empty when the activity is unreachable; ExtendedRollup uses it to see which activities are
	/// already covered.
	/// </summary>
	private List<Activity> OverallRollup(Activity activity)
	{
		this.Log(String.Format(CultureInfo.InvariantCulture, "OverallRollup: activity={0}", activity.Item.Id));
		List<Activity> path = FindPath(fRootActivity, activity);
		if (path == null || path.Count == 0)
		{
			return path;
		}
		
		foreach (Activity ancestor in path)
		{
			if (ancestor.Children.Count > 0)
			{
				this.MeasureRollup(ancestor);
				ancestor.FlushObjectiveProgress();
			}
			Objective primaryObjective = null;
			foreach (Objective objective in ancestor.Item.Sequencing.Objectives)
			{
				if (objective.Primary)
				{
					primaryObjective = objective;
					break;
				}
			}

			// Measure-based objectives ignore satisfaction rollup rules entirely.
			if (primaryObjective != null && primaryObjective.SatisfiedByMeasure)
			{
				ObjectiveRollupUsingMeasure(ancestor);
			}
			else
			{
				bool retval = false;
				foreach (RollupRule dummy in ancestor.Item.Sequencing.RollupRules.Rules)
				{
					RollupRule rollupRule = dummy;
					if ((rollupRule.Action == RollupAction.Satisfied) || (rollupRule.Action == RollupAction.NotSatisfied))
					{
						retval = true;
						break;
					}
				}
			
				if (!retval)
				{
					// Default objective rollup is skipped for an active ancestor unless
					// MeasureSatisfactionIfActive is set, leaving its status as it was.
					if ((!ancestor.Active) || (ancestor.Active && ancestor.Item.Sequencing.RollupConsiderations.MeasureSatisfactionIfActive))
					{
						this.DefaultObjectiveRollup(ancestor);
					}
				}
				else
				{
					this.ObjectiveRollupUsingRules(ancestor);
				}
			}
            
			ancestor.FlushObjectiveProgress();

			bool hasRollupRules = false;
			foreach (RollupRule dummy in ancestor.Item.Sequencing.RollupRules.Rules)
			{
				RollupRule rollupRule = dummy;
				if ((rollupRule.Action == RollupAction.Incomplete) || (rollupRule.Action == RollupAction.Completed))
				{
					hasRollupRules = true;
					break;
				}
			}

			if (!hasRollupRules)
			{
				this.DefaultActivityProgressRollup(ancestor);
			}
			else
			{
				this.ActivityProgressRollup(ancestor);
			}
            
		}
		
		return path;
	}
	
	/// <summary>
	/// Built-in rules for an activity without satisfaction rollup rules: NotSatisfied when a
	/// child's conditions "attempted or not satisfied" hold, then Satisfied when its "satisfied"
	/// condition holds, each evaluated over the children with RollupRule's default activity set.
	/// The later Satisfied wins if both pass.
	/// </summary>
	private void DefaultObjectiveRollup(Activity activity)
	{
		ObjectiveProgress objective = activity.GetObjectiveProgress(this, activity.Item.Sequencing.PrimaryObjective);
		if (objective == null || activity.Children.Count == 0)
			return;

		//RU.3.1-1
		RollupRule rule = new RollupRule();
		rule.Conditions.ConditionCombination = RollupConditionCombination.Any;
		rule.Action = RollupAction.NotSatisfied;
		RollupCondition condition = new RollupCondition();
		condition.Condition = RollupConditionCondition.Attempted;
		rule.Conditions.Conditions.Add(condition);
		condition = new RollupCondition();
		condition.Condition = RollupConditionCondition.Satisfied;
		condition.Not = true;
		rule.Conditions.Conditions.Add(condition);

		if (CheckRule(activity, rule, RollupAction.NotSatisfied))
		{
			objective.ObjectiveSatisfiedStatus = SatisfiedStatus.NotStatisfied;
		}

		//RU.3.1.2-1
		rule = new RollupRule();
		rule.Conditions.ConditionCombination = RollupConditionCombination.All;
		rule.Action = RollupAction.Satisfied;
		condition = new RollupCondition();
		condition.Condition = RollupConditionCondition.Satisfied;
		rule.Conditions.Conditions.Add(condition);

		if (CheckRule(activity, rule, RollupAction.Satisfied))
		{
			objective.ObjectiveSatisfiedStatus = SatisfiedStatus.Satisfied;
		}
	}
	
	/// <summary>
	/// Built-in completion rules: Incomplete when a child is "attempted or not completed", then
	/// Completed when its "completed" condition holds; the later Completed wins if both pass.
	/// </summary>
	private void DefaultActivityProgressRollup(Activity activity)
	{
		AttemptProgress attempt = activity.GetAttemptProgress(this);
		if (attempt == null || activity.Children.Count == 0)
			return;

		RollupRule rule = new RollupRule();
		rule.Conditions.ConditionCombination = RollupConditionCombination.Any;
		rule.Action = RollupAction.Incomplete;
		RollupCondition condition = new RollupCondition();
		condition.Condition = RollupConditionCondition.Attempted;
		rule.Conditions.Conditions.Add(condition);
		condition = new RollupCondition();
		condition.Condition = RollupConditionCondition.Completed;
		condition.Not = true;
		rule.Conditions.Conditions.Add(condition);
		
		if (CheckRule(activity, rule, RollupAction.Incomplete))
		{
			attempt.AttemptCompletionStatus = CompletionStatus.Incomplete;
		}

		rule = new RollupRule();
		rule.Conditions.ConditionCombination = RollupConditionCombination.All;
		rule.Action = RollupAction.Completed;
		condition = new RollupCondition();
		condition.Condition = RollupConditionCondition.Completed;
		rule.Conditions.Conditions.Add(condition);
		
	    if (CheckRule(activity, rule, RollupAction.Completed))
	    {
			attempt.AttemptCompletionStatus = CompletionStatus.Completed;
		}
	}
			
	/// <summary>
	/// Evaluates the rule's conditions on every tracked child that CheckChildForRollup admits, then
	/// applies the activity set: All needs no False or Unknown, Any needs one True, None needs no
	/// True or Unknown, and AtLeastCount and AtLeastPercent compare the True count, or its share of
	/// contributing children, with the minimum. Example: 3 True of 4 gives 0.75, which passes a
	/// minimum of 0.75.
	/// </summary>
	private bool CheckRule(Activity activity, RollupRule rule, RollupAction action)
	{
		List<TriState> evaluations = new List<TriState>();
		foreach (Activity child in activity.Children)
		{
			if (child.Item.Sequencing.DeliveryControls.Tracked)
			{
				if (this.CheckChildForRollup(child, action))
				{
					evaluations.Add(this.EvaluateRollupConditions(child, rule.Conditions));
				}
			}
		}
			
		// With no contributing children, All and None pass, Any fails, AtLeastCount passes only
		// for a minimum of 0, and AtLeastPercent computes 0/0 = NaN, which fails any comparison.
		bool retval = false;
		switch (rule.ActivitySet)
		{
			case RollupRuleActivitySet.All:
				if (!evaluations.Contains(TriState.False) && !evaluations.Contains(TriState.Unknown))
				{
					retval = true;
				}
				break;
			case RollupRuleActivitySet.Any:
				if (evaluations.Contains(TriState.True))
				{
					retval = true;
				}
				break;
			case RollupRuleActivitySet.None:
				if (!evaluations.Contains(TriState.True) && !evaluations.Contains(TriState.Unknown))
				{
					retval = true;
				}
				break;
			case RollupRuleActivitySet.AtLeastCount:
				int trueCount = 0;
				foreach (TriState evaluation in evaluations)
				{
					if (evaluation == TriState.True)
						trueCount++;
				}
				if (trueCount >= rule.MinimumCount)
				{
					retval = true;
				}
				break;
			case RollupRuleActivitySet.AtLeastPercent:
				trueCount = 0;
				foreach (TriState evaluation in evaluations)
				{
					if (evaluation == TriState.True)
						trueCount++;
				}
				float percent = (float)trueCount / evaluations.Count;
				if (percent >= rule.MinimumPercent)
				{
					retval = true;
				}
				break;
			}

		return retval;	
	}
	
	/// <summary>
	/// Chooses SelectCount children at random from AllChildren without repeats and rebuilds
	/// Children with them in AllChildren order. Example: AllChildren [A, B, C, D], SelectCount 2,
	/// picks C then A; C is appended, then A is inserted before C because its index is lower,
	/// giving [A, C]. Active or suspended activities keep their selection.
	/// </summary>
	private void SelectChildren(Activity activity)
	{
		if (activity.AllChildren.Count == 0)
		{
			return;
		}

		if (activity.Suspended || activity.Active)
		{
			return;
		}

		// Never keeps the current selection; Once selects only until the first attempt marks
		// progress known, after which Children stay as they are.
		switch (activity.Item.Sequencing.RandomizationControls.SelectionTiming)
		{
			case RandomizationTiming.Never:
				return;
			case RandomizationTiming.Once:
				if (activity.ActivityProgress.ProgressStatus)
				{
					return;
				}
				else
				{
					break;
				}
			case RandomizationTiming.OnEachNewAttempt:
				break;
			default:
				return;
		}

		// A SelectCount of 0 leaves Children unchanged; a positive SelectCount must not exceed
		// AllChildren.Count, since each pick indexes the shrinking candidate list.
		if (activity.Item.Sequencing.RandomizationControls.SelectCount > 0)
		{
			List<Activity> clonedActivityChildren = new List<Activity>();
			clonedActivityChildren.AddRange(activity.AllChildren);
			activity.Children.Clear();

			int i = 0;
			while (i < activity.Item.Sequencing.RandomizationControls.SelectCount)
			{
				Activity interposedChild = clonedActivityChildren[fRandom.Next(
					clonedActivityChildren.Count)];

				clonedActivityChildren.Remove(interposedChild);

				int interposeIndex = activity.AllChildren.IndexOf(interposedChild);

				bool inserted = false;
				for (int j = 0; j < activity.Children.Count; j++)
				{
					if (interposeIndex < activity.AllChildren.IndexOf(activity.Children[j]))
					{
						activity.Children.Insert(j, interposedChild);
						inserted = true;
						break;
					}
				}

				if (!inserted)
				{
					activity.Children.Add(interposedChild);
				}

				i++;
			}
		}
	}
	
	/// <summary>
	/// Shuffles the current Children, which may already be a selected subset, by repeatedly
	/// removing a random element and appending it, so every ordering is equally likely. Timing
	/// checks mirror SelectChildren but use RandomizationTiming, and nothing changes unless
	/// ReorderChildren is set.
	/// </summary>
	private void RandomizeChildren(Activity activity)
	{
		if (activity.AllChildren.Count == 0)
		{
			return;
		}

		if (activity.Suspended || activity.Active)
		{
			return;
		}
        
        switch (activity.Item.Sequencing.RandomizationControls.RandomizationTiming)
        {
        	case RandomizationTiming.Never:
        		return;
        	case RandomizationTiming.Once:
        		if (activity.ActivityProgress.ProgressStatus)
        		{
        			return;
        		}
        		else
        		{
        			break;
        		}
        	case RandomizationTiming.OnEachNewAttempt:
        		break;
        	default:
        		return;
        }

		if (activity.Item.Sequencing.RandomizationControls.ReorderChildren)
		{
			List<Activity> clonedActivityChildren = new List<Activity>();
			clonedActivityChildren.AddRange(activity.Children);
			activity.Children.Clear();
			
			while (clonedActivityChildren.Count > 0)
			{
				Activity activityToAppend = clonedActivityChildren[fRandom.Next(
					clonedActivityChildren.Count)];

				clonedActivityChildren.Remove(activityToAppend);
				activity.Children.Add(activityToAppend);
			}
		}
	}
	
	/// <summary>
	/// Tells whether no usable leaf follows the activity in traversal order; a cluster is never
	/// last. Later siblings are scanned level by level: a visible leaf means not last, a visible
	/// cluster is entered, and a cluster forbidding flow (flow true) or choice (flow false) ends
	/// the scan as last. Visible means CheckActivity does not reject it.
	/// </summary>
	private bool IsLast(Activity activity, bool flow)
	{
		bool retval = true;
		if (activity.Children.Count > 0)
		{
			retval = false;
		}
		else
		{
			Activity ancestor = activity;
			bool entered = false;
			while (ancestor.Parent != null)
			{
				bool endTraversal = true;
				int i = ancestor.Parent.Children.IndexOf(ancestor) + (entered ? 0 : 1);
				entered = false;
				while (i < ancestor.Parent.Children.Count)
				{
					Activity se = ancestor.Parent.Children[i];
					bool visible = !this.CheckActivity(se);
					if (se.Children.Count > 0)
					{
						if (flow && !se.Item.Sequencing.ControlMode.Flow)
						{
							return true;
						}
						if (!flow && !se.Item.Sequencing.ControlMode.Choice)
						{
							return true;
						}

						if (visible)
						{
							ancestor = se.Children[0];
							entered = true;
							endTraversal = false;
							break;
						}
					}
					else
					{
						if (visible)
						{
							return false;
						}
					}
					
					++i;
				}
				
				// endTraversal stays true when no sibling led downward, so the scan climbs one
				// level; otherwise it continues from inside the cluster it entered.
				if (endTraversal)
				{
					ancestor = ancestor.Parent;	
				}
			}
		}
		
		return retval;
	}
	
	/// <summary>
	/// One step of flow traversal. Forward goes to the first child when children are considered,
	/// else to the next sibling, climbing to the parent's next sibling at the end; past the last
	/// usable leaf it ends every attempt below the root and sets endSession. Backward mirrors this,
	/// refuses to move under a forward-only parent, and enters a cluster at its last child, or at
	/// its first child going forward when the cluster is forward-only, reporting that through
	/// newDirection.
	/// </summary>
	private Activity FlowTreeTraversal(Activity activity, TraversalDirection direction, 
	bool considerChildren, TraversalDirection previousDirection, out TraversalDirection newDirection, out bool endSession)
	{
		this.Log(String.Format(CultureInfo.InvariantCulture, "FlowTreeTraversal: activity={0}, direction={1}, considerChildren={2}, previousDirection={3}", activity.Item.Id, direction, considerChildren, previousDirection));
		newDirection = direction;
		endSession = false;
	
		bool reversed = false;
		// A backward move that was turned forward inside a forward-only cluster reaches that
		// cluster's last child, then jumps to its first child and continues backward, which climbs
		// out before the cluster; reversed exempts this step from the forward-only check.
		if (previousDirection == TraversalDirection.Backward
			  && activity == activity.Parent.Children[
			  	activity.Parent.Children.Count-1])
		{
			direction = TraversalDirection.Backward;
			activity = activity.Parent.Children[0];
			reversed = true;
		}
		
		if (direction == TraversalDirection.Forward)
		{
			if (this.IsLast(activity, true)
				|| (activity == fRootActivity && !considerChildren))
			{
				this.TerminateDescendentAttempts(fRootActivity);
				endSession = true;
				return null;
			}
			else if (activity.Children.Count == 0 || !considerChildren)
			{
				// Example: siblings [A, B, C]: from B the result is C; from C the step recurses on
				// the parent without considering children, reaching the parent's next sibling.
				if (activity == activity.Parent.Children[activity.Parent.Children.Count-1])
				{
					return this.FlowTreeTraversal(activity.Parent, TraversalDirection.Forward, false, TraversalDirection.None, out newDirection, out endSession);
				}
				else
				{
					int index = activity.Parent.Children.IndexOf(activity);
					return activity.Parent.Children[index + 1];
				}
			}
			else
			{
				if (activity.Children.Count > 0)
				{
					return activity.Children[0];
				}
				else
				{
					fLastError = "SB.2.1-2";
					return null;
				}
			}
		}
		else if (direction == TraversalDirection.Backward)
		{
			if (activity == fRootActivity || activity.Parent == null)
			{
				fLastError = "SB.2.1-3";
				return null;
			}
			else if (activity.Children.Count == 0 || !considerChildren)
			{
				if (!reversed)
				{
					if (activity.Parent.Item.Sequencing.ControlMode.ForwardOnly)
					{
						fLastError = "SB.2.1-4";
						return null;
					}
				}
            
				if (activity == activity.Parent.Children[0])
				{
					return this.FlowTreeTraversal(activity.Parent, TraversalDirection.Backward, false, TraversalDirection.None, out newDirection, out endSession);
				}
				else
				{
					int index = activity.Parent.Children.IndexOf(activity);
					return activity.Parent.Children[index - 1];
				}
			}
			else
			{
				if (activity.Children.Count > 0)
				{
					if (activity.Item.Sequencing.ControlMode.ForwardOnly)
					{
						newDirection = TraversalDirection.Forward;
						return activity.Children[0];
					}
					else
					{
						newDirection = TraversalDirection.Backward;
						return activity.Children[activity.Children.Count-1];
					}
				}
				else
				{
					fLastError = "SB.2.1-2";
					return null;
				}
			}
		}

		return null;
	}
		
	/// <summary>
	/// Checks the candidate from a tree step and keeps moving until a deliverable leaf is found: a
	/// Skip rule moves past the activity in the same direction, a disabled or limit-exceeded
	/// activity stops with an error, and a cluster is entered. The parent must allow flow. When a
	/// forward-only cluster turns a backward move forward, Backward is passed as previousDirection
	/// so FlowTreeTraversal can turn back at the cluster's end.
	/// </summary>
	private bool FlowActivityTraversal(Activity activity, TraversalDirection direction, TraversalDirection previousDirection, out Activity nextActivity, out bool endSession)
	{
		this.Log(String.Format(CultureInfo.InvariantCulture, "FlowActivityTraversal: activity={0}, direction={1}, previousDirection={2}", activity.Item.Id, direction, previousDirection));
		nextActivity = activity;
		endSession = false;
		
		if (!activity.Parent.Item.Sequencing.ControlMode.Flow)
		{
			fLastError = "SB.2.2-1";
			return false;
		}
		else
		{
			RuleAction action = SequencingRulesCheck(activity, RuleAction.Skip);
			if (!(action == RuleAction.None))
			{	
				// A skipped activity's objective progress is flushed before moving past it.
				activity.FlushObjectiveProgress();

				TraversalDirection newDirection;
				Activity flowActivity = FlowTreeTraversal(activity, direction, false, previousDirection, out newDirection, out endSession);
				if (flowActivity == null)
				{
					return false;
				}
				else if (previousDirection == TraversalDirection.Backward
							&& newDirection == TraversalDirection.Backward)
				{
					return this.FlowActivityTraversal(flowActivity, newDirection, TraversalDirection.None, out nextActivity, out endSession);
				}
				else
				{
					return this.FlowActivityTraversal(flowActivity, direction, previousDirection, out nextActivity, out endSession);
				}
			}
			else
			{
				if (CheckActivity(activity))
				{
					fLastError = "SB.2.2-2";
					return false;
				}
				else
				{
					if (activity.Children.Count > 0)
					{
						TraversalDirection newDirection;
						Activity flowActivity = FlowTreeTraversal(activity, direction, true, TraversalDirection.None, out newDirection, out endSession);
						if (flowActivity == null)
						{
							return false;
						}
						else if (direction == TraversalDirection.Backward
							&& newDirection == TraversalDirection.Forward)
						{
							return FlowActivityTraversal(flowActivity, TraversalDirection.Forward, TraversalDirection.Backward, out nextActivity, out endSession);
						}
						else
						{
							return FlowActivityTraversal(flowActivity, direction, TraversalDirection.None, out nextActivity, out endSession);
						}
					}
					else
					{
						nextActivity = activity;
						return true;
					}
				}
			}
		}
	}

	/// <summary>
	/// Takes one tree step from the activity, then lets FlowActivityTraversal settle on a
	/// deliverable leaf. If the first step finds nothing, nextActivity is the starting activity and
	/// false is returned, with endSession telling whether that was the end of the course.
	/// </summary>
	private bool Flow(Activity activity, TraversalDirection direction, bool considerChildren, out Activity nextActivity, out bool endSession)
	{						
		this.Log(String.Format(CultureInfo.InvariantCulture, "Flow: activity={0}, direction={1}, considerChildren={2}", activity.Item.Id, direction, considerChildren));
		endSession = false;
		nextActivity = null;
		Activity currentActivity = activity;
		
	   	Activity next = FlowTreeTraversal(currentActivity, direction, considerChildren, TraversalDirection.None, out direction, out endSession);
		if (next == null)
		{
	   		nextActivity = currentActivity;
	   		return false;
	   	}
	    
	   	currentActivity = next;
	    
	   	return FlowActivityTraversal(currentActivity, direction, TraversalDirection.None, out nextActivity, out endSession);
   }

	/// <summary>
	/// Per-activity test used while walking toward a chosen target: forward is blocked by a firing
	/// StopForwardTraversal rule, backward by a forward-only parent or a missing parent, and None
	/// is always refused.
	/// </summary>
	private bool ChoiceActivityTraversal(Activity activity, TraversalDirection direction)
	{
		this.Log(String.Format(CultureInfo.InvariantCulture, "ChoiceActivityTraversal: activity={0}, direction={1}", activity.Item.Id, direction));
		if (direction == TraversalDirection.Forward)
		{
			RuleAction action = SequencingRulesCheck(activity, RuleAction.StopForwardTraversal);
			if (!(action == RuleAction.None))
			{
				fLastError = "SB.2.4-1";
				return false;
			}
			
			return true;
		}
		else if (direction == TraversalDirection.Backward)
		{
			if (activity.Parent != null)
			{
				if (activity.Parent.Item.Sequencing.ControlMode.ForwardOnly)
				{
					fLastError = "SB.2.4-2";
					return false;
				}
			}
			else
			{
				fLastError = "SB.2.4-3";
				return false;
			}
						
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Valid only with no current activity; initializes the root's objective, attempt and data
	/// state, delivers the root itself when it is the only activity, and otherwise flows forward
	/// into its children.
	/// </summary>
	private bool StartSequencingRequest(out Activity deliveryRequest, out bool endSession)
	{
		this.Log("StartSequencingRequest");
		deliveryRequest = null;
		endSession = false;
		
		//SB.2.5.1
		if (fCurrentActivity != null)
		{
			fLastError = "SB.2.5-1";
			return false;
		}
		else
		{
			//SB.2.5.2
			fRootActivity.InitializeObjectiveProgress(this);
			fRootActivity.InitializeAttemptProgress(this);
			fRootActivity.InitializeData(this);
			
			//SB.2.5.3
			if (fRootActivity.Children.Count == 0)
			{
				deliveryRequest = fRootActivity;
				return true;
			}
			else
			{
				if (!this.Flow(fRootActivity, TraversalDirection.Forward, true, out deliveryRequest, out endSession))
				{
					return false;
				}
			}
		}
		
		return true;
	}
	
	/// <summary>
	/// Delivers the suspended activity directly with no traversal;
	/// ContentDeliveryEnvironmentProcess then clears suspension along its path.
	/// </summary>
	private bool ResumeAllSequencingRequest(out Activity deliveryRequest)
	{
		this.Log("ResumeAllSequencingRequest");
		deliveryRequest = null;
		
		//SB.2.6.1
		if (fCurrentActivity != null)
		{
			fLastError = "SB.2.6-1";
			return false;
		}
		else if (fSuspendedActivity == null)
		{
			fLastError = "SB.2.6-2";
			return false;
		}
		else
		{
			//SB.2.6.2
			deliveryRequest = fSuspendedActivity;
		}
		return true;
	}

	/// <summary>
	/// Requires the parent's Flow mode below the root, then flows forward from the current activity
	/// without entering its children, so a current cluster is stepped over. Running off the end
	/// sets endSession and returns false, which OverallSequencing treats as a session end rather
	/// than a failure.
	/// </summary>
	public bool ContinueSequencingRequest(out Activity deliveryRequest, out bool endSession)
	{
		this.Log("ContinueSequencingRequest");
		deliveryRequest = null;
		endSession = false;
		
		if (fCurrentActivity == null)
		{
			fLastError = "SB.2.7-1";
			return false;
		}
		else
		{
			if (fCurrentActivity != fRootActivity && fCurrentActivity.Parent != null)
			{
				if (!fCurrentActivity.Parent.Item.Sequencing.ControlMode.Flow)
				{
					fLastError = "SB.2.7-2";
					return false;
				}
			}
			
			//SB.2.7.2
			if (!this.Flow(fCurrentActivity, TraversalDirection.Forward, false, out deliveryRequest, out endSession))
			{
				return false;
			}
		}
		
		return true;
	}
	
	/// <summary>
	/// Same as Continue but backward; the flow's endSession is discarded, because moving back from
	/// the first activity fails with an error rather than ending the session.
	/// </summary>
	public bool PreviousSequencingRequest(out Activity deliveryRequest)
	{
		this.Log("PreviousSequencingRequest");
		deliveryRequest = null;
		
		if (fCurrentActivity == null)
		{
			fLastError = "SB.2.8-1";
			return false;
		}
		else
		{
			if (fCurrentActivity != fRootActivity && fCurrentActivity.Parent != null)
			{
				if (!fCurrentActivity.Parent.Item.Sequencing.ControlMode.Flow)
				{
					fLastError = "SB.2.8-2";
					return false;
				}
			}
			
			//SB.2.8.2
			bool endSession;
			if (!this.Flow(fCurrentActivity, TraversalDirection.Backward, false, out deliveryRequest, out endSession))
			{
				return false;
			}
		}
		
		return true;
	}
	
	/// <summary>
	/// Validates a jump to the target and finds what to deliver. Every activity from root to target
	/// must not be hidden from choice, and the target's parent must allow choice. Further
	/// constraints depend on how current and target relate: same activity, siblings, target below
	/// the current activity or no current activity, target above it, or elsewhere; a leaf target is
	/// delivered, a cluster target is entered by forward flow.
	/// </summary>
	private bool ChoiceSequencingRequest(Activity targetActivity, out Activity deliveryRequest)
	{
		this.Log(String.Format(CultureInfo.InvariantCulture, "ChoiceSequencingRequest: targetActivity={0}", (targetActivity == null)?("null"):(targetActivity.Item.Id)));
		deliveryRequest = null;

		if (targetActivity == null)
		{
			fLastError = "SB.2.9-1";
			return false;
		}
		
		List<Activity> fromRootToTarget = FindPath(fRootActivity, targetActivity);
		
		if (fromRootToTarget != null)
		{
			foreach (Activity activity in fromRootToTarget)
			{
				if (activity != fRootActivity && activity.Parent != null)
				{
					if (!activity.Parent.Children.Contains(activity))
					{
						fLastError = "SB.2.9-2";
						return false;
					}
				}

				RuleAction action = SequencingRulesCheck(activity, RuleAction.HiddenFromChoice);
				if (!(action == RuleAction.None))
				{
					fLastError = "SB.2.9-3";
					return false;
				}
			}
		}
		
		if (targetActivity != fRootActivity && targetActivity.Parent != null)
		{
			if (!targetActivity.Parent.Item.Sequencing.ControlMode.Choice)
			{
				fLastError = "SB.2.9-4";
				return false;
			}
		}
		
		Activity commonAncestor = null;
			
		if (fCurrentActivity != null)
		{
			commonAncestor = this.FindCommonAncestor(fCurrentActivity, targetActivity);
		}
		else
		{
			commonAncestor = fRootActivity;
		}
		
		// Only traverse if we're going to a new activity.
		
		if (fCurrentActivity == targetActivity)
		{
			// Deliver contents of current activity.
		}
		
		// Siblings.
		
		else if (fCurrentActivity != null && fCurrentActivity.Parent != null
			&& fCurrentActivity.Parent.Children.Contains(targetActivity))
		{
			// Collects the activities to test by scanning siblings from last to first between the
			// two endpoints: the current activity and those strictly between, not the target.
			// Direction is Forward when the target is met first, i.e. lies after the current one.
			// Example: siblings [A, B, C, D] with current B and target D give Forward and [C, B];
			// current D and target B give Backward and [D, C].
			List<Activity> children = new List<Activity>();
			bool targetFound = false;
			TraversalDirection direction = TraversalDirection.None;
			
			//CS.2.1.3 & CS.2.1.4 - terminate and exit all children.
			
			for (int i = fCurrentActivity.Parent.Children.Count - 1; i >= 0; i--)
			{
				Activity child = fCurrentActivity.Parent.Children[i];
				if ((child == fCurrentActivity) || (child == targetActivity))
				{
					if (child == fCurrentActivity)
					{
						children.Add(child);
					}

					if (targetFound)
					{
						break;
					}

					direction = (child == targetActivity)
						?(TraversalDirection.Forward)
						:(TraversalDirection.Backward);
						
					targetFound = true;
				}
				else
				{
					if (targetFound)
					{
						children.Add(child);
					}
				}
			}

			// This should never happen since target and current is found.
			
			if (children == null || children.Count == 0)
			{
				fLastError = "SB.2.9-5";
				return false;
			}
			
			// For each inbetween activity, go to the next activity.
			
			foreach (Activity activity in children)
			{
				if (!this.ChoiceActivityTraversal(activity, direction))
				{
					return false;
				}
			}
		}
		
		// Common Ancestor
		
		else if (fCurrentActivity == commonAncestor || fCurrentActivity == null)
		{
			// CS.2.2
			List<Activity> toTarget = FindPath(commonAncestor, targetActivity);
			// toTarget is left holding the target's parent up to the common ancestor; the loop
			// walks it top down, testing forward traversal and PreventActivation on each, the
			// common ancestor included for the traversal test.
			if (toTarget != null && toTarget.Count > 0 && toTarget[0] == targetActivity)
			{
				toTarget.RemoveAt(0);
			}
			
			// This should never happen since targetActivity is in tree.

			if (toTarget == null || toTarget.Count == 0)
			{
				fLastError = "SB.2.9-5";
				return false;
			}
			
			// tg.ce check:
			
			if (!targetActivity.Active && targetActivity != commonAncestor && 
				(targetActivity.Item.Sequencing.ConstrainedChoiceConsiderations.PreventActivation))
			{
				fLastError = "SB.2.9-6";
				return false;
			}
			
			// From common ancestor to target.
			
			for (int i = toTarget.Count - 1; i >= 0; i--)
			{
				Activity current = toTarget[i];

				if (!this.ChoiceActivityTraversal(current, TraversalDirection.Forward))
				{
					return false;
				}

				// This is considered 'moving down' the tree - do not need
				// to do this traversal twice as in exit case because the 
				// targetActivity's parent is the common ancestor - same
				// reason why the check is missing in the exit case.

				// step 7.2.3.3
										
				if (!current.Active && (current != commonAncestor) && (current.Item.Sequencing.ConstrainedChoiceConsiderations.PreventActivation))
				{
					fLastError = "SB.2.9-6";
					return false;
				}
			}
		}
		else if (targetActivity == commonAncestor)
		{
			// Going up to an ancestor requires choice exit on every activity between it and the
			// current activity, the current one included.
			List<Activity> current = FindPath(targetActivity, fCurrentActivity);
			if (current == null || current.Count == 0)
			{
				fLastError = "SB.2.9-5";
				return false;
			}

			foreach (Activity activity in current)
			{
				if (activity != commonAncestor)
				{
					if (!activity.Item.Sequencing.ControlMode.ChoiceExit)
					{
						fLastError = "SB.2.9-7";
						return false;
					}
				}
			}
		}
		else
		{	
			// CS.2.1
			List<Activity> toTarget = FindPath(commonAncestor, targetActivity);
			if (toTarget != null && toTarget.Count > 1)
			{
				// Every activity from the current one up to, but excluding, the common ancestor
				// must allow choice exit; the lowest of them that has children and constrains
				// choice is remembered.
				List<Activity> current = FindPath(commonAncestor, fCurrentActivity);
				if (current != null)
				{
					current.Remove(commonAncestor);
				}

				if (current == null || current.Count == 0)
				{
					fLastError = "SB.2.9-5";
					return false;
				}

				Activity constainChoiceActivity = null;
				foreach (Activity activity in current)
				{
					if (!activity.Item.Sequencing.ControlMode.ChoiceExit)
					{
						fLastError = "SB.2.9-7";
						return false;
					}

					// step 7.2.2.1.4

					if (constainChoiceActivity == null)
					{
						if (activity.Children.Count > 0 && activity.Item.Sequencing.ConstrainedChoiceConsiderations.ConstrainChoice)
						{
							constainChoiceActivity = activity;
						}
					}
				}

				// A constraining cluster limits the choice to the activity next to it in the
				// target's direction: the target must be that activity, the cluster itself, or lie
				// inside that activity's subtree.
				if (constainChoiceActivity != null)
				{
					List<Activity> pathToConstrain = FindPath(commonAncestor, constainChoiceActivity);
					TraversalDirection relation = FindRelation(
						constainChoiceActivity, 
						targetActivity,
						pathToConstrain,
						toTarget);

					Activity activityToCheck = ChoiceFlow(constainChoiceActivity, relation);
					List<Activity> pathToCheck = FindPath(activityToCheck, targetActivity);
					if ((pathToCheck == null || pathToCheck.Count == 0) 
						&& (targetActivity != constainChoiceActivity && targetActivity != activityToCheck))
					{
						fLastError = "SB.2.9-8";
						return false;
					}
				}

				// toTarget is recomputed and stripped of the target, leaving the target's parent
				// up to the common ancestor.
				toTarget = FindPath(commonAncestor, targetActivity);
				if (toTarget != null && toTarget.Count > 0 && toTarget[0] == targetActivity)
				{
					toTarget.RemoveAt(0);
				}

				if (toTarget == null || toTarget.Count == 0)
				{
					fLastError = "SB.2.9-5";
					return false;
				}

				if (!targetActivity.Active && targetActivity != commonAncestor && 
					(targetActivity.Item.Sequencing.ConstrainedChoiceConsiderations.PreventActivation))
				{
					fLastError = "SB.2.9-6";
					return false;
				}
			
				// Moving forward also tests forward traversal on each activity along the path;
				// moving backward only tests PreventActivation.
				TraversalDirection direction = FindRelation(fCurrentActivity, targetActivity);
				if (direction == TraversalDirection.Forward)
				{
					foreach (Activity activity in toTarget)
					{
						if (!this.ChoiceActivityTraversal(activity, TraversalDirection.Forward))
						{
							return false;
						}

						// step 7.2.5.2.3
						
						if (!activity.Active && (activity != commonAncestor) && (activity.Item.Sequencing.ConstrainedChoiceConsiderations.PreventActivation))
						{
							fLastError = "SB.2.9-6";
							return false;
						}
					}
				}
				else
				{
					foreach (Activity activity in toTarget)
					{
						// STEPS 2.3.3.1, 2.3.3.3 & 2.3.3.4
						
						if (!activity.Active && (activity != commonAncestor) && (activity.Item.Sequencing.ConstrainedChoiceConsiderations.PreventActivation))
						{
							fLastError = "SB.2.9-6";
							return false;
						}
					}
				}
			}
		}
		
		// Only leaves are delivered; a cluster target is resolved to its first deliverable leaf by
		// flowing forward with children considered.
		if (targetActivity.Children.Count == 0)
		{
			deliveryRequest = targetActivity;
		}
		else
		{
			Activity nextActivity;
			bool endSession;
			if (!this.Flow(targetActivity, TraversalDirection.Forward, true, out nextActivity, out endSession))
			{
				// If the deepest child of the target would terminate the session, the previous
				// attempt for each ancestor is ended and the current activity is set to the target.

				TerminateDescendentAttempts(commonAncestor);
				EndAttempt(commonAncestor);
				SetCurrentActivity(targetActivity);
				fLastError = "SB.2.9-9";
				return false;
			}

			deliveryRequest = nextActivity;
		}

		return true;
	}

	/// <summary>
	/// Convenience overload that computes both paths from the common ancestor.
	/// </summary>
	private TraversalDirection FindRelation(Activity reference, Activity target)
	{
		Activity commonAncestor = FindCommonAncestor(reference, target);
		List<Activity> referencePath = FindPath(commonAncestor, reference);
		List<Activity> targetPath = FindPath(commonAncestor, target);
		
		return FindRelation(reference, target, referencePath, targetPath);
	}

	/// <summary>
	/// Orders target relative to reference. The paths run bottom-up, so the loop walks both from
	/// the common ancestor downward in step; at the first level where they differ, whichever branch
	/// comes first among the shared parent's children decides: reference's branch first gives
	/// Forward, target's gives Backward. A shared node equal to reference gives Forward, equal to
	/// target gives Backward. Example: R with children [A, B], reference A, target B: paths [A, R]
	/// and [B, R] differ below R and A comes first, so Forward.
	/// </summary>
	private TraversalDirection FindRelation(Activity reference, Activity target, List<Activity> referencePath, List<Activity> targetPath)
	{
		// CS.2.2.3
		// CS.2.2.4
		
		TraversalDirection retval = TraversalDirection.None;
		bool stopSearch = false;
		
		for (int i = referencePath.Count - 1, j = targetPath.Count - 1; 
			!stopSearch && i >= 0 && j >= 0; 
			i--, j--)
		{
			if (referencePath[i] != targetPath[j])
			{
				Debug.Assert(i < referencePath.Count - 1 && j < targetPath.Count - 1);
				foreach (Activity activity in referencePath[i+1].Children)
				{
					if (activity == referencePath[i])
					{
						retval = TraversalDirection.Forward;
						stopSearch = true;
						break;
					}
					else if (activity == targetPath[j])
					{
						retval = TraversalDirection.Backward;
						stopSearch = true;
						break;
					}
				}
			}
			else
			{
				if (referencePath[i] == reference)
				{
					retval = TraversalDirection.Forward;
					break;
				}
				else if (referencePath[i] == target)
				{
					retval = TraversalDirection.Backward;
					break;
				}
			}
		}
		
		return retval;
	}

	/// <summary>
	/// Returns the activity next to the given one in the direction, or the activity itself when
	/// there is none, so callers always get a node to test containment against.
	/// </summary>
	private Activity ChoiceFlow(Activity activity, TraversalDirection direction)
	{
		this.Log(String.Format(CultureInfo.InvariantCulture, "ChoiceFlow: activity={0}, direction={1}", activity.Item.Id, direction));
		Activity next = ChoiceFlowTreeTraversal(activity, direction);
		if (next == null)
		{
			return activity;
		}
		else
		{
			return next;
		}
	}
	
	/// <summary>
	/// Sibling-level step for choice constraints: forward takes the next sibling, climbing to the
	/// parent's next sibling at the end, and returns null when IsLast reports nothing usable
	/// follows; backward takes the previous sibling, climbing likewise, and returns null at the
	/// root. It never descends into children.
	/// </summary>
	private Activity ChoiceFlowTreeTraversal(Activity activity, TraversalDirection direction)
	{
		this.Log(String.Format(CultureInfo.InvariantCulture, "ChoiceFlowTreeTraversal: activity={0}, direction={1}", activity.Item.Id, direction));
		if (direction == TraversalDirection.Forward)
		{
			if (this.IsLast(activity, false))
			{
				return null;
			}
			else if (activity.Parent.Children[activity.Parent.Children.Count - 1] == activity)
			{
				return this.ChoiceFlowTreeTraversal(activity.Parent, TraversalDirection.Forward);
			}
			else
			{
				int index = activity.Parent.Children.IndexOf(activity) + 1;
				return activity.Parent.Children[index];
			}
		}
		else if (direction == TraversalDirection.Backward)
		{
			if (activity == fRootActivity || activity.Parent == null)
			{
				return null;
			}
			else if (activity == activity.Parent.Children[0])
			{
				return this.ChoiceFlowTreeTraversal(activity.Parent, TraversalDirection.Backward);
	    	}
			else
			{
				int index = activity.Parent.Children.IndexOf(activity) - 1;
				return activity.Parent.Children[index];
		   	}
		}

		return null;
	}
	
	/// <summary>
	/// Valid only for a current activity that is neither active nor suspended, i.e. whose attempt
	/// has ended; a leaf is delivered again and a cluster is re-entered by forward flow.
	/// </summary>
	private bool RetrySequencingRequest(out Activity deliveryRequest)
	{
		this.Log("RetrySequencingRequest");
		deliveryRequest = null;
		
		if (fCurrentActivity == null)
		{
			fLastError = "SB.2.10-1";
			return false;
		}
		else if (fCurrentActivity.Active || fCurrentActivity.Suspended)
		{
			fLastError = "SB.2.10-2";
			return false;
		}
		else if (fCurrentActivity.Children.Count > 0)
		{
			bool endSession;
			if (!this.Flow(fCurrentActivity, TraversalDirection.Forward, true, out deliveryRequest, out endSession))
			{
				fLastError = "SB.2.10-3";
				return false;
			}
		}
		else
		{
			deliveryRequest = fCurrentActivity;
		}
		
		return true;
	}
	
	/// <summary>
	/// Needs the current attempt already ended; ends the session only when the current activity is
	/// the root, otherwise succeeds with nothing to deliver.
	/// </summary>
	private bool ExitSequencingRequest(out bool endSession)
	{
		this.Log("ExitSequencingRequest");

		//SB.2.11.1
		endSession = false;
		if (fCurrentActivity == null)
		{
			fLastError = "SB.2.11-1";
			return false;			
		}
		else if (fCurrentActivity.Active)
		{
			fLastError = "SB.2.11-2";
			return false;
		}
		else
		{
			if (fCurrentActivity == fRootActivity)
			{
				endSession = true;
			}
		}
		
		return true;
	}

	/// <summary>
	/// Dispatches to the handler for the request; only Choice uses targetActivity, and any other
	/// value, such as Unknown, is an error.
	/// </summary>
	private bool SequencingRequestProcess(SequencingRequest request, Activity targetActivity, out Activity deliveryRequest, out bool endSession)
	{
		this.Log(String.Format(CultureInfo.InvariantCulture, "SequencingRequestProcess: request={0}, targetActivity={1}", request, (targetActivity == null)?("null"):(targetActivity.Item.Id)));
		deliveryRequest = null;
		endSession = false;
			
		switch (request)
		{
			case SequencingRequest.Start:
				if (!StartSequencingRequest(out deliveryRequest, out endSession))
				{
					return false;
				}
				return true;
			
			case SequencingRequest.ResumeAll:
				if (!ResumeAllSequencingRequest(out deliveryRequest))
				{
					return false;
				}
				return true;

			case SequencingRequest.Exit:
				if (!ExitSequencingRequest(out endSession))
				{
					return false;
				}
				return true;

			case SequencingRequest.Retry:
				if (!RetrySequencingRequest(out deliveryRequest))
				{
					return false;
				}
				return true;
			
			case SequencingRequest.Continue:
				if (!ContinueSequencingRequest(out deliveryRequest, out endSession))
				{
					return false;
				}
				return true;

			case SequencingRequest.Previous:
				if (!PreviousSequencingRequest(out deliveryRequest))
				{
					return false;
				}
				return true;
			
			case SequencingRequest.Choice:
				if (!ChoiceSequencingRequest(targetActivity, out deliveryRequest))
				{
					return false;
				}
				return true;
			
			default:
				fLastError = "SB.2.12-1";
				return false;
		}
	}

	/// <summary>
	/// Checks a delivery without changing state: only leaves qualify, the leaf must be reachable
	/// through selected children, and neither it nor any ancestor may be disabled or over its
	/// attempt limit.
	/// </summary>
	private bool DeliveryRequestProcess(Activity request)
	{
		this.Log(String.Format(CultureInfo.InvariantCulture, "DeliveryRequestProcess: request={0}", request.Item.Id));
		if (request.Children.Count > 0)
		{
			fLastError = "DB.1.1-1";
			return false;
		}
		else
		{
			List<Activity> path = FindPath(fRootActivity, request);
			
			if (path == null || path.Count == 0)
			{
				fLastError = "DB.1.1-2";
				return false;
			}
			else
			{
				foreach (Activity ancestor in path)
				{
					if (this.CheckActivity(ancestor))
					{
						fLastError = "DB.1.1-3";
						return false;
					}
				}
			}
		}

		return true;
	}

	/// <summary>
	/// Performs delivery: clears suspension unless resuming the suspended activity, ends attempts
	/// between the current activity and the request, starts or resumes an attempt on every inactive
	/// activity from root down to the request, then makes the request current and hands it to the
	/// player. The current activity must not be active, so termination has to have run first.
	/// </summary>
	private bool ContentDeliveryEnvironmentProcess(Activity request)
	{
		this.LogLite(String.Format(CultureInfo.InvariantCulture, "ContentDeliveryEnvironmentProcess: request={0}", request.Item.Id));
		this.Log(String.Format(CultureInfo.InvariantCulture, "ContentDeliveryEnvironmentProcess: request={0}", request.Item.Id));
		if (fCurrentActivity != null && fCurrentActivity.Active)
		{
			fLastError = "DB.2-1";
			return false;
		}

		//DB.2.2
		if (request != fSuspendedActivity)
		{
			// Skipped when resuming, so the suspended path keeps its flags until the loop below
			// clears them one by one.
			ClearSuspendedActivity(request);
		}
		//DB.2.3
		this.TerminateDescendentAttempts(request);
		
		List<Activity> path = FindPath(fRootActivity, request);
		
		if (path != null)
		{
			// Top-down order, so each parent is activated, selected and randomized before its
			// child on the path.
			for (int i = path.Count - 1; i >= 0; i--)
			{
				//DB.2.4
				Activity activity = path[i];
				// Already active ancestors are left alone. For an inactive one, selection and
				// randomization must run before SetActivityActive, because both return early for
				// active activities.
				if (!activity.Active)
				{
					//DB.2.4.1.1
					bool toSelectRandomize = true;
					if (activity.Item.Sequencing.DeliveryControls.Tracked)
					{
						if (activity.Suspended)
						{
							//DB.2.4.1.1.1
							this.SetActivitySuspended(activity, false);
							// Resuming continues the suspended attempt, so the attempt count is
							// unchanged and children keep their selection and order.
							toSelectRandomize = false;
						}
						else
						{
							//DB.2.4.1.1.1
							activity.ActivityProgress.AttemptCount++;
							if (!fWhatIf && fSavedGlobalObjectives==null)
							{
								OnNewAttempt(activity);
							}

							// The first attempt marks activity progress known, which also stops
							// Once-timed selection and randomization from running again.
							if (activity.ActivityProgress.AttemptCount == 1)
							{
								activity.ActivityProgress.ProgressStatus = true;
							}
							
							//DB.2.4.1.1.2
							activity.InitializeData(this);
							
							//DB.2.4.1.1.3
							activity.InitializeObjectiveProgress(this);
							
							//DB.2.4.1.1.3
							activity.InitializeAttemptProgress(this);
						}
					}

					//DB.2.4.1.2
					activity.UpdateObjectives(this);

					// DB.2.4.1.3							
					if (toSelectRandomize)
					{					
						// DB.2.4.1.3.1
						this.SelectChildren(activity);

						// DB.2.4.1.3.2
						this.RandomizeChildren(activity);
					}	

					//DB.2.4.1.4
					this.SetActivityActive(activity, true);

					//DB.2.4.1.5
					if (activity.Data == null)
					{
						// The data model is created only when missing, so an existing one is kept
						// across attempts.
						activity.Data = new DataModel(activity, this, fPlayer);
					}
				}
			}
		}
		
		//DB.2.5
		SetCurrentActivity(request);
		// The player is told only outside what-if runs, so probing navigation never launches
		// content.
		if (!fWhatIf && fPlayer != null && fSavedGlobalObjectives == null)
		{
			fPlayer.StartActivity(request);
		}
		
		//DB.2.6
		this.SetSuspendedActivity(null);
		
		return true;
	}
	
	/// <summary>
	/// These four setters are the only writes that honour fWhatIf; other changes, such as attempt
	/// counts, happen regardless.
	/// </summary>
	void SetCurrentActivity(Activity activity)
	{
		if (!fWhatIf)
		{
			fCurrentActivity = activity;
		}
	}

	void SetSuspendedActivity(Activity activity)
	{
		if (!fWhatIf)
		{
			fSuspendedActivity = activity;
		}
	}

	void SetActivityActive(Activity activity, bool active)
	{
		if (!fWhatIf)
		{
			activity.Active = active;
		}
	}

	void SetActivitySuspended(Activity activity, bool suspended)
	{
		if (!fWhatIf)
		{
			activity.Suspended = suspended;
		}
	}

	/// <summary>
	/// Clears suspension from the suspended activity up toward its common ancestor with the given
	/// activity. FindPath lists the suspended activity first, so a child is cleared before its
	/// parent is examined, and a parent is cleared only when no child is still suspended. Example:
	/// suspended leaf L under cluster P with no other suspended child clears L, then P; the
	/// suspended pointer is reset either way.
	/// </summary>
	private void ClearSuspendedActivity(Activity activity)
	{
		this.Log(String.Format(CultureInfo.InvariantCulture, "ClearSuspendedActivity: activity={0}", activity.Item.Id));
		if (fSuspendedActivity != null)
		{
			Activity ancestor = this.FindCommonAncestor(activity, fSuspendedActivity);
			List<Activity> ancestors = this.FindPath(ancestor, fSuspendedActivity);
			if (ancestors != null && ancestors.Count > 0)
			{
				foreach (Activity activity2 in ancestors)
				{
					if (activity2.Children.Count == 0)
					{
						SetActivitySuspended(activity2, false);
					}
					else
					{
						bool suspendedChildren = false;
						foreach (Activity child in activity2.Children)
						{
							if (child.Suspended)
							{
								suspendedChildren = true;
								break;
							}
						}
							
						if (!suspendedChildren)
						{
							SetActivitySuspended(activity2, false);
						}
					}
				}
			}
			SetSuspendedActivity(null);
		}
	}
	
	/// <summary>
	/// True when an inactive, unsuspended, tracked activity has used up its attempts: AttemptLimit
	/// above 0, progress known, and AttemptCount &gt;= AttemptLimit. Example: limit 2 with 2
	/// attempts is over the limit, and a limit of 0 never blocks.
	/// </summary>
	private bool LimitConditionsCheck(Activity activity)
	{
		this.Log(String.Format(CultureInfo.InvariantCulture, "LimitConditionsCheck: activity={0}", activity.Item.Id));
		//LC.2.1.1
		if (!activity.Item.Sequencing.DeliveryControls.Tracked)
		{
			return false;
		}
		//LC.2.1.2
		else if (activity.Active || activity.Suspended)
		{
			return false;
		}
		else
		{
			if (activity.Item.Sequencing.LimitConditions.AttemptLimit > 0)
			{
				//LC.2.1.3
				if (activity.ActivityProgress.ProgressStatus && 
					(activity.ActivityProgress.AttemptCount >= activity.Item.Sequencing.LimitConditions.AttemptLimit))
				{
					return true;
				}
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// RuleAction is a bit set, so possibleActions can cover several actions at once, as
	/// AllPostCondition does. The first rule in declaration order whose action overlaps and whose
	/// conditions evaluate True wins, and its action is returned; Unknown never fires a rule.
	/// </summary>
	private RuleAction SequencingRulesCheck(Activity activity, RuleAction possibleActions)
	{
		this.Log(String.Format(CultureInfo.InvariantCulture, "SequencingRulesCheck: activity={0}, possibleActions={1}", activity.Item.Id, possibleActions));
		List<SequencingRule> checkRules = new List<SequencingRule>();
		SequencingRule rule;
		foreach (SequencingRule dummy in activity.Item.Sequencing.Rules)
		{
			rule = dummy;
			if ((rule.Action & possibleActions) != 0)
			{
				checkRules.Add(rule);
			}
		}

		if (checkRules.Count > 0)
		{
			foreach (SequencingRule check in checkRules)
			{
				rule = check;
				if (this.SequencingRuleCheck(activity, rule) == TriState.True)
				{
					return rule.Action;
				}
			}
		}
		
		return RuleAction.None;
	}
	
	/// <summary>
	/// Evaluates each condition against the referenced objective, matched by id ignoring case, or
	/// the primary objective when none is referenced or the id is not found, and folds the results
	/// with And for All or Or for Any. A rule without conditions is Unknown and so never fires.
	/// </summary>
	private TriState SequencingRuleCheck(Activity activity, SequencingRule rule)
	{
		this.Log(String.Format(CultureInfo.InvariantCulture, "SequencingRuleCheck: activity={0}, rule={1}", activity.Item.Id, rule));
		List<TriState> evaluations = new List<TriState>();
		
		foreach (RuleCondition condition in rule.Conditions)
		{
			Objective objective = activity.Item.Sequencing.PrimaryObjective;
			if (!String.IsNullOrEmpty(condition.ReferencedObjective))
			{
				foreach (Objective idx in activity.Item.Sequencing.Objectives)
				{
					if (idx.Id.ToLowerInvariant() == condition.ReferencedObjective.ToLowerInvariant())
					{
						objective = idx;
						break;
					}
				}
			}
			
			ObjectiveProgress objectiveProgress = activity.GetObjectiveProgress(this, objective);
			AttemptProgress attemptProgress = activity.GetAttemptProgress(this);
			TriState evaluation = TriState.Unknown;
			
			switch (condition.Condition)
			{
				/*
				RC.1.1.1.1
				tg.Satisfied is defined in cmi.objectives
				*/
				case ActualRuleCondition.Satisfied:
					//RC.1.1.1.2
					if (objectiveProgress == null && activity.Item.Sequencing.DeliveryControls.Tracked)
					{
						// With no local progress on a tracked activity, the status comes from the
						// first mapped global objective that grants a read; the break after it
						// ends the map loop.
						foreach (MapInfo mapInfo in objective.MapInfos)
						{
							//RC.1.1.1.2.3
							/*
							In this sequencing algorithm, global objectives for SCOs within the package
							are treated as uninitialized when the attempt starts, and then a read-only 
							copy of the global objectives for other packages is obtained once at the
							beginning of package delivery.
							
							SCOs that access uninitialized global objective contribute unknown to rules
							evaluation.
							
							After rollup, Content Delivery Environment process will update the cmi.suspend_data
							of all active descendents with appropriate values.
							*/
							if (objective.SatisfiedByMeasure && mapInfo.ReadNormalizedMeasure)
							{
								//RC.1.1.1.2.3.2
								GlobalObjectiveProgress tracking = GlobalObjectiveProgress.FindGlobalObjective(mapInfo, this);
								// A NaN measure stands for unknown. Satisfaction here needs the
								// measure strictly above MinNormalizedMeasure, so 0.6 against 0.6
								// is False.
								if (float.IsNaN(tracking.NormalizedMeasure))
								{
									evaluation = TriState.Unknown;
								}
								else
								{
									evaluation = ((tracking.NormalizedMeasure > objective.MinNormalizedMeasure) ? (TriState.True) : (TriState.False));
								}
								
								break;
							}
							//RC.1.1.1.2.4
							else if (mapInfo.ReadSatisfiedStatus)
							{
								//RC.1.1.1.2.4.2
								GlobalObjectiveProgress tracking = GlobalObjectiveProgress.FindGlobalObjective(mapInfo, this);
								switch(tracking.Satisfied)
								{
									//RC.1.1.1.2.4.2.1
									case SatisfiedStatus.Unknown:
										evaluation = TriState.Unknown;
										break;
									//RC.1.1.1.2.4.2.2
									case SatisfiedStatus.Satisfied:
										evaluation = TriState.True;
										break;
									//RC.1.1.1.2.4.2.3
									case SatisfiedStatus.NotStatisfied:
										evaluation = TriState.False;
										break;
								}								
								break;
							}
						}
					}
					//RC.1.1.1.3
					else if (objectiveProgress != null)
					{
						// Local progress that is not yet known gives Unknown; otherwise only
						// Satisfied counts as True.
						if (!objectiveProgress.ProgressStatus)
							evaluation = TriState.Unknown;
						else
							evaluation = ((objectiveProgress.ObjectiveSatisfiedStatus == SatisfiedStatus.Satisfied) ? (TriState.True) : (TriState.False));
					}
					break;
				
				/*
				RC.1.1.2.1
				tg.ObjectiveStatusKnown is defined in cmi.objectives
				
				Only changed the mapInfo tracking.ProgressStatus to tracking.Satisfied,
				otherwise the same signature as RC.1.1.1.4 Satisfied.
				*/
				case ActualRuleCondition.ObjectiveStatusKnown:
					//RC.1.1.2.2
					if (objectiveProgress == null && activity.Item.Sequencing.DeliveryControls.Tracked)
					{
						// Defaults to False when no map grants a read.
						evaluation = TriState.False;
						foreach (MapInfo mapInfo in objective.MapInfos)
						{
							//RC.1.1.2.2.3
							if (mapInfo.ReadSatisfiedStatus)
							{
								GlobalObjectiveProgress tracking = GlobalObjectiveProgress.FindGlobalObjective(mapInfo, this);
								evaluation = (tracking.Satisfied != SatisfiedStatus.Unknown ? (TriState.True) : (TriState.False));
								break;
							}
						}
					}
					//RC.1.1.2.3
					else if (objectiveProgress != null)
					{
						evaluation = ((objectiveProgress.ProgressStatus) ? (TriState.True) : (TriState.False));
					}
					else
					{
						evaluation = TriState.False;
					}
					break;
				
				/*
				RC.1.1.3.1
				tg.ObjectiveMeasureKnown is defined in cmi.objectives
				*/
				case ActualRuleCondition.ObjectiveMeasureKnown:
					//RC.1.1.3.2
					if (objectiveProgress == null && activity.Item.Sequencing.DeliveryControls.Tracked)
					{
						evaluation = TriState.False;
						foreach (MapInfo mapInfo in objective.MapInfos)
						{
							//RC.1.1.3.2.2
							if (mapInfo.ReadNormalizedMeasure)
							{
								GlobalObjectiveProgress tracking = GlobalObjectiveProgress.FindGlobalObjective(mapInfo, this);
								evaluation = (!float.IsNaN(tracking.NormalizedMeasure) ? (TriState.True) : (TriState.False));
								break;
							}
						}
					}
					//RC.1.1.3.3
					else if (objectiveProgress != null)
					{
						evaluation = ((objectiveProgress.MeasureStatus) ? (TriState.True) : (TriState.False));
					}
					else
					{
						evaluation = TriState.False;
					}
					break;
				
				/*
				RC.1.1.4.1
				tg.ObjectiveMeasureGreaterThan is defined in cmi.objectives
				*/
				case ActualRuleCondition.ObjectiveMeasureGreaterThan:
					//RC.1.1.4.2
					if (objectiveProgress == null && activity.Item.Sequencing.DeliveryControls.Tracked)
					{
						foreach (MapInfo mapInfo in objective.MapInfos)
						{
							//RC.1.1.4.2.3
							if (mapInfo.ReadNormalizedMeasure)
							{
								GlobalObjectiveProgress tracking = GlobalObjectiveProgress.FindGlobalObjective(mapInfo, this);
								if (float.IsNaN(tracking.NormalizedMeasure))
								{
									evaluation = TriState.Unknown;
								}
								else
								{
									evaluation = ((tracking.NormalizedMeasure > condition.MeasureThreshold) ? (TriState.True) : (TriState.False));
								}
								
								break;
							}
						}
					}
					//RC.1.1.4.3
					else if (objectiveProgress != null && objectiveProgress.MeasureStatus)
					{
						evaluation = ((objectiveProgress.NormalizedMeasure > condition.MeasureThreshold) ? (TriState.True) : (TriState.False));
					}
					break;
				
				/*
				RC.1.1.5.1
				tg.ObjectiveMeasureLessThan is defined in cmi.objectives
				*/
				case ActualRuleCondition.ObjectiveMeasureLessThan:
					//RC.1.1.5.2
					if (objectiveProgress == null && activity.Item.Sequencing.DeliveryControls.Tracked)
					{
						foreach (MapInfo mapInfo in objective.MapInfos)
						{
							//RC.1.1.5.2.3
							if (mapInfo.ReadNormalizedMeasure)
							{
								GlobalObjectiveProgress tracking = GlobalObjectiveProgress.FindGlobalObjective(mapInfo, this);
								if (float.IsNaN(tracking.NormalizedMeasure))
								{
									evaluation = TriState.Unknown;
								}
								else
								{
									evaluation = ((tracking.NormalizedMeasure < condition.MeasureThreshold) ? (TriState.True) : (TriState.False));
								}
								break;
							}
						}
					}
					//RC.1.1.5.3
					else if (objectiveProgress != null && objectiveProgress.MeasureStatus)
					{
						evaluation = ((objectiveProgress.NormalizedMeasure < condition.MeasureThreshold) ? (TriState.True) : (TriState.False));
					}
					break;
				
				/*
				RC.1.1.6.1
				tg.Completed is defined in cmi.completion_status and adlcp:minProgressMeasure
				attribute of sequencingRules:ruleCondition.
				*/
				case ActualRuleCondition.Completed:
					//RC.1.1.6.2
					if (attemptProgress != null && attemptProgress.ProgressStatus)
					{
						// Reached only when attempt progress is known; otherwise the evaluation
						// stays Unknown.
						evaluation = ((attemptProgress.AttemptCompletionStatus == CompletionStatus.Completed) ? (TriState.True) : (TriState.False));
					}
					break;
				
				/*
				RC.1.1.7.1
				RC.1.1.7.2
				*/
				case ActualRuleCondition.ActivityProgressKnown:
					//RC.1.1.7.3
					evaluation = ((activity.ActivityProgress.ProgressStatus) ? (TriState.True) : (TriState.False));
					break;
				
				/*
				RC.1.1.8.1
				tg.Attempted is defined below
				*/
				case ActualRuleCondition.Attempted:
					//RC.1.1.8.2
					evaluation = ((activity.ActivityProgress.AttemptCount > 0) ? (TriState.True) : (TriState.False));
					break;
				
				/*
				RC.1.1.9.1
				adlseq:limitConditions is defined in adlseq:limitConditions
				*/
				case ActualRuleCondition.AttemptLimitExceeded:
					//RC.1.1.9.2
					evaluation = ((activity.Item.Sequencing.LimitConditions.AttemptLimit > 0 && activity.ActivityProgress.AttemptCount >= activity.Item.Sequencing.LimitConditions.AttemptLimit) ? (TriState.True) : (TriState.False));
					break;
				
				/*
				RC.1.1.10.1
				adlseq:limitConditions is defined in adlseq:limitConditions
				*/
				case ActualRuleCondition.TimeLimitExceeded:
					//RC.1.1.10.2
					if (attemptProgress != null)
					{
						evaluation = ((attemptProgress.AbsoluteDuration >= activity.Item.Sequencing.LimitConditions.AttemptAbsoluteDurationLimit) ? (TriState.True) : (TriState.False));
					}
					break;
				
				/*
				RC.1.1.11.1
				RC.1.1.11.2
				*/
				case ActualRuleCondition.Always:
					evaluation = TriState.True;
					break;
			}
			
			//RC.1.1.12
			if (condition.Not)
			{
				evaluation = this.Not(evaluation);
			}

			evaluations.Add(evaluation);
		}

		if (evaluations.Count == 0)
		{
			return TriState.Unknown;
		}
		
		TriState retval = evaluations[0];
		// Later evaluations are passed first to And and Or; both are symmetric, so the order does
		// not change the result.
		for (int i = 1; i < evaluations.Count; i++)
		{
			if (rule.ConditionCombination == ConditionCombination.All)
			{
				retval = this.And(evaluations[i], retval);
			}
			if (rule.ConditionCombination == ConditionCombination.Any)
			{
				retval = this.Or(evaluations[i], retval);
			}
		}
		
		return retval;
	}
	
	/* In the huge void of commenting, this section is completely undocumented.  For good luck, I'm
	going to put a one paragraph description here.

	'Terminate other attempts by descendent of the common ancestor of the current activity and the
	specified activity', implemented differently than name of function.  The spec's text in section
	3.8.2.1.6 describes the process to end all attempts less than a given activity and greater than the
	current activity, with the common ancestor of both being the given activity.  In SB.2.9.7.3, this
	process is described as 'terminate other attempts by descendent of the common ancestor of the current
	activity and the specified activity'.  The spec's text for 3.8.2.1.6 is difficult to translate into an
	algorithm so I will note the implementation's differences to determine the text's meaning to have a
	clear statement of equivalence with 'terminate other attempts by descendent of the common ancestor of
	the current activity and the specified activity'.  Assume the numbers in parenthesis denote the section
	of the spec they can be found in.  The text of 3.8.2.1.6 transalates into the implementation as the following:
	(begin with 3.8.2.1.6.)*For each activity, visited, terminate all attempts (3.8.2.1.5) unless the activity
	is the target activity or the target activity's  ancestor in the activity path of the current activity
	((begin with 3.8.2.1.5)if the activity is active (there is always an active activity between the current 
	activity and the common ancestor, so that case will never show this behavior) then end the attempt 
	(begin with 3.8.2.1.4)*Terminate any descendent activity attempts of the view (3.8.2.1.3)  (this does 
	nothing since), when ending an attempt, any descendent activities are suspended also (3.8.2.1.4.1).  
	Continuing with the text of 3.8.2.1.4, after that, (using the fact that the current activity is active)
	they set the current activity as the parent of the activity being terminated (3.8.2.1.4.3), update 
	objectives (3.8.2.1.4.4) and .5, then set the activity to not active (3.8.2.1.4.6) (so only the next
	iteration through the loop will not end the attempt if it is the target activity or the root activity's
	parent - even if the activity is the root activity, the current activity was not updated and
	the next iteration will have to deal with the target activity's ancestor, so it's just
	the target activity that has to worry about not terminating).  Also, the current activity will be
	the target activity's parent once the actual target activity is reached.

	It's straightforward to show that performing the actions described in 3.8.2.6 will have the same
	effect as the actions described by SB.2.9.7.3 because the only difference in implementation is
	less activity termination in 3.8.2.6 but that is accounted for by the current activity being
	updated while terminating activities.

	In SB.2.9.7.10.3 not targetActivity's parent (as in the code), but a parentActivity isn't coded 
	directly in the spec -- it is assumed to be the current activity's ancestor in the activity path 
	of current activity.  If you're wondering why I wrote up all this commentary, it's because this
	isn't explained thronewhere in the spec, so I might as well.
				*/
	private void TerminateDescendentAttempts(Activity activity)
	{
		this.Log(String.Format(CultureInfo.InvariantCulture, "CultureInfo.InvariantCulture, TerminateDescendentAttempts: activity={0}", activity.Item.Id));
		
		// Without a current activity nothing happens. Otherwise every attempt strictly between the
		// current activity and its common ancestor with the given activity is ended, bottom-up,
		// excluding both ends. Example: R > A > B > C with C current and activity A gives path [C,
		// B, A], trimmed to [B], so only B's attempt ends.
		if (fCurrentActivity == null) return;

		Activity commonAncestor = FindCommonAncestor(fCurrentActivity, activity);
		List<Activity> ancestors = FindPath(commonAncestor, fCurrentActivity);
		if (ancestors != null)
		{
			if (ancestors.Count > 0 && ancestors[0] == fCurrentActivity)
			{
				ancestors.RemoveAt(0);
			}

			if (ancestors.Count > 0 && ancestors[ancestors.Count - 1] == commonAncestor)
			{
				ancestors.RemoveAt(ancestors.Count - 1);
			}
			
			if (ancestors.Count > 0)
			{
				foreach (Activity ancestor in ancestors)
				{
					EndAttempt(ancestor);
				}
			}
		}
	}

	private void EndAttempt(Activity activity)
	{
		this.Log(String.Format(CultureInfo.InvariantCulture, "EndAttempt: activity={0}", activity.Item.Id));
		// Closes an activity's attempt and rolls up. A tracked leaf pulls in its run-time data
		// and, unless suspended, has completion and primary satisfaction defaulted to true when
		// content does not set them and their progress is unknown or not dirty. A cluster is
		// suspended exactly when some child is suspended. Rollup runs while the activity is still
		// marked active; it is marked inactive last.
		if (activity.Children.Count == 0)
		{
			if (activity.Item.Sequencing.DeliveryControls.Tracked)
			{
				activity.UpdateFromData();
				if (!activity.Suspended)
				{
					//COMPLETION STATUS NOT SET BY CONTENT
					if (!activity.Item.Sequencing.DeliveryControls.CompletionSetByContent)
					{
						AttemptProgress attempt = activity.GetAttemptProgress(this);
						if (!attempt.ProgressStatus || !attempt.Dirty)
						{
							attempt.CompletionStatus = true;
						}
					}
					
					//OBJECTIVE STATUS NOT SET BY CONTENT
					if (!activity.Item.Sequencing.DeliveryControls.ObjectiveSetByContent)
					{
						foreach (Objective objective in activity.Item.Sequencing.Objectives)
						{
							if (objective.Primary)
							{
								ObjectiveProgress objectiveProgress = activity.GetObjectiveProgress(this, objective);
								if (objectiveProgress != null && (!objectiveProgress.ProgressStatus || !objectiveProgress.SuccessDirty) && !fWhatIf)
								{
									objectiveProgress.ObjectiveSatisfiedStatus = SatisfiedStatus.Satisfied;
								}
							}
						}
					}
				}
			}
		}
		else
		{
			bool suspendedChildren = false;
			foreach (Activity child in activity.Children)
			{
				if (child.Suspended)
				{
					suspendedChildren = true;
					break;
				}
			}
			
			if (suspendedChildren)
			{
				SetActivitySuspended(activity, true);
			}
			else
			{
				SetActivitySuspended(activity, false);
			}
		}

		activity.FlushObjectiveProgress();
		this.OverallRollup(activity);
		SetActivityActive(activity, false);
	}

	/// <summary>
	/// Public entry point to roll up from one activity; ignored while an extended rollup is already
	/// running.
	/// </summary>
	public void ExtendedRollup(Activity activity)
	{
		if (fInExtendedRollup)
		{
			return;
		}
		
		List<Activity> rollupSet = new List<Activity>();
		rollupSet.Add(activity);
		this.ExtendedRollup(rollupSet);
	}

	/// <summary>
	/// Gathers every activity that reads a global objective the current activity writes, by measure
	/// or by satisfied status, then rolls them up together.
	/// </summary>
	private void ExtendedRollup()
	{
		if (fInExtendedRollup)
		{
			return;
		}
		
		this.Log(String.Format(CultureInfo.InvariantCulture, "ExtendedRollup: fCurrentActivity={0}", (fCurrentActivity==null)?("null"):(fCurrentActivity.Item.Id)));
		if (fCurrentActivity == null)
		{
			return;
		}

		List<Activity> rollupSet = new List<Activity>();
		foreach (Objective objective in fCurrentActivity.Item.Sequencing.Objectives)
		{
			foreach (MapInfo idx in objective.MapInfos)
			{
				if (idx.WriteNormalizedMeasure || idx.WriteSatisfiedStatus)
				{
					FindActivitiesWithGlobalObjective(fRootActivity, idx.TargetObjectiveId, rollupSet);
				}
			}
		}

		this.ExtendedRollup(rollupSet);
	}
	
	/// <summary>
	/// Repeatedly takes the deepest remaining activity, rolls up its whole path to the root, and
	/// drops every activity on that path from the set, so a covered ancestor is not rolled up
	/// again. Example: {B at depth 1, C at depth 2 under B} rolls up C once and removes both. Depth
	/// counts parent links, so the root is 0, and ties keep the first found.
	/// </summary>
	private void ExtendedRollup(List<Activity> rollupSet)
	{
		if (fInExtendedRollup)
		{
			return;
		}
		
		fInExtendedRollup = true;
		
		while (rollupSet.Count > 0)
		{
			Activity deepest = null;
			int deepestDepth = 0;

			foreach (Activity activity in rollupSet)
			{
				int activityDepth = 0;
				for (Activity ancestor = activity; ancestor.Parent != null; ancestor = ancestor.Parent)
				{
					activityDepth++;
				}
				
				if (deepest == null || deepestDepth < activityDepth)
				{
					deepest = activity;
					deepestDepth = activityDepth;
				}
			}
		
			// By OverallRollup contract, all valid ancestors are returned
			
			List<Activity> ancestors = OverallRollup(deepest);
			foreach (Activity ancestor in ancestors)
			{
				rollupSet.Remove(ancestor);
			}
		}
		
		fInExtendedRollup = false;
	}
	
	/// <summary>
	/// Pre-order walk over selected children adding each activity with a map that reads the given
	/// target objective, compared with GlobalObjectiveProgress.AreIdsEqual; an activity already in
	/// the set is not added twice, but its children are still searched.
	/// </summary>
	private void FindActivitiesWithGlobalObjective(Activity node, Uri objectiveId, List<Activity> rollupSet)
	{
		if (!rollupSet.Contains(node))
		{
			bool found = false;

			foreach (Objective objective in node.Item.Sequencing.Objectives)
			{
				if (found)
				{
					break;
				}

				foreach (MapInfo mapInfo in objective.MapInfos)
				{
					if (GlobalObjectiveProgress.AreIdsEqual(mapInfo.TargetObjectiveId, objectiveId)
						&& (mapInfo.ReadNormalizedMeasure || mapInfo.ReadSatisfiedStatus))
					{
						rollupSet.Add(node);
						found = true;
						break;
					}
				}
			}
		}
		foreach (Activity child in node.Children)
		{
			FindActivitiesWithGlobalObjective(child, objectiveId, rollupSet);
		}
	}

	/// <summary>
	/// True means the activity cannot be used: a Disabled rule fires or its attempt limit is used
	/// up.
	/// </summary>
	private bool CheckActivity(Activity activity)
	{
		this.Log(String.Format(CultureInfo.InvariantCulture, "CheckActivity: activity={0}", activity.Item.Id));
		//CH.2.1
		RuleAction action = SequencingRulesCheck(activity, RuleAction.Disabled);
		if (!(action == RuleAction.None))
		{
			return true;
		} 
		//CH.2.2
		else if (LimitConditionsCheck(activity))
		{
			return true;
		}

		return false;
	}
}

}
