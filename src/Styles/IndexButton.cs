using System.Windows;
using System.Windows.Controls.Primitives;

namespace PowerManagement.Styles
{
    /// <summary>
    /// A plan button of the plan page: checked while it is the selected plan, and marked
    /// by IsActive while its plan is the applied one.
    /// </summary>
    public class IndexButton : ToggleButton
    {
        public static readonly DependencyProperty IsActiveProperty =
            DependencyProperty.Register("IsActive", typeof(bool), typeof(IndexButton), new PropertyMetadata(false));

        static IndexButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(IndexButton), new FrameworkPropertyMetadata(typeof(IndexButton)));
        }

        public bool IsActive
        {
            get { return (bool)GetValue(IsActiveProperty); }
            set { SetValue(IsActiveProperty, value); }
        }

        /// <summary>
        /// A click keeps the plan selected, as hovering selected it; the plan page unchecks the
        /// other buttons itself.
        /// </summary>
        protected override void OnToggle()
        {
            SetCurrentValue(IsCheckedProperty, true);
        }

        /// <summary>
        /// Puts out the selection shine at once. The plan page calls it on every other button
        /// just before it clears IsChecked from code.
        /// </summary>
        public void IndexButton_Unchecked(object sender, RoutedEventArgs e)
        {
            VisualStateManager.GoToState(this, "Unchecked", false);
        }
    }
}
