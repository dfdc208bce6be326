// The platform's model types, written from how their callers use them.
// Namespaces the callers import without using a type from them; each holds one marker so the imports resolve.
namespace Garmerio.API.Models.APIRoutes { internal static class NamespaceMarker { } }
namespace Garmerio.API.Models.Attachments { internal static class NamespaceMarker { } }
namespace Garmerio.API.Models.Common.Types { internal static class NamespaceMarker { } }
namespace Garmerio.API.Models.Communications { internal static class NamespaceMarker { } }
namespace Garmerio.API.Models.Configs { internal static class NamespaceMarker { } }
namespace Garmerio.API.Models.Content.Edit { internal static class NamespaceMarker { } }
namespace Garmerio.API.Models.Course { internal static class NamespaceMarker { } }
namespace Garmerio.API.Models.Enums { internal static class NamespaceMarker { } }
namespace Garmerio.API.Models.ExternalAPI.eLearningBrothers { internal static class NamespaceMarker { } }
namespace Garmerio.API.Models.Misc { internal static class NamespaceMarker { } }
namespace Garmerio.API.Models.Requests { internal static class NamespaceMarker { } }
namespace Garmerio.API.Models.Response.ResponseTypes { internal static class NamespaceMarker { } }
namespace Garmerio.API.Models.Team { internal static class NamespaceMarker { } }
namespace Garmerio.API.Models.Types { internal static class NamespaceMarker { } }
namespace Garmerio.API.Models.Validation { internal static class NamespaceMarker { } }
namespace Garmerio.API.Models.View { internal static class NamespaceMarker { } }
namespace Garmerio.API.Models.Views { internal static class NamespaceMarker { } }
namespace Garmerio.Core.API { internal static class NamespaceMarker { } }
namespace Garmerio.Core.Enums { internal static class NamespaceMarker { } }
namespace Garmerio.Core.Models.Composition { internal static class NamespaceMarker { } }
namespace Garmerio.Core.Static { internal static class NamespaceMarker { } }
namespace Garmerio.Shared.Models { internal static class NamespaceMarker { } }
namespace Garmerio.API.Services { internal static class NamespaceMarker { } }
namespace Garmerio.API.Rest { internal static class NamespaceMarker { } }
