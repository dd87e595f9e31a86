/*
 * Checks the byte formats with no serial link: the 20-byte settings command built from ssSetting,
 * the decoding of a 39-byte Packet with calibration, Header reading and writing back, and how
 * circulArray wraps and overfills.
 */
using System;
using Xunit;

namespace SensorStick_Gui.Tests
{
    public class ProtocolTests
    {
        [Fact]
        public void SettingsCommandCarriesModeWordDurationRatesAndChecksum()
        {
            ssSetting ss = new ssSetting();
            ss.mode = StickMode.Duration;
            ss.accEnabled = true;
            ss.photo1Enabled = ss.photo4Enabled = true;
            ss.compassEnabled = true;
            ss.duration = 0x01020304;
            ss.accRate = 0x0190;
            ss.photoRate = 50;
            ss.pressureRate = 10;
            ss.temperatureRate = 11;
            ss.humidityRate = 12;
            ss.compassRate = 20;

            // Layout: the mode word 0x1192 little-endian at bytes 5-6, the duration at 7-10, then
            // 16-bit acc, photo and pressure rates and 8-bit temperature, humidity and compass
            // rates. Byte 4 holds only the low byte of the sum.
            byte[] c = ss.generateCommand();

            // mode 2, photo 1 and 4 (bits 4, 7), acc (bit 8), compass (bit 12); sum of bytes 5-19 = 0x1a5
            Assert.Equal(new byte[] { 0xbb, 0x00, 0x0f, 0x10, 0xa5, 0x92, 0x11, 4, 3, 2, 1, 0x90, 0x01, 50, 0, 10, 0, 11, 12, 20 }, c);
        }

        [Fact]
        public void PacketDecodesZeroGBit14BitZCalibrationAndText()
        {
            // Decoded values are (raw - offset) / scale, for example X (101 - 1) / 2 = 50 and
            // compass Y (-9 - 1) / 1 = -10.
            Packet.accel0 = new double[] { 1, 2, 0 };
            Packet.accelScale = new double[] { 2, 2, 4 };
            Packet.compass0 = new double[] { 2, 1, 0 };
            Packet.compassScale = new double[] { 2, 1, 5 };
            // The Z word sets bit 15, bit 14 (zero-g) and 0x3ff0. Only the 14-bit part enters
            // MotionZ, giving 0x3ff0 / 4 = 4092.
            byte[] b = Bytes.Packet(1234567, 101, 202, 0x4000 | 0x8000 | 0x3ff0, 1, 2, 3, 4, 5, 6, 7, 8, unchecked((ushort)-9), 10);

            Packet p = new Packet(b);

            Assert.Equal(1234567UL, p.TimeStamp);
            Assert.True(p.ZeroG);
            Assert.Equal(new double[] { 50, 100, 0x3ff0 / 4.0 }, new[] { p.MotionX, p.MotionY, p.MotionZ });
            Assert.Equal(new int[] { 1, 2, 3, 4, 5, 6, 7 }, new int[] { p.PhotoOne, p.PhotoTwo, p.PhotoThree, p.PhotoFour, p.Temperature, p.Humidity, p.Pressure });
            Assert.Equal(new double[] { 3, -10, 2 }, new[] { p.CompassX, p.CompassY, p.CompassZ });
            Assert.Equal(39, p.Length);
            // In the text, the 1 after the Z value is the zero-g flag, followed by the seven
            // integer channels and the three compass values.
            Assert.Equal("0001234567       50.0      100.0     4092.0      1      1      2      3      4      5      6      7        3.0      -10.0        2.0\n", p.AsString());
        }

        [Fact]
        public void HeaderReadsFieldsAndWritesThemBack()
        {
            // Size 0x22 is 34, the bytes following a 5-byte header in a 39-byte packet.
            byte[] b = { 0xbb, 0x10, 0x22, 0x10, 0x5a };
            Header h = new Header(b);

            Assert.Equal(5, h.Length);
            Assert.Equal(0x22, h.Size);
            Assert.Equal(b, h.ToBytes());
            // A default Header writes bb 02 with zeros, unlike the start command, whose fourth
            // byte is 0x10.
            Assert.Equal(new byte[] { 0xbb, 0x02, 0, 0, 0 }, new Header().ToBytes());
        }

        [Fact]
        public void RingBufferKeepsTheLatestAcrossTheWrapAndWhenOverfilled()
        {
            circulArray<int> a = new circulArray<int>(5);
            a.add(new[] { 1, 2, 3 }, 3);
            // get(n) returns the latest n values, oldest first.
            Assert.Equal(new[] { 2, 3 }, a.get(2));
            // Only the first 4 values are added and the trailing 0 is ignored. Seven values in
            // five slots wrap, so 1 and 2 are overwritten.
            a.add(new[] { 4, 5, 6, 7, 0 }, 4);
            Assert.Equal(new[] { 3, 4, 5, 6, 7 }, a.get(5));
            Assert.Equal(new[] { 5, 6, 7 }, a.get(3));
            // Seven values into five slots keep only the last five, 12 to 16.
            a.add(new[] { 10, 11, 12, 13, 14, 15, 16 }, 7);
            Assert.Equal(new[] { 12, 13, 14, 15, 16 }, a.get(5));
            // asking for more than it holds gives all it holds
            Assert.Equal(new[] { 12, 13, 14, 15, 16 }, a.get(7));
        }
    }
}
