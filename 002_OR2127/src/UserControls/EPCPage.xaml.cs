/*
 * Drives an RFID reader through mainWindow.readerManager from one page. It sends tag read, write,
 * lock, kill and filter commands, and it starts and stops inventory. It also runs get/set pairs
 * for the output ports, read area, read interval, distinct filtering, alarm time and inventory
 * area. CBLoad fills the combo boxes with fixed area names and the numbers 0–35. Each set handler
 * maps the selected name to a numeric code before calling the reader, and each get handler maps
 * the returned bytes back onto the controls. Inventory results arrive through the InventoryTag
 * event and are moved onto the UI thread, where their MODE decides which of two grids shows them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using OR2127.Dal;
using OR2127LIB;

namespace OR2127.UserControls
{
    /// <summary>
    /// EPCPage.xaml 的交互逻辑
    /// </summary>
    public partial class EPCPage : UserControl
    {

        private MainWindow mainWindow;
        /// <summary>
        /// Shared DataContext for both grids: tagData holds the MODE 0 tags shown by dgData and
        /// tagDatam holds the tags of any other mode shown by dgData1.
        /// </summary>
        private TagViewModel tagViewModel = new TagViewModel();
        /// <summary>
        /// EPCs already present in tagData, kept in step with that collection so Contains can
        /// decide between adding a row and bumping a count; its Count is the unique-tag total shown
        /// in tbCount.
        /// </summary>
        public List<string> epcs1 = new List<string>();
        /// <summary>
        /// Same role as epcs1, for tagDatam, dgData1 and tbCo.
        /// </summary>
        public List<string> epcs2 = new List<string>();

        public EPCPage(MainWindow mainWindow)
        {
            this.mainWindow = mainWindow;

            // InitializeComponent must run first, because GetMode, CBLoad and the event wiring
            // below all touch controls it creates.
            InitializeComponent();
            // Queries the reader mode; the response is discarded here, so this only sends the
            // command.
            GetMode();
            CBLoad();

            //标签操作
            rbRead.Click += RbRW_Click;
            // Read and Write share one handler because both use the same data and password groups.
            rbWrite.Click += RbRW_Click;
            rbLock.Click += RbLock_Click;
            rbKill.Click += RbKill_Click;
            rbFliter.Click += RbFliter_Click;

            //网路输出配置
            btGetOutPort.Click += BtGetOutPort_Click;
            btSetOutPort.Click += BtSetOutPort_Click;
            btGetArea.Click += BtGetArea_Click;
            btSetArea.Click += BtSetArea_Click;
            btGetInterval.Click += BtGetInterval_Click;
            btSetInterval.Click += BtSetInterval_Click;
            btGetDistinct.Click += BtGetDistinct_Click;
            btSetDistinct.Click += BtSetDistinct_Click;
            btGetAlarmTime.Click += BtGetAlarmTime_Click;
            btSetAlarmTime.Click += BtSetAlarmTime_Click;

            //盘存区域设置
            btIGetArea.Click += BtIGetArea_Click;
            btISetArea.Click += BtISetArea_Click;

            //获取标签数据
            btStart.Click += BtStart_Click;
            btStop.Click += BtStop_Click;
            btExecute.Click += BtExecute_Click;
            btClear.Click += BtClear_Click;
            cbIArea.SelectionChanged += CbIArea_SelectionChanged;

            // Both grids share the one view model, so the inventory handler fills either of them
            // through tagViewModel.
            dgData.DataContext = tagViewModel;
            dgData1.DataContext = tagViewModel;
            // From here on every inventoried tag reported by the reader manager is passed to
            // ReaderManager_InventoryTag.
            mainWindow.readerManager.InventoryTag += ReaderManager_InventoryTag;
            

            tbInterval.KeyDown += TbInterval_KeyDown;
            btCle.Click += BtCle_Click;
        }

        private void TbInterval_KeyDown(object sender, KeyEventArgs e)
        {
        }

        private void BtCle_Click(object sender, RoutedEventArgs e)
        {
            // The collection and its EPC list are cleared together; clearing only one would make
            // the inventory handler either look up a row that is gone or add a second row for a
            // known EPC.
            tagViewModel.tagDatam.Clear();
            epcs2.Clear();

            tbCo.Text = epcs2.Count().ToString();
        }

        private void GetMode()
        {
            string Responses;
            mainWindow.readerManager.GetMode(out Responses);
        }
        private void CbIArea_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Convert.ToString turns no selection into an empty string, so having nothing selected
            // hides the panel; of the three items only "EPC+TID+USER" contains USER.
            if (Convert.ToString(cbIArea.SelectedValue).Contains("USER"))
            {
                userPanel.Visibility = Visibility.Visible;
            }
            else
            {
                userPanel.Visibility = Visibility.Collapsed;
            }
        }

        private void BtClear_Click(object sender, RoutedEventArgs e)
        {
            tagViewModel.tagData.Clear();
            epcs1.Clear();

            tbCount.Text = epcs1.Count().ToString();
        }

        //标签操作
        private void RbFliter_Click(object sender, RoutedEventArgs e)
        {
            // Filter uses the read/write group only for its data box, tbRData, which
            // BtExecute_Click passes to SetTagFilter, so the password group is hidden.
            gRW.Visibility = Visibility.Visible;
            gLock.Visibility = Visibility.Collapsed;
            gKill.Visibility = Visibility.Collapsed;
            gPWD.Visibility = Visibility.Collapsed;
        }

        private void RbKill_Click(object sender, RoutedEventArgs e)
        {
            // Lock and Kill leave gPWD as the last radio button left it; they read their passwords
            // from tbLPwd and tbKPwd instead.
            gRW.Visibility = Visibility.Collapsed;
            gLock.Visibility = Visibility.Collapsed;
            gKill.Visibility = Visibility.Visible;
        }

        private void RbLock_Click(object sender, RoutedEventArgs e)
        {
            gRW.Visibility = Visibility.Collapsed;
            gLock.Visibility = Visibility.Visible;
            gKill.Visibility = Visibility.Collapsed;
        }

        private void RbRW_Click(object sender, RoutedEventArgs e)
        {
            gRW.Visibility = Visibility.Visible;
            gLock.Visibility = Visibility.Collapsed;
            gKill.Visibility = Visibility.Collapsed;
            gPWD.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Runs the operation of the first checked radio button in this order; if none is checked,
        /// nothing is sent.
        /// </summary>
        private void BtExecute_Click(object sender, RoutedEventArgs e)
        {
            //读标签
            if (rbRead.IsChecked == true)
            {
                Read();
            }
            else if (rbWrite.IsChecked == true)//写标签
            {
                Write();
            }
            else if (rbLock.IsChecked == true)
            {
                // The constant 1 is passed through unchanged, and the returned bool picks the
                // success or failure log line.
                LogResult(mainWindow.readerManager.LockTag(tbLPwd.Text, 1, out string Responses), "锁定", Responses);
            }
            else if (rbKill.IsChecked == true)
            {
                LogResult(mainWindow.readerManager.KillTag(tbKPwd.Text, 1, out string Responses), "销毁", Responses);
            }
            else if (rbFliter.IsChecked == true)
            {
                // The filter takes its pattern from the read/write data box, the same box that
                // Read fills.
                LogResult(mainWindow.readerManager.SetTagFilter(tbRData.Text, out string Responses), "过滤设置", Responses);
            }
        }

        /// <summary>
        /// Writes the operation name with a success or failure suffix to the window log, and the
        /// raw reader response to the console only.
        /// </summary>
        private void LogResult(bool result, string operation, string Responses)
        {
            mainWindow.LogShow(operation + (result ? "成功！" : "失败！"));
            Console.WriteLine(Responses);
        }

        private void Write()
        {
            // Stays -1 when no area is selected and is passed to the reader as is; Convert.ToInt32
            // of a null address or length item gives 0.
            int area = -1;

            // Area codes are RESERVE 0, EPC 1, TID 2 and USER 3, the same mapping that Read and
            // BtSetArea_Click use.
            switch (cbRArea.SelectedItem as string)
            {
                case "RESERVE":
                    area = 0;
                    break;
                case "EPC":
                    area = 1;
                    break;
                case "TID":
                    area = 2;
                    break;
                case "USER":
                    area = 3;
                    break;
            }
            // Example: USER area with address 2 and length 4 calls WriteTag(password, 3, 2, 4,
            // data).
            if (mainWindow.readerManager.WriteTag(tbRPwd.Text, area, Convert.ToInt32(cbRAddr.SelectedItem), Convert.ToInt32(cbRLen.SelectedItem), tbRData.Text, out string Responses))
            {
                mainWindow.LogShow("写码成功！");
            }
            else
            {
                mainWindow.LogShow("写码失败！");
            }
            Console.WriteLine(Responses);
        }

        /// <summary>
        /// Reads the chosen bank with the same area mapping as Write and puts the result into
        /// tbRData, replacing anything typed there.
        /// </summary>
        private void Read()
        {
            int area = -1;

            switch (cbRArea.SelectedItem as string)
            {
                case "RESERVE":
                    area = 0;
                    break;
                case "EPC":
                    area = 1;
                    break;
                case "TID":
                    area = 2;
                    break;
                case "USER":
                    area = 3;
                    break;
            }
            string tagData = mainWindow.readerManager.ReadTag(tbRPwd.Text, area, Convert.ToInt32(cbRAddr.SelectedItem), Convert.ToInt32(cbRLen.SelectedItem), out string Response);
            tbRData.Text = tagData;         
            Console.WriteLine(Response);
        }


        /// <summary>
        /// Dispatcher.BeginInvoke queues the work on the page's UI thread, which owns the
        /// collections and text boxes; queued items run later, in the order they were queued.
        /// </summary>
        private void ReaderManager_InventoryTag(TagInfo tagInfo)
        {
            Dispatcher.BeginInvoke(new Action(delegate
            {
                // MODE 0 tags go to the first grid and any other MODE to the second.
                if (tagInfo.MODE == 0)
                {
                // A new EPC adds a row with COUNT 1, while a known EPC increments that row's COUNT
                // and replaces its RSSI with the latest reading. For example, three reads of one
                // EPC leave one row with COUNT 3 and a unique count of 1.
                if (!epcs1.Contains(tagInfo.EPC))
                {
                    epcs1.Add(tagInfo.EPC);
                    tagViewModel.tagData.Add(new Tag
                    {
                        EPC = tagInfo.EPC,
                        TID = tagInfo.TID,
                        USER = tagInfo.USER,
                        ANT = tagInfo.ANT,
                        RSSI = tagInfo.RSSI,
                        COUNT = 1
                    });
                    tbCount.Text = epcs1.Count().ToString();
                }
                else
                {
                    // First finds the row because epcs1 and tagData gain their entries together.
                    tagViewModel.tagData.First(f => f.EPC == tagInfo.EPC).COUNT++;
                    tagViewModel.tagData.First(f => f.EPC == tagInfo.EPC).RSSI = tagInfo.RSSI;

                    // Refresh redraws the grid so the changed COUNT and RSSI become visible.
                    dgData.Items.Refresh();
                    tbCount.Text = epcs1.Count().ToString();
                }
                }
                else
                {
                // Same logic as the first branch, applied to epcs2, tagDatam, dgData1 and tbCo.
                if (!epcs2.Contains(tagInfo.EPC))
                {
                    epcs2.Add(tagInfo.EPC);
                    tagViewModel.tagDatam.Add(new Tag
                    {
                        EPC = tagInfo.EPC,
                        TID = tagInfo.TID,
                        USER = tagInfo.USER,
                        ANT = tagInfo.ANT,
                        RSSI = tagInfo.RSSI,
                        COUNT = 1
                    });
                    tbCo.Text = epcs2.Count().ToString();
                }
                else
                {
                    tagViewModel.tagDatam.First(f => f.EPC == tagInfo.EPC).COUNT++;
                    tagViewModel.tagDatam.First(f => f.EPC == tagInfo.EPC).RSSI = tagInfo.RSSI;

                    dgData1.Items.Refresh();
                    tbCo.Text = epcs2.Count().ToString();
                }
                }            

            }));
        }

        private void BtStop_Click(object sender, RoutedEventArgs e)
        {
            // Start is enabled again whatever the stop command returned.
            mainWindow.readerManager.StopInventory();
            mainWindow.LogShow("停止盘询");
            btStart.IsEnabled = true;
        }

        private void BtStart_Click(object sender, RoutedEventArgs e)
        {
            // Start is disabled only on success, so another inventory can't be started before
            // Stop; a failed start leaves the button clickable.
            if (mainWindow.readerManager.Inventory(out string Responses))
            {
                mainWindow.LogShow("开始盘询");
                btStart.IsEnabled = false;
            }
            Console.WriteLine(Responses);
        }

        private void BtISetArea_Click(object sender, RoutedEventArgs e)
        {
            // Inventory area codes differ from the read area codes: EPC is 0, EPC+TID is 1,
            // EPC+TID+USER is 2, and nothing selected gives -1.
            bool isdis = cbIsDis.IsChecked == true;

            int iArea = -1;

            switch (cbIArea.SelectedItem as string)
            {
                case "EPC":
                    iArea = 0;
                    break;
                case "EPC+TID":
                    iArea = 1;
                    break;
                case "EPC+TID+USER":
                    iArea = 2;
                    break;
            }            
            if (mainWindow.readerManager.SetIArea(isdis, iArea, System.Convert.ToInt32(cbIStart.SelectedItem), System.Convert.ToInt32(cbILength.SelectedItem), out string Responses))
            {
                mainWindow.LogShow("设置盘寻区域成功");
            }
            else
            {
                mainWindow.LogShow("设置盘寻区域失败");
            }
        }

        private void BtIGetArea_Click(object sender, RoutedEventArgs e)
        {
            // Byte 0 is the area code, byte 1 the start and byte 2 the length; null returns early
            // and leaves the controls as they were.
            byte[] areaP = mainWindow.readerManager.GetIArea(out string Responses);

            if (areaP == null)
            {
                return;
            }
            // An unknown code clears the selection instead of keeping an older one.
            switch (areaP[0])
            {
                case 0:
                    cbIArea.SelectedItem = "EPC";
                    break;
                case 1:
                    cbIArea.SelectedItem = "EPC+TID";
                    break;
                case 2:
                    cbIArea.SelectedItem = "EPC+TID+USER";
                    break;
                default:
                    cbIArea.SelectedItem = null;
                    break;
            }

            // Cast to int because the combo items are boxed ints, and a boxed byte would not equal
            // any of them.
            cbIStart.SelectedItem = (int)areaP[1];
            cbILength.SelectedItem = (int)areaP[2];
            mainWindow.LogShow("获取与盘寻区域:"+Responses);
        }

        private void BtSetAlarmTime_Click(object sender, RoutedEventArgs e)
        {
            // Empty text is skipped. Limitnumber lets only digits be typed, but pasted text is not
            // filtered, so text that is no number is skipped too.
            if (!int.TryParse(tbAlarmTime.Text, out int alarmTime))
            {
                return;
            }

            if(mainWindow.readerManager.SetAlarm(alarmTime, out string Responses))
            {
                mainWindow.LogShow("设置外部报警时间成功!");
            }
            else
            {
                mainWindow.LogShow("设置外部报警时间失败!");
            }
            Console.WriteLine(Responses);
        }

        private void BtGetAlarmTime_Click(object sender, RoutedEventArgs e)
        {
            int time = mainWindow.readerManager.GetAlarm(out string Responses);

            tbAlarmTime.Text = time.ToString();
            Console.WriteLine(Responses);
        }

        private void BtSetDistinct_Click(object sender, RoutedEventArgs e)
        {
            // Returns without sending when the box is unchecked or when tbTime does not parse as
            // an int.
            if (cbDistinct.IsChecked == false)
            {
                return;
            }
            if (!int.TryParse(tbTime.Text, out int time))
            {
                return;
            }

            if(mainWindow.readerManager.SetDistinct((cbDistinct.IsChecked == true),time, out string Responses))
            {
                // Both outcomes log the reader's raw response rather than a fixed message.
                mainWindow.LogShow(Responses);
            }
            else
            {
                mainWindow.LogShow(Responses);
            }

            Console.WriteLine(Responses);
        }

        private void BtGetDistinct_Click(object sender, RoutedEventArgs e)
        {
            // Byte 0 is the on/off flag, where 0 means off and anything else on; byte 1 is the
            // time, so it shows as 0–255.
            byte[] distinct = mainWindow.readerManager.GetDistinct(out string Responses);
            if (distinct == null)
            {
                return;
            }
            if(distinct[0] == 0)
            {
                cbDistinct.IsChecked = false;
            }
            else
            {
                cbDistinct.IsChecked = true;
            }

            tbTime.Text = distinct[1].ToString();

            Console.WriteLine(Responses);
        }

        private void BtSetInterval_Click(object sender, RoutedEventArgs e)
        {
            // Text that doesn't parse as an int, including empty text, sends nothing.
            if (!int.TryParse(tbInterval.Text, out int interval))
            {
                return;
            }
            if(mainWindow.readerManager.SetInterval(interval, out string Responses))
            {
                mainWindow.LogShow("设置标签读取间隔成功!");
            }
            else
            {
                mainWindow.LogShow("设置标签读取间隔失败!");
            }

            Console.WriteLine("标签读取间隔----->" + Responses);
        }

        private void BtGetInterval_Click(object sender, RoutedEventArgs e)
        {
            int getinterval = mainWindow.readerManager.GetInterval(out string Responses);

            tbInterval.Text = getinterval.ToString();

            Console.WriteLine("标签读取间隔----->" + Responses);
        }

        private void BtSetArea_Click(object sender, RoutedEventArgs e)
        {
            // Uses the same area mapping as Read and Write, with -1 when nothing is selected.
            int iArea = -1;

            switch (cbArea.SelectedItem as string)
            {               
                case "RESERVE":
                    iArea = 0;
                    break;
                case "EPC":
                    iArea = 1;
                    break;
                case "TID":
                    iArea = 2;
                    break;
                case "USER":
                    iArea = 3;
                    break;
                
            }            
            if (mainWindow.readerManager.SetReadArea(iArea, System.Convert.ToInt32(cbStart.SelectedItem), System.Convert.ToInt32(cbLength.SelectedItem), out string Responses))
            {
                mainWindow.LogShow("设置读取区域成功!");
            }
            else
            {
                mainWindow.LogShow("设置读取区域失败!");
            }

            Console.WriteLine(Responses);
        }

        private void BtGetArea_Click(object sender, RoutedEventArgs e)
        {
            byte[] areaP = mainWindow.readerManager.GetReadArea(out string Responses);

            if (areaP == null)
            {
                return;
            }
            // Reverses the mapping in BtSetArea_Click; codes above 3 clear the selection.
            switch (areaP[0])
            {
                case 0:
                    cbArea.SelectedItem = "RESERVE";
                    break;
                case 1:
                    cbArea.SelectedItem = "EPC";
                    break;
                case 2:
                    cbArea.SelectedItem = "TID";
                    break;
                case 3:
                    cbArea.SelectedItem = "USER";
                    break;
                default:
                    cbArea.SelectedItem = null;
                    break;
            }

            // Cast to int so the value matches the boxed int items added in CBLoad.
            cbStart.SelectedItem = (int)areaP[1];
            cbLength.SelectedItem = (int)areaP[2];
        }

     
        /// <summary>
        /// Called once from the constructor; calling it again would add every item a second time.
        /// </summary>
        void CBLoad()
        {
            cbArea.Items.Add("RESERVE");
            cbArea.Items.Add("EPC");
            cbArea.Items.Add("TID");
            cbArea.Items.Add("USER");

            cbRArea.Items.Add("RESERVE");
            cbRArea.Items.Add("EPC");
            cbRArea.Items.Add("TID");
            cbRArea.Items.Add("USER");
            cbIArea.Items.Add("EPC");
            cbIArea.Items.Add("EPC+TID");
            cbIArea.Items.Add("EPC+TID+USER");
            // 0 through 35 inclusive gives 36 entries, added as ints, which is why the get
            // handlers cast bytes to int before selecting.
            for (int i = 0; i <= 35; i++)
            {
                cbStart.Items.Add(i);
                cbLength.Items.Add(i);
                cbIStart.Items.Add(i);
                cbILength.Items.Add(i);
                cbRAddr.Items.Add(i);
                cbRLen.Items.Add(i);
            }
        }

        private void BtSetOutPort_Click(object sender, RoutedEventArgs e)
        {
            // Each checkbox becomes 1 or 0, in the order network, USB, BLE, alarm, which is the
            // order BtGetOutPort_Click reads from bytes 0–3.
            if(mainWindow.readerManager.SetOutPort((cbOutNet.IsChecked==true) ? 1 : 0, (cbOutUSB.IsChecked == true) ? 1 : 0,
                (cbOutBLE.IsChecked == true) ? 1 : 0, (cbOutAlarm.IsChecked == true) ? 1 : 0,out string Response))
            {
                mainWindow.LogShow("设置数据输出端口成功");
            }
            else
            {
                mainWindow.LogShow("设置数据输出端口失败");
            }
        }
        /// <summary>
        /// Builds an int in which each set bit i adds 1 &lt;&lt; i. For example, bits {true, false,
        /// true} give 1 + 4 = 5.
        /// </summary>
        public int BitToIntOne(BitArray bit)
        {
            int b = 0;
            for (int i = bit.Count - 1; i >= 0; i--)
            {
                b = bit[i] ? (b + (1 << i)) : b;
            }
            return b;
        }
        private void BtGetOutPort_Click(object sender, RoutedEventArgs e)
        {
            // Bytes 0–3 are network, USB, BLE and alarm, and any nonzero byte checks its box; null
            // leaves the checkboxes unchanged.
            byte[] outport = mainWindow.readerManager.GetOutPort(out string Responses);
            if (outport == null)
            {
                return;
            }
            if (outport[0] == 0)
            {
                cbOutNet.IsChecked = false;
            }
            else
            {
                cbOutNet.IsChecked = true;
            }
            if (outport[1] == 0)
            {
                cbOutUSB.IsChecked = false;
            }
            else
            {
                cbOutUSB.IsChecked = true;
            }
            if (outport[2] == 0)
            {
                cbOutBLE.IsChecked = false;
            }
            else
            {
                cbOutBLE.IsChecked = true;
            }
            if (outport[3] == 0)
            {
                cbOutAlarm.IsChecked = false;
            }
            else
            {
                cbOutAlarm.IsChecked = true;
            }
            Console.WriteLine(Responses);
        }

        /// <summary>
        /// Example: typing '5' passes through, while 'a' or '-' is dropped.
        /// </summary>
        private void Limitnumber(object sender, TextCompositionEventArgs e)
        {
            Regex re = new Regex("[^0-9]+");//表示除了数字以外的任意字符。  
            e.Handled = re.IsMatch(e.Text);//如果输入的是数字 则e.Handled值为FALSE 如果输入的不是数字，则e.Handled值为TRUE
        }
    }
}
