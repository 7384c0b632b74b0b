/*
 * Namespaces of the library that the parts name in using directives only; each needs a type to exist.
 */

namespace DevExpress.XtraGrid.Controls
{
	internal class NamespaceMarker
	{
	}
}

namespace DevExpress.XtraGrid.Localization
{
	internal class NamespaceMarker
	{
	}
}

namespace DevExpress.XtraGrid.Views.Layout
{
	internal class NamespaceMarker
	{
	}
}

namespace DevExpress.XtraGrid.Views.Layout.Customization
{
	internal class NamespaceMarker
	{
	}
}

namespace DevExpress.XtraGrid.Views.Layout.ViewInfo
{
	internal class NamespaceMarker
	{
	}
}

namespace DevExpress.XtraGrid.Views.Printing
{
	internal class NamespaceMarker
	{
	}
}

namespace DevExpress.XtraGrid.Views.BandedGrid
{
	internal class NamespaceMarker
	{
	}
}
