// Stand-in for BLToolkit (stubs/BLToolkit): namespaces the files import but take nothing from.
namespace BLToolkit
{
    internal static class NamespaceMarker { }
}

namespace BLToolkit.Common
{
    internal static class NamespaceMarker { }
}

namespace BLToolkit.EditableObjects
{
    internal static class NamespaceMarker { }
}

namespace BLToolkit.Reflection
{
    internal static class NamespaceMarker { }
}

namespace BLToolkit.Reflection.Extension
{
    internal static class NamespaceMarker { }
}
