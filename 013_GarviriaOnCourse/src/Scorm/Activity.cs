/*
 * Models one node of a lesson's activity tree: its content data model, per-objective and
 * per-attempt progress, activity progress, and links to its parent and children. Every lock in a
 * tree goes to the root: ActivityLock climbs to the root and waits on the root's Mutex, so any
 * access anywhere serializes against the whole tree. Because a Mutex is re-entrant for its owning
 * thread, nested locked calls such as recursion into children or parents do not deadlock. The
 * sequencer creates progress top-down through the Initialize methods, and SetCurrentDataValid
 * walks bottom-up to the root. Save writes a flat, depth-first run of activity elements, and Load
 * reads back one element at a time, matching it by item id.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Xml;

namespace Garviria.OnCourse.Scorm
{
	/// <summary>
	/// An activity as defined by SCORM.
	/// </summary>
	[System.Diagnostics.DebuggerDisplay("Item = {Item.Id}")]
	public class Activity : ICloneable
	{
		#region Private Data
		/// <summary>
		/// Bits OR-ed into the saved "flags" attribute, which is written as lowercase hex; for
		/// example, an active and suspended activity gives 0x02 | 0x04 = 6, written "6".
		/// </summary>
		private const int FLAG_NOT_AVAILABLE = 0x01;
		private const int FLAG_ACTIVE = 0x02;
		private const int FLAG_SUSPENDED = 0x04;
		private const int FLAG_PROGRESS_STATUS = 0x08;

		private Guid fGuid = Guid.NewGuid();
		private bool fActive = false;
		private bool fSuspended = false;
		private Item fItem = null;
		private DataModel fData = null;
		/// <summary>
		/// Filled lazily, once, from the item's sequencing objectives, and only while the list is
		/// still empty.
		/// </summary>
		private List<ObjectiveProgress> fObjectives = new List<ObjectiveProgress>();
		private AttemptProgress fAttemptProgress = null;
		private ActivityProgress fActivityProgress = null;
		private Activity fParent = null;
		/// <summary>
		/// Every child, including removed ones, so Save can still record those children with
		/// FLAG_NOT_AVAILABLE.
		/// </summary>
		private List<Activity> fAllChildren = new List<Activity>();
		/// <summary>
		/// The children still offered, always a subset of fAllChildren; Load removes entries from
		/// here and never from fAllChildren.
		/// </summary>
		private List<Activity> fAvailableChildren = new List<Activity>();
		/// <summary>
		/// ActivityLock only ever waits on the root's instance, so a child's mutex stays idle
		/// unless Lock is called on that child directly.
		/// </summary>
		private Mutex fLock = new Mutex();
		#endregion

		#region Constructor
		/// <summary>
		/// Initializes a new instance of the Activity class.
		/// </summary>
		/// <param name="item"></param>
		/// <param name="parent"></param>
		public Activity(Item item, Activity parent)
		{
			fItem = item;
			fParent = parent;
			// Activity progress always exists; data, attempt progress and objectives are created
			// on first use by the Initialize, Get and Load methods.
			fActivityProgress = new ActivityProgress(this);
		}
		#endregion

		#region Public Methods

		/// <summary>
		/// Returns the root activity for this activity
		/// </summary>
		/// <returns></returns>
		public Activity GetRoot()
		{
			// Follows parent links until one is null, so the parent chain must have no cycle or
			// this loop never ends.
			Activity activity = this;
			while (activity.fParent != null)
			{
				activity = activity.fParent;
			}
			return activity;
		}

		/// <summary>
		/// Locks access to this activity and any of its children
		/// </summary>
		public void Lock()
		{
			// Blocks until the mutex is free or already owned by this thread; each wait needs a
			// matching Unlock on the same thread.
			fLock.WaitOne();
		}

		/// <summary>
		/// Unlocks access to this activity and any of its children
		/// </summary>
		public void Unlock()
		{
			fLock.ReleaseMutex();
		}

		/// <summary>
		/// Locks access to the root activity
		/// </summary>
		public void LockRoot()
		{
			// Does the same as ActivityLock but without a disposable guard, so the caller must
			// pair it with UnlockRoot.
			Activity root = GetRoot();
			root.Lock();
		}

		/// <summary>
		/// Unlocks access to the root activity
		/// </summary>
		public void UnlockRoot()
		{
			Activity root = GetRoot();
			root.Unlock();
		}

		/// <summary>
		/// Called when comparing this scorm activity instance to another.  We consider 
		/// instances equal if they are the same type and point to the same Ark Item
		/// </summary>
		/// <param name="obj">Instance to compare to</param>
		/// <returns>True if they are equal</returns>
		public override bool Equals(Object obj)
		{
			// Reference equality first, then equality by item id, so an activity and its clone
			// compare equal.
			bool equal = base.Equals(obj);
			if (!equal && obj is Activity)
			{
				if ( fItem.Id == (obj as Activity).Item.Id )
				{
					equal = true;
				}
			}
			return equal;
		}

		/// <summary>
		/// Returns the object's HashCode
		/// </summary>
		/// <returns>The object's HashCode</returns>
		public override int GetHashCode()
		{
			// Uses the same item id as Equals, which keeps equal activities in the same hash
			// bucket.
			return Item.Id.GetHashCode();
		}

		/// <summary>
		/// Overrides the == operator comparing if two Activity objects are equal
		/// </summary>
		/// <param name="activity1"></param>
		/// <param name="activity2"></param>
		/// <returns>returns if eqaul or not equal</returns>
		public static Boolean operator == (Activity activity1, Activity activity2)
		{
			// The casts to object stop this operator from calling itself, and they make two nulls
			// equal.
			if ((object)activity1 == (object)activity2)
				return true;

			// A null left side with a non-null right side is unequal; a null right side goes
			// through Equals, where the is-check fails and the result is false.
			if ((object)activity1 == null)
				return false;

			return activity1.Equals(activity2);
		}


		/// <summary>
		/// Overrides the != operator comparing if two Activity objects are equal
		/// </summary>
		/// <param name="activity1"></param>
		/// <param name="activity2"></param>
		/// <returns>returns if eqaul or not equal</returns>
		public static Boolean operator != (Activity activity1, Activity activity2)
		{
			return !(activity1 == activity2);
		}

		#endregion

		#region ICloneable Members

		/// <summary>
		/// Clones this activity
		/// </summary>
		/// <returns>object</returns>
		public object Clone()
		{
			// Holds the source tree's root lock for the whole copy; the recursive child clones
			// re-enter the same mutex.
			using (new ActivityLock(this))
			{
				// Clone myself
				Activity target = new Activity(fItem, null);
				target.fActive = fActive;
				target.fSuspended = fSuspended;
				if (fData != null)
				{
					target.fData = fData.Clone() as DataModel;
					// The cloned model and progress objects are pointed back at the new activity
					// and its own data, not at the source.
					target.fData.fActivity = target;
				}
				target.fObjectives.Clear();
				foreach (ObjectiveProgress objective in fObjectives)
				{
					ObjectiveProgress clonedObjective = objective.Clone() as ObjectiveProgress;
					clonedObjective.fActivity = target;
					clonedObjective.fData = target.Data;
					target.fObjectives.Add(clonedObjective);
				}
				if (fAttemptProgress != null)
				{
					target.fAttemptProgress = fAttemptProgress.Clone() as AttemptProgress;
					target.fAttemptProgress.fActivity = target;
					target.fAttemptProgress.fData = target.fData;
				}
				// Replaces the ActivityProgress that the constructor just created for the target.
				target.fActivityProgress = fActivityProgress.Clone() as ActivityProgress;
				target.fActivityProgress.fActivity = target;

				// Clone my children
				target.fAllChildren.Clear();
				target.fAvailableChildren.Clear();
				// Each child is cloned with a null parent, so while it is being built its own lock
				// covers only itself; the parent link is set afterwards.
				foreach (Activity cloneChild in fAllChildren)
				{
					Activity newChild = cloneChild.Clone() as Activity;
					newChild.fParent = target;
					target.fAllChildren.Add(newChild);
				}
				// Maps each available child to its clone by item id, so the available list holds
				// references into the cloned fAllChildren; for example, children A, B and C with B
				// removed give clones A', B', C' and an available list of A' and C'.
				foreach (Activity cloneChild in fAvailableChildren)
				{
					foreach (Activity newChild in target.fAllChildren)
					{
						if (cloneChild.Item.Id == newChild.Item.Id)
						{
							target.fAvailableChildren.Add(newChild);
							break;
						}
					}
				}

				// Done
				return target;
			}
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Is this activity active?
		/// </summary>
		public bool Active
		{
			// Each accessor takes the root lock, so reads and writes serialize with every other
			// locked operation in the tree.
			get { using (new ActivityLock(this)) { return fActive; } }
			set { using (new ActivityLock(this)) { fActive = value; } }
		}

		/// <summary>
		/// Is this activity suspended?
		/// </summary>
		public bool Suspended
		{
			get { using (new ActivityLock(this)) { return fSuspended; } }
			set { using (new ActivityLock(this)) { fSuspended = value; } }
		}

		/// <summary>
		/// Ark item (lesson) for this activity
		/// </summary>
		public Item Item
		{
			get { using (new ActivityLock(this)) { return fItem; } }
			set { using (new ActivityLock(this)) { fItem = value; } }
		}

		/// <summary>
		/// Data for this activity
		/// </summary>
		public DataModel Data
		{
			get { using (new ActivityLock(this)) { return fData; } }
			set { using (new ActivityLock(this)) { fData = value; } }
		}

		/// <summary>
		/// Our parent activity
		/// </summary>
		public Activity Parent
		{
			get { using (new ActivityLock(this)) { return fParent; } }
			set { using (new ActivityLock(this)) { fParent = value; } }
		}
		
		/// <summary>
		/// Our children activities
		/// </summary>
		public List<Activity> Children
		{
			// Returns the live list without locking; a Remove through it changes which children
			// the Initialize methods visit and which Save treats as removed.
			get { return fAvailableChildren; }
		}

		/// <summary>
		/// All the children - including the ones marked as not available
		/// </summary>
		public List<Activity> AllChildren
		{
			get { return fAllChildren; }
		}

		/// <summary>
		/// Progress info for the activity
		/// </summary>
		public ActivityProgress ActivityProgress
		{
			get { return fActivityProgress; }
		}

		/// <summary>
		/// Progress info for the current attempt at this activity
		/// </summary>
		public AttemptProgress AttemptProgress
		{
			get { return fAttemptProgress; }
		}

		/// <summary>
		/// Progress info for the objectives
		/// </summary>
		public ObjectiveProgress[] ObjectivesProgress
		{
			// Copies the list to an array under the lock, so callers may iterate it without
			// holding the lock.
			get { using (new ActivityLock(this)) { return fObjectives.ToArray(); } }
		}

		#endregion

		#region Methods used internally by the sequencer
		/// <summary>
		/// Called internally by the sequencer, initializes an Activity objective progress information
		/// if needed
		/// </summary>
		/// <param name="sequencer"></param>
		public void InitializeObjectiveProgress(Sequence sequencer)
		{
			using (new ActivityLock(this))
			{
				// Create the Data if needed
				if (fData == null)
					fData = new DataModel(this, sequencer, sequencer.Player);

				// Create the objective progress if needed
				if (fObjectives.Count == 0)
				{
					// Objectives are built only when the list is empty, so calling this again
					// keeps the existing progress objects.
					foreach (Objective objective in fItem.Sequencing.Objectives)
					{
						fObjectives.Add(new ObjectiveProgress(this, objective, fData, sequencer));
					}
				}
				// Mark all the global objectives with temporary data
				foreach (ObjectiveProgress info in fObjectives)
				{
					// Marks every objective as holding stale data until SetCurrentDataValid sets
					// it back to true.
					info.CurrentDataValid = false;
				}

				// Do my children
				foreach (Activity child in Children)
				{
					child.InitializeObjectiveProgress(sequencer);
				}
			}
		}

		/// <summary>
		/// Called internally by the sequencer, initializes an Activity attempt progress information
		/// if needed
		/// </summary>
		/// <param name="sequencer"></param>
		public void InitializeAttemptProgress(Sequence sequencer)
		{
			using (new ActivityLock(this))
			{
				// Create the Data if needed
				if (fData == null)
					fData = new DataModel(this, sequencer, sequencer.Player);

				// Create the attempt progress if needed
				if( fAttemptProgress == null)
					fAttemptProgress = new AttemptProgress(this, sequencer);
				// Flags the attempt data as not current; UpdateObjectives later sets it back to
				// true through SetCurrentDataValid.
				fAttemptProgress.CurrentDataValid = false;

				// Do my children
				foreach (Activity child in Children)
				{
					child.InitializeAttemptProgress(sequencer);
				}
			}
		}

		/// <summary>
		/// Initializes the activities data model
		/// </summary>
		/// <param name="sequencer"></param>
		public void InitializeData(Sequence sequencer)
		{
			using (new ActivityLock(this))
			{
				// Create the Data if needed
				if (fData == null)
					fData = new DataModel(this, sequencer, sequencer.Player);

				// Reset the data unless this is a resume or ab-initio run
				string entry = fData.InternalGetValue("cmi.entry");
				// Any entry value other than these two resets the data; for example, an empty
				// entry resets it.
				if (entry != "resume" && entry != "ab-initio")
					fData.Reset();
			}
		}

		/// <summary>
		/// Updates global objectives for this activity
		/// </summary>
		/// <param name="sequencer"></param>
		public void UpdateObjectives(Sequence sequencer)
		{
			using (new ActivityLock(this))
			{
				// Read any global status that might exist
				// and update any local status to reflect that
				foreach (ObjectiveProgress info in fObjectives)
				{
					info.ReadGlobalValues();
					info.UpdateFromData();
				}

				// Update current data validity
				SetCurrentDataValid(sequencer);
			}
		}

		/// <summary>
		/// Updates progress from data set by the content
		/// </summary>
		public void UpdateFromData()
		{
			using (new ActivityLock(this))
			{
				// First update the progress information
				fAttemptProgress.UpdateFromData();

				// Now update the objectives
				foreach (ObjectiveProgress info in fObjectives)
				{
					info.UpdateFromData();
				}
			}
		}

		/// <summary>
		/// Marks this activity and every ancestor as current, creating any missing data, attempt
		/// progress or objectives on the way; each step up re-enters the same root mutex.
		/// </summary>
		private void SetCurrentDataValid(Sequence sequencer)
		{
			using (new ActivityLock(this))
			{
				// Create the Data if needed
				if (fData == null)
					fData = new DataModel(this, sequencer, sequencer.Player);

				// Create the attempt progress if needed
				if (fAttemptProgress == null)
					fAttemptProgress = new AttemptProgress(this, sequencer);
				fAttemptProgress.CurrentDataValid = true;
				// Clearing Dirty here means NeedsSave on the attempt reflects only changes made
				// after this point.
				fAttemptProgress.Dirty = false;

				// Create the objective progress if needed
				if (fObjectives.Count == 0)
				{
					foreach (Objective objective in fItem.Sequencing.Objectives)
					{
						fObjectives.Add(new ObjectiveProgress(this, objective, fData, sequencer));
					}
				}

				// Mark all the objectives as holding current data
				foreach (ObjectiveProgress info in fObjectives)
				{
					info.CurrentDataValid = true;
				}

				// Do my parent
				if (fParent != null)
				{
					fParent.SetCurrentDataValid(sequencer);
				}
			}
		}

		#endregion

		#region Methods used by the content API

		/// <summary>
		/// This method called by the content API
		/// It updates all objectives values and flushes them to the persistent data
		/// </summary>
		public void FlushObjectiveProgress()
		{
			using (new ActivityLock(this))
			{
				// Pushes each objective's values to persistent data through
				// ObjectiveProgress.Flush.
				foreach (ObjectiveProgress info in fObjectives)
				{
					info.Flush();
				}
			}
		}

		/// <summary>
		/// Called to get the progress information for a particular SCORM objective
		/// </summary>
		/// <param name="sequencer"></param>
		/// <param name="objective"></param>
		/// <returns></returns>
		public ObjectiveProgress GetObjectiveProgress(Sequence sequencer, Objective objective)
		{
			using (new ActivityLock(this))
			{
				// If we don't have Objective progress yet, initialize them now
				if (fObjectives.Count == 0)
				{
					// Lazily builds objectives for this activity and also for its available
					// children.
					InitializeObjectiveProgress(sequencer);
				}

				// Find the correct Objective
				foreach (ObjectiveProgress info in fObjectives)
				{
					// Matches by reference or by id, so an Objective object from another parse
					// with the same id still finds its progress.
					if( info.Objective == objective || info.Objective.Id == objective.Id)
						return info;
				}

				// Nothing found
				return null;
			}
		}

		/// <summary>
		/// Gives the content the current attempt progress information
		/// If we don't have any, one is created
		/// </summary>
		/// <param name="sequencer"></param>
		/// <returns>AttemptProgress</returns>
		public AttemptProgress GetAttemptProgress(Sequence sequencer)
		{
			using (new ActivityLock(this))
			{
				// If we don't have the attempt progress yet, initialize now
				if (fAttemptProgress == null)
				{
					// Creates attempt progress for this activity and all of its available
					// children.
					InitializeAttemptProgress(sequencer);
				}

				// Return the attempt progress
				return fAttemptProgress;
			}
		}

		#endregion

		#region Saving & Loading
		/// <summary>
		/// Called to save the sequencing progress to a file
		/// </summary>
		/// <param name="writer"></param>
		public void Save(XmlTextWriter writer)
		{
			using (new ActivityLock(this))
			{
				// Don't save it if we are a child that has been removed
				bool isRemoved = (fParent != null && fParent.Children.Contains(this) == false);

				// See if we have any dirty objectives
				bool outcomeDirty = false;
				foreach (ObjectiveProgress progress in fObjectives)
				{
					if (progress.NeedsSave())
						outcomeDirty = true;
				}

				// We need to save our activity progress if we are suspended, active or have removed this child Activity
				// or have a progress status flag set or outcome is dirty
				if (fActivityProgress.ProgressStatus || (fAttemptProgress != null && fAttemptProgress.NeedsSave()) ||
					(fSuspended && fData != null) || outcomeDirty || isRemoved || fActive || fSuspended)
				{
					// An activity with nothing to record writes no element at all, but its
					// children are still visited below.
					writer.WriteStartElement("activity");
					writer.WriteAttributeString("id", fItem.Id);

					// Add flags as needed
					int flags = 0;
					if (isRemoved)
						flags |= FLAG_NOT_AVAILABLE;
					if (fActive)
						flags |= FLAG_ACTIVE;
					if (fSuspended)
						flags |= FLAG_SUSPENDED;
					if (fActivityProgress.ProgressStatus)
						flags |= FLAG_PROGRESS_STATUS;
					// The attribute is omitted when no flag is set; for example, removed plus
					// progress status gives 0x01 | 0x08 = 9, written "9".
					if (flags != 0)
						writer.WriteAttributeString("flags", flags.ToString("x", CultureInfo.InvariantCulture));

					// Save the activity progress status
					fActivityProgress.Save(writer);

					// Save the attempt progress
					if (fAttemptProgress != null)
					{
						fAttemptProgress.Save(writer);
					}

					// Data is written only for a suspended activity; otherwise it is rebuilt on
					// restore.
					if (fSuspended && fData != null)
					{
						// If we are not suspended, we don't save, just blow it away on restore
						// If we have any cmi.suspend_data, save it
						fData.Save(writer);
					}

					// Save any local objectives
					foreach (ObjectiveProgress progress in fObjectives)
					{
						progress.Save(writer);
					}

					// Done
					writer.WriteEndElement();
				}

				// Save my children
				foreach (Activity child in fAllChildren)
				{
					child.Save(writer);
				}
			}
		}

		/// <summary>
		/// Reads one activity element from the current position and leaves the reader past its end;
		/// an id that is unknown to the tree is consumed and ignored.
		/// </summary>
		public static void Load(XmlTextReader xml, Sequence sequencer)
		{
			string itemId = String.Empty;

			// Read to our very first element tag
			while (xml.NodeType != XmlNodeType.Element && !xml.EOF)
				xml.Skip();

			// Make sure we are at an acceptable tag
			if (xml.EOF)
				return;

			// Read any attributes
			while (xml.MoveToNextAttribute())
			{
				switch (xml.Name)
				{
					case "id": itemId = xml.Value; break;
				}
			}
			// Returns to the element so that the flags pass below can walk its attributes again
			// from the start.
			xml.MoveToElement();

			// Find the activity for this Id
			Activity activity = null;
			if (itemId != String.Empty)
			{
				activity = Sequence.FindActivity(sequencer.RootActivity, itemId);
			}

			// If we found an activity, load it up
			if (activity != null)
			{
				// Read the flags
				int flags = 0;
				// A missing or unparsable flags value leaves flags at 0, so every state bit reads
				// as clear.
				while (xml.MoveToNextAttribute())
				{
					switch (xml.Name)
					{
						// If we have any flags, get them now
						case "flags": int.TryParse(xml.Value,NumberStyles.HexNumber, CultureInfo.InvariantCulture,out flags); break;
					}
				}

				// Keep track of our state
				activity.fActive = ((flags & FLAG_ACTIVE) != 0);
				activity.fSuspended = ((flags & FLAG_SUSPENDED) != 0);

				// If needed remove Child from parent
				if ((flags & FLAG_NOT_AVAILABLE) != 0 && activity.Parent != null)
				{
					activity.Parent.Children.Remove(activity);
				}

				// Reset back to the element level
				xml.MoveToElement();

				// Load any attempt progress information
				if (activity.fData == null)
					activity.fData = new DataModel(activity, sequencer, null);
				if (activity.fAttemptProgress == null)
					activity.fAttemptProgress = new AttemptProgress(activity, sequencer);

				// Load our sequencer progress progress
				if ((flags & FLAG_PROGRESS_STATUS) != 0)
				{
					activity.ActivityProgress.Load(xml);
				}

				// Load our attempt progress
				activity.AttemptProgress.Load(xml);
			}

			// Read any data elements or objective elements
			if (xml.IsEmptyElement == false)
			{
				xml.Read();
				while (xml.NodeType != XmlNodeType.EndElement && !xml.EOF)
				{
					if (xml.NodeType == XmlNodeType.Element)
					{
						// See what type of element we have
						switch (xml.Name)
						{
							case "data":
								if (activity != null)
								{
									if (activity.fData == null)
										activity.fData = new DataModel(activity, sequencer, null);
									activity.Data.Load(xml);
								}
								else
									xml.Skip();
								break;
							case "objective":
								if (activity != null)
								{
									// Ensures that the objective progress list exists before
									// ObjectiveProgress.Load looks up its entry.
									activity.InitializeObjectiveProgress(sequencer);
									ObjectiveProgress.Load(xml, activity, sequencer);
								}
								else
									xml.Skip();
								break;
							default:
								xml.Skip();
								break;
						}
					}
					else
						xml.Skip();
				}
				// Steps past the end element so that the next call starts at the following
				// activity.
				xml.Read();
			}
			else
				xml.Read();
		}
		#endregion
	}

	/// <summary>
	/// Disposable guard for the tree lock: it remembers the root found at construction and unlocks
	/// that same root on Dispose, even if the parent links change in between; a null activity takes
	/// no lock.
	/// </summary>
	public class ActivityLock : IDisposable
	{
		private Activity fRoot = null;
		public ActivityLock(Activity activity)
		{
			if (activity != null)
			{
				fRoot = activity.GetRoot();
				fRoot.Lock();
			}
		}

		public void Dispose()
		{
			if (fRoot != null)
			{
				fRoot.Unlock();
				// Clearing the root makes a second Dispose a no-op instead of a second release.
				fRoot = null;
			}
		}
	}
}
