// Namespaces the site imports without using a type from them; each needs one type to exist.
namespace Common.Security { internal static class NamespaceMarker { } }
namespace Common.Ioc { internal static class NamespaceMarker { } }
namespace Common.HttpHelper { internal static class NamespaceMarker { } }
namespace Common.BindTools { internal static class NamespaceMarker { } }
namespace Common.FileHelper { internal static class NamespaceMarker { } }
namespace Common.DbHelp { internal static class NamespaceMarker { } }
