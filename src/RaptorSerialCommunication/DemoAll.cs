/*
 * Implements every overridden camera member in memory, and none of these members use sercom. The
 * constructor sets all capability bits and starting values. Each property setter stores its value
 * in a private field and the getter returns it. The temperatures, Info, Ready and HGainUpdate
 * return constants and SetWriteMode does nothing, so no call order is needed.
 */
using System.Linq;
using Euresys;
namespace RaptorSerialCommunication
{
    /// <summary>
    /// This class returns demo data not from the camera (for debug)
    /// </summary>
    public class DemoAll:Raptor
    {
        /// <summary>
        /// One backing field per overridden property. The setters assign without any range check,
        /// so every value, even an out-of-range one, reads back unchanged.
        /// </summary>
        private float tecpoint;
        private float gain;
        private double exposure;
        private double fps;
        private bool sharp;
        private bool alc;
        private bool tec;
        private bool invert;
        private bool fan;
        private bool hmirror;
        private bool vmirror;
        private bool agc;
        private bool nuc;
        private bool testpat;
        private bool trigext;
        private bool trigedge;
        private bool hgain;
        //Need for properties to implement get&set
        private RoiStruct roi;
        /// <summary>
        /// bcap sets bits 0 to 14, summing to 32767, and fcap sets bits 0 to 9, summing to 1023, so
        /// each listed capability is reported as present. Every boolean option starts true.
        /// </summary>
        public DemoAll(SerialCommunication.SerialCom s):base(s)
        {
	        brate=115200;
	        bcap=1;//	Has Temperature info 
	        bcap+=2;//	Has TEC 
	        bcap+=4;//	Has Trigger 
	        bcap+=8;//	Has Post Processing parameters
	        bcap+=16;//	Has AGC
	        bcap+=32;//	Has NUC
	        bcap+=64;//	Has ALC
	        bcap+=128;//	Has IWR parameters
	        bcap+=256;//	Has Banner info
	        bcap+=512;//	Has infrared special modes
	        bcap+=1024;//	Has Horizontal mirror
	        bcap+=2048;//	Has Vertical mirror
            bcap += 4096;//  Has FAN control
            bcap += 8192;//  Has Test pattern
            bcap += 16384;//  Has Exposure

	        fcap=1;// 	Processing Gain
	        fcap+=2;//	Exposure time
	        fcap+=4;//	Frame Per Second
	        fcap+=8;//	IWR Sharpness
	        fcap+=16;//	IWR Activation
	        fcap+=32;//	TEC Activation
	        fcap+=64;//	Invert 
	        fcap+=128;//Fan Activation
	        fcap+=256;//Horizontal mirroring
	        fcap+=512;//Vertical mpirroring
            tecpoint = 15.0F;
            gain=1.0F;
            exposure=1000;
            fps=25;
            sharp = true;
            tec=true;
            invert=true;
            fan=true;
            hmirror=true;
            vmirror=true;
            agc=true;
            nuc=true;
            alc=true;
            testpat=true;
            trigext=true;
            trigedge=true;
            hgain=true;
            
            // The default region is 640x480 at the origin. Nothing here bounds it, unlike the
            // hardware class, which clamps ROI to 320x256.
            roi=new RoiStruct();
            roi.width=640;
            roi.height=480;
            roi.offsetx=0;
            roi.offsety=0;
            name = "Demo All data";
       }
        /// <summary>
        /// Always reports ready, and SetWriteMode has no calibration to load, so callers need no
        /// setup step.
        /// </summary>
        public override bool Ready { get { return true; } }
        public override void SetWriteMode()
        {
        }
        /// <summary>
        /// Fixed readings regardless of TEC or set-point state: 21 for the PCB and 22 for the
        /// sensor.
        /// </summary>
        public override float GetPCBTemperature()
        {
            return 21;
        }
        public override float GetSensorTemperature()
        {
            return 22;
        }

        public override float TEC_SetPoint
        {
            get
            {
                // Returns whatever was last assigned, starting at 15.0; no calibration conversion
                // is applied.
                return tecpoint;
            }
            set
            {
                tecpoint=value;
            }
        }

        //Ranged bool values  for SVDCAM and other cameras
        override public bool Sharp
        {
            get
            {
                return sharp;
            }
            set
            {  //Anyway we support one for all
                sharp= value;
            }
        }

        override public bool ALC
        {
            get
            {
                return alc;
            }
            set
            {  //Anyway we support one for all
                alc = value;
            }
        }
        override public bool TEC
        {
            get
            {
                return tec;
            }
            set
            {  //Anyway we support one for all
                tec = value;
            }
        }

        override public bool Invert
        {
            get
            {
                return invert;
            }
            set
            {  //Anyway we support one for all
                invert = value;
            }
        }
        override public bool Fan
        {
            get
            {
                return fan;
            }
            set
            {  //Anyway we support one for all
                fan = value;
            }
        }
        override public bool HMirror
        {
            get
            {
                return hmirror;
            }
            set
            {
                hmirror = value;
            }
        }
        override public bool VMirror
        {
            get
            {
                return vmirror;
            }
            set
            {
                vmirror = value;
            }
        }
        override public bool AGC
        {
            get
            {
                return agc;
            }
            set
            {
                agc = value;
            }
        }

        override public bool NUC
        {
            get
            {
                return nuc;
            }
            set
            {
                nuc = value;
            }
        }
        override public bool TestPat
        {
            get
            {
                return testpat;
            }
            set
            {
                testpat = value;
            }
        }
        override public bool TrigExt
        {
            get
            {
                return trigext;
            }
            set
            {
                trigext = value;
            }
        }
        override public bool TrigGoingUp
        {
            get
            {
                return trigedge;
            }
            set
            {
                trigedge = value;
            }
        }
        override public bool TrigGainHigh
        {
            get
            {
                return hgain;
            }
            set
            {
                hgain = value;
            }
        }


        //The rest are floats
        override public float Gain
        {
            get
            {
                return gain;
            }
            set
            {
                gain=value;
            }
        }
        override public double Exposure
        {
            get
            {
                return exposure;
            }
            set
            {
                exposure=value;
            }
        }
        override public double Fps
        {
            get
            {
                // Returns the stored rate; unlike the hardware class, no clamping or period
                // conversion is applied, so 0 or negative values are kept.
                return fps;
            }
            set
            {
                fps=value;
            }
        }

        override public string Info
        {
            get
            {
                // Constant text, not built from any eeprom fields.
                return "SN : 123 build date : 21/03/19 build code : >abcde<";
            }
        }
        override public bool HGainUpdate
        {
            // Read-only and always true.
            get => true;
        }
        override public RoiStruct Roi
        {
            get
            {
                return roi;
            }
            set
            {
                // Copies the four fields one by one, without clamping or halving, so odd or
                // oversized values read back exactly as given.
                roi.width = value.width;
                roi.height = value.height;
                roi.offsetx = value.offsetx;
                roi.offsety = value.offsety;
            }
        }

    }
}
