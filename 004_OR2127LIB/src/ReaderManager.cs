using OR2127LIB.Entity;
using System;
using System.Collections;

namespace OR2127LIB
{
    /// <summary>
    /// Public entry point. Each call goes to the ReaderUtil singleton, so every ReaderManager
    /// instance shares one connection.
    /// </summary>
    public class ReaderManager
    {
        /// <summary>
        /// ====> 接口API <====
        /// 枚举盘存标签事件
        /// </summary>
        public event ReaderUtil.InventoryHandle InventoryTag;
        /// <summary>
        /// Each instance subscribes to the shared singleton's Inventory event and is not removed
        /// from it. Creating many instances raises the same tag once per instance.
        /// </summary>
        public ReaderManager()
        {
            ReaderUtil.GetInstance().Inventory += ReaderManager_Inventory;
        }

        /// <summary>
        /// ====> 接口API <====
        /// 连接阅读器
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="port"></param>
        public bool ConTcp(string ip, int port)
        {
            if (ReaderUtil.GetInstance().ConnectTcp(ip, port))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// ====> 接口API <====
        /// 连接阅读器
        /// </summary>
        /// <param name="com"></param>
        /// <param name="baudRate"></param>
        public bool ConSerialPort(string com, int baudRate, out string msg)
        {
            // On success msg is always set to empty, even if ReaderUtil returned text.
            if (ReaderUtil.GetInstance().ConnectSerialPort(com, baudRate, out msg))
            {
                msg = "";
                return true;
            }
            return false;
        }


        private void ReaderManager_Inventory(TagInfo tagInfo)
        {
            // The null check skips raising the event when nobody has subscribed.
            if (InventoryTag != null)
            {
                InventoryTag(tagInfo);
            }
        }

        /// <summary>
        /// ====> 接口API <====
        /// 断开阅读器
        /// </summary>
        public void DisCon()
        {
            ReaderUtil.GetInstance().DisConnect();
        }



        /// <summary>
        /// ====> 接口API <====
        /// 重启设备
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        public bool RestReader(out string msg)
        {
            return ReaderUtil.GetInstance().RestReader(out msg);
        }

        /// <summary>
        /// ====> 接口API <====
        /// 恢复出厂设置
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        public bool ReFactory(out string msg)
        {
            return ReaderUtil.GetInstance().ReFactory(out msg);
        }
        /// <summary>
        /// ====> 接口API <====
        /// 查询固件版本
        /// </summary>
        /// <param name="msg">返回布尔值</param>
        /// <returns></returns>
        public bool GetVersion(out string msg)
        {
            return ReaderUtil.GetInstance().GetVersion(out msg);
        }

        /// <summary>
        /// ====> 接口API <====
        /// 检查是否已连接
        /// </summary>
        /// <returns></returns>
        private bool CheckCon()
        {
            return ReaderUtil.GetInstance().CheckCon();
        }

        /// <summary>
        /// ====> 接口API <====
        /// 获取设备序列号
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        public bool GetSerialNumber(out string msg)
        {
            return ReaderUtil.GetInstance().GetSerialNumber(out msg);
        }

        /// <summary>
        /// ====> 接口API <====
        /// 获取设备MAC地址
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        public bool GetMAC(out string msg)
        {
            return ReaderUtil.GetInstance().GetMAC(out msg);
        }

        /// <summary>
        /// ====> 接口API <====
        /// 获取设备IP地址
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        public IPEntity GetIP(out string msg)
        {
            return ReaderUtil.GetInstance().GetIP(out msg);
        }

        /// <summary>
        /// ====> 接口API <====
        /// 设置设备IP地址
        /// </summary>
        /// <param name="ip">设置IPEntity </param>
        /// <param name="msg">返回布尔值</param>
        /// <returns></returns>
        public bool SetIP(IPEntity ip, out string msg)
        {
            return ReaderUtil.GetInstance().SetIP(ip, out msg);
        }

        /// <summary>
        /// ====> 接口API <====
        /// 获取LED和蜂鸣器状态
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        public int GetLedBuzzer(out string msg)
        {
            return ReaderUtil.GetInstance().GetLedBuzzer(out msg);
        }

        /// <summary>
        /// ====> 接口API <====
        ///  设置LED和蜂鸣器状态
        /// </summary>
        /// <param name="type">0~3</param>
        /// <param name="msg">返回布尔值</param>
        /// <returns></returns>
        public bool SetLedBuzzer(int type, out string msg)
        {
            return ReaderUtil.GetInstance().SetLedBuzzer(type, out msg);
        }

        /// <summary>
        /// ====> 接口API <====
        /// 读取功率
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        public int GetPower(out string msg)
        {
            return ReaderUtil.GetInstance().GetPower(out msg);
        }

        /// <summary>
        /// ====> 接口API <====
        /// 设置功率
        /// </summary>
        /// <param name="power">1~24</param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public bool SetPower(int power, out string msg)
        {
            return ReaderUtil.GetInstance().SetPower(power, out msg);
        }

        /// <summary>
        /// ====> 接口API <====
        /// 获取FastID状态
        /// </summary>
        /// <param name="msg"></param>
        /// <returns>返回1表示true状态</returns>
        public int GetFastID(out string msg)
        {
            return ReaderUtil.GetInstance().GetFastID(out msg);
        }

        /// <summary>
        /// ====> 接口API <====
        /// 设置FastID状态
        /// </summary>
        /// <param name="fastID">0,1</param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public bool SetFastID(int fastID, out string msg)
        {
            return ReaderUtil.GetInstance().SetFastID(fastID, out msg);
        }

        /// <summary>
        /// ====> 接口API <====
        /// 获取频段
        /// </summary>
        /// <param name="msg"></param>
        /// <returns>返回1表示2号频段</returns>
        public int GetFrequency(out string msg)
        {
            return ReaderUtil.GetInstance().GetFrequency(out msg);
        }

        /// <summary>
        /// ====> 接口API <====
        /// 设置频段
        /// </summary>
        /// <param name="frequency">1~8</param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public bool SetFrequency(int frequency, out string msg)
        {
            return ReaderUtil.GetInstance().SetFrequency(frequency, out msg);
        }

        /// <summary>
        /// ====> 接口API <====
        /// 获取模式
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        public int GetMode(out string msg)
        {
            return ReaderUtil.GetInstance().GetMode(out msg);
        }

        /// <summary>
        /// ====> 接口API <====
        /// 设置模式
        /// </summary>
        /// <param name="mode">0：开关模式 1：盘点模式 2：触发模式</param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public bool SetMode(int mode, out string msg)
        {
            return ReaderUtil.GetInstance().SetMode(mode, out msg);
        }

        /// <summary>
        /// ====> 接口API <====
        /// 读取GPIO口状态
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        public byte[] GetGPIOMode(out string msg)
        {
            byte[] result = ReaderUtil.GetInstance().GetGPIOMode(out msg);
            if (result == null)
            {
                return null;
            }
            // Only the low four bits of the first returned byte are unpacked, bit 0 first, to
            // match the order SetGPIOMode writes. The reply must have at least one byte.
            BitArray bits = new BitArray(result);
            byte[] resultBytes = { bits[0] ? (byte)1 : (byte)0, bits[1] ? (byte)1 : (byte)0, bits[2] ? (byte)1 : (byte)0, bits[3] ? (byte)1 : (byte)0 };
            return resultBytes;
        }

        /// <summary>
        /// ====> 接口API <====
        /// 设置GPIO模式
        /// </summary>
        /// <param name="gpo1"></param>
        /// <param name="gpo2"></param>
        /// <param name="gpi1"></param>
        /// <param name="gpi2"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public bool SetGPIOMode(int gpo1, int gpo2, int gpi1, int gpi2, out string msg)
        {
            // Bit layout: bits 0-1 hold gpo1/gpo2, bits 2-3 hold gpi1/gpi2, and the upper bits are
            // 0. Only the value 1 sets a bit, so any other value counts as 0. Example: gpo1=1,
            // gpi2=1 gives 0x09.
            BitArray bit = new BitArray(8);
            bit[0] = gpo1 == 1;
            bit[1] = gpo2 == 1;
            bit[2] = gpi1 == 1;
            bit[3] = gpi2 == 1;
            bit[4] = false;
            bit[5] = false;
            bit[6] = false;
            bit[7] = false;
            return ReaderUtil.GetInstance().SetGPIOMode((byte)HexUtil.BitToInt(bit), out msg);
        }

        /// <summary>
        /// ====> 接口API <====
        /// 设置GPO口状态
        /// </summary>
        /// <param name="b1">0或者1</param>
        /// <param name="b2">0或者1</param>
        /// <param name="b4">0或者1</param>
        /// <param name="b5">0或者1</param>
        /// <param name="msg"></param>
        /// <returns></returns> 
        public bool SetGPO(int b1, int b2, int b4, int b5, out string msg)
        {
            // Bits 2-3 are skipped here. b4 and b5 go to bits 4 and 5. Example: b1=1, b5=1 gives
            // 0x21.
            BitArray bit = new BitArray(8);
            bit[0] = b1 == 1;
            bit[1] = b2 == 1;
            bit[2] = false;
            bit[3] = false;
            bit[4] = b4 == 1;
            bit[5] = b5 == 1;
            bit[6] = false;
            bit[7] = false;
            return ReaderUtil.GetInstance().SetGPO((byte)HexUtil.BitToInt(bit), out msg);
        }

        /// <summary>
        /// ====> 接口API <====
        /// 获取GPI状态
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        public byte[] GetGPI(out string msg)
        {
            byte[] result = ReaderUtil.GetInstance().GetGPI(out msg);
            if (result == null)
            {
                return null;
            }
            BitArray bits = new BitArray(result);
            // Only the two lowest bits of the reply are returned, as GPI1 and GPI2.
            byte[] resultBytes = { bits[0] ? (byte)1 : (byte)0, bits[1] ? (byte)1 : (byte)0 };
            return resultBytes;
        }

        /// <summary>
        /// ====> 接口API <====
        /// 设置Out口状态
        /// </summary>
        /// <param name="b1">0或者1</param>
        /// <param name="b2">0或者1</param>
        /// <param name="b3">0或者1</param>
        /// <param name="b4">0或者1</param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public bool SetOutPort(int b1, int b2, int b3, int b4, out string msg)
        {
            // The four out ports map to bits 0-3, in the same order GetOutPort reads them back.
            BitArray bit = new BitArray(8);
            bit[0] = b1 == 1;
            bit[1] = b2 == 1;
            bit[2] = b3 == 1;
            bit[3] = b4 == 1;
            bit[4] = false;
            bit[5] = false;
            bit[6] = false;
            bit[7] = false;
            return ReaderUtil.GetInstance().SetOutPort((byte)HexUtil.BitToInt(bit), out msg);
        }

        /// <summary>
        /// ====> 接口API <====
        /// 获取Out口状态
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        public byte[] GetOutPort(out string msg)
        {
            byte[] result = ReaderUtil.GetInstance().GetOutPort(out msg);
            if (result == null) return null;
            BitArray bits = new BitArray(result);
            byte[] resultBytes = { bits[0] ? (byte)1 : (byte)0, bits[1] ? (byte)1 : (byte)0, bits[2] ? (byte)1 : (byte)0, bits[3] ? (byte)1 : (byte)0 };
            return resultBytes;
        }

        /// <summary>
        /// ====> 接口API <====
        /// 设置标签读取区域
        /// </summary>
        /// <param name="storageArea">0~3</param>
        /// <param name="start">0~96</param>
        /// <param name="length">6~255</param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public bool SetReadArea(int storageArea, int start, int length, out string msg)
        {
            return ReaderUtil.GetInstance().SetReadArea(storageArea, start, length, out msg);
        }

        /// <summary>
        /// ====> 接口API <====
        /// 获取标签读取区域
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        public byte[] GetReadArea(out string msg)
        {
            return ReaderUtil.GetInstance().GetReadArea(out msg);
        }

        /// <summary>
        /// ====> 接口API <====
        /// 设置盘点间隔时间
        /// </summary>
        /// <param name="interval">0~15</param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public bool SetInterval(int interval, out string msg)
        {
            return ReaderUtil.GetInstance().SetInterval(interval, out msg);
        }

        /// <summary>
        /// ====> 接口API <====
        /// 获取盘点间隔
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        public int GetInterval(out string msg)
        {
            return ReaderUtil.GetInstance().GetInterval(out msg);
        }

        /// <summary>
        /// ====> 接口API <====
        /// 设置输出数据过滤
        /// </summary>
        /// <param name="dis">0：不使能 1：使能</param>
        /// <param name="time">1~255</param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public bool SetDistinct(bool dis, int time, out string msg)
        {
            // The bool is sent to the device as 1 or 0.
            return ReaderUtil.GetInstance().SetDistinct(dis ? 1 : 0, time, out msg);
        }
        /// <summary>
        /// ====> 接口API <====
        /// 获取输出数据过滤
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        public byte[] GetDistinct(out string msg)
        {
            return ReaderUtil.GetInstance().GetDistinct(out msg);
        }

        /// <summary>
        /// ====> 接口API <====
        /// 设置相同数据输出时间
        /// </summary>
        /// <param name="time"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public bool SetAlarm(int time, out string msg)
        {
            return ReaderUtil.GetInstance().SetAlarm(time, out msg);
        }

        /// <summary>
        /// ====> 接口API <====
        /// 读取相同数据输出时间
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        public int GetAlarm(out string msg)
        {
            return ReaderUtil.GetInstance().GetAlarm(out msg);
        }
        /// <summary>
        /// ====> 接口API <====
        /// 设置盘点区域
        /// </summary>
        /// <param name="isDis">是否启用</param>
        /// <param name="invArea">盘点区域 0~3</param>
        /// <param name="addr">起始地址</param>
        /// <param name="length">盘点区域字节长度</param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public bool SetIArea(bool isDis, int invArea, int addr, int length, out string msg)
        {
            // isDis is turned into 1 or 0. The frame layout is built inside ReaderUtil.
            return ReaderUtil.GetInstance().SetInventoryArea(isDis ? 1 : 0, invArea, addr, length, out msg);
        }

        /// <summary>
        /// ======》接口API<======
        /// 读取盘点区域
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        public byte[] GetIArea(out string msg)
        {
            return ReaderUtil.GetInstance().GetInventoryArea(out msg);
        }

        /// <summary>
        /// ====> 接口API <====
        /// 开始盘点
        /// </summary>
        /// <returns></returns>
        public bool Inventory(out string msg)
        {
            return ReaderUtil.GetInstance().OpenInventory(out msg);
        }


        /// <summary>
        /// ====> 接口API <====
        /// 停止盘点
        /// </summary>
        public void StopInventory()
        {
            ReaderUtil.GetInstance().CloseInventory();
        }

        /// <summary>
        /// ====> 接口API <====
        /// 读取指定标签某段区域
        /// </summary>
        /// <param name="pwd">标签密码</param>
        /// <param name="area">区域 0~4</param>
        /// <param name="addr">16进制 起始地址 0x00000000 - 0xfffffff0</param>
        /// <param name="length">读取字节长度</param>
        /// <returns></returns>
        public string ReadTag(string pwd, int area, int addr, int length, out string msg)
        {
            byte[] resultmsg = ReaderUtil.GetInstance().ReadTag(pwd, area, addr, length, out msg);

            // An empty string means a failed or empty read. The reason is in msg.
            if (resultmsg != null && resultmsg.Length != 0)
            {
                return HexUtil.ByteArrayToHexString(resultmsg);
            }
            return "";
        }


        /// <summary>
        /// ====> 接口API <====
        /// 标签写
        /// </summary>
        /// <param name="pwd">标签密码</param>
        /// <param name="area">标签区域 0~3</param>
        /// <param name="addr">写入地址</param>
        /// <param name="length">写入长度</param>
        /// <param name="data">写入数据</param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public bool WriteTag(string pwd, int area, int addr, int length, string data, out string msg)
        {
            // The payload order is password, area, start, length, then data. It must keep this
            // order to match the WriteTag frame. All parts are variable length except the three
            // one-byte fields.
            byte[] accessPassword = HexUtil.StrToHexByte(pwd);
            byte[] storageArea = { (byte)area };
            // addr and length are cut to one byte each. Values above 255 wrap, for example 256
            // becomes 0.
            byte[] start = { (byte)addr };
            byte[] len = { (byte)length };
            // Data and password are hex text. Spaces are allowed, and an odd digit count gets a 0
            // appended in StrToHexByte.
            byte[] sectionData = HexUtil.StrToHexByte(data);
            byte[] send = new byte[accessPassword.Length + storageArea.Length + start.Length + len.Length + sectionData.Length];
            accessPassword.CopyTo(send, 0);
            storageArea.CopyTo(send, accessPassword.Length);
            start.CopyTo(send, accessPassword.Length + storageArea.Length);
            len.CopyTo(send, accessPassword.Length + storageArea.Length + start.Length);
            // The length byte is sent as the caller gave it. It is not checked against the actual
            // number of data bytes.
            sectionData.CopyTo(send, accessPassword.Length + storageArea.Length + start.Length + len.Length);
            return ReaderUtil.GetInstance().WriteTag(send, out msg);
        }

        /// <summary>
        /// ====> 接口API <====
        /// 标签锁定
        /// </summary>
        /// <param name="pwd">标签密码</param>
        /// <param name="status">锁定状态 1：表示锁定 0：表示 开锁</param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public bool LockTag(string pwd, int status, out string msg)
        {
            return ReaderUtil.GetInstance().LockTag(pwd, status, out msg);
        }

        /// <summary>
        /// ====> 接口API <====
        /// 标签销毁
        /// </summary>
        /// <param name="pwd">标签密码</param>
        /// <param name="status">1：表示锁定 0：表示开锁</param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public bool KillTag(string pwd, int status, out string msg)
        {
            return ReaderUtil.GetInstance().KillTag(pwd, status, out msg);
        }

        /// <summary>
        /// ====> 接口API <====
        /// 设置标签过滤
        /// </summary>
        /// <param name="data">数据 00-起始地址 20-EPC长度 00+"标签EPC号"</param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public bool SetTagFilter(string data, out string msg)
        {
            return ReaderUtil.GetInstance().SetTagFilter(data, out msg);
        }


    }



}
