/*
 * Drives DemoAll through a SerialCom that is never initialised or connected. The test checks that
 * every setting it is given reads back unchanged, along with its fixed name, Info, temperatures
 * and capability values.
 */
using SerialCommunication;
using Xunit;

namespace RaptorSerialCommunication.Tests
{
    public class DemoAllTests
    {
        [Fact]
        public void DemoKeepsEverySettingWithoutACamera()
        {
            DemoAll demo = new DemoAll(new SerialCom());
            demo.SetWriteMode();
            Assert.True(demo.Ready);
            Assert.Equal("Demo All data", demo.ToString());
            // Unlike the camera classes, which print the month as mar, DemoAll prints it as 03 and
            // reports serial 123.
            Assert.Equal("SN : 123 build date : 21/03/19 build code : >abcde<", demo.Info);
            Assert.Equal(21f, demo.GetPCBTemperature());
            Assert.Equal(22f, demo.GetSensorTemperature());
            Assert.Equal(32767u, demo.BitCap);
            Assert.Equal(1023u, demo.FeaCap);
            Assert.True(demo.HGainUpdate);

            demo.TEC_SetPoint = -5;
            demo.Gain = 3;
            demo.Exposure = 12.5;
            demo.Fps = 60;
            // Chained assignment sets each of these flags to false in one statement.
            demo.Sharp = demo.ALC = demo.TEC = demo.Invert = demo.Fan = false;
            demo.HMirror = demo.VMirror = demo.AGC = demo.NUC = demo.TestPat = false;
            demo.TrigExt = demo.TrigGoingUp = demo.TrigGainHigh = false;
            demo.Roi = new RoiStruct { width = 64, height = 32, offsetx = 8, offsety = 4 };
            Assert.Equal(-5f, demo.TEC_SetPoint);
            Assert.Equal(3f, demo.Gain);
            Assert.Equal(12.5, demo.Exposure);
            Assert.Equal(60.0, demo.Fps);
            Assert.False(demo.Sharp || demo.ALC || demo.TEC || demo.Invert || demo.Fan);
            Assert.False(demo.HMirror || demo.VMirror || demo.AGC || demo.NUC || demo.TestPat);
            Assert.False(demo.TrigExt || demo.TrigGoingUp || demo.TrigGainHigh);
            // RoiStruct has no Equals override, so Assert.Equal compares the four fields one by
            // one.
            Assert.Equal(new RoiStruct { width = 64, height = 32, offsetx = 8, offsety = 4 }, demo.Roi);
        }
    }
}
