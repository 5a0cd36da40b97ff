using System.Windows.Controls;

namespace PowerManagement.Styles
{
    /// <summary>
    /// A drop-down list of WeekDay items (its ItemsSource), each shown as a check box bound to
    /// the item's IsChecked.
    /// </summary>
    public partial class WeekDayPickerCombo : ComboBox
    {
        public WeekDayPickerCombo()
        {
            InitializeComponent();
        }
    }
}
