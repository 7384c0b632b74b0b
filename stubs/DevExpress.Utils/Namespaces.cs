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

// The layout-control and printing libraries' namespaces (010 names them in using directives only).
namespace DevExpress.XtraLayout
{
	internal class NamespaceMarker
	{
	}
}

namespace DevExpress.XtraPrinting.Drawing
{
	internal class NamespaceMarker
	{
	}
}

namespace DevExpress.XtraPrinting.Preview
{
	internal class NamespaceMarker
	{
	}
}

namespace DevExpress.XtraPrinting.Localization
{
	internal class NamespaceMarker
	{
	}
}

namespace DevExpress.XtraPrinting.Native
{
	internal class NamespaceMarker
	{
	}
}
