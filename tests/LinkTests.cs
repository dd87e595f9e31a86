/*
 * Plays the stick's side of a Link against ssPCcom and StickForm.Main. The tests check the exact
 * bytes of every command, how clearbuf and read treat incoming bytes, and that Main starts the
 * stick, fills StickForm.buf and sends stop after its window closes.
 */
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using SensorStick;
using Xunit;

namespace SensorStick_Gui.Tests
{
    public class LinkTests
    {
        /// <summary>
        /// The 5-byte start, stop and restart commands as they must appear on the line; PlotTests
        /// reuses start and stop.
        /// </summary>
        internal static readonly byte[] start = { 0xbb, 0x02, 0, 0x10, 0 }, stop = { 0xbb, 0x03, 0, 0x10, 0 }, restart = { 0xbb, 0x06, 0, 0x10, 0 };

        [Fact]
        public void CommandsGoOnTheLineExactlyAndClearbufDropsWhatWaits()
        {
            using (Link link = new Link())
            {
                ssSetting ss = new ssSetting();
                ss.accEnabled = true;
                ss.accRate = 100;
                ssPCcom com = new ssPCcom(link.Port, ss, 10);
                Assert.True(com.connect());

                com.config();
                com.start();
                com.stop();
                com.restart();
                // Commands arrive in call order: the 20-byte settings command, then the three
                // 5-byte commands back to back.
                Assert.Equal(ss.generateCommand(), link.Take(20));
                Assert.Equal(start.Concat(stop).Concat(restart), link.Take(15));

                // Packet 1 is already on the program's port when clearbuf runs and must be
                // dropped, so only packet 2, with timestamp 2, is read.
                link.Send(Bytes.Packet(1));
                com.clearbuf();
                link.Send(Bytes.Packet(2));
                int n = 0;
                Packet[] p = com.read(5, ref n);
                Assert.Equal(1, n);
                Assert.Equal(2UL, p[0].TimeStamp);
                com.disconnect();
            }
        }

        [Fact]
        public void ReadSkipsGarbageAndDropsAPacketWithAWrongChecksum()
        {
            using (Link link = new Link())
            {
                ssPCcom com = new ssPCcom(link.Port, new ssSetting(), 10);
                Assert.True(com.connect());
                // Incrementing byte 19, inside the fourth sensor word, breaks the checksum while
                // the header stays valid.
                byte[] bad = Bytes.Packet(200, 0, 0, 0, 7);
                bad[19]++;

                // The garbage ends in bb 10 followed by a third byte other than 22, so read has to
                // resynchronise on the next bb of a real packet.
                link.Send(new byte[] { 0x01, 0xbb, 0x10, 0x07 }, Bytes.Packet(100, 0, 0, 0, 5), bad, Bytes.Packet(300, 0, 0, 0, 9));
                int n = 0;
                Packet[] p = com.read(10, ref n);

                Assert.Equal(2, n);
                Assert.Equal(new ulong[] { 100, 300 }, new[] { p[0].TimeStamp, p[1].TimeStamp });
                Assert.Equal(new int[] { 5, 9 }, new int[] { p[0].PhotoOne, p[1].PhotoOne });

                // a packet split across two reads is kept, not lost
                byte[] split = Bytes.Packet(400);
                link.Send(split.Take(20).ToArray());
                com.read(10, ref n);
                // With 20 of 39 bytes in, read yields no packet but keeps the partial bytes for
                // the next call.
                Assert.Equal(0, n);
                link.Send(split.Skip(20).ToArray());
                p = com.read(10, ref n);
                Assert.Equal(1, n);
                Assert.Equal(400UL, p[0].TimeStamp);
                com.disconnect();
            }
        }

        [Fact]
        public void MainStartsTheStickFillsTheBufferAndStopsTheStickWhenTheWindowCloses()
        {
            using (Link link = new Link())
            {
                Thread main = new Thread(() => StickForm.Main(new[] { link.Port }));
                main.Start();

                byte[] config = link.Take(20);
                Assert.Equal(new byte[] { 0xbb, 0x00, 0x0f, 0x10 }, config.Take(4));
                // the shipped settings enable every sensor (bits 4-12)
                Assert.Equal(new byte[] { 0xf0, 0x1f }, config.Skip(5).Take(2));
                Assert.Equal(start, link.Take(5));
                link.Send(Bytes.Packet(42, 3));
                // Waits up to about five seconds for the reader thread to put the packet into buf
                // and for the window to open.
                for (int i = 0; i < 50 && (StickForm.buf.get(1)[0] == null || Application.OpenForms.Count == 0); i++)
                    Thread.Sleep(100);
                Assert.Equal(42UL, StickForm.buf.get(1)[0].TimeStamp);

                timeSeriesPlot window = (timeSeriesPlot)Application.OpenForms[0];
                // Close must run on the window's own thread, hence Invoke.
                window.Invoke(new MethodInvoker(window.Close));
                // running is also set to false, as PlotTests.Dispose does.
                window.running = false;
                Assert.Equal(stop, link.Take(5));
                // Main must return within five seconds of sending stop.
                Assert.True(main.Join(5000));
            }
        }
    }
}
