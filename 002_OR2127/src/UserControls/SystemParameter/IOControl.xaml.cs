/*
 * Input/output panel that reads and writes the reader's two GPI inputs, two GPO outputs and their
 * modes through the shared MainWindow's readerManager. Get handlers turn the returned byte arrays
 * into radio-button choices and return quietly on null, so nothing is printed or logged on
 * failure. Set handlers turn radio and check box states into 0/1 arguments and log the outcome.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace OR2127.UserControls.SystemParameter
{
    /// <summary>
    /// IOControl.xaml 的交互逻辑
    /// </summary>
    public partial class IOControl : UserControl
    {
        /// <summary>
        /// Supplies readerManager and LogShow; SetPage passes in its own window.
        /// </summary>
        private MainWindow mainWindow;

        public IOControl(MainWindow mainWindow)
        {
            InitializeComponent();
            this.mainWindow = mainWindow;
            btGetGPIMode.Click += BtGetGPIMode_Click;
            btSetGPIMode.Click += BtSetGPIMode_Click;
            btSetGPO.Click += BtSetGPO_Click;
            btGetGPI.Click += BtGetGPI_Click;
        }

        private void BtGetGPI_Click(object sender, RoutedEventArgs e)
        {
            byte[] result = mainWindow.readerManager.GetGPI(out string error);
            if (result == null)
            {
                return;
            }
            // Expects at least two bytes, one per input: 0x01 selects the high button, any other
            // value the low one.
            if (result[0] == 0x01)
            {
                rbHGPI1.IsChecked = true;
            }
            else
            {
                rbLGPI1.IsChecked = true;
            }
            if (result[1] == 0x01)
            {
                rbHGPI2.IsChecked = true;
            }
            else
            {
                rbLGPI2.IsChecked = true;
            }
            Console.WriteLine(error);
        }

        private void BtSetGPO_Click(object sender, RoutedEventArgs e)
        {
            string error;
            // Per output, the first two arguments are 1 when the high radio button is checked, the
            // last two 1 when the matching check box is ticked; unlike the other handlers, the
            // error text is not printed.
            if (mainWindow.readerManager.
                SetGPO(rbHGPO1.IsChecked == true ? 1 : 0,
                rbHGPO2.IsChecked == true ? 1 : 0,
                cbGPO1.IsChecked == true ? 1 : 0,
                cbGPO2.IsChecked == true ? 1 : 0, out error))
            {
                mainWindow.LogShow("设置GPO成功");
            }
            else
            {
                mainWindow.LogShow("设置GPO失败");
            }
        }

        private void BtSetGPIMode_Click(object sender, RoutedEventArgs e)
        {
            string error;
            if (mainWindow.readerManager.
                SetGPIOMode(rbNGPI1.IsChecked == true ? 0 : 1, 
                rbNGPI2.IsChecked == true ? 0 : 1 ,
                rbNGPO1.IsChecked == true ? 0 : 1,
                rbNGPO2.IsChecked == true ? 0 : 1, out error))
                mainWindow.LogShow("GPIO模式设置成功");
            else
                mainWindow.LogShow("GPIO模式设置失败");
            Console.WriteLine(error);
        }

        private void BtGetGPIMode_Click(object sender, RoutedEventArgs e)
        {
            byte[] result = mainWindow.readerManager.GetGPIOMode(out string error);
            if (result == null)
            {
                return;
            }
            // Needs four bytes in the order GPI1, GPI2, GPO1, GPO2; 0 selects the N button and any
            // nonzero value the E button.
            if (result[0] == 0)
            {
                rbNGPI1.IsChecked = true;
            }
            else
            {
                rbEGPI1.IsChecked = true;
            }
            if (result[1] == 0)
            {
                rbNGPI2.IsChecked = true;
            }
            else
            {
                rbEGPI2.IsChecked = true;
            }
            if (result[2] == 0)
            {
                rbNGPO1.IsChecked = true;
            }
            else
            {
                rbEGPO1.IsChecked = true;
            }
            if (result[3] == 0)
            {
                rbNGPO2.IsChecked = true;
            }
            else
            {
                rbEGPO2.IsChecked = true;
            }
        }
    }
}
