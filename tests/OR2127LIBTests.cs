/*
 * Tests the OR2127LIB ReaderManager, whose calls return a bool, int, string or entity with a
 * message out parameter rather than status byte arrays. The constructor subscribes the tags queue
 * to InventoryTag and connects over TCP before each test. Every test therefore starts connected
 * and ends with DisCon. The tests cover device info, failures while disconnected, one-value
 * settings, network, areas, port bits, reset, inventory and work-mode reports, tag memory access,
 * lock, kill and filter with the access password, and a serial link. The device speaks frames
 * headed by A5.
 */
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using OR2127LIB;
using OR2127LIB.Entity;
using ReaderDevice;
using Xunit;

namespace Tests
{
    public class OR2127LIBTests
    {
        // The first EPC and RSSI hold A5, the frame head, so frames must be cut by their length.
        const string Tags = "E2000017221101441890A5CD:1:165:E2801105200074CF,300833B2DDD9014000000000:2:60:E28011052000";
        /// <summary>
        /// The version, serial number and MAC options set what the info getters return. The --gpi
        /// option sets the input state that GetGPI reads.
        /// </summary>
        readonly Device device = StandIn.Tcp("A5", Tags, "--version", "V2.3", "--sn", "SN42", "--mac", "AA-BB-CC-DD-EE-FF", "--gpi", "2");
        readonly ReaderManager reader = new ReaderManager();
        /// <summary>
        /// Collects each TagInfo the library raises, in the order it arrives, for the inventory and
        /// work-mode tests to inspect.
        /// </summary>
        readonly ConcurrentQueue<TagInfo> tags = new ConcurrentQueue<TagInfo>();

        public OR2127LIBTests()
        {
            reader.InventoryTag += tags.Enqueue;
            Assert.True(reader.ConTcp(StandIn.Host, device.Port));
        }

        [Fact]
        public void DeviceInfoComesBackAsText()
        {
            Assert.True(reader.GetVersion(out string version));
            Assert.True(reader.GetSerialNumber(out string serial));
            Assert.True(reader.GetMAC(out string mac));
            Assert.Equal(new[] { "V2.3", "SN42", "AA-BB-CC-DD-EE-FF" }, new[] { version, serial, mac });
            reader.DisCon();
        }

        [Fact]
        public void NotConnectedCallsFailAndSayWhy()
        {
            reader.DisCon();
            Assert.False(reader.SetPower(10, out string msg));
            // The library's not-connected message, in Chinese, comes back through msg.
            Assert.Equal("读写器未连接", msg);
            Assert.Null(reader.GetIP(out _));
            Assert.False(reader.ConTcp(StandIn.Host, StandIn.ClosedPort()));
            // An empty port name fails with a non-empty reason instead of throwing.
            Assert.False(reader.ConSerialPort("", 115200, out string reason));
            Assert.NotEmpty(reason);
        }

        [Fact]
        public void OneValueSettingsAreReadBack()
        {
            Assert.True(reader.SetPower(17, out _));
            Assert.True(reader.SetFastID(1, out _));
            Assert.True(reader.SetFrequency(0x08, out _));
            Assert.True(reader.SetLedBuzzer(2, out _));
            Assert.True(reader.SetInterval(5, out _));
            Assert.True(reader.SetAlarm(7, out _));
            Assert.True(reader.SetMode(2, out _));
            // The getters are listed in the same order as the setters above, so each int must
            // equal the value set.
            int[] read = { reader.GetPower(out _), reader.GetFastID(out _), reader.GetFrequency(out _), reader.GetLedBuzzer(out _),
                reader.GetInterval(out _), reader.GetAlarm(out _), reader.GetMode(out _) };
            Assert.Equal(new[] { 17, 1, 0x08, 2, 5, 7, 2 }, read);
            reader.DisCon();
        }

        [Fact]
        public void NetworkSettingsAreReadBack()
        {
            IPEntity ip = new IPEntity { IP = "127.0.0.9", Gateway = "127.0.0.1", Mask = "255.255.0.0", Port = 4001 };
            Assert.True(reader.SetIP(ip, out _));
            IPEntity read = reader.GetIP(out _);
            Assert.Equal(new object[] { ip.IP, ip.Gateway, ip.Mask, ip.Port }, new object[] { read.IP, read.Gateway, read.Mask, read.Port });
            reader.DisCon();
        }

        [Fact]
        public void AreasAndFilterAreReadBack()
        {
            Assert.True(reader.SetReadArea(3, 4, 8, out _));
            // The bool given to SetIArea is not part of what GetIArea returns, while the true
            // given to SetDistinct comes back as 1.
            Assert.True(reader.SetIArea(true, 2, 6, 10, out _));
            Assert.True(reader.SetDistinct(true, 9, out _));
            Assert.Equal(new byte[] { 3, 4, 8 }, reader.GetReadArea(out _));
            Assert.Equal(new byte[] { 2, 6, 10 }, reader.GetIArea(out _));
            Assert.Equal(new byte[] { 1, 9 }, reader.GetDistinct(out _));
            reader.DisCon();
        }

        [Fact]
        public void PortBitsAreReadBack()
        {
            Assert.True(reader.SetGPIOMode(1, 0, 0, 1, out _));
            Assert.True(reader.SetOutPort(1, 0, 1, 1, out _));
            Assert.True(reader.SetGPO(1, 0, 1, 0, out _));
            Assert.Equal(new byte[] { 1, 0, 0, 1 }, reader.GetGPIOMode(out _));
            Assert.Equal(new byte[] { 1, 0, 1, 1 }, reader.GetOutPort(out _));
            // GetGPI reflects the --gpi option given to the device at construction, not the SetGPO
            // call above.
            Assert.Equal(new byte[] { 0, 1 }, reader.GetGPI(out _));
            reader.DisCon();
        }

        [Fact]
        public void FactoryResetForgetsSettings()
        {
            Assert.True(reader.SetPower(5, out _));
            // RestReader keeps the power at 5. ReFactory brings back the default of 20.
            Assert.True(reader.RestReader(out _));
            Assert.Equal(5, reader.GetPower(out _));
            Assert.True(reader.ReFactory(out _));
            Assert.Equal(20, reader.GetPower(out _));
            reader.DisCon();
        }

        [Fact]
        public void InventoryReportsTagsWithTheAreaAskedFor()
        {
            // Mode 0 at the start means the device reports tags only after Inventory is called.
            Assert.Equal(0, reader.GetMode(out _));
            Assert.True(reader.SetIArea(false, 2, 2, 4, out _));
            Assert.True(reader.Inventory(out _));
            Assert.True(StandIn.WaitFor(() => tags.Select(t => t.EPC).Distinct().Count() == 2));
            reader.StopInventory();
            Thread.Sleep(300);
            // After the stop and a 300 ms pause, the count must not grow over another 300 ms,
            // which shows the reports have ended.
            int count = tags.Count;
            Thread.Sleep(300);
            Assert.Equal(count, tags.Count);
            TagInfo tag = tags.First(t => t.EPC == "E2000017221101441890A5CD");
            // The EPC holding A5 arrives intact. Antenna, RSSI and TID come from the Tags entry,
            // and USER is present because of the area set above.
            Assert.Equal(new object[] { 1, 165, "E2801105200074CF", "00000000", 0 }, new object[] { tag.ANT, tag.RSSI, tag.TID, tag.USER, tag.MODE });
            reader.DisCon();
        }

        [Fact]
        public void WorkModeReportsWithoutInventory()
        {
            // Mode 1 makes the device report tags without Inventory, marked MODE 1 and with empty
            // TID and USER.
            Assert.True(reader.SetMode(1, out _));
            Assert.True(StandIn.WaitFor(() => tags.Any(t => t.EPC == "300833B2DDD9014000000000" && t.MODE == 1)));
            // Setting mode back to 0 stops the unprompted reports before the queue is read.
            Assert.True(reader.SetMode(0, out _));
            TagInfo tag = tags.First(t => t.EPC == "300833B2DDD9014000000000" && t.MODE == 1);
            Assert.Equal(new object[] { 2, 60, "", "", 1 }, new object[] { tag.ANT, tag.RSSI, tag.TID, tag.USER, tag.MODE });
            reader.DisCon();
        }

        [Fact]
        public void TagBanksAreWrittenAndReadWithTheAccessPassword()
        {
            Assert.True(reader.WriteTag("00000000", 3, 4, 2, "ABCD", out _));
            // The read spans offsets 2 to 5, so two zero bytes come before the AB CD written at
            // offset 4.
            Assert.Equal("0000ABCD", reader.ReadTag("00000000", 3, 2, 4, out _));
            // Bank 1 read from offset 0 for 12 gives the 24 hex digits of the first EPC.
            Assert.Equal("E2000017221101441890A5CD", reader.ReadTag("00000000", 1, 0, 12, out _));
            Assert.False(reader.WriteTag("12345678", 3, 4, 2, "0000", out _));
            // With a wrong password, the read returns an empty string, not null.
            Assert.Equal("", reader.ReadTag("12345678", 3, 4, 2, out _));
            reader.DisCon();
        }

        [Fact]
        public void LockKillAndFilterNeedTheAccessPassword()
        {
            Assert.False(reader.LockTag("12345678", 1, out _));
            Assert.False(reader.KillTag("12345678", 1, out _));
            Assert.True(reader.LockTag("00000000", 1, out _));
            // The filter string is 0020 followed by the second tag's EPC.
            Assert.True(reader.SetTagFilter("0020" + "300833B2DDD9014000000000", out _));
            Assert.True(reader.KillTag("00000000", 1, out _));
            Assert.True(reader.Inventory(out _));
            Assert.True(StandIn.WaitFor(() => tags.Count >= 2));
            reader.StopInventory();
            // Every report after the filter and kill carries only the filtered EPC.
            Assert.All(tags, t => Assert.Equal("300833B2DDD9014000000000", t.EPC));
            reader.DisCon();
        }

        [Fact]
        public void SerialLinkOverPtyPair()
        {
            using PtyPair pair = new PtyPair("A5", Tags);
            Assert.True(reader.ConSerialPort(pair.ClientPath, 115200, out string msg), msg);
            Assert.True(reader.GetVersion(out string version));
            // The pty device gets no --version option, so it answers V1.0.0 instead of V2.3.
            Assert.Equal("V1.0.0", version);
            reader.DisCon();
        }
    }
}
