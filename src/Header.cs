/*
 * Packs and unpacks a five-byte packet header: start byte, command and type nibbles, a word
 * holding a 12-bit size and 3-bit revision, and a checksum copied as given.
 */
using System;

namespace SensorStick_Gui
{
    public class Header
    {
        private byte start;
        private byte command;
        private byte type;
        private ushort size;
        private byte revision;
        private byte checksum;
        private int length;

        public Header()
        {
            start = 0xBB;
            command = 0x02;
            type = 0;
            size = 0;
            revision = 0;
            checksum = 0;
            length = 5;
        }

        /// <summary>
        /// Needs at least five bytes; bit 15 of the word at bytes 2–3 is dropped.
        /// </summary>
        public Header(byte[] bytes)
        {
            start = bytes[0];
            command = (byte)(bytes[1] & 0x0F);
            type = (byte)((bytes[1] & 0xF0) >> 4);
            size = (ushort)(BitConverter.ToUInt16(bytes,2) & 0x0FFF);
            revision = (byte)((BitConverter.ToUInt16(bytes, 2) & 0x7000) >> 12);
            checksum = bytes[4];

            length = 5;
        }

        public int Length
        {
            get { return length; }
        }

        public ushort Size
        {
            get { return size; }
        }

        public byte[] ToBytes()
        {
            byte[] bytes = new byte[length];

            bytes[0] = start;
            bytes[1] = command;
            // Type fills the high nibble; values above 15 lose bits in the byte cast.
            bytes[1] = (byte)(bytes[1] | (type << 4));
            bytes[2] = (byte)(size & 0x00FF);
            // Example: size 0x123 with revision 2 gives byte 2 = 0x23 and byte 3 = 0x21.
            bytes[3] = (byte)((size & 0x0F00) >> 8);
            bytes[3] = (byte)(bytes[3] | (revision << 4));
            bytes[4] = checksum;

            return bytes;
        }
    }
}
