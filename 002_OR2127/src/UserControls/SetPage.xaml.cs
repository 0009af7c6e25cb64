/*
 * Settings page that turns button clicks into calls on the main window's readerManager and copies
 * values read from the reader back into the controls. It covers reset, factory restore, network
 * settings, LED and buzzer, power, FastID, frequency band and working mode. Each Get handler maps
 * a returned code onto radio buttons, check boxes or text boxes, and each Set handler turns the
 * current control state into a number or entity. Set results are reported through
 * mainWindow.LogShow, and most handlers print the out error string to the console. The constructor
 * must call InitializeComponent before Init and the handler wiring, since both use the named
 * controls, and it hosts an IOControl that shares the same MainWindow.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using OR2127.UserControls.SystemParameter;

namespace OR2127.UserControls
{
    /// <summary>
    /// SetPage.xaml 的交互逻辑
    /// </summary>
    public partial class SetPage : UserControl
    {
        /// <summary>
        /// Owner window; supplies readerManager for every device call and LogShow for user-visible
        /// status messages.
        /// </summary>
        private MainWindow mainWindow;

        public SetPage(MainWindow mainWindow)
        {
            InitializeComponent();
            this.mainWindow = mainWindow;
            // Init fills the band list first, so BtGetFrequency_Click can later select items by
            // their exact strings.
            Init();
            btReSet.Click += BtReSet_Click;
            btFactory.Click += BtFactory_Click;
            btGetNet.Click += BtGetNet_Click;
            btSetNet.Click += BtSetNet_Click;
            btGetLedBuzzer.Click += BtGetLedBuzzer_Click;
            btSetLedBuzzer.Click += BtSetLedBuzzer_Click;
            btSetPower.Click += BtSetPower_Click;
            btGetPower.Click += BtGetPower_Click;
            btGetFastID.Click += BtGetFastID_Click;
            btSetFastID.Click += BtSetFastID_Click;
            btGetFrequency.Click += BtGetFrequency_Click;
            btSetFrequency.Click += BtSetFrequency_Click;

            btGetMode.Click += BtGetMode_Click;
            btSetMode.Click += BtSetMode_Click;

            // GPIO inputs and outputs are handled by a separate control given the same window, so
            // both pages use one readerManager.
            GPIO.Content = new IOControl(mainWindow);
        }

        /// <summary>
        /// 初始化UI
        /// </summary>
        private void Init()
        {
            // These strings are also the case labels in BtSetFrequency_Click and the values
            // selected in BtGetFrequency_Click; changing a text here means changing it in both
            // switches.
            cbFrequency.Items.Add("China1(840MHz-845MHz)");
            cbFrequency.Items.Add("China2(920MHz-925MHz)");
            cbFrequency.Items.Add("Europe(865MHz-868MHz)");
            cbFrequency.Items.Add("USA(902MHz-928MHz)");
            cbFrequency.Items.Add("Korea(917MHz-923MHz)");
            cbFrequency.Items.Add("Japan(952MHz-953MHz)");
        }

        private void BtSetMode_Click(object sender, RoutedEventArgs e)
        {
            string error;
            // Stays -1 when no mode radio button is checked, and that -1 is still passed to
            // SetMode.
            int mode = -1;
            if (rbML.IsChecked == true)
            {
                mode = 0;
            }
            else if (rbZD.IsChecked == true)
            {
                mode = 1;
                
            }
            else if (rbCF.IsChecked == true)
            {
                mode = 2;
               
            }
            if (mainWindow.readerManager.SetMode(mode, out error))
                mainWindow.LogShow("模式设置成功");
            else
                mainWindow.LogShow("模式设置失败");
            Console.WriteLine(error);
        }

        private void BtGetMode_Click(object sender, RoutedEventArgs e)
        {
            string error;
            int mode = mainWindow.readerManager.GetMode(out error);
            // Codes 0, 1 and 2 mirror the values BtSetMode_Click sends; any other code leaves the
            // radio buttons as they were.
            switch (mode)
            {
                case 0:
                    rbML.IsChecked = true;
                    break;
                case 1:
                    rbZD.IsChecked = true;
                    break;
                case 2:
                    rbCF.IsChecked = true;
                    break;
            }
            Console.WriteLine(error);
        }


        private void BtSetFrequency_Click(object sender, RoutedEventArgs e)
        {
            byte value;
            string error;
            // The band codes are single bits, doubling from 0x01 to 0x20. With no item selected,
            // SelectedItem is null, matches no case, and the default sends 0x01, the China1 code.
            switch (cbFrequency.SelectedItem as string)
            {
                case "China1(840MHz-845MHz)":
                    value = 0x01;
                    break;
                case "China2(920MHz-925MHz)":
                    value = 0x02;
                    break;
                case "Europe(865MHz-868MHz)":
                    value = 0x04;
                    break;
                case "USA(902MHz-928MHz)":
                    value = 0x08;
                    break;
                case "Korea(917MHz-923MHz)":
                    value = 0x10;
                    break;
                case "Japan(952MHz-953MHz)":
                    value = 0x20;
                    break;
                default:
                    value = 0x01;
                    break;
            }
            if (mainWindow.readerManager.SetFrequency(value, out error))
                mainWindow.LogShow("频段设置成功");
            else
                mainWindow.LogShow("频段设置失败");
            Console.WriteLine(error);
        }

        private void BtGetFrequency_Click(object sender, RoutedEventArgs e)
        {
            string error;
            int value = mainWindow.readerManager.GetFrequency(out error);
            // Only the six single-bit codes select an item; any other value, for example a
            // combined 0x03, takes the default branch, which sets the box text to empty.
            switch (value)
            {
                case 0x01:
                    cbFrequency.SelectedItem = "China1(840MHz-845MHz)";
                    break;
                case 0x02:
                    cbFrequency.SelectedItem = "China2(920MHz-925MHz)";
                    break;
                case 0x04:
                    cbFrequency.SelectedItem = "Europe(865MHz-868MHz)";
                    break;
                case 0x08:
                    cbFrequency.SelectedItem = "USA(902MHz-928MHz)";
                    break;
                case 0x10:
                    cbFrequency.SelectedItem = "Korea(917MHz-923MHz)";
                    break;
                case 0x20:
                    cbFrequency.SelectedItem = "Japan(952MHz-953MHz)";
                    break;
                default:
                    cbFrequency.Text = "";
                    break;
            }
            Console.WriteLine(error);
        }

        private void BtSetFastID_Click(object sender, RoutedEventArgs e)
        {
            // Stays -1 if neither radio button is checked; the two ifs are independent, so if both
            // were checked the later one, close (0x00), would win.
            int value = -1;
            string error;
            if (rbOpenFastID.IsChecked == true)
            {
                value = 0x01;
            }
            if (rbCloseFastID.IsChecked == true)
            {
                value = 0x00;
            }
            if (mainWindow.readerManager.SetFastID(value, out error))
                mainWindow.LogShow("FastID设置成功");
            else
                mainWindow.LogShow("FastID设置失败");
            Console.WriteLine(error);
        }

        private void BtGetFastID_Click(object sender, RoutedEventArgs e)
        {
            string error;
            int result = mainWindow.readerManager.GetFastID(out error);
            // Only 0x00 and 0x01 change the radio buttons; any other result leaves them untouched.
            if (result == 0x00)
                rbCloseFastID.IsChecked = true;
            if (result == 0x01)
                rbOpenFastID.IsChecked = true;
            Console.WriteLine(error);
        }

        /// <summary>
        /// 获取当前功率
        /// </summary>
        private void BtGetPower_Click(object sender, RoutedEventArgs e)
        {
            string error;
            int power = mainWindow.readerManager.GetPower(out error);
            // The returned number is shown as is, even when the call failed, and the error text is
            // logged with it instead of a success or failure message.
            tbPower.Text = power.ToString();
            mainWindow.LogShow("获取功率:" + error);
            Console.WriteLine(error);
        }

        /// <summary>
        /// 设置当前功率
        /// </summary>
        private void BtSetPower_Click(object sender, RoutedEventArgs e)
        {
            // An empty box, or text that is no number, sends nothing and logs nothing.
            if (!int.TryParse(tbPower.Text, out int power))
                return;
            string error;
            if (mainWindow.readerManager.SetPower(power, out error))
                mainWindow.LogShow("功率设置成功");
            else
                mainWindow.LogShow("功率设置失败");
            Console.WriteLine(error);
        }

        /// <summary>
        /// 设置声光
        /// </summary>
        private void BtSetLedBuzzer_Click(object sender, RoutedEventArgs e)
        {
            int value = -1;
            string error;
            // Bit 0 is the LED and bit 1 the buzzer: LED only gives 1, buzzer only 2, both 3. A
            // box whose IsChecked is null matches none of the four tests, leaving -1.
            if (cbLed.IsChecked == false && cbBuzzer.IsChecked == false)
                value = 0;
            if (cbLed.IsChecked == true && cbBuzzer.IsChecked == false)
                value = 1;
            if (cbLed.IsChecked == false && cbBuzzer.IsChecked == true)
                value = 2;
            if (cbLed.IsChecked == true && cbBuzzer.IsChecked == true)
                value = 3;
            if (mainWindow.readerManager.SetLedBuzzer(value, out error))
                mainWindow.LogShow("声光设置成功");
            else
                mainWindow.LogShow("声光设置失败");
            Console.WriteLine(error);
        }

        /// <summary>
        /// 获取当前声光
        /// </summary>
        private void BtGetLedBuzzer_Click(object sender, RoutedEventArgs e)
        {
            string error;
            int value = mainWindow.readerManager.GetLedBuzzer(out error);
            // Decodes the same two bits as BtSetLedBuzzer_Click; codes outside 0 to 3 leave both
            // boxes unchanged.
            switch (value)
            {
                case 0:
                    cbLed.IsChecked = false;
                    cbBuzzer.IsChecked = false;
                    break;
                case 1:
                    cbLed.IsChecked = true;
                    cbBuzzer.IsChecked = false;
                    break;
                case 2:
                    cbLed.IsChecked = false;
                    cbBuzzer.IsChecked = true;
                    break;
                case 3:
                    cbLed.IsChecked = true;
                    cbBuzzer.IsChecked = true;
                    break;
            }
            Console.WriteLine(error);
        }
        /// <summary>
        /// 设置IP地址
        /// </summary>
        private void BtSetNet_Click(object sender, RoutedEventArgs e)
        {
            // All four fields must be filled, and the port a number, or nothing is sent and nothing
            // is logged.
            if(
                string.IsNullOrEmpty(tbIP.Text)||
                string.IsNullOrEmpty(tbGateway.Text)||
                string.IsNullOrEmpty(tbMask.Text)||
                !int.TryParse(tbPort.Text, out int port))
            {
                return;
            }
            // Only emptiness and the port are checked above; the address, gateway and mask texts
            // go to SetIP as typed.
            OR2127LIB.Entity.IPEntity iPEntity = new OR2127LIB.Entity.IPEntity()
            {
                IP = tbIP.Text,
                Gateway = tbGateway.Text,
                Mask = tbMask.Text,
                Port = port
            };
            string error;
            if (mainWindow.readerManager.SetIP(iPEntity, out error))
                mainWindow.LogShow("IP设置成功");
            else
                mainWindow.LogShow("IP设置失败");
            Console.WriteLine(error);
        }

        /// <summary>
        /// 获取当前获取地址
        /// </summary>
        private void BtGetNet_Click(object sender, RoutedEventArgs e)
        {
            string error;
            OR2127LIB.Entity.IPEntity ipEntity = mainWindow.readerManager.GetIP(out error);
            // A null entity means failure; the text boxes are filled only on success, so otherwise
            // they keep their old values.
            if (ipEntity != null)
            {
                mainWindow.LogShow("获取IP成功");
                tbIP.Text = ipEntity.IP;
                tbGateway.Text = ipEntity.Gateway;
                tbMask.Text = ipEntity.Mask;
                tbPort.Text = ipEntity.Port.ToString();
            }
            else
                mainWindow.LogShow("获取IP失败");
            Console.WriteLine(error);
        }
        /// <summary>
        /// 恢复出产设置
        /// </summary>
        private void BtFactory_Click(object sender, RoutedEventArgs e)
        {
            string error;
            if (mainWindow.readerManager.ReFactory(out error))
            {
                // After a successful restore, disconnects through the main window's own disconnect
                // handler with null sender and args, then clears the log, and only then writes the
                // success line so it is the one message left.
                mainWindow.BtDisCon_Click(null, null);
                mainWindow.LogControl.tbLog.Text = "";
                mainWindow.LogShow("读写器恢复出厂设置成功");
            }
            else
                mainWindow.LogShow("读写器恢复出厂设置失败");
            Console.WriteLine(error);
        }
        /// <summary>
        /// 读写器复位
        /// </summary>
        private void BtReSet_Click(object sender, RoutedEventArgs e)
        {
            string error;
            if (mainWindow.readerManager.RestReader(out error))
            {
                // Same order as after a factory restore: disconnect, clear the log, then log
                // success.
                mainWindow.BtDisCon_Click(null, null);
                mainWindow.LogControl.tbLog.Text = "";
                mainWindow.LogShow("读写器复位成功");
            }
            else
                mainWindow.LogShow("读写器复位失败");
            Console.WriteLine(error);
        }
    }
}
