// Stand-in for the Sensor Stick, the USB data logger the program drives: written from
// src/ssPCcom.cs (its commands) and Packet (its packets), not from any firmware. It opens
// its end of the serial link (a socat pty, with stubs/ptyserial.so preloaded) and takes the
// settings command (bb 00 0f 10) and the 5-byte start (02), stop (03) and restart (06)
// commands, printing each. While started it sends 39-byte packets at the fastest enabled
// rate; a sensor's fields are set only in the packets where it is sampled at its own rate,
// its values changing smoothly within 1-1023.
using System;
using System.IO.Ports;
using System.Threading;

class StandInStick
{
    static SerialPort port;
    static readonly object sync = new object();
    static ushort modeword;
    static uint duration;
    // acc, light 1-4, temperature, humidity, pressure, compass: enable bit and rate
    static readonly int[] bits = { 8, 4, 5, 6, 7, 9, 10, 11, 12 };
    static readonly int[] rates = new int[bits.Length];
    // each one's word slots in a packet: acc X Y Z, light 1-4, temperature, humidity, pressure, compass X Y Z
    static readonly int[][] words = { new[] { 0, 1, 2 }, new[] { 3 }, new[] { 4 }, new[] { 5 }, new[] { 6 }, new[] { 7 }, new[] { 8 }, new[] { 9 }, new[] { 10, 11, 12 } };
    static bool sending;
    static long sent;
    static DateTime start;

    static void Main(string[] args)
    {
        port = new SerialPort(args[0], 128000);
        port.Open();
        Console.WriteLine("stand-in Sensor Stick on " + args[0]);
        Thread sender = new Thread(Send);
        sender.IsBackground = true;
        sender.Start();
        byte[] c = new byte[20];
        while (true)
        {
            Take(c, 0, 1);
            if (c[0] != 0xbb)
                continue;
            Take(c, 1, 4);
            lock (sync)
            {
                if (c[1] == 0x00 && c[2] == 0x0f && c[3] == 0x10)
                    Configure(c);
                else if (c[1] == 0x02 || c[1] == 0x06)
                {
                    if (c[1] == 0x06)
                        sent = 0;
                    sending = true;
                    start = DateTime.Now.AddSeconds(-(double)sent / Fastest());
                    Console.WriteLine(c[1] == 0x02 ? "start" : "restart");
                }
                else if (c[1] == 0x03)
                {
                    sending = false;
                    Console.WriteLine("stop");
                }
                else
                    Console.WriteLine("unknown command " + BitConverter.ToString(c, 0, 5));
            }
        }
    }

    static void Take(byte[] b, int offset, int n)
    {
        while (n > 0)
        {
            int got = port.Read(b, offset, n);
            offset += got;
            n -= got;
        }
    }

    static void Configure(byte[] c)
    {
        Take(c, 5, 15);
        byte sum = 0;
        for (int i = 5; i < 20; i++)
            sum += c[i];
        if (sum != c[4])
        {
            Console.WriteLine("settings with a wrong checksum, ignored");
            return;
        }
        modeword = BitConverter.ToUInt16(c, 5);
        duration = BitConverter.ToUInt32(c, 7);
        int acc = BitConverter.ToUInt16(c, 11), photo = BitConverter.ToUInt16(c, 13), pressure = BitConverter.ToUInt16(c, 15);
        int[] rate = { acc, photo, photo, photo, photo, c[17], c[18], pressure, c[19] };
        string[] names = { "acc", "light1", "light2", "light3", "light4", "temperature", "humidity", "pressure", "compass" };
        string text = "settings: mode " + new[] { "LoadAndGo", "StopWatch", "Duration", "Sample" }[modeword & 3] + (((modeword >> 2) & 1) == 1 ? ", 6g" : "")
            + (((modeword >> 3) & 1) == 1 ? ", light LED" : "") + ", duration " + duration;
        for (int s = 0; s < bits.Length; s++)
        {
            rates[s] = ((modeword >> bits[s]) & 1) == 1 ? rate[s] : 0;
            text += ", " + names[s] + " " + (rates[s] > 0 ? rates[s] + "/s" : "off");
        }
        Console.WriteLine(text);
    }

    static int Fastest()
    {
        int fastest = 1;
        foreach (int r in rates)
            fastest = Math.Max(fastest, r);
        return fastest;
    }

    static void Send()
    {
        while (true)
        {
            Thread.Sleep(10);
            byte[] packets;
            lock (sync)
            {
                int fastest = Fastest();
                long due = sending && Array.Exists(rates, r => r > 0) ? (long)((DateTime.Now - start).TotalSeconds * fastest) : sent;
                packets = new byte[39 * (due - sent)];
                for (int k = 0; sent < due; k++, sent++)
                    Packet(packets, 39 * k, sent, fastest);
            }
            port.Write(packets, 0, packets.Length);
        }
    }

    // packet n of those sent at the fastest rate: bb 10 22 00, checksum, timestamp (us), 13 words
    static void Packet(byte[] p, int at, long n, int fastest)
    {
        p[at] = 0xbb;
        p[at + 1] = 0x10;
        p[at + 2] = 0x22;
        BitConverter.GetBytes((ulong)(n * 1000000 / fastest)).CopyTo(p, at + 5);
        double t = (double)n / fastest;
        for (int s = 0; s < bits.Length; s++)
            if (rates[s] > 0 && n * rates[s] % fastest < rates[s])
                foreach (int w in words[s])
                    BitConverter.GetBytes((ushort)(512 + 500 * Math.Sin(t * (0.3 + 0.1 * w) + w))).CopyTo(p, at + 13 + 2 * w);
        for (int i = 5; i < 39; i++)
            p[at + 4] += p[at + i];
    }
}
