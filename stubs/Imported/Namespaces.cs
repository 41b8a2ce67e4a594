// Stand-in for libraries that src imports with `using` and takes nothing from: SimpleJSON, the A* Pathfinding Project
// (Pathfinding, Pathfinding.Ionic.Zlib, Pathfinding.Serialization.JsonFx) and NShapeUI (NShapeUI, NShapeUI.Core).
// Each namespace holds one internal marker type so that it exists.
namespace SimpleJSON
{
    internal static class NamespaceMarker
    {
    }
}

namespace Pathfinding
{
    internal static class NamespaceMarker
    {
    }
}

namespace Pathfinding.Ionic.Zlib
{
    internal static class NamespaceMarker
    {
    }
}

namespace Pathfinding.Serialization.JsonFx
{
    internal static class NamespaceMarker
    {
    }
}

namespace NShapeUI
{
    internal static class NamespaceMarker
    {
    }
}

namespace NShapeUI.Core
{
    internal static class NamespaceMarker
    {
    }
}
