using System;

namespace SensorStick_Gui.Tests
{
    static class Bytes
    {
        // A 39-byte stick packet (bb 10 22 00, checksum of bytes 5-38): timestamp in microseconds,
        // then the 13 sensor words in Packet's order (acc X Y Z, light 1-4, temperature,
        // humidity, pressure, compass X Y Z).
        public static byte[] Packet(ulong time, params ushort[] words)
        {
            byte[] p = new byte[39];
            p[0] = 0xbb; p[1] = 0x10; p[2] = 0x22;
            BitConverter.GetBytes(time).CopyTo(p, 5);
            // More than 13 words throws, since the 14th would start at byte 39.
            for (int i = 0; i < words.Length; i++)
                BitConverter.GetBytes(words[i]).CopyTo(p, 13 + 2 * i);
            // Byte 4 is the wrapping sum of bytes 5-38, so it must be computed last. Words not
            // given stay 0.
            for (int i = 5; i < 39; i++)
                p[4] += p[i];
            return p;
        }
    }
}
