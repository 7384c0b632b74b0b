/*
 * Defines the terms a SCORM course player works in: how activities launch, how completion and
 * satisfaction are tracked, the rule, rollup and request enums, and the run-time error codes.
 * IScormPlayer takes navigation requests through SequenceRequest, exposes its Sequence as
 * Sequencer and starts an Activity with StartActivity. ISequenceStore holds Sequence objects keyed
 * by a path and a tag. Several enums share member names but not numbers, so values must be mapped
 * between them by name rather than by casting.
 */
using System;
using System.IO.Packaging;
using System.Security.Cryptography;
using System.Xml.XPath;
using System.Windows.Forms;

using Garviria.OnCourse.Scorm;
using Garviria.OnCourse.Tree;
using Garviria.OnCourse.Properties;

namespace Garviria.OnCourse
{
    namespace Scorm
    {
        /// <summary>
        /// Sco is zero, so an unset type reads as Sco rather than Asset.
        /// </summary>
        public enum ScormType
        {
            Sco = 0,
            Asset = 1
        }

        /// <summary>Indictae the options for loading a scorm activity</summary>
        public enum ScormLaunchOptions
        {
            None = 0,
            NewTab = 1,
            SharedTab = 2
        }

        /// <summary>
        /// Indicate the state of completion for an activity or course as a whole
        /// </summary>
        public enum CompletionStatus
        {
            /// <summary>
            /// Completed is zero, so an unset CompletionStatus reads as Completed; Unknown has to
            /// be assigned explicitly.
            /// </summary>
            Completed = 0,
            Incomplete = 1,
            Unknown = 2
        }

        /// <summary>
        /// Indicate the state of satisfaction for an activity or course as a whole
        /// </summary>
        public enum SatisfiedStatus
        {
            /// <summary>
            /// Satisfied is zero, so an unset SatisfiedStatus reads as Satisfied; Unknown has to be
            /// assigned explicitly.
            /// </summary>
            Satisfied = 0,
            NotStatisfied = 1,
            NotSatisfied = 1,
            Unknown = 2
        }

        /// <summary>Specify the options for randomizing questions within an activity</summary>
        public enum RandomizationTiming
        {
            /// <summary>
            /// Never is zero, so randomization stays off unless a timing is set.
            /// </summary>
            Never = 0,
            Once = 1,
            OnEachNewAttempt = 2
        }

        /// <summary>Identifies when a rule will be enumerated</summary>
        public enum SequencingRuleType
        {
            PreCondition = 0,
            PostCondition = 1,
            ExitCondition = 2
        }

        /// <summary>Indicates the type of rollup rule</summary>
        public enum RollupAction
        {
            Satisfied = 0,
            NotSatisfied = 1,
            Completed = 2,
            Incomplete = 3
        }

        /// <summary>Indicate a particular managed condition</summary>
        public enum RollupRuleActivitySet
        {
            None = 0,
            Any = 1,
            All = 2,
            /// <summary>
            /// AtLeastCount and AtLeastPercent need a threshold that this enum does not hold, so it
            /// has to be stored beside the value.
            /// </summary>
            AtLeastCount = 3,
            AtLeastPercent = 4
        }

        /// <summary>
        /// Indicates the combination option for rollup conditions
        /// </summary>
        public enum ConditionCombination
        {
            /// <summary>
            /// ConditionCombination and RollupConditionCombination use the same numbers for All and
            /// Any, so an int cast between them keeps the meaning.
            /// </summary>
            All = 0,
            Any = 1
        }

        public enum RollupConditionCombination
        {
            All = 0,
            Any = 1
        }

        /// <summary>Indicates the condition for a rollup rule</summary>
        public enum RollupConditionCondition
        {
            /// <summary>
            /// These values match ActualRuleCondition only up to ObjectiveMeasureKnown.
            /// ActualRuleCondition inserts two measure comparisons at 3 and 4, so Completed is 3
            /// here but 5 there, and a raw int cast from Completed onward picks the wrong member.
            /// </summary>
            Satisfied = 0,
            ObjectiveStatusKnown = 1,
            ObjectiveMeasureKnown = 2,
            Completed = 3,
            ActivityProgressKnown = 4,
            Attempted = 5,
            AttemptLimitExceeded = 6,
            TimeLimitExceeded = 7,
            OutsideAvailableTimeRange = 8,
            /// <summary>No condition read: Load refuses a rollupCondition left at it.</summary>
            Unknown = 9
        }

        /// <summary>Indicates a restriction on including activities in a rollup rule</summary>
        public enum RollupConsiderationRestriction
        {
            Always = 0,
            IfAttempted = 1,
            IfNotSkipped = 2,
            IfNotSuspended = 3
        }

        /// <summary>Indicate the result of a rule</summary>
        [Flags]
        public enum RuleAction
        {
            /// <summary>
            /// None is zero; a result with no action set reads as None.
            /// </summary>
            None = 0x0000,
            Skip = 0x0001,
            Disabled = 0x0002,
            HiddenFromChoice = 0x0004,
            StopForwardTraversal = 0x0008,

            /// <summary>
            /// Equals Skip | Disabled | HiddenFromChoice | StopForwardTraversal (1 + 2 + 4 + 8 =
            /// 0xF), so (value &amp; AllPreCondition) keeps only the pre-condition actions.
            /// </summary>
            AllPreCondition = 0x000f,  // bits 0 - 3
            PreConditionActions = 0x000f,

            ExitParent = 0x0010,

            /// <summary>
            /// Equals ExitParent | ExitAll | Retry | RetryAll | Continue | Previous (0x10 + 0x20 +
            /// 0x40 + 0x80 + 0x100 + 0x200 = 0x3F0). Exit at 0x400 lies outside this mask and
            /// outside AllPreCondition, so neither mask test sees it.
            /// </summary>
            AllPostCondition = 0x3f0,  // bits 4 - 9
            PostConditionActions = 0x3f0,

            ExitAll = 0x0020,
            Retry = 0x0040,
            RetryAll = 0x0080,
            Continue = 0x0100,
            Previous = 0x0200,
            Exit = 0x0400,
            /// <summary>
            /// No action read; its bit lies outside both masks and is not Exit, so every rule type
            /// refuses it.
            /// </summary>
            Unknown = 0x0800
        }

        /// <summary>
        /// The set of navigation requests
        /// </summary>
        /// <remarks>
        /// Not synonomous with sequence request as some actions modify navigation in some way rather than ask for something explicitly.
        /// </remarks>
        public enum NavigationRequest
        {
            /// <summary>
            /// The numbers do not line up with SequencingRequest or TerminationRequest: Exit is 8
            /// here, 6 in SequencingRequest and 0 in TerminationRequest. Converting between them by
            /// casting the int gives the wrong member.
            /// </summary>
            Start = 0,
            ResumeAll = 1,
            Continue = 2,
            Previous = 3,
            Choose = 4,
            Abandon = 5,
            AbandonAll = 6,
            SuspendAll = 7,
            Exit = 8,
            ExitAll = 9,
            Forward = 10,
            Backward = 11,
            Unknown = 12
        }

        /// <summary>
        /// The set of sequencing requests;
        /// </summary>
        public enum SequencingRequest
        {
            Start = 0,
            ResumeAll = 1,
            Continue = 2,
            Previous = 3,
            Choice = 4,
            Retry = 5,
            Exit = 6,
            Unknown = 7
        }

        /// <summary>The set of termination requests</summary>
        public enum TerminationRequest
        {
            /// <summary>
            /// Exit is zero, so an unset termination request reads as Exit rather than Unknown.
            /// </summary>
            Exit = 0,
            ExitParent = 1,
            ExitAll = 2,
            SuspendAll = 3,
            Abandon = 4,
            AbandonAll = 5,
            Unknown = 6
        }
        public enum ActualRuleCondition
        {
            /// <summary>
            /// Always is the last member at 11. It is the one condition here with no counterpart in
            /// RollupConditionCondition.
            /// </summary>
            Satisfied = 0,
            ObjectiveStatusKnown = 1,
            ObjectiveMeasureKnown = 2,
            ObjectiveMeasureGreaterThan = 3,
            ObjectiveMeasureLessThan = 4,
            Completed = 5,
            ActivityProgressKnown = 6,
            Attempted = 7,
            AttemptLimitExceeded = 8,
            TimeLimitExceeded = 9,
            OutsideAvailableTimeRange = 10,
            Always = 11
        }

        /// <summary>The set of scorm api error codes</summary>
        public enum ErrorCode
        {
            /// <summary>
            /// Success is zero. Within the 100s, codes ending in 2 concern a call before
            /// initialization and codes ending in 3 a call after termination (122/123, 132/133,
            /// 142/143). The 200s, 300s and 400s hold argument, get/set/commit and data model
            /// errors.
            /// </summary>
            Success = 0,
            GeneralException = 101,
            GeneralInitializationFailure = 102,
            AlreadyInitialized = 103,
            ContentInstanceTerminated = 104,
            GeneralTerminationFailure = 111,
            TerminationBeforeInitialization = 112,
            TerminationAfterTermination = 113,
            RetrieveDataBeforeInitialization = 122,
            RetrieveDataAfterTermination = 123,
            StoreDataBeforeInitialization = 132,
            StoreDataAfterTermination = 133,
            CommitBeforeInitialization = 142,
            CommitAfterTermination = 143,
            GeneralArgumentError = 201,
            GeneralGetFailure = 301,
            GeneralSetFailure = 351,
            GeneralCommitFailure = 391,
            UndefinedDataModelElement = 401,
            UnimplementedDataModelElement = 402,
            DataModelElementValueNotInitialized = 403,
            DataModelElementIsReadOnly = 404,
            DataModelElementIsWriteOnly = 405,
            DataModelElementTypeMismatch = 406,
            DataModelElementValueOutOfRange = 407,
            DataModelDependencyNotEstablished = 408,
            /// <summary>
            /// The 1000-series members continue past the hundreds grouping and cast to int give
            /// 1000 to 1007.
            /// </summary>
            DataModelElementDoesNotHaveChildren = 1000,
            DataModelElementCannotHaveCount = 1001,
            DataModelElementCollectionSetOutOfOrder = 1002,
            DataModelCollectionElementRequestOutOfRange = 1003,
            DataModelElementNotSpecified = 1004,
            UniqueIdentifierConstraintViolated = 1005,
            SmallestPermittedMaximumExceeded = 1006,
            DataModelElementDoesNotHaveVersion = 1007
        }

        public delegate void ActivityEventHandler(Object sender, ActivityEventArgs e);
        public delegate void DataPathEventHandler(Object sender, DataPathEventArgs e);

        /// <summary>Defines the interface to the scorm player</summary>
        public interface IScormPlayer
        {
            /// <summary>
            /// PostClose and PostClearActivity take no arguments and return nothing, so any result
            /// has to be observed through the player's later state.
            /// </summary>
            void PostClose();
            void PostClearActivity();
            /// <summary>
            /// NextValid and PreviousValid are read-only, so callers can only query them; any
            /// change has to come from the player itself.
            /// </summary>
            bool NextValid { get; }
            bool PreviousValid { get; }
            /// <summary>
            /// The argument is typed as object, so what it must hold depends on the request, and
            /// the receiver has to cast it.
            /// </summary>
            void SequenceRequest(NavigationRequest request, object argument);
            void StartActivity(Activity activity);
            Sequence Sequencer { get; }
        }

        /// <summary>Defines the interface to a sequencer persistent store</summary>
        public interface ISequenceStore
        {
            /// <summary>
            /// Add, Contains, Get, Remove and the three-argument Save all key an entry by the path
            /// and tag pair. The one-argument Save has no key argument, so it works from the
            /// Sequence alone.
            /// </summary>
            void Add(string path, string tag, Sequence sequencer);
            bool Contains(string path, string tag);
            Sequence Get(string path, string tag);
            void Remove(string path, string tag);
            void Save(Sequence sequencer);
            void Save(string path, string tag, Sequence sequencer);
            /// <summary>
            /// Flush is a separate call from both Save overloads and takes no arguments.
            /// </summary>
            void Flush();
        }
    }
}
