using System.ComponentModel;
using System.Windows.Media;
using System.Windows.Documents;

namespace WPF_Smart
{
    /// <summary>
    /// Adorner that draws a small triangle on a header to show the sorting direction.
    /// </summary>
    public class SortAdorner : Adorner
    {
        /// <summary>
        /// Read on each render; set before the adorner is drawn.
        /// </summary>
        public bool TopPlacement = false;
        private static Geometry ascGeometry =
            Geometry.Parse("M 0 4 L 3.5 0 L 7 4 Z");

        private static Geometry descGeometry =
            Geometry.Parse("M 0 0 L 3.5 4 L 7 0 Z");

        public ListSortDirection Direction { get; private set; }

        /// <summary>
        /// Create a header adorner to display the sorting direction.
        /// </summary>
        /// <param name="element">Header element to adorn.</param>
        /// <param name="dir">Sorting direction.</param>
        public SortAdorner(System.Windows.UIElement element,
            ListSortDirection dir)
            : base(element)
        {
            this.Direction = dir;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            // Headers narrower than 20 units get no marker, so a narrow column never has the
            // triangle overlap its caption.
            if (AdornedElement.RenderSize.Width < 20d) return;
            System.Windows.Media.TranslateTransform transform;
            // The triangle is 7 wide and 4 tall; top placement centres it horizontally, otherwise
            // it sits 15 in from the right edge, vertically centred.
            if (TopPlacement) transform = new System.Windows.Media.TranslateTransform((this.AdornedElement.RenderSize.Width - 5d) / 2d, 0d);
            else transform = new System.Windows.Media.TranslateTransform(this.AdornedElement.RenderSize.Width - 15d, (this.AdornedElement.RenderSize.Height - 5d) / 2d);
            // Every push must be matched by the Pop below, or later drawing in this context stays
            // shifted.
            drawingContext.PushTransform(transform);

            // Pick the geometry based on the sorting direction.
            Geometry geomtry = ascGeometry;
            if (this.Direction == ListSortDirection.Descending)
                geomtry = descGeometry;

            drawingContext.DrawGeometry(Brushes.Black, null, geomtry);

            drawingContext.Pop();
        }
    }
}
