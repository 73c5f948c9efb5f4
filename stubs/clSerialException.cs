// Stand-in for the Euresys Camera Link serial libraries (not the real ones): thrown for a port
// that does not exist, and for a read or write on a port that is not open.
using System;

namespace Euresys
{
    public class clSerialException : Exception
    {
        public clSerialException(string message) : base(message) { }
    }
}
