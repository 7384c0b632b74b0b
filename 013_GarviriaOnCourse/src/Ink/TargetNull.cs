/*
 * Command target whose commands do nothing and whose status is always false.
 */
namespace Garviria.OnCourse.Ink {
    // do-nothing ICommandTarget
	internal class TargetNull : ICommandTarget {
		public void ExecuteCommand(Command command) {
		}

		public bool GetCommandStatus(Command command)
		{
			return false;
		}
	}
}
