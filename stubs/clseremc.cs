// Stand-in for the Euresys clseremc serial library (not the real one): Grablink ports, each
// leading to a stand-in camera of CL.Cameras.
using System;
using System.Collections.Generic;
using System.IO;

namespace Euresys.clseremc
{
    public class CL : SerialPorts
    {
        public static readonly List<Camera> Cameras = new List<Camera>();
        static string dllDirectory;

        public CL() : base(Cameras) { }

        public static void SetDllDirectory(string path)
        {
            dllDirectory = path;
        }

        /// <summary>
        /// Counts the ports; fails, as the real library does not load, when the folder given to
        /// SetDllDirectory does not exist.
        /// </summary>
        public static void GetNumSerialPorts(out uint count)
        {
            if (!Directory.Exists(dllDirectory)) throw new DllNotFoundException("clseremc not found in " + dllDirectory);
            count = (uint)Cameras.Count;
        }
    }
}
