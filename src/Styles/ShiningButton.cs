using System.Windows.Controls;

namespace PowerManagement.Styles
{
    /// <summary>
    /// A push button with the standard button look, which lights up under the mouse.
    /// </summary>
    public class ShiningButton : Button
    {
    }
}
