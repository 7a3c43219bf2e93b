using System.Collections.Concurrent;
using System.Windows;

namespace ElneRel.SmartDispo.BusinessObjects
{
}
