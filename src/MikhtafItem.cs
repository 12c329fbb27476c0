/*
 * Gives GarfioItem's shared hold and fire logic the Arma in Plugin.Mikhtaf.
 */
namespace GarfioMod
{
    public class MikhtafItem : GarfioItem
    {
        public override Arma Datos { get { return Plugin.Mikhtaf; } }
    }
}
