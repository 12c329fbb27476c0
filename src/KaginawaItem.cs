/*
 * Gives GarfioItem's shared hold and fire logic the Arma in Plugin.Kaginawa.
 */
namespace GarfioMod
{
    public class KaginawaItem : GarfioItem
    {
        public override Arma Datos { get { return Plugin.Kaginawa; } }
    }
}
