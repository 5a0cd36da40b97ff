/*
 * Hour and Min are dependency properties whose coerce callbacks keep each in range, whether it is
 * set by binding, by typing or by a step. OnApplyTemplate wires the template's four named step
 * buttons to these properties; until it runs, or for any part the template lacks, the value can
 * change only by setting the property.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace PowerManagement.Styles
{
    /// <summary>
    /// A time of day as an hour (0 to 23) and a minute (0 to 59), each typed in or stepped with
    /// its own up and down buttons; a step past either end goes round to the other.
    /// </summary>
    public class TimeUpDown : Control
    {
        /// <summary>
        /// Defaults to 0; CoerceHour clamps every value set here.
        /// </summary>
        public static readonly DependencyProperty HourProperty =
            DependencyProperty.Register("Hour", typeof(int), typeof(TimeUpDown), new PropertyMetadata(0, null, CoerceHour));

        public static readonly DependencyProperty MinProperty =
            DependencyProperty.Register("Min", typeof(int), typeof(TimeUpDown), new PropertyMetadata(0, null, CoerceMin));

        static TimeUpDown()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TimeUpDown), new FrameworkPropertyMetadata(typeof(TimeUpDown)));
        }

        public int Hour
        {
            get { return (int)GetValue(HourProperty); }
            set { SetValue(HourProperty, value); }
        }

        public int Min
        {
            get { return (int)GetValue(MinProperty); }
            set { SetValue(MinProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            OnClick("PART_HourUp", delegate { Hour = (Hour + 1) % 24; });
            // Adding 23 rather than subtracting 1 keeps the left operand non-negative, so stepping
            // down from 0 gives (0 + 23) % 24 = 23 rather than -1.
            OnClick("PART_HourDown", delegate { Hour = (Hour + 23) % 24; });
            OnClick("PART_MinUp", delegate { Min = (Min + 1) % 60; });
            // From 0 this gives (0 + 59) % 60 = 59, the same trick as for the hour.
            OnClick("PART_MinDown", delegate { Min = (Min + 59) % 60; });
        }

        private void OnClick(string partName, RoutedEventHandler handler)
        {
            // A missing part, or one that is not a ButtonBase, is skipped without error.
            ButtonBase button = GetTemplateChild(partName) as ButtonBase;
            if (button != null)
            {
                button.Click += handler;
            }
        }

        private static object CoerceHour(DependencyObject d, object value)
        {
            // Clamps rather than wraps: a typed 30 becomes 23 and -5 becomes 0; only the buttons
            // go round.
            return Math.Max(0, Math.Min(23, (int)value));
        }

        private static object CoerceMin(DependencyObject d, object value)
        {
            return Math.Max(0, Math.Min(59, (int)value));
        }
    }
}
