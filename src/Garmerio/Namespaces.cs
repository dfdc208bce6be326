// Namespaces the callers import without using a type from them; each holds one marker so the imports resolve.
namespace Garmerio.Components.Modal { internal static class NamespaceMarker { } }
namespace Garmerio.Data.API { internal static class NamespaceMarker { } }
namespace Garmerio.Data.Client.State { internal static class NamespaceMarker { } }
namespace Garmerio.Components.FormData { internal static class NamespaceMarker { } }
namespace Garmerio.Components.Utility { internal static class NamespaceMarker { } }
namespace Garmerio.Routes { internal static class NamespaceMarker { } }
