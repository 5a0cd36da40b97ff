using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace PowerManagement.Styles
{
    /// <summary>
    /// A number typed in or stepped by one with its up and down buttons. Both uses, a processor
    /// state in percent and a reminder lead in minutes, lie between 0 and 100, so Value is kept
    /// there.
    /// </summary>
    public class NumericUpDown : Control
    {
        private const decimal MINIMUM = 0;
        private const decimal MAXIMUM = 100;

        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(decimal), typeof(NumericUpDown), new PropertyMetadata(MINIMUM, null, CoerceValue));

        public static readonly DependencyProperty DescriptionProperty =
            DependencyProperty.Register("Description", typeof(string), typeof(NumericUpDown));

        static NumericUpDown()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(NumericUpDown), new FrameworkPropertyMetadata(typeof(NumericUpDown)));
        }

        public decimal Value
        {
            get { return (decimal)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>The caption shown before the number.</summary>
        public string Description
        {
            get { return (string)GetValue(DescriptionProperty); }
            set { SetValue(DescriptionProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            ButtonBase up = GetTemplateChild("PART_Up") as ButtonBase;
            ButtonBase down = GetTemplateChild("PART_Down") as ButtonBase;
            if (up != null)
            {
                up.Click += delegate { Value++; };
            }
            if (down != null)
            {
                down.Click += delegate { Value--; };
            }
        }

        private static object CoerceValue(DependencyObject d, object value)
        {
            return Math.Max(MINIMUM, Math.Min(MAXIMUM, (decimal)value));
        }
    }
}
