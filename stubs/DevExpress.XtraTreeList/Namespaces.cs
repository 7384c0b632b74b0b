/*
 * Namespaces of the library that the parts name in using directives only; each needs a type to exist.
 */

namespace DevExpress.XtraTreeList.ViewInfo
{
	internal class NamespaceMarker
	{
	}
}

namespace DevExpress.XtraTreeList.Localization
{
	internal class NamespaceMarker
	{
	}
}

namespace DevExpress.XtraTreeList.StyleFormatConditions
{
	internal class NamespaceMarker
	{
	}
}

namespace DevExpress.XtraTreeList.Handler
{
	internal class NamespaceMarker
	{
	}
}
