// Stand-in for OxyPlot.Wpf.PlotView (OxyPlot.Wpf, not served by the package registry). It holds
// the plot model and pans its axes, but draws nothing.
using System.Windows;
using System.Windows.Controls;
using OxyPlot;

namespace OxyPlot.Wpf
{
    public class PlotView : Control
    {
        public static readonly DependencyProperty ModelProperty =
            DependencyProperty.Register("Model", typeof(PlotModel), typeof(PlotView), new FrameworkPropertyMetadata(null));

        public PlotModel Model
        {
            get { return (PlotModel)GetValue(ModelProperty); }
            set { SetValue(ModelProperty, value); }
        }

        /// <summary>
        /// Pans every axis of the model by the given screen distance.
        /// </summary>
        public void PanAllAxes(Vector delta)
        {
            if (Model == null)
                return;

            Model.PanAllAxes(delta.X, delta.Y);
            Model.InvalidatePlot(false);
        }
    }
}
