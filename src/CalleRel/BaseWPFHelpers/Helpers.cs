using System;
using System.Windows;
using System.Windows.Media;

namespace BaseWPFHelpers
{
    public static class Helpers
    {
        /// <summary>
        /// Walks up the visual tree from element and returns the first element of the given type
        /// (element itself included), or null when there is none.
        /// </summary>
        public static DependencyObject FindElementOfTypeUp(DependencyObject element, Type type)
        {
            while (element != null && !type.IsInstanceOfType(element))
            {
                element = VisualTreeHelper.GetParent(element);
            }
            return element;
        }
    }
}
