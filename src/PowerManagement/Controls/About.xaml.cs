/*
 * A WPF window that loads its XAML layout and closes itself when its close button is clicked.
 */
using System.Windows;
namespace PowerManagement.Controls
{
    /// <summary>
    /// Interaction logic for About.xaml
    /// </summary>
    public partial class About : Window
    {
        public About()
        {
            InitializeComponent();
        }

        private void btn_Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
