using System;
using System.Collections.Generic;

namespace NorvoRo.Loadbank
{
    /// <summary>
    /// This class denotes a flow choice based on a profile's Flow
    /// collection.  Some profiles lower the maximum amount of load
    /// that can be applied to prevent damaging boards.
    /// </summary>
    public class LowFlowChoice
    {
        public String Collection = "";

        public UInt16 EnableValue = 0;

        /// <summary>
        /// The default is a large placeholder flow used until a constructor sets it.
        /// </summary>
        public Double GPM = 9999.0d;

        /// <summary>
        /// A bit mask of relays. All ones means no relay is excluded.
        /// </summary>
        public UInt16 SWMask = 0xffff;
        
        /// <summary>
        /// 0 means no kW limit; ToFullString shows the limit only when it is non-zero.
        /// </summary>
        public UInt16 KWMax = 0;

        /// <summary>
        /// Empty constructor for annotating attributes.
        /// </summary>
        public LowFlowChoice()
        {
        }

        /// <summary>
        /// Constructor with an optional maximum load
        /// regarding Switchboard 12
        /// </summary>
        /// <param name="strCol">Collection</param>
        /// <param name="gpm">Flow @GPM</param>
        /// <param name="mask">Relay Mask</param>
        /// <param name="Enab">Enabler Value</param>
        /// <param name="maxkw">Maximum load in KW - SB12 only</param>
        public LowFlowChoice( string strCol, Double gpm, UInt16 mask, ushort Enab, UInt16 maxkw = 0)
        {
            this.Collection = strCol;
            this.GPM = gpm;
            this.SWMask = mask;
            this.EnableValue = Enab;
            this.KWMax = maxkw;
        }

        /// <summary>
        /// Returns this choice as a descriptor in GPM
        /// </summary>
        public String GPMDescription
        {
            get
            {
                return ToFullString(false);
            }
        }
        /// <summary>
        /// Returns this choice as a descriptor in LPM
        /// </summary>
        public String LPMDescription
        {
            get
            {
                return ToFullString(true);
            }
        }


        public String ToFullString(Boolean UseSIUnits)
        {
            String ret = "";

            double flow = GPM;

            string unit = "GPM";
            if(UseSIUnits)
            {
                flow = abaseSensorStruct.ToSIValue(SupportedSensorType.Flow, flow);

                unit = abaseSensorStruct.Unit4Type(SupportedSensorType.Flow, true);                 
            }

            // Any EnableValue other than 0 or 1 gives an empty string.
            if (EnableValue == 0)
                ret = "OFF";

            else if (EnableValue == 1)
            {
                string strRestricted = (this.KWMax != 0 ? " [" + this.KWMax.ToString() + " KW]" : "");
                ret = string.Format("ON [{0:0.0} {1}]{2} => {3}", flow, unit, strRestricted, Collection);
            }

            return ret;
        }

        public override string ToString()
        {
            return string.Format("[{0}] {1} GPM, 0x{2:X4}", Collection, GPM,SWMask);
        }

        /// <summary>
        /// Returns a set of choices we can offer our users. This is nominally static.
        /// </summary>
        /// <param name="model">Hardware configuration</param>
        /// <param name="strType">Collection type of object, this corresponds to the "type" field in the xml file</param>
        /// <returns></returns>
        public static LowFlowChoice[] GetLowFlowChoicesPerType(SupportedHWConfigs model, String strType, Double OptionalVoltage = Double.NaN)
        {
            List<LowFlowChoice> retList = new List<LowFlowChoice>();

            // The checks are by prefix and their order matters: the specific LC20 types must come
            // before the general "LC20" test, or they would match it.
            if (strType.StartsWith("LC20_720KW"))
            {
                // The first entry in each list has EnableValue 0, which is the OFF state.
                retList.Add(new LowFlowChoice("OFF", 60.0d, ushort.MaxValue, 0, (ushort)0));
                retList.Add(new LowFlowChoice("No (SW8)", 50.0d, (ushort)0x037f, 1, (ushort)0));
                retList.Add(new LowFlowChoice("No (SW6, SW9)", 40.0d, (ushort)0x02df, 1, (ushort)0));
                retList.Add(new LowFlowChoice("No (SW6, SW8, SW9)", 30.0d, (ushort)0x025f, 1, (ushort)0));
                retList.Add(new LowFlowChoice("No (SW6, SW7, SW9, SW10)", 20.0d, (ushort)0x009f, 1, (ushort)0));
                retList.Add(new LowFlowChoice("Unrestricted", 20.0d, ushort.MaxValue, 1, (ushort)0));
            }
            else if (strType.StartsWith("LC20P_125KW"))
            {
                retList.Add(new LowFlowChoice("OFF", 40.0d, ushort.MaxValue, 0, (ushort)0));
            }
            else if (strType.StartsWith("LC20C_125KW"))
            {
                retList.Add(new LowFlowChoice("OFF", 40.0d, ushort.MaxValue, 0, (ushort)0));
            }
            else if (strType.StartsWith("LC20"))
            {
                retList.Add(new LowFlowChoice("OFF", 40.0d, ushort.MaxValue, 0, (ushort)0));
                retList.Add(new LowFlowChoice("No (SW9, SW7)", 25.0d, (ushort)0x00BF, 1, (ushort)0));
                retList.Add(new LowFlowChoice("No (SW8, SW6)", 25.0d, (ushort)0x015f, 1, (ushort)0));
                retList.Add(new LowFlowChoice("No (SW9, SW8, SW7, SW6)", 10.0d, (ushort)0x001f, 1, (ushort)0));
                retList.Add(new LowFlowChoice("Unrestricted", 20.0d, ushort.MaxValue, 1, (ushort)0));
            }
            else if (strType.StartsWith("LC35"))
            {
                retList.Add(new LowFlowChoice("OFF", 66.0d, ushort.MaxValue, 0, (ushort)500));
                retList.Add(new LowFlowChoice("ON", 59.0d, ushort.MaxValue, 1, (ushort)400));
                retList.Add(new LowFlowChoice("ON", 53.0d, ushort.MaxValue, 1, (ushort)300));
                retList.Add(new LowFlowChoice("ON", 46.0d, ushort.MaxValue, 1, (ushort)200));
                // Every LC35 choice allows all relays; these choices limit load only through
                // KWMax.
                retList.Add(new LowFlowChoice("ON", 20.0d, ushort.MaxValue, 1, (ushort)50));
            }
            else
            {
                // No low flow choices.
                retList.Add(new LowFlowChoice("OFF", 0.0d, ushort.MaxValue, 0, (ushort)0));
            }

            return retList.ToArray();
        }
    }

}
