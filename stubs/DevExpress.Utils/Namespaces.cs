/*
 * Namespaces of the library that the parts name in using directives only; each needs a type to exist.
 */

namespace DevExpress.Utils.About
{
	internal class NamespaceMarker
	{
	}
}

namespace DevExpress.Utils.HelpItems
{
	internal class NamespaceMarker
	{
	}
}

namespace DevExpress.Utils.Paint
{
	internal class NamespaceMarker
	{
	}
}
