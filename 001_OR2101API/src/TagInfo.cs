namespace OR2101API
{
    /// <summary>
    /// The data passed to ReaderManager.InventoryTag for each tag read.
    /// </summary>
    public class TagInfo
    {
        /// <summary>
        /// 标签EPC信息
        /// </summary>
        public string EPC { get; set; }
    }
}
