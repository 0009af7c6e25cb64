/*
 * Public entry point for a reader. It opens and closes a TCP or serial link, runs a background
 * inventory loop that raises InventoryTag for each tag read, and passes power, IP, reset and
 * memory calls on to ReaderAPI. The link opened through the readerUtil field is the one ReaderAPI
 * uses through ReaderUtil.GetInstance(), because ReaderUtil keeps its socket, port and state in
 * static fields. A link must be open before StartInventory or any command; with none open,
 * commands return null and the loop finds no tags. The loop runs until StopInventory clears
 * loopFlag.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace OR2127API
{
    public class ReaderManager
    {
        ReaderUtil readerUtil = new ReaderUtil();

        private static ReaderUtil instance;
        private static readonly object syncRoot = new object();

        /// <summary>
        /// 标签盘点事件
        /// </summary>
        /// <param name="tag"></param>
        public delegate void InventoryTagEventHandler(TagInfo tag);
        public event InventoryTagEventHandler InventoryTag;
        
        /// <summary>
        /// Creates its ReaderUtil on the first call under the lock. It is a separate object from
        /// the one ReaderUtil.GetInstance() returns, but both reach the same static link.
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
        /// 打开网口TCP
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="port"></param>
        /// <param name="str"></param>
        /// <returns></returns>
        public bool ConTCP(string ip, int port, out string str)
        {
            // str carries the exception message when the connect fails and is null on success.
            if (readerUtil.ConnectTcp(ip, port, out str))
            {
                str = null;
                return true;
            }
            return false;
        }
        public void DicConTCP()
        {
            readerUtil.DisConTCP();
        }
        /// <summary>
        /// 关闭连接
        /// </summary>
        public void CloseCon()
        {
            readerUtil.CloseCon();
        }
        /// <summary>
        /// 打开串口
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
        /// 关闭串口
        /// </summary>
        public void CloseCom()
        {
            readerUtil.CloseCom();
        }
        /// <summary>
        /// 开启盘点线程
        /// </summary>
        public void StartInventory()
        {
            // A second call while inventory runs starts no second loop on the same link.
            if (loopFlag)
            {
                return;
            }
            loopFlag = true;
            Thread thread = new Thread(Reader);
            thread.IsBackground = true;
            thread.Start();
        }
        /// <summary>
        /// 停止盘点线程
        /// </summary>
        public void StopInventory()
        {

            // Only clears the flag and returns without waiting. The thread finishes its current
            // pass, which can still raise InventoryTag, and exits at the next loop check.
            if (loopFlag)
            {
                loopFlag = false;
            }
        }
        /// <summary>
        /// volatile, so the inventory thread sees a change that StartInventory or StopInventory
        /// makes on another thread.
        /// </summary>
        private volatile bool loopFlag;
        /// <summary>
        /// 盘点线程
        /// </summary>
        private void Reader()
        {
            try
            {
                ReaderAPI.ClearIDBuffer(); //防止一启动就有重复的标签上来
                while (loopFlag)
                {
                    //多标签盘存
                    byte[] data =ReaderAPI.Gen2MultiTagInventory();

                    if (data != null && data.Length > 5 && data[3] == 0x00)
                    {
                        // The count is big-endian in offsets 4 and 5, so 0x01 and 0x02 give 258,
                        // though GetTagData then sends only its low byte, 2.
                        UInt16 tagCount = (UInt16)(((data[4] & 0xFF) << 8) | data[5]);
                        if (tagCount != 0)
                        {
                            List<byte[]> buffer = ReaderAPI.GetTagData(tagCount);
                            if (buffer != null)
                            {
                                foreach (byte[] record in buffer)
                                {
                                    // A record holds its length byte, the antenna at offset 1, and
                                    // then the EPC, which is len - 1 bytes long, so 03 01 AA BB
                                    // gives antenna 1 and EPC "AABB". A length byte of 0 makes the
                                    // array size negative, which throws into the outer catch.
                                    int recordLength = record[0];
                                    int AntId = record[1];
                                    byte[] EPCBuffer = new byte[recordLength - 1];
                                    System.Buffer.BlockCopy(record, 2, EPCBuffer, 0, EPCBuffer.Length);
                                    string EPC = HFManage.ByteArrayToHexString(EPCBuffer);
                                    // Handlers run on this background thread, not on the thread
                                    // that called StartInventory.
                                    if (InventoryTag != null)
                                    {
                                        TagInfo tagInfo = new TagInfo();
                                        tagInfo.EPC = EPC;
                                        tagInfo.AntId = AntId;
                                        InventoryTag(tagInfo);
                                    }

                                }
                            }

                        }

                        
                    }
                    try
                    {
                        // Thread.Sleep throws only if the thread is interrupted, and the loop then
                        // logs the exception and goes on.
                        System.Threading.Thread.Sleep(50);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex);
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions such as a socket error from ReadData land here, and the new thread
                // begins again with ClearIDBuffer.
                Console.WriteLine(ex);
                // The loop starts again on a new thread, so repeated faults do not deepen the stack.
                if (loopFlag)
                {
                    new Thread(Reader) { IsBackground = true }.Start();
                }
            }
        }

        /// <summary>
        /// 功率获取
        /// </summary>
        /// <returns></returns>
        public byte[] GetPower()
        {
            // Returns the four power bytes from the reply, or null.
            return ReaderAPI.GetPower();
        }

        /// <summary>
        /// 功率设置
        /// </summary>
        /// <param name="power"></param>
        /// <returns></returns>
        public byte[] SetPower(int[] power)
        {
            return ReaderAPI.SetPower(power);
        }

        /// <summary>
        /// 获取IP
        /// </summary>
        /// <returns></returns>
        public byte[] GetIP()
        {
            return ReaderAPI.GetIP();
        }

        /// <summary>
        /// 设置IP
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        public byte[] SetIP(int[] address)
        {
            return ReaderAPI.SetIP(address);
        }

        /// <summary>
        /// reSet
        /// </summary>
        public void ReSet()
        {
            ReaderAPI.ReSet();
        }

        /// <summary>
        /// 读数据区
        /// </summary>
        /// <param name="add"></param>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <returns></returns>
        public byte[] Read(int add, int start,int end)
        {
            // Returns the status byte followed by the memory data, or null.
            return ReaderAPI.Read( add,start,end);
        }

        /// <summary>
        /// 写数据
        /// </summary>
        /// <param name="addr"></param>
        /// <param name="start"></param>
        /// <param name="value"></param>
        public byte[] Write(int addr, int start, int[] value)
        {
            return ReaderAPI.Write(addr, start, value);
        }

    }
}
