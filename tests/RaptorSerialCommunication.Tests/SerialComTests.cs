/*
 * Exercises SerialCom against both serial libraries. com0com ports come from NM.Cameras; Grablink
 * ports come from CL.Cameras once the cameralink registry key names an existing CLSERIALPATH
 * folder. Writing under HKEY_LOCAL_MACHINE needs administrator rights, and each test that creates
 * the key deletes it in finally, so later tests see no Grablink path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Euresys;
using Microsoft.Win32;
using SerialCommunication;
using Xunit;

namespace RaptorSerialCommunication.Tests
{
    public class SerialComTests
    {
        [Fact]
        public void InitListsComPortsFirstThenGrablinkPorts()
        {
            Camera com = Stand.Attach();
            Camera grablink = new Camera();
            Euresys.clseremc.CL.Cameras.Add(grablink);
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey("SOFTWARE\\cameralink"))
            {
                // The temp folder exists, so CL.GetNumSerialPorts does not throw and the Grablink
                // camera is counted.
                key.SetValue("CLSERIALPATH", Path.GetTempPath());
            }
            try
            {
                SerialCom sercom = new SerialCom();
                // Identifiers are the library class name, " port " and the index, so port 0 of
                // each library is told apart only by NM and CL.
                Assert.Equal(new List<string> { "NM port 0", "CL port 0" }, sercom.Init());
                Assert.Equal(2u, sercom.numPorts);
                Assert.Equal("", sercom.Error);

                // Index 1 is the first Grablink port: register 5 is written there alone.
                sercom.Connect(1, 115200);
                // A checksummed two-step write of 7 to register 5: 0x53 ^ 0xE0 ^ 0x02 ^ 0x05 ^
                // 0x07 ^ 0x50 = 0xE3, sent at 115200, the default speed of Camera.
                sercom.sendData(new byte[] { 0x53, 0xE0, 0x02, 0x05, 0x07, 0x50, 0xE3 });
                Assert.Equal(7, grablink.Registers[5]);
                Assert.Equal(0, com.Registers[5]);
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree("SOFTWARE\\cameralink");
            }
        }

        [Fact]
        public void InitReportsNoPortAndNoGrablink()
        {
            Stand.Attach();
            Euresys.clcom0com.NM.Cameras.Clear();
            SerialCom sercom = new SerialCom();
            Assert.Empty(sercom.Init());
            Assert.Equal(0u, sercom.numPorts);
            Assert.Equal(" No com0com serial port found\n GrabLink frame grabber driver not found", sercom.Error);

            // CLSERIALPATH naming a folder that does not exist: the library does not load.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey("SOFTWARE\\cameralink"))
            {
                key.SetValue("CLSERIALPATH", Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")));
            }
            try
            {
                sercom = new SerialCom();
                Assert.Empty(sercom.Init());
                Assert.EndsWith("\n GrabLink frame grabber driver not found", sercom.Error);
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree("SOFTWARE\\cameralink");
            }
        }

        [Fact]
        public void SecondInitReturnsTheCachedList()
        {
            Stand.Attach();
            SerialCom sercom = new SerialCom();
            List<string> first = sercom.Init();
            Euresys.clcom0com.NM.Cameras.Add(new Camera());
            // Init does not recount: the added camera stays out of both the returned list and
            // numPorts, so index 1 stays out of range.
            Assert.Equal(first, sercom.Init());
            Assert.Equal(1u, sercom.numPorts);
            Assert.Throws<ArgumentOutOfRangeException>(() => sercom.Connect(1, 115200));
        }

        [Fact]
        public void ConnectSendsToTheCameraAndReadsItsAnswer()
        {
            Stand.Attach();
            SerialCom sercom = new SerialCom();
            sercom.Init();
            sercom.Connect(0, 115200);
            sercom.sendData(new byte[] { 0x49, 0x50, 0x19 });
            List<byte> data;
            Assert.Equal(3u, sercom.readData(out data));
            // The expected 0x04 is a zero state with 0x04 ORed in by Camera.Execute, followed by
            // 0x50 and 0x04 ^ 0x50 = 0x54; readData returns the byte count, 3.
            Assert.Equal(new byte[] { 0x04, 0x50, 0x54 }, data.ToArray());
            sercom.Close();
            // Close drops the port, so reading throws from the library instead of returning
            // nothing.
            Assert.Throws<clSerialException>(() => sercom.readData(out data));
            Assert.Throws<ArgumentOutOfRangeException>(() => sercom.Connect(1, 115200));
        }
    }
}
