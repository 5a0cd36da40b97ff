using System.ComponentModel;

namespace PowerManagement.Styles
{
    /// <summary>
    /// One entry of a WeekDayPickerCombo: the day's name and whether it is ticked.
    /// </summary>
    public class WeekDay : INotifyPropertyChanged
    {
        private bool m_IsChecked;

        public string Day { get; set; }

        public bool IsChecked
        {
            get { return m_IsChecked; }
            set
            {
                m_IsChecked = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("IsChecked"));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
