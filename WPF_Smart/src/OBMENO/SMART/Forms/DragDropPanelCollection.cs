/*
 * Keeps a DragDropPanelAdorner on each child of a DragDropPanel while the panel is in edit mode.
 * The adorner is attached as elements enter through Add, Insert or the indexer, and removed as
 * they leave through Remove, RemoveAt, RemoveRange or Clear. An element with no adorner layer yet,
 * typically one not in the visual tree, cannot be adorned. In that case NeedUpdate is raised so
 * the owner can later call UpdateAdorners to retry every child.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace OBMENO.SMART.Forms
{
    public class DragDropPanelCollection : UIElementCollection
    {
        /// <summary>
        /// Taken from the visual parent by an as-cast; it is read for EditMode and handed to each
        /// new adorner.
        /// </summary>
        DragDropPanel _panel;

        /// <summary>
        /// Starts true, signalling that a pass is pending before any child has been adorned.
        /// </summary>
        public bool NeedUpdate { get; set; } = true;

        public DragDropPanelCollection(UIElement visualParent, FrameworkElement logicalParent)
            : base(visualParent, logicalParent)
        {
            _panel = visualParent as DragDropPanel;
        }

        private void addAdorner(UIElement element)
        {
            // Outside edit mode nothing is attached and NeedUpdate is left alone, so entering edit
            // mode needs an UpdateAdorners call to adorn existing children.
            if (!_panel.EditMode)
            {
                return;
            }

            AdornerLayer layer = AdornerLayer.GetAdornerLayer(element);
            // GetAdornerLayer returns null when no AdornerDecorator lies above the element.
            if (layer != null)
            {
                // The scan keeps UpdateAdorners from stacking a second adorner on an element it
                // already adorned.
                bool hasOurAdorner = false;
                
                Adorner[] adorners = layer.GetAdorners(element);
                if (adorners != null)
                {
                    foreach (Adorner adorner in adorners)
                    {
                        if (adorner is DragDropPanelAdorner)
                        {
                            hasOurAdorner = true;
                            break;
                        }
                    }
                }

                if (!hasOurAdorner)
                {
                    DragDropPanelAdorner newAdorner = new DragDropPanelAdorner(element, _panel);
                    layer.Add(newAdorner);
                }
            }
            else
            {
                NeedUpdate = true;
            }

        }

        /// <summary>
        /// Removes only the first DragDropPanelAdorner found; with no layer, nothing is removed.
        /// </summary>
        private void removeAdorner(UIElement element)
        {
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(element);
            if (layer != null)
            {
                Adorner[] adorners = layer.GetAdorners(element);
                if (adorners != null)
                {
                    foreach (Adorner adorner in adorners)
                    {
                        if (adorner is DragDropPanelAdorner)
                        {
                            layer.Remove(adorner);
                            return;
                        }
                    }
                }
            }

            return;
        }

        public override int Add(UIElement element)
        {
            addAdorner(element);
            // The adorner is attached before base.Add, so a fresh element usually has no layer yet
            // and only sets NeedUpdate.
            return base.Add(element);
        }

        public override UIElement this[int index]
        {
            set
            {
                addAdorner(value);
                base[index] = value;
            }
            get
            {
                return base[index];
            }
        }

        public override void Clear()
        {
            // Adorners are removed while the elements are still children, before base.Clear
            // detaches them.
            foreach (UIElement element in this)
            {
                removeAdorner(element);
            }
            base.Clear();
        }

        public override void Insert(int index, UIElement element)
        {
            addAdorner(element);
            base.Insert(index, element);
        }

        public override void Remove(UIElement element)
        {
            removeAdorner(element);
            base.Remove(element);
        }

        public override void RemoveAt(int index)
        {
            // The element is read before removal because the index points elsewhere afterwards.
            removeAdorner(this[index]);
            base.RemoveAt(index);
        }

        public override void RemoveRange(int index, int count)
        {
            // For example, index 2 with count 3 visits 2, 3 and 4 before base.RemoveRange drops
            // them.
            for (int i = index; i < index + count; i++)
            {
                removeAdorner(this[i]);
            }

            base.RemoveRange(index, count);
        }
        
        public void UpdateAdorners()
        {
            // Cleared first, then set back by any element still lacking a layer, so afterwards it
            // tells whether another pass is needed.
            NeedUpdate = false;
            foreach (UIElement element in this)
            {
                addAdorner(element);
            }
        }
    }
}
