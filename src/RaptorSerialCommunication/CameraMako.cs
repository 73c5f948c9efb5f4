/*
 * Two camera classes derive from Raptor and adapt it to two camera models by filling the inherited
 * cmdList with byte templates for each camreg command, which GetCmd and SetCmd turn into frames
 * for sercom. SetWriteMode in each class writes the state register with retries and then reads the
 * factory data into the shared eeprom fields, so it fills those fields as a side effect. The first
 * class also overrides register reads, exposure and frame rate, and keeps highgainmode in step
 * through TrigGainHigh so that Exposure knows which bit width and scale apply. Every serial
 * exchange is a send, a fixed sleep and then a read, and the size of the reply decides success.
 */
using System;
using Euresys;
using System.Diagnostics;
using System.Threading;
using System.Collections.Generic;

namespace RaptorSerialCommunication
{
    public class CameraOwl640T : Raptor
    {
        /// <summary>
        /// Cached copy of the trigger gain flag. It starts false and changes only through
        /// TrigGainHigh, so Exposure uses the unscaled 20-bit form until that property has been
        /// read or set.
        /// </summary>
        private bool highgainmode;

        public CameraOwl640T(SerialCommunication.SerialCom s)
            : base(s)
        {
            name = "OWL-640-T OW1.7-VS-CL-640-T";
            bcap = 15357u;
            fcap = 255u;

            mirrorbit = 0x40;
            higainbit = 0x02;
            highgainmode = false;
            highgainupdate = true;

            // In this table each set entry ends at its register byte and is passed to SetCmd with
            // a data byte, while the matching get entry carries one extra byte before the register
            // byte.
            cmdList.Add(camreg.MICRO_RESET, new List<byte> { 0x55, 153, 102, 0x11 });
            cmdList.Add(camreg.SET_STATE, new List<byte> { 0x4f });
            cmdList.Add(camreg.GET_STATE, new List<byte> { 0x49 });
            cmdList.Add(camreg.SET_CAM_REG0, new List<byte> { 0x53, 0, 0x03, 0x01, 0 });
            cmdList.Add(camreg.GET_CAM_REG0, new List<byte> { 0x53, 0x01, 0x03, 0x01, 0x05, 0 });
            cmdList.Add(camreg.SET_CAM_REG1, new List<byte> { 0x53, 0, 0x03, 0x01, 0x01 });
            cmdList.Add(camreg.GET_CAM_REG1, new List<byte> { 0x53, 0x01, 0x03, 0x01, 0x05, 1 });
            cmdList.Add(camreg.SET_EXP1, new List<byte> { 0x53, 0, 0x03, 0x01, 0xee });
            cmdList.Add(camreg.SET_EXP2, new List<byte> { 0x53, 0, 0x03, 0x01, 0xef });
            cmdList.Add(camreg.SET_EXP3, new List<byte> { 0x53, 0, 0x03, 0x01, 0xf0 });
            cmdList.Add(camreg.SET_EXP4, new List<byte> { 0x53, 0, 0x03, 0x01, 0xf1 });
            cmdList.Add(camreg.GET_EXP1, new List<byte> { 0x53, 0x01, 0x03, 0x01, 0x05, 0xee });
            cmdList.Add(camreg.GET_EXP2, new List<byte> { 0x53, 0x01, 0x03, 0x01, 0x05, 0xef });
            cmdList.Add(camreg.GET_EXP3, new List<byte> { 0x53, 0x01, 0x03, 0x01, 0x05, 0xf0 });
            cmdList.Add(camreg.GET_EXP4, new List<byte> { 0x53, 0x01, 0x03, 0x01, 0x05, 0xf1 });
            cmdList.Add(camreg.SET_GAIN1, new List<byte> { 0x53, 0, 0x03, 0x01, 0xc6 });
            cmdList.Add(camreg.SET_GAIN2, new List<byte> { 0x53, 0, 0x03, 0x01, 0xc7 });
            cmdList.Add(camreg.GET_GAIN1, new List<byte> { 0x53, 0x01, 0x03, 0x01, 0x05, 0xc6 });
            cmdList.Add(camreg.GET_GAIN2, new List<byte> { 0x53, 0x01, 0x03, 0x01, 0x05, 0xc7 });
            cmdList.Add(camreg.GET_FPS1, new List<byte> { 0x53, 0x01, 0x03, 0x01, 0x05, 0xdd });
            cmdList.Add(camreg.GET_FPS2, new List<byte> { 0x53, 0x01, 0x03, 0x01, 0x05, 0xde });
            cmdList.Add(camreg.GET_FPS3, new List<byte> { 0x53, 0x01, 0x03, 0x01, 0x05, 0xdf });
            cmdList.Add(camreg.GET_FPS4, new List<byte> { 0x53, 0x01, 0x03, 0x01, 0x05, 0xe0 });
            cmdList.Add(camreg.SET_FPS1, new List<byte> { 0x53, 0x00, 0x03, 0x01, 0xdd });
            cmdList.Add(camreg.SET_FPS2, new List<byte> { 0x53, 0x00, 0x03, 0x01, 0xde });
            cmdList.Add(camreg.SET_FPS3, new List<byte> { 0x53, 0x00, 0x03, 0x01, 0xdf });
            cmdList.Add(camreg.SET_FPS4, new List<byte> { 0x53, 0x00, 0x03, 0x01, 0xe0 });
            cmdList.Add(camreg.SET_NUC_REG, new List<byte> { 0x53, 0, 0x03, 0x01, 0xf9 });
            cmdList.Add(camreg.GET_NUC_REG, new List<byte> { 0x53, 0x01, 0x03, 0x01, 0x05, 0xf9 });
            cmdList.Add(camreg.SET_TRIG, new List<byte> { 0x53, 0, 0x03, 0x01, 0xf2 });
            cmdList.Add(camreg.GET_TRIG, new List<byte> { 0x53, 0x01, 0x03, 0x01, 0x05, 0xf2 });
            cmdList.Add(camreg.GET_TMP_PCB1, new List<byte> { 0x53, 0x01, 0x03, 0x01, 0x05, 112 });
            cmdList.Add(camreg.GET_TMP_PCB2, new List<byte> { 0x53, 0x01, 0x03, 0x01, 0x05, 113 });
            cmdList.Add(camreg.GET_TMP_SEN1, new List<byte> { 0x53, 0x01, 0x03, 0x01, 0x05, 110 });
            cmdList.Add(camreg.GET_TMP_SEN2, new List<byte> { 0x53, 0x01, 0x03, 0x01, 0x05, 111 });
            // These two templates are used only by SetWriteMode, right after the state write.
            // Their replies must hold at least 12 and at least 20 bytes.
            cmdList.Add(camreg.GET_MAN_DATA, new List<byte> { 0x53, 0x05, 0x05, 0x0a, 0x03, 0, 0, 0 });
            cmdList.Add(camreg.GET_MAN_NEXT, new List<byte> { 0x53, 0x05, 0x05, 0x12, 0x03, 0, 0, 0 });
            cmdList.Add(camreg.GET_TEC_PTHIGH, new List<byte> { 0x53, 0x01, 0x03, 0x01, 0x05, 251});
            cmdList.Add(camreg.GET_TEC_PTLOW, new List<byte> { 0x53, 0x01, 0x03, 0x01, 0x05, 250 });
            cmdList.Add(camreg.SET_TEC_PTHIGH, new List<byte> { 0x53, 0, 0x03, 0x01, 0xfb });
            cmdList.Add(camreg.SET_TEC_PTLOW, new List<byte> { 0x53, 0, 0x03, 0x01, 0xfa });
        }

        public override void SetWriteMode()
        {
            // The retry counter doubles as the result flag. Each failed attempt lowers it by one,
            // so five short replies leave it at 0. A good reply sets it to -2, and the decrement
            // below then makes it -3, which ends the loop.
            int guard = 5;

            while (guard > 0)
            {
                System.Threading.Thread.Sleep(longsleep);
                // Each attempt writes 0x52 to the state register and treats a reply of two or more
                // bytes as acknowledged.
                sercom.sendData(SetCmd(camreg.SET_STATE, 0x52));
                System.Threading.Thread.Sleep(longsleep);
                uint cnt = sercom.readData(out List<byte> responce);
                if (cnt < 2)
                {
                    // The extra 500 ms pause is added only after a short reply, before the next
                    // attempt.
                    System.Threading.Thread.Sleep(500);
                }
                else
                {
                    guard = -2;
                }
                guard--;
            }
            // Only the all-failed case reaches this line with a value above -2 (0 after five
            // failures), so success (-3) skips the exception.
            if (guard > -2)
                throw new Exception("Failed to write state register 0x52");

            System.Threading.Thread.Sleep(longsleep);
            sercom.sendData(GetCmd(camreg.GET_MAN_DATA));
            System.Threading.Thread.Sleep(longsleep);
            uint cnt2 = sercom.readData(out List<byte> responce2);
            // The first factory block is read from fixed offsets: a 16-bit serial in bytes 0–1,
            // three date bytes in 2–4 and five build characters in 5–9.
            if (cnt2 < 12)
                throw new Exception("Failed to read eeprom start");
            // The serial is little-endian. For example, bytes 0x34 and 0x12 give 0x1234, which is
            // 4660.
            eeprom.serial = responce2[0];
            eeprom.serial += (uint)(responce2[1] << 8);
            eeprom.dateday = responce2[2];
            eeprom.datemonth = responce2[3];
            eeprom.dateyear = responce2[4];
            eeprom.build = "";
            // Each of the five bytes becomes one char, so the build string is always five
            // characters long, whatever bytes arrive.
            eeprom.build += ((char)responce2[5]).ToString();
            eeprom.build += ((char)responce2[6]).ToString();
            eeprom.build += ((char)responce2[7]).ToString();
            eeprom.build += ((char)responce2[8]).ToString();
            eeprom.build += ((char)responce2[9]).ToString();

            System.Threading.Thread.Sleep(longsleep);
            sercom.sendData(GetCmd(camreg.GET_MAN_NEXT));
            System.Threading.Thread.Sleep(longsleep);
            uint cnt3 = sercom.readData(out List<byte> responce3);
            if (cnt3 < 20)
                throw new Exception("Failed to read eeprom end");
            // The calibration values sit at bytes 10–17 of the second block as four little-endian
            // 16-bit pairs. For example, 0x10 and 0x02 give 0x0210, which is 528.
            eeprom.adc0 = responce3[10];
            eeprom.adc0 += responce3[11] << 8;
            eeprom.adc40 = responce3[12];
            eeprom.adc40 += responce3[13] << 8;
            eeprom.dac0 = responce3[14];
            eeprom.dac0 += responce3[15] << 8;
            eeprom.dac40 = responce3[16];
            eeprom.dac40 += responce3[17] << 8;

            System.Threading.Thread.Sleep(longsleep);

        }
        /// <summary>
        /// Sends a prepared read command, waits shortsleep and returns only the first byte of the
        /// reply. A reply of fewer than 3 bytes throws with msg in the text, and serial exceptions
        /// are logged and passed on. The Exposure and Fps getters call this once per byte register.
        /// </summary>
        protected override byte getMemData(byte[] regs, string msg)
        {
            byte t = 0;
            try
            {
                sercom.sendData(regs);
                System.Threading.Thread.Sleep(shortsleep);
                uint cnt = sercom.readData(out List<byte> responce);
                if (cnt < 3)
                {
                    string m = "Can not read " + msg;
                    Debug.WriteLine(m);
                    throw new Exception(m);
                }
                byte[] outp = responce.ToArray();
                t = outp[0];
            }
            catch (Euresys.clSerialException e)
            {

                string mm = "Serial exception " + e.ToString();
                Debug.WriteLine(mm);
                throw e;
            }
            return t;
        }
        /// <summary>
        /// Reading or setting this property refreshes highgainmode, which the Exposure getter and
        /// setter rely on.
        /// </summary>
        public override bool TrigGainHigh
        {
            get
            {
                highgainmode = base.TrigGainHigh;
                return highgainmode;
            }

            set
            {
                base.TrigGainHigh = value;
                highgainmode = value;
            }
        }

        /// <summary>
        /// Both accessors use the four exposure registers as one big-endian 32-bit word and read
        /// highgainmode to pick between two encodings.
        /// </summary>
        public override double Exposure
        {
            get
            {
                int r1 = getMemData(GetCmd(camreg.GET_EXP1), "Exposure 1");
                int r2 = getMemData(GetCmd(camreg.GET_EXP2), "Exposure 2");
                int r3 = getMemData(GetCmd(camreg.GET_EXP3), "Exposure 3");
                int r4 = getMemData(GetCmd(camreg.GET_EXP4), "Exposure 4");
                // For example, register bytes 0, 0, 0x01 and 0x2C combine to 300.
                UInt64 exp = ((UInt64)r1 << 24) + ((UInt64)r2 << 16) + ((UInt64)r3 << 8) + ((UInt64)r4);
                if (highgainmode)
                {
                    // In high gain mode only the low 13 bits count (at most 8191), and each step
                    // is worth 10, so 300 reads back as 3000. Otherwise the low 20 bits (at most
                    // 1048575) are returned unscaled.
                    exp = exp & (0x1fff);
                    return exp * 10.0;
                }
                else
                {
                    exp = exp & (0xfffff);
                    return exp;
                }
            }

            set
            {
                UInt32 val32 = 0;
                // This is the inverse of the getter. The value is first cast to an integer and
                // then divided by 10, so 2995.0 becomes 299 and reads back as 2990. Values above
                // the 13-bit or 20-bit limit are clamped to that limit.
                if (highgainmode)
                {
                    val32 = (UInt32)value / 10;
                    val32 = (val32 > 0x1fff) ? (UInt32)0x1fff : val32;
                }
                else
                {
                    val32 = (UInt32)value;
                    val32 = (val32 > 0xfffff) ? (UInt32)0xfffff : val32;
                }
                // The value is split into big-endian bytes. The top byte is always zero after the
                // clamp, but it is still written.
                Byte b1 = (Byte)(0xff & (val32 >> 24));
                Byte b2 = (Byte)(0xff & (val32 >> 16));
                Byte b3 = (Byte)(0xff & (val32 >> 8));
                Byte b4 = (Byte)(0xff & (val32));
                // Each byte needs a reply of at least two bytes. If a later byte fails, the bytes
                // before it have already been sent.
                sercom.sendData(SetCmd(camreg.SET_EXP1, b1));
                Thread.Sleep(shortsleep);
                List<byte> resp;
                sercom.readData(out resp);
                if (resp.Count < 2)
                { throw new Exception("Failed to write Exposure register"); }
                sercom.sendData(SetCmd(camreg.SET_EXP2, b2));
                Thread.Sleep(shortsleep);
                sercom.readData(out resp);
                if (resp.Count < 2)
                { throw new Exception("Failed to write Exposure register"); }
                sercom.sendData(SetCmd(camreg.SET_EXP3, b3));
                Thread.Sleep(shortsleep);
                sercom.readData(out resp);
                if (resp.Count < 2)
                { throw new Exception("Failed to write Exposure register"); }
                sercom.sendData(SetCmd(camreg.SET_EXP4, b4));
                Thread.Sleep(shortsleep);
                sercom.readData(out resp);
                if (resp.Count < 2)
                { throw new Exception("Failed to write Exposure register"); }
            }
        }

        /// <summary>
        /// The frame rate is held in four byte registers as a big-endian count that, times
        /// 1.428e-08, gives the frame period in seconds.
        /// </summary>
        public override double Fps
        {
            get
            {
                int r1 = getMemData(GetCmd(camreg.GET_FPS1), "Fps 1");
                int r2 = getMemData(GetCmd(camreg.GET_FPS2), "Fps 2");
                int r3 = getMemData(GetCmd(camreg.GET_FPS3), "Fps 3");
                int r4 = getMemData(GetCmd(camreg.GET_FPS4), "FPs 4");
                UInt64 fps = ((UInt64)r1 << 24) + ((UInt64)r2 << 16) + ((UInt64)r3 << 8) + ((UInt64)r4);
                // For example, a count of 1400560 gives a period of about 0.02 s, so the result is
                // about 50. A count of zero makes the period zero, and the division then returns
                // positive infinity, not an exception.
                double frame_period = fps * 1.428e-08;
                double result = 1.0 / frame_period;
                return (result);
            }

            set
            {
                // Rates below 0.01 are rejected before the division, so zero and negative values
                // never reach the register conversion.
                if (value < 0.01)
                    throw new Exception("Frame rate too small");
                double frame_period = 1.0 / (value);
                // The conversion to the register value truncates. For example, 50 fps gives 0.02 /
                // 1.428e-08 = 1400560.2, which is stored as 1400560. It is written as four bytes,
                // clamped to 0xFFFFFFFF.
                UInt64 regdata = (UInt64)(frame_period / 1.428e-08);
                regdata = (regdata > 0xFFFFFFFF) ? (UInt64)0xFFFFFFFF : regdata;

                // The register count is sent as big-endian bytes in the order SET_FPS1 to
                // SET_FPS4, matching the order the getter reads them back.
                Byte b1 = (Byte)(0xff & (regdata >> 24));
                Byte b2 = (Byte)(0xff & (regdata >> 16));
                Byte b3 = (Byte)(0xff & (regdata >> 8));
                Byte b4 = (Byte)(0xff & (regdata));

                // As with Exposure, each byte write needs a reply of two or more bytes, and a
                // failure stops the sequence after the bytes already sent.
                sercom.sendData(SetCmd(camreg.SET_FPS1, b1));
                Thread.Sleep(shortsleep);
                List<byte> resp;
                sercom.readData(out resp);
                if (resp.Count < 2)
                { throw new Exception("Failed to write frame rate register"); }
                sercom.sendData(SetCmd(camreg.SET_FPS2, b2));
                Thread.Sleep(shortsleep);
                sercom.readData(out resp);
                if (resp.Count < 2)
                { throw new Exception("Failed to write frame rate register"); }
                sercom.sendData(SetCmd(camreg.SET_FPS3, b3));
                Thread.Sleep(shortsleep);
                sercom.readData(out resp);
                if (resp.Count < 2)
                { throw new Exception("Failed to write frame rate register"); }
                sercom.sendData(SetCmd(camreg.SET_FPS4, b4));
                Thread.Sleep(shortsleep);
                sercom.readData(out resp);
                if (resp.Count < 2)
                { throw new Exception("Failed to write frame rate register"); }
            }
        }
    }

    /*****************************************************/
    /*****************************************************/
    /*****************************************************/
    /*****************************************************/

    public class CameraNinox640II : Raptor
    {
        /// <summary>
        /// Uses the same command keys with shorter templates, so the base class is reused and only
        /// the byte tables and the write-mode sequence differ.
        /// </summary>
        public CameraNinox640II(SerialCommunication.SerialCom s)
            : base(s)
        {
            name = "NINOX-640-II NN1.7-VS-CL-640";
            bcap = 24559u;
            fcap = 255u;

            // These replace the base class delays used between each send and read in this class.
            shortsleep = 80;
            longsleep = 160;

            cmdList.Add(camreg.MICRO_RESET, new List<byte> { 0x55, 153, 102, 0x11 });
            cmdList.Add(camreg.SET_CAM_REG0, new List<byte> { 0x53, 0xE0, 0x02, 0x00 });
            cmdList.Add(camreg.GET_CAM_REG0, new List<byte> { 0x53, 0xE0, 0x01, 0x00 });
            cmdList.Add(camreg.SET_STATE, new List<byte> { 0x4F });
            cmdList.Add(camreg.GET_STATE, new List<byte> { 0x49 });

            cmdList.Add(camreg.SET_EXP1, new List<byte> { 0x53, 0xe0, 0x02, 0xee });
            cmdList.Add(camreg.SET_EXP2, new List<byte> { 0x53, 0xe0, 0x02, 0xef });
            cmdList.Add(camreg.SET_EXP3, new List<byte> { 0x53, 0xe0, 0x02, 0xf0 });
            cmdList.Add(camreg.SET_EXP4, new List<byte> { 0x53, 0xe0, 0x02, 0xf1 });

            cmdList.Add(camreg.GET_EXP1, new List<byte> { 0x53, 0xe0, 0x01, 0xee });
            cmdList.Add(camreg.GET_EXP2, new List<byte> { 0x53, 0xe0, 0x01, 0xef });
            cmdList.Add(camreg.GET_EXP3, new List<byte> { 0x53, 0xe0, 0x01, 0xf0 });
            cmdList.Add(camreg.GET_EXP4, new List<byte> { 0x53, 0xe0, 0x01, 0xf1 });

            cmdList.Add(camreg.GET_GAIN1, new List<byte> { 0x53, 0xe0, 0x01, 0xc6 });
            cmdList.Add(camreg.GET_GAIN2, new List<byte> { 0x53, 0xe0, 0x01, 0xc7 });

            cmdList.Add(camreg.SET_GAIN1, new List<byte> { 0x53, 0xe0, 0x02, 0xc6 });
            cmdList.Add(camreg.SET_GAIN2, new List<byte> { 0x53, 0xe0, 0x02, 0xc7 });

            cmdList.Add(camreg.SET_NUC_REG, new List<byte> { 0x53, 0xe0, 0x02, 0xf9 });
            cmdList.Add(camreg.GET_NUC_REG, new List<byte> { 0x53, 0xe0, 0x01, 0xf9 });

            cmdList.Add(camreg.SET_TRIG, new List<byte> { 0x53, 0xe0, 0x02, 0xf2 });
            cmdList.Add(camreg.GET_TRIG, new List<byte> { 0x53, 0xe0, 0x01, 0xf2 });

            cmdList.Add(camreg.SET_CONVOL, new List<byte> { 0x53, 0xe0, 0x02, 0xfd });
            cmdList.Add(camreg.GET_CONVOL, new List<byte> { 0x53, 0xe0, 0x01, 0xfd });

            cmdList.Add(camreg.GET_FPS1, new List<byte> { 0x53, 0xe0, 0x01, 0xdd });
            cmdList.Add(camreg.GET_FPS2, new List<byte> { 0x53, 0xe0, 0x01, 0xde });
            cmdList.Add(camreg.GET_FPS3, new List<byte> { 0x53, 0xe0, 0x01, 0xdf });
            cmdList.Add(camreg.GET_FPS4, new List<byte> { 0x53, 0xe0, 0x01, 0xe0 });

            cmdList.Add(camreg.SET_FPS1, new List<byte> { 0x53, 0xe0, 0x02, 0xdd });
            cmdList.Add(camreg.SET_FPS2, new List<byte> { 0x53, 0xe0, 0x02, 0xde });
            cmdList.Add(camreg.SET_FPS3, new List<byte> { 0x53, 0xe0, 0x02, 0xdf });
            cmdList.Add(camreg.SET_FPS4, new List<byte> { 0x53, 0xe0, 0x02, 0xe0 });


            // Unlike the other entries, these two templates have no register byte.
            cmdList.Add(camreg.SET_MEM_PTR, new List<byte> { 0x53, 0xe0, 0x01 });
            cmdList.Add(camreg.READ_REG, new List<byte> { 0x53, 225, 0x01 });

            cmdList.Add(camreg.GET_TMP_PCB1, new List<byte> { 0x53, 0xe0, 0x01, 0x70 });
            cmdList.Add(camreg.GET_TMP_PCB2, new List<byte> { 0x53, 0xe0, 0x01, 0x71 });

            cmdList.Add(camreg.GET_TMP_SEN1, new List<byte> { 0x53, 0xe0, 0x01, 0x6e });
            cmdList.Add(camreg.GET_TMP_SEN2, new List<byte> { 0x53, 0xe0, 0x01, 0x6f });

            // GET_MAN_DATA starts the factory-data access. GET_MAN_NEXT is then sent through
            // SetCmd once for each field, with a selector byte.
            cmdList.Add(camreg.GET_MAN_DATA, new List<byte> { 0x53, 0xae, 0x05, 0x01, 0x00, 0x00, 0x02, 0x00 });
            cmdList.Add(camreg.GET_MAN_NEXT, new List<byte> { 0x53, 0xaf });

            cmdList.Add(camreg.GET_TEC_PTHIGH, new List<byte> { 0x53, 0xe0, 0x01, 0xfb });
            cmdList.Add(camreg.GET_TEC_PTLOW, new List<byte> { 0x53, 0xe0, 0x01, 0xfa });
            cmdList.Add(camreg.SET_TEC_PTHIGH, new List<byte> { 0x53, 0xe0, 0x02, 0xfb });
            cmdList.Add(camreg.SET_TEC_PTLOW, new List<byte> { 0x53, 0xe0, 0x02, 0xfa });

        }
        /// <summary>
        /// Follows the same retry scheme as the first class but writes 0x53. It then reads the
        /// factory fields one request at a time and finishes by writing 0x52 to the state register.
        /// Any short reply throws at once, leaving the eeprom fields read so far filled in.
        /// </summary>
        public override void SetWriteMode()
        {
            int guard = 5;

            // guard ends at 0 after five failures and at -3 after a success, so the check below
            // throws only when every attempt failed.
            while (guard > 0)
            {
                System.Threading.Thread.Sleep(longsleep);
                sercom.sendData(SetCmd(camreg.SET_STATE, 0x53));
                System.Threading.Thread.Sleep(longsleep);
                uint cnt = sercom.readData(out List<byte> responce);
                if (cnt < 2)
                {
                    System.Threading.Thread.Sleep(500);
                }
                else
                {
                    guard = -2;
                }
                guard--;
            }
            if (guard > -2)
                throw new Exception("Failed to write state register 0x53");

            System.Threading.Thread.Sleep(longsleep);
            sercom.sendData(GetCmd(camreg.GET_MAN_DATA));
            System.Threading.Thread.Sleep(longsleep);
            uint cnt2 = sercom.readData(out List<byte> responce2);
            // Only an acknowledgment of at least two bytes is required here. Its content is not
            // used before the field requests that follow.
            if (cnt2 < 2)
                throw new Exception("Failed to access eeprom");
            System.Threading.Thread.Sleep(longsleep);
            sercom.sendData(SetCmd(camreg.GET_MAN_NEXT, 0x02)); // Serial Number
            System.Threading.Thread.Sleep(shortsleep);
            cnt2 = sercom.readData(out responce2);
            // Each field reply must be two bytes longer than the data taken from it: 2 serial
            // bytes need 4, 3 date bytes need 5, 5 build bytes need 7 and 8 calibration bytes need
            // 10.
            if (cnt2 < 4)
                throw new Exception("Failed to read serial in eeprom");
            // Unlike the first class, each field starts at offset 0 of its own reply.
            eeprom.serial = responce2[0];
            eeprom.serial += (uint)(responce2[1] << 8);

            System.Threading.Thread.Sleep(shortsleep);
            sercom.sendData(SetCmd(camreg.GET_MAN_NEXT, 0x03)); // Date of build
            System.Threading.Thread.Sleep(shortsleep);
            cnt2 = sercom.readData(out responce2);
            if (cnt2 < 5)
                throw new Exception("Failed to read date of built");
            eeprom.dateday = responce2[0];
            eeprom.datemonth = responce2[1];
            eeprom.dateyear = responce2[2];

            System.Threading.Thread.Sleep(shortsleep);
            sercom.sendData(SetCmd(camreg.GET_MAN_NEXT, 0x05)); // unit built
            System.Threading.Thread.Sleep(shortsleep);
            cnt2 = sercom.readData(out responce2);
            if (cnt2 < 7)
                throw new Exception("Failed to read built location");
            eeprom.build = "";
            // As in the first class, the five build bytes are taken as chars, one per byte.
            eeprom.build += ((char)responce2[0]).ToString();
            eeprom.build += ((char)responce2[1]).ToString();
            eeprom.build += ((char)responce2[2]).ToString();
            eeprom.build += ((char)responce2[3]).ToString();
            eeprom.build += ((char)responce2[4]).ToString();

            System.Threading.Thread.Sleep(shortsleep);
            sercom.sendData(SetCmd(camreg.GET_MAN_NEXT, 0x08)); // ADC and DAC data
            System.Threading.Thread.Sleep(longsleep);
            cnt2 = sercom.readData(out responce2);
            if (cnt2 < 10)
                throw new Exception("Failed to read calibration data");
            // Four little-endian 16-bit values, the same layout as the first class uses at offsets
            // 10–17.
            eeprom.adc0 = responce2[0];
            eeprom.adc0 += responce2[1] << 8;
            eeprom.adc40 = responce2[2];
            eeprom.adc40 += responce2[3] << 8;
            eeprom.dac0 = responce2[4];
            eeprom.dac0 += responce2[5] << 8;
            eeprom.dac40 = responce2[6];
            eeprom.dac40 += responce2[7] << 8;

            System.Threading.Thread.Sleep(shortsleep);
            // Writing 0x52 last leaves the state register at the same value the first class writes
            // in its own write mode. A reply shorter than two bytes throws after all the eeprom
            // fields have been filled.
            sercom.sendData(SetCmd(camreg.SET_STATE, 0x52));
            System.Threading.Thread.Sleep(longsleep);
            cnt2 = sercom.readData(out responce2);
            if (cnt2 < 2)
                throw new Exception("Failed to write state register 0x52");
            System.Threading.Thread.Sleep(longsleep);



        }

    }
}
