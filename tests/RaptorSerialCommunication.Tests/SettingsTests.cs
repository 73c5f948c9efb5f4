/*
 * Checks how each camera class turns temperatures, cooler, image flags, trigger bits, gain,
 * exposure, frame rate and NUC into Camera register or command bytes and back. It also checks
 * clamping at both ends and the precision lost to whole counts. Each test connects a class through
 * Stand and then inspects the Camera's Registers, TecSetPoint or temperature bytes directly.
 */
using System;
using Euresys;
using Xunit;

namespace RaptorSerialCommunication.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void TemperaturesWrapBelowZeroAndNeedCalibration()
        {
            Camera camera;
            CameraOwl640 raptor = Stand.Connect<CameraOwl640>(out camera);
            // The expected -1 fits 0x70:0x71 = 0x0FF0 = 4080 read as 12-bit two's complement in
            // sixteenths of a degree: 4080 - 4096 = -16, and -16 / 16 = -1.
            camera.Registers[0x70] = 0x0F;
            camera.Registers[0x71] = 0xF0;
            camera.Registers[0x6E] = 0x05;
            camera.Registers[0x6F] = 0x78;
            // Sensor temperature depends on the adc0 and adc40 calibration that SetWriteMode reads
            // from the EEPROM, so before that call the result is NaN.
            Assert.Equal(float.NaN, raptor.GetSensorTemperature());
            raptor.SetWriteMode();
            Assert.Equal(-1.0f, raptor.GetPCBTemperature());
            // The 20 fits linear interpolation of 0x0578 = 1400 between adc0 1000 at 0 and adc40
            // 1800 at 40 degrees: (1400 - 1000) * 40 / 800 = 20.
            Assert.Equal(20.0, raptor.GetSensorTemperature(), 3);
        }

        [Fact]
        public void Owl320TemperaturesAndCooler()
        {
            Camera camera;
            CameraOwl320VIS raptor = Stand.Connect<CameraOwl320VIS>(out camera);
            camera.PcbTemperature = new byte[] { 0x19, 0x80 };
            camera.SensorTemperature = new byte[] { 0x05, 0x78 };
            raptor.SetWriteMode();
            // The OWL-320 PCB bytes give 0x19 = 25 whole degrees plus 0x80 / 256 = 0.5.
            Assert.Equal(25.5f, raptor.GetPCBTemperature());
            Assert.Equal(20.0, raptor.GetSensorTemperature(), 3);

            raptor.TEC = true;
            Assert.Equal(1, camera.Registers[0x00]);
            Assert.True(raptor.TEC);
            raptor.TEC_SetPoint = 20;
            // The set point travels in a 0x53 0x98 0x03 0x22 frame; the Camera keeps its two data
            // bytes in TecSetPoint and returns them for 0x53 0x99 0x02, so the value reads back as
            // 20.
            Assert.Equal(new byte[] { 0x7D, 0x00 }, camera.TecSetPoint);
            Assert.Equal(20.0, raptor.TEC_SetPoint, 3);
        }

        [Fact]
        public void CoolerSwitchesAndKeepsItsSetPoint()
        {
            Camera camera;
            CameraOwl640 raptor = Stand.Connect<CameraOwl640>(out camera);
            raptor.SetWriteMode();
            raptor.TEC = true;
            Assert.True(raptor.TEC);
            raptor.TEC = false;
            Assert.False(raptor.TEC);
            raptor.TEC_SetPoint = 20;
            Assert.Equal(0x07, camera.Registers[0xFB]);
            // Precision 1 compares after rounding to one decimal place, so the read-back may
            // differ slightly from 20.
            Assert.Equal(20.0, raptor.TEC_SetPoint, 1);
        }

        [Fact]
        public void ImageSettingsSetTheirRegisterBits()
        {
            Camera camera;
            CameraOwl640 raptor = Stand.Connect<CameraOwl640>(out camera);
            camera.Registers[0x00] = 0x01;
            raptor.ALC = true;
            raptor.Invert = true;
            raptor.Fan = true;
            raptor.HMirror = true;
            raptor.AGC = true;
            raptor.Sharp = true;
            raptor.NUC = true;
            // Register 0x00 starts at 0x01, and the seven flags are checked across registers 0x00,
            // 0x01, 0xFD and 0xF9.
            Assert.Equal(0xC7, camera.Registers[0x00]);
            Assert.Equal(0x02, camera.Registers[0x01]);
            Assert.Equal(0x43, camera.Registers[0xFD]);
            Assert.Equal(0x60, camera.Registers[0xF9]);
            Assert.True(raptor.ALC && raptor.Invert && raptor.Fan && raptor.VMirror && raptor.AGC && raptor.Sharp && raptor.NUC);
            Assert.False(raptor.TestPat);

            raptor.TestPat = true;
            Assert.True(raptor.TestPat);
            Assert.False(raptor.NUC);
            raptor.Fan = false;
            raptor.AGC = false;
            raptor.Sharp = false;
            // Turning Fan, AGC and Sharp off changes register 0x00 only by 0x04, from 0xC7 to
            // 0xC3.
            Assert.Equal(0xC3, camera.Registers[0x00]);
            Assert.False(raptor.Fan || raptor.AGC || raptor.Sharp);
        }

        [Fact]
        public void NucOverridesUseTheirOwnBits()
        {
            Camera swir;
            CameraOwl640SWIR owl640 = Stand.Connect<CameraOwl640SWIR>(out swir);
            swir.Registers[0xF9] = 0x0F;
            owl640.NUC = true;
            // NUC on the SWIR 640 adds 0x30 to the 0x0F already in 0xF9, and clearing it restores
            // 0x0F, so the other bits are kept.
            Assert.Equal(0x3F, swir.Registers[0xF9]);
            Assert.True(owl640.NUC);
            owl640.NUC = false;
            Assert.Equal(0x0F, swir.Registers[0xF9]);

            Camera vis;
            CameraOwl320VIS owl320 = Stand.Connect<CameraOwl320VIS>(out vis);
            owl320.NUC = true;
            Assert.Equal(0x20, vis.Registers[0xF9]);
            Assert.True(owl320.NUC);
            owl320.NUC = false;
            Assert.False(owl320.NUC);
        }

        [Fact]
        public void TriggerBitsAndTheTwoBitHighGain()
        {
            Camera camera;
            CameraOwl640 raptor = Stand.Connect<CameraOwl640>(out camera);
            raptor.TrigExt = true;
            raptor.TrigGoingUp = true;
            Assert.Equal(0x60, camera.Registers[0xF2]);
            raptor.TrigGainHigh = true;
            // High gain adds 0x06 to the 0x60 left by TrigExt and TrigGoingUp.
            Assert.Equal(0x66, camera.Registers[0xF2]);
            camera.Registers[0xF2] = 0x02;
            // 0x02 alone reads as high gain and leaves the other two flags false.
            Assert.True(raptor.TrigGainHigh);
            Assert.False(raptor.TrigExt || raptor.TrigGoingUp);

            Camera vis;
            CameraOwl320VIS owl320 = Stand.Connect<CameraOwl320VIS>(out vis);
            owl320.TrigExt = true;
            Assert.Equal(0x40, vis.Registers[0xF2]);
            Assert.True(owl320.TrigExt);
        }

        [Fact]
        public void SwirGainModeIsItsOwnRegister()
        {
            Camera camera;
            CameraOwl640SWIR raptor = Stand.Connect<CameraOwl640SWIR>(out camera);
            raptor.TrigGainHigh = true;
            // The SWIR 640 keeps gain mode in 0xD7: high gives 0x6D and low gives 0xED, two values
            // that differ only in 0x80.
            Assert.Equal(0x6D, camera.Registers[0xD7]);
            Assert.True(raptor.TrigGainHigh);
            raptor.TrigGainHigh = false;
            Assert.Equal(0xED, camera.Registers[0xD7]);
            Assert.False(raptor.TrigGainHigh);
        }

        [Theory]
        [InlineData(typeof(CameraOwl1280SWIR))]
        [InlineData(typeof(CameraOwl640T))]
        public void HighGainScalesExposureByTen(Type model)
        {
            Camera camera;
            Raptor raptor = Stand.Connect(model, out camera);
            raptor.Exposure = 2000000;
            // 2000000 clamps to 1048575, the largest 20-bit value.
            Assert.Equal(1048575.0, raptor.Exposure);
            camera.Registers[0xF2] = 0x02;
            Assert.True(raptor.TrigGainHigh);
            raptor.Exposure = 1000;
            // With high gain the register holds a tenth of the exposure, 1000 / 10 = 100, yet it
            // reads back as 1000. The value 100000 then clamps to 8191 * 10 = 81910.
            Assert.Equal(100, camera.Registers[0xF1]);
            Assert.Equal(1000.0, raptor.Exposure);
            raptor.Exposure = 100000;
            Assert.Equal(81910.0, raptor.Exposure);
            raptor.TrigGainHigh = false;
            raptor.Exposure = 100000;
            Assert.Equal(100000.0, raptor.Exposure);
        }

        [Fact]
        public void GainExposureAndFpsScaleAndClamp()
        {
            Camera camera;
            CameraOwl640 raptor = Stand.Connect<CameraOwl640>(out camera);
            raptor.Gain = 2.5f;
            Assert.Equal(new byte[] { 0x02, 0x80 }, new byte[] { camera.Registers[0xC6], camera.Registers[0xC7] });
            Assert.Equal(2.5f, raptor.Gain);
            raptor.Exposure = 100;
            Assert.Equal(100.0, raptor.Exposure, 6);
            // 0.1 rises to the 0.5 minimum, and 13421772.8 clamps to 13421772.775, just under it.
            raptor.Exposure = 0.1;
            Assert.Equal(0.5, raptor.Exposure, 6);
            raptor.Exposure = 13421772.8;
            Assert.Equal(13421772.775, raptor.Exposure, 6);
            raptor.Fps = 10;
            Assert.Equal(10.0, raptor.Fps, 6);
            // Below the lowest frame rate this setter throws, where the OWL-320 clamps to 0.01.
            Exception e = Assert.Throws<Exception>(() => raptor.Fps = 0.009);
            Assert.Equal("Frame rate too small", e.Message);
        }

        [Fact]
        public void SwirExposureAndFpsUseTheirClock()
        {
            Camera camera;
            CameraOwl640SWIR owl640 = Stand.Connect<CameraOwl640SWIR>(out camera);
            owl640.Exposure = 1000;
            // Exposure is a whole number of 0.01389 periods: 1000 / 0.01389 ≈ 71994.2 is kept as
            // 71994, and 0.1 rises to the 36-period minimum.
            Assert.Equal(71994 * 0.01389, owl640.Exposure, 6);
            owl640.Exposure = 0.1;
            Assert.Equal(36 * 0.01389, owl640.Exposure, 6);
            owl640.Fps = 30;
            Assert.Equal(30.0, owl640.Fps, 3);
            Assert.Throws<Exception>(() => owl640.Fps = 0.009);

            CameraOwl1280SWIR owl1280 = Stand.Connect<CameraOwl1280SWIR>(out camera);
            owl1280.Fps = 30;
            // The 1280 stores its frame-rate value as 24 bits, high byte first, in 0xDE, 0xDF and
            // 0xE0; 30 fps gives 2334267.
            Assert.Equal(2334267, (camera.Registers[0xDE] << 16) + (camera.Registers[0xDF] << 8) + camera.Registers[0xE0]);
            Assert.Equal(30.0, owl1280.Fps, 3);
            Assert.Throws<Exception>(() => owl1280.Fps = 0.009);

            CameraOwl640T owl640t = Stand.Connect<CameraOwl640T>(out camera);
            owl640t.Fps = 50;
            Assert.Equal(50.0, owl640t.Fps, 3);
            Assert.Throws<Exception>(() => owl640t.Fps = 0.009);
        }

        [Fact]
        public void Owl320ExposureAndFpsClamp()
        {
            Camera camera;
            CameraOwl320VIS raptor = Stand.Connect<CameraOwl320VIS>(out camera);
            raptor.Exposure = 10;
            // The OWL-320 counts exposure in 0.006172839 periods: 10 / 0.006172839 ≈ 1620, and 0.1
            // rises to the 80-period minimum.
            Assert.Equal(1620 * 0.006172839, raptor.Exposure, 6);
            raptor.Exposure = 0.1;
            Assert.Equal(80 * 0.006172839, raptor.Exposure, 6);
            raptor.Fps = 25;
            Assert.Equal(25.0, raptor.Fps, 6);
            raptor.Fps = 0.001;
            // Frame rate clamps to 0.01 at the low end and to 5062500 / 703, about 7201.3, at the
            // high end, instead of throwing.
            Assert.Equal(0.01, raptor.Fps, 6);
            raptor.Fps = 10000;
            Assert.Equal(5062500.0 / 703, raptor.Fps, 6);
        }
    }
}
