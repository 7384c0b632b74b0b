/*
 * Keeps per-learner sequencing state for an activity's objectives and for the activity itself,
 * under the activity's lock. Objective state comes from three sources: shared global objectives
 * found through the objective's map infos, the run-time data model keys such as cmi.score.scaled
 * and cmi.objectives.N, and the local fields. ReadGlobalValues copies global values into the
 * fields and the data model. UpdateFromData copies data model values into the fields and marks
 * them dirty, and Flush writes dirty values back to the globals. The rollup getters choose among
 * these sources, and Save and Load keep the fields as hex flag bits and attributes. AttemptProgress
 * keeps the completion of the activity's current attempt, read from cmi.completion_status or set by
 * rollup.
 */
using System;
using System.Xml;
using System.Globalization;

namespace Garviria.OnCourse.Scorm
{
    #region ObjectiveProgress
    /// <summary>
    /// Tracks one objective of one activity. Reads prefer a mapped global value and fall back to
    /// the local fields. The two dirty flags record local changes that Flush has not yet written to
    /// the globals.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("ID = {fObjective.Id}")]
    public class ObjectiveProgress: ICloneable
    {
        /// <summary>
        /// Bit values of the "flags" attribute in Save and Load. A primary objective that is
        /// satisfied sets 0x01, 0x20 and 0x40, so it is written as "61".
        /// </summary>
        private const int FLAG_PRIMARY = 0x00000001;
        private const int FLAG_VALID =   0x00000002;
        private const int FLAG_SUCCESS_DIRTY = 0x00000004;
        private const int FLAG_MEASURE_DIRTY = 0x00000008;
        private const int FLAG_MEASURE_STATUS = 0x00000010;
        private const int FLAG_PROGRESS_STATUS = 0x00000020;
        private const int FLAG_SATISFIED = 0x00000040;

        /// <summary>
        /// The activity whose lock guards every read and write here. Its Item.Sequencing settings
        /// decide whether the objective is tracked at all.
        /// </summary>
        internal Activity fActivity = null;
        private Objective fObjective = null;
        internal DataModel fData = null;

        /// <summary>
        /// Key prefix of this objective's cmi.objectives entry, such as "cmi.objectives.3.". It
        /// stays empty when no entry has a matching id, and every per-objective read and write is
        /// then skipped.
        /// </summary>
        private String fObjectivePrefix = "";
        private bool fInitialized = false;
        /// <summary>
        /// Set from outside and restored by Load. When false and the parent uses current attempt
        /// objective info, the rollup getters read the global objective instead of the local
        /// fields.
        /// </summary>
        private bool fCurrentDataValid = false;
        private Sequence fSequencer = null;

        /// <summary>
        /// Set when the progress or satisfied fields change, or when UpdateFromData reads a status.
        /// Flush writes the satisfied status only while this or fMeasureDirty (for measure-based
        /// objectives) is set.
        /// </summary>
        private bool fSuccessDirty = false;
        private bool fMeasureDirty = false;

        private bool fMeasureStatus = false;
        private bool fProgressStatus = false;
        private bool fSatisfiedStatus = false;
        /// <summary>
        /// The default 1.0 is also what NormalizedMeasure returns for an untracked activity, and
        /// Save omits the measure attribute while it still holds this value.
        /// </summary>
        private float fNormalizedMeasure = 1.0f;

        /// <summary>
        /// The constructor runs Initialize at once. Creating an instance therefore already locates
        /// the data model entry and pulls mapped global values into the fields and the data model.
        /// </summary>
        public ObjectiveProgress(Activity activity, Objective objective, DataModel data, Sequence sequencer)
        {
            fActivity = activity;
            fObjective = objective;
            fData = data;
            fSequencer = sequencer;
            Initialize();
        }

        /// <summary>
        /// A member-wise copy, so no constructor runs Initialize and ReadGlobalValues does not
        /// write the globals into the shared data model. The clone shares the same activity,
        /// objective, data model and sequencer references.
        /// </summary>
        public Object Clone()
        {
            using ( new ActivityLock(fActivity) )
            {
                return MemberwiseClone();
            }
        }

        /// <summary>
        /// fInitialized is set before the scan, so every later call, including calls from
        /// ReadGlobalValues' callers and from the getters, returns at once. The scan tries
        /// cmi.objectives.0.id, then .1.id, and so on, and stops at the first empty id. With ids
        /// "a", "b" and the objective id "b", the prefix becomes "cmi.objectives.1.".
        /// </summary>
        private void Initialize()
        {
            using ( new ActivityLock(fActivity) )
            {
                if (!fInitialized)
                {
                    fInitialized = true;
                    int index = 0;
                    String prefix = "cmi.objectives." + index + ".id";
                    String val = fData.InternalGetValue(prefix);
                    while (!String.IsNullOrEmpty(val))
                    {
                        if (val == fObjective.Id)
                        {
                            fObjectivePrefix = "cmi.objectives." + index + ".";
                            break;
                        }

                        index++;
                        prefix = "cmi.objectives." + index + ".id";
                        val = fData.InternalGetValue(prefix);
                    }
                    ReadGlobalValues();
                }
            }
        }

        /// <summary>
        /// Only the first map that reads satisfied status decides the result. For a measure-based
        /// objective, the global measure is compared with MinNormalizedMeasure: a global measure of
        /// 0.7 against a minimum of 0.6 gives Satisfied, and NaN gives Unknown. With no reading map
        /// the result is Unknown.
        /// </summary>
        internal SatisfiedStatus GetGlobalSatisfiedStatus()
        {
            using ( new ActivityLock(fActivity) )
            {
                foreach (MapInfo map in fObjective.MapInfos)
                {
                    if (map.ReadSatisfiedStatus)
                    {
                        GlobalObjectiveProgress global = GlobalObjectiveProgress.FindGlobalObjective(map, fSequencer);
                        if (fObjective.SatisfiedByMeasure)
                        {
                            if (float.IsNaN(global.NormalizedMeasure))
                            {
                                return SatisfiedStatus.Unknown;
                            }
                            if (global.NormalizedMeasure >= fObjective.MinNormalizedMeasure)
                            {
                                return SatisfiedStatus.Satisfied;
                            }
                            return SatisfiedStatus.NotStatisfied;
                            
                        }
                        return global.Satisfied;
                    }
                }
                return SatisfiedStatus.Unknown;
            }
        }

        /// <summary>
        /// Uses the first map that reads the measure. NaN means that no map reads the measure, or
        /// that the global holds none, and callers test for NaN to fall back to local values.
        /// </summary>
        internal float GetGlobalNormalizedMeasure()
        {
            foreach (MapInfo map in fObjective.MapInfos)
            {
                if (map.ReadNormalizedMeasure)
                {
                    GlobalObjectiveProgress global = GlobalObjectiveProgress.FindGlobalObjective(map, fSequencer);
                    return global.NormalizedMeasure;
                }
            }
            return float.NaN;
        }

        /// <summary>
        /// Copies mapped global values into the local fields and into the data model, so that the
        /// content sees shared results. The primary objective writes the cmi.score.scaled and
        /// cmi.success_status keys, and an objective with a found entry writes its cmi.objectives
        /// keys.
        /// </summary>
        internal void ReadGlobalValues()
        {
            foreach (MapInfo map in fObjective.MapInfos)
            {
                if (map.ReadSatisfiedStatus || map.ReadNormalizedMeasure)
                {
                    GlobalObjectiveProgress global = GlobalObjectiveProgress.FindGlobalObjective(map, fSequencer);

                    if (map.ReadNormalizedMeasure)
                    {
                        String val = null;
                        // A NaN global measure leaves val null. A tracked activity still passes
                        // that null to the score keys, while an untracked one writes nothing.
                        if (!float.IsNaN(global.NormalizedMeasure))
                        {
                            val = global.NormalizedMeasure.ToString(CultureInfo.InvariantCulture);
                            fNormalizedMeasure = global.NormalizedMeasure;
                            fMeasureStatus = true;
                        }

                        if (fActivity.Item.Sequencing.DeliveryControls.Tracked || !String.IsNullOrEmpty(val))
                        {
                            if (fObjective.Primary)
                            {
                                fData.InternalSetValue("cmi.score.scaled", val);
                            }
                            if (!String.IsNullOrEmpty(fObjectivePrefix))
                            {
                                fData.InternalSetValue(fObjectivePrefix + "score.scaled", val);
                            }
                        }
                    }
                    if (map.ReadSatisfiedStatus)
                    {
                        String val = "unknown";
                        switch (global.Satisfied)
                        {
                            case SatisfiedStatus.Satisfied:
                                fProgressStatus = true;
                                fSatisfiedStatus = true;
                                val = "passed";
                                break;
                            case SatisfiedStatus.NotStatisfied:
                                fProgressStatus = true;
                                fSatisfiedStatus = false;
                                val = "failed";
                                break;
                            // An Unknown global clears the local statuses only for tracked
                            // activities. Otherwise they keep their current values and val stays
                            // "unknown".
                            case SatisfiedStatus.Unknown:
                                if( fActivity.Item.Sequencing.DeliveryControls.Tracked )
                                {
                                    fProgressStatus = false;
                                    fSatisfiedStatus = false;
                                }
                                break;                              
                        }
                        // For a measure-based objective, a scaled score already in the data model
                        // overrides the global status. A score of "0.8" with a minimum of 0.6
                        // gives "passed". The primary objective reads cmi.score.scaled first and
                        // falls back to its own entry.
                        if (fObjective.SatisfiedByMeasure)
                        {
                            String measureStr = null;
                            if (fObjective.Primary)
                            {
                                measureStr = fData.InternalGetValue("cmi.score.scaled");
                            }
                            if (String.IsNullOrEmpty(measureStr) && !String.IsNullOrEmpty(fObjectivePrefix))
                            {
                                measureStr = fData.InternalGetValue(fObjectivePrefix + "score.scaled");
                            }

                            float measure;
                            if (!String.IsNullOrEmpty(measureStr) && float.TryParse(measureStr, NumberStyles.Float, CultureInfo.InvariantCulture, out measure))
                            {
                                float passingScore = fObjective.MinNormalizedMeasure;
                                if (measure >= passingScore)
                                {
                                    val = "passed";
                                }
                                else
                                {
                                    val = "failed";
                                }
                            }
                        }
                        // The primary key gets an empty string in place of "unknown", while the
                        // objective entry receives "unknown" itself. Untracked activities write
                        // only a definite passed or failed.
                        if (fActivity.Item.Sequencing.DeliveryControls.Tracked || (!String.IsNullOrEmpty(val) && val != "unknown"))
                        {
                            if (fObjective.Primary)
                            {
                                fData.InternalSetValue("cmi.success_status", val == "unknown" ? "" : val);
                            }
                            if (!String.IsNullOrEmpty(fObjectivePrefix))
                            {
                                fData.InternalSetValue(fObjectivePrefix + "success_status", val);
                            }
                        }
                    }
                }
            }
            // The fields now mirror the globals, so nothing is pending for Flush.
            fSuccessDirty = false;
            fMeasureDirty = false;
        }

        /// <summary>
        /// Works out passed, failed or unknown from the data model. For the primary objective the
        /// threshold comes from cmi.scaled_passing_score, not from the objective's
        /// MinNormalizedMeasure, and status and score fall back to the objective entry. A
        /// non-primary objective without a found entry has no status and no measure.
        /// </summary>
        private String GetSuccessStatusFromData()
        {
            String val = null;
            String minSatisfiedNormalMeasure = fObjective.MinNormalizedMeasure.ToString(CultureInfo.InvariantCulture);
            String measure = null;
            if (fObjective.Primary)
            {
                val = fData.InternalGetValue("cmi.success_status");
                minSatisfiedNormalMeasure = fData.InternalGetValue("cmi.scaled_passing_score");
                measure = fData.InternalGetValue("cmi.score.scaled");
                if (!String.IsNullOrEmpty(fObjectivePrefix))
                {
                    if (String.IsNullOrEmpty(val))
                    {
                        val = fData.InternalGetValue(fObjectivePrefix + "success_status");
                    }
                    if (String.IsNullOrEmpty(measure))
                    {
                        measure = fData.InternalGetValue(fObjectivePrefix + "score.scaled");
                    }
                }
            }
            else if (!String.IsNullOrEmpty(fObjectivePrefix))
            {
                val = fData.InternalGetValue(fObjectivePrefix + "success_status");
                measure = fData.InternalGetValue(fObjectivePrefix + "score.scaled");
            }

            // A status-based objective returns the raw value, which may be null or empty. Callers
            // treat that the same as "unknown".
            if (!fObjective.SatisfiedByMeasure)
            {
                return val;
            }
            
            // An empty threshold happens when the primary objective has no
            // cmi.scaled_passing_score. The stored status is then used as it stands.
            if (String.IsNullOrEmpty(minSatisfiedNormalMeasure))
            {
                return String.IsNullOrEmpty(val) ? "unknown" : val;
            }
            
            if (String.IsNullOrEmpty(measure))
            {
                return "unknown";
            }

            Double minScore;
            Double realScore;
            // With a threshold of "0.5" and a score of "0.45" the result is "failed". If either
            // string fails to parse, the stored status is returned instead.
            if (Double.TryParse(minSatisfiedNormalMeasure, NumberStyles.Float, CultureInfo.InvariantCulture, out minScore) && Double.TryParse(measure, NumberStyles.Float, CultureInfo.InvariantCulture, out realScore))
            {
                if (realScore >= minScore)
                {
                    return "passed";
                }
                return "failed";
            }

            return val;
        }

        /// <summary>
        /// The primary objective prefers cmi.score.scaled over its own entry. An objective without
        /// a found entry gets "", which callers read as "no measure".
        /// </summary>
        private String GetNormalizedMeasureFromData()
        {
            String val = "";
            if (fObjective.Primary)
            {
                val = fData.InternalGetValue("cmi.score.scaled");
                if (String.IsNullOrEmpty(val) && !String.IsNullOrEmpty(fObjectivePrefix))
                {
                    val = fData.InternalGetValue(fObjectivePrefix + "score.scaled");
                }
            }
            else if (!String.IsNullOrEmpty(fObjectivePrefix))
            {
                val = fData.InternalGetValue(fObjectivePrefix + "score.scaled");
            }
            return val;
        }

        /// <summary>
        /// Pulls the content's score and success status into the local fields and forces the
        /// matching dirty flag on, so the next Flush publishes them even if they equal the old
        /// values. Empty or "unknown" data leaves the fields as they are.
        /// </summary>
        public void UpdateFromData()
        {
            using ( new ActivityLock(fActivity) )
            {
                String measureStr = GetNormalizedMeasureFromData();
                float measure;
                if (!String.IsNullOrEmpty(measureStr))
                {
                    SetMeasureStatus(true);
                    // A score string that does not parse is stored as a measure of 0.
                    if (!fMeasureStatus || !float.TryParse(measureStr, NumberStyles.Float, CultureInfo.InvariantCulture, out measure))
                    {
                        measure = 0;
                    }
                    SetNormalizedMeasure(measure);
                    fMeasureDirty = true;
                }

                String val = GetSuccessStatusFromData();
                if (!String.IsNullOrEmpty(val) && val != "unknown")
                {
                    SetProgressStatus(true);
                    SetSatisfiedStatus(val == "passed");
                    fSuccessDirty = true;
                }
            }
        }

        /// <summary>
        /// Each of these four setters marks its dirty flag only when the value actually changes.
        /// Repeating the same value therefore does not trigger a Flush write.
        /// </summary>
        private void SetProgressStatus(bool val)
        {
            if (fProgressStatus != val)
            {
                fSuccessDirty = true;
                fProgressStatus = val;
            }
        }

        private void SetSatisfiedStatus(bool val)
        {
            if (fSatisfiedStatus != val)
            {
                fSuccessDirty = true;
                fSatisfiedStatus = val;
            }
        }

        private void SetMeasureStatus(bool val)
        {
            if (fMeasureStatus != val)
            {
                fMeasureDirty = true;
                fMeasureStatus = val;
            }
        }

        private void SetNormalizedMeasure(float val)
        {
            if (fNormalizedMeasure != val)
            {
                fMeasureDirty = true;
                fNormalizedMeasure = val;
            }
        }

        internal bool MeasureDirty
        {
            get
            {
                return fMeasureDirty;
            }
        }

        internal bool SuccessDirty
        {
            get
            {
                return fSuccessDirty;
            }
        }

        /// <summary>
        /// Publishes dirty local values to every global objective that a map lets this objective
        /// write, then clears both dirty flags. An untracked activity returns early and keeps its
        /// dirty flags set.
        /// </summary>
        internal void Flush()
        {
            if (!fActivity.Item.Sequencing.DeliveryControls.Tracked)
                return;

            foreach (MapInfo map in fObjective.MapInfos)
            {
                if (map.WriteSatisfiedStatus || map.WriteNormalizedMeasure)
                {
                    GlobalObjectiveProgress global = GlobalObjectiveProgress.FindGlobalObjective(map, fSequencer);

                    if (map.WriteSatisfiedStatus)
                    {
                        // A measure-based objective derives the global satisfied status only from
                        // the measure and only while the measure is dirty. A measure of 0.55
                        // against a minimum of 0.6 writes NotStatisfied.
                        if (fObjective.SatisfiedByMeasure)
                        {
                            if (fMeasureDirty)
                            {
                                float normMeasure = float.NaN;
                                // Without a local measure status the data model score is used. An
                                // empty string keeps NaN and leaves the global status untouched,
                                // while a string that fails to parse leaves 0, because TryParse
                                // writes 0 on failure.
                                if (!fMeasureStatus)
                                {
                                    String measureStr = GetNormalizedMeasureFromData();
                                    if (!String.IsNullOrEmpty(measureStr))
                                    {
                                        float.TryParse(measureStr, NumberStyles.Float, CultureInfo.InvariantCulture, out normMeasure);
                                    }
                                }
                                else
                                {
                                    normMeasure = fNormalizedMeasure;
                                }

                                if (!float.IsNaN(normMeasure))
                                {
                                    if (normMeasure >= fObjective.MinNormalizedMeasure)
                                    {
                                        global.Satisfied = SatisfiedStatus.Satisfied;
                                    }
                                    else
                                    {
                                        global.Satisfied = SatisfiedStatus.NotStatisfied;
                                    }
                                }
                            }
                        }
                        else if (fSuccessDirty)
                        {
                            // When progress is not set locally, the status is re-derived from the
                            // data model, and anything other than passed or failed writes Unknown
                            // to the global.
                            if (!fProgressStatus)
                            {
                                String val = GetSuccessStatusFromData();

                                switch (val)
                                {
                                    case "passed":
                                        global.Satisfied = SatisfiedStatus.Satisfied;
                                        break;
                                    case "failed":
                                        global.Satisfied = SatisfiedStatus.NotStatisfied;
                                        break;
                                    default:
                                        global.Satisfied = SatisfiedStatus.Unknown;
                                        break;
                                }
                            }
                            else if (fSatisfiedStatus)
                            {
                                global.Satisfied = SatisfiedStatus.Satisfied;
                            }
                            else
                            {
                                global.Satisfied = SatisfiedStatus.NotStatisfied;
                            }
                        }
                    }
                    if (map.WriteNormalizedMeasure && fMeasureDirty)
                    {
                        // Without a local measure status the global measure comes from the data
                        // model. An empty or unparseable score writes NaN, which the global
                        // readers treat as "no measure".
                        if (!fMeasureStatus)
                        {
                            String measureStr = GetNormalizedMeasureFromData();
                            float measure;
                            if (String.IsNullOrEmpty(measureStr) || !float.TryParse(measureStr, NumberStyles.Float, CultureInfo.InvariantCulture, out measure))
                            {
                                global.NormalizedMeasure = float.NaN;
                            }
                            else
                            {
                                global.NormalizedMeasure = measure;
                            }
                        }
                        else
                        {
                            global.NormalizedMeasure = fNormalizedMeasure;
                        }
                    }
                }
            }
            fMeasureDirty = false;
            fSuccessDirty = false;
        }

        internal Objective Objective
        {
            get
            {
                return fObjective;
            }
        }

        internal bool CurrentDataValid
        {
            get
            {
                return fCurrentDataValid;
            }
            set
            {
                fCurrentDataValid = value;
            }
        }

        /// <summary>
        /// Progress as rollup sees it. The parent's UseCurrentAttemptObjectiveInfo setting,
        /// together with fCurrentDataValid and the parent's Active flag, decides whether stored
        /// progress counts. In extended rollup the plain ProgressStatus is used unfiltered.
        /// </summary>
        public bool ProgressStatusForRollup
        {
            get
            {
                using ( new ActivityLock(fActivity) )
                {
                    if (!fCurrentDataValid && fActivity.Parent != null && fActivity.Parent.Item.Sequencing.ControlMode.UseCurrentAttemptObjectiveInfo)
		                return GetGlobalSatisfiedStatus() != SatisfiedStatus.Unknown;

                    if (fSequencer != null && fSequencer.InExtendedRollup)
                        return this.ProgressStatus;

                    if (!this.ProgressStatus)
                            return false;
                    
                    // Under current-attempt rules, a known status counts only while the parent
                    // attempt is active.
                    if (fActivity.Parent != null && 
                        fActivity.Parent.Item.Sequencing.ControlMode.UseCurrentAttemptObjectiveInfo &&
                        !fActivity.Parent.Active)
                    {
                        return false;
                    }
                    return true;
                }
            }
        }

        /// <summary>
        /// Untracked activities always report no progress. For measure-based objectives, progress
        /// means a measure exists, except while the activity is active and
        /// MeasureSatisfactionIfActive is off. Otherwise a known mapped global status counts as
        /// progress before the local field.
        /// </summary>
        public bool ProgressStatus
        {
            get
            {
                using ( new ActivityLock(fActivity) )
                {
                    Initialize();
                    if (!fActivity.Item.Sequencing.DeliveryControls.Tracked)
                    {
                        return false;
                    }
                    if (fObjective.SatisfiedByMeasure)
                    {
                        if (!fActivity.Item.Sequencing.RollupConsiderations.MeasureSatisfactionIfActive && fActivity.Active)
                        {
                            return false;
                        }
                        return MeasureStatus;
                    }
                    
                    SatisfiedStatus satisfield = GetGlobalSatisfiedStatus();
                    if (satisfield != SatisfiedStatus.Unknown)
                    {
                        return true;
                    }

                    return fProgressStatus;
                }
            }
        }

        /// <summary>
        /// Follows the same source order as ProgressStatus. A NormalizedMeasure of 0.75 against a
        /// minimum of 0.8 gives false, and so does a missing measure.
        /// </summary>
        public bool StatisfiedStatus
        {
            get
            {
                using ( new ActivityLock(fActivity) )
                {
                    Initialize();
                    if (!fActivity.Item.Sequencing.DeliveryControls.Tracked)
                    {
                        return false;
                    }
                    if (fObjective.SatisfiedByMeasure)
                    {
                        if (!fActivity.Item.Sequencing.RollupConsiderations.MeasureSatisfactionIfActive && fActivity.Active)
                        {
                            return false;
                        }
                        return MeasureStatus && NormalizedMeasure >= fObjective.MinNormalizedMeasure;
                    }

                    SatisfiedStatus satisfield = GetGlobalSatisfiedStatus();
                    if (satisfield != SatisfiedStatus.Unknown)
                    {
                        return satisfield == SatisfiedStatus.Satisfied;
                    }

                    return fSatisfiedStatus;
                }
            }
        }

        /// <summary>
        /// Applies the same current-attempt filtering as ProgressStatusForRollup to the
        /// three-valued status. A known status becomes Unknown when the parent uses current attempt
        /// info and is not active.
        /// </summary>
        public SatisfiedStatus ObjectiveSatisfiedStatusForRollup
        {
            get
            {
                using ( new ActivityLock(fActivity) )
                {
                    if (!fCurrentDataValid && fActivity.Parent != null && fActivity.Parent.Item.Sequencing.ControlMode.UseCurrentAttemptObjectiveInfo)
		                return GetGlobalSatisfiedStatus();

                    SatisfiedStatus status = this.ObjectiveSatisfiedStatus;
                    if (fSequencer != null && fSequencer.InExtendedRollup)
                        return status;

                    if (status != SatisfiedStatus.Unknown)
                    {
                        if (fActivity.Parent != null && 
                            fActivity.Parent.Item.Sequencing.ControlMode.UseCurrentAttemptObjectiveInfo &&
                            !fActivity.Parent.Active)
                        {
                            return SatisfiedStatus.Unknown;
                        }
                    }
                    return status;
                }
            }
        }

        /// <summary>
        /// Combines ProgressStatus and StatisfiedStatus into one value: no progress gives Unknown.
        /// The setter writes the local fields through the change-tracking setters, so a real change
        /// marks the status dirty for Flush, and it is ignored for untracked activities.
        /// </summary>
        public SatisfiedStatus ObjectiveSatisfiedStatus
        {
            get
            {
                using ( new ActivityLock(fActivity) )
                {
                    if (!ProgressStatus)
                        return SatisfiedStatus.Unknown;
                    return StatisfiedStatus ? SatisfiedStatus.Satisfied : SatisfiedStatus.NotStatisfied;
                }
            }
            set
            {
                using ( new ActivityLock(fActivity) )
                {
                    Initialize();
                    if (!fActivity.Item.Sequencing.DeliveryControls.Tracked)
                    {
                        return;
                    }
                    switch (value)
                    {
                        case SatisfiedStatus.Unknown:
                            SetProgressStatus(false);
                            SetSatisfiedStatus(false);
                            break;
                        case SatisfiedStatus.Satisfied:
                            SetProgressStatus(true);
                            SetSatisfiedStatus(true);
                            break;
                        case SatisfiedStatus.NotStatisfied:
                            SetProgressStatus(true);
                            SetSatisfiedStatus(false);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Under current-attempt rules with stale local data, only the presence of a global measure
        /// counts. Otherwise this mirrors ProgressStatusForRollup, but for the measure.
        /// </summary>
        public bool MeasureStatusForRollup
        {
            get
            {
                using ( new ActivityLock(fActivity) )
                {
                    if (!fCurrentDataValid && fActivity.Parent != null && fActivity.Parent.Item.Sequencing.ControlMode.UseCurrentAttemptObjectiveInfo)
                        return !float.IsNaN(GetGlobalNormalizedMeasure());

                    if (fSequencer != null && fSequencer.InExtendedRollup)
                        return this.MeasureStatus;

                    if (! this.MeasureStatus)
                        return false;
                    
                    if (fActivity.Parent != null && 
                        fActivity.Parent.Item.Sequencing.ControlMode.UseCurrentAttemptObjectiveInfo &&
                        !fActivity.Parent.Active)
                    {
                        return false;
                    }
                    return true;
                }
            }
        }

        /// <summary>
        /// A mapped global measure counts as a measure status even when the local flag is false.
        /// The setter goes through SetMeasureStatus, so a change marks the measure dirty.
        /// </summary>
        public bool MeasureStatus
        {
            get
            {
                using ( new ActivityLock(fActivity) )
                {
                    Initialize();
                    if (!fActivity.Item.Sequencing.DeliveryControls.Tracked)
                    {
                        return false;
                    }
                    float global = GetGlobalNormalizedMeasure();
                    if (!float.IsNaN(global))
                    {
                        return true;
                    }
                    return fMeasureStatus;
                }
            }
            set
            {
                using ( new ActivityLock(fActivity) )
                {
                    Initialize();
                    SetMeasureStatus(value);
                }
            }
        }

        /// <summary>
        /// A mapped global measure takes precedence over the local field. An untracked activity
        /// reads 1.0, and writes to it are ignored.
        /// </summary>
        public float NormalizedMeasure
        {
            get
            {
                using ( new ActivityLock(fActivity) )
                {
                    Initialize();
                    if (!fActivity.Item.Sequencing.DeliveryControls.Tracked)
                    {
                        return 1.0f;
                    }
                    float global = GetGlobalNormalizedMeasure();
                    if (!float.IsNaN(global))
                    {
                        return global;
                    }
                    return fNormalizedMeasure;
                }
            }
            set
            {
                using ( new ActivityLock(fActivity) )
                {
                    Initialize();
                    if (!fActivity.Item.Sequencing.DeliveryControls.Tracked)
                    {
                        return;
                    }
                    SetNormalizedMeasure(value);
                }
           	}
        }

        /// <summary>
        /// Writes one "objective" element, but only when NeedsSave finds state to keep. The primary
        /// objective is identified by FLAG_PRIMARY rather than by an id, and both the measure and
        /// the flags attributes are left out at their defaults, 1.0 and 0.
        /// </summary>
        internal void Save(XmlWriter writer)
		{
            if (NeedsSave())
            {
			    writer.WriteStartElement("objective");
                int flags = 0;
                if (fObjective.Primary)
                {
                    flags |= FLAG_PRIMARY;
                }
                else if (!String.IsNullOrEmpty(fObjective.Id))
                {
                    writer.WriteAttributeString("id", fObjective.Id);
                }

                if (fSuccessDirty)
                {
                    flags |= FLAG_SUCCESS_DIRTY;
                }
                if (fMeasureDirty)
                {
                    flags |= FLAG_MEASURE_DIRTY;
                }
                
                if (fCurrentDataValid)
                {
                    flags |= FLAG_VALID;
                }
                if (fMeasureStatus)
                {
                    flags |= FLAG_MEASURE_STATUS;
                }

                if (fNormalizedMeasure != 1.0f)
                {
                    writer.WriteAttributeString("measure", fNormalizedMeasure.ToString(CultureInfo.InvariantCulture));
                }

                if (fProgressStatus)
                {
                    flags |= FLAG_PROGRESS_STATUS;
                }
                if (fSatisfiedStatus)
                {
                    flags |= FLAG_SATISFIED;
                }

                if (flags != 0)
                {
                    // Flags are written as lowercase hex without a prefix, so 0x61 becomes "61",
                    // which Load parses with NumberStyles.HexNumber.
                    writer.WriteAttributeString("flags", flags.ToString("x", CultureInfo.InvariantCulture) );
                }

                writer.WriteEndElement();
            }
		}

        /// <summary>
        /// Reads an "objective" element and applies it to the first of the activity's objectives
        /// that matches: by the primary flag, or else by id. The fields are set directly, not
        /// through the setters, so the dirty flags come only from the saved bits. An element with
        /// no match is consumed and ignored.
        /// </summary>
        internal static void Load(XmlTextReader xml, Activity activity, Sequence sequencer)
        {
            String id = String.Empty;
            int flags = 0;
            float measure = float.NaN;
            while (xml.MoveToNextAttribute())
            {
                String attrib = xml.Name;
                switch (attrib)
                {
                    case "id":
                        id = xml.Value;
                        break;
                    case "flags":
                        // A flags value that does not parse leaves flags at 0, so the element then
                        // matches only a non-primary objective with the same id.
                        int.TryParse(xml.Value, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out flags);
                        break;
                    case "measure":
                        if (!float.TryParse(xml.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out measure))
                        {
                            measure = float.NaN;
                        }
                        break;
                }
            }
            bool primary = (flags & FLAG_PRIMARY) != 0;

            foreach (ObjectiveProgress objProgress in activity.ObjectivesProgress)
            {
                if ((primary && objProgress.Objective.Primary) || (!primary && objProgress.Objective.Id == id))
                {
                    objProgress.fSuccessDirty = (flags & FLAG_SUCCESS_DIRTY) != 0;
                    objProgress.fMeasureDirty = (flags & FLAG_MEASURE_DIRTY) != 0;
                    objProgress.fCurrentDataValid = (flags & FLAG_VALID) != 0;
                    objProgress.fProgressStatus = (flags & FLAG_PROGRESS_STATUS) != 0;
                    objProgress.fMeasureStatus = (flags & FLAG_MEASURE_STATUS) != 0;
                    objProgress.fSatisfiedStatus = (flags & FLAG_SATISFIED) != 0;
                    // A missing or unparseable measure attribute keeps the objective's current
                    // measure rather than resetting it.
                    if (!float.IsNaN(measure))
                    {
                        objProgress.fNormalizedMeasure = measure;
                    }
                    break;
                }
            }

            // Skip moves the reader past this element and any children, onto the next node.
            xml.MoveToElement();
            xml.Skip();
        }

        /// <summary>
        /// An objective with neither the primary flag nor an id could not be matched again by Load,
        /// so it is never saved. Otherwise any value that differs from its constructor default
        /// triggers a save.
        /// </summary>
        internal bool NeedsSave()
        {
            if ((fObjective.Primary || !String.IsNullOrEmpty(fObjective.Id)) && 
                (fSuccessDirty || fMeasureDirty || fCurrentDataValid || fMeasureStatus || fNormalizedMeasure != 1.0f || fProgressStatus || fSatisfiedStatus))
            {
                return true;
            }
            return false;
        }
    }

    #endregion

    #region ActivityProgress
    /// <summary>
    /// Tracks attempt-level data for one activity: durations, the attempt count and whether
    /// progress is recorded. Each access holds the activity lock, and ProgressStatus is forced
    /// false for untracked activities.
    /// </summary>
    public class ActivityProgress: ICloneable
    {
        internal Activity fActivity = null;
        private bool fProgressStatus = false;
        private TimeSpan fAbsoluteDuration = new TimeSpan(0);
        private TimeSpan fExperiencedDuration = new TimeSpan(0);
        private int fAttemptCount = 0;

        public ActivityProgress(Activity activity)
        {
            fActivity = activity;
        }

        /// <summary>
        /// Copies the four fields under the lock. The clone refers to the same activity.
        /// </summary>
        public Object Clone()
        {
            using ( new ActivityLock(fActivity) )
            {
                ActivityProgress newProgress = new ActivityProgress(fActivity);
                newProgress.fProgressStatus = fProgressStatus;
                newProgress.fAbsoluteDuration = fAbsoluteDuration;
                newProgress.fExperiencedDuration = fExperiencedDuration;
                newProgress.fAttemptCount = fAttemptCount;
                return newProgress;
            }
        }

        /// <summary>
        /// Reads false and ignores writes when the activity is untracked, while the stored field
        /// keeps its last value.
        /// </summary>
        public bool ProgressStatus
        {
            get
            {
                using ( new ActivityLock(fActivity) )
                {
                    if (!fActivity.Item.Sequencing.DeliveryControls.Tracked)
                    {
                        return false;
                    }
                    return fProgressStatus;
                }
            }
            set
            {
                using ( new ActivityLock(fActivity) )
                {
                    if (!fActivity.Item.Sequencing.DeliveryControls.Tracked)
                    {
                        return;
                    }
                    fProgressStatus = value;
                }
            }
        }

        public TimeSpan AbsoluteDuration
        {
            get
            {
                using ( new ActivityLock(fActivity) )
                {
                    return fAbsoluteDuration;
                }
            }
            set
            {
                using ( new ActivityLock(fActivity) )
                {
                    fAbsoluteDuration = value;
                }
            }
        }

        public TimeSpan ExperiencedDuration
        {
            get
            {
                using ( new ActivityLock(fActivity) )
                {
                    return fExperiencedDuration;
                }
            }
            set
            {
                using ( new ActivityLock(fActivity) )
                {
                    fExperiencedDuration = value;
                }
            }
        }

        public int AttemptCount
        {
            get
            {
                using ( new ActivityLock(fActivity) )
                {
                    return fAttemptCount;
                }
            }
            set
            {
                using ( new ActivityLock(fActivity) )
                {
                    fAttemptCount = value;
                }
            }
        }

        /// <summary>
        /// Writes attributes onto the element the writer has open at the moment, and nothing at all
        /// unless progress is recorded. Zero durations and a zero count are omitted.
        /// TimeSpan.ToString uses the constant format, so 1 hour 5 minutes 30 seconds is written as
        /// "01:05:30", which TimeSpan.TryParse reads back.
        /// </summary>
        internal void Save(XmlWriter writer)
		{
            if (fProgressStatus)
            {
                if (fAbsoluteDuration.Ticks > 0)
                {
                    writer.WriteAttributeString("absolute", fAbsoluteDuration.ToString() );
                }
                if (fExperiencedDuration.Ticks > 0)
                {
                    writer.WriteAttributeString("experienced", fExperiencedDuration.ToString() );
                }
                if (fAttemptCount > 0)
                {
                    writer.WriteAttributeString("attemptCount", fAttemptCount.ToString(CultureInfo.InvariantCulture));
                }
            }
		}

        /// <summary>
        /// Marks progress as recorded whatever attributes are present, matching Save, which writes
        /// data only while fProgressStatus is set. A value that fails to parse becomes zero,
        /// because TryParse assigns the default on failure.
        /// </summary>
        internal void Load(XmlTextReader xml)
        {
            fProgressStatus = true;

            while (xml.MoveToNextAttribute())
            {
                String attrib = xml.Name;
                switch (attrib)
                {
                    case "absolute":
                        TimeSpan.TryParse(xml.Value, out fAbsoluteDuration);
                        break;
                    case "experienced":
                        TimeSpan.TryParse(xml.Value, out fExperiencedDuration);
                        break;
                    case "attemptCount":
                        // This int.TryParse uses the current culture. Save writes the count with
                        // the invariant culture.
                        int.TryParse(xml.Value, out fAttemptCount);
                        break;
                }
            }

            // Returns the reader to the element node without skipping past it, unlike
            // ObjectiveProgress.Load.
            xml.MoveToElement();
        }
    }

    #endregion

    #region AttemptProgress
    /// <summary>
    /// Tracks the completion of the current attempt on one activity: whether it is known and
    /// whether it is completed. For a leaf the content's cmi.completion_status feeds it through
    /// UpdateFromData; for a cluster rollup sets it. Dirty records a status read from the content
    /// since SetCurrentDataValid last cleared it.
    /// </summary>
    public class AttemptProgress: ICloneable
    {
        /// <summary>
        /// Bit values of the "attempt" attribute in Save and Load.
        /// </summary>
        private const int FLAG_PROGRESS_STATUS = 0x00000001;
        private const int FLAG_COMPLETED = 0x00000002;
        private const int FLAG_VALID = 0x00000004;
        private const int FLAG_DIRTY = 0x00000008;

        internal Activity fActivity = null;
        internal DataModel fData = null;
        private Sequence fSequencer = null;

        private bool fProgressStatus = false;
        private bool fCompletionStatus = false;
        private bool fCurrentDataValid = false;
        private bool fDirty = false;

        public AttemptProgress(Activity activity, Sequence sequencer)
        {
            fActivity = activity;
            fData = activity.Data;
            fSequencer = sequencer;
        }

        public Object Clone()
        {
            using ( new ActivityLock(fActivity) )
            {
                AttemptProgress newProgress = new AttemptProgress(fActivity, fSequencer);
                newProgress.fData = fData;
                newProgress.fProgressStatus = fProgressStatus;
                newProgress.fCompletionStatus = fCompletionStatus;
                newProgress.fCurrentDataValid = fCurrentDataValid;
                newProgress.fDirty = fDirty;
                return newProgress;
            }
        }

        internal bool CurrentDataValid
        {
            get { return fCurrentDataValid; }
            set { fCurrentDataValid = value; }
        }

        internal bool Dirty
        {
            get { return fDirty; }
            set { fDirty = value; }
        }

        /// <summary>
        /// Pulls the content's completion status (as the content would read it back, so a
        /// completion threshold and progress measure decide it when set) into the fields. Empty or
        /// "unknown" leaves them as they are.
        /// </summary>
        public void UpdateFromData()
        {
            using ( new ActivityLock(fActivity) )
            {
                if (fData == null)
                    return;
                string val = fData.GetCompletionStatus(fData.InternalGetValue("cmi.completion_status"));
                if (!String.IsNullOrEmpty(val) && val != "unknown" && val != "not attempted")
                {
                    AttemptCompletionStatus = (val == "completed") ? Scorm.CompletionStatus.Completed : Scorm.CompletionStatus.Incomplete;
                    fDirty = true;
                }
            }
        }

        /// <summary>
        /// False for an untracked activity, whatever is stored.
        /// </summary>
        public bool ProgressStatus
        {
            get
            {
                using ( new ActivityLock(fActivity) )
                {
                    if (!fActivity.Item.Sequencing.DeliveryControls.Tracked)
                    {
                        return false;
                    }
                    return fProgressStatus;
                }
            }
        }

        /// <summary>
        /// Sets the attempt completed (true) or incomplete (false); either way its progress is known.
        /// </summary>
        public bool CompletionStatus
        {
            set
            {
                AttemptCompletionStatus = value ? Scorm.CompletionStatus.Completed : Scorm.CompletionStatus.Incomplete;
            }
        }

        /// <summary>
        /// Unknown while no progress is recorded. Setting a value marks Dirty only when it changes;
        /// an untracked activity ignores it.
        /// </summary>
        public CompletionStatus AttemptCompletionStatus
        {
            get
            {
                using ( new ActivityLock(fActivity) )
                {
                    if (!ProgressStatus)
                        return Scorm.CompletionStatus.Unknown;
                    return fCompletionStatus ? Scorm.CompletionStatus.Completed : Scorm.CompletionStatus.Incomplete;
                }
            }
            set
            {
                using ( new ActivityLock(fActivity) )
                {
                    if (!fActivity.Item.Sequencing.DeliveryControls.Tracked)
                    {
                        return;
                    }
                    bool progress = value != Scorm.CompletionStatus.Unknown;
                    bool completed = value == Scorm.CompletionStatus.Completed;
                    if (progress != fProgressStatus || completed != fCompletionStatus)
                    {
                        fDirty = true;
                        fProgressStatus = progress;
                        fCompletionStatus = completed;
                    }
                }
            }
        }

        /// <summary>
        /// Completion as rollup sees it: under the parent's UseCurrentAttemptProgressInfo, a status
        /// left from an earlier attempt, or one read while the parent is not active, counts as
        /// Unknown. In extended rollup the plain status is used.
        /// </summary>
        public CompletionStatus AttemptCompletionStatusForRollup
        {
            get
            {
                using ( new ActivityLock(fActivity) )
                {
                    CompletionStatus status = AttemptCompletionStatus;
                    if (fSequencer != null && fSequencer.InExtendedRollup)
                        return status;

                    if (fActivity.Parent != null &&
                        fActivity.Parent.Item.Sequencing.ControlMode.UseCurrentAttemptProgressInfo &&
                        (!fCurrentDataValid || !fActivity.Parent.Active))
                    {
                        return Scorm.CompletionStatus.Unknown;
                    }
                    return status;
                }
            }
        }

        /// <summary>
        /// The time spent in the attempt, as the data model's cmi.total_time holds it.
        /// </summary>
        public TimeSpan AbsoluteDuration
        {
            get
            {
                using ( new ActivityLock(fActivity) )
                {
                    if (fData == null)
                        return new TimeSpan(0);
                    string total = fData.InternalGetValue("cmi.total_time");
                    try
                    {
                        return String.IsNullOrEmpty(total) ? new TimeSpan(0) : fData.StringToTimeSpan(total);
                    }
                    catch (FormatException)
                    {
                        return new TimeSpan(0);
                    }
                }
            }
        }

        internal bool NeedsSave()
        {
            return fProgressStatus || fCurrentDataValid || fDirty;
        }

        /// <summary>
        /// Writes one "attempt" attribute (hex flags) onto the activity element the writer has
        /// open, and nothing when NeedsSave finds no state.
        /// </summary>
        internal void Save(XmlWriter writer)
        {
            if (NeedsSave())
            {
                int flags = 0;
                if (fProgressStatus)
                    flags |= FLAG_PROGRESS_STATUS;
                if (fCompletionStatus)
                    flags |= FLAG_COMPLETED;
                if (fCurrentDataValid)
                    flags |= FLAG_VALID;
                if (fDirty)
                    flags |= FLAG_DIRTY;
                writer.WriteAttributeString("attempt", flags.ToString("x", CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// Reads the "attempt" attribute of the activity element and returns the reader to that
        /// element.
        /// </summary>
        internal void Load(XmlTextReader xml)
        {
            while (xml.MoveToNextAttribute())
            {
                if (xml.Name == "attempt")
                {
                    int flags = 0;
                    int.TryParse(xml.Value, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out flags);
                    fProgressStatus = (flags & FLAG_PROGRESS_STATUS) != 0;
                    fCompletionStatus = (flags & FLAG_COMPLETED) != 0;
                    fCurrentDataValid = (flags & FLAG_VALID) != 0;
                    fDirty = (flags & FLAG_DIRTY) != 0;
                }
            }
            xml.MoveToElement();
        }
    }

    #endregion
}
