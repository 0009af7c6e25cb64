/*
 * Frequency selector whose combo box is filled with six regional band labels when the control is
 * constructed.
 */
using System.Windows;
using System.Windows.Controls;

namespace OR2127.UserControls.RFIDParameter
{
    /// <summary>
    /// FrequencyControl.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class FrequencyControl : UserControl
    {
        public FrequencyControl()
        {
            InitializeComponent();

            // Must run after InitializeComponent, because cbFrequency exists only once the XAML
            // has loaded.
            Init();
        }

        private void Init()
        {
            // Items are plain strings, so a selected index follows this order, from 0 for China1
            // to 5 for Japan.
            cbFrequency.Items.Add("China1(840MHz-845MHz)");
            cbFrequency.Items.Add("China2(920MHz-925MHz)");
            cbFrequency.Items.Add("Europe(865MHz-868MHz)");
            cbFrequency.Items.Add("USA(902MHz-928MHz)");
            cbFrequency.Items.Add("Korea(917MHz-923MHz)");
            cbFrequency.Items.Add("Japan(952MHz-953MHz)");
        }
    }
}
