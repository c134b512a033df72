using System.Windows;

#nullable disable

namespace UiPath.Explorer.Launcher
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
    }
}
