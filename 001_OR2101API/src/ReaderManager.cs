/*
 * Gives callers one reader connection over TCP or serial, power get/set, and a background
 * inventory loop. StartInventory sets loopFlag and starts Reader on a background thread. Reader
 * clears the reader's tag buffer, then repeatedly sends the inventory command, requests as many
 * tag records as the reply reports, turns each record into a hex EPC and raises InventoryTag,
 * sleeping 50 ms per pass until StopInventory clears the flag. All device traffic goes through
 * ReaderAPI and ReaderUtil's static link state, so a connection must be open before these calls
 * return data.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace OR2101API
{
    public class ReaderManager
    {
        /// <summary>
        /// Connections are opened through this instance while ReaderAPI uses
        /// ReaderUtil.GetInstance(). Both reach the same link because ReaderUtil keeps its socket,
        /// port and state in static fields.
        /// </summary>
        private ReaderUtil readerUtil = new ReaderUtil();

        private static readonly object syncRoot = new object();
        private static ReaderUtil instance;

        public delegate void InventoryTagEventHandler(TagInfo tag);
        public event InventoryTagEventHandler InventoryTag;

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
        /// <param name="ip"></param>
        /// <param name="port"></param>
        /// <param name="str"></param>
        /// <returns></returns>
        public bool ConTCP(string ip, int port, out string str)
        {
            if (readerUtil.ConnectTcp(ip, port, out str))
            {
                str = null;
                return true;
            }
            return false;

        }

        /// <summary>
        /// 释放TCP连接
        /// </summary>
        public void DicConTCP()
        {
            readerUtil.DisConTCP();
        }

        /// <summary>
        /// 关闭已建立的连接
        /// </summary>
        public void CloseCon()
        {
            readerUtil.CloseCon();
        }

        /// <summary>
        /// 建立串口连接
        /// </summary>
        /// <param name="com"></param>
        /// <param name="nBaudrate"></param>
        /// <returns></returns>
        public bool ConCom(string com, int nBaudrate)
        {
            if (readerUtil.ConCom(com, nBaudrate))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 关闭串口连接
        /// </summary>
        public void CloseCom()
        {
            readerUtil.CloseCom();
        }

        /// <summary>
        /// 开始读取标签数据
        /// </summary>
        public void StartInventory()
        {
            // A second call while inventory runs starts no second loop on the same link.
            if (loopFlag)
            {
                return;
            }
            loopFlag = true;
            // A background thread lets the process exit while the loop is still running.
            new Thread(Reader) { IsBackground = true }.Start();
        }

        /// <summary>
        /// 停止读取标签数据
        /// </summary>
        public void StopInventory()
        {
            if (loopFlag)
            {
                loopFlag = false;
            }
        }

        /// <summary>
        /// The field is volatile so the reader thread sees StopInventory's write. The loop stops at
        /// the next check, after the current pass and its sleep.
        /// </summary>
        private volatile bool loopFlag;

        /// <summary>
        /// 不断读取标签数据
        /// </summary>
        private void Reader()
        {
            try
            {
                // The buffer-clearing command is sent once each time a reader thread starts,
                // including after a restart from the catch below.
                ReaderAPI.ClearIDBuffer();
                while (loopFlag)
                {
                    byte[] reply = ReaderAPI.Gen2MultiTagInventory();
                    if (reply != null &&
                        reply.Length > 5 &&
                        reply[3] == 0x00)
                    {
                        // The tag count is big-endian in reply bytes 4–5, so 0x01 0x2C gives 300.
                        int cnt = (reply[4] & 0xFF) << 8 | (reply[5] & 0xFF);
                        if (cnt != 0)
                        {
                            List<byte[]> lst = ReaderAPI.GetTagData(cnt);
                            if (lst != null)
                            {
                                foreach (byte[] taginfo in lst)
                                {
                                    if (taginfo == null ||
                                        taginfo.Length < 2 ||
                                        taginfo[0] < 1 ||
                                        taginfo[0] + 1 > taginfo.Length)
                                    {
                                        continue;
                                    }
                                    // A record with length byte L gives L-1 data bytes copied from
                                    // offset 2, skipping byte 1. For example, 05 xx 11 22 33 44
                                    // gives the EPC "11223344".
                                    byte[] trueData = new byte[taginfo[0] - 1];
                                    Buffer.BlockCopy(taginfo, 2, trueData, 0, trueData.Length);
                                    string strInfo = HFManage.ByteArrayToHexString(trueData);
                                    // Handlers run on the reader thread. An exception thrown by a
                                    // handler reaches the outer catch, which logs it and starts a
                                    // new loop if the flag is still set.
                                    if (InventoryTag != null)
                                    {
                                        TagInfo tag = new TagInfo();
                                        tag.EPC = strInfo;
                                        InventoryTag(tag);
                                    }

                                }
                            }
                        }
                    }

                    try
                    {
                        Thread.Sleep(50);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex);
                    }
                }
            }
            catch (Exception ex1)
            {
                Console.WriteLine(ex1);
                // After an exception, the loop starts again on a new thread if it has not been
                // stopped, so repeated failures do not make the stack deeper.
                if (loopFlag)
                {
                    new Thread(Reader) { IsBackground = true }.Start();
                }
            }
        }

        /// <summary>
        /// 获取功率
        /// </summary>
        /// <returns></returns>
        public byte[] GetPower()
        {
            return ReaderAPI.GetPower();
        }

        /// <summary>
        /// 设置功率
        /// </summary>
        /// <param name="power">功率数组，代表4个端口</param>
        /// <returns></returns>
        public byte[] SetPower(int[] power)
        {
            return ReaderAPI.SetPower(power);
        }
    }
}
