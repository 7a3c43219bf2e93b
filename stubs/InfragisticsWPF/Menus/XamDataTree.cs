// Stand-in for Infragistics' XamDataTree (Infragistics.Controls.Menus) and Infragistics.DragDrop,
// written from the SmartDispo client's calls: a WPF TreeView whose nodes can be dragged onto others.
using System;
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Infragistics.DragDrop;

namespace Infragistics.Controls.Menus
{
    /// <summary>
    /// A tree over ItemsSource (children as its ItemTemplate gives them). In a tree that allows
    /// dragging (one whose page handles NodeDraggingStart) a node dragged onto another moves its item
    /// into the target's child list, unless a NodeDragDrop handler marks the drop handled.
    /// </summary>
    public class XamDataTree : TreeView
    {
        public static readonly DependencyProperty SelectedDataItemsProperty = DependencyProperty.Register(
            nameof(SelectedDataItems), typeof(object[]), typeof(XamDataTree),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (o, e) => ((XamDataTree)o).OnSelectedDataItemsChanged((object[])e.NewValue)));

        private bool _applying;
        private Point _dragStart;
        private XamDataTreeNodeControl _pressedNode;
        private XamDataTreeNodeControl _dropTarget;

        public XamDataTree()
        {
            AllowDrop = true;
            SelectedItemChanged += (s, e) =>
            {
                if (_applying)
                {
                    return;
                }
                _applying = true;
                try
                {
                    SetCurrentValue(SelectedDataItemsProperty, e.NewValue == null ? null : new[] { e.NewValue });
                }
                finally
                {
                    _applying = false;
                }
            };
        }

        /// <summary>
        /// The selected item, as a one-item array; null when nothing is selected.
        /// </summary>
        public object[] SelectedDataItems
        {
            get { return (object[])GetValue(SelectedDataItemsProperty); }
            set { SetValue(SelectedDataItemsProperty, value); }
        }

        public event EventHandler<DragDropStartEventArgs> NodeDraggingStart;
        public event EventHandler<TreeDropEventArgs> NodeDragDrop;
        public event EventHandler<DragDropEventArgs> NodeDragEnd;

        /// <summary>
        /// The nodes showing the given items. With expandAncestors, collapsed nodes are opened while
        /// searching, and stay open above the nodes found.
        /// </summary>
        public XamDataTreeNode[] GetNodesFromItems(object[] items, bool expandAncestors)
        {
            return items.Select(item => FindContainer(this, item, expandAncestors))
                        .Where(c => c != null)
                        .Select(c => c.Node)
                        .ToArray();
        }

        public void ScrollNodeIntoView(XamDataTreeNode node)
        {
            node?.Control.BringIntoView();
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new XamDataTreeNodeControl();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is XamDataTreeNodeControl;
        }

        private void OnSelectedDataItemsChanged(object[] items)
        {
            if (_applying)
            {
                return;
            }
            _applying = true;
            try
            {
                object item = items?.FirstOrDefault();
                var node = item == null ? null : FindContainer(this, item, true);
                if (node != null)
                {
                    node.IsSelected = true;
                }
                else if (SelectedItem != null)
                {
                    var selected = FindContainer(this, SelectedItem, false);
                    if (selected != null)
                    {
                        selected.IsSelected = false;
                    }
                }
            }
            finally
            {
                _applying = false;
            }
        }

        private static XamDataTreeNodeControl FindContainer(ItemsControl parent, object item, bool expand)
        {
            foreach (object o in parent.Items)
            {
                var c = parent.ItemContainerGenerator.ContainerFromItem(o) as XamDataTreeNodeControl;
                if (c == null)
                {
                    continue;
                }
                if (Equals(o, item))
                {
                    return c;
                }
                if (c.Items.Count == 0 || (!c.IsExpanded && !expand))
                {
                    continue;
                }
                bool wasExpanded = c.IsExpanded;
                c.IsExpanded = true;
                c.UpdateLayout();
                var found = FindContainer(c, item, expand);
                if (found != null)
                {
                    return found;
                }
                c.IsExpanded = wasExpanded;
            }
            return null;
        }

        private static XamDataTreeNodeControl NodeAt(object source)
        {
            var d = source as DependencyObject;
            while (d != null && !(d is XamDataTreeNodeControl))
            {
                d = d is Visual ? VisualTreeHelper.GetParent(d) : LogicalTreeHelper.GetParent(d);
            }
            return (XamDataTreeNodeControl)d;
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            _dragStart = e.GetPosition(this);
            _pressedNode = NodeAt(e.OriginalSource);
        }

        /// <summary>
        /// Starts dragging the pressed node once the mouse has moved far enough, unless a
        /// NodeDraggingStart handler cancels; without such a handler the tree allows no drag.
        /// </summary>
        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);
            if (_pressedNode == null || NodeDraggingStart == null || e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }
            Vector moved = e.GetPosition(this) - _dragStart;
            if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance && Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
            {
                return;
            }
            var node = _pressedNode;
            _pressedNode = null;
            var start = new DragDropStartEventArgs();
            NodeDraggingStart?.Invoke(this, start);
            if (start.Cancel)
            {
                return;
            }
            _dropTarget = null;
            System.Windows.DragDrop.DoDragDrop(node, new DataObject(typeof(XamDataTreeNode), node.Node), DragDropEffects.Move);
            NodeDragEnd?.Invoke(this, new DragDropEventArgs(_dropTarget));
        }

        protected override void OnDrop(DragEventArgs e)
        {
            base.OnDrop(e);
            var dragged = e.Data.GetData(typeof(XamDataTreeNode)) as XamDataTreeNode;
            if (dragged == null || NodeDraggingStart == null)
            {
                return;
            }
            e.Handled = true;
            _dropTarget = NodeAt(e.OriginalSource);
            var args = new TreeDropEventArgs(new DragDropEventArgs(_dropTarget));
            NodeDragDrop?.Invoke(this, args);
            if (!args.Handled && _dropTarget != null)
            {
                Move(dragged, _dropTarget);
            }
        }

        /// <summary>
        /// Moves the dragged item from its parent's list into the target's; nothing happens when
        /// either list cannot change or the target lies within the dragged node.
        /// </summary>
        private static void Move(XamDataTreeNode node, XamDataTreeNodeControl target)
        {
            var from = ItemsControl.ItemsControlFromItemContainer(node.Control)?.ItemsSource as IList;
            var to = target.ItemsSource as IList;
            if (from == null || to == null || from == to || from.IsFixedSize || to.IsFixedSize || from.IsReadOnly || to.IsReadOnly)
            {
                return;
            }
            for (ItemsControl c = target; c != null; c = ItemsControl.ItemsControlFromItemContainer(c))
            {
                if (c == node.Control)
                {
                    return;
                }
            }
            from.Remove(node.Data);
            to.Add(node.Data);
        }
    }

    /// <summary>
    /// The element of one tree node.
    /// </summary>
    public class XamDataTreeNodeControl : TreeViewItem
    {
        static XamDataTreeNodeControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(XamDataTreeNodeControl), new FrameworkPropertyMetadata(typeof(TreeViewItem)));
        }

        public XamDataTreeNode Node => new XamDataTreeNode(this);

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new XamDataTreeNodeControl();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is XamDataTreeNodeControl;
        }
    }

    public class XamDataTreeNode
    {
        internal XamDataTreeNode(XamDataTreeNodeControl control)
        {
            Control = control;
        }

        internal XamDataTreeNodeControl Control { get; }

        /// <summary>
        /// The item the node shows.
        /// </summary>
        public object Data => Control.DataContext;
    }

    public class TreeDropEventArgs : EventArgs
    {
        internal TreeDropEventArgs(DragDropEventArgs dragDropEventArgs)
        {
            DragDropEventArgs = dragDropEventArgs;
        }

        public DragDropEventArgs DragDropEventArgs { get; }

        /// <summary>
        /// Set by a handler that dealt with the drop; the tree then moves nothing.
        /// </summary>
        public bool Handled { get; set; }
    }
}

namespace Infragistics.DragDrop
{
    public class DragDropStartEventArgs : EventArgs
    {
        internal DragDropStartEventArgs() { }

        /// <summary>
        /// Set by a handler to stop the drag before it starts.
        /// </summary>
        public bool Cancel { get; set; }
    }

    public class DragDropEventArgs : EventArgs
    {
        internal DragDropEventArgs(UIElement dropTarget)
        {
            DropTarget = dropTarget;
        }

        /// <summary>
        /// The node element the drop landed on; null outside any node.
        /// </summary>
        public UIElement DropTarget { get; }
    }
}
