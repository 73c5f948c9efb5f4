using System;
using System.IO;
using Euresys;
using RaptorSerialCommunication;
using SerialCommunication;
using Xunit;

// The serial libraries' port lists are static: no two tests may use them at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RaptorSerialCommunication.Tests
{
    /// <summary>
    /// Joins the library to a stand-in camera as a caller does: the camera on the only com0com
    /// port, SerialCom.Init, the camera class on that SerialCom, Connect at its BaudRate.
    /// </summary>
    static class Stand
    {
        /// <summary>
        /// Mono's registry for HKLM lives under MONO_REGISTRY_PATH: a folder of the tests' own,
        /// set before the first Init reads it.
        /// </summary>
        static Stand()
        {
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "raptor-tests-registry"));
        }

        /// <summary>
        /// A camera with EEPROM data: serial 4660, built 21/3/19, build "abcde", adc0 1000, adc40
        /// 1800, dac0 1000, dac40 3000; framed and clocked as the OWL-320 when owl320.
        /// </summary>
        public static Camera Attach(bool owl320 = false)
        {
            Camera camera = new Camera();
            camera.Eeprom = new byte[] { 0x34, 0x12, 21, 3, 19, (byte)'a', (byte)'b', (byte)'c', (byte)'d', (byte)'e', 0xE8, 0x03, 0x08, 0x07, 0xE8, 0x03, 0xB8, 0x0B };
            camera.Checksum = !owl320;
            camera.BaudRate = owl320 ? 9600u : 115200u;
            Euresys.clcom0com.NM.Cameras.Clear();
            Euresys.clcom0com.NM.Cameras.Add(camera);
            Euresys.clseremc.CL.Cameras.Clear();
            return camera;
        }

        public static Raptor Connect(Type model, out Camera camera)
        {
            camera = Attach(model == typeof(CameraOwl320VIS));
            SerialCom sercom = new SerialCom();
            sercom.Init();
            Raptor raptor = (Raptor)Activator.CreateInstance(model, sercom);
            raptor.LSleep = 0;
            raptor.SSleep = 0;
            sercom.Connect(0, raptor.BaudRate);
            return raptor;
        }

        public static T Connect<T>(out Camera camera) where T : Raptor
        {
            return (T)Connect(typeof(T), out camera);
        }
    }
}
