// Stand-in for the Euresys clcom0com serial library (not the real one): com0com null-modem
// ports, each leading to a stand-in camera of NM.Cameras.
using System.Collections.Generic;

namespace Euresys.clcom0com
{
    public class NM : SerialPorts
    {
        public static readonly List<Camera> Cameras = new List<Camera>();

        public NM() : base(Cameras) { }

        /// <summary>
        /// Counts the ports; with none, returns a text that says so.
        /// </summary>
        public static string GetNumSerialPorts(out uint count)
        {
            count = (uint)Cameras.Count;
            return count == 0 ? "No com0com serial port found" : "";
        }
    }
}
