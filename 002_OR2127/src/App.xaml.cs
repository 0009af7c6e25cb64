/*
 * Starts the WPF application and, once base startup has run, opens MainWindow from code.
 */
using System.Windows;

namespace OR2127
{
    /// <summary>
    /// App.xaml 的交互逻辑，启动时打开MainWindow
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            new MainWindow().Show();
        }
    }
}
