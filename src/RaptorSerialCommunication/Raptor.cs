/*
 * Drives a camera over a serial link by reading and writing single-byte registers through a
 * SerialCom whose port has already been opened with Connect. Each register is named by a camreg
 * key, and its prefix bytes live in cmdList. GetCmd and SetCmd turn a key into a framed packet
 * that ends with endbyte and an XOR checksum. Reads go through getMemData, which sends the
 * register's command and then READ_REG. Writes send one SetCmd per byte and accept a reply of at
 * least two bytes. The properties convert between these raw bytes and values such as gain,
 * exposure, frame rate and temperatures, sleeping shortsleep or longsleep milliseconds between
 * steps.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using SerialCommunication;


namespace RaptorSerialCommunication
{
    /// <summary>
    /// The base class leaves cmdList empty, so every GetCmd and SetCmd returns an empty packet
    /// until entries are added. Most members are virtual so a camera model can replace them.
    /// </summary>
    public abstract class Raptor
    {
        protected string name;
        /// <summary>
        /// Delays in milliseconds passed to Thread.Sleep. longsleep is used around the state
        /// register (Ready, SetWriteMode), and shortsleep around every other register access.
        /// </summary>
        protected int longsleep = 100;
        protected int shortsleep = 50;
        /// <summary>
        /// Maps each register key to the bytes that come before the optional value, end byte and
        /// checksum. Every entry needs at least one byte, because the checksum starts from its
        /// first element.
        /// </summary>
        protected Dictionary<camreg, List<byte>> cmdList;
        protected SerialCom sercom;
        /// <summary>
        /// Appended after the command bytes (and after the value, for writes) and folded into the
        /// checksum.
        /// </summary>
        protected byte endbyte;
        /// <summary>
        /// Bit masks. mirrorbit, mirrorVbit, alcbit, invertbit, fanbit and tecbit select bits of
        /// camera register 0, agcbit a bit of register 1, and extbit, trigedgebit and higainbit
        /// bits of the trigger register.
        /// </summary>
        protected byte mirrorbit;
        protected byte mirrorVbit;
        protected byte alcbit;
        protected byte invertbit;
        protected byte fanbit;
        protected byte tecbit;
        protected byte agcbit;
        protected byte extbit;
        protected byte trigedgebit;
        protected byte higainbit;

        /// <summary>
        /// Stays false in this class and is exposed read-only through HGainUpdate.
        /// </summary>
        protected bool highgainupdate;
        
        /// <summary>
        /// brate defaults to 115200, and bcap and fcap to 0. This class only stores and exposes
        /// them.
        /// </summary>
        protected uint brate;
        public uint BaudRate { get { return brate; } }
        protected uint bcap;
        public uint BitCap { get { return bcap; } }
        protected uint fcap;
        public uint FeaCap { get { return fcap; } }

        /// <summary>
        /// Maps 1 to 12 to three-letter lowercase month names for Info. Any other value, including
        /// the 0 set by the constructor, gives "xxx".
        /// </summary>
        string ToMonth(int val)
        {
            string mon = "xxx";
            switch (val)
            {
                case 1:
                    mon = "jan";
                    break;
                case 2:
                    mon = "feb";
                    break;
                case 3:
                    mon = "mar";
                    break;
                case 4:
                    mon = "apr";
                    break;
                case 5:
                    mon = "may";
                    break;
                case 6:
                    mon = "jun";
                    break;
                case 7:
                    mon = "jul";
                    break;
                case 8:
                    mon = "aug";
                    break;
                case 9:
                    mon = "sep";
                    break;
                case 10:
                    mon = "oct";
                    break;
                case 11:
                    mon = "nov";
                    break;
                case 12:
                    mon = "dec";
                    break;
                default:
                    mon = "xxx";
                    break;
            }
            return mon;
        }
        /// <summary>
        /// Calibration and build data used by the temperature, TEC set-point and Info members. The
        /// constructor zeroes it, so GetSensorTemperature returns NaN until adc0 and adc40 hold
        /// distinct values.
        /// </summary>
        protected manData eeprom;

        public int  LSleep { get { return  longsleep; } set { longsleep = value; } }
        public int  SSleep { get { return shortsleep; } set { shortsleep = value; } }


    /// <summary>
    /// Stores the SerialCom without connecting it, and sets the default bit masks, an empty cmdList
    /// and zeroed eeprom fields.
    /// </summary>
    public Raptor(SerialCom s)
        {
            brate = 115200;
            endbyte = 0x50;
            mirrorbit = 0x80;
            mirrorVbit = 0x80;
            alcbit = 0x02;
            invertbit = 0x40;
            tecbit = 0x01;
            agcbit = 0x02;
            fanbit = 0x04;
            trigedgebit = 0x20;
            extbit = 0x40;
            higainbit = 0x06;
            name = "Raptor";

            cmdList = new Dictionary<camreg, List<byte>>();
            sercom = s;
            bcap = 0;
            fcap = 0;

            eeprom.adc0 = 0;
            eeprom.adc40 = 0;
            eeprom.dac0 = 0;
            eeprom.dac40 = 0;
            eeprom.dateday = 0;
            eeprom.datemonth = 0;
            eeprom.dateyear = 0;
            eeprom.serial = 0;
            eeprom.build = "";

            highgainupdate = false;

        }

        public override string ToString()
        {
            return name;
        }

        /// <summary>
        /// Builds a read packet: the stored bytes, then endbyte, then the XOR of all of them
        /// including endbyte. Stored bytes 0x10 0x20 give checksum 0x10^0x20^0x50 = 0x60 and packet
        /// 0x10 0x20 0x50 0x60. A key missing from cmdList yields an empty array. The stored list
        /// is copied, so cmdList itself is not changed.
        /// </summary>
        protected virtual byte[] GetCmd(camreg cmd)
        {
            byte[] regs = new byte[0];
            if (cmdList.ContainsKey(cmd) == false) return regs;

            List<byte> l = new List<byte>(cmdList[cmd]);


            byte csum = l[0];
            for (int i = 1; i < l.Count; i++)
            {
                csum = (byte)(csum ^ l[i]);
            }

            csum = (byte)(csum ^ endbyte);
            l.Add(endbyte);
            l.Add(csum);
            regs = l.ToArray();

            return regs;

        }

        /// <summary>
        /// Same framing as GetCmd, but value sits between the stored bytes and endbyte and is also
        /// XORed into the checksum. Stored 0x10 0x20 with value 0x05 gives 0x10 0x20 0x05 0x50
        /// 0x65.
        /// </summary>
        protected virtual byte[] SetCmd(camreg cmd, byte value)
        {
            byte[] regs = new byte[0];

            if (cmdList.ContainsKey(cmd) == false) return regs;

            List<byte> l = new List<byte>(cmdList[cmd]);


            byte csum = l[0];
            for (int i = 1; i < l.Count; i++)
            {
                csum = (byte)(csum ^ l[i]);
            }

            csum = (byte)(csum ^ value);
            csum = (byte)(csum ^ endbyte);
            l.Add(value);
            l.Add(endbyte);
            l.Add(csum);
            regs = l.ToArray();

            return regs;

        }

        /// <summary>
        /// Reads one register in two round trips: it sends regs, then sends READ_REG and returns
        /// the first byte of that second reply. An empty second reply throws with msg in the text.
        /// A library serial exception is logged and rethrown, and other exceptions pass through
        /// unchanged.
        /// </summary>
        protected virtual byte getMemData(byte[] regs, string msg)
        {
            byte ret = 0x00;
            try
            {
                sercom.sendData(regs);
                System.Threading.Thread.Sleep(shortsleep);

                List<byte> resp;
                // The reply to the address command is read and dropped; neither its content nor
                // its length is checked.
                sercom.readData(out resp);

                System.Threading.Thread.Sleep(shortsleep);
                sercom.sendData(GetCmd(camreg.READ_REG));
                System.Threading.Thread.Sleep(shortsleep);
                uint count = sercom.readData(out resp);

                if (count < 1)
                {
                    string s = "Can not read " + msg;
                    Debug.WriteLine(s);
                    throw new Exception(s);
                }
                byte[] tret = resp.ToArray();
                ret = tret[0];
            }
            catch (Euresys.clSerialException ex)
            {
                string es = "Serial exception " + ex.ToString();
                Debug.WriteLine(es);
                throw ex;
            }

            
            return ret;
        }

        /// <summary>
        /// Read-modify-write of camera register 0: it reads the current byte, sets or clears the
        /// bits in bit, and writes the whole byte back, so the other flags keep their values. For a
        /// current value 0x03 and bit 0x02, false writes 0x01 and true writes 0x03. A reply shorter
        /// than two bytes counts as a failed write.
        /// </summary>
        protected void setReg0bit(int bit, bool val)
        {

            int ret = getMemData(GetCmd(camreg.GET_CAM_REG0), "Cam Reg 0");

            if (val == true) ret = ret | bit;
            else ret = ret & ~bit;
            System.Threading.Thread.Sleep(shortsleep);
            sercom.sendData(SetCmd(camreg.SET_CAM_REG0, (byte)ret));
            System.Threading.Thread.Sleep(shortsleep);
            List<byte> resp;
            sercom.readData(out resp);
            if (resp.Count < 2)
            {
                throw new Exception("Can not write Register 0");
            }
        }

        /// <summary>
        /// True when any bit of the mask is set in register 0; for a one-bit mask, that means
        /// exactly that bit.
        /// </summary>
        protected bool getReg0bit(int bit)
        {
            int ret = getMemData(GetCmd(camreg.GET_CAM_REG0), "Cam Reg 0");

            ret = ret & bit;

            if (ret > 0) return true;
            else return false;
        }

        /// <summary>
        /// Same test as getReg0bit, on the trigger register. With the two-bit higainbit mask 0x06,
        /// either bit set gives true.
        /// </summary>
        protected bool getTrigbit(int bit)
        {
            int ret = getMemData(GetCmd(camreg.GET_TRIG), "Trigger Mode reg");

            if ((ret & bit) > 0) return true;
            else return false;
        }

        /// <summary>
        /// Clears the mask and then sets it again when val is true, so a mask such as higainbit
        /// sets or clears all its bits together.
        /// </summary>
        protected void setTrigbit(int bit, bool val)
        {

            int ret = getMemData(GetCmd(camreg.GET_TRIG), "Trigger Mode reg Ext");

            ret = ret & ~bit;
            if (val == true) ret = ret | bit;

            System.Threading.Thread.Sleep(shortsleep);
            sercom.sendData(SetCmd(camreg.SET_TRIG, (byte)ret));
            System.Threading.Thread.Sleep(shortsleep);
            List<byte> resp;
            sercom.readData(out resp);
            if (resp.Count < 2) throw new Exception("Can not write Trigger register");
        }

        /// <summary>
        /// Sends GET_STATE and reports true only when the first reply byte has bit 0x02 or 0x04
        /// set: 0x04 gives true and 0x01 false. An empty reply gives false, and the count test
        /// comes first so ret[0] is not read in that case.
        /// </summary>
        public virtual bool Ready
        {
            get
            {

                sercom.sendData(GetCmd(camreg.GET_STATE));
                System.Threading.Thread.Sleep(longsleep);
                List<byte> retBytes;
                uint count = sercom.readData(out retBytes);
                System.Threading.Thread.Sleep(longsleep);
                byte[] ret = retBytes.ToArray();

                if (count < 1 || (ret[0] & 0x06) == 0)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Writes 0x53 to the state register, trying up to five times and pausing 500 ms after each
        /// reply shorter than two bytes. retry doubles as a success flag: a good reply sets it to
        /// -2 and the decrement makes it -3, which ends the loop. Five failures leave it at 0,
        /// which is above -2, so the method throws.
        /// </summary>
        public virtual void SetWriteMode()
        {
            int retry = 5;

            while (retry > 0)
            {
                System.Threading.Thread.Sleep(longsleep);
                sercom.sendData(SetCmd(camreg.SET_STATE, 0x53));
                System.Threading.Thread.Sleep(longsleep);
                List<byte> retBytes;
                uint count = sercom.readData(out retBytes);
                if (count < 2)
                {
                    System.Threading.Thread.Sleep(500); retry--; continue;
                }

                retry = -2;

                retry--;
            }

            if (retry > -2) throw new Exception("Failed to write state register 0x53");

            System.Threading.Thread.Sleep(longsleep);

        }

        /// <summary>
        /// Combines the low four bits of the first register with the second register into a 12-bit
        /// value in steps of 1/16. MSB 0x01 and LSB 0x80 give 16 + 8 = 24.0. Readings above 127.94
        /// are made negative by subtracting 256, so 0x0F and 0xF0 give 255 - 256 = -1.0.
        /// </summary>
        public virtual float GetPCBTemperature()
        {

            int ret;
            float tmp = 0;
            ret = getMemData(GetCmd(camreg.GET_TMP_PCB1), "Temp PCB MSB");

            ret &= 0x0F;
            tmp = (ret * 16);


            ret = getMemData(GetCmd(camreg.GET_TMP_PCB2), "Temp PCB LSB");

            tmp = tmp + (ret / 16.0f);

            if (tmp > 127.94) tmp -= 256;

            return tmp;

        }

        /// <summary>
        /// Returns NaN when no calibration is stored, or when both points are equal, which would
        /// divide by zero below. Otherwise it reads the 12-bit sensor value at least twice and maps
        /// an average linearly, so that adc0 gives 0 and adc40 gives 40.
        /// </summary>
        public virtual float GetSensorTemperature()
        {
            if (eeprom.adc0 == 0 && eeprom.adc40 == 0) return Single.NaN;
            if (eeprom.adc0 == eeprom.adc40) return Single.NaN;

            int ret_adc;
            float t1 = 0;
            float t_old = 0;
            float t_new = 0;

            ret_adc = getMemData(GetCmd(camreg.GET_TMP_SEN1), "Temp Sensor MSB");

            ret_adc &= 0x0F;
            t1 = (ret_adc * 256);

            ret_adc = getMemData(GetCmd(camreg.GET_TMP_SEN2), "Temp Sensor LSB");
            t1 = t1 + ret_adc;

            ret_adc = getMemData(GetCmd(camreg.GET_TMP_SEN1), "Temp Sensor MSB");

            ret_adc &= 0x0F;
            t_old = (ret_adc * 256);

            ret_adc = getMemData(GetCmd(camreg.GET_TMP_SEN2), "Temp Sensor LSB");
            t_old = t_old + ret_adc;

            // Two readings more than 128 counts apart are not averaged directly. Up to four more
            // readings are taken until one lies within 128 of either earlier reading, and NaN is
            // returned if none does.
            if (Math.Abs(t1 - t_old) > 128)
            {
                int retry = 4;
                do
                {

                    ret_adc = getMemData(GetCmd(camreg.GET_TMP_SEN1), "Temp Sensor MSB");

                    ret_adc &= 0x0F;
                    t_new = (ret_adc * 256);

                    ret_adc = getMemData(GetCmd(camreg.GET_TMP_SEN2), "Temp Sensor LSB");
                    t_new = t_new + ret_adc;

                    retry--;

                } while (Math.Abs(t_new - t1) > 128 && Math.Abs(t_new - t_old) > 128 && retry > 0);

                if (Math.Abs(t_new - t1) > 128 && Math.Abs(t_new - t_old) > 128)
                {
                    return Single.NaN;
                }

                // Averages the newest reading with whichever earlier reading is closer to it. For
                // t1 = 1000, t_old = 1500 and t_new = 1480, the result is (1480 + 1500) / 2 =
                // 1490.
                if (Math.Abs(t_new - t1) > Math.Abs(t_new - t_old))
                {
                    t_old = (t_new + t_old) / 2;
                }
                else
                {
                    t_old = (t_new + t1) / 2;
                }
            }
            else
            {
                t_old = (t1 + t_old) / 2;
            }

            // Example: adc0 = 1000 and adc40 = 2000 give slope 0.04 and intercept -40, so a
            // reading of 1500 returns 20.
            float slope = ((Single)40.0 / (eeprom.adc40 - eeprom.adc0));
            float intcpt = (Single)(-1.0 * (slope * eeprom.adc0));
            return (float)(t_old * slope + intcpt);
        }

        /// <summary>
        /// Converts between a temperature and the set-point count with the dac0/dac40 pair, using
        /// the same linear mapping as the sensor reading. The getter adds the high register shifted
        /// by 8 to the low register. The setter inverts the mapping, truncates to an integer, and
        /// writes the high register and then the low one.
        /// </summary>
        public virtual float TEC_SetPoint
        {
            get
            {
                int ret = getMemData(GetCmd(camreg.GET_TEC_PTHIGH), "TEC get Set Point High");

                float temp = ret << 8;
                ret = getMemData(GetCmd(camreg.GET_TEC_PTLOW), "TEC get Set Point Low");
                temp = temp + ret;

                float slope = ((Single)40.0 / (eeprom.dac40 - eeprom.dac0));
                float intcpt = (Single)(-1.0 * (slope * eeprom.dac0));
                return (float)(temp * slope + intcpt);

            }

            set
            {

                float slope = ((Single)40.0 / (eeprom.dac40 - eeprom.dac0));
                float intcpt = (Single)(-1.0 * (slope * eeprom.dac0));
                // Example: dac0 = 0 and dac40 = 4000 give slope 0.01, so 20 becomes 2000 = 0x7D0,
                // written as high 0x07 and low 0xD0. The 0x0F mask keeps only 12 bits of the
                // count.
                int i = (int)((value - intcpt) / slope);
                byte b1 = (byte)((i >> 8) & 0x0F);
                sercom.sendData(SetCmd(camreg.SET_TEC_PTHIGH, b1));
                System.Threading.Thread.Sleep(shortsleep);
                List<byte> resp;
                sercom.readData(out resp);
                if (resp.Count < 2) throw new Exception("Can not write TEC SetPoint High register");

                b1 = (byte)(i & 0xFF);
                sercom.sendData(SetCmd(camreg.SET_TEC_PTLOW, b1));
                System.Threading.Thread.Sleep(shortsleep);
                sercom.readData(out resp);
                if (resp.Count < 2) throw new Exception("Can not write TEC SetPoint Low register");

            }
        }

        /// <summary>
        /// Reads true only for the exact register value 0x43. Writes 0x43 for true and 0x22 for
        /// false.
        /// </summary>
        public virtual bool Sharp
        {
            get
            {
                int ret = getMemData(GetCmd(camreg.GET_CONVOL), "Sharp reg");

                if (ret == 0x43) return true;
                else return false;
            }
            set
            {
                sercom.sendData(SetCmd(camreg.SET_CONVOL, (value == true) ? (byte)0x43 : (byte)0x22));
                System.Threading.Thread.Sleep(shortsleep);
                List<byte> resp;
                sercom.readData(out resp);
                if (resp.Count < 2) throw new Exception("Can not write Sharp register");
            }
        }

        /// <summary>
        /// ALC, TEC, Invert, Fan, HMirror and VMirror each map to one mask of camera register 0
        /// through getReg0bit and setReg0bit. Every set reads the register again before writing it.
        /// </summary>
        public virtual bool ALC
        {
            get
            {
                return getReg0bit(alcbit);

            }
            set { setReg0bit(alcbit, value); }
        }

        public virtual bool TEC
        {
            get
            {
                return getReg0bit(tecbit);

            }
            set { setReg0bit(tecbit, value); }
        }

        public virtual bool Invert
        {
            get
            {
                return getReg0bit(invertbit);

            }
            set { setReg0bit(invertbit, value); }
        }


        public virtual bool Fan
        {
            get
            {
                return getReg0bit(fanbit);

            }
            set
            {
                setReg0bit(fanbit, value);
            }
        }

        public virtual bool HMirror
        {
            get
            {
                return getReg0bit(mirrorbit);

            }
            set { setReg0bit(mirrorbit, value); }
        }
        public virtual bool VMirror
        {
            get
            {
                return getReg0bit(mirrorVbit);

            }
            set { setReg0bit(mirrorVbit, value); }
        }

        /// <summary>
        /// Same read-modify-write pattern as setReg0bit, applied to agcbit of camera register 1.
        /// </summary>
        public virtual bool AGC
        {
            get
            {
                int ret = getMemData(GetCmd(camreg.GET_CAM_REG1), "Cam Reg 1");

                if ((ret & agcbit) > 0) return true;
                else return false;

            }
            set
            {

                int ret = getMemData(GetCmd(camreg.GET_CAM_REG1), "Cam Reg 1");

                ret = ret & ~agcbit;
                if (value == true) ret = ret | agcbit;

                System.Threading.Thread.Sleep(shortsleep);
                sercom.sendData(SetCmd(camreg.SET_CAM_REG1, (byte)ret));
                System.Threading.Thread.Sleep(shortsleep);
                List<byte> resp;
                sercom.readData(out resp);
                if (resp.Count < 2) throw new Exception("Can not write Register 1");
            }
        }

        /// <summary>
        /// Reads true only when both 0x20 and 0x40 are set in the NUC register.
        /// </summary>
        public virtual bool NUC
        {
            get
            {
                int ret = getMemData(GetCmd(camreg.GET_NUC_REG), "NUC Reg");

                if ((ret & (0x20)) > 0 && (ret & (0x40)) > 0) return true;
                else return false;

            }
            set
            {

                int ret = getMemData(GetCmd(camreg.GET_NUC_REG), "NUC Reg");

                // Mask 0x8F keeps bit 0x80 and the low nibble and clears 0x10, 0x20 and 0x40, so
                // TestPat's bit is cleared too. Starting from 0xFF, true writes 0xEF and false
                // writes 0xCF.
                ret &= 0x8f;
                if (value == true) ret |= 0x60;
                else ret |= 0x40;

                System.Threading.Thread.Sleep(shortsleep);
                sercom.sendData(SetCmd(camreg.SET_NUC_REG, (byte)ret));
                System.Threading.Thread.Sleep(shortsleep);
                List<byte> resp;
                sercom.readData(out resp);
                if (resp.Count < 2) throw new Exception("Can not write Register NUC");
            }
        }

        /// <summary>
        /// Shares the NUC register with NUC. Setting true clears 0x20 and 0x40 and sets only 0x10,
        /// so NUC then reads false; setting false sets 0x40.
        /// </summary>
        public virtual bool TestPat
        {
            get
            {
                int ret = getMemData(GetCmd(camreg.GET_NUC_REG), "NUC Reg");

                if ((ret & 0x10) > 0) return true;
                else return false;
            }
            set
            {

                int ret = getMemData(GetCmd(camreg.GET_NUC_REG), "NUC Reg");

                ret &= 0x8f;
                if (value == true) ret |= 0x10;
                else ret |= 0x40;

                System.Threading.Thread.Sleep(shortsleep);
                sercom.sendData(SetCmd(camreg.SET_NUC_REG, (byte)ret));
                System.Threading.Thread.Sleep(shortsleep);
                List<byte> resp;
                sercom.readData(out resp);
                if (resp.Count < 2) throw new Exception("Can not write Register NUC");
            }
        }


        /// <summary>
        /// TrigExt, TrigGoingUp and TrigGainHigh each map to one mask of the trigger register
        /// through getTrigbit and setTrigbit.
        /// </summary>
        public virtual bool TrigExt
        {
            get
            {
                return getTrigbit(extbit);
            }
            set { setTrigbit(extbit, value); }
        }

        public virtual bool TrigGoingUp
        {
            get
            {
                return getTrigbit(trigedgebit);
            }
            set { setTrigbit(trigedgebit, value); }
        }

        public virtual bool TrigGainHigh
        {
            get
            {
                return getTrigbit(higainbit);
            }
            set { setTrigbit(higainbit, value); }
        }

        /// <summary>
        /// Gain is an unsigned 8.8 fixed-point value split over two registers. 1.5 becomes 384 =
        /// 0x0180, written as 0x01 and then 0x80, and reading those bytes back gives 384 / 256 =
        /// 1.5. Values are truncated to steps of 1/256, and bits above 16 are dropped.
        /// </summary>
        public virtual float Gain
        {
            get
            {

                int ret1 = getMemData(GetCmd(camreg.GET_GAIN1), "Gain 1");
                int ret2 = getMemData(GetCmd(camreg.GET_GAIN2), "Gain 2");


                uint ret64 = (uint)(ret1 << 8) + (uint)(ret2);

                return ret64 / (float)(256);

            }

            set
            {
                uint i = (uint)(value * 256);
                byte b1 = (byte)(0xFF & ((i >> 8)));
                byte b2 = (byte)(0xFF & (i));

                sercom.sendData(SetCmd(camreg.SET_GAIN1, b1));
                System.Threading.Thread.Sleep(shortsleep);
                List<byte> resp;
                sercom.readData(out resp);

                if (resp.Count < 2)
                {
                    throw new Exception("Failed to write Gain register");
                }

                sercom.sendData(SetCmd(camreg.SET_GAIN2, b2));
                System.Threading.Thread.Sleep(shortsleep);
                sercom.readData(out resp);

                if (resp.Count < 2)
                {
                    throw new Exception("Failed to write Gain register");
                }
            }
        }

        /// <summary>
        /// Exposure is a 32-bit count of 0.025 units spread over four registers, most significant
        /// first. The setter clamps the count to 20 through 536870911 (0x1FFFFFFF), so 10 becomes
        /// 400 = 0x190, sent as 0x00, 0x00, 0x01, 0x90. A failed write throws after the earlier
        /// bytes have already been sent.
        /// </summary>
        public virtual double Exposure
        {
            get
            {
                int ret1 = getMemData(GetCmd(camreg.GET_EXP1), "Exposure 1");
                int ret2 = getMemData(GetCmd(camreg.GET_EXP2), "Exposure 2");
                int ret3 = getMemData(GetCmd(camreg.GET_EXP3), "Exposure 3");
                int ret4 = getMemData(GetCmd(camreg.GET_EXP4), "Exposure 4");


                ulong ret64 = ((ulong)ret1 << 24) + ((ulong)ret2 << 16) + ((ulong)ret3 << 8) + (ulong)ret4;


                return ret64 * 0.025;
            }
            set
            {
                ulong ret = (ulong)(value / 0.025);
                if (ret > 536870911) ret = 536870911;
                if (ret < 20) ret = 20;

                byte b1 = (byte)(0xFF & (ret >> 24));
                byte b2 = (byte)(0xFF & (ret >> 16));
                byte b3 = (byte)(0xFF & (ret >> 8));
                byte b4 = (byte)(0xFF & (ret));

                sercom.sendData(SetCmd(camreg.SET_EXP1, b1));
                System.Threading.Thread.Sleep(shortsleep);
                List<byte> resp;
                sercom.readData(out resp);

                if (resp.Count < 2)
                {
                    throw new Exception("Failed to write Exposure register");
                }

                sercom.sendData(SetCmd(camreg.SET_EXP2, b2));
                System.Threading.Thread.Sleep(shortsleep);
                sercom.readData(out resp);

                if (resp.Count < 2)
                {
                    throw new Exception("Failed to write Exposure register");
                }

                sercom.sendData(SetCmd(camreg.SET_EXP3, b3));
                System.Threading.Thread.Sleep(shortsleep);
                sercom.readData(out resp);

                if (resp.Count < 2)
                {
                    throw new Exception("Failed to write Exposure register");
                }

                sercom.sendData(SetCmd(camreg.SET_EXP4, b4));
                System.Threading.Thread.Sleep(shortsleep);
                sercom.readData(out resp);

                if (resp.Count < 2)
                {
                    throw new Exception("Failed to write Exposure register");
                }

            }
        }

        /// <summary>
        /// The registers hold the frame period as a 32-bit count of 25 ns ticks, and the getter
        /// returns its reciprocal; a zero count gives positive infinity. The setter rejects rates
        /// below 0.01, which caps the period at 100 s, or 4,000,000,000 ticks, within 32 bits.
        /// Example: 25 gives 0.04 s / 25 ns = 1,600,000 = 0x186A00, sent as 0x00, 0x18, 0x6A, 0x00.
        /// </summary>
        public virtual double Fps
        {

            get
            {
                int ret1 = getMemData(GetCmd(camreg.GET_FPS1), "Fps 1");
                int ret2 = getMemData(GetCmd(camreg.GET_FPS2), "Fps 2");
                int ret3 = getMemData(GetCmd(camreg.GET_FPS3), "Fps 3");
                int ret4 = getMemData(GetCmd(camreg.GET_FPS4), "FPs 4");

                ulong ret64 = ((ulong)ret1 << 24) + ((ulong)ret2 << 16) + ((ulong)ret3 << 8) + (ulong)ret4;

                double temp = ret64 * 25E-9;
                double temp2 = 1 / temp;
                return temp2;
            }

            set
            {
                if (value < 0.01) throw new Exception("Frame rate too small");

                double temp = 1 / value;
                ulong ret = (ulong)(temp / 25E-9);

                byte b1 = (byte)(0xFF & (ret >> 24));
                byte b2 = (byte)(0xFF & (ret >> 16));
                byte b3 = (byte)(0xFF & (ret >> 8));
                byte b4 = (byte)(0xFF & (ret));



                sercom.sendData(SetCmd(camreg.SET_FPS1, b1));
                System.Threading.Thread.Sleep(shortsleep);
                List<byte> resp;
                sercom.readData(out resp);

                if (resp.Count < 2)
                {
                    throw new Exception("Failed to write frame rate register");
                }

                sercom.sendData(SetCmd(camreg.SET_FPS2, b2));
                System.Threading.Thread.Sleep(shortsleep);
                sercom.readData(out resp);

                if (resp.Count < 2)
                {
                    throw new Exception("Failed to write frame rate register");
                }

                sercom.sendData(SetCmd(camreg.SET_FPS3, b3));
                System.Threading.Thread.Sleep(shortsleep);
                sercom.readData(out resp);

                if (resp.Count < 2)
                {
                    throw new Exception("Failed to write frame rate register");
                }

                sercom.sendData(SetCmd(camreg.SET_FPS4, b4));
                System.Threading.Thread.Sleep(shortsleep);
                sercom.readData(out resp);

                if (resp.Count < 2)
                {
                    throw new Exception("Failed to write frame rate register");
                }

            }
        }

        /// <summary>
        /// Formats the eeprom fields as one line, with the month shown as its three-letter name
        /// from ToMonth.
        /// </summary>
        public virtual string Info
        {
            get
            {
                string month = ToMonth(eeprom.datemonth);
                return (String.Format("SN : {0} build date : {1}/{2}/{3} build code : >{4}<", eeprom.serial, eeprom.dateday, month, eeprom.dateyear, eeprom.build));
            }
        }

        public virtual bool HGainUpdate { get {return highgainupdate; } }

        /// <summary>
        /// Both accessors throw in this class; a camera model that supports a region of interest
        /// can override them.
        /// </summary>
        public virtual RoiStruct Roi
        {

            get { throw new Exception("Roi not available for selected camera"); }
            set { throw new Exception("Roi not availble for selected camera"); }
        }

    }
}
