/*
 * Checks each camera class against a Camera reached through Stand. SetWriteMode must fill Info and
 * set the model name, and must throw when the camera stays silent. The test also covers the frames
 * the protected GetCmd and SetCmd build, and the capability values each model reports. Frame
 * checks build bytes only, through subclasses given null for the port.
 */
using System;
using Euresys;
using Xunit;

namespace RaptorSerialCommunication.Tests
{
    public class CameraTests
    {
        [Theory]
        [InlineData(typeof(CameraOwl640), "OWL-640 OW1.7-VS-CL-640")]
        [InlineData(typeof(CameraOwl640M), "OWL-640-M OW1.7-VS-CL-LP-640")]
        [InlineData(typeof(CameraNinox640II), "NINOX-640-II NN1.7-VS-CL-640")]
        [InlineData(typeof(CameraOwl640SWIR), "Owl-640-SWIR")]
        [InlineData(typeof(CameraOwl1280SWIR), "Owl-1280-SWIR")]
        [InlineData(typeof(CameraOwl640T), "OWL-640-T OW1.7-VS-CL-640-T")]
        [InlineData(typeof(CameraOwl320VIS), "OWL-320-VIS-SWIR OW1.7-VS-CL-S")]
        public void SetWriteModeReadsTheMakersData(Type model, string name)
        {
            Camera camera;
            Raptor raptor = Stand.Connect(model, out camera);
            raptor.SetWriteMode();
            Assert.True(raptor.Ready);
            Assert.Equal(name, raptor.ToString());
            // The expected text needs EEPROM serial bytes 0x34, 0x12 (0x1234 = 4660, low byte
            // first), day 21, month 3 printed as mar, year 19 and build abcde; every model prints
            // the same Info.
            Assert.Equal("SN : 4660 build date : 21/mar/19 build code : >abcde<", raptor.Info);
        }

        [Theory]
        [InlineData(typeof(CameraOwl640), "Failed to write state register 0x53")]
        [InlineData(typeof(CameraOwl320VIS), "Failed to read state register")]
        public void SetWriteModeFailsWhenTheCameraDoesNotAnswer(Type model, string message)
        {
            Camera camera;
            Raptor raptor = Stand.Connect(model, out camera);
            // Camera.Receive drops any frame sent at a speed other than its own BaudRate, so from
            // here every command goes unanswered; the message shows which step of SetWriteMode
            // gave up first for each model.
            camera.BaudRate = 19200;
            Exception e = Assert.Throws<Exception>(() => raptor.SetWriteMode());
            Assert.Equal(message, e.Message);
            Assert.False(raptor.Ready);
        }

        class Owl640Frames : CameraOwl640
        {
            /// <summary>
            /// Built with null in place of a serial port; these subclasses only build frames and
            /// never send them.
            /// </summary>
            public Owl640Frames() : base(null) { }
            public byte[] Get(camreg cmd) { return GetCmd(cmd); }
            public byte[] Set(camreg cmd, byte value) { return SetCmd(cmd, value); }
        }

        class Owl320Frames : CameraOwl320VIS
        {
            public Owl320Frames() : base(null) { }
            public byte[] Get(camreg cmd) { return GetCmd(cmd); }
            public byte[] Set(camreg cmd, byte value) { return SetCmd(cmd, value); }
        }

        [Fact]
        public void FramesEndWithEndbyteAndChecksumExceptOnTheOwl320()
        {
            Owl640Frames owl640 = new Owl640Frames();
            // The checksum is the XOR of all bytes before it: 0x49 ^ 0x50 = 0x19, and 0x53 ^ 0xE0
            // ^ 0x01 ^ 0x12 ^ 0x50 = 0xF0. A command the model lacks builds an empty frame.
            Assert.Equal(new byte[] { 0x49, 0x50, 0x19 }, owl640.Get(camreg.GET_STATE));
            Assert.Equal(new byte[] { 0x53, 0xE0, 0x01, 0x12, 0x50, 0xF0 }, owl640.Set(camreg.SET_MEM_PTR, 0x12));
            Assert.Empty(owl640.Get(camreg.GET_ROI1));

            Owl320Frames owl320 = new Owl320Frames();
            Assert.Equal(new byte[] { 0x49, 0x50 }, owl320.Get(camreg.GET_STATE));
            Assert.Equal(new byte[] { 0x4F, 0x03, 0x50 }, owl320.Set(camreg.SET_STATE, 0x03));
            // OWL-320 frames stop at 0x50 with no checksum, and GET_TRIG is the select step 0x53
            // 0xE2 0x01 of a two-step register read.
            Assert.Equal(new byte[] { 0x53, 0xE2, 0x01, 0xF2, 0x50 }, owl320.Get(camreg.GET_TRIG));
            Assert.Empty(owl320.Set(camreg.SET_CAM_REG1, 0x01));
        }

        [Fact]
        public void CapabilitiesAreTheModelsOwn()
        {
            CameraOwl320VIS owl320 = new CameraOwl320VIS(null);
            Assert.Equal(6696u, owl320.BitCap);
            Assert.Equal(1011u, owl320.FeaCap);
            Assert.Equal(9600u, owl320.BaudRate);
            Assert.False(owl320.HGainUpdate);
            Assert.True(new CameraOwl1280SWIR(null).HGainUpdate);
            Assert.Equal(115200u, new CameraOwl640M(null).BaudRate);
        }
    }
}
