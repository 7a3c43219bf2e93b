// Stand-in for Infragistics.Windows.Reporting, written from the SmartDispo client's calls: prints
// visuals through the WPF print dialog, cut into pages.
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Infragistics.Windows.DataPresenter;

namespace Infragistics.Windows.Reporting
{
    public enum PageOrientation
    {
        Portrait,
        Landscape
    }

    public enum RepeatType
    {
        PageBreak
    }

    public enum HorizontalPaginationMode
    {
        /// <summary>Content wider than a page goes on further pages side by side.</summary>
        Mosaic
    }

    public class ReportSettings
    {
        public PageOrientation PageOrientation { get; set; }
        public RepeatType RepeatType { get; set; }
        public HorizontalPaginationMode HorizontalPaginationMode { get; set; }
        public bool UserPageRangeEnabled { get; set; }
    }

    public abstract class ReportSection
    {
        /// <summary>
        /// The laid-out visual to print.
        /// </summary>
        internal abstract FrameworkElement CreateContent();
    }

    /// <summary>
    /// Prints a visual; a grid prints all its filtered-in records with the shown fields.
    /// </summary>
    public class EmbeddedVisualReportSection : ReportSection
    {
        private readonly Visual _visual;

        public EmbeddedVisualReportSection(Visual visual)
        {
            _visual = visual;
        }

        internal override FrameworkElement CreateContent()
        {
            if (_visual is XamDataGrid grid)
            {
                return grid.CreatePrintTable();
            }
            var element = _visual as FrameworkElement;
            var size = element == null ? new Size() : new Size(element.ActualWidth, element.ActualHeight);
            var copy = new Border { Width = size.Width, Height = size.Height, Background = new VisualBrush(_visual) { Stretch = Stretch.None } };
            copy.Measure(size);
            copy.Arrange(new Rect(size));
            return copy;
        }
    }

    public class Report
    {
        public ReportSettings ReportSettings { get; } = new ReportSettings();
        public Collection<ReportSection> Sections { get; } = new Collection<ReportSection>();

        /// <summary>
        /// Shown at the top of every page, with the page number as content.
        /// </summary>
        public DataTemplate PageHeaderTemplate { get; set; }

        /// <summary>
        /// Asks for the printer, then prints each section cut into page-sized tiles, row by row.
        /// </summary>
        public void Print()
        {
            var dialog = new PrintDialog { UserPageRangeEnabled = ReportSettings.UserPageRangeEnabled };
            dialog.PrintTicket.PageOrientation = ReportSettings.PageOrientation == PageOrientation.Landscape
                ? System.Printing.PageOrientation.Landscape
                : System.Printing.PageOrientation.Portrait;
            if (dialog.ShowDialog() != true)
            {
                return;
            }
            var page = new Size(dialog.PrintableAreaWidth, dialog.PrintableAreaHeight);
            var document = new FixedDocument();
            document.DocumentPaginator.PageSize = page;
            var tile = new Size(page.Width, page.Height - (CreateHeader(page, 1)?.DesiredSize.Height ?? 0));
            foreach (ReportSection section in Sections)
            {
                var content = section.CreateContent();
                double width = content.ActualWidth, height = content.ActualHeight;
                for (double top = 0; top < height || top == 0; top += tile.Height)
                {
                    for (double left = 0; left < width || left == 0; left += tile.Width)
                    {
                        document.Pages.Add(CreatePage(page, tile, content, new Point(left, top), document.Pages.Count + 1));
                    }
                }
            }
            dialog.PrintDocument(document.DocumentPaginator, "Report");
        }

        private ContentPresenter CreateHeader(Size page, int number)
        {
            if (PageHeaderTemplate == null)
            {
                return null;
            }
            var header = new ContentPresenter { Content = number, ContentTemplate = PageHeaderTemplate, Width = page.Width };
            header.Measure(page);
            return header;
        }

        private PageContent CreatePage(Size size, Size tileSize, Visual content, Point offset, int number)
        {
            var page = new FixedPage { Width = size.Width, Height = size.Height };
            var header = CreateHeader(size, number);
            if (header != null)
            {
                page.Children.Add(header);
            }
            var tile = new Border
            {
                Width = tileSize.Width,
                Height = tileSize.Height,
                Background = new VisualBrush(content)
                {
                    Stretch = Stretch.None,
                    AlignmentX = AlignmentX.Left,
                    AlignmentY = AlignmentY.Top,
                    ViewboxUnits = BrushMappingMode.Absolute,
                    Viewbox = new Rect(offset, tileSize)
                }
            };
            FixedPage.SetTop(tile, size.Height - tileSize.Height);
            page.Children.Add(tile);
            var pageContent = new PageContent();
            ((System.Windows.Markup.IAddChild)pageContent).AddChild(page);
            return pageContent;
        }
    }
}
