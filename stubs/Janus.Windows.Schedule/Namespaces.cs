/*
 * Namespaces of the library that the parts name in using directives only; each needs a type to exist.
 */

namespace Janus.Windows.Schedule.Event
{
	internal class NamespaceMarker
	{
	}
}

namespace Janus.Windows.Schedule.Painter
{
	internal class NamespaceMarker
	{
	}
}
