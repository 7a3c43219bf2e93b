// Stand-in for the Infragistics WPF libraries, written from the SmartDispo client's calls: the XAML
// namespaces its views use, and the namespaces its files import without using anything from them.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://infragistics.com/DataPresenter", "Infragistics.Windows.DataPresenter")]
[assembly: XmlnsDefinition("http://schemas.infragistics.com/xaml", "Infragistics.Controls.Menus")]

// The client imports these namespaces but takes no type from them; each holds one internal marker so
// that the namespace exists.
namespace Infragistics.Collections { internal static class NamespaceMarker { } }
namespace Infragistics.Controls.Editors { internal static class NamespaceMarker { } }
namespace Infragistics.Controls.Menus.Primitives { internal static class NamespaceMarker { } }
namespace Infragistics.Controls.Schedules.Primitives { internal static class NamespaceMarker { } }
namespace Infragistics.Windows.Controls.Primitives { internal static class NamespaceMarker { } }
namespace Infragistics.Windows.Editors.Events { internal static class NamespaceMarker { } }
