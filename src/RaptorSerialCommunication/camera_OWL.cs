/*
 * Builds the serial command tables for several OWL-640 camera variants and reads factory data out
 * of the camera's EEPROM. Each constructor fills the inherited cmdList, mapping camreg keys to
 * byte sequences. The SetCmd and GetCmd helpers turn those entries into messages for sercom.
 * SetWriteMode runs a fixed sequence: it sets state 0x53, retrying up to five times, then sends
 * GET_MAN_DATA, then a chain of GET_MAN_NEXT reads that fill the shared eeprom fields, and ends by
 * setting state 0x52. CameraOwl640II and CameraOwl640N change only the name, while CameraOwl640M
 * keeps its own table and a shorter calibration read.
 */
using System;
using System.Collections.Generic;

namespace RaptorSerialCommunication
{
    /// <summary>
    /// Command table and EEPROM readout for the standard OWL-640. The II and N variants inherit
    /// both unchanged.
    /// </summary>
    public class CameraOwl640 : Raptor
    {
        /// <summary>
        /// The base constructor runs before this body, so cmdList and camreg are already available
        /// when the entries are added. Each key is added exactly once here.
        /// </summary>
        public CameraOwl640(SerialCommunication.SerialCom s) : base(s)
        {
            name = "OWL-640 OW1.7-VS-CL-640";
            // bcap and fcap are set per model. CameraOwl640M uses 8183 and 63 instead of 8191 and
            // 255.
            bcap = 8191;
            fcap = 255;
            cmdList.Add(camreg.MICRO_RESET, new List<byte> { 0x55, 0x99, 0x66, 0x11 });
            cmdList.Add(camreg.SET_STATE, new List<byte> { 0x4F });
            cmdList.Add(camreg.GET_STATE, new List<byte> { 0x49 });
            // The register entries share the prefix 0x53, 0xE0, and in every SET/GET pair here
            // only the third byte differs: SET entries carry 0x02 and GET entries carry 0x01. Keep
            // the last byte of the two entries in a pair identical when editing.
            cmdList.Add(camreg.SET_CAM_REG0, new List<byte> { 0x53, 0xE0, 0x02, 0x00 });
            cmdList.Add(camreg.GET_CAM_REG0, new List<byte> { 0x53, 0xE0, 0x01, 0x00 });
            cmdList.Add(camreg.SET_CAM_REG1, new List<byte> { 0x53, 0xE0, 0x02, 0x01 });
            cmdList.Add(camreg.GET_CAM_REG1, new List<byte> { 0x53, 0xE0, 0x01, 0x01 });
            // Exposure is split across four consecutive register entries, SET_EXP1 to SET_EXP4,
            // addressed 0xEE to 0xF1. CameraOwl640M uses 0x28 to 0x2B for the same keys.
            cmdList.Add(camreg.SET_EXP1, new List<byte> { 0x53, 0xE0, 0x02, 0xEE });
            cmdList.Add(camreg.SET_EXP2, new List<byte> { 0x53, 0xE0, 0x02, 0xEF });
            cmdList.Add(camreg.SET_EXP3, new List<byte> { 0x53, 0xE0, 0x02, 0xF0 });
            cmdList.Add(camreg.SET_EXP4, new List<byte> { 0x53, 0xE0, 0x02, 0xF1 });
            cmdList.Add(camreg.GET_EXP1, new List<byte> { 0x53, 0xE0, 0x01, 0xEE });
            cmdList.Add(camreg.GET_EXP2, new List<byte> { 0x53, 0xE0, 0x01, 0xEF });
            cmdList.Add(camreg.GET_EXP3, new List<byte> { 0x53, 0xE0, 0x01, 0xF0 });
            cmdList.Add(camreg.GET_EXP4, new List<byte> { 0x53, 0xE0, 0x01, 0xF1 });
            cmdList.Add(camreg.SET_TRIG, new List<byte> { 0x53, 0xE0, 0x02, 0xF2 });
            cmdList.Add(camreg.GET_TRIG, new List<byte> { 0x53, 0xE0, 0x01, 0xF2 });
            cmdList.Add(camreg.SET_CONVOL, new List<byte> { 0x53, 0xE0, 0x02, 0xFD });
            cmdList.Add(camreg.GET_CONVOL, new List<byte> { 0x53, 0xE0, 0x01, 0xFD });
            // Unlike the register entries, this entry has only three bytes, as do READ_REG (three)
            // and GET_MAN_NEXT (two). Any further bytes must come from the value passed to SetCmd,
            // as SetWriteMode does for GET_MAN_NEXT.
            cmdList.Add(camreg.SET_MEM_PTR, new List<byte> { 0x53, 0xE0, 0x01 });
            cmdList.Add(camreg.SET_NUC_REG, new List<byte> { 0x53, 0xE0, 0x02, 0xF9 });
            cmdList.Add(camreg.GET_NUC_REG, new List<byte> { 0x53, 0xE0, 0x01, 0xF9 });
            cmdList.Add(camreg.READ_REG, new List<byte> { 0x53, 0xE1, 0x01 });
            cmdList.Add(camreg.GET_TMP_PCB1, new List<byte> { 0x53, 0xE0, 0x01, 0x70 });
            cmdList.Add(camreg.GET_TMP_PCB2, new List<byte> { 0x53, 0xE0, 0x01, 0x71 });
            cmdList.Add(camreg.GET_TMP_SEN1, new List<byte> { 0x53, 0xE0, 0x01, 0x6E });
            cmdList.Add(camreg.GET_TMP_SEN2, new List<byte> { 0x53, 0xE0, 0x01, 0x6F });
            cmdList.Add(camreg.GET_FPS1, new List<byte> { 0x53, 0xE0, 0x01, 0xDD });
            cmdList.Add(camreg.GET_FPS2, new List<byte> { 0x53, 0xE0, 0x01, 0xDE });
            cmdList.Add(camreg.GET_FPS3, new List<byte> { 0x53, 0xE0, 0x01, 0xDF });
            cmdList.Add(camreg.GET_FPS4, new List<byte> { 0x53, 0xE0, 0x01, 0xE0 });
            cmdList.Add(camreg.SET_FPS1, new List<byte> { 0x53, 0xE0, 0x02, 0xDD });
            cmdList.Add(camreg.SET_FPS2, new List<byte> { 0x53, 0xE0, 0x02, 0xDE });
            cmdList.Add(camreg.SET_FPS3, new List<byte> { 0x53, 0xE0, 0x02, 0xDF });
            cmdList.Add(camreg.SET_FPS4, new List<byte> { 0x53, 0xE0, 0x02, 0xE0 });
            cmdList.Add(camreg.GET_GAIN1, new List<byte> { 0x53, 0xE0, 0x01, 0xC6 });
            cmdList.Add(camreg.GET_GAIN2, new List<byte> { 0x53, 0xE0, 0x01, 0xC7 });
            cmdList.Add(camreg.SET_GAIN1, new List<byte> { 0x53, 0xE0, 0x02, 0xC6 });
            cmdList.Add(camreg.SET_GAIN2, new List<byte> { 0x53, 0xE0, 0x02, 0xC7 });
            // GET_MAN_DATA is the only entry that SetWriteMode sends through GetCmd with no extra
            // value. It must succeed before the GET_MAN_NEXT reads are attempted.
            cmdList.Add(camreg.GET_MAN_DATA, new List<byte> { 0x53, 0xAE, 0x05, 0x01, 0x00, 0x00, 0x02, 0x00 });
            cmdList.Add(camreg.GET_MAN_NEXT, new List<byte> { 0x53, 0xAF });
            // The TEC entries appear only in this table. CameraOwl640M has no TEC keys, so looking
            // them up on that model cannot hit these entries.
            cmdList.Add(camreg.GET_TEC_PTHIGH, new List<byte> { 0x53, 0xE0, 0x01, 0xFB });
            cmdList.Add(camreg.GET_TEC_PTLOW, new List<byte> { 0x53, 0xE0, 0x01, 0xFA });
            cmdList.Add(camreg.SET_TEC_PTHIGH, new List<byte> { 0x53, 0xE0, 0x02, 0xFB });
            cmdList.Add(camreg.SET_TEC_PTLOW, new List<byte> { 0x53, 0xE0, 0x02, 0xFA });
        }

        /// <summary>
        /// Reads manufacturing data into eeprom, bracketed by state writes 0x53 and 0x52. Success
        /// is judged only by the byte count returned from readData. The fixed sleeps between
        /// sendData and readData are the only wait for each reply, since nothing polls. Any
        /// exception leaves eeprom partly filled and skips the final 0x52 write.
        /// </summary>
        public override void SetWriteMode()
        {

            // repeat works as both counter and success flag. On a reply of two or more bytes it is
            // set to -2 and then decremented to -3, which ends the loop. If all five attempts fail
            // it counts 5 down to 0, and the check after the loop throws. Each failed attempt
            // costs two longsleep waits plus 500 ms.
            int repeat = 5;
            uint receivelength = 0;
            List<byte> receive;
            while (repeat > 0)
            {
                System.Threading.Thread.Sleep(longsleep);

                sercom.sendData(SetCmd(camreg.SET_STATE, 0x53));
                System.Threading.Thread.Sleep(longsleep);
                receivelength = sercom.readData(out receive);
                if (receivelength < 2)
                { System.Threading.Thread.Sleep(500); }
                else
                { repeat = -2; }
                repeat--;
            }

            // -3 means success and 0 means every retry failed. Any change to the loop must keep
            // successful exits at or below -2.
            if (repeat > -2) throw new Exception("Failed to write state register 0x53");

            System.Threading.Thread.Sleep(longsleep);

            sercom.sendData(GetCmd(camreg.GET_MAN_DATA));
            System.Threading.Thread.Sleep(longsleep);
            receivelength = sercom.readData(out receive);
            if (receivelength < 2) throw new Exception("Failed to access eeprom");

            System.Threading.Thread.Sleep(longsleep);
            // The value passed with GET_MAN_NEXT is the number of data bytes requested. Every
            // length check that follows equals that value plus 2: 0x02 needs 4, 0x03 needs 5, 0x05
            // needs 7 and 0x08 needs 10.
            sercom.sendData(SetCmd(camreg.GET_MAN_NEXT, 0x02));
            System.Threading.Thread.Sleep(shortsleep);
            receivelength = sercom.readData(out receive);
            if (receivelength < 4) throw new Exception("Failed to read serial in eeprom");
            // The serial is read low byte first. For example, bytes 0x34 then 0x12 give 0x34 +
            // (0x12 << 8) = 0x1234, or 4660. The uint cast makes the shift and the sum unsigned.
            eeprom.serial = receive[0];
            eeprom.serial += (uint)receive[1] << 8;

            System.Threading.Thread.Sleep(shortsleep);
            sercom.sendData(SetCmd(camreg.GET_MAN_NEXT, 0x03));
            System.Threading.Thread.Sleep(shortsleep);
            receivelength = sercom.readData(out receive);
            if (receivelength < 5) throw new Exception("Failed to read date of built");
            // Day, month and year are copied raw, one byte each, with no range check or
            // conversion.
            eeprom.dateday = receive[0];
            eeprom.datemonth = receive[1];
            eeprom.dateyear = receive[2];

            System.Threading.Thread.Sleep(shortsleep);
            sercom.sendData(SetCmd(camreg.GET_MAN_NEXT, 0x05));
            System.Threading.Thread.Sleep(shortsleep);
            receivelength = sercom.readData(out receive);
            if (receivelength < 7) throw new Exception("Failed to read built location");
            // build is cleared first so a repeated call does not append to the earlier value. Each
            // of the five bytes is cast straight to a char of the same code point, so no text
            // encoding is applied.
            eeprom.build = "";
            eeprom.build += ((char)receive[0]).ToString();
            eeprom.build += ((char)receive[1]).ToString();
            eeprom.build += ((char)receive[2]).ToString();
            eeprom.build += ((char)receive[3]).ToString();
            eeprom.build += ((char)receive[4]).ToString();

            System.Threading.Thread.Sleep(shortsleep);
            sercom.sendData(SetCmd(camreg.GET_MAN_NEXT, 0x08));
            System.Threading.Thread.Sleep(longsleep);
            receivelength = sercom.readData(out receive);
            if (receivelength < 10) throw new Exception("Failed to read calibration data");
            // Eight bytes hold four 16-bit values, each read low byte first. For example, bytes
            // 0x10 and 0x02 give adc0 = 0x10 + 0x200 = 0x210, or 528.
            eeprom.adc0 = receive[0];
            eeprom.adc0 += (receive[1] << 8);
            eeprom.adc40 = receive[2];
            eeprom.adc40 += (receive[3] << 8);
            eeprom.dac0 = receive[4];
            eeprom.dac0 += (receive[5] << 8);
            eeprom.dac40 = receive[6];
            eeprom.dac40 += (receive[7] << 8);

            System.Threading.Thread.Sleep(shortsleep);
            // The closing state write happens only after every read has succeeded, so a failure at
            // any earlier step leaves the camera in state 0x53.
            sercom.sendData(SetCmd(camreg.SET_STATE, 0x52));
            System.Threading.Thread.Sleep(longsleep);
            receivelength = sercom.readData(out receive);
            if (receivelength < 2) throw new Exception("Failed to write state register 0x52");
            System.Threading.Thread.Sleep(longsleep);
        }
    }

    /// <summary>
    /// Identical to CameraOwl640 apart from the name, including the command table and SetWriteMode.
    /// </summary>
    public class CameraOwl640II : CameraOwl640
    {
        public CameraOwl640II(SerialCommunication.SerialCom s) : base(s)
        { name = "OWL-640-II OW1.7-VS-CL-640-II"; }
    }

    /// <summary>
    /// Identical to CameraOwl640 apart from the name.
    /// </summary>
    public class CameraOwl640N : CameraOwl640
    {
        public CameraOwl640N(SerialCommunication.SerialCom s) : base(s)
        { name = "OWL-640-N NO1.7-VS-CL-640"; }
    }

    /// <summary>
    /// Derives from Raptor directly, not from CameraOwl640, so it needs its own full table.
    /// Exposure, frame-rate and gain keys use different register bytes, and the TEC keys are
    /// absent.
    /// </summary>
    public class CameraOwl640M : Raptor
    {
        public CameraOwl640M(SerialCommunication.SerialCom s) : base(s)
        {
            name = "OWL-640-M OW1.7-VS-CL-LP-640";
            // These bcap and fcap values differ from CameraOwl640's 8191 and 255.
            bcap = 8183;
            fcap = 63;
            cmdList.Add(camreg.MICRO_RESET, new List<byte> { 0x55, 0x99, 0x66, 0x11 });
            cmdList.Add(camreg.SET_STATE, new List<byte> { 0x4F });
            cmdList.Add(camreg.GET_STATE, new List<byte> { 0x49 });
            cmdList.Add(camreg.SET_CAM_REG0, new List<byte> { 0x53, 0xE0, 0x02, 0x00 });
            cmdList.Add(camreg.GET_CAM_REG0, new List<byte> { 0x53, 0xE0, 0x01, 0x00 });
            cmdList.Add(camreg.SET_CAM_REG1, new List<byte> { 0x53, 0xE0, 0x02, 0x01 });
            cmdList.Add(camreg.GET_CAM_REG1, new List<byte> { 0x53, 0xE0, 0x01, 0x01 });
            cmdList.Add(camreg.SET_EXP1, new List<byte> { 0x53, 0xE0, 0x02, 0x28 });
            cmdList.Add(camreg.SET_EXP2, new List<byte> { 0x53, 0xE0, 0x02, 0x29 });
            cmdList.Add(camreg.SET_EXP3, new List<byte> { 0x53, 0xE0, 0x02, 0x2A });
            cmdList.Add(camreg.SET_EXP4, new List<byte> { 0x53, 0xE0, 0x02, 0x2B });
            cmdList.Add(camreg.GET_EXP1, new List<byte> { 0x53, 0xE0, 0x01, 0x28 });
            cmdList.Add(camreg.GET_EXP2, new List<byte> { 0x53, 0xE0, 0x01, 0x29 });
            cmdList.Add(camreg.GET_EXP3, new List<byte> { 0x53, 0xE0, 0x01, 0x2A });
            cmdList.Add(camreg.GET_EXP4, new List<byte> { 0x53, 0xE0, 0x01, 0x2B });
            cmdList.Add(camreg.SET_TRIG, new List<byte> { 0x53, 0xE0, 0x02, 0xF2 });
            cmdList.Add(camreg.GET_TRIG, new List<byte> { 0x53, 0xE0, 0x01, 0xF2 });
            cmdList.Add(camreg.SET_CONVOL, new List<byte> { 0x53, 0xE0, 0x02, 0xFD });
            cmdList.Add(camreg.GET_CONVOL, new List<byte> { 0x53, 0xE0, 0x01, 0xFD });
            cmdList.Add(camreg.SET_MEM_PTR, new List<byte> { 0x53, 0xE0, 0x01 });
            cmdList.Add(camreg.SET_NUC_REG, new List<byte> { 0x53, 0xE0, 0x02, 0xF9 });
            cmdList.Add(camreg.GET_NUC_REG, new List<byte> { 0x53, 0xE0, 0x01, 0xF9 });
            cmdList.Add(camreg.READ_REG, new List<byte> { 0x53, 0xE1, 0x01 });
            cmdList.Add(camreg.GET_TMP_PCB1, new List<byte> { 0x53, 0xE0, 0x01, 0x70 });
            cmdList.Add(camreg.GET_TMP_PCB2, new List<byte> { 0x53, 0xE0, 0x01, 0x71 });
            cmdList.Add(camreg.GET_TMP_SEN1, new List<byte> { 0x53, 0xE0, 0x01, 0x6E });
            cmdList.Add(camreg.GET_TMP_SEN2, new List<byte> { 0x53, 0xE0, 0x01, 0x6F });
            // The frame-rate entries FPS1 to FPS4 use 0x39 to 0x3C here, compared with 0xDD to
            // 0xE0 in CameraOwl640.
            cmdList.Add(camreg.GET_FPS1, new List<byte> { 0x53, 0xE0, 0x01, 0x39 });
            cmdList.Add(camreg.GET_FPS2, new List<byte> { 0x53, 0xE0, 0x01, 0x3A });
            cmdList.Add(camreg.GET_FPS3, new List<byte> { 0x53, 0xE0, 0x01, 0x3B });
            cmdList.Add(camreg.GET_FPS4, new List<byte> { 0x53, 0xE0, 0x01, 0x3C });
            cmdList.Add(camreg.SET_FPS1, new List<byte> { 0x53, 0xE0, 0x02, 0x39 });
            cmdList.Add(camreg.SET_FPS2, new List<byte> { 0x53, 0xE0, 0x02, 0x3A });
            cmdList.Add(camreg.SET_FPS3, new List<byte> { 0x53, 0xE0, 0x02, 0x3B });
            cmdList.Add(camreg.SET_FPS4, new List<byte> { 0x53, 0xE0, 0x02, 0x3C });
            // The gain entries use 0x26 and 0x27 here, compared with 0xC6 and 0xC7 in
            // CameraOwl640.
            cmdList.Add(camreg.GET_GAIN1, new List<byte> { 0x53, 0xE0, 0x01, 0x26 });
            cmdList.Add(camreg.GET_GAIN2, new List<byte> { 0x53, 0xE0, 0x01, 0x27 });
            cmdList.Add(camreg.SET_GAIN1, new List<byte> { 0x53, 0xE0, 0x02, 0x26 });
            cmdList.Add(camreg.SET_GAIN2, new List<byte> { 0x53, 0xE0, 0x02, 0x27 });
            cmdList.Add(camreg.GET_MAN_DATA, new List<byte> { 0x53, 0xAE, 0x05, 0x01, 0x00, 0x00, 0x02, 0x00 });
            cmdList.Add(camreg.GET_MAN_NEXT, new List<byte> { 0x53, 0xAF });

        }


        /// <summary>
        /// Follows the same sequence and checks as CameraOwl640.SetWriteMode up to the calibration
        /// step. There it requests fewer bytes and fills fewer fields.
        /// </summary>
        public override void SetWriteMode()
        {

            // Same retry scheme as the other model: a successful reply leaves repeat at -3, and
            // five failed attempts leave it at 0.
            int repeat = 5;
            uint receivelength = 0;
            List<byte> receive;
            while (repeat > 0)
            {
                System.Threading.Thread.Sleep(longsleep);

                sercom.sendData(SetCmd(camreg.SET_STATE, 0x53));
                System.Threading.Thread.Sleep(longsleep);
                receivelength = sercom.readData(out receive);
                if (receivelength < 2)
                { System.Threading.Thread.Sleep(500); }
                else
                { repeat = -2; }
                repeat--;
            }

            if (repeat > -2) throw new Exception("Failed to write state register 0x53");

            System.Threading.Thread.Sleep(longsleep);

            sercom.sendData(GetCmd(camreg.GET_MAN_DATA));
            System.Threading.Thread.Sleep(longsleep);
            receivelength = sercom.readData(out receive);
            if (receivelength < 2) throw new Exception("Failed to access eeprom");

            System.Threading.Thread.Sleep(longsleep);
            sercom.sendData(SetCmd(camreg.GET_MAN_NEXT, 0x02));
            System.Threading.Thread.Sleep(shortsleep);
            receivelength = sercom.readData(out receive);
            if (receivelength < 4) throw new Exception("Failed to read serial in eeprom");
            // The serial is assembled low byte first, exactly as for CameraOwl640.
            eeprom.serial = receive[0];
            eeprom.serial += (uint)receive[1] << 8;

            System.Threading.Thread.Sleep(shortsleep);
            sercom.sendData(SetCmd(camreg.GET_MAN_NEXT, 0x03));
            System.Threading.Thread.Sleep(shortsleep);
            receivelength = sercom.readData(out receive);
            if (receivelength < 5) throw new Exception("Failed to read date of built");
            eeprom.dateday = receive[0];
            eeprom.datemonth = receive[1];
            eeprom.dateyear = receive[2];

            System.Threading.Thread.Sleep(shortsleep);
            sercom.sendData(SetCmd(camreg.GET_MAN_NEXT, 0x05));
            System.Threading.Thread.Sleep(shortsleep);
            receivelength = sercom.readData(out receive);
            if (receivelength < 7) throw new Exception("Failed to read built location");
            // build is reset before the five bytes are appended, so calling this method twice does
            // not double the string.
            eeprom.build = "";
            eeprom.build += ((char)receive[0]).ToString();
            eeprom.build += ((char)receive[1]).ToString();
            eeprom.build += ((char)receive[2]).ToString();
            eeprom.build += ((char)receive[3]).ToString();
            eeprom.build += ((char)receive[4]).ToString();

            System.Threading.Thread.Sleep(shortsleep);
            // Four bytes are requested, so the reply must hold at least 4 + 2 = 6 bytes. Only adc0
            // and adc40 are set, and dac0 and dac40 keep whatever values they held before.
            sercom.sendData(SetCmd(camreg.GET_MAN_NEXT, 0x04));
            System.Threading.Thread.Sleep(longsleep);
            receivelength = sercom.readData(out receive);
            if (receivelength < 6) throw new Exception("Failed to read calibration data");
            eeprom.adc0 = receive[0];
            eeprom.adc0 += (receive[1] << 8);
            eeprom.adc40 = receive[2];
            eeprom.adc40 += (receive[3] << 8);

            System.Threading.Thread.Sleep(shortsleep);
            // The final state write mirrors CameraOwl640's. Reaching it means every earlier read
            // passed its length check.
            sercom.sendData(SetCmd(camreg.SET_STATE, 0x52));
            System.Threading.Thread.Sleep(longsleep);
            receivelength = sercom.readData(out receive);
            if (receivelength < 2) throw new Exception("Failed to write state register 0x52");
            System.Threading.Thread.Sleep(longsleep);
        }
    }
}
