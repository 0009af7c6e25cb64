/*
 * Runs the OR2101 checks again, this time against the OR2127API ReaderManager. It adds network
 * settings, reader data that is written and read back, and ReSet. Each test connects over TCP to
 * its own device, or over a socat pty pair, and checks the byte arrays the library returns, where
 * { 0 } marks success and null marks failure. Most tests end with CloseCon; the ReSet test relies
 * on the reader closing the link itself.
 */
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using OR2127API;
using ReaderDevice;
using Xunit;

namespace Tests
{
    public class OR2127APITests
    {
        const string Tags = "E2000017221101441890ABCD:1,300833B2DDD9014000000000:3";
        readonly Device device = StandIn.Tcp("0A", Tags);
        readonly ReaderManager reader = new ReaderManager();

        [Fact]
        public void InventoryRaisesEachEpcWithItsAntenna()
        {
            Assert.True(reader.ConTCP(StandIn.Host, device.Port, out _));
            ConcurrentDictionary<string, int> seen = new ConcurrentDictionary<string, int>();
            // Keeps the last antenna seen for each EPC. The numbers after the colons in Tags, 1
            // and 3, must come back as AntId.
            reader.InventoryTag += tag => seen[tag.EPC] = tag.AntId;
            reader.StartInventory();
            // The wait ends once both EPCs have been seen, whatever the number of reports.
            Assert.True(StandIn.WaitFor(() => seen.Count == 2));
            reader.StopInventory();
            Thread.Sleep(300);
            reader.CloseCon();
            Assert.Equal(1, seen["E2000017221101441890ABCD"]);
            Assert.Equal(3, seen["300833B2DDD9014000000000"]);
        }

        [Fact]
        public void PowerAndNetworkSettingsAreReadBack()
        {
            Assert.True(reader.ConTCP(StandIn.Host, device.Port, out _));
            Assert.Equal(new byte[] { 0 }, reader.SetPower(new[] { 10, 20, 30, 33 }));
            Assert.Equal(new byte[] { 10, 20, 30, 33 }, reader.GetPower());
            // Twelve values in three groups of four bytes. GetIP must return all twelve unchanged,
            // as bytes.
            int[] network = { 127, 0, 0, 2, 255, 255, 255, 0, 127, 0, 0, 254 };
            Assert.Equal(new byte[] { 0 }, reader.SetIP(network));
            Assert.Equal(network.Select(b => (byte)b), reader.GetIP());
            reader.CloseCon();
        }

        [Fact]
        public void ShortPowerArrayFailsAndKeepsTheLink()
        {
            Assert.True(reader.ConTCP(StandIn.Host, device.Port, out _));
            Assert.Null(reader.SetPower(new[] { 10, 20 }));
            Assert.Equal(new byte[] { 30, 30, 30, 30 }, reader.GetPower());
            reader.CloseCon();
        }

        [Fact]
        public void WriteThenReadReaderData()
        {
            Assert.True(reader.ConTCP(StandIn.Host, device.Port, out _));
            Assert.Equal(new byte[] { 0 }, reader.Write(1, 2, new[] { 0x12, 0x34 }));
            // The first byte of Read's result is the status 0. The two bytes written with the same
            // leading arguments follow it.
            Assert.Equal(new byte[] { 0, 0x12, 0x34 }, reader.Read(1, 2, 2));
            reader.CloseCon();
        }

        [Fact]
        public void RepliesThatFailTheirChecksumAreNoSuccess()
        {
            Assert.True(reader.ConTCP(StandIn.Host, StandIn.BadChecksumPort(), out _));
            // Each of the four commands below returns null when the checksum of its reply fails,
            // instead of throwing.
            Assert.Null(reader.SetPower(new[] { 10, 20, 30, 33 }));
            Assert.Null(reader.GetIP());
            Assert.Null(reader.Write(1, 2, new[] { 0x12, 0x34 }));
            Assert.Null(reader.Read(1, 2, 2));
            reader.CloseCon();
        }

        [Fact]
        public void ReSetRestartsTheReaderAndClosesTheLink()
        {
            Assert.True(reader.ConTCP(StandIn.Host, device.Port, out _));
            // No CloseCon follows, because the restart ends the link. device.Restarts counts the
            // restarts, and GetPower then finds no link and returns null.
            reader.ReSet();
            Assert.True(StandIn.WaitFor(() => device.Restarts == 1));
            Assert.Null(reader.GetPower());
        }

        [Fact]
        public void ClosedLinksAnswerNothing()
        {
            Assert.False(reader.ConTCP(StandIn.Host, StandIn.ClosedPort(), out string error));
            Assert.NotNull(error);
            Assert.True(reader.ConTCP(StandIn.Host, device.Port, out _));
            reader.CloseCon();
            Assert.Null(reader.GetPower());
            Assert.True(reader.ConTCP(StandIn.Host, device.Port, out _));
            reader.DicConTCP();
            Assert.Null(reader.GetPower());
        }

        [Fact]
        public void SerialLinkOverPtyPair()
        {
            using PtyPair pair = new PtyPair("0A", Tags);
            // ConCom takes a device path and a baud rate. Unlike ConTCP, it returns only a bool
            // with no error text.
            Assert.True(reader.ConCom(pair.ClientPath, 115200));
            Assert.Equal(new byte[] { 0 }, reader.SetPower(new[] { 5, 6, 7, 8 }));
            Assert.Equal(new byte[] { 5, 6, 7, 8 }, reader.GetPower());
            reader.CloseCom();
            Assert.Null(reader.GetPower());
        }
    }
}
