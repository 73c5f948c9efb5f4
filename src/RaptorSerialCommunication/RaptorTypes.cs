namespace RaptorSerialCommunication
{
    /// <summary>
    /// Keys of the command tables: each camera class maps the ones it supports to its register
    /// bytes in cmdList.
    /// </summary>
    public enum camreg
    {
        MICRO_RESET,
        SET_STATE,
        GET_STATE,
        SET_INIT_PORT,
        SET_CAM_REG0,
        GET_CAM_REG0,
        SET_CAM_REG1,
        GET_CAM_REG1,
        SET_EXP1,
        SET_EXP2,
        SET_EXP3,
        SET_EXP4,
        GET_EXP1,
        GET_EXP2,
        GET_EXP3,
        GET_EXP4,
        SET_TRIG,
        GET_TRIG,
        SET_CONVOL,
        GET_CONVOL,
        SET_MEM_PTR,
        READ_REG,
        SET_NUC_REG,
        GET_NUC_REG,
        GET_TMP_PCB1,
        GET_TMP_PCB2,
        GET_TMP_SEN1,
        GET_TMP_SEN2,
        SET_FPS1,
        SET_FPS2,
        SET_FPS3,
        SET_FPS4,
        GET_FPS1,
        GET_FPS2,
        GET_FPS3,
        GET_FPS4,
        SET_GAIN1,
        SET_GAIN2,
        GET_GAIN1,
        GET_GAIN2,
        SET_GAIN_MODE,
        GET_GAIN_MODE,
        GET_MAN_DATA,
        GET_MAN_NEXT,
        SET_TEC_PTHIGH,
        SET_TEC_PTLOW,
        GET_TEC_PTHIGH,
        GET_TEC_PTLOW,
        SET_ROI1,
        SET_ROI2,
        SET_ROI3,
        SET_ROI4,
        GET_ROI1,
        GET_ROI2,
        GET_ROI3,
        GET_ROI4
    }

    /// <summary>
    /// Manufacturer data that SetWriteMode reads from the camera's EEPROM.
    /// </summary>
    public struct manData
    {
        public uint serial;
        public int dateday;
        public int datemonth;
        public int dateyear;
        public string build;
        public int adc0;
        public int adc40;
        public int dac0;
        public int dac40;
    }

    /// <summary>
    /// Region of interest in pixels.
    /// </summary>
    public struct RoiStruct
    {
        public int width;
        public int height;
        public int offsetx;
        public int offsety;
    }
}
