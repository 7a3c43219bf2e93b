/*
 * Fixes the generic drag-and-drop list view to AttributeGroup_AttributeType items, adding no
 * behavior of its own.
 */
using ElneRel.SmartDispo.BusinessObjects;
using System.Windows;
using System.Windows.Controls;

namespace WPF_Smart.Controls
{
    /// <summary>
    /// AttributeListView
    /// </summary>
    public class AttributeListView : DragAndDropListview<AttributeGroup_AttributeType>
    {
        public AttributeListView()
        {
        }
    }

}
