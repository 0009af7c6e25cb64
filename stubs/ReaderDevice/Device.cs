// Stand-in for the RFID reader device, which cannot be had here. It answers the 0A frames of
// OR2101API and OR2127API, or the A5 frames of OR2127LIB, on a loopback TCP port or a serial path,
// with the tags in its field taken from its command line. It is not the reader's firmware.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace ReaderDevice
{
    public class Tag
    {
        public int Ant;
        public byte Rssi;
        /// <summary>RESERVE (kill and access password), EPC, TID, USER.</summary>
        public byte[][] Banks;
    }

    public class Device
    {
        const byte SUCCESS = 0x01, ERROR = 0x00;

        /// <summary>The loopback TCP port it listens on.</summary>
        public int Port;
        /// <summary>How many 0A restart commands (0x21) it has had.</summary>
        public int Restarts;

        readonly bool a5;
        readonly Dictionary<string, string> options = new Dictionary<string, string>();
        readonly List<Tag> field = new List<Tag>();
        readonly object sync = new object();

        // 0A state: four port powers, the twelve network bytes, the tag buffer, reader data.
        byte[] powers = { 30, 30, 30, 30 };
        byte[] network = { 127, 0, 0, 1, 255, 0, 0, 0, 127, 0, 0, 1 };
        readonly List<Tag> buffer = new List<Tag>();
        readonly Dictionary<int, byte[]> memory = new Dictionary<int, byte[]>();

        // A5 state: what each set command sent, by its command code, and whether an inventory runs.
        Dictionary<byte, byte[]> kept = Defaults();
        bool inventory;

        static void Main(string[] args)
        {
            Device device = Start(args);
            Console.WriteLine($"reader stand-in: {(device.a5 ? "A5" : "0A")} frames, {device.field.Count} tags, " +
                (device.options.ContainsKey("serial") ? "serial " + device.options["serial"] : "tcp port " + device.Port));
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Options: --frames 0A|A5, --tcp PORT (0 picks a free one) or --serial PATH,
        /// --tags EPC:ANT[:RSSI[:TID]],..., --password HEX, --version, --sn, --mac TEXT, --gpi N.
        /// </summary>
        public static Device Start(params string[] args)
        {
            Device device = new Device(args);
            if (device.options.TryGetValue("serial", out string path))
            {
                SerialPort port = new SerialPort(path, 115200);
                port.Open();
                Run(() => device.Serve(port.BaseStream));
                return device;
            }
            TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(device.Option("tcp", "0")));
            listener.Start();
            device.Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            Run(() =>
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    Run(() => device.Serve(client.GetStream()));
                }
            });
            return device;
        }

        Device(string[] args)
        {
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                options[args[i].TrimStart('-')] = args[i + 1];
            }
            a5 = Option("frames", "0A").ToUpper() == "A5";
            foreach (string spec in Option("tags", "").Split(',', StringSplitOptions.RemoveEmptyEntries))
            {
                string[] f = spec.Split(':');
                field.Add(new Tag
                {
                    Ant = int.Parse(f[1]),
                    Rssi = f.Length > 2 ? byte.Parse(f[2]) : (byte)0,
                    Banks = new[]
                    {
                        Convert.FromHexString("00000000" + Option("password", "00000000")),
                        Convert.FromHexString(f[0]),
                        Convert.FromHexString(f.Length > 3 ? f[3] : ""),
                        new byte[32]
                    }
                });
            }
        }

        string Option(string name, string value)
        {
            return options.GetValueOrDefault(name, value);
        }

        static void Run(Action action)
        {
            new Thread(() => action()) { IsBackground = true }.Start();
        }

        void Serve(Stream link)
        {
            try
            {
                if (a5)
                {
                    Run(() => Report(link));
                    ServeA5(link);
                }
                else
                {
                    Serve0A(link);
                }
            }
            catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException)
            {
            }
            finally
            {
                link.Dispose();
            }
        }

        static int ReadByte(Stream link)
        {
            int b = link.ReadByte();
            if (b < 0)
            {
                throw new EndOfStreamException();
            }
            return b;
        }

        static byte[] ReadExact(Stream link, int count)
        {
            byte[] data = new byte[count];
            link.ReadExactly(data, 0, count);
            return data;
        }

        static void Write(Stream link, byte[] frame)
        {
            lock (link)
            {
                link.Write(frame, 0, frame.Length);
            }
        }

        // 0A FF len cmd params checksum; the whole frame sums to 0 mod 256.
        void Serve0A(Stream link)
        {
            while (true)
            {
                if (ReadByte(link) != 0x0A || ReadByte(link) != 0xFF)
                {
                    continue;
                }
                int length = ReadByte(link);
                byte[] body = ReadExact(link, length);
                if (length < 2 || (0x0A + 0xFF + length + body.Sum(b => b)) % 256 != 0)
                {
                    continue;
                }
                byte[] answer;
                lock (sync)
                {
                    answer = Answer0A(body[0], body.Skip(1).Take(length - 2).ToArray());
                }
                if (answer != null)
                {
                    // Three header bytes, the status and its data, then the checksum.
                    byte[] reply = new byte[] { 0x0A, 0xFF, (byte)(answer.Length + 1) }.Concat(answer).Append((byte)0).ToArray();
                    reply[^1] = (byte)-reply.Sum(b => b);
                    Write(link, reply);
                }
            }
        }

        static byte[] Ok(params byte[] data)
        {
            return new byte[] { 0x00 }.Concat(data).ToArray();
        }

        /// <summary>The status byte and data of the reply, or null for none.</summary>
        byte[] Answer0A(byte cmd, byte[] p)
        {
            switch (cmd)
            {
                case 0x44:
                    buffer.Clear();
                    return Ok();
                case 0x80:
                    buffer.AddRange(field.Except(buffer).ToList());
                    return Ok((byte)(buffer.Count >> 8), (byte)buffer.Count);
                case 0x41:
                    int count = Math.Min(p[0] == 0 ? buffer.Count : p[0], buffer.Count);
                    List<byte> records = new List<byte> { 0x00, (byte)count };
                    foreach (Tag tag in buffer.Take(count))
                    {
                        records.Add((byte)(tag.Banks[1].Length + 1));
                        records.Add((byte)tag.Ant);
                        records.AddRange(tag.Banks[1]);
                    }
                    buffer.RemoveRange(0, count);
                    return records.ToArray();
                case 0x26:
                    return Ok(powers);
                case 0x25:
                    powers = p.Take(4).ToArray();
                    return Ok();
                case 0x2B:
                    return Ok(network);
                case 0x2C:
                    network = p.Take(12).ToArray();
                    return Ok();
                case 0x2F:
                    return Ok();
                case 0x21:
                    Restarts++;
                    buffer.Clear();
                    return null;
                case 0x89:
                    memory[p[4] << 8 | p[5]] = p.Skip(6).Take(2).ToArray();
                    return Ok();
                case 0x88:
                    return Ok(memory.GetValueOrDefault(p[4] << 8 | p[5], new byte[2]));
                default:
                    return new byte[] { 0x01 };
            }
        }

        // A5 len cmd payload checksum; the checksum is the low byte of len + cmd + payload.
        static byte[] FrameA5(byte cmd, byte[] payload)
        {
            byte[] frame = new byte[] { 0xA5, (byte)payload.Length, cmd }.Concat(payload).Append((byte)0).ToArray();
            frame[^1] = (byte)frame.Skip(1).Sum(b => b);
            return frame;
        }

        void ServeA5(Stream link)
        {
            while (true)
            {
                if (ReadByte(link) != 0xA5)
                {
                    continue;
                }
                int length = ReadByte(link);
                byte[] rest = ReadExact(link, length + 2);
                if ((byte)(length + rest.Take(length + 1).Sum(b => b)) != rest[^1])
                {
                    continue;
                }
                byte[] answer;
                lock (sync)
                {
                    answer = AnswerA5(rest[0], rest.Skip(1).Take(length).ToArray());
                }
                Write(link, FrameA5(rest[0], answer));
            }
        }

        static Dictionary<byte, byte[]> Defaults()
        {
            return new Dictionary<byte, byte[]>
            {
                [0x11] = new byte[] { 127, 0, 0, 1, 127, 0, 0, 1, 255, 0, 0, 0, 0x1F, 0x90 },
                [0x13] = new byte[] { 3 },
                [0x15] = new byte[] { 0 },
                [0x17] = new byte[] { 0 },
                [0x21] = new byte[] { 20 },
                [0x23] = new byte[] { 0 },
                [0x25] = new byte[] { 1 },
                [0x31] = new byte[] { 0 },
                [0x41] = new byte[] { 1 },
                [0x43] = new byte[] { 0, 1, 0, 2, 12 },
                [0x45] = new byte[] { 0 },
                [0x47] = new byte[] { 0, 1, 0, 0, 0 },
                [0x49] = new byte[] { 1 },
                [0x51] = new byte[] { 0, 0, 0, 0, 0, 0, 0 },
            };
        }

        byte[] Text(string option, string value)
        {
            return new[] { SUCCESS }.Concat(Encoding.ASCII.GetBytes(Option(option, value))).ToArray();
        }

        /// <summary>The reply payload: SUCCESS or ERROR, then any data.</summary>
        byte[] AnswerA5(byte cmd, byte[] p)
        {
            switch (cmd)
            {
                case 0x01:
                    return new[] { SUCCESS };
                case 0x02:
                    kept = Defaults();
                    return new[] { SUCCESS };
                case 0x03:
                    return Text("version", "V1.0.0");
                case 0x04:
                    return Text("sn", "0000000001");
                case 0x05:
                    return Text("mac", "00-00-00-00-00-01");
                case 0x18:
                    return new[] { SUCCESS, byte.Parse(Option("gpi", "0")) };
                case 0x53:
                case 0x54:
                    inventory = cmd == 0x53;
                    return new[] { SUCCESS };
                case 0x56:
                case 0x57:
                case 0x58:
                case 0x59:
                    return TagAccess(cmd, p);
                case 0x5A:
                    return new[] { SUCCESS };
            }
            if (kept.ContainsKey(cmd))
            {
                kept[cmd] = p;
                return new[] { SUCCESS };
            }
            if (kept.TryGetValue((byte)(cmd - 1), out byte[] value))
            {
                return new[] { SUCCESS }.Concat(value).ToArray();
            }
            return new[] { ERROR };
        }

        // Read, write, lock or kill the first tag in the field: access password, then for read and
        // write the bank, start and length in bytes, and the data to write.
        byte[] TagAccess(byte cmd, byte[] p)
        {
            Tag tag = field.FirstOrDefault();
            if (tag == null || p.Length < 5 || !p.Take(4).SequenceEqual(tag.Banks[0].Skip(4)))
            {
                return new[] { ERROR };
            }
            if (cmd == 0x58)
            {
                return new[] { SUCCESS };
            }
            if (cmd == 0x59)
            {
                field.Remove(tag);
                return new[] { SUCCESS };
            }
            if (p.Length < 7 || p[4] > 3 || p[5] + p[6] > tag.Banks[p[4]].Length)
            {
                return new[] { ERROR };
            }
            byte[] bank = tag.Banks[p[4]];
            if (cmd == 0x56)
            {
                return new[] { SUCCESS }.Concat(bank.Skip(p[5]).Take(p[6])).ToArray();
            }
            if (p.Length < 7 + p[6])
            {
                return new[] { ERROR };
            }
            Array.Copy(p, 7, bank, p[5], p[6]);
            return new[] { SUCCESS };
        }

        // Tag reports while an inventory runs or the work mode is 1 or 2: ANT, RSSI, PC, EPC, then
        // TID and USER as the kept inventory area asks, each after its own length byte.
        void Report(Stream link)
        {
            while (link.CanWrite)
            {
                Thread.Sleep(100);
                List<byte[]> reports = new List<byte[]>();
                lock (sync)
                {
                    byte[] area = kept[0x51];
                    if (inventory || kept[0x31][0] == 1 || kept[0x31][0] == 2)
                    {
                        foreach (Tag tag in field)
                        {
                            List<byte> report = new List<byte> { (byte)tag.Ant, tag.Rssi, (byte)(tag.Banks[1].Length / 2 << 3), 0 };
                            report.AddRange(tag.Banks[1]);
                            if (area[1] == 1 || area[1] == 2)
                            {
                                report.Add((byte)tag.Banks[2].Length);
                                report.AddRange(tag.Banks[2]);
                            }
                            if (area[1] == 2)
                            {
                                byte[] user = tag.Banks[3].Skip(area[3]).Take(area[4]).ToArray();
                                report.Add((byte)user.Length);
                                report.AddRange(user);
                            }
                            reports.Add(report.ToArray());
                        }
                    }
                }
                try
                {
                    reports.ForEach(report => Write(link, FrameA5(0x4B, report)));
                }
                catch (Exception)
                {
                    return;
                }
            }
        }
    }
}
