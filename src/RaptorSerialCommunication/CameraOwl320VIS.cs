/*
 * Drives one camera model over a serial link by turning each named register operation into a byte
 * frame built from the cmdList table and sending it through sercom. GetCmd and SetCmd build each
 * frame from a table prefix, an optional value byte and the endbyte terminator. getMemData adds
 * the select-then-READ_REG readback used by the exposure, frame rate, flag and ROI getters.
 * SetWriteMode loads calibration into eeprom, which the sensor temperature and TEC set-point
 * conversions then depend on. Four-byte registers are written as four single-byte commands,
 * highest byte first, each followed by a fixed pause.
 */
using System;
using System.IO.Ports;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Euresys;


namespace RaptorSerialCommunication
{
    /// <summary>
    /// Declares no fields of its own and keeps all its state in inherited members (sercom, cmdList,
    /// eeprom, the sleep lengths), which the constructor sets up.
    /// </summary>
    public class CameraOwl320VIS:Raptor
    {
        /// <summary>
        /// Fixes the link speed and the two pause lengths used by every Thread.Sleep below, in
        /// milliseconds, then sets the capability bitmasks and fills the command table.
        /// </summary>
        public CameraOwl320VIS(SerialCommunication.SerialCom s):base(s)
        {
           //Default baudrate
            brate = 9600;
            shortsleep = 150;
            longsleep = 300;
            //Name
            name = "OWL-320-VIS-SWIR OW1.7-VS-CL-S";
            //Available functions
            bcap += 8;
            // With the 8 above, these flags sum to 8+32+512+2048+4096 = 6696. Each is a distinct
            // power of two, so each += sets one bit. The sum is added onto whatever bcap already
            // held, whereas fcap below is first reset to 1.
            bcap += 32;
            bcap += 512;
            bcap += 2048;
            bcap += 4096;
            // available features
            fcap = 1;
            // fcap ends at 1+2+16+32+128+64+256+512 = 1011. No bit repeats, so the order of the
            // additions does not matter.
            fcap += 2;
            fcap += 16;
            fcap += 32;
            fcap += 128;
            fcap += 64;
            fcap += 256;
            fcap += 512;
            #region inits raptorregs in order to have a readable code
            // Each entry is only a command prefix: GetCmd appends endbyte, and SetCmd appends a
            // value byte and then endbyte, so no entry holds the terminator. For exposure, frame
            // rate, ROI, trigger, NUC and CAM_REG0, the SET_ and GET_ entries end in the same byte
            // and differ only in the third byte.
            cmdList.Add(camreg.SET_STATE, new List<byte> { (byte)'O' });      // state register
            cmdList.Add(camreg.GET_STATE, new List<byte> { (byte)'I' });      // state register
            cmdList.Add(camreg.SET_INIT_PORT, new List<byte> { (byte)'W', 0b00000010 }); //state0 //clear ROM Erase (M25p40 Umbilical Memory)
            cmdList.Add(camreg.GET_MAN_DATA, new List<byte> { (byte)'S', (byte)0b10101110, 5, 1, 0, 0, 2, 0 }); //dummy cmd:get data from manufacture 
            cmdList.Add(camreg.GET_MAN_NEXT, new List<byte> { (byte)'S', (byte)0b10101111 });//cmd:get next data from manufacturer
            cmdList.Add(camreg.READ_REG, new List<byte> { (byte)'S', (byte)0b11100011, 0b01 });//read data from fgpa:factory reg & AGC reg & NUC reg...{cmd',read register,num reg}
            cmdList.Add(camreg.SET_EXP1, new List<byte> { (byte)'S', (byte)0b11100010, 0b10, 0b11101110 });//set reg exp1
            cmdList.Add(camreg.SET_EXP2, new List<byte> { (byte)'S', (byte)0b11100010, 0b10, 0b11101111 });//set reg exp2
            cmdList.Add(camreg.SET_EXP3, new List<byte> { (byte)'S', (byte)0b11100010, 0b10, 0b11110000 });//set reg exp3
            cmdList.Add(camreg.SET_EXP4, new List<byte> { (byte)'S', (byte)0b11100010, 0b10, 0b11110001 });//set reg exp4
            cmdList.Add(camreg.GET_EXP1, new List<byte> { (byte)'S', (byte)0b11100010, 0b01, 0b11101110 });//read reg exp1
            cmdList.Add(camreg.GET_EXP2, new List<byte> { (byte)'S', (byte)0b11100010, 0b01, 0b11101111 });//read reg exp2
            cmdList.Add(camreg.GET_EXP3, new List<byte> { (byte)'S', (byte)0b11100010, 0b01, 0b11110000 });//read reg exp3
            cmdList.Add(camreg.GET_EXP4, new List<byte> { (byte)'S', (byte)0b11100010, 0b01, 0b11110001 });//read reg exp4
            cmdList.Add(camreg.GET_FPS1, new List<byte> { (byte)'S', (byte)0b11100010, 0b01, 0b11011101 });//read reg fps1
            cmdList.Add(camreg.GET_FPS2, new List<byte> { (byte)'S', (byte)0b11100010, 0b01, 0b11011110 });//read reg fps2
            cmdList.Add(camreg.GET_FPS3, new List<byte> { (byte)'S', (byte)0b11100010, 0b01, 0b11011111 });//read reg fps3
            cmdList.Add(camreg.GET_FPS4, new List<byte> { (byte)'S', (byte)0b11100010, 0b01, 0b11100000 });//read reg fps4
            cmdList.Add(camreg.SET_FPS1, new List<byte> { (byte)'S', (byte)0b11100010, 0b10, 0b11011101 });//set reg fps1
            cmdList.Add(camreg.SET_FPS2, new List<byte> { (byte)'S', (byte)0b11100010, 0b10, 0b11011110 });//set reg fps2
            cmdList.Add(camreg.SET_FPS3, new List<byte> { (byte)'S', (byte)0b11100010, 0b10, 0b11011111 });//set reg fps3
            cmdList.Add(camreg.SET_FPS4, new List<byte> { (byte)'S', (byte)0b11100010, 0b10, 0b11100000 });//set reg fps4
            // Not sent through SetCmd: the TEC_SetPoint setter appends two value bytes to this
            // prefix by hand.
            cmdList.Add(camreg.SET_TEC_PTLOW, new List<byte> { (byte)'S', 0b10011000, 0b11, (byte)0b00100010});//set tec set point low
            // The TEC_SetPoint getter sends this and GET_TEC_PTLOW back to back, then does a
            // single read for both.
            cmdList.Add(camreg.GET_TEC_PTHIGH, new List<byte> { (byte)'S', 0b10011000, 0b01, 0b00000010});//get tec temp high
            cmdList.Add(camreg.GET_TEC_PTLOW, new List<byte> { (byte)'S', 0b10011001, 0b10});//get tec temp low
            cmdList.Add(camreg.GET_TMP_PCB1, new List<byte> { (byte)'S', 0b10010111, 0b10});//get pcb temp
            cmdList.Add(camreg.GET_TMP_SEN1, new List<byte> { (byte)'S', 0b10010001, 0b10});//get sensor temp
            cmdList.Add(camreg.SET_CAM_REG0, new List<byte> { (byte)'S',(byte)0b11100010, 0b10,0b00000000 });//bit0: 1:tec on,0: tec off
            cmdList.Add(camreg.GET_CAM_REG0, new List<byte> { (byte)'S',(byte)0b11100010, 0b01,0b00000000 });
            cmdList.Add(camreg.SET_TRIG, new List<byte> { (byte)'S', (byte)0b11100010, 0b10, 0b11110010 });//bit6: 1:trigger on,0: trigger off
            cmdList.Add(camreg.GET_TRIG, new List<byte> { (byte)'S', (byte)0b11100010, 0b01, 0b11110010 });//read trigger register
            cmdList.Add(camreg.SET_NUC_REG, new List<byte> { (byte)'S', (byte)0b11100010, 0b10, 0b11111001 });//set nuc register
            cmdList.Add(camreg.GET_NUC_REG, new List<byte> { (byte)'S', (byte)0b11100010, 0b01, 0b11111001 });//read nuc register
            cmdList.Add(camreg.GET_ROI1, new List<byte> { (byte)'S', (byte)0b11100010,0b01, 0b11100100 });// get roi register ROI1
            cmdList.Add(camreg.GET_ROI2, new List<byte> { (byte)'S', (byte)0b11100010, 0b01,0b11100101 });//Get roi regist ROI2
            cmdList.Add(camreg.GET_ROI3, new List<byte> { (byte)'S', (byte)0b11100010, 0b01,0b11100110 });//Get roi regist ROI3
            cmdList.Add(camreg.GET_ROI4, new List<byte> { (byte)'S', (byte)0b11100010, 0b01,0b11100111 });//Get roi regist ROI4
            cmdList.Add(camreg.SET_ROI1, new List<byte> { (byte)'S', (byte)0b11100010, 0b10,0b11100100 });// set roi register ROI1
            cmdList.Add(camreg.SET_ROI2, new List<byte> { (byte)'S', (byte)0b11100010, 0b10,0b11100101 });//set roi regist ROI2
            cmdList.Add(camreg.SET_ROI3, new List<byte> { (byte)'S', (byte)0b11100010, 0b10,0b11100110 });//set roi regist ROI3
            cmdList.Add(camreg.SET_ROI4, new List<byte> { (byte)'S', (byte)0b11100010, 0b10,0b11100111 });//set roi regist ROI4
            #endregion
        }
        /// <summary>
        /// Copies the table prefix so the shared entry stays unchanged, then appends endbyte;
        /// GET_STATE, for example, gives {'I', endbyte}. An unknown key returns an empty array,
        /// which callers hand to sendData as is.
        /// </summary>
        protected override byte[] GetCmd(camreg cmd)
        {
            byte[] res = new byte[0];
            if (!cmdList.ContainsKey(cmd)) return res;
            List<byte> lres = new List<byte>(cmdList[cmd]);
            lres.Add(endbyte);
            res = lres.ToArray();
            return res;
        }
        /// <summary>
        /// Same as GetCmd, with one value byte placed before endbyte: SetCmd(SET_STATE, 3) gives
        /// {'O', 3, endbyte}. Only one value byte fits, so TEC_SetPoint and the boolean setters
        /// build their frames directly from cmdList instead.
        /// </summary>
        protected override byte[] SetCmd(camreg cmd, byte value)
        {
            byte[] res = new byte[0];
            if (!cmdList.ContainsKey(cmd)) return res;
            List<byte> lres = new List<byte>(cmdList[cmd]);
            lres.Add(value);
            lres.Add(endbyte);
            res = lres.ToArray();
            return res;
        }
        /// <summary>
        /// Two-step readback: regs, normally a GET_ frame, selects the register, then READ_REG
        /// requests its contents and the first byte received is returned. Each send is followed by
        /// shortsleep before readData runs. An empty reply throws a plain Exception. A
        /// clSerialException is logged and rethrown, and other exception types pass straight
        /// through.
        /// </summary>
        override protected byte getMemData(byte[] regs, string msg)
        {
            byte res = 0;
            try
            {
                //Set Readback
                sercom.sendData(regs);
                Thread.Sleep(shortsleep);
                //Read value
                sercom.sendData(GetCmd(camreg.READ_REG));
                Thread.Sleep(shortsleep);
                uint num;
                List<byte> lres;
                num = sercom.readData(out lres);
                if (num < 1)
                {
                    string s1 = "Can not read " + msg;
                    System.Diagnostics.Debug.WriteLine(s1);
                    throw new Exception(s1);
                }
                // Only the first byte of the reply is used; any later bytes are dropped.
                byte[] bres = lres.ToArray();
                res = bres[0];
            }
            catch (clSerialException ex)
            {
                string s = "Serial exception " + ex.ToString();
                System.Diagnostics.Debug.WriteLine(s);
                throw ex;
            }
            return res;
        }
        /// <summary>
        /// Boot-and-calibrate sequence whose steps run in this fixed order: the init-port write
        /// with its reply discarded, state 3, a check of bit 2 in the state register, two
        /// manufacturer-data reads, then state 2. Each step waits longsleep and the data reads wait
        /// twice that. A short read throws before the final state write, so the camera is left in
        /// state 3.
        /// </summary>
        public override void SetWriteMode()
        {
            sercom.sendData(SetCmd(camreg.SET_INIT_PORT, (byte)0b1011010));
            Thread.Sleep(longsleep);
            List<byte> lres;
            // This reply is read only to empty the input; its length and content are not checked.
            sercom.readData(out lres);
            Thread.Sleep(longsleep);
            //Reset FGPA
            sercom.sendData(SetCmd(camreg.SET_STATE, (byte)3));
            Thread.Sleep(longsleep);
            sercom.sendData(GetCmd(camreg.GET_STATE));
            Thread.Sleep(longsleep);
            uint result;
            result = sercom.readData(out lres);
            if (result < 1) throw new Exception("Failed to read state register");
            byte[] theres = lres.ToArray();
            // Bit 2 (value 4) of the first state byte must be set after state 3 is written. A
            // reply of 0x04 or 0x06 passes; 0x02 throws.
            if ((theres[0] & 0b00000100) == 0)
            {
                throw new Exception("Failed to read fpga boot state");
            }
            Thread.Sleep(longsleep);
            //EEPROM  values
            sercom.sendData(GetCmd(camreg.GET_MAN_DATA));
            Thread.Sleep(longsleep);
            // The value byte matches the byte count the following read requires: 10 here and 8 for
            // the second block.
            sercom.sendData(SetCmd(camreg.GET_MAN_NEXT, (byte)10));
            Thread.Sleep(longsleep);
            Thread.Sleep(longsleep);
            result = sercom.readData(out lres);
            if (result < 10) throw new Exception("Failed to read beginning of the eeprom");
            theres = lres.ToArray();

            // The serial number is little-endian across bytes 0 and 1, so 0x7B,0x00 gives 123.
            // Bytes 2 to 4 are day, month and year, and bytes 5 to 9 become a five-character build
            // string, one char per byte.
            eeprom.serial = theres[0];
            eeprom.serial += ((uint)theres[1]) << 8;
            eeprom.dateday = theres[2];
            eeprom.datemonth = theres[3];
            eeprom.dateyear = theres[4];
            eeprom.build = "";
            eeprom.build += ((char)theres[5]).ToString();
            eeprom.build += ((char)theres[6]).ToString();
            eeprom.build += ((char)theres[7]).ToString();
            eeprom.build += ((char)theres[8]).ToString();
            eeprom.build += ((char)theres[9]).ToString();

//ADC/DAC
            sercom.sendData(SetCmd(camreg.GET_MAN_NEXT, (byte)8));
            Thread.Sleep(longsleep);
            Thread.Sleep(longsleep);
            result = sercom.readData(out lres);
            if (result < 8) throw new Exception("Failed to read end of the eeprom");
            theres = lres.ToArray();
            // Each of the four calibration words is little-endian, low byte first, so 0xE8,0x03
            // gives 1000. adc0 and adc40 feed GetSensorTemperature; dac0 and dac40 feed
            // TEC_SetPoint.
            eeprom.adc0 = theres[0];
            eeprom.adc0 += theres[1] << 8;

            eeprom.adc40 = theres[2];
            eeprom.adc40 += theres[3] << 8;

            eeprom.dac0 = theres[4];
            eeprom.dac0 += theres[5] << 8;
            eeprom.dac40 = theres[6];
            eeprom.dac40 += theres[7] << 8;

            //Reset to user state
            sercom.sendData(SetCmd(camreg.SET_STATE, (byte)2));
            Thread.Sleep(longsleep);
        }

        //GetTemperature()
        override public float GetPCBTemperature()
        {
            int temp;
            float res = 0.0F;
            //Get temperature value
            sercom.sendData(GetCmd(camreg.GET_TMP_PCB1));
            Thread.Sleep(shortsleep);
            List<byte> lres;
            sercom.readData(out lres);
            if (lres.Count < 2) throw new Exception("Can not read PCB temperature register");
            Thread.Sleep(shortsleep);
            // Builds a 12-bit two's-complement value in 1/16 degree steps: the first byte shifted
            // up 4, plus the top nibble of the second. 0x19,0x80 gives 400+8 = 408, and 408/16 =
            // 25.5. 0xFF,0xF0 gives 4095/16 = 255.94, which is above 127.94, so 256 is subtracted
            // for -0.0625.
            temp = lres[0];

            float itemp = temp << 4;
            temp = lres[1];
            itemp += (float)((temp >> 4) & 0x000F);
            res = itemp / 16;
            if (res > 127.94) res -= 256;
            return res;
        }
        override public float GetSensorTemperature()
        {
            // Returns NaN without touching the port when calibration is missing (both ADC points
            // zero) or equal, which would make the slope below divide by zero.
            if (eeprom.adc0 == 0 && eeprom.adc40 == 0) return float.NaN;
            if (eeprom.adc0 == eeprom.adc40) return float.NaN;
            int ires;
            float res = 0.0F;
            //Get temperature value
            sercom.sendData(GetCmd(camreg.GET_TMP_SEN1));
            Thread.Sleep(shortsleep);
            List<byte> lres;
            sercom.readData(out lres);
            if (lres.Count < 2) throw new Exception("Can not read PCB temperature register");
            Thread.Sleep(shortsleep);
            // The reply is big-endian, first byte high, masked to 12 bits: 0x1B,0x58 gives 0x0B58
            // = 2904.
            ires = lres[0] << 8;
            ires += lres[1];
            ires &= 0x0FFF;
            res = (float)ires;
            // A straight line through (adc0, 0) and (adc40, 40), so result =
            // 40*(raw-adc0)/(adc40-adc0). With adc0=1000, adc40=2000 and raw 1500: m1=0.04 and
            // offset=-40, giving 60-40 = 20.
            float m1 = 40.0F / (eeprom.adc40 - eeprom.adc0);
            float offset = -1.0F * (m1 * eeprom.adc0);
            return res * m1 + offset;
        }

        override public double Exposure
        {
            get
            {
                int res1 = getMemData(GetCmd(camreg.GET_EXP1), "Exposure 1");
                int res2 = getMemData(GetCmd(camreg.GET_EXP2), "Exposure 2");
                int res3 = getMemData(GetCmd(camreg.GET_EXP3), "Exposure 3");
                int res4 = getMemData(GetCmd(camreg.GET_EXP4), "Exposure 4");
                // The four bytes form a big-endian count, first read highest: 0x00,0x02,0x78,0xD0
                // is 162000, which scales to about 1000.0.
                ulong corrvalue = ((ulong)res1 << 24) + ((ulong)res2 << 16) + ((ulong)res3 << 8) + ((ulong)res4);
                return (double)corrvalue * 0.006172839;

            }
            set
            {
                // The inverse scale is truncated toward zero, then clamped to at least 80 counts
                // (about 0.494 after scaling) and at most 0xFFFFFFFF. 1000 becomes 162000, which
                // is sent as 0x00, 0x02, 0x78, 0xD0.
                ulong uivalue = (ulong)(value / 0.006172839);
                if (uivalue > 0xFFFFFFFF) uivalue = 0xFFFFFFFF;
                if (uivalue < 80) uivalue = 80;
                byte byte0 = (byte)(0xFF & (uivalue >> 24));
                byte byte1 = (byte)(0xFF & (uivalue >> 16));
                byte byte2 = (byte)(0xFF & (uivalue >> 8));
                byte byte3 = (byte)(0xFF & uivalue);
                // Written highest byte first, the same order the getter reads them.
                sercom.sendData(SetCmd(camreg.SET_EXP1, byte0));
                Thread.Sleep(shortsleep);
                sercom.sendData(SetCmd(camreg.SET_EXP2, byte1));
                Thread.Sleep(shortsleep);
                sercom.sendData(SetCmd(camreg.SET_EXP3, byte2));
                Thread.Sleep(shortsleep);
                sercom.sendData(SetCmd(camreg.SET_EXP4, byte3));
                Thread.Sleep(shortsleep);
            }

        }
        override public double Fps
        {
            get
            {
                int res1 = getMemData(GetCmd(camreg.GET_FPS1), "Fps 1");
                int res2 = getMemData(GetCmd(camreg.GET_FPS2), "Fps 2");
                int res3 = getMemData(GetCmd(camreg.GET_FPS3), "Fps 3");
                
                int res4 = getMemData(GetCmd(camreg.GET_FPS4), "FPs 4");

                // The 32-bit count is divided by 5062500 and inverted. 202500 counts gives 0.04,
                // which is 25 fps. A count of zero gives positive infinity.
                ulong corrvalue = ((ulong)res1 << 24) + ((ulong)res2 << 16) + ((ulong)res3 << 8) + ((ulong)res4);
                double tempfps = corrvalue / 5062500.0;
                double fps = 1 / tempfps;
                return fps;

            }
            set
            {
                // The rate is clamped to [0.01, 7200] before conversion. 25 gives 5062500/25 =
                // 202500 = 0x00031704. 7200 gives 703.125, truncated to 703. 0.01 gives 506250000,
                // which still fits in 32 bits.
                if (value < 0.01) value = 0.01;
                if (value > 7200) value = 7200;
                double up = 5062500.0 / value;
                ulong uivalue = (ulong)up;
                byte byte0 = (byte)(0xFF & (uivalue >> 24));
                byte byte1 = (byte)(0xFF & (uivalue >> 16));
                byte byte2 = (byte)(0xFF & (uivalue >> 8));
                byte byte3 = (byte)(0xFF & uivalue);
                sercom.sendData(SetCmd(camreg.SET_FPS1, byte0));
                Thread.Sleep(shortsleep);
                sercom.sendData(SetCmd(camreg.SET_FPS2, byte1));
                Thread.Sleep(shortsleep);
                sercom.sendData(SetCmd(camreg.SET_FPS3, byte2));
                Thread.Sleep(shortsleep);
                sercom.sendData(SetCmd(camreg.SET_FPS4, byte3));
                Thread.Sleep(shortsleep);
            }

        }
        
        override public float TEC_SetPoint
        {
            get
            {
                // Both TEC read commands go out before one readData, which must return at least
                // two bytes. The first byte supplies the high 8 bits and the second byte's top
                // nibble the low 4 bits of a 12-bit value.
                sercom.sendData(GetCmd(camreg.GET_TEC_PTHIGH));
                Thread.Sleep(shortsleep);
                sercom.sendData(GetCmd(camreg.GET_TEC_PTLOW));
                //Read data 
                Thread.Sleep(shortsleep);
                Thread.Sleep(shortsleep);
                int ires;
                sercom.readData(out List<byte> lres);
                if (lres.Count < 2) throw new Exception("Can not read TEC SetPoint register");
                ires = lres[0];
                float res = ires << 4;
                ires = lres[1];
                res += (float)((ires >> 4) & 0x000F);
                // Converts through the DAC calibration line, the same form as
                // GetSensorTemperature. With dac0=1000 and dac40=3000: m1=0.02 and offset=-20, so
                // raw 2000 reads as 20.
                float m1 = 40.0F / (eeprom.dac40 - eeprom.dac0);
                float offset = -1.0F * (m1 * eeprom.dac0);
                return res * m1 + offset;
            }
            set
            {
                // Inverse of the getter: ivalue = (value - offset)/m1, truncated, then split the
                // way the getter reads it, with the high eight bits in byte0 and the low four in
                // byte1's upper nibble. With the calibration above, 20 gives 2000 = 0x7D0, sent as
                // 0x7D, 0x00.
                float m1 = 40.0F / (eeprom.dac40 - eeprom.dac0);
                float offset = -1.0F * (m1 * eeprom.dac0);
                int ivalue = (int)((value - offset) / m1);
                byte byte0 = (byte)((ivalue>>4) & 0xFF);
                byte byte1 = (byte)((ivalue << 4) & 0xF0);
                // The frame is prefix, byte0, byte1, endbyte; it is assembled here because SetCmd
                // carries only one value byte.
                List<byte> lres = new List<byte>(cmdList[camreg.SET_TEC_PTLOW]);
                lres.Add(byte0);
                lres.Add(byte1);
                lres.Add(endbyte);
                sercom.sendData(lres.ToArray());
                Thread.Sleep(shortsleep);
            }
        }
        override public bool TEC
        {
            get {
                int res =getMemData(GetCmd(camreg.GET_CAM_REG0), "TEC status read");
                // Only bit 0 of the CAM_REG0 byte is tested.
                return (res & 0b00000001) > 0;
            }
            set
            {
                List<byte> lres = new List<byte>(cmdList[camreg.SET_CAM_REG0]);
                // Sends the whole byte as 1 or 0, so every other bit of the written value is zero.
                lres.Add((byte)(value?1:0));
                lres.Add(endbyte);
                sercom.sendData(lres.ToArray());
                Thread.Sleep(shortsleep);
            }

        }
        override public bool TrigExt
        {
            get
            {
                int res = getMemData(GetCmd(camreg.GET_TRIG), "Trigger status read");
                // Bit 6 (0x40) is the trigger flag. The setter sends 0x40 or 0x00 as the whole
                // register byte.
                return (res & 0b01000000) >0;
            }
            set
            {
                List<byte> lres = new List<byte>(cmdList[camreg.SET_TRIG]);
                lres.Add((byte)(value ? (byte)0b01000000 : (byte)0b00000000));
                lres.Add(endbyte);
                sercom.sendData(lres.ToArray());
                Thread.Sleep(shortsleep);
            }

        }
        override public bool NUC
        {
            get
            {
                int res = getMemData(GetCmd(camreg.GET_NUC_REG), "NUC register read");
                // Tests bit 5 (0x20). The setter sends 0x20 for true, and 0x40 rather than zero
                // for false.
                return (res & 0b00100000) > 0;
            }
            set
            {
                List<byte> lres = new List<byte>(cmdList[camreg.SET_NUC_REG]);
                lres.Add((byte)(value ? (byte)0b00100000 : (byte)0b01000000));
                lres.Add(endbyte);
                sercom.sendData(lres.ToArray());
                Thread.Sleep(shortsleep);
            }

        }
        override public RoiStruct Roi
        {
            get
            {
                //Need to cast all value into bytes
                //For 32-bit values, numbers are represented in big-endian order, 
                //with the most significant byte stored at the lowest address.
                RoiStruct setroi=new RoiStruct();
                int t13 = getMemData(GetCmd(camreg.GET_ROI1), "Roi 1");
                int t12 = getMemData(GetCmd(camreg.GET_ROI2), "Roi 2");
                int t11 = getMemData(GetCmd(camreg.GET_ROI3), "Roi 3");
                int t10 = getMemData(GetCmd(camreg.GET_ROI4), "Roi 4");
                        // Layout of the assembled word: bits 22-29 hold half of offsetx, bits
                        // 15-21 half of offsety, bits 7-14 half the width, and bits 0-6 half the
                        // height minus one. Bits 30-31 are not read.
                        uint value = (uint)((t13 & 0xFF) << 24);
                value+= (uint)((t12 & 0xFF) << 16);
                value+= (uint)((t11 & 0xFF) << 8);
                value+= (uint)( t10 & 0xFF);
                int offsetv = (int)(((uint)value >> 22) & 0xFF);
                setroi.offsetx = offsetv * 2;
                int offsetu = (int)(((uint)value >> 15) & 0x7F);
                setroi.offsety = offsetu * 2;

                int width = (int)(((uint)value >> 07) & 0xFF);
                setroi.width = width * 2;

                int height = (int)(((uint)value >> 00) & 0x7F);
                // Height is stored minus one, so 127 reads back as 2*(127+1) = 256. 0xC000507F
                // decodes to offsets 0, width 160*2 = 320 and height 256.
                setroi.height = 2 * (height + 1);

                return setroi;
            }
            set
            {
                //width [32-320 pixels 2 by 2]
                int realwidth = value.width;
                if (realwidth > 320) realwidth = 320;
                if (realwidth < 32) realwidth = 32;
                // Halving truncates, so odd sizes round down: width 33 becomes 16 units, which is
                // 32 pixels. After clamping, realwidth lies in 16..160 and realheight in 1..128.
                realwidth = realwidth / 2;
                //height [2-256 by 2]
                int realheight = value.height;
                if (realheight > 256) realheight = 256;
                if (realheight < 2) realheight = 2;
                realheight=realheight / 2 ;
                //offset x v [0-160 pixels by 2]
                int realoffsety = value.offsetx;
                realoffsety = realoffsety / 2;
                if (realoffsety < 0) realoffsety = 0;
                // An overrunning region pulls the offset back. Width 320 (160 units) forces offset
                // 0. offsetx 100 with width 200 gives 50+100 > 160... no: 50+100 = 150 passes, but
                // offsetx 140 with width 200 gives 70+100 = 170 > 160, so the offset becomes 60
                // units, which is 120 pixels.
                if (realoffsety+realwidth > 160) realoffsety = 160 - realwidth;
                //offset y u [0-256 pixels by 2]
                int realoffsetx = value.offsety;
                realoffsetx = realoffsetx / 2;
                if (realoffsetx < 0) realoffsetx = 0;
                if (realoffsetx+realheight > 128) realoffsetx = 128 - realheight;
                //calc bit value
                uint roivalue = 0b11_00000000_0000000_00000000_0000000;
                roivalue += (uint)((((uint)(realheight-1)) & 0b01111111));
                roivalue += (uint)((((uint)realwidth) & 0b11111111) << 7);
                roivalue += (uint)((((uint)realoffsetx) & 0b01111111) << 15);
                roivalue += (uint)((((uint)realoffsety) & 0b11111111) << 22);
                byte[] roi_byte = new byte[4];
                roi_byte[0] = (byte)(roivalue >> 24);
                roi_byte[1] = (byte)((roivalue >> 16) & 0xFF);
                roi_byte[2] = (byte)((roivalue >> 8) & 0xFF);
                roi_byte[3] = (byte)(roivalue & 0xFF);

                sercom.sendData(SetCmd(camreg.SET_ROI1, roi_byte[0]));
                Thread.Sleep(shortsleep);
                sercom.sendData(SetCmd(camreg.SET_ROI2, roi_byte[1]));
                Thread.Sleep(shortsleep);
                sercom.sendData(SetCmd(camreg.SET_ROI3, roi_byte[2]));
                Thread.Sleep(shortsleep);
                sercom.sendData(SetCmd(camreg.SET_ROI4, roi_byte[3]));
                Thread.Sleep(shortsleep);
            }
        }
    }



}
