/*
 * Holds the single link to the reader, a TCP socket or a serial port, in static fields, so every
 * ReaderUtil instance uses the same connection. state records which link is open (0 none, 1 TCP, 2
 * serial), and WriteData, ReadData and CloseCon choose the transport from it. ConnectTcp and
 * ConCom first close any open link and set state only once opening succeeds. After a failed write
 * the link is closed, and ReadData returns null until the next connect.
 */
using System;
using System.Linq;
using System.Net.Sockets;
using System.Net;
using System.IO.Ports;

namespace OR2101API
{
    public class ReaderUtil
    {
        private static Socket clientSock;
        private static SerialPort serialPort = new SerialPort();
        private static readonly object syncRoot = new object();
        private static ReaderUtil instance;
        //连接类型0为没有连接 1为TCP连接 2为串口连接
        private static int state = 0;

        /// <summary>
        /// 获取连接器实例，如果为空则创建
        /// </summary>
        /// <returns></returns>
        public static ReaderUtil GetInstance()
        {
            if (instance == null)
            {
                // 上锁是为了防止Singleton被多线程重复实例化  
                lock (syncRoot)
                {
                    // 再次判断instance是因为当前方法中的if可能被多线程执行了,线程已通过第一次判断，停在了锁外头  
                    if (instance == null)
                    {
                        instance = new ReaderUtil();
                    }
                }
            }
            return instance;
        }


        /// <summary>
        /// 建立TCP连接
        /// </summary>
        /// <param name="ip">ip</param>
        /// <param name="port">端口</param>
        /// <param name="exMsg">返回异常信息</param>
        /// <returns>true/false</returns>
        public bool ConnectTcp(string ip, int port, out string exMsg)
        {
            // Closing first means a new connection replaces any open TCP or serial link.
            CloseCon();
            clientSock = new Socket(AddressFamily.InterNetwork, SocketType.Stream,
                ProtocolType.Tcp);
            try
            {
                IPEndPoint point = new IPEndPoint(IPAddress.Parse(ip), port);
                clientSock.Connect(point);
                // state is set only after Connect succeeds, so a failed attempt leaves state at 0.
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
        /// 建立COM连接
        /// </summary>
        /// <param name="com">串口名</param>
        /// <param name="port">未使用</param>
        /// <returns>true/false</returns>
        public bool ConCom(string com, int port)
        {
            CloseCon();
            try
            {
                // The field is replaced even if Open then fails. In that case state stays 0, so
                // the unopened port is never used for reads or writes.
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
                return false;
            }
            return true;
        }

        /// <summary>
        /// 关闭已建立的连接
        /// </summary>
        public void CloseCon()
        {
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
        /// 关闭串口连接
        /// </summary>
        public void CloseCom()
        {
            serialPort.Close();
            state = 0;
        }

        /// <summary>
        /// 释放socket
        /// </summary>
        public void DisConTCP()
        {
            // clientSock is null until the first ConnectTcp, so calling this before any TCP
            // attempt throws NullReferenceException.
            clientSock.Close();
            state = 0;
        }

        /// <summary>
        /// 发送数据
        /// </summary>
        /// <param name="buffer">数据</param>
        public void WriteData(byte[] buffer)
        {
            try
            {
                if (state == 1)
                {
                    clientSock.Send(buffer);
                }
                else if (state == 2)
                {
                    serialPort.Write(buffer, 0, buffer.Length);
                }
            }
            catch
            {
                // A failed send closes the link and resets state to 0, so the following ReadData
                // returns null.
                CloseCon();
            }

        }

        /// <summary>
        /// 读取数据
        /// </summary>
        /// <returns></returns>
        public byte[] ReadData()
        {
            if (state == 1)
            {
                // 接收缓冲区，约1MB
                byte[] data = new byte[1044480];
                // Receive blocks until data arrives and returns the bytes from this one call, and
                // the array is trimmed to that count.
                int bytenum = clientSock.Receive(data);
                data = data.Take(bytenum).ToArray();
                return data;
            }
            else if (state == 2)
            {
                // Only bytes already buffered are read, so an early call returns an empty array
                // rather than null.
                byte[] data = new byte[serialPort.BytesToRead];
                serialPort.Read(data, 0, data.Length);
                return data;
            }
            return null;

        }
    }
}
