// Stand-in for the WWS.Controls library (CircularLoading2), written from the client's calls.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace WWS.Controls
{
    /// <summary>
    /// A turning ring that shows work in progress. It turns only while visible.
    /// </summary>
    public class CircularLoading2 : UserControl
    {
        private readonly RotateTransform _rotation = new RotateTransform();

        public CircularLoading2()
        {
            // Three quarters of a ring; its turning makes the gap run round.
            Path arc = new Path
            {
                Width = 40,
                Height = 40,
                Stroke = Brushes.SteelBlue,
                StrokeThickness = 4,
                Data = Geometry.Parse("M 20,2 A 18,18 0 1 1 2,20"),
                RenderTransformOrigin = new Point(0.5, 0.5),
                RenderTransform = _rotation,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
            };
            Content = arc;
            IsHitTestVisible = false;
            IsVisibleChanged += (s, e) => Turn(IsVisible);
        }

        private void Turn(bool on)
        {
            if (on)
                _rotation.BeginAnimation(RotateTransform.AngleProperty,
                    new DoubleAnimation(0, 360, TimeSpan.FromSeconds(1)) { RepeatBehavior = RepeatBehavior.Forever });
            else
                _rotation.BeginAnimation(RotateTransform.AngleProperty, null);
        }
    }
}
