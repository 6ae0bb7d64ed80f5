// Stand-in for RhinoCommon namespaces that the plug-in imports but takes no member from (Rhino.UI.Controls, Rhino.Render, Rhino.Collections).
namespace Rhino.UI.Controls
{
    internal static class NamespaceAnchor { }
}

namespace Rhino.Render
{
    internal static class NamespaceAnchor { }
}

namespace Rhino.Collections
{
    internal static class NamespaceAnchor { }
}
