/*
 * Plain data holder with no methods: other code fills and reads its public fields, which mix
 * identifying strings, GameObject references, local Vector3 offsets and BepInEx ConfigEntry
 * settings whose values are read from the plugin's config file.
 */
using BepInEx.Configuration;
using UnityEngine;

namespace GarfioMod
{
    public class Arma
    {
        public string Clave;
        public string Nombre;
        public string Prefab;
        public string PrefabVuelo;
        public int    Indice;
        public bool   Gira;
        public float  Hundir;
        public float  Vel, Masa;
        public GameObject Objeto;
        public GameObject Vuelo;
        public Vector3 ArgollaLocal;
        public Vector3 FiloLocal;
        /// <summary>
        /// Both direction fields start as unit axes (X here, Z below), so they are usable before
        /// any code assigns them.
        /// </summary>
        public Vector3 HojaDir = Vector3.right;
        public Vector3 MangoDir = Vector3.forward;
        public bool   Registrado;
        public GameObject Puesto;
        public ConfigEntry<float> ManoDistancia;
        public ConfigEntry<float> ManoAltura;
        public ConfigEntry<float> ManoLado;
        public ConfigEntry<float> GiroX, GiroY, GiroZ;
        public ConfigEntry<string> TiendaEscena, TiendaRaiz;
        public ConfigEntry<float> TiendaX, TiendaY, TiendaZ, TiendaGiro, TiendaInclinacion, TiendaVuelta;
        public ConfigEntry<int>   Precio;
        public ConfigEntry<float> ColgX, ColgY, ColgZ, ColgRotX, ColgRotY, ColgRotZ;
    }
}
