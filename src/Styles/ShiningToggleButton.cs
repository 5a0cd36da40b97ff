using System.Windows;
using System.Windows.Controls.Primitives;

namespace PowerManagement.Styles
{
    /// <summary>
    /// A page button of the main window; it shines while checked.
    /// </summary>
    public class ShiningToggleButton : ToggleButton
    {
        static ShiningToggleButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ShiningToggleButton), new FrameworkPropertyMetadata(typeof(ShiningToggleButton)));
        }

        /// <summary>
        /// Puts out the shine at once. The window calls it on a checked button just before it
        /// clears IsChecked from code.
        /// </summary>
        public void ShiningToggleButton_Unchecked(object sender, RoutedEventArgs e)
        {
            VisualStateManager.GoToState(this, "Unchecked", false);
        }
    }
}
