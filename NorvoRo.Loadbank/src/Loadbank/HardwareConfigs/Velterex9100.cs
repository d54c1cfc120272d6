/*
 * Declares a class with only an empty constructor and no state.
 */
namespace NorvoRo.Loadbank.HardwareConfigs
{
    public class Velterex9100 {
        public Velterex9100()
        {
        }
    }
}
