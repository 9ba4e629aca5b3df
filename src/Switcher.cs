/*
 * Static helper that forwards page navigation to one shared MainWindow.
 */
using System.Windows.Controls;

namespace WelvaZa.EnviroCom
{
    public static class Switcher
    {
        /// <summary>
        /// Must be set before either Switch overload is called, since both dereference it.
        /// </summary>
        public static MainWindow pageSwitcher;

        public static void Switch(UserControl newPage)
        {
            pageSwitcher.Navigate(newPage);
        }

        public static void Switch(UserControl newPage, object state)
        {
            pageSwitcher.Navigate(newPage, state);
        }
    }
}
