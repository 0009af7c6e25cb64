using System;

namespace OR2127API
{
    /// <summary>
    /// 标签数据
    /// </summary>
    public class TagInfo
    {
        /// <summary>
        /// EPC
        /// </summary>
        public String EPC
        {
            get;
            set;
        }
        /// <summary>
        /// AntId
        /// </summary>
        public int AntId
        {
            get;
            set;
        }
    }
}
