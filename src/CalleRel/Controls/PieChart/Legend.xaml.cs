using System.Windows.Controls;
using CalleRel.CalleRel.PieChart;

namespace CalleRel.Controls.PieChart
{
    /// <summary>
    /// Lists the items of its DataContext; the converters find it to read the enclosing
    /// PieChartLayout's selector and plotted property.
    /// </summary>
    public partial class Legend : UserControl
    {
        public Legend()
        {
            InitializeComponent();
        }

        public IColorSelector ColorSelector
        {
            get { return PieChartLayout.GetColorSelector(this); }
        }

        public string PlottedProperty
        {
            get { return PieChartLayout.GetPlottedProperty(this); }
        }
    }
}
