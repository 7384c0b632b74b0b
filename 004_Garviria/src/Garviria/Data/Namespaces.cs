/*
 * Namespaces of the data layer that callers import but take no type from; each needs one type to
 * exist.
 */
namespace Garviria.Data.DTOs
{
    internal static class NamespaceMarker
    {
    }
}

namespace Garviria.Data.ProfileManager
{
    internal static class NamespaceMarker
    {
    }
}
