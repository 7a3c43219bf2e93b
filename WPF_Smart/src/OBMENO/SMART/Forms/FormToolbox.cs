using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace OBMENO.SMART.Forms
{
    /// <summary>
    /// Creates the control of a new field of the given kind with the given caption; null when the
    /// kind cannot be made for the form.
    /// </summary>
    public delegate UIElement ControlFactoryHandler(FieldTemplateTypes type, string name);

    /// <summary>
    /// The list of field kinds beside the form editor; a kind dragged from it onto a page or group
    /// box of the form becomes a new field there, made by the CreateControl handler.
    /// </summary>
    public class FormToolbox : UserControl
    {
        private Point start;
        private Border pressedItem;

        public event ControlFactoryHandler CreateControl;

        public FormToolbox()
        {
            StackPanel list = new StackPanel() { Margin = new Thickness(4) };
            foreach (FieldTemplateTypes type in Enum.GetValues(typeof(FieldTemplateTypes)))
            {
                if (type == FieldTemplateTypes.NotSet)
                {
                    continue;
                }
                Border item = new Border()
                {
                    Tag = type,
                    Margin = new Thickness(0, 1, 0, 1),
                    Padding = new Thickness(6, 3, 6, 3),
                    BorderBrush = Brushes.Gray,
                    BorderThickness = new Thickness(1),
                    Background = Brushes.White,
                    Cursor = Cursors.Hand,
                    Child = new TextBlock() { Text = WPF_Smart.Model.GetSR("FieldName_" + type.ToString()) }
                };
                item.PreviewMouseLeftButtonDown += (s, e) => { start = e.GetPosition(this); pressedItem = (Border)s; };
                item.MouseMove += Item_MouseMove;
                list.Children.Add(item);
            }
            Content = new ScrollViewer() { VerticalScrollBarVisibility = ScrollBarVisibility.Auto, Content = list };
        }

        /// <summary>
        /// Past the system drag distance the new field is made and dragged as a copy.
        /// </summary>
        private void Item_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed || sender != pressedItem || CreateControl == null)
            {
                return;
            }
            Vector diff = start - e.GetPosition(this);
            if (Math.Abs(diff.X) <= SystemParameters.MinimumHorizontalDragDistance && Math.Abs(diff.Y) <= SystemParameters.MinimumVerticalDragDistance)
            {
                return;
            }
            Border item = (Border)sender;
            pressedItem = null;
            UIElement control = CreateControl((FieldTemplateTypes)item.Tag, ((TextBlock)item.Child).Text);
            if (control != null)
            {
                DragDrop.DoDragDrop(item, new DragDropPanelDraggedObject(null, control), DragDropEffects.Copy);
            }
        }
    }
}
