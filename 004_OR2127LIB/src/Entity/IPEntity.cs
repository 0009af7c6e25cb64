/*
 * Reader network settings as address text; ReaderUtil.SetIP parses each address and sends Port as
 * two bytes.
 */
namespace OR2127LIB.Entity
{
    /// <summary>
    /// 读写器网络设置
    /// </summary>
    public class IPEntity
    {
        public string IP { get; set; }
        public string Gateway { get; set; }
        public string Mask { get; set; }
        public int Port { get; set; }
    }
}
