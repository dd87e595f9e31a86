/*
 * Creates a pair of linked pseudo-terminals with socat in a fresh temporary directory. It waits up
 * to about five seconds for both links to appear, then opens the test's end at 128000 baud with a
 * 3-second read timeout. Take blocks until exactly n bytes have arrived, since one Read may return
 * fewer. Send writes its parts in order and then pauses. Dispose closes the port, kills socat and
 * deletes the directory.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Threading;

namespace SensorStick_Gui.Tests
{
    // A socat pty pair: Port is the program's end, Stick the test's, playing the Sensor Stick.
    sealed class Link : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        readonly Process socat;
        public readonly string Port;
        public readonly SerialPort Stick;

        public Link()
        {
            Directory.CreateDirectory(dir);
            Port = Path.Combine(dir, "gui");
            string stick = Path.Combine(dir, "stick");
            socat = Process.Start(new ProcessStartInfo("socat", "pty,raw,echo=0,link=" + stick + " pty,raw,echo=0,link=" + Port) { UseShellExecute = false });
            for (int i = 0; i < 50 && !(File.Exists(Port) && File.Exists(stick)); i++)
                Thread.Sleep(100);
            Stick = new SerialPort(stick, 128000);
            Stick.ReadTimeout = 3000;
            Stick.Open();
        }

        public byte[] Take(int n)
        {
            byte[] b = new byte[n];
            for (int got = 0; got < n; )
                got += Stick.Read(b, got, n - got);
            return b;
        }

        public void Send(params byte[][] parts)
        {
            foreach (byte[] part in parts)
                Stick.Write(part, 0, part.Length);
            // The pause gives the written bytes time to reach the program's end before the test
            // goes on.
            Thread.Sleep(300);
        }

        public void Dispose()
        {
            Stick.Close();
            socat.Kill();
            socat.WaitForExit();
            Directory.Delete(dir, true);
        }
    }
}
