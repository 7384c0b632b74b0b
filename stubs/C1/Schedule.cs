/*
 * Stand-in for the ComponentOne WPF scheduler (C1.WPF.Schedule), a library that is not served: compile only, with
 * the types its callers name. The add-in names an appointment as the data a scheduler drags.
 */
namespace C1.C1Schedule
{
    /// <summary>An appointment of the scheduler.</summary>
    public class Appointment
    {
    }
}

namespace C1.WPF.Schedule
{
    /// <summary>The scheduler control.</summary>
    public class C1Scheduler
    {
    }
}
