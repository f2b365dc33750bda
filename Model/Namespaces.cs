// The web project imports these namespaces (using Model.API; using Model.Common;) without using a type from them;
// a namespace exists in an assembly only through a type, hence one empty type each.
namespace Model.API
{
    internal static class NamespaceMarker
    {
    }
}

namespace Model.Common
{
    internal static class NamespaceMarker
    {
    }
}
