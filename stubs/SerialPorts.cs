// Stand-in for the Euresys Camera Link serial libraries (not the real ones): the ports that both
// libraries share. Port i leads to the stand-in camera at index i of the library's Cameras list.
using System.Collections.Generic;

namespace Euresys
{
    public abstract class SerialPorts : ISerCom
    {
        readonly List<Camera> cameras;
        Camera port;
        uint baud;

        protected SerialPorts(List<Camera> cameras)
        {
            this.cameras = cameras;
        }

        public void iSerialInit(uint index)
        {
            port = Find(index);
        }

        public void iSetBaudRate(uint baud)
        {
            Open();
            this.baud = baud;
        }

        /// <summary>
        /// Hands the bytes to the camera; it hears them only at its own line speed.
        /// </summary>
        public void iSerialWrite(byte[] data, uint timeout)
        {
            Open().Receive(data, baud);
        }

        /// <summary>
        /// Returns at once all that the camera has answered since the last read, maybe nothing.
        /// </summary>
        public void iSerialRead(out List<byte> data, uint timeout)
        {
            data = new List<byte>(Open().Answer);
            port.Answer.Clear();
        }

        public void iSerialClose()
        {
            port = null;
        }

        public void iGetSerialPortIdentifier(uint index, out string id)
        {
            Find(index);
            id = GetType().Name + " port " + index;
        }

        Camera Find(uint index)
        {
            if (index >= cameras.Count) throw new clSerialException("No serial port " + index);
            return cameras[(int)index];
        }

        Camera Open()
        {
            if (port == null) throw new clSerialException("Serial port not open");
            return port;
        }
    }
}
