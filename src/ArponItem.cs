/*
 * Gives GarfioItem's shared hold and fire logic the Arma in Plugin.Arpon.
 */
namespace GarfioMod
{
    public class ArponItem : GarfioItem
    {
        public override Arma Datos { get { return Plugin.Arpon; } }
    }
}
