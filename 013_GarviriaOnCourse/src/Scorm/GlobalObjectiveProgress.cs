/*
 * Keeps objectives that are shared across courses: system-wide ones sit in a static list, which
 * the static constructor loads from an XML file under Settings.ScormRootPath and Save writes back,
 * while sequencer-scoped ones live in that sequencer's own list. All access goes through one
 * static Mutex, wrapped by GlobalObjectiveLock and re-entrant for its owning thread. Setting
 * Satisfied or NormalizedMeasure to a new known value raises GlobalObjectiveChanged with the
 * objective as sender. FindGlobalObjective returns the entry whose id matches ignoring case, or
 * creates and registers one.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using System.Threading;
using System.Diagnostics;
using System.Collections.Generic;

namespace Garviria.OnCourse.Scorm
{
	/// <summary>
	/// Each instance waits on the shared mutex once, and must be disposed once on the same thread.
	/// </summary>
	public class GlobalObjectiveLock : IDisposable
	{
		public GlobalObjectiveLock()
		{
			GlobalObjectiveProgress.Lock();
		}

		public void Dispose()
		{
			GlobalObjectiveProgress.Unlock();
		}
	}


	[System.Diagnostics.DebuggerDisplay("ID = {fId}")]
	public class GlobalObjectiveProgress : ICloneable
	{
		#region Private Variables
		private const string FILENAME = "SCORMGlobalObjectives.xml";

		private static List<GlobalObjectiveProgress> sGlobalObjectives = new List<GlobalObjectiveProgress>();
		private static EventHandler sGlobalObjectiveChanged;
		private static Mutex sMutex = new Mutex();

		private Uri fId = null;
		#endregion

		/// <summary>
		/// The lock covers only the fetch of the reference; callers that iterate or modify the list
		/// must hold GlobalObjectiveLock themselves, as Save and FindGlobalObjective do.
		/// </summary>
		public static List<GlobalObjectiveProgress> GlobalObjectives
		{
			get
			{
				using (new GlobalObjectiveLock())
				{
					return sGlobalObjectives;
				}
			}
		}

		internal static void SetGlobalObjectives(List<GlobalObjectiveProgress> objectives)
		{
			using (new GlobalObjectiveLock())
			{
				sGlobalObjectives = objectives;
			}
		}
		/// <summary>
		/// The synchronized accessors lock on the type and are independent of sMutex.
		/// </summary>
		public static event EventHandler GlobalObjectiveChanged
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add { sGlobalObjectiveChanged += value; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove { sGlobalObjectiveChanged -= value; }
		}

		/// <summary>
		/// Handlers run synchronously on the setter's thread while it still holds the global mutex,
		/// so other threads wait until they return.
		/// </summary>
		private static void OnGlobalObjectiveChanged(GlobalObjectiveProgress objective)
		{
			if (sGlobalObjectiveChanged != null)
				sGlobalObjectiveChanged(objective, EventArgs.Empty);
		}

		public static void Lock()
		{
			sMutex.WaitOne();
		}

		public static void Unlock()
		{
			sMutex.ReleaseMutex();
		}

		/// <summary>
		/// With no file present, the list stays empty until FindGlobalObjective adds entries.
		/// </summary>
		static GlobalObjectiveProgress()
		{
			using (new GlobalObjectiveLock())
			{
				if (File.Exists(Path.Combine(Settings.ScormRootPath, FILENAME)))
				{
					LoadObjectives();
				}
			}
		}

		private SatisfiedStatus fSatisfied = SatisfiedStatus.Unknown;
		/// <summary>
		/// NaN means that no measure is known; such a measure is neither written to XML nor
		/// accepted by the setter.
		/// </summary>
		private float fNormalizedMeasure = Single.NaN;

		/// <summary>
		/// A null sequencer marks an objective as global to the system, which is what
		/// GlobalToSystem reports.
		/// </summary>
		private Sequence fSequencer = null;

		public GlobalObjectiveProgress(Uri id)
		{
			fId = id;
		}

		public GlobalObjectiveProgress(Uri id, Sequence sequencer)
		{
			fId = id;
			fSequencer = sequencer;
		}

		#region ICloneable Members

		public object Clone()
		{
			using (new GlobalObjectiveLock())
			{
				GlobalObjectiveProgress clone = new GlobalObjectiveProgress(fId, fSequencer);
				clone.fSatisfied = fSatisfied;
				clone.fNormalizedMeasure = fNormalizedMeasure;
				return clone;
			}
		}

		#endregion

		#region Public Methods

		public Uri Id
		{
			get { using (new GlobalObjectiveLock()) { return fId; } }
		}

		public Sequence Sequencer
		{
			get { using (new GlobalObjectiveLock()) { return fSequencer; } }
		}

		public bool GlobalToSystem
		{
			get { using (new GlobalObjectiveLock()) { return fSequencer == null; } }
		}

		public SatisfiedStatus Satisfied
		{
			get { using (new GlobalObjectiveLock()) { return fSatisfied; } }
			set
			{
				using (new GlobalObjectiveLock())
				{
					// A known status is never overwritten with Unknown, and an unchanged value
					// raises no event; for example, Satisfied to Unknown is ignored.
					if (fSatisfied != value && value != SatisfiedStatus.Unknown)
					{
						fSatisfied = value;
						OnGlobalObjectiveChanged(this);
					}
				}
			}
		}

		public float NormalizedMeasure
		{
			get { using (new GlobalObjectiveLock()) { return fNormalizedMeasure; } }
			set
			{
				using (new GlobalObjectiveLock())
				{
					// A NaN value is ignored, so a known measure can never be cleared back to
					// unknown here.
					if (fNormalizedMeasure != value && !Single.IsNaN(value))
					{
						fNormalizedMeasure = value;
						OnGlobalObjectiveChanged(this);
					}
				}
			}
		}

		#endregion

		#region Save/Load
		public static void Save()
		{
			using (new GlobalObjectiveLock())
			{
				// The XML is written to the file object, and Commit runs only after the writer has
				// flushed and closed.
				using (NewFile file = DataFile.OpenForUpdate(Path.Combine(Settings.ScormRootPath, FILENAME)))
				{
					using (XmlTextWriter xml = new XmlTextWriter(file, Encoding.UTF8))
					{
						xml.WriteStartElement("objectives");
						foreach (GlobalObjectiveProgress objective in GlobalObjectives)
						{
							objective.Save(xml);
						}
						xml.WriteEndElement();

						xml.Flush();
						xml.Close();
					}
					file.Commit();
				}
			}
		}

		public void Save(XmlWriter writer)
		{

			using (new GlobalObjectiveLock())
			{
				writer.WriteStartElement("objective");
				writer.WriteAttributeString("id", fId.ToString());
				// The satisfied attribute is "1" or "0" and is omitted when the status is unknown;
				// the measure uses the invariant culture, so 0.75 is written as "0.75".
				if (fSatisfied != SatisfiedStatus.Unknown)
				{
					writer.WriteAttributeString(
						"satisfied",
						fSatisfied == SatisfiedStatus.Satisfied ? "1" : "0");
				}
				if (!Single.IsNaN(fNormalizedMeasure))
				{
					writer.WriteAttributeString(
						"measure",
						fNormalizedMeasure.ToString(CultureInfo.InvariantCulture));
				}
				writer.WriteEndElement();
			}
		}

		private static void LoadObjectives()
		{
			using (new GlobalObjectiveLock())
			{

				using (Stream stream = DataFile.OpenForRead(Path.Combine(Settings.ScormRootPath, FILENAME)))
				{
					using (XmlTextReader xml = new XmlTextReader(stream))
					{
						// No XML declaration is written by Save, so the first Read lands on the
						// root objectives element.
						xml.Read();
						GlobalObjectiveProgress.sGlobalObjectives = LoadObjectives(xml, null);
					}
				}
			}
		}

		/// <summary>
		/// Parses every objective child of the current element into a new list and leaves the
		/// reader past that element's end.
		/// </summary>
		internal static List<GlobalObjectiveProgress> LoadObjectives(XmlTextReader xml, Sequence sequencer)
		{
			List<GlobalObjectiveProgress> objectives = new List<GlobalObjectiveProgress>();

			xml.MoveToElement();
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
							// Was it an objective?
							case "objective":
								objectives.Add(Load(xml, sequencer));
								break;

							// Who knows what it is - skip it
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
				xml.Read();

			return objectives;
		}

		public static GlobalObjectiveProgress Load(XmlTextReader xml, Sequence sequencer)
		{
			// Starts with a null id, which stays null if the id attribute is missing or does not
			// parse as a URI.
			GlobalObjectiveProgress objective = new GlobalObjectiveProgress(null);

			// Go through all the attributes
			while (xml.MoveToNextAttribute())
			{
				// Get all the info
				try
				{
					int val;
					switch (xml.Name)
					{
						case "id": Uri.TryCreate(xml.Value, UriKind.RelativeOrAbsolute, out objective.fId); break;
						case "satisfied":
							// Any integer other than 1 counts as not satisfied, so "0" and "2"
							// both give NotSatisfied; this goes through the property and may raise
							// GlobalObjectiveChanged.
							if (int.TryParse(xml.Value, out val))
								objective.Satisfied = (val == 1) ? SatisfiedStatus.Satisfied : SatisfiedStatus.NotSatisfied;
							break;
						case "measure": float.TryParse(xml.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out objective.fNormalizedMeasure); break;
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
			// The sequencer is set after the attributes are read; passing null makes the objective
			// global to the system.
			objective.fSequencer = sequencer;

			return objective;
		}
		#endregion

		#region Static Functions

		public static bool AreIdsEqual(Uri id1, Uri id2)
		{
			// Ids compare equal when their absolute URIs match after unescaping, ignoring case.
			return 0 == Uri.Compare(id1, id2, UriComponents.AbsoluteUri, UriFormat.Unescaped, StringComparison.InvariantCultureIgnoreCase);
		}

		public static GlobalObjectiveProgress FindGlobalObjective(MapInfo info, Sequence sequencer)
		{
			using (new GlobalObjectiveLock())
			{
				// Chooses the system-wide list or the sequencer's own list; a miss adds a new
				// entry, so later lookups with the same id return the same instance.
				if (info.GlobalToSystem)
				{
					foreach (GlobalObjectiveProgress objective in GlobalObjectives)
					{
						if (AreIdsEqual(objective.Id, info.TargetObjectiveId))
							return objective;
					}
					GlobalObjectiveProgress newObjective = new GlobalObjectiveProgress(info.TargetObjectiveId);
					GlobalObjectives.Add(newObjective);
					return newObjective;
				}
				else
				{
					foreach (GlobalObjectiveProgress objective in sequencer.GlobalObjectives)
					{
						if (AreIdsEqual(objective.Id, info.TargetObjectiveId))
							return objective;
					}
					GlobalObjectiveProgress newObjective = new GlobalObjectiveProgress(info.TargetObjectiveId, sequencer);
					sequencer.GlobalObjectives.Add(newObjective);
					return newObjective;
				}
			}
		}
		#endregion
	}
}
