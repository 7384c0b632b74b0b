/*
 * Namespaces of the library that the parts name in using directives only; each needs a type to exist.
 */

namespace DevExpress.XtraEditors.DXErrorProvider
{
	internal class NamespaceMarker
	{
	}
}

namespace DevExpress.XtraEditors.ViewInfo
{
	internal class NamespaceMarker
	{
	}
}

namespace DevExpress.XtraEditors.Mask
{
	internal class NamespaceMarker
	{
	}
}

namespace DevExpress.XtraEditors.Drawing
{
	internal class NamespaceMarker
	{
	}
}

namespace DevExpress.XtraEditors.HandledInternal
{
	internal class NamespaceMarker
	{
	}
}
