/*
 * One row of the inventory list, held as plain settable properties: tag fields, antenna, RSSI and
 * read count.
 */
namespace OR2127.Dal
{
    /// <summary>
    /// 盘点列表的一行，EPCPage从TagInfo复制而来；同一EPC再次读到时COUNT加1
    /// </summary>
    public class Tag
    {
        public string EPC { get; set; }
        public string TID { get; set; }
        public string USER { get; set; }
        public int ANT { get; set; }
        public int RSSI { get; set; }
        public int COUNT { get; set; }
    }
}
