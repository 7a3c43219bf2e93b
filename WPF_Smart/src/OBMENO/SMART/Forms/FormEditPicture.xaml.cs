/*
 * A WPF user control shows a picture stored as a form field's document and lets the user draw ink
 * strokes over it, zoom and pan. Setting Field, or a change to its document or child attributes,
 * runs UpdateView. UpdateView downloads the base image, sizes the canvases to its pixel size and
 * reloads strokes from an attached "overlay.svg" file and a rendered "overlay.png". Zoom and pan
 * share one TransformGroup, a scale followed by a translation, bound to ZoomValue, TranslateX and
 * TranslateY. Apply writes the strokes as SVG polylines plus a PNG render into file references on
 * the field's attribute, then reloads through UpdateView.
 */
using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.DBLogic;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml;
using WPF_Smart;
using WWS.Common;
using WWS.Trace;
using Attribute = ElneRel.SmartDispo.BusinessObjects.Attribute;

namespace OBMENO.SMART.Forms
{
    /// <summary>
    /// Moving is handled by this control's own mouse handlers for panning; each of the other four
    /// values maps to one InkCanvas editing mode in the MouseModeProperty callback.
    /// </summary>
    public enum MouseModes
    {
        Moving,
        Ink,
        Select,
        ErasePoint,
        EraseStroke
    }

    /// <summary>
    /// Interaktionslogik für FormEditPicture.xaml
    /// </summary>
    public partial class FormEditPicture : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// The change callback passes both old and new field so FieldChanged can move the event
        /// subscriptions from one to the other before refreshing.
        /// </summary>
        public static readonly DependencyProperty FieldProperty = DependencyProperty.Register(nameof(Field), typeof(FormField), typeof(FormEditPicture), new PropertyMetadata(null, (o, e) => { (o as FormEditPicture).FieldChanged(e.OldValue as FormField, e.NewValue as FormField); }));
        /// <summary>
        /// Changing IsReadOnly runs a full UpdateView, whose first step shows or collapses the
        /// spActions panel.
        /// </summary>
        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register(nameof(IsReadOnly), typeof(bool), typeof(FormEditPicture), new PropertyMetadata(false, (o, e) => { (o as FormEditPicture).UpdateView(); }));
        /// <summary>
        /// Bound to both ScaleX and ScaleY in the constructor, so zoom is always uniform; the
        /// buttons and wheel step it by 0.05 between about 0.1 and 2.0, but ViewZoomToFit can set
        /// any value.
        /// </summary>
        public static readonly DependencyProperty ZoomValueProperty = DependencyProperty.Register(nameof(ZoomValue), typeof(double), typeof(FormEditPicture), new PropertyMetadata(1.0));
        public static readonly DependencyProperty TranslateXProperty = DependencyProperty.Register(nameof(TranslateX), typeof(double), typeof(FormEditPicture), new PropertyMetadata(0.0));
        public static readonly DependencyProperty TranslateYProperty = DependencyProperty.Register(nameof(TranslateY), typeof(double), typeof(FormEditPicture), new PropertyMetadata(0.0));
        /// <summary>
        /// Holds the scale first and the translation second, so the translation applies after
        /// scaling and TranslateX/TranslateY are in viewOuterCanvas units, not picture pixels.
        /// </summary>
        public static readonly DependencyProperty GeneralTransformProperty = DependencyProperty.Register(nameof(GeneralTransform), typeof(TransformGroup), typeof(FormEditPicture), new PropertyMetadata(null));
        /// <summary>
        /// Cursor position in viewOuterCanvas coordinates, written on every preview mouse move.
        /// </summary>
        public static readonly DependencyProperty MousePosGlobalProperty = DependencyProperty.Register(nameof(MousePosGlobal), typeof(Point), typeof(FormEditPicture), new PropertyMetadata());
        /// <summary>
        /// The same cursor position mapped back through the inverse transform, i.e. in picture
        /// pixel coordinates.
        /// </summary>
        public static readonly DependencyProperty MousePosLocalProperty = DependencyProperty.Register(nameof(MousePosLocal), typeof(Point), typeof(FormEditPicture), new PropertyMetadata());
        /// <summary>
        /// Switching to Moving leaves inkCanvas.EditingMode as it was; the preview mouse handlers
        /// below take the drag instead while MouseMode is Moving.
        /// </summary>
        public static readonly DependencyProperty MouseModeProperty = DependencyProperty.Register(nameof(MouseMode), typeof(MouseModes), typeof(FormEditPicture), new PropertyMetadata(MouseModes.Moving, (o, e) => { var fep = o as FormEditPicture; switch ((MouseModes)e.NewValue) { case MouseModes.Ink: fep.inkCanvas.EditingMode = InkCanvasEditingMode.Ink; break; case MouseModes.Select: fep.inkCanvas.EditingMode = InkCanvasEditingMode.Select; break; case MouseModes.ErasePoint: fep.inkCanvas.EditingMode = InkCanvasEditingMode.EraseByPoint; break; case MouseModes.EraseStroke: fep.inkCanvas.EditingMode = InkCanvasEditingMode.EraseByStroke; break; case MouseModes.Moving: break; } }));
        /// <summary>
        /// The callback only acts once the control is loaded; it rebuilds the whole
        /// DrawingAttributes from both InkColor and PenWidth and stores the color in the user
        /// configuration.
        /// </summary>
        public static readonly DependencyProperty InkColorProperty = DependencyProperty.Register(nameof(InkColor), typeof(Color), typeof(FormEditPicture), new PropertyMetadata(Colors.Red, (o, e) =>
        {
            var fep = o as FormEditPicture;
            if (fep.IsLoaded)
            {
                fep.inkCanvas.DefaultDrawingAttributes = new DrawingAttributes() { Color = fep.InkColor, FitToCurve = true, Width = fep.PenWidth, Height = fep.PenWidth };
                Model.Instance.UserConfig.EditPicturePenColor = fep.InkColor;
            }
        }));
        /// <summary>
        /// Same as InkColor: only after loading, it rebuilds the default attributes with the new
        /// width and stores the width in the user configuration.
        /// </summary>
        public static readonly DependencyProperty PenWidthProperty = DependencyProperty.Register(nameof(PenWidth), typeof(double), typeof(FormEditPicture), new PropertyMetadata(5.0, (o, e) =>
        {
            var fep = o as FormEditPicture;
            if (fep.IsLoaded)
            {
                fep.inkCanvas.DefaultDrawingAttributes = new DrawingAttributes() { Color = fep.InkColor, FitToCurve = true, Width = fep.PenWidth, Height = fep.PenWidth };
                Model.Instance.UserConfig.EditPicturePenWidth = fep.PenWidth;
            }
        }));

        /// <summary>
        /// Transform instances kept so the constructor can bind their properties; both are children
        /// of GeneralTransform.
        /// </summary>
        private ScaleTransform _scaleTransform;
        private TranslateTransform _translateTransform;
        /// <summary>
        /// First frame of the decoded picture; null means no picture, which changes the sizing in
        /// OnRenderSizeChanged, and ViewZoomToFit reads it without a null check.
        /// </summary>
        private BitmapFrame baseImage;
        /// <summary>
        /// Pan drag state: set by the left-button preview down in Moving mode and cleared by the
        /// button-up handler; start is the last cursor position used for the drag delta.
        /// </summary>
        private bool leftPressed = false;
        private Point start;

        /// <summary>
        /// Builds the transform group and binds it to the zoom and pan properties, then restores
        /// pen settings from the user configuration.
        /// </summary>
        public FormEditPicture()
        {
            InitializeComponent();

            GeneralTransform = new TransformGroup();
            _scaleTransform = new ScaleTransform();
            _translateTransform = new TranslateTransform();
            GeneralTransform.Children.Add(_scaleTransform);
            GeneralTransform.Children.Add(_translateTransform);

            BindingOperations.SetBinding(_scaleTransform, ScaleTransform.ScaleXProperty, new Binding(nameof(ZoomValue)) { Source = this });
            BindingOperations.SetBinding(_scaleTransform, ScaleTransform.ScaleYProperty, new Binding(nameof(ZoomValue)) { Source = this });
            BindingOperations.SetBinding(_translateTransform, TranslateTransform.XProperty, new Binding(nameof(TranslateX)) { Source = this });
            BindingOperations.SetBinding(_translateTransform, TranslateTransform.YProperty, new Binding(nameof(TranslateY)) { Source = this });

            PenWidth = Model.Instance.UserConfig.EditPicturePenWidth;
            InkColor = Model.Instance.UserConfig.EditPicturePenColor;
            inkCanvas.DefaultDrawingAttributes = new DrawingAttributes() { Color = InkColor, FitToCurve = true, Width = PenWidth, Height = PenWidth };
        }

        public FormField Field { get { return (FormField)GetValue(FieldProperty); } set { SetValue(FieldProperty, value); } }

        /// <summary>
        /// Subscriptions depend on Attribute being non-null: a field whose Attribute is null gets
        /// neither handler, so later changes to its document do not trigger a refresh.
        /// </summary>
        private void FieldChanged(FormField oldField, FormField newField)
        {
            if (oldField != null && oldField.Attribute != null)
            {
                oldField.Attribute.PropertyChanged -= Attribute_PropertyChanged;
                oldField.PropertyChanged -= Field_PropertyChanged;
            }
            if (newField != null && newField.Attribute != null)
            {
                newField.Attribute.PropertyChanged += Attribute_PropertyChanged;
                newField.PropertyChanged += Field_PropertyChanged;
            }
            UpdateView();
        }

        /// <summary>
        /// Only a change of the EditPictureDocument property reloads; other field property changes
        /// are ignored.
        /// </summary>
        private void Field_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Field.EditPictureDocument))
            {
                UpdateView();
            }
        }

        public bool IsReadOnly { get { return (bool)GetValue(IsReadOnlyProperty); } set { SetValue(IsReadOnlyProperty, value); } }
        public double ZoomValue { get { return (double)GetValue(ZoomValueProperty); } set { SetValue(ZoomValueProperty, value); } }
        public double TranslateX { get { return (double)GetValue(TranslateXProperty); } set { SetValue(TranslateXProperty, value); } }
        public double TranslateY { get { return (double)GetValue(TranslateYProperty); } set { SetValue(TranslateYProperty, value); } }
        public TransformGroup GeneralTransform { get { return (TransformGroup)GetValue(GeneralTransformProperty); } set { SetValue(GeneralTransformProperty, value); } }
        public Point MousePosGlobal { get { return (Point)GetValue(MousePosGlobalProperty); } set { SetValue(MousePosGlobalProperty, value); } }
        public Point MousePosLocal { get { return (Point)GetValue(MousePosLocalProperty); } set { SetValue(MousePosLocalProperty, value); } }
        public MouseModes MouseMode { get { return (MouseModes)GetValue(MouseModeProperty); } set { SetValue(MouseModeProperty, value); } }
        public Color InkColor { get { return (Color)GetValue(InkColorProperty); } set { SetValue(InkColorProperty, value); } }
        public double PenWidth { get { return (double)GetValue(PenWidthProperty); } set { SetValue(PenWidthProperty, value); } }

        /// <summary>
        /// Reacts only when the Attributes property is reported changed, which is where the overlay
        /// files are looked up.
        /// </summary>
        private void Attribute_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Field.Attribute.Attributes))
            {
                UpdateView();
            }
        }

        /// <summary>
        /// Fits the outer canvases to the control width minus 4 and keeps the image aspect ratio;
        /// example: image 800x600 gives rel 1.333, control width 404 gives 400x300. Math.Max keeps
        /// the size at 0 when the control is narrower than 4.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            if (this.baseImage != null)
            {
                double rel = (double)this.baseImage.PixelWidth / (double)this.baseImage.PixelHeight;
                var w = sizeInfo.NewSize.Width - 4;
                var h = w / rel;
                editOuterCanvas.Width = viewOuterCanvas.Width = Math.Max(0, w);
                editOuterCanvas.Height = viewOuterCanvas.Height = Math.Max(0, h);
            }
            else
            {
                editOuterCanvas.Width = viewOuterCanvas.Width = Math.Max(0, sizeInfo.NewSize.Width - 4);
                // Without a picture the height is 0.66 of the width, e.g. 400 wide gives 264 high.
                editOuterCanvas.Height = viewOuterCanvas.Height = viewOuterCanvas.Width * .66;
            }
        }

        /// <summary>
        /// async void, so callers cannot await it; a second call can start before an earlier
        /// download finishes. If Field is set but has no document, or the download returns null,
        /// the current image and strokes stay as they are; only a null Field clears them.
        /// </summary>
        private async void UpdateView()
        {
            this.spActions.Visibility = (!IsReadOnly ? Visibility.Visible : Visibility.Collapsed);

            if (Field != null)
            {
                Document EditPictureDocument = Field.EditPictureDocument;
                if (EditPictureDocument != null)
                {
                    byte[] buf = await DataModel.Instance.Client.GetFileContentAsync2(EditPictureDocument.FileReferenceID);
                    if (buf != null)
                    {
                        var ms = new MemoryStream(buf);
                        try
                        {
                            // OnLoad decodes all pixels immediately, so the stream can be disposed
                            // right after the frame is taken.
                            BitmapDecoder dec = BitmapDecoder.Create(ms, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
                            this.baseImage = dec.Frames.First<BitmapFrame>();

                            baseImageEdit.Source = baseImageView.Source = this.baseImage;
                            // The ink canvas and images take the picture's pixel size, so strokes
                            // live in picture pixel coordinates; SaveCanvas writes that size into
                            // the SVG.
                            viewCanvas.Height = inkCanvas.Height = baseImageEdit.Height = baseImageView.Height = this.baseImage.PixelHeight;
                            viewCanvas.Width = inkCanvas.Width = baseImageEdit.Width = baseImageView.Width = this.baseImage.PixelWidth;
                        }
                        catch (Exception ex)
                        {
                            // A picture that fails to decode is only traced; the method returns
                            // before strokes are cleared, so strokes and overlay from the previous
                            // load remain.
                            Tracer.WriteLine(ex.Message);
                            ms.Dispose();
                            return;
                        }
                        ms.Dispose();

                        // Strokes are always cleared, then reloaded from the child entries.
                        inkCanvas.Strokes.Clear();
                        // Every child attribute is checked; "overlay.svg" becomes ink strokes and
                        // "overlay.png" goes into overlayImage. If several attributes carry
                        // overlay.svg, each LoadCanvas call clears the strokes first, so the last
                        // one wins. These downloads are synchronous.
                        if (Field.Attribute != null && Field.Attribute.Attributes.Count > 0)
                        {
                            foreach (var attr in Field.Attribute.Attributes)
                            {
                                if (attr.FileReference != null)
                                {
                                    if (attr.FileReference.FileName == "overlay.svg")
                                    {
                                        var content = DataModel.Instance.Client.GetFileContent(attr.FileReference.FileReferenceID);
                                        if (content != null)
                                        {
                                            LoadCanvas(content);
                                        }
                                    }
                                    else if (attr.FileReference.FileName == "overlay.png")
                                    {
                                        var content = DataModel.Instance.Client.GetFileContent(attr.FileReference.FileReferenceID);
                                        if (content != null)
                                        {
                                            ms = new MemoryStream(content);
                                            // OnLoad again makes the decoder read the whole PNG at
                                            // once.
                                            BitmapDecoder dec = BitmapDecoder.Create(ms, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
                                            BitmapFrame frame = dec.Frames[0];
                                            overlayImage.Source = frame;
                                        }
                                    }
                                }
                            }
                        }

                        // A fresh load always resets pan to zero and zooms so the whole picture
                        // fits.
                        ViewZoomToFit();
                    }
                }
            }
            else
            {
                // No field: clear strokes and both image sources and drop baseImage so sizing
                // falls back to the no-picture case.
                inkCanvas.Strokes.Clear();
                baseImageEdit.Source = null;
                baseImageView.Source = null;
                this.baseImage = null;
            }
        }

        #region Zoom and Pan

        /// <summary>
        /// The bound is checked before stepping, so the value can end just below it; e.g. 0.12
        /// steps to 0.07.
        /// </summary>
        private void viewZoomOut_Click(object sender, RoutedEventArgs e)
        {
            if (ZoomValue > .1)
            {
                ZoomValue -= .05;
            }
        }

        /// <summary>
        /// Likewise 1.98 steps to 2.03, and further clicks then do nothing.
        /// </summary>
        private void viewZoomIn_Click(object sender, RoutedEventArgs e)
        {
            if (ZoomValue < 2.0)
            {
                ZoomValue += .05;
            }
        }

        private void viewZoomDefault_Click(object sender, RoutedEventArgs e)
        {
            ZoomValue = 1.0;
        }

        /// <summary>
        /// Zooms around the cursor: po0 is the picture point under the cursor before the zoom, po1
        /// is where that point lands after it, and the translation is shifted by the difference.
        /// Example: zoom 1, no pan, cursor (100,50): zoom 1.05 puts the point at (105,52.5), so
        /// TranslateX/Y become -5/-2.5 and (100,50) is again under the cursor. Inverse is null when
        /// the transform cannot be inverted, e.g. zoom 0.
        /// </summary>
        private void viewOuterCanvas_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (GeneralTransform != null && GeneralTransform.Inverse != null)
            {
                var pos = e.GetPosition(viewOuterCanvas);
                var po0 = GeneralTransform.Inverse.Transform(pos);
                if (e.Delta > 0 && ZoomValue < 2.0)
                {
                    ZoomValue += .05;
                }
                else if (e.Delta < 0 && ZoomValue > .1)
                {
                    ZoomValue -= .05;
                }
                var po1 = GeneralTransform.Transform(po0);
                var v = po1 - pos;
                TranslateX -= v.X;
                TranslateY -= v.Y;
            }
            // Marked handled even when nothing changed, so the wheel never reaches parent scroll
            // containers.
            e.Handled = true;
        }

        /// <summary>
        /// Always updates both cursor positions; when a Moving drag is active it shifts the pan by
        /// the cursor movement since the last event. Example: start (10,10), cursor now (15,12)
        /// gives v = (-5,-2), so the picture moves 5 right and 2 down.
        /// </summary>
        private void viewOuterCanvas_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (GeneralTransform != null && GeneralTransform.Inverse != null)
            {
                var pos = e.GetPosition(viewOuterCanvas);

                MousePosGlobal = pos;
                MousePosLocal = GeneralTransform.Inverse.Transform(pos);

                if (leftPressed && MouseMode == MouseModes.Moving)
                {
                    var v = start - pos;
                    TranslateX -= v.X;
                    TranslateY -= v.Y;
                    // Moving start along makes each event apply only the new delta rather than the
                    // total from the drag's beginning.
                    start = pos;
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Only a left press in Moving mode starts a pan; marking the preview event handled keeps
        /// it from reaching the InkCanvas, while in other modes the InkCanvas gets the press.
        /// </summary>
        private void viewOuterCanvas_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (MouseMode == MouseModes.Moving && e.LeftButton == MouseButtonState.Pressed)
            {
                start = e.GetPosition(viewOuterCanvas);
                leftPressed = true;
                e.Handled = true;
            }
        }

        private bool _editMode = false;
        /// <summary>
        /// Leaving edit mode selects Moving and entering it selects Ink; it also swaps the dpView
        /// and dpEdit panels so exactly one of them is visible.
        /// </summary>
        private bool EditMode { get { return _editMode; } set
            {
                _editMode = value;
                if (!_editMode)
                {
                    MouseMode = MouseModes.Moving;
                }
                else
                {
                    MouseMode = MouseModes.Ink;
                }
                dpView.Visibility = _editMode ? Visibility.Collapsed : Visibility.Visible;
                dpEdit.Visibility = _editMode ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Ends the pan drag once the left button is released; outside Moving mode leftPressed is
        /// left as is.
        /// </summary>
        private void viewOuterCanvas_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (MouseMode == MouseModes.Moving && e.LeftButton == MouseButtonState.Released)
            {
                leftPressed = false;
                e.Handled = true;
            }
        }

        #endregion

        #region Mode Selection

        /// <summary>
        /// Starts editing with ink mode; nothing is saved until Apply.
        /// </summary>
        private void btEdit_Click(object sender, RoutedEventArgs e)
        {
            EditMode = true;
        }

        /// <summary>
        /// Clears the strokes only on screen; the stored overlay is unchanged, so the next
        /// UpdateView brings them back unless Apply runs first.
        /// </summary>
        private void btReset_Click(object sender, RoutedEventArgs e)
        {
            inkCanvas.Strokes.Clear();
        }

        #endregion

        #region Save / Load

        /// <summary>
        /// Writes the strokes as an SVG document whose width, height and viewBox are the ink canvas
        /// size rounded to integers, one polyline per stroke. The returned stream is rewound and
        /// owned by the caller; on any exception the stream is disposed and null is returned.
        /// </summary>
        private MemoryStream SaveCanvas()
        {
            MemoryStream ms = null;
            XmlWriter xmlWriter = null;
            try
            {
                ms = new System.IO.MemoryStream(); ;
                xmlWriter = XmlWriter.Create(ms, new XmlWriterSettings { Encoding = new UTF8Encoding(false) });
                xmlWriter.WriteProcessingInstruction("xml", "version=\"1.0\" encoding=\"UTF-8\"");
                xmlWriter.WriteStartElement("svg", "http://www.w3.org/2000/svg");
                xmlWriter.WriteAttributeString("width", $"{inkCanvas.Width.ToString("F0")}px");
                xmlWriter.WriteAttributeString("height", $"{inkCanvas.Height.ToString("F0")}px");
                xmlWriter.WriteAttributeString("viewBox", $"0 0 {inkCanvas.Width.ToString("F0")} {inkCanvas.Height.ToString("F0")}");
                foreach (var stroke in inkCanvas.Strokes)
                {
                    xmlWriter.WriteStartElement("polyline");
                    xmlWriter.WriteAttributeString("fill", "none");
                    // Width is rounded to whole pixels, e.g. 5.4 is written as "5px"; only Width
                    // is written, and LoadCanvas uses it for both width and height.
                    xmlWriter.WriteAttributeString("stroke-width", $"{stroke.DrawingAttributes.Width.ToString("F0")}px");
                    xmlWriter.WriteAttributeString("stroke", stroke.DrawingAttributes.Color.ToRGBHex());
                    // Alpha becomes an invariant-culture fraction: A=255 gives "1", A=128 gives
                    // about 0.502; LoadCanvas turns it back into alpha.
                    xmlWriter.WriteAttributeString("opacity", $"{(stroke.DrawingAttributes.Color.A / 255.0).ToString(System.Globalization.NumberFormatInfo.InvariantInfo)}");
                    string points = "";
                    foreach (var sp in stroke.StylusPoints)
                    {
                        // Points are "x,y" pairs with three decimals and '.' as separator,
                        // separated by single spaces, the format LoadCanvas splits on.
                        points += (points != "" ? " " : "") + $"{sp.X.ToString("F3", System.Globalization.NumberFormatInfo.InvariantInfo)},{sp.Y.ToString("F3", System.Globalization.NumberFormatInfo.InvariantInfo)}";
                    }
                    xmlWriter.WriteAttributeString("points", points);
                    xmlWriter.WriteEndElement();
                }
                xmlWriter.WriteEndElement();
                xmlWriter.Flush();

                Tracer.WriteLine(System.Text.Encoding.UTF8.GetString(ms.ToArray()));

                // Rewinding is needed because UploadStream reads from the current position, which
                // is at the end after writing.
                ms.Position = 0;

                return ms;
            }
            catch (Exception)
            {
                if (ms != null) { ms.Dispose(); }
            }
            finally
            {
                // XmlWriterSettings.CloseOutput is left at its default false, so disposing the
                // writer after the return value is set leaves ms open for the caller.
                if (xmlWriter != null) { xmlWriter.Dispose(); }
            }
            return null;
        }

        /// <summary>
        /// Clears the strokes, then turns each polyline element after the first svg element into a
        /// stroke. Any exception ends the loop silently and keeps the strokes added so far, e.g. a
        /// polyline without a points attribute (null Split) or a stroke value ColorConverter cannot
        /// parse.
        /// </summary>
        private void LoadCanvas(byte[] content)
        {
            this.inkCanvas.Strokes.Clear();

            MemoryStream ms = null;
            XmlReader xmlReader = null;

            try
            {
                ms = new MemoryStream(content);
                xmlReader = XmlReader.Create(ms);
                // Position after start of SVG Node
                xmlReader.ReadToFollowing("svg");
                // Every branch calls Read, so the loop moves forward one node per pass until the
                // end of the document.
                while (!xmlReader.EOF)
                {
                    if (xmlReader.NodeType == XmlNodeType.Element)
                    {
                        if (xmlReader.Name == "polyline")
                        {
                            var pts = xmlReader.GetAttribute("points");
                            StylusPointCollection spc = new StylusPointCollection();
                            foreach (var point in pts.Split(' '))
                            {
                                string[] XY = point.Split(',');
                                // A point must split into exactly two parts or it is skipped; a
                                // part that does not parse leaves its coordinate at 0 because
                                // TryParse writes 0 on failure.
                                if (XY.Length == 2)
                                {
                                    double x = 0.0; double y = 0.0;
                                    double.TryParse(XY[0], System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out x);
                                    double.TryParse(XY[1], System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out y);
                                    spc.Add(new StylusPoint(x, y));
                                }
                            }
                            DrawingAttributes da = new DrawingAttributes();
                            string width = xmlReader.GetAttribute("stroke-width");
                            if (width != null)
                            {
                                // "px" is removed before parsing; if the rest does not parse,
                                // TryParse sets w to 0 and the initial 5.0 is not kept.
                                width = width.Replace("px", "");
                                double w = 5.0;
                                double.TryParse(width, System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out w);
                                da.Width = w; da.Height = w;
                            }
                            else
                            {
                                // A polyline without stroke-width gets the 5.0 default used
                                // elsewhere for the pen.
                                da.Width = da.Height = 5.0;
                            }
                            var color = xmlReader.GetAttribute("stroke");
                            var opacity = xmlReader.GetAttribute("opacity");
                            if (color != null)
                            {
                                var col = (Color)ColorConverter.ConvertFromString(color);
                                if (opacity != null)
                                {
                                    double o = 1.0;
                                    double.TryParse(opacity, System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out o);
                                    // Opacity replaces the alpha of the parsed color; e.g. 0.5
                                    // gives 127.5, which Math.Round rounds to even as 128. Opacity
                                    // text that does not parse becomes 0, a fully transparent
                                    // stroke.
                                    col = System.Windows.Media.Color.FromArgb((byte)Math.Round(o * 255), col.R, col.G, col.B);
                                }
                                da.Color = col;
                            }
                            else
                            {
                                // A polyline without a stroke attribute is drawn red, the same as
                                // the InkColor default.
                                da.Color = Colors.Red;
                            }
                            this.inkCanvas.Strokes.Add(new Stroke(spc, da));
                            xmlReader.Read();
                        }
                        else
                        {
                            xmlReader.Read();
                        }
                    }
                    else
                    {
                        xmlReader.Read();
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                if (xmlReader != null) { xmlReader.Dispose(); }
                if (ms != null) { ms.Dispose(); }
            }
        }

        #endregion

        /// <summary>
        /// Leaves edit mode, then stores the strokes twice: as SVG in the first attribute whose
        /// file is "overlay.svg" and as a PNG render in the first one named "overlay.png". For
        /// each, a missing attribute is created and added, and a missing file reference is
        /// pre-created and linked by ID and entity type before upload. Ends with UpdateView so the
        /// view reloads from the uploaded files.
        /// </summary>
        private void btApply_Click(object sender, RoutedEventArgs e)
        {
            EditMode = false;

            if (Field != null && Field.Attribute != null)
            {
                Attribute firstAttr = null;
                foreach (var attr in Field.Attribute.Attributes)
                {
                    if (attr.FileReference != null && attr.FileReference.FileName == "overlay.svg") { firstAttr = attr; break; }
                }
                // With no overlay.svg attribute a new one is added here, before SaveCanvas runs,
                // so it stays added even when SaveCanvas returns null and nothing is uploaded.
                if (firstAttr == null)
                {
                    firstAttr = new Attribute();
                    Field.Attribute.AddAttribute(firstAttr);
                }

                var ms = SaveCanvas();
                if (ms != null)
                {
                    if (firstAttr.FileReference == null)
                    {
                        var fr = DataModel.Instance.Client.PreCreateFileReference("overlay.svg", DateTime.Now, DateTime.Now);
                        firstAttr.FileReference = fr;
                        firstAttr.EntityIDAttribute = fr.FileReferenceID;
                        firstAttr.EntityTypeAttribute = EntityTypes.etFileReference;
                    }

                    DataModel.Instance.Client.UploadStream(ms, firstAttr.FileReference.FileReferenceID);
                    ms.Dispose();

                    // Renders the InkCanvas at 96 dpi using its on-screen size truncated to whole
                    // pixels, then encodes the render as PNG.
                    var renderTargetBitmap = new RenderTargetBitmap((int)inkCanvas.ActualWidth, (int)inkCanvas.ActualHeight, 96.0, 96.0, PixelFormats.Default);
                    renderTargetBitmap.Render(inkCanvas);
                    var encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(renderTargetBitmap));
                    ms = new MemoryStream();
                    encoder.Save(ms);
                    // Rewound so UploadStream sends the PNG from its first byte.
                    ms.Position = 0;

                    firstAttr = null;
                    foreach (var attr in Field.Attribute.Attributes)
                    {
                        if (attr.FileReference != null && attr.FileReference.FileName == "overlay.png") { firstAttr = attr; break; }
                    }
                    if (firstAttr == null)
                    {
                        firstAttr = new Attribute();
                        Field.Attribute.AddAttribute(firstAttr);
                    }

                    if (firstAttr.FileReference == null)
                    {
                        var fr = DataModel.Instance.Client.PreCreateFileReference("overlay.png", DateTime.Now, DateTime.Now);
                        firstAttr.FileReference = fr;
                        firstAttr.EntityIDAttribute = fr.FileReferenceID;
                        firstAttr.EntityTypeAttribute = EntityTypes.etFileReference;
                    }
                    DataModel.Instance.Client.UploadStream(ms, firstAttr.FileReference.FileReferenceID);
                    ms.Dispose();
                    UpdateView();
                }
            }
        }

        private void btResetEdit_Click(object sender, RoutedEventArgs e)
        {
            inkCanvas.Strokes.Clear();
        }

        /// <summary>
        /// Discards unsaved strokes by leaving edit mode and reloading everything from the stored
        /// files.
        /// </summary>
        private void btAbort_Click(object sender, RoutedEventArgs e)
        {
            EditMode = false;
            UpdateView();
        }

        /// <summary>
        /// Resets pan and picks the smaller of the width and height ratios so the whole picture
        /// fits; e.g. an outer canvas of 400x300 and an 800x600 image give 0.5 and 0.5, so zoom
        /// 0.5. The result is not clamped to the 0.1–2.0 range of the buttons, and baseImage must
        /// be set.
        /// </summary>
        private void ViewZoomToFit()
        {
            this.TranslateX = this.TranslateY = 0.0;
            var rx = this.viewOuterCanvas.Width / baseImage.PixelWidth;
            var ry = this.viewOuterCanvas.Height / baseImage.PixelHeight;
            ZoomValue = Math.Min(rx, ry);
        }

        /// <summary>
        /// The button can be clicked before any picture is loaded; ViewZoomToFit then reads a null
        /// baseImage.
        /// </summary>
        private void viewZoomToFit_Click(object sender, RoutedEventArgs e)
        {
            ViewZoomToFit();
        }
    }
}
