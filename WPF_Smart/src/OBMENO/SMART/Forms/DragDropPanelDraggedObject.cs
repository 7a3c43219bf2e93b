/*
 * Pairs a dragged UIElement with a DragDropPanel; both properties stay settable after
 * construction.
 */
using System;
using System.Windows.Controls;
using System.Windows;

namespace OBMENO.SMART.Forms
{
    public class DragDropPanelDraggedObject
    {
        public UIElement Object { get; set; }
        public DragDropPanel Panel { get; set; }

        public DragDropPanelDraggedObject(DragDropPanel panel, UIElement obj)
        {
            Panel = panel;
            Object = obj;
        }
    }
}
