/*
 * Placeholder of the Garviria.Common.Deal namespace, which the project outliner imports; no type of
 * it is used.
 */
namespace Garviria.Common.Deal
{
	public static class DealNamespace
	{
	}
}
