/*
 * Supplies WPF printing with a single fixed-size label page: a 30 x 50 mm canvas holding the image
 * passed to setImage above a text block. Sizes are written in millimetres and converted with
 * mm2px, the device-independent pixels per millimetre at 96 dpi (96 / 25.4). setImage must be
 * called before the page is requested, otherwise the image element has no source.
 */
using ElneRel.SmartDispo.BusinessObjects;
using System.Drawing.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Drawing.Imaging;
using System.Windows.Documents;

namespace WPF_Smart
{
    class QRPaginator : DocumentPaginator
    {
        const double in2px = 96.0;
        const double mm2in = 3.937007874;
        const double mm2px = 3.77952755904;

        ImageSource _image;

        public QRPaginator()
        {
        }
        /// <summary>
        /// Every call builds a fresh canvas whatever pageNumber is, since PageCount is always 1.
        /// </summary>
        public override DocumentPage GetPage(int pageNumber)
        {
            Canvas canvas = new Canvas();
            MainWindow main = (MainWindow)App.Current.MainWindow;
            canvas.Measure(PageSize);
            canvas.Arrange(new Rect(new Point(0, 0), PageSize));
            canvas.UpdateLayout();
            DrawPage(canvas);
            return new DocumentPage(canvas);
        }

        public override bool IsPageCountValid
        {
            get { return true; }
        }

        public override int PageCount
        {
            get { return 1; }
        }

        /// <summary>
        /// 30 mm by 50 mm, about 113.4 by 189 px; the setter discards any assigned size.
        /// </summary>
        public override Size PageSize 
        { get { return new Size(mm2px * 30.0, mm2px * 50.0); } 
               set { }
        }

        public override IDocumentPaginatorSource Source
        {
            get { return null; }
        }
        public void setImage( ImageSource image )
        {
            _image = image;
        }

        public void DrawPage(Canvas canvas) 
        {
            canvas.Children.Clear();

            System.Windows.Controls.Image wpfimage = new System.Windows.Controls.Image();
            wpfimage.Source = _image;

            // The image sits 1 mm from the top-left corner and is 28 mm square; the text below
            // starts at 30 mm from the top.
            wpfimage.Arrange(new Rect(mm2px, mm2px, mm2px * 28.0, mm2px * 28.0));
            canvas.Children.Add(wpfimage);

            TextBlock tx = new TextBlock();
            tx.Text = "Testtext 1 2 3";

            tx.Arrange(new Rect(mm2px, mm2px * 30.0, mm2px * 28.0, mm2px * 19.0));
            canvas.Children.Add(tx);
  
        }
    }
}
