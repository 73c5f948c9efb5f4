/*
 * Drives a second camera model through the same base class. The constructor fills cmdList with
 * byte prefixes, including a gain mode register at 0xD7, and the overrides exchange them through
 * sercom one request and reply at a time. SetWriteMode must succeed first: it switches state with
 * up to five attempts, then fills eeprom from two replies. Exposure scales a four byte count by
 * 0.01389, and the frame period is a four byte count of 13.89 ns cycles; both are written most
 * significant first. NUC does a read-modify-write of its register, and TrigGainHigh reads and
 * writes the gain mode register directly, with no cached flag.
 */
using System;
using System.Collections.Generic;
using SerialCommunication;
using Euresys;
using System.Diagnostics;
using System.Threading;

namespace RaptorSerialCommunication
{
    public class CameraOwl640SWIR:Raptor
    {
    //get read write register for exposure funtion, motor size of bits of exposure register
    public CameraOwl640SWIR(SerialCom s):base(s)
    {
            name = "Owl-640-SWIR";
            bcap = 6888;
            fcap = 243;

            //microblaze reset and state control magic bytes
            cmdList.Add(camreg.MICRO_RESET,new List<byte> {0x55, 0x99, 0x66, 0x11 });
            cmdList.Add(camreg.SET_STATE, new List<byte> { 0x4F });
            cmdList.Add(camreg.GET_STATE, new List<byte> { 0x49 });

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

            //SET_TRIG
            cmdList.Add(camreg.SET_TRIG, new List<byte> { 0x53, 0x00, 0x03, 0x01, 0xF2 });
            //GET_TRIG
            cmdList.Add(camreg.GET_TRIG, new List<byte> { 0x53, 0x01, 0x03, 0x01, 0x05, 0xF2});

            //set nuc mode and apply          
            cmdList.Add(camreg.SET_NUC_REG, new List<byte> { 0x53,0x00,0x03,0x01, 0xF9});
            //read back nuc mode and apply
            cmdList.Add(camreg.GET_NUC_REG, new List<byte> { 0x53, 0x01, 0x03, 0x01, 0x05, 0xF9});

            //Temperature PCB1, PCB2, Sensor1, Sensor2
            cmdList.Add(camreg.GET_TMP_PCB1, new List<byte> { 0x53, 0x01, 0x03, 0x01, 0x05, 112 });
            cmdList.Add(camreg.GET_TMP_PCB2, new List<byte> { 0x53, 0x01, 0x03, 0x01, 0x05, 113 });
            cmdList.Add(camreg.GET_TMP_SEN1, new List<byte>{ 0x53,0x01,0x03,0x01,0x05, 110});
            cmdList.Add(camreg.GET_TMP_SEN2, new List<byte> { 0x53, 0x01, 0x03, 0x01, 0x05, 111 });
            
            //frame rate get and set
            cmdList.Add(camreg.GET_FPS1, new List<byte> { 0x53, 0x01, 0x03, 0x01, 0x05, 0xDD}); // read fps
            cmdList.Add(camreg.GET_FPS2, new List<byte> { 0x53, 0x01, 0x03, 0x01, 0x05, 0xDE });
            cmdList.Add(camreg.GET_FPS3, new List<byte> { 0x53, 0x01, 0x03, 0x01, 0x05, 0xDF });
            cmdList.Add(camreg.GET_FPS4, new List<byte> { 0x53, 0x01, 0x03, 0x01, 0x05, 0xE0 });

            cmdList.Add(camreg.SET_FPS1, new List<byte> { 0x53, 0x00, 0x03, 0x01, 0xDD }); // set fps
            cmdList.Add(camreg.SET_FPS2, new List<byte> { 0x53, 0x00, 0x03, 0x01, 0xDE });
            cmdList.Add(camreg.SET_FPS3, new List<byte> { 0x53, 0x00, 0x03, 0x01, 0xDF });
            cmdList.Add(camreg.SET_FPS4, new List<byte> { 0x53, 0x00, 0x03, 0x01, 0xE0 });

            // gain register

            cmdList.Add(camreg.GET_GAIN_MODE, new List<byte> { 0x53, 0x01, 0x03, 0x01, 0x05, 0xD7 }); 
            cmdList.Add(camreg.SET_GAIN_MODE, new List<byte> { 0x53, 0x00, 0x03, 0x01, 0xD7 });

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
        /// Uses the same five-attempt state write as the other model, with 0x52 as the state byte.
        /// Five short replies leave the counter at 0 and the method throws, while success forces
        /// the counter to -3.
        /// </summary>
        public override void SetWriteMode()
        {
            int i = 5;
            while (i > 0)
            {
                Thread.Sleep(longsleep);
                sercom.sendData(SetCmd(camreg.SET_STATE, 0x52));
                Thread.Sleep(longsleep);
                uint ar = sercom.readData(out var data);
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
            // The EEPROM request goes out twice, with a longsleep after each, before a single
            // read. The 12 byte minimum applies to whatever that one read returns.
            sercom.sendData(GetCmd(camreg.GET_MAN_DATA));
            Thread.Sleep(longsleep);
            uint res = sercom.readData(out var rdata);

            if (res < 12) throw new Exception("Failed to read eeprom start");
            // The serial number is bytes 0 and 1, low byte first. Day, month and year are the
            // single bytes 2 to 4, and bytes 5 to 9 become one char each.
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
            // The second reply needs 20 bytes. Bytes 10 to 17 form four 16 bit values, low byte
            // first: 0xE8 then 0x03 gives 1000.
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
        /// Makes one request, waits shortsleep and does one read. The result is the first reply
        /// byte, and replies under three bytes throw. Only clSerialException is caught, logged and
        /// rethrown; the plain Exception for a short reply passes out unlogged by this catch.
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
        /// The getter joins four bytes big endian and multiplies by 0.01389. The setter divides by
        /// 0.01389, truncates, and clamps the count to the range 36 to 0xFFFFFFFF.
        /// </summary>
        public override double Exposure
        {
            get
            {
                int e1 = getMemData(GetCmd(camreg.GET_EXP1), "Exposure 1");
                int e2 = getMemData(GetCmd(camreg.GET_EXP2), "Exposure 2");
                int e3 = getMemData(GetCmd(camreg.GET_EXP3), "Exposure 3");
                int e4 = getMemData(GetCmd(camreg.GET_EXP4), "Exposure 4");
               
                // Example: the bytes 0x00, 0x01, 0x19, 0x3A give 71994 counts, which read back as
                // 71994 × 0.01389 ≈ 999.997. Writing 1000 produces that same count, since 1000 /
                // 0.01389 ≈ 71994.2.
                ulong exp = ((ulong)e1 << 24) + ((ulong)e2 << 16) + ((ulong)e3 << 8) + (ulong)e4;
            return exp*0.01389;
            }
            set
            {
                ulong bits = (ulong)(value / 0.01389);
                if (bits > 0xFFFFFFFF) bits = 0xFFFFFFFF;
                // Because of the lower clamp, any request under about 0.5 (36 × 0.01389 = 0.50004)
                // is written as 36 counts.
                if (bits < 36) bits = 36;
                // The (int) casts can wrap for counts above int.MaxValue, but masking with 0xff
                // keeps the low byte of each shift, so the split holds across the full four byte
                // range.
                byte Exp1 = (byte)((0xff) & (int)(bits >> 24));
                byte Exp2 = (byte)((0xff) & (int)(bits >> 16));
                byte Exp3 = (byte)((0xff) & (int)(bits >> 8));
                byte Exp4 = (byte)((0xff) & (int)(bits));
                                
                // Bytes go out most significant first, and each needs a reply of at least two
                // bytes. A failure throws with the earlier bytes already written.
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

        public override double Fps
        {
            get
            {
                int e1 = getMemData(GetCmd(camreg.GET_FPS1), "Fps 1");
                int e2 = getMemData(GetCmd(camreg.GET_FPS2), "Fps 2");
                int e3 = getMemData(GetCmd(camreg.GET_FPS3), "Fps 3");
                int e4 = getMemData(GetCmd(camreg.GET_FPS4), "FPs 4");

                // Example: a count of 2399808 gives 2399808 × 13.89 ns ≈ 0.033333 s, about 30.0
                // fps. A zero count makes the division return positive infinity.
                ulong fps = ((ulong)e1 << 24) + ((ulong)e2 << 16) + ((ulong)e3 << 8) + (ulong)e4;
                //one clock cycle is 13.89nanoseconds
                double micros = fps  * 1.389e-8;

                double outfps = 1d / micros;
                return outfps;
            }
            set
            {
                // Rates below 0.01 are refused, which keeps the period at no more than 100 s;
                // counts past the four byte register are clamped to 0xFFFFFFFF, about 60 s.
                if (value < 0.01) throw new Exception("Frame rate too small");
                double fpstime = 1 / value; //time in seconds per frame
                // The cast truncates, so 30 fps gives (1/30) / 1.389e-8 ≈ 2399808.1, written as
                // 2399808. Dropping the fraction shortens the period slightly, so the rate read
                // back can sit a hair above the one requested.
                ulong bits = (ulong)(fpstime / 1.389e-8);
                if (bits > 0xFFFFFFFF) bits = 0xFFFFFFFF;
                byte Exp1 = (byte)((0xff) & (int)(bits >> 24));
                byte Exp2 = (byte)((0xff) & (int)(bits >> 16));
                byte Exp3 = (byte)((0xff) & (int)(bits >> 8));
                byte Exp4 = (byte)((0xff) & (int)(bits));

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
       
        /// <summary>
        /// Reads as true only when both 0x20 and 0x10 are set in the register; either bit alone
        /// reads as false.
        /// </summary>
        public override bool NUC
        {
            get
            {
                int nucm = getMemData(GetCmd(camreg.GET_NUC_REG),"NUC Reg");
                if ((nucm & 0x20) > 0 && (nucm & 0x10) > 0) //bit 5 of the nuc register manual control onoff bit 4 auto nuc onoff
                    return true;
                else
                    return false;
            }
            set
            {
                // Read-modify-write: the low four bits are kept and bits 4 to 7 are cleared, then
                // 0x30 is set when enabling. Example: 0xC5 becomes 0x05 when disabling and 0x35
                // when enabling, so bits 6 and 7 are always cleared.
                int nucr = getMemData(GetCmd(camreg.GET_NUC_REG),"NUC Reg");
                nucr = nucr & 0xf;
                if (value) nucr = nucr | 0x30;
                
                Thread.Sleep(shortsleep);
                // The write is sent only after the read above succeeds, because getMemData throws
                // on a short reply. A reply to the write under two bytes then throws.
                sercom.sendData(SetCmd(camreg.SET_NUC_REG,(byte)nucr));
                Thread.Sleep(shortsleep);
                sercom.readData(out var data);
                if (data.Count < 2)
                    throw new Exception("Can not write Register NUC");                      
            }
        }
        /// <summary>
        /// Goes straight to the gain mode register with no cached state. The getter returns true
        /// only for exactly 0x6d; any other value, including 0xed, reads as false. The setter
        /// writes 0x6d for true and 0xed for false, then needs a reply of at least two bytes.
        /// </summary>
        public override bool TrigGainHigh
        {
            get
            {
                int data = getMemData(GetCmd(camreg.GET_GAIN_MODE), "Gain mode reg");
                if (data == 0x6d)
                    return true;
                else 
                    return false;

            }
            set
            {
                sercom.sendData(SetCmd(camreg.SET_GAIN_MODE, value ? (byte)0x6d : (byte)0xed));
                Thread.Sleep(shortsleep);
                sercom.readData(out var data);
                if (data.Count < 2)
                    throw new Exception("Can not write Gain mode register");
            }
        }

    }

}
