// Namespaces of the framework that the program imports but from which nothing it uses here comes:
// each holds only this marker, so that the program's using directives compile.
namespace SmartAudio.Core.Data { internal static class NamespaceMarker { } }
namespace SmartAudio.Core.Services { internal static class NamespaceMarker { } }
namespace SmartAudio.Core.Internal { internal static class NamespaceMarker { } }
namespace SmartAudio.Core.Client.AdvancedSettings { internal static class NamespaceMarker { } }
namespace SmartAudio.Presentation { internal static class NamespaceMarker { } }
namespace SmartAudio.Core.Controls { internal static class NamespaceMarker { } }
namespace SmartAudio.Core.Handlers { internal static class NamespaceMarker { } }
namespace SmartAudio.Core.Client.Animators { internal static class NamespaceMarker { } }
namespace SmartAudio.Core.Audio.Resources { internal static class NamespaceMarker { } }
namespace SmartAudio.Core.HDAudio { internal static class NamespaceMarker { } }
namespace SmartAudio.Callario.SADriver.SystemParameters { internal static class NamespaceMarker { } }
namespace SmartAudio.Core.FirmwareCommWrapper { internal static class NamespaceMarker { } }
namespace SmartAudio.Core.Localization { internal static class NamespaceMarker { } }
