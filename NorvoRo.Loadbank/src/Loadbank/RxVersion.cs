using System;


namespace NorvoRo.Loadbank
{
    /// <summary>
    /// Represents a version, might have a Beta or Sim portion. 
    /// </summary>
    public class RxVersion
    {
        private string _IncomingString = "";
        private string _SantizedString = "";

        /// <summary>
        /// We may care about the beta portion later. 
        /// </summary>
        private string _BetaPortion = "";

        /// <summary>
        /// We may care about the simulator portion, later. 
        /// </summary>
        private string _SimulatorPortion = "";

        /// <summary>
        /// We might have a date stamp of some sort along with the version number. 
        /// This stores that portion. 
        /// </summary>
        private string _DatePortion = "";

        /// <summary>
        /// So that we can inspect the version number more easily. 
        /// </summary>
        private Version _ver = new Version();

        /// <summary>
        /// Flags if we been parsed. 
        /// </summary>
        private bool _Flag_Parsed = false;


        /// <summary>
        /// Empty constructor. 
        /// </summary>
        public RxVersion()
        { }


        /// <summary>
        /// Creates a version object by parsing the incoming string. 
        /// </summary>
        /// <param name="strVersion"></param>
        public RxVersion(string strVersion)
        {
            ParseVersion(strVersion);
        }


        /// <summary>
        /// Tells if we are a parsed version. We are if a Parse method has been called. 
        /// </summary>
        public bool isParsed
        {
            get { return _Flag_Parsed; }
        }


        /// <summary>
        /// Tells if the version has a BETA portion. This comes before the space and before the Sim portion, 
        /// usually. 
        /// </summary>
        public bool isBetaVersion
        {
            get { return (!string.IsNullOrEmpty(_BetaPortion)); }
        }


        /// <summary>
        /// Tells if the version has a simulator portion. This comes after the Beta portion and usually 
        /// after a space. 
        /// </summary>
        public bool isSimulator
        {
            get { return (!string.IsNullOrEmpty(_SimulatorPortion)); }
        }

        /// <summary>
        /// Use this property to inspect the Major, Minor, Build and Revision numbers of the parsed 
        /// object. If no numbers were extracted, then the version records entries of zero. 
        /// </summary>
        public Version Version
        {
            get { return _ver; }
        }

        
        /// <summary>
        /// Clears us out. 
        /// </summary>
        public void Clear()
        {
            _IncomingString = "";
            _SantizedString = "";
            _BetaPortion = "";
            _SimulatorPortion = "";
            _DatePortion = "";
            _ver = new Version();
            _Flag_Parsed = false;
        }


        /// <summary>
        /// Parses strVersion and returns whether a numeric version was found; isParsed reports the
        /// same result, so a failed parse leaves it false.
        /// </summary>
        public bool ParseVersion(string strVersion)
        {
            // Resets every field first, so a null, empty or unparsable input leaves a zero
            // Version, no Beta or Sim portion and a false result.
            Clear();

            _IncomingString = strVersion;

            if (!string.IsNullOrEmpty(_IncomingString))
            {
                string tempStr = _IncomingString;

                //-----------find simulator string

                int simpos = tempStr.IndexOf("Sim", StringComparison.InvariantCultureIgnoreCase);
                if (simpos != -1)
                {
                    // Keeps the three letters as they appear in the text. The search ignores case
                    // and looks at the whole input, so "2.8.3 SIM" and "2.8.3sim" both mark a
                    // simulator build.
                    _SimulatorPortion = tempStr.Substring(simpos, 3);
                }


                //----------version strings have a space and then a BETA at the end "2.8.3 BETA"
                string[] strParts = tempStr.Split(' ');
                // Only the text before the first space is parsed. For "2.8.3 BETA" this gives
                // "2.8.3", and the space-separated BETA does not set the Beta portion.
                string ver = strParts[0];


                //------------count number of periods and non-numeric characters
                int numPeriods = 0;
                int numDigits = 0;
                int colPos = -1;
                for (int i = 0; i < ver.Length; i++)
                {
                    char chr = ver[i];
                    bool isDigit = char.IsDigit(chr);
                    bool isPeriod = (chr == '.');

                    if (isPeriod)
                    {
                        numPeriods++;
                    }

                    if ((!isDigit) && (!isPeriod))
                    {
                        // Counts characters that are neither digits nor periods.
                        numDigits++;
                        if (colPos == -1)
                        {
                            // The first such character splits the text. For "2.8.3b1" this gives
                            // "2.8.3" and a Beta portion of "b1".
                            colPos = i;
                        }
                    }
                }

                //---------remove non-number portion, save it in the beta string
                if (colPos != -1)
                {
                    _SantizedString = ver.Substring(0, colPos);
                    _BetaPortion = ver.Substring(colPos);
                }
                else
                {
                    _SantizedString = ver.Trim();
                }


                // Version.TryParse needs two to four numeric parts. "2.8.3" parses, but "2" or ""
                // fails.
                _Flag_Parsed = Version.TryParse(_SantizedString, out _ver);
                if (!_Flag_Parsed)
                {
                    // TryParse sets the out value to null on failure. Replacing it keeps the
                    // Version property from ever returning null.
                    _ver = new Version();
                }
            }


            return _Flag_Parsed;
        }

    }
}
