/*
 * Shows a timeSeriesPlot the way Main does, with StickForm.duration and StickForm.buf set
 * beforehand. The tests check what its worker plots, how a min/max pair and its update button act
 * on an axis, and that the status-bar start item sends stop and start over a Link. Test
 * parallelisation is disabled because the tests share StickForm's static fields and Packet's
 * static calibration arrays.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using NPlot;
using NPlot.Windows;
using SensorStick;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SensorStick_Gui.Tests
{
    public class PlotTests : IDisposable
    {
        timeSeriesPlot form;

        // The window as StickForm runs it: shown, its worker reading StickForm.buf.
        void Show(uint duration, int rate, params Packet[] packets)
        {
            ssSetting ss = new ssSetting();
            // Every sensor gets the same rate, so a buffer of 2 * rate holds two seconds of
            // packets.
            ss.accRate = ss.photoRate = ss.pressureRate = (ushort)rate;
            ss.compassRate = ss.temperatureRate = ss.humidityRate = (byte)rate;
            StickForm.duration = duration;
            StickForm.buf = new circulArray<Packet>(2 * rate);
            StickForm.buf.add(packets, packets.Length);
            form = new timeSeriesPlot(2, ss);
            form.Show();
        }

        T Find<T>(string name) where T : Control
        {
            // Searches nested controls as well and takes the first match; an index error follows
            // if none is found.
            return (T)form.Controls.Find(name, true)[0];
        }

        string Status
        {
            get { return ((StatusStrip)Find<Control>("statusStrip1")).Items["status"].Text; }
        }

        public void Dispose()
        {
            // running is set false before disposal, matching how LinkTests closes the window.
            form.running = false;
            form.Dispose();
        }

        [Fact]
        public void WorkerPutsBufferedPacketsOnAllSixPlotsUntilTheDurationEnds()
        {
            // Zero offsets and unit scales make the plotted acceleration and compass values equal
            // the raw words.
            Packet.accel0 = Packet.compass0 = new double[] { 0, 0, 0 };
            Packet.accelScale = Packet.compassScale = new double[] { 1, 1, 1 };
            // Eight packets 0.25 s apart, from 0.25 s to 2 s. Each channel carries i plus its own
            // offset (10 for light 1, 20 temperature, 30 humidity, 40 pressure, 50 compass X), so
            // every plot's values can be recognised.
            Packet[] packets = Enumerable.Range(1, 8).Select(i => new Packet(Bytes.Packet((ulong)i * 250000,
                (ushort)i, 1, 2, (ushort)(10 + i), 1, 1, 1, (ushort)(20 + i), (ushort)(30 + i), (ushort)(40 + i), (ushort)(50 + i), 1, 1))).ToArray();

            // Duration 1 s at 4 per second, so the status becomes stopped once the buffered
            // samples are plotted.
            Show(1, 4, packets);
            for (int i = 0; i < 50 && Status != "Status: stopped"; i++)
                Thread.Sleep(100);

            Assert.Equal("Status: stopped", Status);
            // every other sample of the last 2 s (4 per second) is plotted
            Assert.Equal(new double[] { 2, 4, 6, 8 }, Line("ax").OrdinateData);
            // The abscissa is in seconds: timestamps 500000 to 2000000 microseconds give 0.5 to 2.
            Assert.Equal(new double[] { 0.5, 1, 1.5, 2 }, Line("ax").AbscissaData);
            Assert.Equal(new short[] { 12, 14, 16, 18 }, Line("p1").OrdinateData);
            Assert.Equal(new short[] { 22, 24, 26, 28 }, Line("temp").OrdinateData);
            Assert.Equal(new short[] { 32, 34, 36, 38 }, Line("humid").OrdinateData);
            Assert.Equal(new short[] { 42, 44, 46, 48 }, Line("pres").OrdinateData);
            Assert.Equal(new double[] { 52, 54, 56, 58 }, Line("mx").OrdinateData);
            // The x axis ends at 2.1, 0.1 past the last plotted time.
            Assert.Equal(2.1, Find<PlotSurface2D>("accPlot").XAxis1.WorldMax, 6);
        }

        LinePlot Line(string name)
        {
            // The LinePlot fields are private, so they are read by name through reflection.
            return (LinePlot)typeof(timeSeriesPlot).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        [Fact]
        public void UpdateSetsTheRangeOrRejectsTextAndAMinAboveTheMax()
        {
            // A one-hour duration keeps the window running while the range boxes are tested.
            Show(3600, 4);
            Axis y = Find<PlotSurface2D>("accPlot").YAxis1;
            TextBox min = Find<TextBox>("accMin"), max = Find<TextBox>("accMax");

            min.Text = "10";
            max.Text = "500";
            Find<Button>("accUpdate").PerformClick();
            Assert.Equal("Status: running", Status);
            Assert.Equal(new double[] { 10, 500 }, new[] { y.WorldMin, y.WorldMax });

            // Non-numeric text and a min of 600 above the max of 500 are both rejected. The box
            // reverts to 10 and the axis keeps 10.
            foreach (string bad in new[] { "ten", "600" })
            {
                min.Text = bad;
                Find<Button>("accUpdate").PerformClick();
                Assert.Equal("Error: wrong input", Status);
                Assert.Equal("10", min.Text);
                Assert.Equal(10, y.WorldMin);
            }
        }

        [Fact]
        public void StartStopButtonPausesAndResumesTheStick()
        {
            using (Link link = new Link())
            {
                // The button acts on StickForm.mySS, so it is pointed at the Link before the
                // window is shown.
                StickForm.mySS = new ssPCcom(link.Port, new ssSetting(), 10);
                Assert.True(StickForm.mySS.connect());
                Show(3600, 4);
                // The item toggles: the first click pauses and sends stop, the second resumes and
                // sends start.
                ToolStripItem button = ((StatusStrip)Find<Control>("statusStrip1")).Items["start"];

                button.PerformClick();
                Assert.Equal(LinkTests.stop, link.Take(5));
                Assert.Equal("Status: paused", Status);
                button.PerformClick();
                Assert.Equal(LinkTests.start, link.Take(5));
                Assert.Equal("Status: running", Status);
                StickForm.mySS.disconnect();
            }
        }
    }
}
