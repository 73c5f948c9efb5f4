using Euresys;

namespace SerialCommunication
{
    /// <summary>
    /// One entry of SerialCom's port list: the identifier the serial library gave the port, the
    /// library that owns it, and the port's index within that library.
    /// </summary>
    class PortNfo
    {
        public string ID;
        public ISerCom devtype;
        public int devHandle;
    }
}
