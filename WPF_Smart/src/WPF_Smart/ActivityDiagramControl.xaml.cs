/*
 * Draws a timeline for one asset that can be dragged and zoomed. canvas2 holds a date axis with
 * week bands and day and hour ticks; canvas holds the per-minute activity blocks, daily hour sums,
 * operating-hour readings and shading outside the Start–End range. UpdateData reads the asset's
 * timestamps from Model.Instance, decodes each day's run-length activity pattern into PointList
 * and the OPHOURS readings into OP_Points, then calls Redraw. Redraw clears both canvases and
 * rebuilds everything from the shared fields center and pixelperday, which the mouse drag and
 * wheel handlers change. calcNumbers must run first because every draw step uses the width, height
 * and edge dates it sets.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Media.Effects;
using System.Diagnostics.CodeAnalysis;
using System;
using ElneRel.SmartDispo.BusinessObjects;
using BusinessObjects = ElneRel.SmartDispo.BusinessObjects;
using System.Text.RegularExpressions;

namespace WPF_Smart
{
    /// <summary>
    /// Timeline with the activity diagram of an asset
    /// </summary>
    public partial class ActivityDiagramControl : UserControl
    {
        /// <summary>
        /// The current center date
        /// </summary>
        DateTime center = DateTime.Now;

        /// <summary>
        /// Size of X axis
        /// </summary>
        const int axiswidth = 45;

        /// <summary>
        /// The number of pixels per day in the window
        /// </summary>
        double pixelperday = 80;

        /// <summary>
        /// the left (first) visible date in the window
        /// </summary>
        DateTime leftEdge;

        /// <summary>
        /// the right (last) visible date in the window
        /// </summary>
        DateTime rightEdge;

        /// <summary>
        /// start of the last movement
        /// </summary>
        double startx;

        /// <summary>
        /// DateTime on movement start
        /// </summary>
        DateTime startdate = DateTime.Now;

        /// <summary>
        /// total available width
        /// </summary>
        double cwidth;

        /// <summary>
        /// total available height
        /// </summary>
        double cheight;

        /// <summary>
        /// width of the chart
        /// </summary>
        double width;

        /// <summary>
        /// height of the chart
        /// </summary>
        double height;

        /// <summary>
        /// Data
        /// </summary>
        Dictionary<DateTime,double> HoursPerDay = new Dictionary<DateTime,double>();

        /// <summary>
        /// Fill for the blocks of active minutes in drawChart.
        /// </summary>
        private SolidColorBrush activityBrush = new SolidColorBrush( Colors.Red );
        /// <summary>
        /// Fill for the thin bar drawn under inactive periods.
        /// </summary>
        private SolidColorBrush inactivBrush = new SolidColorBrush( Colors.DimGray );
        /// <summary>
        /// Stroke and text color for the vertical lines and value labels of the OPHOURS readings.
        /// </summary>
        private SolidColorBrush OPBrush = new SolidColorBrush( ( Color )ColorConverter.ConvertFromString( "#009632" ) );
        /// <summary>
        /// True while no drag is in progress; the first MouseMove with the left button down clears
        /// it and records the drag origin, and MouseUp sets it again.
        /// </summary>
        private bool newmove = true;

        /// <summary>
        /// true if start and end of the timeline area are set
        /// </summary>
        private bool haslimits;

        /// <summary>
        /// Constructor
        /// </summary>
        public ActivityDiagramControl()
        {
            // Gives this instance its own list before XAML initialisation, since the default value
            // in PointListProperty's metadata is one object shared by every control that never
            // sets the property.
            PointList = new ActivityPointList();
            InitializeComponent();
            center = DateTime.Now;
            // Before the first layout pass MainGrid has a zero render size, so this call clears
            // the canvases and sets the edge dates but returns before drawing, as cheight is below
            // 100.
            Redraw();
            // The asset's data is reloaded whenever the model reports changed timestamps, so the
            // chart follows new readings without a new CurrentAsset.
            Model.Instance.TimestampsChanged += Instance_TimestampsChanged;
        }

        /// <summary>
        /// If the timestamps changed, reload the data
        /// </summary>
        private void Instance_TimestampsChanged( object sender, RoutedEventArgs e )
        {
            // Rebuilds both PointList and OP_Points from CurrentAsset; UpdateData ends in Redraw.
            UpdateData();
        }

        /// <summary>
        /// getX value from date
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        private double getXfromDate( DateTime date )
        {
            // Linear map with center at the middle of the chart: with width 800 and 80 px per day,
            // a date 1.5 days after center lands at 400 + 1.5 × 80 = 520. Dates before center give
            // smaller or negative x.
            TimeSpan d = date - center;
            return width / 2 + d.TotalDays * pixelperday;
        }

        /// <summary>
        /// getDate from X value
        /// </summary>
        /// <param name="x"></param>
        /// <returns></returns>
        private DateTime getDateFromX( double x )
        {
            // Inverse of getXfromDate: x = 520 with width 800 and 80 px per day gives (520 − 400)
            // / 80 = 1.5 days after center.
            double d = ( x - width / 2 ) / pixelperday;
            return center.AddDays( d );
        }

        /// <summary>
        /// Center the window on a date
        /// </summary>
        /// <param name="date"></param>
        public void CenterOn(DateTime date)
        {
            // Sets the new center and reloads data, and UpdateData ends in Redraw, so the window
            // moves in one call.
            center = date;
            UpdateData();
        }

        /// <summary>
        /// get the current center date
        /// </summary>
        /// <returns></returns>
        public DateTime GetCenter()
        {
            return center;
        }

        /// <summary>
        /// get the left (first) visible date
        /// </summary>
        /// <returns></returns>
        public DateTime GetLeft()
        {
            // Value from the last calcNumbers run; it stays stale after center or pixelperday
            // change until the next Redraw.
            return leftEdge;
        }

        /// <summary>
        /// get the right (last) visible date
        /// </summary>
        /// <returns></returns>
        public DateTime GetRight()
        {
            return rightEdge;
        }

        /// <summary>
        /// The limits should not be out of sight
        /// </summary>
        public void CorrectFrame()
        {
            // Compares against the edges from the last calcNumbers and only moves center; the
            // caller must redraw for the change to show. If Start lies right of the window, center
            // jumps to Start; if End lies left of it, to End; with both true the End check runs
            // last and wins.
            if( Start != null && Start > GetRight() )
                center = (DateTime)Start;
            if( End != null && End < GetLeft() )
                center = (DateTime)End;
        }

        /// <summary>
        /// The asset to whom this diagram belongs
        /// </summary>
        public Asset CurrentAsset
        {
            // CurrentAssetChanged, registered below, runs UpdateData on every new value, including
            // null, which leaves an empty chart.
            get { return ( Asset )GetValue( CurrentAssetProperty ); }
            set { SetValue( CurrentAssetProperty, value );  }
        }

        /// <summary>
        /// the DependencyProperty for the current asset
        /// </summary>
        public static readonly DependencyProperty CurrentAssetProperty = DependencyProperty.Register(
            "CurrentAsset", typeof( Asset ), typeof( ActivityDiagramControl ), new PropertyMetadata( null, CurrentAssetChanged ) );

        /// <summary>
        /// If the current asset changed, redraw
        /// </summary>
        private static void CurrentAssetChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
        {
            ((ActivityDiagramControl)d).UpdateData();
        }

        /// <summary>
        /// the start of the current timeline area.
        /// All before and after shall be grayed out
        /// </summary>
        public DateTime? Start;

        /// <summary>
        /// the end of the current timeline area
        /// </summary>
        public DateTime? End;

        /// <summary>
        /// determine the distance in pixel for a TimeSpan
        /// </summary>
        /// <param name="span"></param>
        /// <returns></returns>
        private double lengthFromSpan( TimeSpan span )
        {
            // Width in pixels of a duration at the current zoom, e.g. 90 minutes at 80 px per day
            // is 0.0625 × 80 = 5 px.
            return span.TotalDays * pixelperday;
        }

        /// <summary>
        /// calculate display dates and number
        /// </summary>
        private void calcNumbers()
        {
            // RenderSize is the size after layout, so these are zero before the control has been
            // arranged.
            cwidth = MainGrid.RenderSize.Width;
            cheight = MainGrid.RenderSize.Height;
            width = cwidth;
            // The chart area loses axiswidth (45 px) of the total height, e.g. a 300 px grid
            // leaves a chart height of 255.
            height = cheight - axiswidth;
            // The edges depend on center, pixelperday and width, so this must run after width is
            // set and before any draw method reads leftEdge or rightEdge.
            leftEdge = getDateFromX( 0 );
            rightEdge = getDateFromX( width );
        }

        /// <summary>
        /// Add Axis to diagram
        /// </summary>
        private void drawXAxis()
        {
            // Everything in this method is drawn on canvas2; path collects the baseline and day
            // ticks, wpath the hour ticks, and both are added last so they draw over the week
            // bands and labels.
            Path path = new Path();
            path.StrokeThickness = 1;
            path.Stroke = Brushes.LightSteelBlue;
            GeometryGroup group = new GeometryGroup();
            path.Data = group;

            Path wpath = new Path();
            wpath.Stroke = Brushes.LightGreen;
            wpath.StrokeThickness = 1;
            GeometryGroup wgroup = new GeometryGroup();
            wpath.Data = wgroup;

            LineGeometry yg = new LineGeometry();
            yg.StartPoint = new Point( 1, 3 );
            yg.EndPoint = new Point( width - 1, 3 );

            group.Children.Add( yg );

            bool first = true;

            DateTime d = leftEdge.Date;
            DateTime max = rightEdge.Date.AddDays(1);

            // Center marker in blue and current-time marker in red, both 30 px tall, at the same x
            // as the full-height lines drawMarker puts on the chart canvas.
            double x = getXfromDate(center);
            Line l = new Line();
            l.Stroke = Brushes.Blue;
            l.StrokeThickness = 3;
            l.X1 = x;
            l.Y1 = 0;
            l.X2 = x;
            l.Y2 = 30;
            canvas2.Children.Add(l);

            double nx = getXfromDate(DateTime.Now);
            Line n = new Line();
            n.Stroke = Brushes.Red;
            n.StrokeThickness = 3;
            n.X1 = nx;
            n.Y1 = 0;
            n.X2 = nx;
            n.Y2 = 30;
            canvas2.Children.Add(n);

            // find monday on weekday row
            DateTime m = d;
            // Walks back to the Monday on or before the first visible day, so the first week band
            // starts at or left of the window edge rather than at the next Monday.
            while(m.DayOfWeek != DayOfWeek.Monday)
            {
                m = m.AddDays(-1);
            }

            LinearGradientBrush brush = new LinearGradientBrush();
            brush.GradientStops.Add( new GradientStop( Colors.LightGray, 0.0 ) );
            brush.GradientStops.Add( new GradientStop( Colors.White, 1.0 ) );

            // One band per week, each 7 × pixelperday wide, until the band start reaches the day
            // after the right edge; at 80 px per day a band is 560 px.
            while( m < max )
            {
                double mx = getXfromDate(m);
                var r = new System.Windows.Shapes.Rectangle
                {
                    Fill = brush,
                    Width = this.pixelperday * 7,
                    Height = 50
                };

                r.RenderTransform = new TranslateTransform( mx - 1, 4 );
                // Inserted at the front of the children so the bands render beneath the markers
                // added before and the ticks and labels added after.
                canvas2.Children.Insert( 0, r );

                var t5 = new TextBlock
                {
                    Text = "KW" + Workdays.GetIso8601WeekOfYear(m),
                    Foreground = Brushes.White,
                    FontSize = 20,
                    FontWeight = FontWeights.Bold,
                    RenderTransform = new TranslateTransform( mx, 26 )
                };
                // Index 1 puts the week label directly above the band just inserted at index 0,
                // still beneath the markers and day labels.
                canvas2.Children.Insert( 1, t5 );
                m = m.AddDays( 7 );
            }

            // One tick and label per day from the first visible date through the day after the
            // right edge, inclusive, so partly visible days at both ends are labelled.
            while( d <= max )
            {
                double cx = getXfromDate( d );
                LineGeometry lg = new LineGeometry();
                lg.StartPoint = new Point( cx, 0 );
                lg.EndPoint = new Point( cx, 12 );
                group.Children.Add( lg );

                TextBlock t = new TextBlock();
                // Above 50 px per day there is room for weekday and day number; narrower days show
                // only the number.
                if (this.pixelperday > 50) t.Text = d.ToString( "ddd, d" );
                else t.Text = d.Day.ToString();
                t.RenderTransform = new TranslateTransform( cx, 12 );
                canvas2.Children.Add( t );

                // Month labels appear at the first of each month and, on the first day drawn, at x
                // = 2, so the month is named even when no month start is visible.
                if( d.Day == 1 )
                {
                    double monthLabelX = cx;
                    // A month starting at or left of the window edge is pinned to x = 2 to stay
                    // readable.
                    if (monthLabelX < 2) monthLabelX = 2;
                    var t7 = new TextBlock
                    {
                        Text = d.ToString( "y" ),
                        RenderTransform = new TranslateTransform( monthLabelX, 30 )
                    };
                    canvas2.Children.Add( t7 );
                }
                else if( first )
                {
                    var t8 = new TextBlock
                    {
                        Text = d.ToString( "y" )
                        , RenderTransform = new TranslateTransform( 2, 30 )
                    };
                    canvas2.Children.Add( t8 );
                }
                // Set after the first pass so only the leftmost day can produce the pinned month
                // label.
                first = false;

                d = d.AddDays( 1 );
            }

            // add hour tics if we have more than 200px per day
            if(this.pixelperday > 200)
            {
                // Hour ticks cover the same range as the day ticks, one per hour; above 250 px per
                // day every third hour except midnight also gets a green number, i.e. 3, 6, … 21.
                d = leftEdge.Date;
                for( DateTime h = rightEdge.Date.AddDays(1); d <= h; d = d.AddHours( 1 ) )
                {
                    double cx = getXfromDate( d );
                    LineGeometry lg = new LineGeometry();
                    lg.StartPoint = new Point( cx, 0 );
                    lg.EndPoint = new Point( cx, 7 );
                    wgroup.Children.Add( lg );

                    if( pixelperday > 250 && d.Hour != 0 && (d.Hour % 3) == 0 )
                    {
                        TextBlock t = new TextBlock();
                        t.Text = d.Hour.ToString();
                        t.Foreground = Brushes.Green;
                        t.RenderTransform = new TranslateTransform( cx - 5, 8 );
                        canvas2.Children.Add( t );
                    }
                }
            }

            // wpath is added before path, so day ticks draw over hour ticks where they coincide.
            canvas2.Children.Add( wpath );
            canvas2.Children.Add( path );
        }

        /// <summary>
        /// Add markers for day borders and dateTimeNow
        /// </summary>
        private void drawMarker()
        {
            // Reads the canvas's Height property, not its laid-out size; this local height shadows
            // the chart height field for the rest of the method.
            double height = canvas.Height;
            if( height < 10 )
                return;

            // Weekend shading, hour lines and day lines are only drawn when that height is under
            // 100 px; otherwise only the two markers below are added.
            if( height < 100 )
            {
                DateTime d = leftEdge.Date;
                DateTime max = rightEdge.Date.AddDays(1);

                Path p = new Path();
                p.Fill = Brushes.LightGray;
                p.Stroke = null;
                GeometryGroup g = new GeometryGroup();
                p.Data = g;

                // Starts one day before the first visible date, truncated to midnight, so a
                // non-workday cut by the left edge is still shaded.
                DateTime e = d.AddDays( -1 );
                e = new DateTime( e.Year, e.Month, e.Day );

                for( ; e < max; e = e.AddDays( 1 ) )
                {
                    // Each day that Workdays.global reports as not a workday becomes one gray
                    // rectangle from its midnight to the next, full canvas height.
                    if( !Workdays.global.isWorkday( e ) )
                    {
                        double min = getXfromDate( e );
                        double max2 = getXfromDate( e.AddDays( 1 ) );
                        RectangleGeometry rect =
                            new RectangleGeometry
                            {
                                Rect = new Rect( min, 0, max2 - min, height )
                            };
                        g.Children.Add( rect );
                    }
                }
                canvas.Children.Add( p );

                // Hour lines from the first visible midnight to the day after the right edge, only
                // above 200 px per day, at the same x as the hour ticks on the axis.
                if( pixelperday > 200 )
                {
                    // add hour lines if we have more than 200px per day                

                    DateTime hour = leftEdge.Date;
                    Path vp = new Path();
                    vp.Stroke = Brushes.LightGreen;
                    vp.StrokeThickness = 1;
                    GeometryGroup vg = new GeometryGroup();

                    for( ; hour <= max; hour = hour.AddHours( 1 ) )
                    {
                        double cx = getXfromDate( hour );
                        LineGeometry lg = new LineGeometry();
                        lg.StartPoint = new Point( cx, 0 );
                        lg.EndPoint = new Point( cx, height );
                        vg.Children.Add( lg );
                    }
                    vp.Data = vg;
                    canvas.Children.Add( vp );
                }

                Path fp = new Path();
                fp.Stroke = Brushes.LightSteelBlue;
                fp.StrokeThickness = 1;
                GeometryGroup fg = new GeometryGroup();

                // d still holds the first visible date, since the shading loop used its own
                // variable e.
                for( ; d <= max; d = d.AddDays( 1 ) )
                {
                    double cx = getXfromDate( d );
                    LineGeometry lg = new LineGeometry();
                    lg.StartPoint = new Point( cx, 0 );
                    lg.EndPoint = new Point( cx, height );
                    fg.Children.Add( lg );
                }
                fp.Data = fg;
                canvas.Children.Add( fp );
            }

            // Full-height markers for center (blue) and the current time (red), added last so they
            // lie above the grid.
            double x = getXfromDate(center);
            Line l = new Line();
            l.Stroke = Brushes.Blue;
            l.StrokeThickness = 3;
            l.X1 = x;
            l.Y1 = 0;
            l.X2 = x;
            l.Y2 = height;
            canvas.Children.Add(l);

            double now = getXfromDate(DateTime.Now);
            Line n = new Line();
            n.Stroke = Brushes.Red;
            n.StrokeThickness = 3;
            n.X1 = now;
            n.Y1 = 0;
            n.X2 = now;
            n.Y2 = height;
            canvas.Children.Add(n);
        }

        /// <summary>
        /// Generate all charts and add them to the drawing area
        /// </summary>
        private void drawChart()
        {
            // Daily sums are recomputed from PointList on every redraw.
            HoursPerDay.Clear();
            // Stays −1 when there are no points, which suppresses the range-sum label at the end;
            // otherwise it sums the active hours of days inside [Start, End).
            double unten = -1;
            // All vertical positions derive from height: with height 300, hPos_h is 100, h_max
            // 33.3 and h_base 166.7, so activity blocks span y 105 to 212 and the inactive bar
            // sits at y 210 with height 2.
            double hPos_h = height / 3;
            double h_max = hPos_h / 3;
            double h_base = h_max * 5;
            // Uses the laid-out canvas width for culling, while x values come from the chart width
            // set in calcNumbers.
            double xMax = canvas.ActualWidth;

            // activity blocks
            if( PointList != null && PointList.Count >= 1 )
            {
                unten = 0;
                var group = new GeometryGroup();
                group.FillRule = FillRule.Nonzero;

                var wgroup = new GeometryGroup();
                wgroup.FillRule = FillRule.Nonzero;

                foreach( var point in PointList )
                {
                    // Hours are summed for every active point, visible or not, so the daily and
                    // range sums do not depend on the scroll position.
                    if( point.activity )
                    {
                        DateTime day = point.date.Date;

                        double h = point.duration.TotalHours;

                        // Counts days from Start inclusive to End exclusive, comparing the point's
                        // date at midnight.
                        if( haslimits && Start != null && End != null && day >= Start && day < End )
                            unten += h;

                        // add activity duration to daily sum by day
                        if( HoursPerDay.ContainsKey( day ) )
                            HoursPerDay[day] += h;
                        else
                            HoursPerDay.Add( day, h );
                    }

                    // Block width in pixels, at least 1 so single-minute blocks stay visible when
                    // zoomed out: one minute at 80 px per day is about 0.06 px.
                    double y = lengthFromSpan( point.duration );
                    if( y < 1 ) y = 1;

                    double x = getXfromDate( point.date );
                    // Only points starting within 200 px of either side of the canvas are drawn;
                    // the test uses the start x only, so a long block starting further left is
                    // skipped even if it reaches into view.
                    if (x > -200 && x < xMax + 200)
                    {
                        if (point.activity == true)
                        {
                            var rect = new RectangleGeometry
                            {
                                Rect = new Rect() { Height = hPos_h + 7, Width = y, X = x, Y = h_max + h_base - hPos_h + 5 },
                            };
                            group.Children.Add(rect);
                        }
                        else
                        {
                            var rect = new RectangleGeometry
                            {
                                Rect = new Rect() { Height = 2, Width = y, X = x, Y = h_max + h_base + 10, },
                            };
                            wgroup.Children.Add(rect);
                        }
                    }
                }
                // Freezing makes the geometry read-only, so WPF need not track changes to it while
                // rendering.
                group.Freeze();
                var path2 = new System.Windows.Shapes.Path
                {
                    Fill = activityBrush,
                    Data = group,
                };
                canvas.Children.Add( path2 );

                wgroup.Freeze();
                var wpath2 = new System.Windows.Shapes.Path
                {
                    Fill = inactivBrush,
                    Data = wgroup,
                };
                canvas.Children.Add( wpath2 );

                // One label per visible day that has a sum, placed slightly right of that day's
                // start.
                DateTime d = leftEdge.Date;
                for( DateTime h = rightEdge.Date.AddDays(1); d <= h; d = d.AddDays( 1 ) )
                {
                    if( HoursPerDay.ContainsKey( d ) )
                    {
                        double x = getXfromDate( d );
                        TextBlock tb = new TextBlock();

                        double myDouble = HoursPerDay[ d ];
                        int hrs = (int)Math.Floor( myDouble ) ;
                        int min = (int) Math.Floor( (myDouble - hrs) * 60 );
                        // Formats the sum by zoom: 7.5 hours reads "7:30h" above 60 px per day,
                        // "7:30" above 30 px and "7" otherwise; minutes are floored, so 7.999
                        // hours gives 7:59.
                        string ss = hrs.ToString() + ( pixelperday>30 ? ":" + min.ToString("D2") + ( pixelperday > 60 ? "h":"") : "");
                        tb.Text = ss; 
                        tb.RenderTransform = new TranslateTransform( x + pixelperday / 20, 18 );
                        canvas.Children.Add( tb );
                    }

                }
            }

            // OP points
            var last_OP = 1000000.0;
            var wPathGeometry = new StreamGeometry();
            wPathGeometry.FillRule = FillRule.Nonzero;
            using (StreamGeometryContext ctx = wPathGeometry.Open())
            {
                foreach( var point in OP_Points )
                {
                    double x = getXfromDate( point.date );
                    if( x < -200 || x > xMax + 200 ) continue;

                    // Each reading is an unfilled, open vertical stroke from the chart bottom up
                    // to y 15, all collected in one StreamGeometry.
                    ctx.BeginFigure( new Point( x, height ), false/* is filled */, false/* is closed */ );
                    ctx.LineTo( new Point( x, 15 ), true /* is stroked */, false /* is smooth join */ );
                    // last_OP starts at 1000000, so the first drawn reading always gets a label;
                    // OP_Points is sorted newest first, so drawing goes right to left and a
                    // reading is labelled only if it lies more than 50 px from the last labelled
                    // one. Readings at x 700, 680 and 640 get labels at 700 and 640.
                    if( Math.Abs( x - last_OP ) > 50 )
                    {
                        var tb = new TextBlock
                        {
                            Text = point.op.ToString("F1"),
                            RenderTransform = new TranslateTransform( x + 3, -2 ),
                            Foreground = OPBrush,
                        };
                        canvas.Children.Add( tb );
                        last_OP = x;
                    }
                }
            }
            wPathGeometry.Freeze();

            var path = new System.Windows.Shapes.Path
            {
                Stroke = OPBrush,
                Data = wPathGeometry
            };
            canvas.Children.Add( path );

            // grey areas outside date selection
            if( haslimits )
            {
                // Also resets haslimits from Start and End; the sum label below needs both the
                // range and at least one activity point.
                DrawLimits();

                if(unten >= 0)
                {
                    // getXfromDate(leftEdge) is about 0, since leftEdge came from x = 0, so the
                    // sum sits at the left edge on a semi-transparent white background.
                    double l = getXfromDate(leftEdge);
                    var t = new TextBlock();
                    t.Text = "∑ " + unten.ToString("F1") + "h";
                    t.RenderTransform = new TranslateTransform( l + pixelperday / 20, 0 );
                    t.Foreground = new SolidColorBrush(Colors.Red);
                    Color c = Colors.White;
                    c.A = 190;
                    t.Background = new SolidColorBrush(c);
                    t.Padding = new Thickness(3, 3, 3, 3);
                    canvas.Children.Add( t );
                }
            }
        }

        /// <summary>
        /// Gray out the areas before Start and after End on a canvas
        /// </summary>
        /// <param name="canvas"></param>
        /// <param name="Start"></param>
        /// <param name="End"></param>
        /// <returns>the x position of Start</returns>
        public double DrawLimits( Canvas canvas, DateTime Start, DateTime End )
        {
            // FindResource throws if no HatchBrush resource can be found from this control.
            VisualBrush hatch = ( VisualBrush )FindResource( "HatchBrush" );
            SolidColorBrush shade = new SolidColorBrush( Color.FromArgb( 110, 0, 0, 0 ) );

            Path area = new Path();
            area.Stroke = null;
            area.Fill = shade;
            GeometryGroup areaGroup = new GeometryGroup();
            area.Data = areaGroup;

            Path border = new Path();
            border.StrokeThickness = 1;
            border.Stroke = Brushes.Gray;
            border.Fill = hatch;
            GeometryGroup borderGroup = new GeometryGroup();
            border.Data = borderGroup;

            // Heights come from the target canvas's Height property but widths from this chart's
            // width field, so the shading assumes a canvas as wide as this chart.
            double ch = canvas.Height;
            double xs = getXfromDate( Start );
            // The left shade is added only when Start lies at or right of x = 0; its one extra
            // pixel reaches under the border line. Start at x 120 shades 0 to 121.
            if( xs >= 0 )
            {
                areaGroup.Children.Add( new RectangleGeometry( new Rect( 0, 0, xs + 1, ch ) ) );
                LineGeometry lg = new LineGeometry();
                lg.StartPoint = new Point( xs, 0 );
                lg.EndPoint = new Point( xs, ch );
                borderGroup.Children.Add( lg );
            }

            double xe = getXfromDate( End );
            // The right shade runs from End to the chart width, only when End lies left of the
            // right edge.
            if( xe < width )
            {
                areaGroup.Children.Add( new RectangleGeometry( new Rect( xe, 0, width - xe, ch ) ) );
                LineGeometry lg = new LineGeometry();
                lg.StartPoint = new Point( xe, 0 );
                lg.EndPoint = new Point( xe, ch );
                borderGroup.Children.Add( lg );
            }

            canvas.Children.Add( area );
            canvas.Children.Add( border );
            // Returns Start's x even when it is negative and nothing was shaded on the left.
            return xs;
        }

        /// <summary>
        /// Gray out the areas outside the current timeline area
        /// </summary>
        private void DrawLimits()
        {
            // Same check as CheckLimits, then draws on the chart canvas with the non-null values.
            haslimits = false;
            if( Start == null )
                return;
            if( End == null )
                return;
            haslimits = true;
            DrawLimits( canvas, Start.Value, End.Value );
        }

        /// <summary>
        /// check if start and end of the timeline area are set
        /// </summary>
        private void CheckLimits()
        {
            // Must run before drawChart, which reads haslimits to sum hours inside the range.
            haslimits = false;
            if( Start == null )
                return;
            if( End == null )
                return;
            haslimits = true;
        }

        /// <summary>
        /// Redraw the complete diagram
        /// </summary>
        public async void Redraw()
        {
            // Both canvases are emptied before the size check, so a control under 100 px tall
            // shows nothing.
            canvas.Children.Clear();
            canvas2.Children.Clear();
            calcNumbers();
            if( cheight < 100 )
                return;
            // Axis and grid first, then the chart, so later children paint over earlier ones.
            drawXAxis();
            drawMarker();
            CheckLimits();
            drawChart();
        }

        private void canvas_MouseDown( object sender, MouseButtonEventArgs e )
        {
        }

        /// <summary>
        /// move the timeline while the left button is pressed
        /// </summary>
        private void canvas_MouseMove( object sender, MouseEventArgs e )
        {
            if( e.LeftButton == MouseButtonState.Pressed )
            {
                double x = e.GetPosition( canvas ).X;
                if( newmove )
                {
                    newmove = false;
                    startx = x;
                    startdate = center;
                    // Capturing the mouse keeps MouseMove and MouseUp arriving at this canvas when
                    // the pointer leaves it during a drag.
                    Mouse.Capture( ( Canvas )sender );
                }
                // Offset from the drag start, not from the last move, so errors do not accumulate:
                // dragging 160 px right at 80 px per day puts center 2 days before where it was at
                // drag start.
                double days = ( startx - x ) / pixelperday;
                center = startdate.AddDays( days );
                Redraw();
            }
        }

        /// <summary>
        /// zoom with the mouse wheel
        /// </summary>
        private void canvas_MouseWheel( object sender, MouseWheelEventArgs e )
        {
            // Each 100 units of wheel delta scale the zoom by 1.1; one usual notch of 120
            // multiplies by 1.1^1.2 ≈ 1.12, and scrolling the other way divides by the same
            // factor. The result is clamped to 20–1000 px per day.
            pixelperday *= Math.Pow( 1.1, e.Delta / 100.0 );
            if( pixelperday < 20 )
                pixelperday = 20;
            if( pixelperday > 1000 )
                pixelperday = 1000;
            Redraw();
        }

        private void canvas_SizeChanged( object sender, SizeChangedEventArgs e )
        {
            // Redraw rereads the grid size, so the chart size and edge dates follow the new size.
            Redraw();
        }

        private void canvas_PreviewMouseDown( object sender, MouseButtonEventArgs e )
        {
        }

        private void canvas2_PreviewMouseDown( object sender, MouseButtonEventArgs e )
        {
        }

        /// <summary>
        /// end of movement
        /// </summary>
        private void canvas_MouseUp( object sender, MouseButtonEventArgs e )
        {
            // Re-arms the drag start for the next move and releases the capture taken in
            // canvas_MouseMove.
            newmove = true;
            Mouse.Capture( null );
        }

        /// <summary>
        /// get the List of ordered ActivityPoints
        /// </summary>
        public ActivityPointList PointList
        {
            // drawChart draws the points in list order; UpdateData clears and refills this same
            // object rather than assigning a new one.
            get { return (ActivityPointList)GetValue(PointListProperty); }
            set { SetValue(PointListProperty, value); }
        }

        /// <summary>
        /// Dependency Poperty to register a list of activity Points
        /// </summary>
        public static readonly DependencyProperty PointListProperty =
            DependencyProperty.Register(
            "PointList",
            typeof(ActivityPointList),
            typeof(ActivityDiagramControl),
            new PropertyMetadata(new ActivityPointList()));

        /// <summary>
        /// get a List wit test data
        /// </summary>
        private void createTestData()
        {
            // Appends to any existing points.
            if( PointList == null )
                PointList = new ActivityPointList();

            Random r = new Random();
            var last = DateTime.Now;
            for( int i = 0; i < 1000; i++ )
            {
                var ap = new ActivityPoint();

                // Each step is 5–239 minutes, since Random.Next excludes the upper bound, stepping
                // backwards in time from now.
                TimeSpan length = new TimeSpan( 0, r.Next( 5, 240 ), 0 );

                // Odd steps are inactive gaps: one that would start before 06:00 is lengthened by
                // 10 hours, one that would then start on a Sunday by 24 hours, and one that would
                // then start on a Saturday by another 24.
                if( ( i % 2 ) != 0 )
                {
                    if(  ( last - length ).Hour < 6 )
                        length += new TimeSpan( 10, 0, 0 );
                    if( ( last - length ).DayOfWeek == DayOfWeek.Sunday )
                        length += new TimeSpan( 24, 0, 0 );
                    if( ( last - length ).DayOfWeek == DayOfWeek.Saturday )
                        length += new TimeSpan( 24, 0, 0 );
                }

                ap.duration = length;
                ap.date = last - length;

                // Even indices are activity, so active and inactive points alternate, newest
                // first.
                ap.activity = ( i % 2 == 0 );
                PointList.Add( ap );
                last -= length;
            }
        }

        /// <summary>
        /// One reading of the OPHOURS attribute, paired with the timestamp's local time.
        /// </summary>
        private struct OP_Point
        {
            public DateTime date;
            public double op;
        }
        /// <summary>
        /// Filled by UpdateData, drawn by drawChart as vertical lines with value labels.
        /// </summary>
        private List<OP_Point> OP_Points = new List<OP_Point>();

        private void UpdateData()
        {
            // The list is cleared before any early return, so a missing asset or missing attribute
            // types leaves an empty activity chart rather than stale data. OP_Points is cleared
            // here as well, so on those early returns no old readings stay drawn.
            PointList.Clear();
            OP_Points.Clear();
            // Each early return still calls Redraw so the emptied lists are shown.
            if( CurrentAsset == null )
            {
                Redraw();
                return;
            }
            if( CurrentAsset.Timestamps == null )
            {
                Redraw();
                return;
            }

            long ActivityPatternDaily_attributetypeID = -1;
            // Finds the asset attribute type whose key, upper-cased, equals ACTIVITYPATTERNDAILY;
            // the first match wins, and no match means no pattern can be read.
            foreach( AttributeType t in Model.Instance.GetAttributeTypes( EntityTypes.etAsset ) )
            {
                if( t.Key != null && t.Key.ToUpper().CompareTo( "ACTIVITYPATTERNDAILY" ) == 0 )
                {
                    ActivityPatternDaily_attributetypeID = t.AttributeTypeID;
                    break;
                }
            }
            if( ActivityPatternDaily_attributetypeID < 0 )
            {
                Redraw();
                return;
            }

            // Both fixed attribute types are required; if either lookup returns null the chart
            // stays empty.
            var prop_type = Model.Instance.GetFixAttributeType( "EXTENDEDTYPE", EntityTypes.etAsset );
            if( prop_type == null )
            {
                Redraw();
                return;
            }
            long prop_type_id = prop_type.AttributeTypeID;

            var prop_type_op = Model.Instance.GetFixAttributeType( "OPHOURS", EntityTypes.etAsset );
            if( prop_type_op == null )
            {
                Redraw();
                return;
            }
            long prop_type_id_op = prop_type_op.AttributeTypeID;

            OP_Points.Clear();
            // Operating-hours readings are taken from every non-null timestamp, whatever its
            // tracker status.
            foreach( var ts in CurrentAsset.Timestamps )
            {
                if( ts != null )
                {
                    double? op = ts.GetAttributeDoubleValue( prop_type_id_op );
                    if( op != null ) OP_Points.Add( new OP_Point()
                    {
                        date = ts.TimestampLocal,
                        op = (double)op
                    } );

                    // The activity pattern is only decoded for timestamps with tracker status
                    // ResendingData whose EXTENDEDTYPE value equals TrackerStatus.ListOnly.
                    if( ts.TrackerStatus == ( int )BusinessObjects.TrackerStatus.ResendingData )
                    {
                        int? extType = ts.GetAttributeIntValue( prop_type_id );
                        if( extType != null && ( int )extType == ( int )BusinessObjects.TrackerStatus.ListOnly )
                        {
                            string datastring = ts.GetAttributeStringValue( ActivityPatternDaily_attributetypeID );
                            if( datastring != null && datastring.Length >= 1 )
                            {
                                string unpacked = "";
                                // Run-length decoding, one leading character at a time: '0' and
                                // '1' are copied, '#' takes one digit 1–9 and a character ("#71"
                                // gives seven 1s), '!' two digits 10–99 ("!250" gives 25 zeros)
                                // and '%' three digits 100–999 ("%1201" gives 120 ones). Any other
                                // character, or a marker without a valid count, drops only that
                                // one character.
                                while( datastring.Length > 0 )
                                {
                                    char operand = datastring[ 0 ];
                                    datastring = datastring.Substring( 1 );

                                    if( operand == '0' )
                                        unpacked += "0";
                                    if( operand == '1' )
                                        unpacked += "1";

                                    if( operand == '#' )
                                    {
                                        // Needs at least the digit and the repeated character
                                        // after the '#'.
                                        if( datastring.Length > 1 )
                                        {
                                            char c = datastring[ 0 ];
                                            char ch = datastring[ 1 ];
                                            if( c > '0' && c <= '9' )
                                            {
                                                int l = int.Parse( c.ToString() );
                                                if( l > 0 )
                                                    unpacked += new string( ch, l );
                                                datastring = datastring.Substring( 2 );
                                            }
                                        }
                                    }
                                    else if( operand == '!' )
                                    {
                                        if( datastring.Length > 2 )
                                        {
                                            var str = datastring.Substring( 0, 2 );
                                            // str is exactly two characters, so the unanchored
                                            // pattern still requires both to be digits with a
                                            // nonzero first one.
                                            if( Regex.IsMatch( str, "[1-9][0-9]" ) )
                                            {
                                                char ch = datastring[ 2 ];
                                                int l = int.Parse( str );
                                                if( l > 0 )
                                                    unpacked += new string( ch, l );
                                                datastring = datastring.Substring( 3 );
                                            }
                                        }
                                    }
                                    else if( operand == '%' )
                                    {
                                        if( datastring.Length > 3 )
                                        {
                                            var str = datastring.Substring( 0, 3 );
                                            if( Regex.IsMatch( str, "[1-9][0-9][0-9]" ) )
                                            {
                                                char ch = datastring[ 3 ];
                                                int l = int.Parse( str );
                                                if( l > 0 )
                                                    unpacked += new string( ch, l );
                                                datastring = datastring.Substring( 4 );
                                            }
                                        }
                                    }
                                }

                                // Each character becomes one minute, so a pattern is only used
                                // when it decodes to between 1380 and 1500 minutes, a range
                                // containing the 1440 minutes of a day; other lengths are ignored.
                                if( unpacked.Length >= 1380 && unpacked.Length <= 1500 )
                                {
                                    TimeSpan interval = new TimeSpan( 0, 1, 0 );
                                    // The pattern starts at midnight UTC of the timestamp's date,
                                    // converted to local time; NextDay is the following local
                                    // midnight.
                                    DateTime start = new DateTime( ts.Timestamp.Year, ts.Timestamp.Month, ts.Timestamp.Day, 0, 0, 0, DateTimeKind.Utc );
                                    start = start.ToLocalTime();
                                    DateTime NextDay = start.Date.AddDays( 1 );
                                    while( unpacked.Length > 0 )
                                    {
                                        char c = unpacked[ 0 ];
                                        ActivityPoint ap = new ActivityPoint()
                                        {
                                            date = start,
                                            activity = c == '1',
                                            duration = new TimeSpan( 0, 1, 0 ),
                                        };
                                        unpacked = unpacked.Substring( 1 );
                                        start = start.AddMinutes( 1 );

                                        int i = 0;
                                        // Equal consecutive minutes merge into one point, but a
                                        // run stops at local midnight and NextDay then advances,
                                        // so each point lies within one local day. With local time
                                        // one hour ahead of UTC and 1440 '1's, the first point
                                        // covers 01:00 to midnight (1380 minutes) and a second one
                                        // the last 60.
                                        while( i < unpacked.Length && unpacked[ i ] == c && start < NextDay )
                                        {
                                            start = start.AddMinutes( 1 );
                                            ap.duration += interval;
                                            i++;
                                        }
                                        unpacked = unpacked.Substring( i );
                                        if( start >= NextDay )
                                            NextDay = NextDay.AddDays( 1 );

                                        PointList.Add( ap );
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // order by date decending
            OP_Points.Sort((OP_Point emp1, OP_Point emp2) =>
            {
                // Newest first, which drawChart relies on to space the value labels from right to
                // left.
                return emp2.date.CompareTo(emp1.date);
            });


            // Draws the reloaded lists; PointList keeps the order of the decoded timestamps.
            Redraw();
        }
    }
}
