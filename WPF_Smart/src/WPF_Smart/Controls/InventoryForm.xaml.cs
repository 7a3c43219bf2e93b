/*
 * Code-behind of the inventory user control; its constructor does nothing but build the visual
 * tree declared in the matching XAML.
 */
using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.DBLogic;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;

namespace WPF_Smart.Controls
{
  /// <summary>
  /// Interaction logic for InventoryForm.xaml
  /// </summary>
  public partial class InventoryForm : UserControl
  {
    public InventoryForm()
    {
      InitializeComponent();
    }
  }
}
