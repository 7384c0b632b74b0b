/*
 * Contract for an object that checks a command, executes it and reports selection.
 */
using Garviria.Common.Command;

namespace Garviria.Common
{
	/// <summary>
	/// Summary description for ICommandTarget.
	/// </summary>
	public interface ICommandTarget
	{
		bool   Update(Command.Command command);
		void   Execute(Command.Command command);
		bool   HasSelection();
	}
}
