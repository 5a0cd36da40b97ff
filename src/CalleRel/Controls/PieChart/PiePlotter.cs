using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using CalleRel.CalleRel.PieChart;

namespace CalleRel.Controls.PieChart
{
    /// <summary>
    /// Draws one slice per item of its DataContext, redrawn whenever the DataContext changes.
    /// Slice i gets the brush the selector gives for item i, as the legend's rows do.
    /// </summary>
    public class PiePlotter : Canvas
    {
        public PiePlotter()
        {
            DataContextChanged += delegate { Draw(); };
        }

        private void Draw()
        {
            Children.Clear();
            IEnumerable items = DataContext as IEnumerable;
            string property = PieChartLayout.GetPlottedProperty(this);
            if (items == null || string.IsNullOrEmpty(property))
            {
                return;
            }

            List<object> list = items.Cast<object>().ToList();
            List<double> values = list.Select(item => Convert.ToDouble(TypeDescriptor.GetProperties(item)[property].GetValue(item))).ToList();
            double total = values.Sum();
            if (total <= 0)
            {
                return;
            }

            IColorSelector selector = PieChartLayout.GetColorSelector(this);
            double radius = Math.Min(Width, Height) / 2;
            Point centre = new Point(radius, radius);
            double angle = 0;
            for (int i = 0; i < list.Count; i++)
            {
                double sweep = values[i] / total * 2 * Math.PI;
                Geometry geometry;
                if (sweep >= 2 * Math.PI - 1e-6)
                {
                    // One item holds the whole pie, which an arc cannot draw.
                    geometry = new EllipseGeometry(centre, radius, radius);
                }
                else
                {
                    PathFigure figure = new PathFigure() { StartPoint = centre, IsClosed = true };
                    figure.Segments.Add(new LineSegment(PointAt(centre, radius, angle), true));
                    figure.Segments.Add(new ArcSegment(PointAt(centre, radius, angle + sweep), new Size(radius, radius), 0,
                        sweep > Math.PI, SweepDirection.Clockwise, true));
                    geometry = new PathGeometry(new PathFigure[] { figure });
                }
                Children.Add(new Path()
                {
                    Data = geometry,
                    Fill = selector != null ? selector.SelectBrush(list[i], i) : Brushes.Black,
                    Stroke = Brushes.White,
                    StrokeThickness = 1
                });
                angle += sweep;
            }
        }

        /// <summary>
        /// The point on the circle at the given angle, clockwise from twelve o'clock.
        /// </summary>
        private static Point PointAt(Point centre, double radius, double angle)
        {
            return new Point(centre.X + radius * Math.Sin(angle), centre.Y - radius * Math.Cos(angle));
        }
    }
}
