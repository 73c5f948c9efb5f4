using System;
using Euresys;
using RaptorSerialCommunication;
using SerialCommunication;

namespace Example
{
    /// <summary>
    /// Brings up each camera class named on the command line (CameraOwl640 when none) on a
    /// stand-in camera behind the first com0com port, as a caller of the library does.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            if (args.Length == 0) args = new string[] { "CameraOwl640" };
            foreach (string model in args)
            {
                // Serial 4660, built 21/3/19, build "abcde", adc0 1000, adc40 1800, dac0 1000, dac40 3000.
                Camera camera = new Camera();
                camera.Eeprom = new byte[] { 0x34, 0x12, 21, 3, 19, (byte)'a', (byte)'b', (byte)'c', (byte)'d', (byte)'e', 0xE8, 0x03, 0x08, 0x07, 0xE8, 0x03, 0xB8, 0x0B };
                // PCB 25 and sensor 20 degrees, in each model's registers.
                camera.Registers[0x70] = 0x01;
                camera.Registers[0x71] = 0x90;
                camera.Registers[0x6E] = 0x05;
                camera.Registers[0x6F] = 0x78;
                camera.PcbTemperature = new byte[] { 0x19, 0x00 };
                camera.SensorTemperature = new byte[] { 0x05, 0x78 };
                if (model == "CameraOwl320VIS")
                {
                    camera.Checksum = false;
                    camera.BaudRate = 9600;
                }
                Euresys.clcom0com.NM.Cameras.Clear();
                Euresys.clcom0com.NM.Cameras.Add(camera);

                SerialCom sercom = new SerialCom();
                Console.WriteLine("Ports: " + string.Join(", ", sercom.Init()));
                Console.WriteLine("Error: " + sercom.Error.Trim());

                Type type = typeof(Raptor).Assembly.GetType("RaptorSerialCommunication." + model, true);
                Raptor raptor = (Raptor)Activator.CreateInstance(type, sercom);
                sercom.Connect(0, raptor.BaudRate);
                raptor.SetWriteMode();
                Console.WriteLine(raptor + ": " + raptor.Info);
                Console.WriteLine("PCB temperature: " + raptor.GetPCBTemperature());
                Console.WriteLine("Sensor temperature: " + raptor.GetSensorTemperature());
                raptor.Exposure = 1000;
                Console.WriteLine("Exposure: " + raptor.Exposure);
                raptor.Fps = 25;
                Console.WriteLine("Fps: " + raptor.Fps);
                sercom.Close();
            }
        }
    }
}
