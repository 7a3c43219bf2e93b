// The sub-namespaces that the client names in its using lines. They hold nothing the client uses;
// a namespace is only seen from another assembly when it holds a type, so each gets a marker.
namespace ElneRel.SmartDispo.DBLogic.Config { internal static class NamespaceMarker { } }
namespace ElneRel.SmartDispo.DBLogic.Controller { internal static class NamespaceMarker { } }
namespace ElneRel.SmartDispo.DBLogic.GlobalData { internal static class NamespaceMarker { } }
namespace ElneRel.SmartDispo.DBLogic.Synchronisation { internal static class NamespaceMarker { } }
