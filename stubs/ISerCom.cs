// Stand-in for the Euresys Camera Link serial libraries (not the real ones): the port interface
// that both libraries' classes implement, with the members SerialCom calls.
using System.Collections.Generic;

namespace Euresys
{
    public interface ISerCom
    {
        void iSerialInit(uint index);
        void iSetBaudRate(uint baud);
        void iSerialWrite(byte[] data, uint timeout);
        void iSerialRead(out List<byte> data, uint timeout);
        void iSerialClose();
        void iGetSerialPortIdentifier(uint index, out string id);
    }
}
