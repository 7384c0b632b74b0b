/*
 * Reads the sequencing elements of a manifest from an XmlReader and writes them back with an
 * XmlTextWriter. Every class follows one pattern. Load resets its fields, parses each attribute in
 * its own try block so a malformed value is traced and skipped, skips every unrecognised child,
 * and leaves the reader on the node after its element. Save writes only values that differ from
 * their defaults, or nothing when IsEmpty reports all defaults. SequencingRule hands the reader to
 * RuleCondition for each child, and LimitConditions and RandomizationControls record which
 * attributes Load actually read so that Merge can layer one set over another.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Xml;

namespace Garviria.OnCourse.Scorm
{
	/// <summary>
	/// Holds one objective map: a target objective id plus four read and write flags whose defaults
	/// are read on and write off.
	/// </summary>
	public class MapInfo
	{
		private Uri fTargetObjectiveId = null;
		private bool fGlobalToSystem = true; // must always be true in SCORM2004
		private bool fReadSatisfiedStatus = true;
		private bool fReadNormalizedMeasure = true;
		private bool fWriteSatisfiedStatus = false;
		private bool fWriteNormalizedMeasure = false;

		/// <summary>
		/// Restores the four flag defaults before parsing, then takes each known attribute in turn.
		/// </summary>
		internal void Load(XmlReader xml)
		{
			fReadSatisfiedStatus = true;
			fReadNormalizedMeasure = true;
			fWriteSatisfiedStatus = false;
			fWriteNormalizedMeasure = false;

			// Each attribute is parsed inside its own try block. A value such as
			// readSatisfiedStatus="yes", which XmlConvert.ToBoolean rejects, is traced and leaves
			// that flag at its default, and the remaining attributes are still read.
			while (xml.MoveToNextAttribute())
			{
				try
				{
					switch (xml.Name)
					{
						case "targetObjectiveID":
							// RelativeOrAbsolute accepts a bare identifier such as "obj1" as a
							// relative Uri. Text the Uri constructor rejects raises
							// UriFormatException, a FormatException, which is logged below.
							fTargetObjectiveId = new Uri(xml.Value, UriKind.RelativeOrAbsolute);
							break;
						case "readSatisfiedStatus":
							fReadSatisfiedStatus = XmlConvert.ToBoolean(xml.Value);
							break;
						case "readNormalizedMeasure":
							fReadNormalizedMeasure = XmlConvert.ToBoolean(xml.Value);
							break;
						case "writeSatisfiedStatus":
							fWriteSatisfiedStatus = XmlConvert.ToBoolean(xml.Value);
							break;
						case "writeNormalizedMeasure":
							fWriteNormalizedMeasure = XmlConvert.ToBoolean(xml.Value);
							break;
					}
				}
				catch (FormatException e)
				{
					Trace.WriteLine(string.Format(CultureInfo.InvariantCulture,
						"Exception parsing imsmanifest.xml: {0} : {1}", xml.ToString(), e));
				}
				catch (ArgumentException e)
				{
					Trace.WriteLine(string.Format(CultureInfo.InvariantCulture,
						"Exception parsing imsmanifest.xml: {0} : {1}", xml.ToString(), e));
				}
			}

			// Moves back from the last attribute to the element node, because IsEmptyElement and
			// the reads that follow only make sense there.
			xml.MoveToElement();

			// For an element with content, this steps inside, skips every child and non-element
			// node, then reads past the end tag. For a self-closing element, one Read moves past
			// it. Either way the reader ends on the node after this element, which lets a caller's
			// loop go on without its own Read, as SequencingRule.Load does with its child loaders.
			if (!xml.IsEmptyElement)
			{
				xml.Read();
				while ((xml.NodeType != XmlNodeType.EndElement) && !xml.EOF)
				{
					if (xml.NodeType == XmlNodeType.Element)
					{
						// No child element is recognised here, so each one is skipped whole,
						// including its descendants.
						switch (xml.Name)
						{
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
		}

		/// <summary>
		/// True only when no non-empty target id is set and all four flags hold their defaults
		/// (read true, write false). GlobalToSystem plays no part in this test.
		/// </summary>
		internal bool IsEmpty()
		{
			if ((fTargetObjectiveId != null) && !string.IsNullOrEmpty(fTargetObjectiveId.ToString()))
				return false;
			if (!fReadSatisfiedStatus || !fReadNormalizedMeasure || fWriteSatisfiedStatus)
				return false;
			if (fWriteNormalizedMeasure)
				return false;
			return true;
		}

		/// <summary>
		/// Writes nothing for an empty map. Otherwise targetObjectiveID is always written, and each
		/// flag appears only when it departs from its default. For example, a map whose only change
		/// is readSatisfiedStatus false gets just those two attributes.
		/// </summary>
		internal void Save(XmlTextWriter writer)
		{
			if (IsEmpty())
				return;

			writer.WriteStartElement("imsss:mapInfo");

			writer.WriteAttributeString("targetObjectiveID",
				(fTargetObjectiveId == null) ? string.Empty : fTargetObjectiveId.ToString());

			if (!fReadSatisfiedStatus)
			{
				writer.WriteAttributeString("readSatisfiedStatus", "false");
			}
			if (!fReadNormalizedMeasure)
			{
				writer.WriteAttributeString("readNormalizedMeasure", "false");
			}
			if (fWriteSatisfiedStatus)
			{
				writer.WriteAttributeString("writeSatisfiedStatus", "true");
			}
			if (fWriteNormalizedMeasure)
			{
				writer.WriteAttributeString("writeNormalizedMeasure", "true");
			}

			writer.WriteEndElement();
		}

		public Uri TargetObjectiveId
		{
			get { return fTargetObjectiveId; }
			set { fTargetObjectiveId = value; }
		}

		public bool GlobalToSystem
		{
			get { return fGlobalToSystem; }
			set { fGlobalToSystem = value; }
		}

		public bool ReadSatisfiedStatus
		{
			get { return fReadSatisfiedStatus; }
			set { fReadSatisfiedStatus = value; }
		}

		public bool ReadNormalizedMeasure
		{
			get { return fReadNormalizedMeasure; }
			set { fReadNormalizedMeasure = value; }
		}

		public bool WriteSatisfiedStatus
		{
			get { return fWriteSatisfiedStatus; }
			set { fWriteSatisfiedStatus = value; }
		}

		public bool WriteNormalizedMeasure
		{
			get { return fWriteNormalizedMeasure; }
			set { fWriteNormalizedMeasure = value; }
		}
	}

	/// <summary>
	/// Holds the attempt count and absolute duration limits. Zero in either counts as unset:
	/// IsEmpty ignores it and Save writes nothing for it.
	/// </summary>
	public class LimitConditions
	{
		private int fAttemptLimit = 0;
		/// <summary>
		/// Raw attribute text kept alongside the parsed TimeSpan; Save writes from the TimeSpan,
		/// not from this string.
		/// </summary>
		private string fAttemptAbsoluteDurationLimitString = "";
		private TimeSpan fAttemptAbsoluteDurationLimit = new TimeSpan(0);

		/// <summary>
		/// These flags are set only by a successful parse in Load. Property setters and Merge leave
		/// them false.
		/// </summary>
		private bool fAttemptLimitLoaded = false;
		private bool fAttemptAbsoluteDurationLimitLoaded = false;

		/// <summary>
		/// Builds a new object from first and takes a value from second only when Load read that
		/// attribute from second and the value differs. Example: first AttemptLimit 3 with a second
		/// that loaded attemptLimit 5 gives 5, while a second with no attemptLimit attribute gives
		/// 3 even though its own value is 0. Both arguments must be non-null. The result reports
		/// nothing as loaded, so passing it as second to another Merge overrides nothing.
		/// </summary>
		public static LimitConditions Merge(LimitConditions first,
			LimitConditions second)
		{
			LimitConditions result = new LimitConditions();

			result.AttemptLimit = first.AttemptLimit;
			if (second.fAttemptLimitLoaded &&
				(second.AttemptLimit != first.AttemptLimit))
				result.AttemptLimit = second.AttemptLimit;

			result.AttemptAbsoluteDurationLimit = first.AttemptAbsoluteDurationLimit;
			if (second.fAttemptAbsoluteDurationLimitLoaded &&
				(second.AttemptAbsoluteDurationLimit != first.AttemptAbsoluteDurationLimit))
			{
				result.AttemptAbsoluteDurationLimit = second.AttemptAbsoluteDurationLimit;
				result.fAttemptAbsoluteDurationLimitString = second.fAttemptAbsoluteDurationLimitString;
			}

			return result;
		}

		/// <summary>
		/// Resets the count, the duration and both Loaded flags, then parses the attributes.
		/// attemptLimit goes through XmlConvert.ToInt32, so "3" gives 3 while "three" is logged and
		/// leaves 0 with its flag false.
		/// </summary>
		internal void Load(XmlReader xml)
		{
			fAttemptLimit = 0;
			fAttemptAbsoluteDurationLimit = new TimeSpan(0);

			fAttemptLimitLoaded = false;
			fAttemptAbsoluteDurationLimitLoaded = false;

			while (xml.MoveToNextAttribute())
			{
				try
				{
					switch (xml.Name)
					{
						case "attemptLimit":
							fAttemptLimit = XmlConvert.ToInt32(xml.Value);
							fAttemptLimitLoaded = true;
							break;
						case "attemptAbsoluteDurationLimit":
							// The raw text is stored before parsing, so text that
							// XmlConvert.ToTimeSpan rejects still lands in the string while the
							// TimeSpan stays zero and the flag stays false. Valid text is an
							// xs:duration, so "PT1H30M" gives 90 minutes.
							fAttemptAbsoluteDurationLimitString = xml.Value;
							fAttemptAbsoluteDurationLimit = XmlConvert.ToTimeSpan(xml.Value);
							fAttemptAbsoluteDurationLimitLoaded = true;
							break;
					}
				}
				catch (FormatException e)
				{
					Trace.WriteLine(string.Format(CultureInfo.InvariantCulture,
						"Exception parsing imsmanifest.xml: {0} : {1}", xml.ToString(), e));
				}
				catch (ArgumentException e)
				{
					Trace.WriteLine(string.Format(CultureInfo.InvariantCulture,
						"Exception parsing imsmanifest.xml: {0} : {1}", xml.ToString(), e));
				}
			}

			xml.MoveToElement();

			if (!xml.IsEmptyElement)
			{
				xml.Read();
				while ((xml.NodeType != XmlNodeType.EndElement) && !xml.EOF)
				{
					if (xml.NodeType == XmlNodeType.Element)
					{
						switch (xml.Name)
						{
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
		}

		/// <summary>
		/// True when both the count and the duration are zero.
		/// </summary>
		internal bool IsEmpty()
		{
			if (fAttemptLimit != 0)
				return false;
			if (fAttemptAbsoluteDurationLimit.Ticks != 0)
				return false;

			return true;
		}

		/// <summary>
		/// Writes the attempt limit when it is non-zero and the duration only when it is positive.
		/// The duration is produced by XmlConvert.ToString from the TimeSpan, so its text can
		/// differ from the spelling the source used.
		/// </summary>
		internal void Save(XmlTextWriter writer)
		{
			if (IsEmpty())
				return;

			writer.WriteStartElement("imsss:limitConditions");

			if (fAttemptLimit != 0)
			{
				writer.WriteAttributeString("attemptLimit",
					XmlConvert.ToString(fAttemptLimit));
			}
			if (fAttemptAbsoluteDurationLimit.Ticks > 0)
			{
				writer.WriteAttributeString("attemptAbsoluteDurationLimit",
					XmlConvert.ToString(fAttemptAbsoluteDurationLimit));
			}

			writer.WriteEndElement();
		}

		public int AttemptLimit
		{
			get { return fAttemptLimit; }
			set { fAttemptLimit = value; }
		}

		/// <summary>
		/// Read-only. It reflects the text Load last saw and is replaced by Merge only together
		/// with an overriding duration.
		/// </summary>
		public string AttemptAbsoluteDurationLimitString
		{
			get { return fAttemptAbsoluteDurationLimitString; }
		}

		public TimeSpan AttemptAbsoluteDurationLimit
		{
			get { return fAttemptAbsoluteDurationLimit; }
			set { fAttemptAbsoluteDurationLimit = value; }
		}
	}

	/// <summary>
	/// Holds randomization timing, selection timing, child reordering and select count. Never,
	/// false and 0 are the defaults that IsEmpty treats as unset.
	/// </summary>
	public class RandomizationControls
	{
		private RandomizationTiming fRandomizationTiming =
			RandomizationTiming.Never;
		private bool fReorderChildren = false;
		private RandomizationTiming fSelectionTiming =
			RandomizationTiming.Never;
		private int fSelectCount = 0;

		private bool fRandomizationTimingLoaded = false;
		private bool fReorderChildrenLoaded = false;
		private bool fSelectionTimingLoaded = false;
		private bool fSelectCountLoaded = false;

		/// <summary>
		/// Uses the same override rule as LimitConditions.Merge for all four fields: second wins
		/// only for attributes Load read from it that differ from first.
		/// </summary>
		public static RandomizationControls Merge(RandomizationControls first,
			RandomizationControls second)
		{
			RandomizationControls result = new RandomizationControls();

			result.RandomizationTiming = first.RandomizationTiming;
			if (second.fRandomizationTimingLoaded &&
				(second.RandomizationTiming != first.RandomizationTiming))
				result.RandomizationTiming = second.RandomizationTiming;

			result.ReorderChildren = first.ReorderChildren;
			if (second.fReorderChildrenLoaded &&
				(second.ReorderChildren != first.ReorderChildren))
				result.ReorderChildren = second.ReorderChildren;

			result.SelectionTiming = first.SelectionTiming;
			if (second.fSelectionTimingLoaded &&
				(second.SelectionTiming != first.SelectionTiming))
				result.SelectionTiming = second.SelectionTiming;

			result.SelectCount = first.SelectCount;
			if (second.fSelectCountLoaded &&
				(second.SelectCount != first.SelectCount))
				result.SelectCount = second.SelectCount;

			return result;
		}

		/// <summary>
		/// Maps the three schema tokens. Any other text, including a different case such as "Once",
		/// returns Never without throwing. Load still marks the attribute as loaded in that case,
		/// so Merge can apply that Never as an override.
		/// </summary>
		internal static RandomizationTiming LoadRandomizationTiming(string value)
		{
			switch (value)
			{
				case "never":
					return RandomizationTiming.Never;
				case "once":
					return RandomizationTiming.Once;
				case "onEachNewAttempt":
					return RandomizationTiming.OnEachNewAttempt;
			}
			return RandomizationTiming.Never;
		}

		/// <summary>
		/// Resets all four values and flags before parsing. reorderChildren uses
		/// XmlConvert.ToBoolean and selectCount uses XmlConvert.ToInt32. A failure in either is
		/// logged and leaves that field at its default with its flag false.
		/// </summary>
		internal void Load(XmlReader xml)
		{
			fRandomizationTiming = RandomizationTiming.Never;
			fReorderChildren = false;
			fSelectionTiming = RandomizationTiming.Never;
			fSelectCount = 0;

			fRandomizationTimingLoaded = false;
			fReorderChildrenLoaded = false;
			fSelectionTimingLoaded = false;
			fSelectCountLoaded = false;

			while (xml.MoveToNextAttribute())
			{
				try
				{
					switch (xml.Name)
					{
						case "randomizationTiming":
							fRandomizationTiming = LoadRandomizationTiming(xml.Value);
							fRandomizationTimingLoaded = true;
							break;
						case "selectCount":
							fSelectCount = XmlConvert.ToInt32(xml.Value);
							fSelectCountLoaded = true;
							break;
						case "reorderChildren":
							fReorderChildren = XmlConvert.ToBoolean(xml.Value);
							fReorderChildrenLoaded = true;
							break;
						case "selectionTiming":
							fSelectionTiming = LoadRandomizationTiming(xml.Value);
							fSelectionTimingLoaded = true;
							break;
					}
				}
				catch (FormatException e)
				{
					Trace.WriteLine(string.Format(CultureInfo.InvariantCulture,
						"Exception parsing imsmanifest.xml: {0} : {1}", xml.ToString(), e));
				}
				catch (ArgumentException e)
				{
					Trace.WriteLine(string.Format(CultureInfo.InvariantCulture,
						"Exception parsing imsmanifest.xml: {0} : {1}", xml.ToString(), e));
				}
			}

			xml.MoveToElement();

			if (!xml.IsEmptyElement)
			{
				xml.Read();
				while ((xml.NodeType != XmlNodeType.EndElement) && !xml.EOF)
				{
					if (xml.NodeType == XmlNodeType.Element)
					{
						switch (xml.Name)
						{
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
		}

		internal bool IsEmpty()
		{
			if (fRandomizationTiming != RandomizationTiming.Never)
				return false;
			if (fReorderChildren)
				return false;
			if (fSelectionTiming != RandomizationTiming.Never)
				return false;
			if (fSelectCount != 0)
				return false;

			return true;
		}

		/// <summary>
		/// Writes each field only when it differs from its default, so a non-empty object carries
		/// only its changed attributes.
		/// </summary>
		internal void Save(XmlTextWriter writer)
		{
			if (IsEmpty())
				return;

			writer.WriteStartElement("imsss:randomizationControls");

			string tmp;

			if (fRandomizationTiming != RandomizationTiming.Never)
			{
				// Turns the enum name into the schema token by lowercasing its first letter, so
				// OnEachNewAttempt becomes "onEachNewAttempt". This relies on the member names
				// matching the tokens LoadRandomizationTiming accepts.
				tmp = fRandomizationTiming.ToString();
				tmp = tmp.Substring(0, 1).ToLowerInvariant() + tmp.Substring(1);
				writer.WriteAttributeString("randomizationTiming", tmp);
			}
			if (fReorderChildren)
			{
				writer.WriteAttributeString("reorderChildren", "true");
			}
			if (fSelectionTiming != RandomizationTiming.Never)
			{
				tmp = fSelectionTiming.ToString();
				tmp = tmp.Substring(0, 1).ToLowerInvariant() + tmp.Substring(1);
				writer.WriteAttributeString("selectionTiming", tmp);
			}
			if (fSelectCount != 0)
			{
				writer.WriteAttributeString("selectCount",
					XmlConvert.ToString(fSelectCount));
			}

			writer.WriteEndElement();
		}

		public RandomizationTiming RandomizationTiming
		{
			get { return fRandomizationTiming; }
			set { fRandomizationTiming = value; }
		}

		public bool ReorderChildren
		{
			get { return fReorderChildren; }
			set { fReorderChildren = value; }
		}

		public RandomizationTiming SelectionTiming
		{
			get { return fSelectionTiming; }
			set { fSelectionTiming = value; }
		}

		public int SelectCount
		{
			get { return fSelectCount; }
			set { fSelectCount = value; }
		}
	}

	/// <summary>
	/// Holds one pre-, post- or exit-condition rule: a type set by the constructor, an action, and
	/// a list of conditions joined by all or any. Load fills the action and conditions from child
	/// elements, and Save picks the element name from the type.
	/// </summary>
	public class SequencingRule
	{
		private SequencingRuleType fType;
		private RuleAction fAction;
		/// <summary>
		/// When set, Save writes nothing for this rule.
		/// </summary>
		private bool fInMemory = false;
		private ConditionCombination fConditionCombination =
			ConditionCombination.All;

		private List<RuleCondition> fConditions = new List<RuleCondition>();

		public SequencingRule(SequencingRuleType type)
		{
			fType = type;
		}

		/// <summary>
		/// Any token other than "any", including a missing or misspelt one, yields All.
		/// </summary>
		internal static ConditionCombination LoadConditionCombination(
			string value)
		{
			switch (value)
			{
				case "all":
					return ConditionCombination.All;
				case "any":
					return ConditionCombination.Any;
			}
			return ConditionCombination.All;
		}

		/// <summary>
		/// Maps an action token to RuleAction without checking it against the rule type. Unknown
		/// text yields None rather than Unknown. The type check happens in the reader overload.
		/// </summary>
		internal static RuleAction LoadRuleAction(string value,
			SequencingRuleType type)
		{
			switch (value)
			{
				case "none":
					return RuleAction.None;
				case "skip":
					return RuleAction.Skip;
				case "disabled":
					return RuleAction.Disabled;
				case "hiddenFromChoice":
					return RuleAction.HiddenFromChoice;
				case "stopForwardTraversal":
					return RuleAction.StopForwardTraversal;
				case "exitParent":
					return RuleAction.ExitParent;
				case "exitAll":
					return RuleAction.ExitAll;
				case "retry":
					return RuleAction.Retry;
				case "retryAll":
					return RuleAction.RetryAll;
				case "continue":
					return RuleAction.Continue;
				case "previous":
					return RuleAction.Previous;
				case "exit":
					return RuleAction.Exit;
				default:
					return RuleAction.None;
			}
		}

		/// <summary>
		/// Reads the action attribute of a ruleAction element and consumes the element, keeping
		/// Unknown when the attribute is absent. Only after the reader has moved past the element
		/// is the action checked against the rule type, so a throw leaves the reader beyond the
		/// ruleAction. The ArgumentException raised here sits outside every try block and
		/// propagates out of Load.
		/// </summary>
		internal static RuleAction LoadRuleAction(XmlReader xml
			, SequencingRuleType type)
		{
			RuleAction result = RuleAction.Unknown;

			while (xml.MoveToNextAttribute())
			{
				try
				{
					switch (xml.Name)
					{
						case "action":
							result = LoadRuleAction(xml.Value, type);
							break;
					}
				}
				catch (FormatException e)
				{
					Trace.WriteLine(string.Format(CultureInfo.InvariantCulture,
						"Exception parsing imsmanifest.xml: {0} : {1}", xml.ToString(), e));
				}
				catch (ArgumentException e)
				{
					Trace.WriteLine(string.Format(CultureInfo.InvariantCulture,
						"Exception parsing imsmanifest.xml: {0} : {1}", xml.ToString(), e));
				}
			}

			xml.MoveToElement();

			if (!xml.IsEmptyElement)
			{
				xml.Read();
				while ((xml.NodeType != XmlNodeType.EndElement) && !xml.EOF)
				{
					if (xml.NodeType == XmlNodeType.Element)
					{
						switch (xml.Name)
						{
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

			switch (type)
			{
				case SequencingRuleType.PreCondition:
					// The test is a bitwise AND, so an action passes when its bits overlap
					// PreConditionActions. None always passes.
					if ((result != RuleAction.None)
						&& ((result & RuleAction.PreConditionActions) == 0))
					{
						throw new ArgumentException(string.Format(
							CultureInfo.InvariantCulture,
							"Invalid action on precondition ruleAction while parsing imsmanifest.xml: {0}",
							xml.ToString()));
					}
					break;
				case SequencingRuleType.PostCondition:
					if ((result != RuleAction.None)
						&& ((result & RuleAction.PostConditionActions) == 0))
					{
						throw new ArgumentException(string.Format(
							CultureInfo.InvariantCulture,
							"Invalid action on postcondition ruleAction while parsing imsmanifest.xml: {0}",
							xml.ToString()));
					}
					break;
				case SequencingRuleType.ExitCondition:
					// Exit rules accept only Exit or None; every other action, including Unknown,
					// throws.
					if ((result != RuleAction.None) && (result != RuleAction.Exit))
					{
						throw new ArgumentException(string.Format(
							CultureInfo.InvariantCulture,
							"Invalid action on exitcondition ruleAction while parsing imsmanifest.xml: {0}",
							xml.ToString()));
					}
					break;
			}

			return result;
		}

		/// <summary>
		/// Reads the conditionCombination attribute and appends one RuleCondition per ruleCondition
		/// child. This method never clears fConditions; Load does that. Two ruleConditions elements
		/// in one rule therefore add their conditions together, and the later combination wins.
		/// </summary>
		internal void LoadRuleConditions(XmlReader xml)
		{
			while (xml.MoveToNextAttribute())
			{
				try
				{
					switch (xml.Name)
					{
						case "conditionCombination":
							fConditionCombination =
								LoadConditionCombination(xml.Value);
							break;
					}
				}
				catch (FormatException e)
				{
					Trace.WriteLine(string.Format(CultureInfo.InvariantCulture,
						"Exception parsing imsmanifest.xml: {0} : {1}",
						xml.ToString(), e));
				}
				catch (ArgumentException e)
				{
					Trace.WriteLine(string.Format(CultureInfo.InvariantCulture,
						"Exception parsing imsmanifest.xml: {0} : {1}",
						xml.ToString(), e));
				}
			}

			xml.MoveToElement();

			if (!xml.IsEmptyElement)
			{
				xml.Read();
				while ((xml.NodeType != XmlNodeType.EndElement) && !xml.EOF)
				{
					if (xml.NodeType == XmlNodeType.Element)
					{
						switch (xml.Name)
						{
							// RuleCondition.Load consumes the whole child and leaves the reader on
							// the next node, so no Read follows here.
							case "imsss:ruleCondition":
								RuleCondition condition = new RuleCondition();
								condition.Load(xml);
								fConditions.Add(condition);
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
		}

		/// <summary>
		/// Resets the action to Unknown, the combination to All and empties the list, so reloading
		/// an instance does not keep old conditions. The rule element's own attributes are walked,
		/// but none are recognised.
		/// </summary>
		internal void Load(XmlReader xml)
		{
			fAction = RuleAction.Unknown;
			fConditionCombination = ConditionCombination.All;
			fConditions.Clear();

			while (xml.MoveToNextAttribute())
			{
				try
				{
					switch (xml.Name)
					{
					}
				}
				catch (FormatException e)
				{
					Trace.WriteLine(string.Format(CultureInfo.InvariantCulture,
						"Exception parsing imsmanifest.xml: {0} : {1}",
						xml.ToString(), e));
				}
				catch (ArgumentException e)
				{
					Trace.WriteLine(string.Format(CultureInfo.InvariantCulture,
						"Exception parsing imsmanifest.xml: {0} : {1}",
						xml.ToString(), e));
				}
			}

			xml.MoveToElement();

			if (!xml.IsEmptyElement)
			{
				xml.Read();
				while ((xml.NodeType != XmlNodeType.EndElement) && !xml.EOF)
				{
					if (xml.NodeType == XmlNodeType.Element)
					{
						// Both helpers consume their child element, so the loop advances without
						// its own Read. A second ruleAction overwrites the first.
						switch (xml.Name)
						{
							case "imsss:ruleConditions":
								LoadRuleConditions(xml);
								break;
							case "imsss:ruleAction":
								// fType is passed so the action is validated for this rule's kind.
								// An invalid action throws out of this method.
								fAction = LoadRuleAction(xml, fType);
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
		}

		/// <summary>
		/// Skips rules marked InMemory. Otherwise it writes the rule element named after fType,
		/// then a ruleAction when the action is not Unknown, then ruleConditions only when the
		/// combination is Any or at least one condition exists. An undefined type throws before
		/// anything is written.
		/// </summary>
		internal void Save(XmlTextWriter writer)
		{
			if (fInMemory)
				return;

			switch (fType)
			{
				case SequencingRuleType.ExitCondition:
					writer.WriteStartElement("imsss:exitConditionRule");
					break;
				case SequencingRuleType.PostCondition:
					writer.WriteStartElement("imsss:postConditionRule");
					break;
				case SequencingRuleType.PreCondition:
					writer.WriteStartElement("imsss:preConditionRule");
					break;
				default:
					throw new ArgumentException("Invalid SequencingRuleType!");
			}

			string tmp;

			if (fAction != RuleAction.Unknown)
			{
				tmp = fAction.ToString();
				// Lowercases the first letter of the enum name, turning StopForwardTraversal into
				// "stopForwardTraversal", the form LoadRuleAction accepts.
				tmp = tmp.Substring(0, 1).ToLowerInvariant() + tmp.Substring(1);

				writer.WriteStartElement("imsss:ruleAction");
				writer.WriteAttributeString("action", tmp);
				writer.WriteEndElement();
			}

			if ((fConditionCombination != ConditionCombination.All)
				|| (fConditions.Count > 0))
			{
				writer.WriteStartElement("imsss:ruleConditions");
				if (fConditionCombination != ConditionCombination.All)
				{
					tmp = fConditionCombination.ToString();
					tmp = tmp.Substring(0, 1).ToLowerInvariant() + tmp.Substring(1);
					writer.WriteAttributeString("conditionCombination", tmp);
				}
				foreach (RuleCondition condition in fConditions)
				{
					condition.Save(writer);
				}
				writer.WriteEndElement();
			}

			writer.WriteEndElement();
		}

		public SequencingRuleType Type
		{
			get { return fType; }
			set { fType = value; }
		}

		internal bool InMemory
		{
			get { return fInMemory; }
			set { fInMemory = value; }
		}

		public RuleAction Action
		{
			get { return fAction; }
			set { fAction = value; }
		}

		public ConditionCombination ConditionCombination
		{
			get { return fConditionCombination; }
			set { fConditionCombination = value; }
		}

		/// <summary>
		/// Returns the live list, so conditions added by callers are written by Save.
		/// </summary>
		public List<RuleCondition> Conditions
		{
			get { return fConditions; }
		}
	}

	/// <summary>
	/// Holds one rule condition: the objective it tests, a measure threshold, a negation flag and
	/// the condition kind. The defaults are no objective, threshold 0, not negated, and Always.
	/// </summary>
	public class RuleCondition
	{
		private string fReferencedObjective = string.Empty;
		private float fMeasureThreshold = 0.0f;
		private bool fNot = false;
		private ActualRuleCondition fCondition = ActualRuleCondition.Always;

		public RuleCondition()
		{
		}

		/// <summary>
		/// Maps the condition tokens. Anything unrecognised falls back to Always, the same result
		/// as an explicit "always".
		/// </summary>
		internal static ActualRuleCondition LoadActualRuleCondition(
			string value)
		{
			switch (value)
			{
				case "satisfied":
					return ActualRuleCondition.Satisfied;
				case "objectiveStatusKnown":
					return ActualRuleCondition.ObjectiveStatusKnown;
				case "objectiveMeasureKnown":
					return ActualRuleCondition.ObjectiveMeasureKnown;
				case "objectiveMeasureGreaterThan":
					return ActualRuleCondition.ObjectiveMeasureGreaterThan;
				case "objectiveMeasureLessThan":
					return ActualRuleCondition.ObjectiveMeasureLessThan;
				case "completed":
					return ActualRuleCondition.Completed;
				case "activityProgressKnown":
					return ActualRuleCondition.ActivityProgressKnown;
				case "attempted":
					return ActualRuleCondition.Attempted;
				case "attemptLimitExceeded":
					return ActualRuleCondition.AttemptLimitExceeded;
				case "timeLimitExceeded":
					return ActualRuleCondition.TimeLimitExceeded;
				case "outsideAvailableTimeRange":
					return ActualRuleCondition.OutsideAvailableTimeRange;
				case "always":
					return ActualRuleCondition.Always;
				default:
					return ActualRuleCondition.Always;
			}
		}

		/// <summary>
		/// Resets all four fields to their defaults, then parses the attributes.
		/// </summary>
		internal void Load(XmlReader xml)
		{
			fReferencedObjective = string.Empty;
			fMeasureThreshold = 0.0f;
			fNot = false;
			fCondition = ActualRuleCondition.Always;

			while (xml.MoveToNextAttribute())
			{
				try
				{
					switch (xml.Name)
					{
						case "referencedObjective":
							fReferencedObjective = xml.Value;
							break;
						case "measureThreshold":
							// Parsed as a double and narrowed to float, so "0.75" gives 0.75f. A
							// malformed number is logged and leaves 0.
							fMeasureThreshold = (float)XmlConvert.ToDouble(xml.Value);
							break;
						case "operator":
							// The operator token goes through RollupCondition's operator loader.
							// Its boolean result becomes the negation flag, which Save writes back
							// as operator="not".
							fNot = RollupCondition.LoadRollupConditionOperator(xml.Value);
							break;
						case "condition":
							fCondition = LoadActualRuleCondition(xml.Value);
							break;
					}
				}
				catch (FormatException e)
				{
					Trace.WriteLine(string.Format(CultureInfo.InvariantCulture,
						"Exception parsing imsmanifest.xml: {0} : {1}",
						xml.ToString(), e));
				}
				catch (ArgumentException e)
				{
					Trace.WriteLine(string.Format(CultureInfo.InvariantCulture,
						"Exception parsing imsmanifest.xml: {0} : {1}",
						xml.ToString(), e));
				}
			}

			xml.MoveToElement();

			if (!xml.IsEmptyElement)
			{
				xml.Read();
				while ((xml.NodeType != XmlNodeType.EndElement) && !xml.EOF)
				{
					if (xml.NodeType == XmlNodeType.Element)
					{
						switch (xml.Name)
						{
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
		}

		/// <summary>
		/// Omits referencedObjective when it is empty and measureThreshold when it is exactly zero,
		/// so an explicit threshold of 0 in the source is not written back. The condition attribute
		/// is always written, so the default Always becomes "always".
		/// </summary>
		internal void Save(XmlTextWriter writer)
		{
			writer.WriteStartElement("imsss:ruleCondition");

			if (!string.IsNullOrEmpty(fReferencedObjective))
				writer.WriteAttributeString("referencedObjective", fReferencedObjective);

			if (fMeasureThreshold != 0.0f)
				writer.WriteAttributeString("measureThreshold",
					XmlConvert.ToString(fMeasureThreshold));

			if (fNot)
				writer.WriteAttributeString("operator", "not");

			// Same first-letter lowering as the other writers, so ObjectiveMeasureGreaterThan
			// becomes "objectiveMeasureGreaterThan".
			string tmp = fCondition.ToString();
			tmp = tmp.Substring(0, 1).ToLowerInvariant() + tmp.Substring(1);
			writer.WriteAttributeString("condition", tmp);

			writer.WriteEndElement();
		}

		public string ReferencedObjective
		{
			get { return fReferencedObjective; }
			set { fReferencedObjective = value; }
		}

		public float MeasureThreshold
		{
			get { return fMeasureThreshold; }
			set { fMeasureThreshold = value; }
		}

		public bool Not
		{
			get { return fNot; }
			set { fNot = value; }
		}

		public ActualRuleCondition Condition
		{
			get { return fCondition; }
			set { fCondition = value; }
		}
	}
}
