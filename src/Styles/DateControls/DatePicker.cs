using System;
using System.Windows.Controls;

namespace MissileCommand.Styles.DateControls
{
    /// <summary>
    /// The standard date picker, with the chosen day as Value.
    /// </summary>
    public class DatePicker : System.Windows.Controls.DatePicker
    {
        public DateTime? Value
        {
            get { return SelectedDate; }
            set { SelectedDate = value; }
        }

        /// <summary>
        /// An emptied text box would leave no day; the last one is kept instead, so Value holds a
        /// day once it has been set.
        /// </summary>
        protected override void OnSelectedDateChanged(SelectionChangedEventArgs e)
        {
            if (SelectedDate == null && e.RemovedItems.Count > 0)
            {
                SetCurrentValue(SelectedDateProperty, e.RemovedItems[0]);
                return;
            }
            base.OnSelectedDateChanged(e);
        }
    }
}
