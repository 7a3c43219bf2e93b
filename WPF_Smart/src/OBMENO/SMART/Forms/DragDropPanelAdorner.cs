/*
 * Draws an interactive overlay on one element of a DragDropPanel: transparent areas that catch the
 * mouse and, while the element is selected, a red dashed frame and a row of five square buttons
 * along its top right edge. A press records a start point and arms dragging. A release within the
 * system drag distance selects the element and, if it was already selected, runs the delete, cut,
 * copy or edit action of a FormFieldControl under the pointer. Mouse moves highlight the hovered
 * button, set its tooltip and start a drag when the move button is pressed and pulled past the
 * threshold. Releases, moves and, for non-container content, drag events are passed on to the
 * owning panel.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using WWS.Trace;

namespace OBMENO.SMART.Forms
{
    /// <summary>
    /// One instance per adorned element; it reaches the panel's drag and mouse logic through
    /// _panel.
    /// </summary>
    public class DragDropPanelAdorner : Adorner
    {
        /// <summary>
        /// Icon caches shared by every adorner, each filled on first read of its static property
        /// below.
        /// </summary>
        private static BitmapSource _cutIcon = null;
        private static BitmapSource _moveIcon = null;
        private static BitmapSource _editIcon = null;
        private static BitmapSource _deleteIcon = null;
        private static BitmapSource _copyIcon = null;
        /// <summary>
        /// Side length of each square button; buttonRect uses it for size and spacing.
        /// </summary>
        private static double buttonHeight = 28;

        private DragDropPanel _panel;
        internal DragDropPanel Panel => _panel;

        /// <summary>
        /// Recorded in panel coordinates, so the move and release handlers compare it with
        /// positions taken against the same panel.
        /// </summary>
        private Point startPos;
        /// <summary>
        /// Set only by a single press on this adorner and cleared by double-click, release and
        /// leave, so a drag can begin only from a press that started here.
        /// </summary>
        private bool mouseDown;
        /// <summary>
        /// Index 0 to 4 of the hovered button, or -1 for none; DrawIcon reads it to shade that
        /// button.
        /// </summary>
        private int mouseOverButton = -1;


        // Be sure to call the base class constructor.
        public DragDropPanelAdorner(UIElement element, DragDropPanel panel) : base(element)
        {
            _panel = panel;
            // Without AllowDrop the drag overrides below would receive no drag events.
            AllowDrop = true;
            IsHitTestVisible = true;
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            startPos = e.GetPosition(_panel);
            // Double-click test; e.g. for a field 200 wide, only X of 60 or less relative to the
            // field opens caption editing.
            if (e.ClickCount == 2)
            {
                FormFieldControl ffc = AdornedElement as FormFieldControl;
                if (ffc != null)
                {
                    // Only a double-click in the left 30% of the field opens caption editing.
                    // startPos is relative to the panel, so the position relative to the field
                    // is taken here.
                    if (e.GetPosition(AdornedElement).X <= AdornedElement.RenderSize.Width *0.3)
                    {
                        ffc.ActivateEditCaption();
                        // Queued on the dispatcher so the redraw runs after this input event;
                        // OnRender reads the caption width through GetEditCaptionWidth.
                        Dispatcher.BeginInvoke(new Action(this.InvalidateVisual));
                    }
                }
                // A double-click leaves mouseDown false, so its second press cannot start a drag.
                mouseDown = false;
            }
            else
            {
                mouseDown = true;
            }
        }

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            // The panel sees every release, before this adorner decides whether it was a click.
            _panel.LeftMouseUp(e);
            mouseDown = false;

            Point mousePos = e.GetPosition(_panel);
            Vector diff = startPos - mousePos;
            // Movement within the system drag distance on both axes counts as a click rather than
            // a drag.
            if (Math.Abs(diff.X) <= SystemParameters.MinimumHorizontalDragDistance &&
                Math.Abs(diff.Y) <= SystemParameters.MinimumVerticalDragDistance)
            {
                // Mouse-Click
                bool selected = DragDropPanel.GetIsSelected(AdornedElement);
                // The old state is read first: buttons act only if the element was selected before
                // this click, since they are drawn only then, so a first click just selects.
                DragDropPanel.SetIsSelected(AdornedElement, true);
                if (selected)
                {
                    Point elPos = e.GetPosition(AdornedElement);
                    double width = AdornedElement.RenderSize.Width;
                    // Buttons 1 to 4 are tested here; button 0, the move button, acts only through
                    // the drag in OnMouseMove.
                    Rect bRect = buttonRect(1);
                    if (bRect.Contains(elPos))
                    {
                        // Button actions exist only for FormFieldControl; other elements are
                        // selected but ignore the buttons.
                        if (this.AdornedElement is FormFieldControl)
                        {
                            ((FormFieldControl)this.AdornedElement).DeleteAction();
                        }
                    }
                    bRect = buttonRect(2);
                    if (bRect.Contains(elPos))
                    {
                        if (this.AdornedElement is FormFieldControl)
                        {
                            ((FormFieldControl)this.AdornedElement).CutAction();
                        }
                    }
                    bRect = buttonRect(3);
                    if (bRect.Contains(elPos))
                    {
                        if (this.AdornedElement is FormFieldControl)
                        {
                            ((FormFieldControl)this.AdornedElement).CopyAction();
                        }
                    }
                    bRect = buttonRect(4);
                    if (bRect.Contains(elPos))
                    {
                        if (this.AdornedElement is FormFieldControl)
                        {
                            ((FormFieldControl)this.AdornedElement).EditAction();
                        }
                    }
                }
            }
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            // Clearing mouseDown stops a drag from starting if the pointer comes back with the
            // button still held.
            mouseDown = false;
            base.OnMouseLeave(e);
            ShowMoverIcon = false;
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            ShowMoverIcon = true;
        }

        protected override void OnPreviewDragOver(DragEventArgs e)
        {
            // When the content is a GroupBox or a nested DragDropPanel the event is not passed to
            // this panel; the same check guards the three drag handlers below.
            if (!(this.RealAdornedElement is GroupBox) && !(this.RealAdornedElement is DragDropPanel))
            {
                _panel.DragOverFromAdorner(this, e);
            }
        }

        protected override void OnPreviewDrop(DragEventArgs e)
        {
            if (!(this.RealAdornedElement is GroupBox) && !(this.RealAdornedElement is DragDropPanel))
            {
                _panel.DropFromAdorner(this, e);
            }
        }

        protected override void OnPreviewDragEnter(DragEventArgs e)
        {
            if (!(this.RealAdornedElement is GroupBox) && !(this.RealAdornedElement is DragDropPanel))
            {
                _panel.DragEnterFromAdorner(this, e);
            }
        }

        protected override void OnPreviewDragLeave(DragEventArgs e)
        {
            if (!(this.RealAdornedElement is GroupBox) && !(this.RealAdornedElement is DragDropPanel))
            {
                _panel.DragLeaveFromAdorner(this, e);
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            // The panel gets every move first, whether or not the element is selected.
            _panel.MouseMove(e);

            if (DragDropPanel.GetIsSelected(AdornedElement))
            {
                int oldMouseOverButton = mouseOverButton;
                mouseOverButton = -1;
                Point pos = e.GetPosition(AdornedElement);

                
                // The five rectangles do not overlap, so at most one index matches.
                for (int i = 0; i < 5; i++)
                {
                    Rect bRect = buttonRect(i);
                    if (bRect.Contains(pos))
                    {
                        mouseOverButton = i;
                    }
                }
                switch (mouseOverButton)
                {
                    case 0:
                        ToolTip = "Verschieben";
                        break;
                    case 1:
                        ToolTip = "Löschen";
                        break;
                    case 2:
                        ToolTip = "Ausschneiden (Strg+X)";
                        break;
                    case 3:
                        ToolTip = "Kopieren (Strg+C)";
                        break;
                    case 4:
                        ToolTip = "Einstellungen";
                        break;
                }
                // Redraw only when the hovered button changes, so the grey highlight follows
                // without repainting on every move.
                if (mouseOverButton != oldMouseOverButton)
                {
                    if (mouseOverButton == -1)
                    {
                        ToolTip = "";
                    }
                    this.InvalidateVisual();
                }



                // A drag needs the button held, a press that began on this adorner, the pointer on
                // the move button and travel beyond the drag distance.
                if (e.LeftButton == MouseButtonState.Pressed && mouseDown)
                {
                    double width = AdornedElement.RenderSize.Width;
                    double height = AdornedElement.RenderSize.Height;

                    Rect bRect = buttonRect(0);
                    if (bRect.Contains(pos))
                    {

                        Point mousePos = e.GetPosition(_panel);
                        Vector diff = startPos - mousePos;
                        if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance ||
                            Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
                        {
                            // DoDragDrop blocks until the drop ends; afterwards ElementMoving is
                            // called with null arguments and an empty point.
                            DragDrop.DoDragDrop(_panel, new DragDropPanelDraggedObject(_panel, AdornedElement), DragDropEffects.Move);
                            _panel.ElementMoving(null, null, new Point());
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Unwraps a FormFieldControl to its FieldControlContent, so the GroupBox and DragDropPanel
        /// checks see the wrapped control.
        /// </summary>
        private DependencyObject RealAdornedElement
        {
            get
            {
                if (this.AdornedElement is FormFieldControl)
                {
                    return ((FormFieldControl)this.AdornedElement).FieldControlContent;
                }
                return this.AdornedElement;
            }
        }

        private bool showIcons = false;
        private bool ShowMoverIcon
        {
            set
            {
                // The setter redraws only when the value actually changes.
                if (showIcons != value)
                {
                    showIcons = value;
                    this.InvalidateVisual();
                }
            }
            get
            {

                return showIcons;
            }
        }

        private static BitmapSource getImage(string filename)
        {
            // Loads from the FormsIcons folder of the Smart assembly; freezing makes the one
            // shared bitmap read-only.
            BitmapImage img = new BitmapImage(new Uri(@"pack://application:,,,/Smart;component/FormsIcons/" + filename, UriKind.Absolute));
            img.Freeze();
            return img;
        }

        public static BitmapSource MoveIcon
        {
            get
            {
                if (_moveIcon == null)
                {
                    _moveIcon = getImage("move24.png");
                }
                return _moveIcon;
            }
        }

        public static BitmapSource EditIcon
        {
            get
            {
                if (_editIcon == null)
                {
                    _editIcon = getImage("editfield24.png");
                }
                return _editIcon;
            }
        }

        public static BitmapSource DeleteIcon
        {
            get
            {
                if (_deleteIcon == null)
                {
                    _deleteIcon = getImage("delete24.png");
                }
                return _deleteIcon;
            }
        }

        public static BitmapSource CopyIcon
        {
            get
            {
                if (_copyIcon == null)
                {
                    _copyIcon = getImage("copy24.png");
                }
                return _copyIcon;
            }
        }

        public static BitmapSource CutIcon
        {
            get
            {
                if (_cutIcon == null)
                {
                    _cutIcon = getImage("cut24.png");
                }
                return _cutIcon;
            }
        }

        protected override void OnRender(DrawingContext dc)
        {
            try
            {
                double width = AdornedElement.RenderSize.Width;
                double height = AdornedElement.RenderSize.Height;

                // Transparent fills are hit-testable in WPF, so the rectangles below decide where
                // this adorner catches the mouse.
                GroupBox gb = this.RealAdornedElement as GroupBox;
                if (gb != null)
                {
                    bool gbh = false;
                    double totalPromptWidth = 0;
                    if (null != this.AdornedElement as FormFieldControl)
                    {
                        totalPromptWidth = ((FormFieldControl)this.AdornedElement).GetEditCaptionWidth();
                        gbh = totalPromptWidth > 0;
                    }
                    // For a GroupBox only a border frame is covered, leaving its inside free for
                    // the controls it holds; the top strip is 5 plus the font size when a header
                    // exists.
                    dc.DrawRectangle(Brushes.Transparent, null, new Rect(gbh?totalPromptWidth:0, 0, width, gb.Header!=null ? 5 + gb.FontSize : 5));
                    // With a caption, the left strip starts at Y 20.
                    dc.DrawRectangle(Brushes.Transparent, null, new Rect(0, gbh ? 20 : 0, 5, height));
                    dc.DrawRectangle(Brushes.Transparent, null, new Rect(width - 5, 0, 5, height));
                    dc.DrawRectangle(Brushes.Transparent, null, new Rect(0, height - 5, width, 5));
                }
                else
                {
                    if (this.RealAdornedElement is DragDropPanel)
                    {

                        // A nested panel is covered only by a 64 by 16 area at its top right.
                        dc.DrawRectangle(Brushes.Transparent, null, new Rect(width - 64, 0, 64, 16));
                    }
                    else
                    {
                        bool gbh = false;
                        double totalPromptWidth = 0;
                        if (null != this.AdornedElement as FormFieldControl)
                        {
                            totalPromptWidth = ((FormFieldControl)this.AdornedElement).GetEditCaptionWidth();
                            gbh = totalPromptWidth > 0;
                        }

                        // Covers the element plus a 2 pixel margin, skipping the caption; e.g.
                        // width 200 with caption width 50 gives X 50 and width 154.
                        dc.DrawRectangle(Brushes.Transparent, null, new Rect(gbh?totalPromptWidth:-2, -2,  width + 4- (gbh ? totalPromptWidth : 0), height + 4));
                    }
                }
                // The frame and buttons appear only while selected, matching the selection checks
                // in the mouse handlers.
                if (DragDropPanel.GetIsSelected(AdornedElement))
                {
                    Pen dashedPen = new Pen(Brushes.Red, 1);
                    dashedPen.DashStyle = DashStyles.Dash;
                    dc.DrawRectangle(null, dashedPen, new Rect(-2, -2, width + 4, height + 4));
                    DrawIcon(dc, MoveIcon, 0);
                    DrawIcon(dc, DeleteIcon, 1);
                    DrawIcon(dc, CutIcon, 2);
                    DrawIcon(dc, CopyIcon, 3);
                    DrawIcon(dc, EditIcon, 4);


                }
            }
            catch (Exception e)
            {
                // Errors are traced and swallowed, so a failed render does not propagate out of
                // OnRender.
                Tracer.Error(e.Message, e.StackTrace);
            }
        }

        private Rect buttonRect(int num)
        {
            double width = AdornedElement.RenderSize.Width;
            double height = AdornedElement.RenderSize.Height;

            // Button 0 is rightmost; buttons step left by 28 plus a 5 gap, e.g. width 200 puts
            // button 1 at X 139 and button 4 at X 40.
            return new Rect(width - ((num+1) * buttonHeight + num*5), 0, buttonHeight, buttonHeight);
        }

        public void DrawIcon(DrawingContext dc, BitmapSource icon, int num)
        {
            Pen bPen = new Pen(Brushes.Black, 1);
            Brush back = Brushes.White;

            Rect rect = buttonRect(num);
            if (num == mouseOverButton)
            {
                back = Brushes.LightGray;
            }

            dc.DrawRectangle(back, bPen, rect);

            // Centres the icon in its square by pixel size, e.g. a 24 pixel icon is inset by 2 on
            // each side.
            dc.DrawImage(icon, new Rect(rect.Left + ((buttonHeight - icon.PixelWidth) / 2), rect.Top + ((buttonHeight - icon.PixelHeight) / 2), icon.PixelWidth, icon.PixelHeight));
        }
    }
}
