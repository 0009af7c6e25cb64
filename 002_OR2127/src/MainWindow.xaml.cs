/*
 * Connects to the reader over TCP or a serial port through the shared ReaderManager. On success it
 * fills the content area with a MainTabControl given this window, and on disconnect it empties
 * that area. Connect and disconnect results are written to a time-stamped log.
 */
using System;
using System.IO.Ports;
using System.Windows;
using OR2127.UserControls.MainTab;
using OR2127LIB;

namespace OR2127
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑：连接读写器，连接成功后显示设置和盘点页面
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// 各页面的读写器命令都经由这里
        /// </summary>
        public ReaderManager readerManager = new ReaderManager();

        public MainWindow()
        {
            InitializeComponent();
            // Port names are read only once, here, so a port added later does not appear in the
            // list.
            cbCom.ItemsSource = SerialPort.GetPortNames();
            cbBaud.ItemsSource = new int[] { 9600, 19200, 38400, 57600, 115200 };
            cbBaud.SelectedItem = 115200;
            btConTcp.Click += BtConTcp_Click;
            btConCom.Click += BtConCom_Click;
            btDisCon.Click += BtDisCon_Click;
        }

        private void BtConTcp_Click(object sender, RoutedEventArgs e)
        {
            // An empty IP or a port that is not a number returns without connecting or logging
            // anything.
            if (string.IsNullOrEmpty(tbIP.Text) || !int.TryParse(tbPort.Text, out int port))
            {
                return;
            }
            if (readerManager.ConTcp(tbIP.Text, port))
                Connected("网口连接成功");
            else
                LogShow("网口连接失败");
        }

        private void BtConCom_Click(object sender, RoutedEventArgs e)
        {
            // If no baud rate is selected, Convert.ToInt32 turns the null into 0.
            if (readerManager.ConSerialPort(cbCom.Text, Convert.ToInt32(cbBaud.SelectedItem), out string msg))
                Connected("串口连接成功");
            else
                LogShow("串口连接失败:" + msg);
        }

        /// <summary>
        /// 页面在连接之后创建，EPCPage打开时要向读写器读取工作模式
        /// </summary>
        private void Connected(string msg)
        {
            LogShow(msg);
            // Each connect builds new pages, which replace any pages from an earlier connection.
            ccMain.Content = new MainTabControl(this);
        }

        public void BtDisCon_Click(object sender, RoutedEventArgs e)
        {
            readerManager.DisCon();
            ccMain.Content = null;
            LogShow("已断开连接");
        }

        public void LogShow(string msg)
        {
            // Each line starts with the time, such as "09:05:03 ", and the box scrolls so the
            // newest line shows.
            LogControl.tbLog.AppendText(DateTime.Now.ToString("HH:mm:ss ") + msg + Environment.NewLine);
            LogControl.tbLog.ScrollToEnd();
        }
    }
}
