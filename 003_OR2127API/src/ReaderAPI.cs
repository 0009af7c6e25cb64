/*
 * Runs each reader command as one request and one reply over the link held in ReaderUtil. Each
 * call writes a frame from Cmd, waits 50 ms, and reads whatever has arrived. It then checks the
 * reply checksum with CheckRcv and copies out the part the caller needs. Replies follow the frame
 * layout of Cmd, with a status byte at offset 3 and any data from offset 4. When no link is open,
 * ReadData returns null at once. A missing reply or a failed checksum yields null in most methods;
 * Gen2MultiTagInventory and GetTagData differ, as noted there.
 */
using System;
using System.Collections.Generic;

namespace OR2127API
{
    class ReaderAPI
    {
        /// <summary>
        /// check
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private static bool CheckRcv(byte[] data)
        {
            if (data == null || data.Length < 3)
            {
                return false;
            }
            // Because this is a byte, the sum wraps modulo 256 as it grows, which gives the same
            // low byte as the int sum in Cmd.CheckSum.
            byte checksum = 0;
            for (int i = 0; i < data.Length - 1; i++)
            {
                checksum += data[i];
            }
            if (data[data.Length - 1] == (byte)(~checksum + 1))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 获取功率
        /// </summary>
        /// <returns></returns>
        public static byte[] GetPower()
        {
            ReaderUtil.GetInstance().WriteData(Cmd.GetRfPower());
            // On a serial link ReadData returns only the bytes already received, so this wait
            // gives the reply time to arrive; a reply still incomplete after it fails the checksum
            // and null is returned.
            System.Threading.Thread.Sleep(50);
            byte[] data = ReaderUtil.GetInstance().ReadData();
            if (data == null)
            {
                return null;
            }
            else
            {
                if (CheckRcv(data))
                {
                    byte[] cmdBuffer = new byte[4];
                    // Copies the four bytes at offsets 4 to 7 that follow the status byte; a reply
                    // that passes the checksum but is shorter than 8 bytes makes BlockCopy throw
                    // ArgumentException to the caller.
                    Buffer.BlockCopy(data, 4, cmdBuffer, 0, cmdBuffer.Length);
                    return cmdBuffer;
                }
                else
                {
                    return null;
                }

            }
        }
        /// <summary>
        /// 设置功率
        /// </summary>
        /// <param name="buffer"></param>
        /// <returns></returns>
        public static byte[] SetPower(int[] buffer)
        {
            byte[] frame = Cmd.SetRfPower(buffer);
            if (frame == null)
            {
                return null;
            }
            ReaderUtil.GetInstance().WriteData(frame);
            System.Threading.Thread.Sleep(50);
            byte[] data = ReaderUtil.GetInstance().ReadData();
            if (data == null)
            {
                return null;
            }
            else
            {
                // A failed checksum returns null, so it cannot be taken for a status byte of zero.
                byte[] buffer1 = new byte[1];
                if (CheckRcv(data))
                {
                    // Only the status byte at offset 3 is returned, and the caller reads its
                    // meaning.
                    System.Buffer.BlockCopy(data, 3, buffer1, 0, buffer1.Length);
                    return buffer1;
                }
                else
                {
                    return null;
                }

            }
        }
        /// <summary>
        /// 获取IP
        /// </summary>
        /// <returns></returns>
        public static byte[] GetIP()
        {
            ReaderUtil.GetInstance().WriteData(Cmd.GetIP());
            System.Threading.Thread.Sleep(50);
            byte[] data = ReaderUtil.GetInstance().ReadData();
            if (data == null)
            {
                return null;
            }
            else
            {
                // On a checksum failure null is returned, as GetPower does.
                byte[] cmdBuffer = new byte[12];
                if (CheckRcv(data))
                {
                    // Copies 12 bytes from offset 4, matching the 12 values SetIP sends; BlockCopy
                    // throws unless the reply holds at least 16 bytes.
                    System.Buffer.BlockCopy(data, 4, cmdBuffer, 0, cmdBuffer.Length);
                    return cmdBuffer;
                }
                else
                {
                    return null;
                }

            }
        }
        /// <summary>
        /// 设置IP
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        public static byte[] SetIP(int[] address)
        {
            // Cmd.SetIP throws before anything is sent if address has fewer than 12 values or
            // holds one outside 0 to 255.
            ReaderUtil.GetInstance().WriteData(Cmd.SetIP(address));
            System.Threading.Thread.Sleep(50);
            byte[] data =ReaderUtil.GetInstance().ReadData();
            if (data == null)
            {
                return null;
            }
            else
            {
                byte[] buffer1 = new byte[1];
                if (CheckRcv(data))
                {
                    System.Buffer.BlockCopy(data, 3, buffer1, 0, buffer1.Length);
                    return buffer1;
                }
                else
                {
                    return null;
                }

            }
        }
        /// <summary>
        /// 设置IP生效，重新启动
        /// </summary>
        /// <returns></returns>
        public static byte[] Update()
        {
            // Returns the reply's status byte as SetIP does, and leaves the link open on this
            // side.
            ReaderUtil.GetInstance().WriteData(Cmd.Update());
            System.Threading.Thread.Sleep(50);
            byte[] data = ReaderUtil.GetInstance().ReadData();

            if (data == null)
            {
                return null;
            }
            else
            {
                byte[] buffer1 = new byte[1];
                if (CheckRcv(data))
                {
                    System.Buffer.BlockCopy(data, 3, buffer1, 0, buffer1.Length);
                    return buffer1;
                }
                else
                {
                    return null;
                }

            }
        }
        /// <summary>
        /// ReSet
        /// 没有回执
        /// </summary>
        /// <returns></returns>
        public static void ReSet()
        {
            // No reply is read, and the link closes right after the write, which sets state to 0.
            // Every later command then sends nothing and gets null until ConnectTcp or ConCom runs
            // again.
            ReaderUtil.GetInstance().WriteData(Cmd.ReSet());
            ReaderUtil.GetInstance().CloseCon();
        }

        public static byte[] Read(int add, int start, int end)
        {
            ReaderUtil.GetInstance().WriteData(Cmd.Read( add, start,end));
            System.Threading.Thread.Sleep(50);
            byte[] data = ReaderUtil.GetInstance().ReadData();
            if (data == null)
            {
                return null ;
            }
            else
            {
                byte[] buffer1;
                if (CheckRcv(data))
                {
                    // The status byte at offset 3 is returned, followed by the memory contents.
                    buffer1 = new byte[data.Length - 4];
                    // For a 10-byte reply, 6 bytes are copied, offsets 3 to 8, leaving out the
                    // three header bytes and the checksum. A 3-byte reply that passes CheckRcv
                    // makes the array size negative, and the allocation throws.
                    System.Buffer.BlockCopy(data, 3, buffer1, 0, buffer1.Length);
                }
                else
                {
                    return null;
                }
                return buffer1;
                
            }
        }

        public static byte[] Write(int addr,int start, int[] value)
        {
            // Only the first two entries of value are sent.
            ReaderUtil.GetInstance().WriteData(Cmd.Write(addr,start, value));
            System.Threading.Thread.Sleep(50);
            byte[] data = ReaderUtil.GetInstance().ReadData();
            if (data == null)
            {
                return null;
            }
            else
            {
                byte[] buffer1 = new byte[1];
                if (CheckRcv(data))
                {
                    System.Buffer.BlockCopy(data, 3, buffer1, 0, buffer1.Length);
                }
                else
                {
                    return null;
                }
                return buffer1;
            }
        }

        /// <summary>
        /// Gen2标签盘存
        /// </summary>
        /// <returns></returns>
        public static byte[] Gen2MultiTagInventory()
        {
            ReaderUtil.GetInstance().WriteData(Cmd.Gen2MultiTagInventory());
            System.Threading.Thread.Sleep(50);
            byte[] buff = ReaderUtil.GetInstance().ReadData();
            if (buff == null)
            {
                return null;
            }
            else
            {
                // When the checksum fails, this array is returned as three zero bytes, and
                // ReaderManager.Reader ignores it because it needs more than 5 bytes.
                byte[] buffvalid = new byte[3];
                buffvalid[0] = 0x00;
                if (CheckRcv(buff))
                {
                    try
                    {
                        // The copied bytes are not used. On success the whole reply is returned,
                        // while a reply shorter than 6 bytes throws here, is logged and yields
                        // null.
                        System.Buffer.BlockCopy(buff, 3, buffvalid, 0, buffvalid.Length);
                    }
                    catch(Exception ex)
                    {
                        Console.WriteLine("Gen2MultiTagInventory {0}", ex.Message);
                        return null;
                    }
                    return buff;
                }
                else
                {
                    return buffvalid;
                }
            }
        }
        /// <summary>
        /// 停止多标签盘存
        /// </summary>
        /// <returns></returns>
        public byte Gen2MultiTagInventoryStop()
        {
            byte[] cmd = Cmd.Gen2MultiTagInventoryStop();
            return sendCmd(cmd);
        }

        private byte sendCmd(byte[] buffer)
        {
            return buffer[0];
        }

        /// <summary>
        /// 获取标签详情
        /// </summary>
        /// <param name="cnt"></param>
        /// <returns></returns>
        public static List<byte[]> GetTagData(int cnt)
        {
            List<byte[]> buffer = new List<byte[]>();
            // Cmd.GetTagData sends only the low byte of cnt.
            ReaderUtil.GetInstance().WriteData(Cmd.GetTagData(cnt));
            System.Threading.Thread.Sleep(50);
            byte[] data =ReaderUtil.GetInstance().ReadData();
            // No reply or one under 7 bytes gives null, while a failed checksum or a non-zero
            // status at offset 3 falls through to an empty list.
            if (data == null || data.Length < 7)
            {
                return null;
            }

            if (CheckRcv(data))
            {
                if (data[3] == 0x00)
                {
                    // This reply carries its record count in the single byte at offset 4, unlike
                    // the two-byte count in the inventory reply.
                    int tagCount = data[4];
                    if (tagCount < 1)
                    {
                        return buffer;
                    }
                    // The records run from offset 5 up to the checksum, which is left out, so a
                    // 12-byte reply gives 6 record bytes.
                    byte[] records = new byte[data.Length - 6];
                    System.Buffer.BlockCopy(data, 5, records, 0, records.Length);
                    int index = 0;
                    for (int i = 0; i < tagCount; i++)
                    {
                        try
                        {
                            // Each record starts with a length byte that counts the bytes after
                            // it. The bytes 03 01 AA BB 03 02 CC DD split into 03 01 AA BB and 03
                            // 02 CC DD, with index moving from 0 to 4 to 8.
                            int len = records[index];
                            byte[] record = new byte[len + 1];
                            System.Buffer.BlockCopy(records, index, record, 0, record.Length);
                            buffer.Add(record);
                            index += len + 1;
                        }
                        catch (System.Exception)
                        {
                            // When a record runs past the end, BlockCopy throws and index is not
                            // advanced. Every remaining iteration then fails the same way, so only
                            // the records before it are returned.
                            continue;
                        }

                    }
                }
            }
            return buffer;
        }

        /// <summary>
        /// 清除标签缓冲区
        /// </summary>
        /// <returns></returns>
        public static void ClearIDBuffer()
        {
            ReaderUtil.GetInstance().WriteData(Cmd.ClearIDBuffer());
            System.Threading.Thread.Sleep(50);
            // The reply is read and dropped so it does not show up in the next command's ReadData,
            // which takes whatever has arrived.
            ReaderUtil.GetInstance().ReadData();
        }
    }
}
