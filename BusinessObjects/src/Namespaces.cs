// The sub-namespaces that files of this library name in their using lines. They hold no types of
// their own here; declaring them lets those using lines resolve.
namespace ElneRel.SmartDispo.BusinessObjects.MSSql { }
namespace ElneRel.SmartDispo.BusinessObjects.Services { }
namespace ElneRel.SmartDispo.BusinessObjects.Helpers { }
namespace ElneRel.SmartDispo.BusinessObjects.Helper { }
namespace ElneRel.SmartDispo.BusinessObjects.EntityCollection { }
