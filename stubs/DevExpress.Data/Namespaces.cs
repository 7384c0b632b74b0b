/*
 * Namespaces of the library that the parts name in using directives only; each needs a type to exist.
 */

namespace DevExpress.Data.Filtering
{
	internal class NamespaceMarker
	{
	}
}

namespace DevExpress.Data.Filtering.Helpers
{
	internal class NamespaceMarker
	{
	}
}
