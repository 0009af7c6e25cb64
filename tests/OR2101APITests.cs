/*
 * Tests the OR2101API ReaderManager against a reader device that StandIn starts on a loopback TCP
 * port, or behind a socat pty pair for the serial test. Each test connects, sends commands and
 * checks what comes back: inventory events, power that is set and then read back, replies with a
 * bad checksum, a rejected short power array, and calls made after the link is closed. xUnit
 * builds a new instance for each test, so every test gets its own device and ReaderManager from
 * the fields.
 */
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using OR2101API;
using ReaderDevice;
using Xunit;

namespace Tests
{
    public class OR2101APITests
    {
        const string Tags = "E2000017221101441890ABCD:1,300833B2DDD9014000000000:2";
        readonly Device device = StandIn.Tcp("0A", Tags);
        readonly ReaderManager reader = new ReaderManager();

        [Fact]
        public void InventoryRaisesEachEpcOfTheField()
        {
            Assert.True(reader.ConTCP(StandIn.Host, device.Port, out _));
            ConcurrentDictionary<string, int> seen = new ConcurrentDictionary<string, int>();
            reader.InventoryTag += tag => seen.AddOrUpdate(tag.EPC, 1, (epc, n) => n + 1);
            reader.StartInventory();
            // WaitFor polls every 50 ms for about five seconds. Four reports in total are enough
            // to pass, so one tag alone can meet the count.
            Assert.True(StandIn.WaitFor(() => seen.Values.Sum() >= 4));
            reader.StopInventory();
            // Leaves time after StopInventory before the link is closed.
            Thread.Sleep(300);
            reader.CloseCon();
            // The keys are sorted so the check does not depend on which tag was reported first.
            Assert.Equal(new[] { "300833B2DDD9014000000000", "E2000017221101441890ABCD" }, seen.Keys.OrderBy(k => k));
        }

        [Fact]
        public void SetPowerIsReadBack()
        {
            Assert.True(reader.ConTCP(StandIn.Host, device.Port, out _));
            Assert.Equal(new byte[] { 0 }, reader.SetPower(new[] { 10, 20, 30, 33 }));
            Assert.Equal(new byte[] { 10, 20, 30, 33 }, reader.GetPower());
            reader.CloseCon();
        }

        [Fact]
        public void SetPowerReplyThatFailsItsChecksumIsNoSuccess()
        {
            Assert.True(reader.ConTCP(StandIn.Host, StandIn.BadChecksumPort(), out _));
            Assert.Null(reader.SetPower(new[] { 10, 20, 30, 33 }));
            reader.CloseCon();
        }

        [Fact]
        public void ShortPowerArrayFailsAndKeepsTheLink()
        {
            Assert.True(reader.ConTCP(StandIn.Host, device.Port, out _));
            // A two-value array gives null instead of a status. The four powers still read back as
            // 30, which shows the link still answers.
            Assert.Null(reader.SetPower(new[] { 10, 20 }));
            Assert.Equal(new byte[] { 30, 30, 30, 30 }, reader.GetPower());
            reader.CloseCon();
        }

        [Fact]
        public void ClosedLinksAnswerNothing()
        {
            // ClosedPort returns a port whose listener has already been stopped, so the connect
            // fails and error gets set.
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
            Assert.True(reader.ConCom(pair.ClientPath, 115200));
            Assert.Equal(new byte[] { 0 }, reader.SetPower(new[] { 5, 6, 7, 8 }));
            Assert.Equal(new byte[] { 5, 6, 7, 8 }, reader.GetPower());
            reader.CloseCom();
            Assert.Null(reader.GetPower());
        }
    }
}
