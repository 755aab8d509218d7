// Namespaces of the program that its files import but from which nothing they use here comes: each
// holds only this marker, so that those using directives compile.
namespace SmartAudio.AlreTra.Client.SharedUIControls { internal static class NamespaceMarker { } }
namespace SmartAudio.AlreTra.Client.Popup { internal static class NamespaceMarker { } }
