/*
 * Tab container that builds the settings page and the EPC page once at construction, hands both
 * the same main window reference, and places them in the two named content hosts.
 */
using System.Windows;
using System.Windows.Controls;

namespace OR2127.UserControls.MainTab
{
    /// <summary>
    /// MainTabControl.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MainTabControl : UserControl
    {
        private MainWindow mainWindow;

        public MainTabControl(MainWindow mainWindow)
        {
            InitializeComponent();

            this.mainWindow = mainWindow;

            setPage.Content = new SetPage(mainWindow);
            epcPage.Content = new EPCPage(mainWindow);
        }
    }
}
