/*
 * Sets up a hardware configuration whose identity, alarm flags and value sources are fixed in the
 * constructor, and which supplies a fresh default tap storage and no prebuilt sub-models.
 */
using System.Collections.Generic;
using System.Linq;

namespace NorvoRo.Loadbank.HardwareConfigs
{
  public class ULBPatternDeltaWyeTapConfig : aHardwareConfig
  {
    public ULBPatternDeltaWyeTapConfig()
    {
      _name = "ULBPatternDeltaWyeTap";
      _HWConfig = SupportedHWConfigs.ULBPatternDeltaWyeTap;
      _Manufacturer = SupportedLoadbankManufacturers.UniversalLoadbanks;
      SetAlarmsEnabled(SoftAlarmBitMask.MeterComm | SoftAlarmBitMask.GeneralFault);
      TapPositionComesFrom = ValueComesFrom.NotAvailable;
      SwitchValuesComesFrom = ValueComesFrom.LoadbankOnBoardStorage;
    }

    public override TapAndNameStorage tnsDefaultType
    {
      get
      {
        // Each get builds a new object with an empty name and the config's enum value cast to int.
        return new DoubleKWTapAndNameStorage("", (int)_HWConfig);
      }
    }

    public override TapAndNameStorage[] GetPreBuiltSubModels()
    {
      List<TapAndNameStorage> lTaps = new List<TapAndNameStorage>();

      // Nothing is added to the list, so callers get an empty array, not null.
      return lTaps.ToArray();
    }
  }
}
