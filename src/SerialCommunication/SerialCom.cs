/*
 * Lists serial ports from two Euresys serial libraries and passes byte packets to the port chosen
 * with Connect. Init builds one list, first from clcom0com.NM and then, if a registry key names a
 * DLL directory, from clseremc.CL. A port's position in the returned list is the index Connect
 * expects. Connect stores the chosen library object, and Close, sendData and readData all go
 * through it, so Connect must run first. Problems found while listing are collected in Error
 * instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Diagnostics;
using Euresys;



namespace SerialCommunication
{
    public class SerialCom
    {
        uint np;  //number of ports available
        bool init;
        /// <summary>
        /// One entry per listed port, holding its identifier, the library object that owns it and
        /// its index within that library. Connect looks entries up by position.
        /// </summary>
        List<PortNfo> portList;
        /// <summary>
        /// Set by Connect and used by Close, sendData and readData.
        /// </summary>
        ISerCom devType;
        string errormsg;
        public uint numPorts { get { return np; } }
        public string Error { get { return errormsg; } }

        public SerialCom()
        {
            np = 0;
            init = false;
            portList = new List<PortNfo>();
            errormsg = "";
        }

        /// <summary>
        /// Later calls return the cached identifiers without scanning again. init becomes true once
        /// the first library has been scanned, so later calls return that list even when the second
        /// scan was skipped.
        /// </summary>
        public List<string> Init()
        {
            errormsg = "";
            List<string> retList = new List<string>();

            if (init == true)
            {
                foreach (PortNfo p in portList)
                {
                    retList.Add(p.ID);

                }

                return retList;
            }

            ISerCom cl = null;
            bool found = true;
            np = 0;
            try
            {
                string t = Euresys.clcom0com.NM.GetNumSerialPorts(out np);
                // When the first library reports no ports, the text it returned is appended to
                // errormsg.
                if (np == 0) errormsg = errormsg + ' ' + t;

                cl = new Euresys.clcom0com.NM();
            }
            catch { found = false; }

            if (found == true)
            {
                for (int i = 0; i < np; i++)
                {
                    PortNfo portInfo = new PortNfo();
                    try
                    {
                        // A port whose identifier cannot be read is still added, so list positions
                        // keep matching the library's own port numbers.
                        cl.iGetSerialPortIdentifier((uint)i, out portInfo.ID);
                    }
                    catch (Euresys.clSerialException e) { }
                    retList.Add(portInfo.ID);
                    portInfo.devtype = cl;
                    portInfo.devHandle = i;
                    portList.Add(portInfo);
                }

            }
            init = true;

            string clpath = "";
            try
            {
                // CLSERIALPATH names the directory the second library's DLL is loaded from.
                // Without the key, only the first library's ports are returned.
                using (RegistryKey rk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\cameralink", false))
                {
                    if (rk != null)
                    {
                        clpath = (string)rk.GetValue("CLSERIALPATH");
                        Euresys.clseremc.CL.SetDllDirectory(clpath);
                    }
                    else
                    {
                        errormsg += "\n GrabLink frame grabber driver not found";
                        found = false;
                        return retList;
                    }
                }
            }
            catch
            {
                errormsg += "\n GrabLink frame grabber driver not found";
                found = false;
                return retList;
            }

            uint np2 = 0;
            try
            {
                Euresys.clseremc.CL.GetNumSerialPorts(out np2);

                cl = new Euresys.clseremc.CL();
                found = true;

            }
            catch
            {
                errormsg += "\n GrabLink frame grabber driver not found";
                found = false;
            }

            if (found == true)
            {
                // np becomes the combined count from both libraries.
                np += np2;
                for (int i = 0; i < np2; i++)
                {
                    PortNfo portInfo = new PortNfo();
                    try
                    {
                        cl.iGetSerialPortIdentifier((uint)i, out portInfo.ID);
                    }
                    catch (Euresys.clSerialException e) { }
                    retList.Add(portInfo.ID);
                    portInfo.devtype = cl;
                    portInfo.devHandle = i;
                    portList.Add(portInfo);
                }
            }
            return retList;

        }

        public void Close()
        {
            devType.iSerialClose();
        }

        /// <summary>
        /// serialIndex is a position in the list from Init, and the library's own port index is
        /// passed to iSerialInit before the baud rate is set. An index out of range throws
        /// ArgumentOutOfRangeException, which is not caught here.
        /// </summary>
        public void Connect(uint serialIndex, uint baudRate)
        {
            try
            {

                devType = portList[(int)serialIndex].devtype;
                uint i = (uint)portList[(int)serialIndex].devHandle;
                devType.iSerialInit(i);
                devType.iSetBaudRate(baudRate);
            }
            catch (Euresys.clSerialException e)
            {
                throw e;

            }

        }


        /// <summary>
        /// Logs the packet as hex to the debug output, then writes it with a timeout of 5000
        /// through the library chosen by Connect.
        /// </summary>
        public void sendData(byte[] data)
        {
            try
            {
                string msg = "Send Data : ";
                foreach (byte b in data) msg += b.ToString("X") + " ";
                System.Diagnostics.Debug.WriteLine(msg);
                devType.iSerialWrite(data, 5000);

            }
            catch (Exception e)
            {
                throw e;
                
            }
        }

        /// <summary>
        /// Reads one reply into data and returns its byte count; the reply is logged as hex after
        /// the read.
        /// </summary>
        public uint readData(out List<byte> data)
        {
            uint ret = 0;

            try
            {
                devType.iSerialRead(out data, 5000);
                ret = (uint)data.Count;

            }
            catch (Exception e)
            {
                throw e;

            }
            string msg = "Read Data : ";
            foreach (byte b in data) msg += b.ToString("X") + " ";
            System.Diagnostics.Debug.WriteLine(msg);

            return ret;

        }
    }
}
