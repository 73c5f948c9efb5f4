// Stand-in camera (not a Raptor camera nor its firmware), for the example and the tests: it keeps
// registers, an EEPROM and temperatures, and answers the serial frames the camera classes send.
using System;
using System.Collections.Generic;

namespace Euresys
{
    public class Camera
    {
        public byte[] Registers = new byte[256];
        /// <summary>
        /// serial (2 bytes, low first), day, month, year, build (5 chars), adc0, adc40, dac0,
        /// dac40 (2 bytes each, low first).
        /// </summary>
        public byte[] Eeprom = new byte[18];
        public byte[] PcbTemperature = new byte[2];
        public byte[] SensorTemperature = new byte[2];
        public byte[] TecSetPoint = new byte[2];
        /// <summary>
        /// Frames end with 0x50 and an XOR checksum; false for the OWL-320, whose frames end with
        /// 0x50 alone.
        /// </summary>
        public bool Checksum = true;
        public uint BaudRate = 115200;

        internal readonly List<byte> Answer = new List<byte>();
        byte state;
        byte selected;
        int eepromPointer;

        /// <summary>
        /// Takes one frame sent at the given line speed. With Checksum every frame taken is
        /// answered with its reply data, 0x50 and the XOR of those bytes; without, only reads are
        /// answered, with the data alone.
        /// </summary>
        internal void Receive(byte[] frame, uint baud)
        {
            int n = frame.Length - (Checksum ? 2 : 1);
            if (baud != BaudRate || n < 1 || frame[n] != 0x50) return;
            if (Checksum && Xor(frame, n + 1) != frame[n + 1]) return;
            byte[] command = new byte[n];
            Array.Copy(frame, command, n);
            byte[] data = Execute(command);
            if (Checksum)
            {
                List<byte> reply = new List<byte>(data ?? new byte[0]);
                reply.Add(0x50);
                reply.Add(Xor(reply.ToArray(), reply.Count));
                Answer.AddRange(reply);
            }
            else if (data != null) Answer.AddRange(data);
        }

        static byte Xor(byte[] bytes, int count)
        {
            byte x = 0;
            for (int i = 0; i < count; i++) x ^= bytes[i];
            return x;
        }

        static bool Starts(byte[] c, params byte[] prefix)
        {
            if (c.Length < prefix.Length) return false;
            for (int i = 0; i < prefix.Length; i++) if (c[i] != prefix[i]) return false;
            return true;
        }

        /// <summary>
        /// Carries out a command; returns the data a read answers, or null for any other command.
        /// </summary>
        byte[] Execute(byte[] c)
        {
            int n = c.Length;
            if (n == 2 && c[0] == 0x4F) state = c[1];
            else if (n == 1 && c[0] == 0x49) return new byte[] { (byte)(state | 0x04) };
            else if (n < 2 || c[0] != 0x53) return null;
            // Two-step reads and writes: select a register, then read it with E1/E3.
            else if (n == 5 && (c[1] == 0xE0 || c[1] == 0xE2) && c[2] == 0x02) Registers[c[3]] = c[4];
            else if (n == 4 && (c[1] == 0xE0 || c[1] == 0xE2) && c[2] == 0x01) selected = c[3];
            else if (n == 3 && (c[1] == 0xE1 || c[1] == 0xE3) && c[2] == 0x01) return new byte[] { Registers[selected] };
            // One-step reads and writes of the SWIR 640, 1280 and 640T.
            else if (n == 6 && Starts(c, 0x53, 0x00, 0x03, 0x01)) Registers[c[4]] = c[5];
            else if (n == 6 && Starts(c, 0x53, 0x01, 0x03, 0x01, 0x05)) return new byte[] { Registers[c[5]] };
            // EEPROM: AE rewinds, AF n reads on; 05 05 n reads from the start.
            else if (c[1] == 0xAE) eepromPointer = 0;
            else if (n == 3 && c[1] == 0xAF)
            {
                byte[] next = EepromBytes(eepromPointer, c[2]);
                eepromPointer += next.Length;
                return next;
            }
            else if (n >= 4 && Starts(c, 0x53, 0x05, 0x05)) return EepromBytes(0, c[3]);
            // OWL-320 temperatures and TEC set point.
            else if (n == 3 && Starts(c, 0x53, 0x97, 0x02)) return (byte[])PcbTemperature.Clone();
            else if (n == 3 && Starts(c, 0x53, 0x91, 0x02)) return (byte[])SensorTemperature.Clone();
            else if (n == 3 && Starts(c, 0x53, 0x99, 0x02)) return (byte[])TecSetPoint.Clone();
            else if (n == 6 && Starts(c, 0x53, 0x98, 0x03, 0x22)) TecSetPoint = new byte[] { c[4], c[5] };
            return null;
        }

        byte[] EepromBytes(int start, int count)
        {
            count = Math.Max(0, Math.Min(count, Eeprom.Length - start));
            byte[] bytes = new byte[count];
            Array.Copy(Eeprom, start, bytes, 0, count);
            return bytes;
        }
    }
}
