using System;
using System.Text;
using NorvoRo.Loadbank.Extracted;

namespace NorvoRo.Loadbank
{
    /// <summary>
    /// Data about the device, not subject to change durng 
    /// operation.
    /// </summary>
    public class LoadbankModelData : BaseLoadbankStruct
    {
        /// <summary>
        /// Width in bytes of the field read after Version; TryParse advances by this amount past
        /// the four-byte restart cause.
        /// </summary>
        public const int szSixthPart = 16;

        /// <summary>
        /// Returns a textual format used for display of this EmulatorRestartCause value
        /// </summary>
        /// <param name="RestartCause">Flag field sent by the device</param>
        /// <returns></returns>
        static String EmulatorRestartCauseToString(EmuRestartCause RestartCause)
        {
            String t = "";

            // Values of 500000 or more get no flag names, only the bracketed number, so a large
            // raw value is not read as a flag mix.
            if ((uint)RestartCause < 500000)
            {
                // Normal is tested by equality, not HasFlag, because HasFlag on a zero flag is
                // always true.
                if (RestartCause == EmuRestartCause.Normal)
                {
                    t += "(Normal?) ";
                }

                // Each set flag adds its own word, so one value can list several causes in flag
                // order, each followed by a space.
                if ((RestartCause).HasFlag(EmuRestartCause.SYSCTL_CAUSE_EXT))
                {
                    t += "External ";
                }

                if ((RestartCause).HasFlag(EmuRestartCause.SYSCTL_CAUSE_POR))
                {
                    t += "PowerOn ";
                }

                if ((RestartCause).HasFlag(EmuRestartCause.SYSCTL_CAUSE_BOR))
                {
                    t += "BrownOut ";
                }

                if ((RestartCause).HasFlag(EmuRestartCause.SYSCTL_CAUSE_WDOG0))
                {
                    t += "WatchDog0 ";
                }

                if ((RestartCause).HasFlag(EmuRestartCause.SYSCTL_CAUSE_SW))
                {
                    t += "Software ";
                }

                if ((RestartCause).HasFlag(EmuRestartCause.SYSCTL_CAUSE_WDOG1))
                {
                    t += "WatchDog1 ";
                }

                if ((RestartCause).HasFlag(EmuRestartCause.SYSCTL_CAUSE_HIB))
                {
                    t += "Hibernate ";
                }

                if ((RestartCause).HasFlag(EmuRestartCause.SYSCTL_CAUSE_HSRVREQ))
                {
                    t += "HardwareSystemServiceRequest ";
                }
            }
            // The raw number always comes first. For example, a cause equal to SYSCTL_CAUSE_POR
            // alone gives "[n] PowerOn " with a trailing space.
            return string.Format("[{0}] {1}",(UInt32)RestartCause,t);
        }

        /// <summary>
        /// Returns a textual format used for display of this BoardGenration index
        /// </summary>
        /// <param name="bGeneration">Raw index</param>
        /// <returns>String for display</returns>
        static String BoardGenerationToString(BoardRevision bGeneration)
        {
            // Any value outside the listed cases, including an undefined cast from the raw field,
            // shows as "Unknown".
            String bTextG = "Unknown";

            switch(bGeneration)
            {
                case BoardRevision.GEN1:
                    bTextG = "Gen1";
                    break;
                case BoardRevision.GEN2:
                    bTextG = "Gen2";
                    break;
                case BoardRevision.GEN3:
                    bTextG = "Gen3";
                    break;
                case BoardRevision.GEN4:
                    bTextG = "Gen4";
                    break;
                case BoardRevision.GEN5:
                    bTextG = "Gen5";
                    break;
                // GEN6 is shown as "Gateway", not "Gen6"; isGateway and UseSetPowerWithSetIO test
                // this same value.
                case BoardRevision.GEN6:
                    bTextG = "Gateway";
                    break;
                case BoardRevision.GEN7:
                    bTextG = "Gen7";
                    break;
                case BoardRevision.EMU:
                    bTextG = "Emulator";
                    break;
            }
            return bTextG;
        }

        /// <summary>
        /// Sets the MAC address saved on the device
        /// </summary>
        /// <param name="data">Source array</param>
        /// <param name="startIDX">Start index</param>
        /// <returns></returns>
        public bool SetMAC(byte[] data, int startIDX)
        {
            Boolean bRV = false;

            // Needs six bytes from startIDX; if the array is too short, the stored MAC is left
            // unchanged and false is returned.
            if (data.Length >= (startIDX + szMAC))
            {
                for (int i = 0; i < szMAC; i++)
                {
                    _MAC[i] = data[startIDX + i];
                }
                bRV = true;
            }
            return bRV;
        }

        public int iModel = 0;
        public String SerialNumber = "";
        private byte[] _MAC = new byte[szMAC];
        /// <summary>
        /// Gets the MAC address used by the device returned as an 
        /// byte array
        /// </summary>
        /// <returns>MAC Address</returns>
        public byte[] GetMAC()
        {
            // Returns the internal array itself, so a caller that writes to it changes this
            // object's MAC.
            return _MAC;
        }

        /// <summary>
        /// Gets a string representation of the MAC address. No colons
        /// </summary>
        public String MAC
        {
            get
            {
                return _MAC.ByteArrayToHEXString(0, _MAC.Length, "");
            }
        }

        /// <summary>
        /// Gets a string representation of the MAC address. Colons between bytes
        /// </summary>
        public String MACColons
        {
            get
            {
                String Ret = _MAC.ByteArrayToHEXString(0, _MAC.Length, ":");

                // Handles a separator that may come after the last byte, so the result has colons
                // only between bytes.
                if (Ret.EndsWith(":"))
                    Ret = Ret.Remove(Ret.Length - 1);

                return Ret;
            }
        }

        public String Version = "";
        public String SixthPart = "";

        /// <summary>
        /// Kept raw; EmulatorRestartCause casts it and eToString shows it only for the emulator
        /// board.
        /// </summary>
        public UInt32 RestartCause = 0;

        /// <summary>
        /// Board Generation
        /// </summary>
        public UInt32 _BoardGeneration = 0;

        /// <summary>
        /// Returns a enumeration representation of the device's BoardGeneration value
        /// </summary>
        public BoardRevision TheBoardGeneration
        {
            get
            {
                // A direct cast, so values with no named member still come through;
                // BoardGenerationToString shows them as "Unknown".
                return (BoardRevision)_BoardGeneration;
            }
        }

        /// <summary>
        /// Returns the actual value from the device's BoardGeneration
        /// </summary>
        public UInt32 PureBoardGeneration
        {
            get
            {
               return _BoardGeneration;
            }
        }

        /// <summary>
        /// Returns a string representation of the device's BoardGeneration
        /// </summary>
        public String BoardGenerationString
        {
            get
            {
                return BoardGenerationToString(TheBoardGeneration);
            }
        }

        /// <summary>
        /// Returns a enumeration representation of the device's RestartCause value
        /// </summary>
        public EmuRestartCause EmulatorRestartCause
        {
            get
            {
                return (EmuRestartCause)RestartCause;
            }
        }

        /// <summary>
        /// Returns the Emulator's Restart Cause as a formatted string.
        /// </summary>
        public String EmulatorRestartCauseString
        {
            get
            {
                return EmulatorRestartCauseToString(EmulatorRestartCause);
            }
        }

        RxVersion rxv = new RxVersion();

        /// <summary>
        /// Gets the versioning object from the device's version string
        /// </summary>
        public RxVersion oVersion
        {
            get
            {
                return rxv;
            }
        }

        /// <summary>
        /// Returns if this range is a Beta version
        /// </summary>
        public Boolean isBetaVersion
        {
            get
            {
                return rxv.isBetaVersion;
            }            
        }
      
        /// <summary>
        /// Returns if this is the simulator program
        /// </summary>
        public Boolean isSimulator
        {
            get
            {
                return rxv.isSimulator;
            }
        }

        /// <summary>
        /// Tests if the receiving device is the emulator
        /// board
        /// </summary>
        public bool isEmulator
        {
            get
            {
                return TheBoardGeneration == BoardRevision.EMU;
            }
        }

        /// <summary>
        /// Tests if the receiving device is the 
        /// gateway
        /// </summary>
        public bool isGateway
        {
            get
            {
                return TheBoardGeneration == BoardRevision.GEN6;
            }
        }

        /// <summary>
        /// Tests if the receiving device is the ECU 
        /// plugged into the Gateway
        /// </summary>
        public bool isECUOnGateway
        {
            get
            {
                // Both conditions are needed: the ECU model number only means the gateway ECU when
                // the board is GEN6.
                return isGateway && iModel == (int)SupportedHWConfigs.Gateway_ECU_LBD100;
            }
        }

        /// <summary>
        /// Determines whether power is set together with the IO, which is
        /// the case on the gateway board.
        /// </summary>
        public bool UseSetPowerWithSetIO
        {
            get
            {
                return TheBoardGeneration == BoardRevision.GEN6;
            }
        }

        /// <summary>
        /// Tests if the receiving device is the 
        /// Ohms Meter
        /// </summary>
        public bool isOhmsMeter
        {
            get
            {
                return iModel == (Int32)SupportedHWConfigs.OhmsMeter;
            }
        }
        
        /// <summary>
        /// Tests if the receiving device has relay count
        /// features
        /// </summary>
        public bool supportsRelayCounts
        {
            get
            {
                return aHardwareConfig.CanUseThisFeature(this, aHardwareConfig.FeatureEnum.RelayCounts);
            }
        }

        /// <summary>
        /// Returns if this device supports an on board
        /// RTC.  The communication is slightly different
        /// </summary>
        public bool supportsOnBoardRTC
        {
            get
            {
                return aHardwareConfig.CanUseThisFeature(this, aHardwareConfig.FeatureEnum.RTC);
            }
        }

        /// <summary>
        /// Returns if a feature is supported by 
        /// the firmware version.
        /// </summary>
        /// <param name="f">Feature enum</param>
        /// <returns>true or false</returns>
        public bool supportsFeature(aHardwareConfig.FeatureEnum f)
        {
            return aHardwareConfig.CanUseThisFeature(this, f);
        }

        /// <summary>
        /// Returns true if this device supports arbitrary
        /// storage to the device
        /// </summary>
        public bool supportsArbitraryStorage
        {
            get
            {
                return aHardwareConfig.CanUseThisFeature(this, aHardwareConfig.FeatureEnum.ArbitraryStorage);
            }
        }

        /// <summary>
        /// Returns if this special page or paging is supported on this board
        /// </summary>
        public bool supportsPagingCommand
        {
            get
            {
                return aHardwareConfig.CanUseThisFeature(this, aHardwareConfig.FeatureEnum.Paging);
            }
        }

        /// <summary>
        /// Returns if this version of firmware supports
        /// setting the power state of the fan
        /// </summary>
        public bool supportsEmulatorFanPower
        {
            get
            {
                return aHardwareConfig.CanUseThisFeature(this, aHardwareConfig.FeatureEnum.EmulatorFanPower);
            }
        }

        /// <summary>
        /// Returns if this version of firmware supports
        /// UDP Search
        /// </summary>
        public bool supportsUDPSearch
        {
            get
            {
                return aHardwareConfig.CanUseThisFeature(this, aHardwareConfig.FeatureEnum.UDPSearch);
            }
        }

        /// <summary>
        /// Returns if this version of firmware supports the 
        /// temperature setup option
        /// </summary>
        public bool supportsTemperatureSetup
        {
            get
            {
                return aHardwareConfig.CanUseThisFeature(this, aHardwareConfig.FeatureEnum.TemperatureSetup);
            }
        }

        /// <summary>
        /// Returns if the device reports the bootloader version in the Version
        /// field
        /// </summary>
        public bool supportsBootloaderVersion
        {
            get
            {
                return aHardwareConfig.CanUseThisFeature(this, aHardwareConfig.FeatureEnum.BootloaderVersion);
            }
        }

        /// <summary>
        /// Returns if the board supports configuration of CAN ports
        /// </summary>
        public bool supportsCANBusPortConfig
        {
            get
            {
                return aHardwareConfig.CanUseThisFeature(this, aHardwareConfig.FeatureEnum.CANBusPortConfig);
            }
        }

        /// <summary>
        /// Calls the static method on this class and reports sucess.
        /// </summary>
        /// <param name="data">Returned device data</param>
        /// <returns>Sucess</returns>
        public bool TryParse(byte[] data)
        {
            return TryParse(data, this);
        }

        /// <summary>
        /// Parses the device's return with the expected return
        /// format for the version.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="lmd"></param>
        /// <returns>Sucess</returns>
        public static bool TryParse(byte[] data, LoadbankModelData lmd )
        {
            Boolean bRV = false;

            // Marked invalid first, so a short buffer leaves the object flagged invalid while
            // earlier field values stay as they were.
            lmd.ValidParse = ValidParseEnum.FALSE;

            // Begin with the size of the required section, no more.
            int szPart2 = 4 + szSerialNumber + szMAC + szVersion + szSixthPart;

            // A buffer of 78 bytes or more also holds a four-byte board generation after the sixth
            // part.
            int szPart3 = 4 + szPart2;

            if (data.Length >= szPart2 )
            {
                int theIndex = 0;

                lmd.iModel = BitConverter.ToInt32(data, theIndex);

                theIndex += 4;

                lmd.SerialNumber = ByteManip.ByteArrayToChoppedString(data, theIndex, szSerialNumber);

                theIndex += szSerialNumber;

                lmd.SetMAC(data, theIndex);

                theIndex += szMAC;

                lmd.Version = ByteManip.ByteArrayToChoppedString(data, theIndex, szVersion);

                theIndex += szVersion;

                // RestartCause and SixthPart start at the same offset. The restart cause is the
                // first four bytes of the sixth-part field, so theIndex is not advanced between
                // them.
                lmd.RestartCause = BitConverter.ToUInt32(data, theIndex);

                lmd.SixthPart = ByteManip.ByteArrayToChoppedString(data, theIndex, szSixthPart);

                theIndex += szSixthPart;

                // On shorter buffers _BoardGeneration keeps its old value, which is 0 for a new
                // object.
                if (data.Length >= szPart3)
                {
                     lmd._BoardGeneration = BitConverter.ToUInt32(data, theIndex);

                     theIndex += 4;
                }

                // Process version
                lmd.rxv.ParseVersion(lmd.Version);

                lmd.ValidParse = ValidParseEnum.TRUE;
            }
            bRV = lmd.ValidParse == ValidParseEnum.TRUE;

            return bRV;
        }


        /// <summary>
        /// Displays the relevent information about the model data
        /// </summary>
        public String eToString()
        {
            StringBuilder sb = new StringBuilder("");

            sb.AppendFormat("Valid={0}", ValidParse).AppendLine();

            sb.AppendFormat("Model: {0} [{1}]", iModel, (SupportedHWConfigs)iModel).AppendLine();
            sb.AppendFormat("SerialNumber: {0}", SerialNumber).AppendLine();
            sb.AppendFormat("MAC: {0}", MAC).AppendLine();
            sb.AppendFormat("Version: {0}", Version).AppendLine();
            sb.AppendFormat("BoardGeneration: 0x{0:X8}=>{1}", PureBoardGeneration,TheBoardGeneration).AppendLine();

            if (isEmulator)
            {
                sb.AppendFormat("RestartCause: {0}", EmulatorRestartCauseString).AppendLine();
            }

            return sb.ToString();
        }
    }
}
