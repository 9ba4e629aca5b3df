/*
 * Hosts one page at a time in scaleGrid and keeps a ScaleValue dependency property derived from
 * how much larger the window is than its minimum size. At construction it registers itself with
 * Switcher and shows Home or MainView according to the configuration. Each resize recalculates the
 * scale, which is coerced before it is stored.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using WelvaZa.EnviroCom.Common;
using WelvaZa.EnviroCom.Views;

namespace WelvaZa.EnviroCom
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// The default is 1.0, and every set goes through the coerce callback before the change
        /// callback runs.
        /// </summary>
        public static readonly DependencyProperty ScaleValueProperty =
            DependencyProperty.Register("ScaleValue", typeof (double), typeof (MainWindow),
                                        new UIPropertyMetadata(1.0, OnScaleValueChanged, OnCoerceScaleValue));

        public MainWindow()
        {
            InitializeComponent();
            Switcher.pageSwitcher = this;
            if (ConfigurationManager.Configuration.StartWithHomeScreen)
                Switcher.Switch(new Home());
            else
                Switcher.Switch(new MainView());
        }

        public void Navigate(UserControl nextPage)
        {
            scaleGrid.Children.Clear();
            scaleGrid.Children.Add(nextPage);
        }

        public void Navigate(UserControl nextPage, object state)
        {
            scaleGrid.Children.Clear();
            scaleGrid.Children.Add(nextPage);

            // The page is already shown when the state check runs, so a page that is not
            // ISwitchable stays in the grid while ArgumentException is thrown.
            var nextPageAsSwitchable = nextPage as ISwitchable;
            
            if (nextPageAsSwitchable != null)
                nextPageAsSwitchable.UtilizeState(state);
            else
                throw new ArgumentException("NextPage is not ISwitchable! " + nextPage.Name.ToString());
        }

        private static object OnCoerceScaleValue(DependencyObject o, object value)
        {
            var mainWindow = o as MainWindow;
            if (mainWindow != null)
                return mainWindow.OnCoerceScaleValue((double) value);
            return value;
        }

        private static void OnScaleValueChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var mainWindow = o as MainWindow;
            if (mainWindow != null)
                mainWindow.OnScaleValueChanged((double) e.OldValue, (double) e.NewValue);
        }

        protected virtual double OnCoerceScaleValue(double value)
        {
            // NaN maps to 1.0, and anything below 0.1, including zero and negatives, is raised to
            // 0.1.
            if (double.IsNaN(value))
                return 1.0;

            return Math.Max(0.1, value);
        }

        protected virtual void OnScaleValueChanged(double oldValue, double newValue)
        {
        }

        public double ScaleValue
        {
            get
            {
                return (double) GetValue(ScaleValueProperty);
            }
            set
            {
                SetValue(ScaleValueProperty, value);
            }
        }

        private void MainGrid_SizeChanged(object sender, EventArgs e)
        {
            CalculateScale();
        }

        private void CalculateScale()
        {
            // Example: 900/600 high and 1200/1000 wide give 1.5 and 1.2, and the smaller 1.2 is
            // used so the content fits both ways. A zero minimum with a zero actual size gives
            // NaN, which coercion turns into 1.0.
            double yScale = ActualHeight/MinHeight;
            double xScale = ActualWidth/MinWidth;
            double value = Math.Min(xScale, yScale);
            ScaleValue = (double) OnCoerceScaleValue(mainWindow, value);
        }
    }
}
