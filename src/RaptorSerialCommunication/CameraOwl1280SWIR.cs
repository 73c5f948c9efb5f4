/*
 * Drives one camera model over a serial link. The constructor fills the inherited cmdList with the
 * byte prefix for each camreg register, and the overrides below fetch those prefixes through
 * GetCmd and SetCmd and exchange them through sercom. SetWriteMode must succeed first: it switches
 * the camera state, retrying up to five times, then reads two EEPROM replies into eeprom.
 * Multi-byte registers such as exposure and frame period are split into four bytes, most
 * significant first, with one request, a sleep and one reply per byte. The highgainmode flag, kept
 * in step by TrigGainHigh, picks how Exposure scales its register.
 */
using System;
using System.Collections.Generic;
using SerialCommunication;
using Euresys;
using System.Diagnostics;
using System.Threading;

namespace RaptorSerialCommunication
{
    public class CameraOwl1280SWIR:Raptor
    {
        #region variabls
        //indicates that the highgain function is used to modulate the exposure time  

        private bool highgainmode;
        #endregion
        //get read write register for exposure funtion, motor size of bits of exposure register
        public CameraOwl1280SWIR(SerialCom s):base(s)
        {
            // The name, bcap and fcap limits and the mirrorbit and higainbit masks are inherited
            // fields that this model sets before any command is sent.
            name = "Owl-1280-SWIR";
            bcap = 15341;
            fcap = 255;

            mirrorbit = 64;
            higainbit = 2;

            highgainmode = false;
            highgainupdate = true;


            //microblaze reset and state control magic bytes
            cmdList.Add(camreg.MICRO_RESET,new List<byte> {0x55, 0x99, 0x66, 0x11 });
            cmdList.Add(camreg.SET_STATE, new List<byte> { (byte)'O' });
            cmdList.Add(camreg.GET_STATE, new List<byte> { (byte)'I' });

            //command to change the camera state register
            cmdList.Add(camreg.SET_CAM_REG0, new List<byte> { 0x53, 0x00, 0x03, 0x01, 0x00 });

            //read camera state register
            cmdList.Add(camreg.GET_CAM_REG0, new List<byte> { 0x53, 0x01, 0x03, 0x01, 0x05, 0x00 });
            
            //write command major addresses
            //ITS SET_EXPn+1                             write data
            cmdList.Add(camreg.SET_EXP1, new List<byte> { 0x53, 0x00, 0x03, 0x01, 0xEE});
            cmdList.Add(camreg.SET_EXP2, new List<byte> { 0x53, 0x00, 0x03, 0x01, 0xEF});
            cmdList.Add(camreg.SET_EXP3, new List<byte> { 0x53, 0x00, 0x03, 0x01, 0xF0});
            cmdList.Add(camreg.SET_EXP4, new List<byte> { 0x53, 0x00, 0x03, 0x01, 0xF1});

            //ITS GET_EXPn+1
            cmdList.Add(camreg.GET_EXP1, new List<byte> { 0x53, 0x01, 0x03, 0x01, 0x05, 0xEE});
            cmdList.Add(camreg.GET_EXP2, new List<byte> { 0x53, 0x01, 0x03, 0x01, 0x05, 0xEF});
            cmdList.Add(camreg.GET_EXP3, new List<byte> { 0x53, 0x01, 0x03, 0x01, 0x05, 0xF0});
            cmdList.Add(camreg.GET_EXP4, new List<byte> { 0x53, 0x01, 0x03, 0x01, 0x05, 0xF1});

            //set gain 16 bits 
            cmdList.Add(camreg.SET_GAIN1, new List<byte> { 0x53, 0x00, 0x03, 0x01, 0xC6}); //low bits
            cmdList.Add(camreg.SET_GAIN2, new List<byte> { 0x53, 0x00, 0x03, 0x01, 0xC7});  //high bits
            //get gain 16 bits
            cmdList.Add(camreg.GET_GAIN1, new List<byte> { 0x53, 0x01, 0x03, 0x01, 0x05, 0xC6});
            cmdList.Add(camreg.GET_GAIN2, new List<byte> { 0x53, 0x01, 0x03, 0x01, 0x05, 0xC7});
            
            //frame rate get and set
            cmdList.Add(camreg.GET_FPS1, new List<byte> { 0x53, 0x01, 0x03, 0x01, 0x05, 0xDD}); // read fps
            cmdList.Add(camreg.GET_FPS2, new List<byte> { 0x53, 0x01, 0x03, 0x01, 0x05, 0xDE }); 
            cmdList.Add(camreg.GET_FPS3, new List<byte> { 0x53, 0x01, 0x03, 0x01, 0x05, 0xDF });
            cmdList.Add(camreg.GET_FPS4, new List<byte> { 0x53, 0x01, 0x03, 0x01, 0x05, 0xE0 });

            cmdList.Add(camreg.SET_FPS1, new List<byte> { 0x53, 0x00, 0x03, 0x01, 0xDD }); // set fps
            cmdList.Add(camreg.SET_FPS2, new List<byte> { 0x53, 0x00, 0x03, 0x01, 0xDE });
            cmdList.Add(camreg.SET_FPS3, new List<byte> { 0x53, 0x00, 0x03, 0x01, 0xDF });
            cmdList.Add(camreg.SET_FPS4, new List<byte> { 0x53, 0x00, 0x03, 0x01, 0xE0 });

            //set nuc mode and apply
            cmdList.Add(camreg.SET_NUC_REG, new List<byte> { 0x53,0x00,0x03,0x01, 0xF9});
            //read back nuc mode and apply
            cmdList.Add(camreg.GET_NUC_REG, new List<byte> { 0x53, 0x01, 0x03, 0x01, 0x05, 0xF9});

            //SET_TRIG
            cmdList.Add(camreg.SET_TRIG, new List<byte> { 0x53, 0x00, 0x03, 0x01, 0xF2 });
            //GET_TRIG
            cmdList.Add(camreg.GET_TRIG, new List<byte> { 0x53, 0x01, 0x03, 0x01, 0x05, 0xF2});

            //Temperature PCB1, PCB2, Sensor1, Sensor2
            cmdList.Add(camreg.GET_TMP_PCB1, new List<byte> { 0x53, 0x01, 0x03, 0x01, 0x05, 112 });
            cmdList.Add(camreg.GET_TMP_PCB2, new List<byte> { 0x53, 0x01, 0x03, 0x01, 0x05, 113 });
            cmdList.Add(camreg.GET_TMP_SEN1, new List<byte>{ 0x53,0x01,0x03,0x01,0x05, 110});
            cmdList.Add(camreg.GET_TMP_SEN2, new List<byte> { 0x53, 0x01, 0x03, 0x01, 0x05, 111 });

            // rom read get ,cam feature set
            cmdList.Add(camreg.GET_MAN_DATA, new List<byte> { 0x53, 0x05, 0x05, 0x0A, 0x03, 0x00, 0x00, 0x00 });
            cmdList.Add(camreg.GET_MAN_NEXT, new List<byte> { 0x53, 0x05, 0x05, 0x12, 0x03, 0x00, 0x00, 0x00 });

            // tec point 
            cmdList.Add(camreg.GET_TEC_PTHIGH, new List<byte> { 0x53, 0x01, 0x03, 0x01, 0x05, 0xFB });
            cmdList.Add(camreg.GET_TEC_PTLOW, new List<byte> { 0x53, 0x01, 0x03, 0x01, 0x05,0xFA });
            cmdList.Add(camreg.SET_TEC_PTHIGH, new List<byte> { 0x53,0x00,0x03,0x01,0xFB });
            cmdList.Add(camreg.SET_TEC_PTLOW, new List<byte> { 0x53, 0x00, 0x03, 0x01, 0xFA });
        }

        /// <summary>
        /// Must run before the register properties are used. It retries the state write up to five
        /// times, then reads the EEPROM block in two requests and fills eeprom from fixed byte
        /// offsets.
        /// </summary>
        public override void SetWriteMode()
        {
            // The counter doubles as the result flag. Success sets it to -2 and the decrement
            // makes it -3, which ends the loop. Five short replies walk it 5, 4, 3, 2, 1, 0, and
            // the check after the loop throws for any value above -2.
            int i = 5;
            while (i > 0)
            {
                Thread.Sleep(longsleep);
                sercom.sendData(SetCmd(camreg.SET_STATE, (byte)'R'));
                Thread.Sleep(longsleep);
                uint ar = sercom.readData(out var data);
                // A reply under two bytes counts as a failed attempt and adds a 500 ms pause on
                // top of the two longsleep waits.
                if (ar < 2)
                {
                    Thread.Sleep(500);
                }                
                else
                {
                    i = -2;
                }
                i--;
            }
            if (i > -2) throw new Exception("Failed to write state register 0x53");
            
            Thread.Sleep(longsleep);
            sercom.sendData(GetCmd(camreg.GET_MAN_DATA));
            Thread.Sleep(longsleep);
            uint res = sercom.readData(out var rdata);

            // The first reply must hold at least 12 bytes, although only bytes 0 to 9 are used
            // below.
            if (res < 12) throw new Exception("Failed to read eeprom start");
            // The serial number is little endian over bytes 0 and 1: 0x34 then 0x12 gives 0x1234,
            // which is 4660.
            eeprom.serial = rdata[0];
            eeprom.serial += ((uint)rdata[1]) << 8;
            eeprom.dateday = rdata[2];
            eeprom.datemonth = rdata[3];
            eeprom.dateyear = rdata[4];
            //first 5 letters of git hash commit
            eeprom.build = "";
            eeprom.build += ((char)rdata[5]).ToString(); 
            eeprom.build += ((char)rdata[6]).ToString();
            eeprom.build += ((char)rdata[7]).ToString();
            eeprom.build += ((char)rdata[8]).ToString();
            eeprom.build += ((char)rdata[9]).ToString();

            Thread.Sleep(longsleep);
            sercom.sendData(GetCmd(camreg.GET_MAN_NEXT));
            Thread.Sleep(longsleep);
            res = sercom.readData(out rdata);
            // The second reply must hold at least 20 bytes. Offsets 10 to 17 give four 16 bit
            // values, each low byte first: 0xE8 then 0x03 gives 1000.
            if (res < 20) throw new Exception("Failed to read eeprom end");

            eeprom.adc0 = rdata[10];
            eeprom.adc0 += rdata[11] << 8;
            eeprom.adc40 = rdata[12];
            eeprom.adc40 += rdata[13] << 8;
            eeprom.dac0 = rdata[14];
            eeprom.dac0 += rdata[15] << 8;
            eeprom.dac40 = rdata[16];
            eeprom.dac40 += rdata[17] << 8;
            Thread.Sleep(longsleep);
        }

        /// <summary>
        /// Sends one read command, waits shortsleep and returns the first byte of the reply, so
        /// each call reads one 8 bit register. A reply shorter than three bytes throws. Only
        /// clSerialException is caught, logged and rethrown; the plain Exception for a short reply
        /// is not of that type and passes straight out.
        /// </summary>
        protected override byte getMemData(byte[] regs,string msg)
        {
            byte ret = 0;
            try
            {
                sercom.sendData(regs);
                Thread.Sleep(shortsleep);
                uint i = sercom.readData(out var data);
                if (i<3)
                {
                    string s = "Can not read " + msg;
                Debug.WriteLine(s);
                throw new Exception(s);
                    
                }
                byte[] outdata = data.ToArray();
                ret = outdata[0];
            }
            catch (clSerialException msge)
            {
                string s = "Serial exception " + msge.ToString();
                Debug.WriteLine(s);
                throw msge;
            }
            return ret;
        }
        /// <summary>
        /// The setter writes through the base property before it updates the flag, so if that write
        /// throws, highgainmode keeps its old value.
        /// </summary>
        public override bool TrigGainHigh 
        {
            get { 
                // Reading the gain mode also refreshes the cached flag that Exposure depends on,
                // as the setter does.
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
        /// Four one-byte reads are joined big endian with e1 highest, then masked to the width that
        /// the cached gain mode uses.
        /// </summary>
        public override double Exposure
        {
            get
            {
                int e1 = getMemData(GetCmd(camreg.GET_EXP1), "Exposure 1");
                int e2 = getMemData(GetCmd(camreg.GET_EXP2), "Exposure 2");
                int e3 = getMemData(GetCmd(camreg.GET_EXP3), "Exposure 3");
                int e4 = getMemData(GetCmd(camreg.GET_EXP4), "Exposure 4");
               
                // For example, the bytes 0x00, 0x01, 0x86, 0xA0 give 0x186A0, which is 100000.
                ulong exp = ((ulong)e1 << 24) + ((ulong)e2 << 16) + ((ulong)e3 << 8) + (ulong)e4;
                // High gain keeps only the low 13 bits and reports ten times the count, so the
                // largest reading is 8191 × 10 = 81910. Normal mode keeps 20 bits, up to 1048575.
                if (highgainmode)
                {
                    exp = exp & 0x1fff;
                    return exp * 10;
                }
                else
                {
                    exp= exp & 0xfffff;
                    return exp;
                }
            }
            set
            {
                uint bits = 0;
                if (highgainmode)
                {
                    // Division truncates: 505 becomes 50 counts and reads back as 500. Any value
                    // of 81920 or more clamps to 8191.
                    bits = (uint)(value / 10);
                    bits = bits > 0x1fff ? 0x1fff : bits;
                }
                else 
                {
                    // The fraction is dropped, and values over 1048575 clamp to 0xfffff.
                    bits = (uint)(value);
                    bits = bits > 0xfffff ? 0xfffff : bits;
                }
                
                // Because bits is clamped to at most 20 significant bits, Exp1 is always zero
                // here, but all four bytes are still written.
                byte Exp1 = (byte)((0xff) & (bits >> 24));
                byte Exp2 = (byte)((0xff) & (bits >> 16));
                byte Exp3 = (byte)((0xff) & (bits >> 8));
                byte Exp4 = (byte)((0xff) & (bits));
                                
                // Bytes go out most significant first, and each needs a reply of at least two
                // bytes. A failure throws after the earlier bytes have already been written, so
                // the register is left partly updated.
                sercom.sendData(SetCmd(camreg.SET_EXP1,Exp1));
                Thread.Sleep(shortsleep);
                sercom.readData(out var data);               
                if (data.Count < 2)
                {
                    throw new Exception("Failed to write Exposure register"); 
                }
                   
                sercom.sendData(SetCmd(camreg.SET_EXP2, Exp2));
                Thread.Sleep(shortsleep);
                sercom.readData(out data);
                if (data.Count < 2)
                {
                    throw new Exception("Failed to write Exposure register");
                }

                sercom.sendData(SetCmd(camreg.SET_EXP3, Exp3));
                Thread.Sleep(shortsleep);
                sercom.readData(out data);
                if (data.Count < 2)
                {
                    throw new Exception("Failed to write Exposure register");
                }

                sercom.sendData(SetCmd(camreg.SET_EXP4, Exp4));
                Thread.Sleep(shortsleep);
                sercom.readData(out data);
                if (data.Count < 2)
                {
                    throw new Exception("Failed to write Exposure register");
                }
                                
            }

        }

        /// <summary>
        /// The four byte register holds the frame period as a count of clock cycles. The getter
        /// turns that count into frames per second and the setter does the reverse.
        /// </summary>
        public override double Fps
        {
            get
            {
                int e1 = getMemData(GetCmd(camreg.GET_FPS1), "Fps 1");
                int e2 = getMemData(GetCmd(camreg.GET_FPS2), "Fps 2");
                int e3 = getMemData(GetCmd(camreg.GET_FPS3), "Fps 3");
                int e4 = getMemData(GetCmd(camreg.GET_FPS4), "FPs 4");

                // Example: the bytes 0x00, 0x23, 0x9E, 0x3B give 2334267 counts, and 2334267 ×
                // 14.28 ns ≈ 0.03333 s, about 30 fps. A count of zero makes 1d / 0 return positive
                // infinity rather than throw.
                ulong fps = ((ulong)e1 << 24) + ((ulong)e2 << 16) + ((ulong)e3 << 8) + (ulong)e4;
                //one clock cycle is 14.28nanoseconds
                double micros = fps * 1.428e-8 ;

                double outfps = 1d / micros;
                return outfps;
            }
            set
            {
                // Rates below 0.01 are refused, capping the period at 100 s, about 7.0e9 counts;
                // counts past four bytes are clamped to 0xFFFFFFFF, about 61 s.
                if (value < 0.01) throw new Exception("Frame rate too small");                
                double fpstime = 1 / value; //time in seconds per frame
                // The cast truncates: 30 fps gives (1/30) / 1.428e-8 ≈ 2334267.4, which is written
                // as 2334267, the bytes 0x00, 0x23, 0x9E, 0x3B.
                ulong bits = (ulong)(fpstime / 1.428e-8);
                if (bits > 0xFFFFFFFF) bits = 0xFFFFFFFF;
                byte Exp1 = (byte)((0xff) & (bits >> 24));
                byte Exp2 = (byte)((0xff) & (bits >> 16));
                byte Exp3 = (byte)((0xff) & (bits >> 8));
                byte Exp4 = (byte)((0xff) & (bits));

                // This uses the same most-significant-first order and the same two-byte reply rule
                // as the Exposure setter. A failure part way leaves the earlier bytes written.
                sercom.sendData(SetCmd(camreg.SET_FPS1, Exp1));
                Thread.Sleep(shortsleep);
                sercom.readData(out var data);
                if (data.Count < 2)
                {
                    throw new Exception("Failed to write frame rate register");
                }

                sercom.sendData(SetCmd(camreg.SET_FPS2, Exp2));
                Thread.Sleep(shortsleep);
                sercom.readData(out data);
                if (data.Count < 2)
                {
                    throw new Exception("Failed to write frame rate register");
                }

                sercom.sendData(SetCmd(camreg.SET_FPS3, Exp3));
                Thread.Sleep(shortsleep);
                sercom.readData(out data);
                if (data.Count < 2)
                {
                    throw new Exception("Failed to write frame rate register");
                }

                sercom.sendData(SetCmd(camreg.SET_FPS4, Exp4));
                Thread.Sleep(shortsleep);
                sercom.readData(out data);
                if (data.Count < 2)
                {
                    throw new Exception("Failed to write frame rate register");
                }
            }
        }

    }

}
