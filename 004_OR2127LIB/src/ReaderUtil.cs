/*
 * Talks to the reader in request and reply frames built by Agreement. Each public command goes
 * through Send, which writes one frame under a lock and waits up to a second for the receive
 * thread to hand back the payload of a frame with the same command byte. Setters then check the
 * first payload byte against SET_SUCCESS. Getters strip that byte and decode the rest into
 * numbers, text, addresses or byte arrays. Tag reports arrive unprompted on the same thread and
 * become TagInfo objects stamped with the last known work mode.
 */
using OR2127LIB.Entity;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace OR2127LIB
{
    /// <summary>
    /// Holds the one link to the reader, over TCP or a serial port. A background thread cuts what
    /// arrives into frames by head and length byte: tag reports raise Inventory, any other frame
    /// answers the command waiting for it.
    /// </summary>
    public class ReaderUtil
    {
        /// <summary>
        /// Built lazily by GetInstance; syncRoot guards only this creation, not the link or the
        /// commands.
        /// </summary>
        private static ReaderUtil instance;
        private static readonly object syncRoot = new object();

        public delegate void InventoryHandle(TagInfo tagInfo);
        /// <summary>
        /// Raised on the background receive thread, not the UI thread, so WPF handlers must marshal
        /// to the dispatcher before touching controls. Anything a handler throws is caught and
        /// printed, and reading goes on.
        /// </summary>
        public event InventoryHandle Inventory;

        /// <summary>
        /// 等待应答的最长时间，毫秒
        /// </summary>
        private const int TIMEOUT = 1000;
        /// <summary>
        /// 标签上报的命令字，取自Agreement.DataReport
        /// </summary>
        private static readonly byte DATA_REPORT = Agreement.DataReport()[2];

        private TcpClient tcpClient;
        private SerialPort serialPort;
        /// <summary>
        /// The live link. Open sets it, and DisConnect or the ending receive thread clears it. Send
        /// and CheckCon treat it as the connected flag.
        /// </summary>
        private Stream stream;
        /// <summary>
        /// Serializes Send so only one command is in flight; waitCmd and reply assume a single
        /// waiting caller.
        /// </summary>
        private readonly object sendLock = new object();
        private readonly AutoResetEvent replied = new AutoResetEvent(false);
        /// <summary>
        /// Handle accepts a frame that is not a report as the reply only when its command byte
        /// equals this value.
        /// </summary>
        private byte waitCmd;
        private byte[] reply;
        /// <summary>
        /// 最近一次读取或设置的工作模式，写入每条上报的TagInfo.MODE
        /// </summary>
        private int mode;

        /// <summary>
        /// The second null check inside the lock stops two threads that both saw null from each
        /// creating an instance.
        /// </summary>
        public static ReaderUtil GetInstance()
        {
            if (instance == null)
            {
                lock (syncRoot)
                {
                    if (instance == null)
                    {
                        instance = new ReaderUtil();
                    }
                }
            }
            return instance;
        }

        /// <summary>
        /// TCP连接，先断开已有的连接
        /// </summary>
        public bool ConnectTcp(string ip, int port)
        {
            // The old link is closed before the attempt, so a failed attempt leaves no link open
            // at all rather than the earlier one.
            DisConnect();
            TcpClient client = new TcpClient();
            try
            {
                client.Connect(ip, port);
            }
            catch (Exception ex)
            {
                // The failure reason goes only to the console; the caller just gets false.
                Console.WriteLine(ex.Message);
                client.Close();
                return false;
            }
            tcpClient = client;
            Open(client.GetStream());
            return true;
        }

        /// <summary>
        /// 串口连接，8N1，先断开已有的连接
        /// </summary>
        public bool ConnectSerialPort(string com, int baudRate, out string msg)
        {
            DisConnect();
            SerialPort port;
            try
            {
                // A bad port name, a busy port or an invalid baud rate throws from the constructor
                // or from Open, and the exception text comes back in msg.
                port = new SerialPort(com, baudRate, Parity.None, 8, StopBits.One);
                port.Open();
            }
            catch (Exception ex)
            {
                msg = ex.Message;
                return false;
            }
            serialPort = port;
            Open(port.BaseStream);
            msg = "";
            return true;
        }

        private void Open(Stream link)
        {
            stream = link;
            // The thread is handed the link itself rather than reading the field, so after a
            // reconnect an old thread stays on its own stream. As a background thread, it does not
            // keep the process alive while blocked in Read.
            new Thread(() => Receive(link)) { IsBackground = true }.Start();
        }

        public void DisConnect()
        {
            // stream is cleared before the transports close, so new Send calls report "not
            // connected" instead of writing to a closing stream.
            stream = null;
            tcpClient?.Close();
            tcpClient = null;
            serialPort?.Close();
            serialPort = null;
        }

        public bool CheckCon()
        {
            // Becomes false after DisConnect, or once the receive thread's Read returns 0 or
            // throws.
            return stream != null;
        }

        /// <summary>
        /// 接收线程：按帧头和长度字节拆帧，帧长为长度字节加DEFAULT_DATA_LEN，
        /// 因为数据里也可能有A5。读写器断开时连接随之失效。
        /// </summary>
        private void Receive(Stream link)
        {
            // Bytes carry over between reads, because a frame can be split across reads and one
            // read can hold several frames.
            List<byte> buffer = new List<byte>();
            byte[] data = new byte[1024];
            try
            {
                int count;
                while ((count = link.Read(data, 0, data.Length)) > 0)
                {
                    buffer.AddRange(data.Take(count));
                    while (true)
                    {
                        int head = buffer.IndexOf(Agreement.HEAD);
                        // Everything before the first head byte is dropped; with no head at all,
                        // the whole buffer is discarded.
                        buffer.RemoveRange(0, head < 0 ? buffer.Count : head);
                        // Two bytes are needed before the length byte can be read. An incomplete
                        // frame breaks out to wait for more data.
                        if (buffer.Count < 2 || buffer.Count < buffer[1] + Agreement.DEFAULT_DATA_LEN)
                        {
                            break;
                        }
                        // For example, a length byte of 5 makes the frame 5 + DEFAULT_DATA_LEN
                        // bytes long. The payload handed on is the 5 bytes after head, length and
                        // command, and any bytes past the frame stay for the next pass.
                        byte[] frame = buffer.GetRange(0, buffer[1] + Agreement.DEFAULT_DATA_LEN).ToArray();
                        buffer.RemoveRange(0, frame.Length);
                        // Handle runs on this thread, so a slow Inventory handler holds up every
                        // frame behind it, replies included.
                        Handle(frame[2], frame.Skip(3).Take(frame[1]).ToArray());
                    }
                }
            }
            catch (Exception)
            {
                // 连接已断开
            }
            // stream is cleared only if it still holds this link, so an old link ending after a
            // reconnect leaves the new link in place.
            Interlocked.CompareExchange(ref stream, null, link);
        }

        private void Handle(byte cmd, byte[] payload)
        {
            // Reports are tested first, so a report frame never completes a waiting command.
            if (cmd == DATA_REPORT)
            {
                try
                {
                    // A short payload makes ToTagInfo throw; catching the exception here keeps the
                    // receive loop running.
                    Inventory?.Invoke(ToTagInfo(payload));
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                }
            }
            else if (cmd == waitCmd)
            {
                // A frame that matches neither case is dropped. reply is stored before Set, so
                // Send sees the payload once it wakes.
                reply = payload;
                replied.Set();
            }
        }

        /// <summary>
        /// 上报数据：ANT RSSI PC(2) EPC，其后按盘点区域是TID和USER，各带一个长度字节
        /// </summary>
        private TagInfo ToTagInfo(byte[] payload)
        {
            // The PC bytes 2 and 3 give the EPC length through HexUtil.BytesToLength. For example,
            // a length of 12 takes payload bytes 4 to 15 as the EPC and sets index to 16.
            int index = 4 + HexUtil.BytesToLength(new byte[] { payload[2], payload[3] });
            // TID must be read before USER, because both advance index and object initializers run
            // in written order.
            return new TagInfo
            {
                ANT = payload[0],
                RSSI = payload[1],
                EPC = HexUtil.ByteArrayToHexString(payload.Skip(4).Take(index - 4).ToArray()),
                TID = Field(payload, ref index),
                USER = Field(payload, ref index),
                MODE = mode
            };
        }

        private static string Field(byte[] payload, ref int index)
        {
            if (index >= payload.Length)
            {
                return "";
            }
            int length = payload[index];
            string text = HexUtil.ByteArrayToHexString(payload.Skip(index + 1).Take(length).ToArray());
            // For example, at index 16 with a length byte of 4, bytes 17 to 20 become the text and
            // index moves to 21. Take stops at the payload end, so an overlong length gives a
            // shorter string instead of an error.
            index += length + 1;
            return text;
        }

        /// <summary>
        /// 发送一帧并等待同一命令字的应答，返回应答的数据区；未连接或无应答时返回null
        /// </summary>
        private byte[] Send(byte[] frame, out string msg)
        {
            lock (sendLock)
            {
                // The local copy means a DisConnect on another thread cannot null the link between
                // the check and the write.
                Stream link = stream;
                if (link == null)
                {
                    msg = "读写器未连接";
                    return null;
                }
                waitCmd = frame[2];
                // Reset clears a signal left by a reply that arrived after an earlier timeout;
                // without it, this wait would end at once with the stale payload.
                replied.Reset();
                try
                {
                    link.Write(frame, 0, frame.Length);
                }
                catch (Exception ex)
                {
                    msg = ex.Message;
                    return null;
                }
                // The calling thread is blocked for up to TIMEOUT.
                if (!replied.WaitOne(TIMEOUT))
                {
                    msg = "读写器无应答";
                    return null;
                }
                msg = "";
                return reply;
            }
        }

        /// <summary>
        /// 设置类命令：应答数据区首字节为SET_SUCCESS时成功
        /// </summary>
        private bool Set(byte[] frame, out string msg)
        {
            byte[] payload = Send(frame, out msg);
            if (payload == null)
            {
                return false;
            }
            // An empty payload, or any first byte other than SET_SUCCESS, counts as a refusal.
            // Transport errors have already returned above, keeping Send's message.
            bool result = payload.Length > 0 && payload[0] == Agreement.SET_SUCCESS;
            msg = result ? "设置成功" : "设置失败";
            return result;
        }

        /// <summary>
        /// 读取类命令：返回SET_SUCCESS之后的数据，失败返回null
        /// </summary>
        private byte[] Get(byte[] frame, out string msg)
        {
            byte[] payload = Send(frame, out msg);
            if (payload == null)
            {
                return null;
            }
            // The status byte plus at least one data byte is required. For example, {SET_SUCCESS,
            // 20} returns {20}.
            if (payload.Length < 2 || payload[0] != Agreement.SET_SUCCESS)
            {
                msg = "读取失败";
                return null;
            }
            msg = "读取成功";
            return payload.Skip(1).ToArray();
        }

        private int GetInt(byte[] frame, out string msg)
        {
            byte[] data = Get(frame, out msg);
            // Only the first data byte is used, so values lie between 0 and 255. The 0 returned on
            // failure is told apart from a real 0 only by msg.
            return data == null ? 0 : data[0];
        }

        private bool GetText(byte[] frame, out string msg)
        {
            byte[] data = Get(frame, out msg);
            if (data == null)
            {
                return false;
            }
            // The text comes back through msg in place of the status text; bytes outside ASCII
            // decode as '?'.
            msg = Encoding.ASCII.GetString(data);
            return true;
        }

        private static byte[] Password(string pwd, params int[] values)
        {
            // The bytes HexUtil.StrToHexByte makes from pwd are followed by each value cut to one
            // byte. For example, area 1, addr 2 and length 6 append 01 02 06, and an addr of 300
            // would be sent as 0x2C.
            return HexUtil.StrToHexByte(pwd).Concat(values.Select(v => (byte)v)).ToArray();
        }

        public bool RestReader(out string msg)
        {
            return Set(Agreement.ReSetReader(), out msg);
        }

        public bool ReFactory(out string msg)
        {
            return Set(Agreement.ReFactory(), out msg);
        }

        public bool GetVersion(out string msg)
        {
            return GetText(Agreement.FirmwareVersion(), out msg);
        }

        public bool GetSerialNumber(out string msg)
        {
            return GetText(Agreement.GetSerialNumber(), out msg);
        }

        public bool GetMAC(out string msg)
        {
            return GetText(Agreement.GetMac(), out msg);
        }

        /// <summary>
        /// 网络设置：IP(4) 网关(4) 掩码(4) 端口(2，高位在前)
        /// </summary>
        public bool SetIP(IPEntity ip, out string msg)
        {
            // IPAddress.Parse throws FormatException on bad text, and nothing here catches it.
            // IPv4 text keeps the block at 14 bytes. For example, port 8080 is sent as 1F 90.
            byte[] data = IPAddress.Parse(ip.IP).GetAddressBytes()
                .Concat(IPAddress.Parse(ip.Gateway).GetAddressBytes())
                .Concat(IPAddress.Parse(ip.Mask).GetAddressBytes())
                .Concat(new byte[] { (byte)(ip.Port >> 8), (byte)ip.Port }).ToArray();
            return Set(Agreement.SetIP(data), out msg);
        }

        public IPEntity GetIP(out string msg)
        {
            byte[] data = Get(Agreement.GetIP(), out msg);
            // Fewer than 14 data bytes give null. Bytes 12 and 13 holding 1F 90 decode to port
            // 8080.
            if (data == null || data.Length < 14)
            {
                return null;
            }
            return new IPEntity
            {
                IP = new IPAddress(data.Take(4).ToArray()).ToString(),
                Gateway = new IPAddress(data.Skip(4).Take(4).ToArray()).ToString(),
                Mask = new IPAddress(data.Skip(8).Take(4).ToArray()).ToString(),
                Port = data[12] << 8 | data[13]
            };
        }

        public int GetLedBuzzer(out string msg)
        {
            return GetInt(Agreement.GetBuzzerLed(), out msg);
        }

        public bool SetLedBuzzer(int type, out string msg)
        {
            return Set(Agreement.SetBuzzerLed((byte)type), out msg);
        }

        public int GetPower(out string msg)
        {
            return GetInt(Agreement.GetPower(), out msg);
        }

        public bool SetPower(int power, out string msg)
        {
            // The cast keeps only the low byte, as in the other single-value setters, so 300 is
            // sent as 44.
            return Set(Agreement.SetPower((byte)power), out msg);
        }

        public int GetFastID(out string msg)
        {
            return GetInt(Agreement.GetFastID(), out msg);
        }

        public bool SetFastID(int fastID, out string msg)
        {
            return Set(Agreement.SetFastID((byte)fastID), out msg);
        }

        public int GetFrequency(out string msg)
        {
            return GetInt(Agreement.GetFrequency(), out msg);
        }

        public bool SetFrequency(int frequency, out string msg)
        {
            return Set(Agreement.SetFrequency((byte)frequency), out msg);
        }

        public int GetMode(out string msg)
        {
            byte[] data = Get(Agreement.GetMode(), out msg);
            if (data == null)
            {
                return 0;
            }
            // The read value is cached so later tag reports carry it. A failed read returns 0 and
            // keeps the old cached value.
            mode = data[0];
            return mode;
        }

        public bool SetMode(int mode, out string msg)
        {
            bool result = Set(Agreement.SetMode((byte)mode), out msg);
            if (result)
            {
                // The cache changes only when the reader accepts the new mode.
                this.mode = mode;
            }
            return result;
        }

        public byte[] GetGPIOMode(out string msg)
        {
            return Get(Agreement.GetGPIOMode(), out msg);
        }

        public bool SetGPIOMode(byte mode, out string msg)
        {
            return Set(Agreement.SetGPIOMode(mode), out msg);
        }

        public bool SetGPO(byte gpo, out string msg)
        {
            return Set(Agreement.SetGPO(gpo), out msg);
        }

        public byte[] GetGPI(out string msg)
        {
            return Get(Agreement.GetGPI(), out msg);
        }

        public bool SetOutPort(byte outPort, out string msg)
        {
            return Set(Agreement.SetOutPort(outPort), out msg);
        }

        public byte[] GetOutPort(out string msg)
        {
            return Get(Agreement.GetOutPort(), out msg);
        }

        /// <summary>
        /// 读取区域：00 区域 起始地址(2) 长度
        /// </summary>
        public bool SetReadArea(int storageArea, int start, int length, out string msg)
        {
            // For example, storageArea 3, start 258 and length 6 give 00 03 01 02 06.
            byte[] area = { 0x00, (byte)storageArea, (byte)(start >> 8), (byte)start, (byte)length };
            return Set(Agreement.SetReadArea(area), out msg);
        }

        /// <summary>
        /// 返回 {区域, 起始地址, 长度}
        /// </summary>
        public byte[] GetReadArea(out string msg)
        {
            byte[] data = Get(Agreement.GetReadArea(), out msg);
            // Picks bytes 1, 3 and 4, skipping the first byte and the address high byte. So 00 03
            // 01 02 06 returns {3, 2, 6}, and a start above 255 comes back as its low byte only.
            return data == null || data.Length < 5 ? null : new byte[] { data[1], data[3], data[4] };
        }

        public bool SetInterval(int interval, out string msg)
        {
            return Set(Agreement.SetInterval((byte)interval), out msg);
        }

        public int GetInterval(out string msg)
        {
            return GetInt(Agreement.GetInterval(), out msg);
        }

        /// <summary>
        /// 输出数据过滤：使能 时间(4，低位在前)
        /// </summary>
        public bool SetDistinct(int distinct, int time, out string msg)
        {
            // BitConverter uses the machine's byte order, which is little-endian on the usual .NET
            // platforms. So distinct 1 with time 300 gives 01 2C 01 00 00.
            byte[] data = new byte[] { (byte)distinct }.Concat(BitConverter.GetBytes(time)).ToArray();
            return Set(Agreement.SetDistinct(data), out msg);
        }

        /// <summary>
        /// 返回 {使能, 时间}
        /// </summary>
        public byte[] GetDistinct(out string msg)
        {
            byte[] data = Get(Agreement.GetDistinct(), out msg);
            // Only the low byte of the value HexUtil.BytesToInt reads at offset 1 is kept.
            return data == null || data.Length < 5 ? null : new byte[] { data[0], (byte)HexUtil.BytesToInt(data, 1) };
        }

        public bool SetAlarm(int time, out string msg)
        {
            return Set(Agreement.SetAlarm((byte)time), out msg);
        }

        public int GetAlarm(out string msg)
        {
            return GetInt(Agreement.GetAlarm(), out msg);
        }

        /// <summary>
        /// 盘点区域：IsDistinct 区域 起始地址(2) 长度 时间 00
        /// </summary>
        public bool SetInventoryArea(int isDis, int invArea, int addr, int length, out string msg)
        {
            // The last two bytes are always sent as 0. For example, isDis 0, invArea 2, addr 0 and
            // length 4 give 00 02 00 00 04 00 00.
            byte[] area = { (byte)isDis, (byte)invArea, (byte)(addr >> 8), (byte)addr, (byte)length, 0x00, 0x00 };
            return Set(Agreement.SetInventoryArea(area), out msg);
        }

        /// <summary>
        /// 返回 {区域, 起始地址, 长度}
        /// </summary>
        public byte[] GetInventoryArea(out string msg)
        {
            byte[] data = Get(Agreement.GetInventoryArea(), out msg);
            return data == null || data.Length < 5 ? null : new byte[] { data[1], data[3], data[4] };
        }

        public bool OpenInventory(out string msg)
        {
            return Set(Agreement.OpenInventory(), out msg);
        }

        public void CloseInventory()
        {
            // The result and message are discarded, so the caller cannot tell whether the reader
            // stopped.
            Set(Agreement.CloseInventory(), out string msg);
        }

        /// <summary>
        /// 读标签：访问密码 区域 起始地址 长度，返回读到的字节
        /// </summary>
        public byte[] ReadTag(string pwd, int area, int addr, int length, out string msg)
        {
            // Returns the data after the status byte, or null on failure or when no data byte came
            // back.
            return Get(Agreement.ReadTag(Password(pwd, area, addr, length)), out msg);
        }

        public bool WriteTag(byte[] param, out string msg)
        {
            return Set(Agreement.WriteTag(param), out msg);
        }

        public bool LockTag(string pwd, int status, out string msg)
        {
            return Set(Agreement.LockTag(Password(pwd, status)), out msg);
        }

        public bool KillTag(string pwd, int status, out string msg)
        {
            return Set(Agreement.KillTag(Password(pwd, status)), out msg);
        }

        public bool SetTagFilter(string data, out string msg)
        {
            return Set(Agreement.SetTagFilter(HexUtil.StrToHexByte(data)), out msg);
        }
    }
}
