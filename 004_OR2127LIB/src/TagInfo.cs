namespace OR2127LIB
{
    /// <summary>
    /// 标签数据，由ReaderUtil.Inventory随每条标签上报传出
    /// </summary>
    public class TagInfo
    {
        /// <summary>
        /// EPC，十六进制文本
        /// </summary>
        public string EPC { get; set; }
        /// <summary>
        /// TID，十六进制文本；盘点区域不含TID时为空
        /// </summary>
        public string TID { get; set; }
        /// <summary>
        /// USER，十六进制文本；盘点区域不含USER时为空
        /// </summary>
        public string USER { get; set; }
        /// <summary>
        /// 天线号
        /// </summary>
        public int ANT { get; set; }
        public int RSSI { get; set; }
        /// <summary>
        /// 上报时读写器的工作模式：0为命令模式
        /// </summary>
        public int MODE { get; set; }
    }
}
