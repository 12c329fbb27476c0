/*
 * Gives GarfioItem's shared hold and fire logic the Arma in Plugin.Hacha.
 */
namespace GarfioMod
{
    public class HachaItem : GarfioItem
    {
        public override Arma Datos { get { return Plugin.Hacha; } }
    }
}
