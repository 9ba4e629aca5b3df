using System.Windows;

namespace WelvaZa.EnviroCom
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
    }
}
