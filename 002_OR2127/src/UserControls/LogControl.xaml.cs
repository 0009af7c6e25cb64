/*
 * Code-behind for a log panel whose Clear button empties the tbLog text box; nothing here writes
 * to the log.
 */
using System.Windows;
using System.Windows.Controls;

namespace OR2127.UserControls
{
    /// <summary>
    /// LogControl.xaml 的交互逻辑
    /// </summary>
    public partial class LogControl : UserControl
    {
        public LogControl()
        {
            InitializeComponent();
            btClear.Click += BtClear_Click;
        }

        private void BtClear_Click(object sender, RoutedEventArgs e)
        {
            tbLog.Text = "";
        }
    }
}
