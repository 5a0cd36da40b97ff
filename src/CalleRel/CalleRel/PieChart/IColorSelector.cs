/*
 * Chooses the brush for a chart item from the item and its index.
 */
using System.Windows.Media;

namespace CalleRel.CalleRel.PieChart
{
    public interface IColorSelector
    {
        Brush SelectBrush(object item, int index);
    }
}
