/*
 * Holds the one link to the reader, either a TCP socket or a serial port, and moves raw bytes over
 * it. The socket, the port and state sit in static fields, so every ReaderUtil instance shares
 * them, and state selects which link WriteData and ReadData use. Opening either link first closes
 * whichever is open. A failed write closes the link, and reads then return null until a new
 * connect.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Linq;
using System.IO.Ports;


namespace OR2127API
{
    public class ReaderUtil
    {
        static Socket clientSock;
        static SerialPort serialPort = new SerialPort();
        private static ReaderUtil instance;
        private static readonly object syncRoot = new object();
        /// <summary>
        /// 0--没有连接
        /// 1--tcp被连接
        /// 2--串口被连接
        /// </summary>
        static int state;
        /// <summary>
        /// The outer test skips the lock once the instance exists, and the inner test stops two
        /// threads from both creating it.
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
        /// TCP连接
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="port"></param>
        public bool ConnectTcp(string ip, int port, out string exMsg)
        {
            // The link that is open is closed before a new socket replaces it.
            CloseCon();
            clientSock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                // IPAddress.Parse throws FormatException on a malformed address, and the catch
                // turns that into a false result with the message.
                IPEndPoint localEndPoint = new IPEndPoint(IPAddress.Parse(ip), port);
                clientSock.Connect(localEndPoint);
                // The state is only set after a successful connect, so a failed attempt leaves no
                // link open.
                state = 1;
            }
            catch (Exception ex)
            {
                clientSock.Close();
                exMsg = ex.Message;
                return false;
            }
            exMsg = null;
            return true;
        }
        /// <summary>
        /// 连接串口
        /// </summary>
        /// <param name="com"></param>
        /// <param name="port"></param>
        /// <returns></returns>
        public bool ConCom(string com, int port)
        {
            CloseCon();
            try
            {
                // The port opens at 115200 baud, 8 data bits, no parity and one stop bit.
                serialPort = new SerialPort(com);
                serialPort.BaudRate = 115200;
                serialPort.Parity = Parity.None;
                serialPort.StopBits = StopBits.One;
                serialPort.DataBits = 8;
                serialPort.Handshake = Handshake.None;
                serialPort.Open();
                state = 2;
            }
            catch
            {
                // Any failure, such as a missing or busy port, returns false with no message and
                // leaves state at 0.
                return false;
            }
            return true;
        }
        /// <summary>
        /// 关闭连接
        /// </summary>
        public void CloseCon()
        {
            // With state 0 this does nothing, so it can be called before any link exists.
            if (state == 1)
            {
                clientSock.Close();
                state = 0;
            }
            else if (state == 2)
            {
                serialPort.Close();
                state = 0;
            }

        }
        /// <summary>
        /// 关闭串口
        /// </summary>
        public void CloseCom()
        {
            serialPort.Close();
            state = 0;
        }
        /// <summary>
        /// 断开TCP
        /// </summary>
        public void DisConTCP()
        {
            clientSock.Close();
            state = 0;
        }
        /// <summary>
        /// 发送数据
        /// </summary>
        /// <param name="buffer"></param>
        public void WriteData(byte[] buffer)
        {
            try
            {
                if (state == 1)
                {
                    // With state 0 nothing is sent and no error is raised.
                    clientSock.Send(buffer);
                }
                else if (state == 2)
                {
                    serialPort.Write(buffer, 0, buffer.Length);
                }
            }
            catch
            {
                // Any send failure closes the link, so the ReadData that follows returns null.
                CloseCon();
            }

        }

        /// <summary>
        /// 读取数据
        /// </summary>
        public byte[] ReadData()
        {
            if (state == 1)
            {
                // 数据接收  
                byte[] buffer = new byte[1024 * 1020];
                // Receive blocks until bytes arrive and returns what one call delivers, up to the
                // 1,044,480-byte buffer. A reply split across segments comes back partial and
                // fails the checksum, and a closed peer yields an empty array.
                int length = clientSock.Receive(buffer);
                buffer = buffer.Take(length).ToArray();
                return buffer;

            }
            else if (state == 2)
            {
                // Reads only the bytes already buffered, possibly none, which is why callers sleep
                // before reading; an empty array then fails CheckRcv.
                byte[] rcvBytes = new byte[serialPort.BytesToRead];
                serialPort.Read(rcvBytes, 0, rcvBytes.Length);
                // Drops any bytes still waiting to be sent on the port.
                serialPort.DiscardOutBuffer();
                return rcvBytes;

            }
            else
                return null;

        }
    }
}
