namespace NorvoRo.Loadbank.HardwareConfigs
{
    /// <summary>
    /// A loadbank with no model programmed; the base defaults describe it.
    /// </summary>
    public class Unprogrammed : aHardwareConfig
    {
        public Unprogrammed()
        {
        }
    }
}
