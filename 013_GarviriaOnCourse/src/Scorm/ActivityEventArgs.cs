/*
 * Carries the Activity an event concerns along with the Cancel flag inherited from
 * CancelEventArgs, so a handler can read the activity and ask to cancel.
 */
namespace Garviria.OnCourse.Scorm {
  /// <summary>
  /// Activity Event Arguments.
  /// </summary>
  public class ActivityEventArgs : System.ComponentModel.CancelEventArgs {
    Activity fActivity = null;
    
    /// <summary>
    /// Constructor.
    /// </summary>
    public ActivityEventArgs(Activity activity) {
      fActivity = activity;
    }

    /// <summary>
    /// Activity.
    /// </summary>
    public Activity Activity {
      get {
        return fActivity;
      }
    }

  } // class ActivityEventArgs

} // namespace Garviria.OnCourse.Scorm
