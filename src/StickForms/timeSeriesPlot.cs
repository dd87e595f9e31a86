/*
 * Shows a live window of sensor readings in six NPlot charts: motion, four light channels,
 * magnetic field, temperature, humidity and pressure. Loading the form starts a background thread
 * running run. That thread repeatedly pulls packets from StickForm.buf, feeds them to add, asks
 * UpdateGUI for a redraw, then sleeps half a second. add writes every second nonzero reading of
 * each channel into fixed arrays, which CreateGraphs bound to the LinePlots once in the
 * constructor, so those arrays are shared between the worker thread and the painting code. Each
 * chart's Y range comes from a pair of text boxes, checked by updateMin and updateMax when that
 * chart's update button is clicked.
 */
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using SensorStick;
using NPlot;
using NPlot.Windows;
using System.Threading;

namespace SensorStick_Gui
{
    public partial class timeSeriesPlot : Form
    {
        /// <summary>
        /// Added past the last sample time when UpdateGraph sets each X axis maximum, so the newest
        /// point sits 0.1 inside the right edge rather than on it.
        /// </summary>
        const double dispoffset = .1;
        /// <summary>
        /// Scale applied to every packet TimeStamp; a stamp of 2,500,000 becomes 2.5 on the "Time
        /// (s)" axes.
        /// </summary>
        const double dt = 1e-6;

        /// <summary>
        /// Each channel pairs one time array with value arrays of the same length; add overwrites
        /// them in place and never reassigns them, so the bindings made in CreateGraphs stay valid.
        /// </summary>
        double[] ta, dax, day, daz;
        /// <summary>
        /// Light, temperature, humidity and pressure are stored as short, so add narrows the packet
        /// values with a cast.
        /// </summary>
        double[] tph; short[] dp1, dp2, dp3, dp4;
        double[] tm, dmx, dmy, dmz;
        double[] tt; short[] dtemp;
        double[] th; short[] dhumid;
        double[] tp; short[] dpres;
        /// <summary>
        /// Worker thread created in timeSeriesPlot_Load that executes run.
        /// </summary>
        Thread xfers;
        /// <summary>
        /// maxbufsize is the longest channel array, and run requests twice that many packets per
        /// pass; dispSec is the unhalved display span used to seed the time arrays.
        /// </summary>
        int maxbufsize, dispSec;
        /// <summary>
        /// run keeps looping while this is true and clears it itself when the duration runs out;
        /// being public lets other code end the loop early.
        /// </summary>
        public bool running;
        /// <summary>
        /// Set at the start of run; the elapsed time compared with StickForm.duration is measured
        /// from it.
        /// </summary>
        DateTime startTime;

        #region plots
        /// <summary>
        /// One toggle per channel, in add's order: motion, light, temperature, humidity, pressure,
        /// magnetic. Each flips on every qualifying reading, so only every second one is stored,
        /// and the phase carries over from one batch to the next.
        /// </summary>
        bool[] addthis = new bool[6];
        LinePlot ax = new LinePlot(),
            ay = new LinePlot(),
            az = new LinePlot(),
            p1 = new LinePlot(),
            p2 = new LinePlot(),
            p3 = new LinePlot(),
            p4 = new LinePlot(),
            mx = new LinePlot(), my = new LinePlot(), mz = new LinePlot(),
            temp = new LinePlot(),
            humid = new LinePlot(),
            pres = new LinePlot();
        #endregion
        /// <summary>
        /// Sizes each channel buffer as its sample rate times half of displaySec, using integer
        /// division. It seeds each time array with an evenly spaced window ending just before zero.
        /// Example: displaySec 10 and accRate 100 give 500 slots with times -10, -9.98 … -0.02.
        /// With displaySec 5 the half is 2, not 2.5.
        /// </summary>
        public timeSeriesPlot(int displaySec, ssSetting ss)
        {

            InitializeComponent();
            stopped = false;
            dispSec = displaySec;
            // Halving matches add keeping one reading in two: 500 kept samples at rate 100 cover
            // 1000 readings, the full ten seconds.
            displaySec /= 2;
            int length = ss.accRate * displaySec;
            maxbufsize = length;
            ta = new double[length];
            for (int i = 0; i < length; i++)
                ta[i] = (double)i * dispSec / length - dispSec;
            dax = new double[length];
            day = new double[length];
            daz = new double[length];
            length = ss.compassRate * displaySec;
            // Keeps the largest length seen so far; the same step follows every later rate.
            maxbufsize = maxbufsize >= length ? maxbufsize : length;
            tm = new double[length];
            for (int i = 0; i < length; i++)
                tm[i] = (double)i * dispSec / length - dispSec;
            dmx = new double[length];
            dmy = new double[length];
            dmz = new double[length];
            length = ss.photoRate * displaySec;
            maxbufsize = maxbufsize >= length ? maxbufsize : length;
            tph = new double[length];
            for (int i = 0; i < length; i++)
                tph[i] = (double)i * dispSec / length - dispSec;
            dp1 = new short[length];
            dp2 = new short[length];
            dp3 = new short[length];
            dp4 = new short[length];
            length = ss.temperatureRate * displaySec;
            maxbufsize = maxbufsize >= length ? maxbufsize : length;
            tt = new double[length];
            for (int i = 0; i < length; i++)
                tt[i] = (double)i * dispSec / length - dispSec;
            dtemp = new short[length];
            length = ss.pressureRate * displaySec;
            maxbufsize = maxbufsize >= length ? maxbufsize : length;
            tp = new double[length];
            for (int i = 0; i < length; i++)
                tp[i] = (double)i * dispSec / length - dispSec;
            dpres = new short[length];
            length = ss.humidityRate * displaySec;
            maxbufsize = maxbufsize >= length ? maxbufsize : length;
            th = new double[length];
            for (int i = 0; i < length; i++)
                th[i] = (double)i * dispSec / length - dispSec;
            dhumid = new short[length];
            CreateGraphs();
        }

        /// <summary>
        /// Lays out a two-by-three grid of plots, each a third of the form wide minus 15 and half
        /// its height minus 65, with 6 pixels between columns. Example: a 930-pixel-wide form gives
        /// plots 295 wide.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            int spacing = 6;
            accPlot.Height = (int)(Height / 2.0 - 65.0);
            accPlot.Width = (int)(Width / 3.0 - 15.0);
            photoPlot.Left = accPlot.Right + spacing;
            photoPlot.Height = accPlot.Height;
            photoPlot.Width = accPlot.Width;
            compassPlot.Left = photoPlot.Right + spacing;
            compassPlot.Height = photoPlot.Height;
            compassPlot.Width = photoPlot.Width;
            // The bottom row starts 30 pixels below the top row, which leaves room for the control
            // panels placed at accPlot.Bottom.
            tempPlot.Top = accPlot.Bottom + 30;
            tempPlot.Height = accPlot.Height;
            tempPlot.Width = accPlot.Width;
            humidPlot.Top = tempPlot.Top;
            humidPlot.Left = photoPlot.Left;
            humidPlot.Height = accPlot.Height;
            humidPlot.Width = accPlot.Width;
            presPlot.Top = tempPlot.Top;
            presPlot.Left = compassPlot.Left;
            presPlot.Height = accPlot.Height;
            presPlot.Width = accPlot.Width;
            panel5.Left = panel2.Left = accPlot.Right + spacing;
            panel6.Left = panel3.Left = photoPlot.Right + spacing;
            panel4.Top = panel5.Top = panel6.Top = accPlot.Bottom;
            base.OnResize(e);
        }

        /// <summary>
        /// Replaces each channel's contents with the readings from this batch, starting at index 0
        /// rather than appending. A channel counts as present in a packet only when its value is
        /// nonzero. Afterwards the unused tail of each array is filled with the last stored sample.
        /// </summary>
        public void add(Packet[] data)
        {
            // Motion and magnetic values are double, so presence is tested as a magnitude above
            // this tiny threshold; integer channels compare against zero.
            double eps = 1e-16;
            // Write positions, one per buffer, all restarting at zero on every call, so the newest
            // batch replaces the displayed one instead of scrolling it.
            int sizea = 0, sizem = 0, sizep = 0, sizet = 0,
                sizeh = 0, sizep2 = 0;
            int i = 0;
            try
            {
                for (; i < data.Length; i++)
                {
                    // accelerometer data
                    if (Math.Abs(data[i].MotionX) > eps)
                    {
                        // If addthis[0] is false on entry, the 1st, 3rd, 5th… qualifying packets
                        // only flip it, and the 2nd, 4th… are stored.
                        if (addthis[0])
                        {
                            ta[sizea] = data[i].TimeStamp * dt;
                            dax[sizea] = data[i].MotionX;
                            day[sizea] = data[i].MotionY;
                            // The post-increment comes after all three axes are written, so one
                            // index covers the whole X, Y, Z triple.
                            daz[sizea++] = data[i].MotionZ;
                        }
                        addthis[0] = !addthis[0];
                    }
                    // photo transistor
                    if (data[i].PhotoOne != 0)
                    {
                        if (addthis[1])
                        {
                            tph[sizep] = data[i].TimeStamp * dt;
                            // PhotoOne is cast to short like the other three light channels; the
                            // sensor values land in shorts whatever the packet type is.
                            dp1[sizep] = (short)data[i].PhotoOne;
                            dp2[sizep] = (short)data[i].PhotoTwo;
                            dp3[sizep] = (short)data[i].PhotoThree;
                            dp4[sizep++] = (short)data[i].PhotoFour;
                        }
                        addthis[1] = !addthis[1];
                    }

                    // temperature sensor
                    if (data[i].Temperature != 0)
                    {
                        if (addthis[2])
                        {
                            tt[sizet] = data[i].TimeStamp * dt;
                            dtemp[sizet++] = (short)data[i].Temperature;
                        }
                        addthis[2] = !addthis[2];
                    }
                    // humidity sensor
                    if (data[i].Humidity != 0)
                    {
                        if (addthis[3])
                        {
                            th[sizeh] = data[i].TimeStamp * dt;
                            dhumid[sizeh++] = (short)data[i].Humidity;
                        }
                        addthis[3] = !addthis[3];
                    }
                    // pressure sensor
                    if (data[i].Pressure != 0)
                    {
                        if (addthis[4])
                        {
                            tp[sizep2] = data[i].TimeStamp * dt;
                            dpres[sizep2++] = (short)data[i].Pressure;
                        }
                        addthis[4] = !addthis[4];
                    }
                    // magnetometer
                    if (Math.Abs(data[i].CompassX) > eps)
                    {
                        if (addthis[5])
                        {
                            tm[sizem] = data[i].TimeStamp * dt;
                            dmx[sizem] = data[i].CompassX;
                            dmy[sizem] = data[i].CompassY;
                            dmz[sizem++] = data[i].CompassZ;
                        }
                        addthis[5] = !addthis[5];
                    }
                }
            }
            catch { }
            // Repeats the last stored sample up to the array's end. This overwrites leftovers from
            // older batches, and the line ends flat at the newest point. Example: 300 of 500 slots
            // filled gives slots 300–499 copies of slot 299.
            while (sizea > 0 && sizea < dax.Length)
            {
                ta[sizea] = ta[sizea - 1];
                dax[sizea] = dax[sizea - 1];
                day[sizea] = day[sizea - 1];
                daz[sizea] = daz[sizea - 1];
                sizea++;
            }

            while (sizep > 0 && sizep < dp1.Length)
            {
                tph[sizep] = tph[sizep - 1];
                dp1[sizep] = dp1[sizep - 1];
                dp2[sizep] = dp2[sizep - 1];
                dp3[sizep] = dp3[sizep - 1];
                dp4[sizep] = dp4[sizep - 1];
                sizep++;
            }

            // A channel with no readings in this batch keeps size 0, so its loop does not run and
            // its buffers still show the previous batch.
            while (sizet > 0 && sizet < dtemp.Length)
            {
                tt[sizet] = tt[sizet - 1];
                dtemp[sizet] = dtemp[sizet - 1];
                sizet++;
            }

            while (sizeh > 0 && sizeh < dhumid.Length)
            {
                th[sizeh] = th[sizeh - 1];
                dhumid[sizeh] = dhumid[sizeh - 1];
                sizeh++;
            }

            while (sizep2 > 0 && sizep2 < dpres.Length)
            {
                tp[sizep2] = tp[sizep2 - 1];
                dpres[sizep2] = dpres[sizep2 - 1];
                sizep2++;
            }

            while (sizem > 0 && sizem < dmx.Length)
            {
                tm[sizem] = tm[sizem - 1];
                dmx[sizem] = dmx[sizem - 1];
                dmy[sizem] = dmy[sizem - 1];
                dmz[sizem] = dmz[sizem - 1];
                sizem++;
            }
        }

        /// <summary>
        /// Called from the worker thread; when off the UI thread it queues itself with BeginInvoke
        /// and returns at once, so UpdateGraph runs on the thread that owns the controls.
        /// </summary>
        private void UpdateGUI()
        {
            if (InvokeRequired)
            {
                this.BeginInvoke(new UpdateGUIDelegate(UpdateGUI));
                return;
            }

            UpdateGraph();
        }

        private delegate void UpdateGUIDelegate();

        /// <summary>
        /// Clears each chart, attaches its LinePlots to the shared arrays with their colours and
        /// titles, and sets Y limits from the text boxes. It then adds horizontal, vertical and
        /// axis drag interactions to all six charts.
        /// </summary>
        private void CreateGraphs()
        {
            //------accelometer----------
            accPlot.Clear();
            accPlot.Title = "accelerometer: X(blue), Y(red), Z(black)";

            ax.Color = Color.Blue;
            ax.OrdinateData = dax;
            ax.AbscissaData = ta;
            accPlot.Add(ax);

            ay.OrdinateData = day;
            ay.AbscissaData = ta;
            ay.Color = Color.Red;
            accPlot.Add(ay);

            az.OrdinateData = daz;
            az.AbscissaData = ta;
            az.Color = Color.Black;
            accPlot.Add(az);
            accPlot.YAxis1.WorldMin = Convert.ToDouble(accMin.Text);
            accPlot.YAxis1.WorldMax = Convert.ToDouble(accMax.Text);
            accPlot.XAxis1.Label = "Time (s)";
            accPlot.Refresh();

            //---------compass------------
            compassPlot.Clear();
            compassPlot.Title = "Compass (magnetic field): X(blue), Y(red), Z(black)";
            mx.OrdinateData = dmx;
            mx.AbscissaData = tm;
            mx.Color = Color.Blue;
            my.Color = Color.Red;
            mz.Color = Color.Black;
            compassPlot.Add(mx);
            my.OrdinateData = dmy;
            my.AbscissaData = tm;
            compassPlot.Add(my);
            mz.OrdinateData = dmz;
            mz.AbscissaData = tm;
            compassPlot.Add(mz);
            compassPlot.YAxis1.WorldMin = Convert.ToDouble(compassMin.Text);
            compassPlot.YAxis1.WorldMax = Convert.ToDouble(compassMax.Text);
            compassPlot.XAxis1.Label = "Time (s)";
            compassPlot.Refresh();

            //----------light---------------
            photoPlot.Clear();
            photoPlot.Title = "light intensity: 1(blue), 2(red), 3(black), 4(green)";
            p1.OrdinateData = dp1;
            p1.AbscissaData = tph;
            p1.Color = Color.Blue;
            p2.Color = Color.Red;
            p3.Color = Color.Black;
            p4.Color = Color.Green;
            photoPlot.Add(p1);
            p2.OrdinateData = dp2;
            p2.AbscissaData = tph;
            photoPlot.Add(p2);
            p3.OrdinateData = dp3;
            p3.AbscissaData = tph;
            photoPlot.Add(p3);
            p4.OrdinateData = dp4;
            p4.AbscissaData = tph;
            photoPlot.Add(p4);
            photoPlot.YAxis1.WorldMin = Convert.ToDouble(photoMin.Text);
            photoPlot.YAxis1.WorldMax = Convert.ToDouble(photoMax.Text);
            photoPlot.Refresh();
            photoPlot.XAxis1.Label = "Time (s)";

            //------------temperature------------

            tempPlot.Clear();
            tempPlot.Title = "temperature";
            temp.OrdinateData = dtemp;
            temp.AbscissaData = tt;
            tempPlot.Add(temp);
            tempPlot.Refresh();
            tempPlot.YAxis1.WorldMin = Convert.ToDouble(tempMin.Text);
            tempPlot.YAxis1.WorldMax = Convert.ToDouble(tempMax.Text);

            humidPlot.Clear();
            humidPlot.Title = "humidity";
            humid.OrdinateData = dhumid;
            humid.AbscissaData = th;
            humidPlot.Add(humid);
            humidPlot.YAxis1.WorldMin = Convert.ToDouble(humidMin.Text);
            humidPlot.YAxis1.WorldMax = Convert.ToDouble(humidMax.Text);
            humidPlot.Refresh();

            tempPlot.XAxis1.Label = "Time (s)";
            humidPlot.XAxis1.Label = "Time (s)";

            presPlot.Clear();
            presPlot.Title = "pressure";
            pres.OrdinateData = dpres;
            pres.AbscissaData = tp;
            presPlot.Add(pres);
            presPlot.YAxis1.WorldMin = Convert.ToDouble(presMin.Text);
            presPlot.YAxis1.WorldMax = Convert.ToDouble(presMax.Text);
            presPlot.Refresh();
            presPlot.XAxis1.Label = "Time (s)";

            // Each chart gets its own interaction objects; the three kinds are repeated for all
            // six surfaces.
            accPlot.AddInteraction(new NPlot.Windows.PlotSurface2D.Interactions.HorizontalDrag());
            accPlot.AddInteraction(new NPlot.Windows.PlotSurface2D.Interactions.VerticalDrag());
            accPlot.AddInteraction(new NPlot.Windows.PlotSurface2D.Interactions.AxisDrag(false));
            photoPlot.AddInteraction(new NPlot.Windows.PlotSurface2D.Interactions.HorizontalDrag());
            photoPlot.AddInteraction(new NPlot.Windows.PlotSurface2D.Interactions.VerticalDrag());
            photoPlot.AddInteraction(new NPlot.Windows.PlotSurface2D.Interactions.AxisDrag(false));
            compassPlot.AddInteraction(new NPlot.Windows.PlotSurface2D.Interactions.HorizontalDrag());
            compassPlot.AddInteraction(new NPlot.Windows.PlotSurface2D.Interactions.VerticalDrag());
            compassPlot.AddInteraction(new NPlot.Windows.PlotSurface2D.Interactions.AxisDrag(false));
            tempPlot.AddInteraction(new NPlot.Windows.PlotSurface2D.Interactions.HorizontalDrag());
            tempPlot.AddInteraction(new NPlot.Windows.PlotSurface2D.Interactions.VerticalDrag());
            tempPlot.AddInteraction(new NPlot.Windows.PlotSurface2D.Interactions.AxisDrag(false));
            humidPlot.AddInteraction(new NPlot.Windows.PlotSurface2D.Interactions.HorizontalDrag());
            humidPlot.AddInteraction(new NPlot.Windows.PlotSurface2D.Interactions.VerticalDrag());
            humidPlot.AddInteraction(new NPlot.Windows.PlotSurface2D.Interactions.AxisDrag(false));
            presPlot.AddInteraction(new NPlot.Windows.PlotSurface2D.Interactions.HorizontalDrag());
            presPlot.AddInteraction(new NPlot.Windows.PlotSurface2D.Interactions.VerticalDrag());
            presPlot.AddInteraction(new NPlot.Windows.PlotSurface2D.Interactions.AxisDrag(false));

        }

        /// <summary>
        /// Sets each chart's X range from its first stored time to its last plus dispoffset, then
        /// redraws. After padding, the last slot holds the newest time, so ta[0] = 12.0 and
        /// ta[last] = 21.98 give an axis from 12.0 to 22.08. Exceptions are written to the console
        /// instead of being raised.
        /// </summary>
        public void UpdateGraph()
        {
            try
            {
                accPlot.XAxis1.WorldMin = ta[0];
                accPlot.XAxis1.WorldMax = ta[ta.Length - 1] + dispoffset;
                accPlot.Refresh();

                compassPlot.XAxis1.WorldMin = tm[0];
                compassPlot.XAxis1.WorldMax = tm[tm.Length - 1] + dispoffset;
                compassPlot.Refresh();

                photoPlot.XAxis1.WorldMin = tph[0];
                photoPlot.XAxis1.WorldMax = tph[tph.Length - 1] + dispoffset;
                photoPlot.Refresh();

                tempPlot.XAxis1.WorldMin = tt[0];
                tempPlot.XAxis1.WorldMax = tt[tt.Length - 1] + dispoffset;
                tempPlot.Refresh();

                humidPlot.XAxis1.WorldMin = th[0];
                humidPlot.XAxis1.WorldMax = th[th.Length - 1] + dispoffset;
                humidPlot.Refresh();
                   
                presPlot.XAxis1.WorldMin = tp[0];
                presPlot.XAxis1.WorldMax = tp[tp.Length - 1] + dispoffset;
                presPlot.Refresh();
                

            }
            catch (Exception ex)
            {
                Console.Out.WriteLine("in updategraph: " + ex.Message);
            }
        }

        /// <summary>
        /// Body of the worker thread. It loops until StickForm.duration seconds have passed since
        /// startTime or running is cleared, fetching, adding and redrawing on each pass. The whole
        /// body sits in a try so a failure ends the thread with a console message.
        /// </summary>
        public void run()
        {
            Packet[] data;

            try
            {
                startTime = DateTime.Now;
                // wait for enough data to come for display
                Thread.Sleep(200); 
                // Elapsed time is computed from tick differences; it is recomputed only after each
                // active pass, at the bottom of the else branch.
                TimeSpan t = new TimeSpan(DateTime.Now.Ticks - startTime.Ticks);
                while ((t.TotalSeconds < StickForm.duration) && running)
                {
                    if (stopped)
                        Thread.Sleep(200);
                    else
                    {
                        // Asks for twice the largest buffer length, matching add keeping one
                        // reading in two.
                        data = StickForm.buf.get(maxbufsize * 2);
                        // add and UpdateGUI are wrapped separately, so a failure in one is logged
                        // while the other still runs and the loop goes on.
                        try
                        {
                            add(data);
                        }
                        catch (Exception ex)
                        {
                            Console.Out.WriteLine("timeseries data add: " + ex.Message);
                        }
                        try
                        {
                            UpdateGUI();
                        }
                        catch (Exception ex)
                        {
                            Console.Out.WriteLine("updategraph " + ex.Message);
                        }
                        // Half-second gap between passes sets the display refresh rate.
                        Thread.Sleep(500);
                        t = new TimeSpan(DateTime.Now.Ticks - startTime.Ticks);
                    }
                }
                // Reached when the time limit passes or running is cleared; marks the plot stopped
                // and sets the final axis ranges once more.
                running = false;
                SetStatus("stopped", false);
                UpdateGraph();
            }
            catch (Exception ex)
            {
                System.Console.Out.WriteLine("timeseriesPlot.run " + ex.Message);
            }
        }

        /// <summary>
        /// Shows the text with an "Error: " or "Status: " prefix, on a salmon background for errors
        /// and lime otherwise.
        /// </summary>
        private void SetStatus(string statusText, bool isError)
        {
            StringBuilder sb = new StringBuilder(statusText);
            if (isError)
            {
                // The final argument is a repeat count, so the prefix is inserted once.
                sb.Insert(0, "Error: ", 1);
                status.BackColor = System.Drawing.Color.LightSalmon;
            }
            else
            {
                sb.Insert(0, "Status: ", 1);
                status.BackColor = System.Drawing.Color.Lime;
            }

            status.Text = sb.ToString();
        }

        /// <summary>
        /// Parses the box and accepts it only if it does not exceed the chart's current Y maximum.
        /// On failure it shows an error, puts the current minimum back in the box and returns
        /// false.
        /// </summary>
        private bool updateMin(TextBox tb, PlotSurface2D p)
        { 
            double new_value;
            try
            {
                new_value = Convert.ToDouble(tb.Text);
                // Parsing a non-numeric string throws, which sends a value above the maximum into
                // the same catch as unreadable text. Example: with max 10, entering 12 is
                // rejected, while 10 is accepted.
                if (new_value > p.YAxis1.WorldMax)
                    Convert.ToDouble("a");
            }
            catch
            {
                SetStatus("wrong input", true);
                tb.Text = p.YAxis1.WorldMin.ToString();
                return false;
            }
            p.YAxis1.WorldMin = new_value;
            SetStatus("running",false);
            return true;
        }
        /// <summary>
        /// Mirror of updateMin: the new maximum must not fall below the chart's current minimum,
        /// and a rejected entry reverts the box to the current maximum.
        /// </summary>
        private bool updateMax(TextBox tb, PlotSurface2D p)
        {
            double new_value;
            try
            {
                new_value = Convert.ToDouble(tb.Text);
                if (new_value < p.YAxis1.WorldMin)
                    Convert.ToDouble("a");
            }
            catch
            {
                SetStatus("wrong input", true);
                tb.Text = p.YAxis1.WorldMax.ToString();
                return false;
            }
            p.YAxis1.WorldMax = new_value;
            SetStatus("running", false);
            return true;
        }

        /// <summary>
        /// The maximum is tried only if the minimum was accepted, and the minimum is checked
        /// against the old maximum. Moving 0..10 to 20..30 in one click fails at min 20 &gt; 10;
        /// setting max first, for example 5..30, then 20..30, works.
        /// </summary>
        private void accUpdate_Click(object sender, EventArgs e)
        {
            if (updateMin(accMin, accPlot))
                updateMax(accMax, accPlot);
            // Only this handler redraws at once; the other charts show new limits on the next
            // UpdateGraph pass.
            accPlot.Refresh();
        }

        private void photoUpdate_Click(object sender, EventArgs e)
        {
            if (updateMin(photoMin, photoPlot))
                updateMax(photoMax, photoPlot);
        }

        private void compassUpdate_Click(object sender, EventArgs e)
        {
            if (updateMin(compassMin, compassPlot))
                updateMax(compassMax, compassPlot);
        }

        private void tempUpdate_Click(object sender, EventArgs e)
        {
            if (updateMin(tempMin, tempPlot))
                updateMax(tempMax, tempPlot);
        }

        private void humidUpdate_Click(object sender, EventArgs e)
        {
            if (updateMin(humidMin, humidPlot))
                updateMax(humidMax, humidPlot);
        }

        private void presUpdate_Click(object sender, EventArgs e)
        {
            if (updateMin(presMin, presPlot))
                updateMax(presMax, presPlot);
        }

        /// <summary>
        /// Marks the plot running and starts run on a background thread, which the runtime does not
        /// wait for when the application exits.
        /// </summary>
        private void timeSeriesPlot_Load(object sender, EventArgs e)
        {
            running = true;
            xfers = new Thread(run);
            xfers.IsBackground = true;
            xfers.Start();
        }
        /// <summary>
        /// Checked by run on each pass; while true, run sleeps 200 ms without fetching data.
        /// </summary>
        bool stopped;
        /// <summary>
        /// The button's Tag holds its next action. "start" calls StickForm.mySS.start, swaps to the
        /// stop image and shows running. Otherwise it calls stop, restores the start image and
        /// shows paused.
        /// </summary>
        private void start_Click(object sender, EventArgs e)
        {
            if ((string)start.Tag == "start")
            {
                start.Tag = "stop";
                
                start.Image = Properties.Resources.stop;
                StickForm.mySS.start();
                SetStatus("running",false);
            }
            else
            {
                StickForm.mySS.stop();
                start.Tag = "start";
                start.Image = Properties.Resources.start;
                SetStatus("paused", false);
            }
            
        }
    }       


   }
