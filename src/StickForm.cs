/*
 * Settings from App.config are applied by reflection. Any public field of ssSetting or public
 * static field of Packet whose name matches a key is set from its text. Enums are parsed by name,
 * other ssSetting fields are converted with the invariant culture, and Packet's static fields take
 * comma-separated doubles. A background thread keeps adding packets read from mySS to the shared
 * buf while the plot window is not disposed. After Application.Run returns, the stick is stopped
 * and disconnected.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using SensorStick_Gui;

namespace SensorStick
{
    // The start of the program: reads the settings (App.config), connects to the stick,
    // configures and starts it, fills buf from a background thread and shows the plots.
    public static class StickForm
    {
        public static uint duration;
        public static circulArray<Packet> buf;
        public static ssPCcom mySS;

        [STAThread]
        public static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            NameValueCollection settings = ConfigurationManager.AppSettings;
            // A first command-line argument takes precedence over the port in the settings.
            string port = args.Length > 0 ? args[0] : settings["port"];
            int displaySec = Convert.ToInt32(settings["displaySec"]);
            ssSetting ss = new ssSetting();
            foreach (FieldInfo f in typeof(ssSetting).GetFields())
                if (settings[f.Name] != null)
                    f.SetValue(ss, f.FieldType.IsEnum ? Enum.Parse(f.FieldType, settings[f.Name])
                        : Convert.ChangeType(settings[f.Name], f.FieldType, CultureInfo.InvariantCulture));
            foreach (FieldInfo f in typeof(Packet).GetFields(BindingFlags.Public | BindingFlags.Static))
                if (settings[f.Name] != null)
                    f.SetValue(null, settings[f.Name].Split(',').Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray());
            duration = ss.duration;

            // The buffer covers displaySec seconds at the fastest rate, for example rates up to
            // 100 and displaySec 10 give n = 1000. The same n also caps each read.
            int n = new int[] { ss.accRate, ss.photoRate, ss.pressureRate, ss.compassRate, ss.temperatureRate, ss.humidityRate }.Max() * displaySec;
            buf = new circulArray<Packet>(n);
            mySS = new ssPCcom(port, ss, n);
            // On failure Main returns before any command is sent or any thread or window is
            // created.
            if (!mySS.connect())
            {
                MessageBox.Show("Cannot open the serial port " + port, "Sensor Stick");
                return;
            }
            // Order matters: bytes already waiting on the port are dropped before the settings and
            // start commands go out.
            mySS.clearbuf();
            mySS.config();
            mySS.start();
            timeSeriesPlot plot = new timeSeriesPlot(displaySec, ss);
            Thread reader = new Thread(() =>
            {
                int nPacket = 0;
                while (!plot.IsDisposed)
                {
                    // read sets nPacket, and only that many leading entries of packets are valid,
                    // so add copies just those.
                    Packet[] packets = mySS.read(n, ref nPacket);
                    if (nPacket > 0)
                        buf.add(packets, nPacket);
                }
            });
            // As a background thread it cannot keep the process alive once Main returns.
            reader.IsBackground = true;
            reader.Start();

            Application.Run(plot);
            mySS.stop();
            mySS.disconnect();
        }
    }
}
