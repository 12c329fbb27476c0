/*
 * Loads four throwable grappling weapons from an asset bundle stored beside the plugin and binds
 * their hand, shop and hanging settings. It registers the held prefabs in PrefabsDirectory at
 * fixed indices, either through a Harmony prefix on its Start or directly when the directory
 * already exists, and adds shop stalls to the configured island scenes. Each weapon's flight model
 * is measured once to find its ring, handle direction, blade direction and tip, and those values
 * drive the throw animation. A throw is a state machine kept in shared fields: PulsarUsar starts
 * Lanzar, Update advances ActualizarVuelo through flying, returning or fishing, FixedUpdate pulls
 * a hooked item toward the hand like a spring, and Soltar resets everything to Nada. Awake must
 * bind every config entry before CargarPaquete, because loading reads the hand, price and colour
 * settings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using HarmonyLib;
using UnityEngine;
using UnityEngine.SceneManagement;
using BepInEx;
using BepInEx.Configuration;

namespace GarfioMod
{
    /// <summary>
    /// The plugin GUID is the ID constant, and the same string names the Harmony instance in Awake.
    /// </summary>
    [BepInPlugin(ID, "PELLANIA Throwing Hooks", "1.0.0")]
    public class Plugin : BaseUnityPlugin
    {
        public const string ID = "selvavel.grapplinghook";

        /// <summary>
        /// Set to the running component at the start of Awake.
        /// </summary>
        public static Plugin Instancia;
        /// <summary>
        /// Holds the plugin's Logger so that static code such as Insertar and RegistrarColgado can
        /// write to the same log source.
        /// </summary>
        public static BepInEx.Logging.ManualLogSource Log;

        /// <summary>
        /// The four weapon entries are built in Awake. Armas lists them in the order Hacha, Arpon,
        /// Mikhtaf, Kaginawa, and the loading, registering, shop and hook-hanging loops all walk
        /// that array.
        /// </summary>
        public static Arma Hacha;
        public static Arma Arpon;
        public static Arma Mikhtaf;
        public static Arma Kaginawa;
        public static Arma[] Armas;

        /// <summary>
        /// Rebuilds every stored material colour from the untouched original kept in
        /// coloresOriginales, so repeated calls never compound. For example, an original red of 0.6
        /// with Brightness 2 gives 1.2, which is clamped to 1.0, and with Brightness 0.5 it gives
        /// 0.3. Alpha is copied unchanged. This runs after each AjustarColores pass and whenever
        /// Brightness or NoShine changes.
        /// </summary>
        public static void AplicarColores()
        {
            foreach (KeyValuePair<Material, Color> par in coloresOriginales)
            {
                Material m = par.Key;
                // A material destroyed by Unity compares equal to null through the overloaded
                // operator, so dead dictionary keys are skipped instead of throwing.
                if (m == null)
                {
                    continue;
                }
                Color c = par.Value;
                float br = Brillo.Value;
                m.color = new Color(Mathf.Clamp01(c.r * br), Mathf.Clamp01(c.g * br), Mathf.Clamp01(c.b * br), c.a);
                bool sin = SinReflejos.Value;
                if (sin && m.HasProperty("_Metallic"))
                {
                    m.SetFloat("_Metallic", 0f);
                }
                if (sin && m.HasProperty("_Glossiness"))
                {
                    m.SetFloat("_Glossiness", 0f);
                }
                // For the Standard shader the float property mirrors the inspector toggle, while
                // the keywords set below select the shader variant that is actually rendered, so
                // both are changed together.
                if (m.HasProperty("_SpecularHighlights"))
                {
                    m.SetFloat("_SpecularHighlights", sin ? 0f : 1f);
                }
                if (m.HasProperty("_GlossyReflections"))
                {
                    m.SetFloat("_GlossyReflections", sin ? 0f : 1f);
                }
                if (sin)
                {
                    m.EnableKeyword("_SPECULARHIGHLIGHTS_OFF");
                    m.EnableKeyword("_GLOSSYREFLECTIONS_OFF");
                }
                else
                {
                    m.DisableKeyword("_SPECULARHIGHLIGHTS_OFF");
                    m.DisableKeyword("_GLOSSYREFLECTIONS_OFF");
                }
            }
        }

        // Tienda, posición en la mano y forma de colgar: todo en la configuración del usuario.
        void Configurar(Arma a, string pre, string cosa, float dist, float alto, float lado, Vector3 giro,
            string escena, string raiz, float x, float y, float z, Vector3 tienda, int precio, Vector3 colg, Vector3 colgGiro)
        {
            // Each weapon gets three config sections named pre + "Hand", pre + "Shop" and pre +
            // "Hook". Hacha passes an empty prefix, so its sections are plain "Hand", "Shop" and
            // "Hook", while the others pass a name with a trailing space, such as "Mikhtaf Hand".
            // Config.Bind returns the value already saved in the file, and the defaults passed
            // here apply only when the key is missing.
            a.ManoDistancia = Config.Bind(pre + "Hand", "Distance", dist, "Distance from the camera when held");
            a.ManoAltura = Config.Bind(pre + "Hand", "Height", alto, "Height when held");
            a.ManoLado = Config.Bind(pre + "Hand", "Side", lado, "Moves it to the right (+) or left (-) when held");
            a.GiroX = Config.Bind(pre + "Hand", "RotX", giro.x, "Rotation X when held");
            a.GiroY = Config.Bind(pre + "Hand", "RotY", giro.y, "Rotation Y when held");
            a.GiroZ = Config.Bind(pre + "Hand", "RotZ", giro.z, "Rotation Z when held");
            a.TiendaEscena = Config.Bind(pre + "Shop", "Scene", escena, "Island scene of the " + cosa + " shop");
            a.TiendaRaiz = Config.Bind(pre + "Shop", "Root", raiz, "Island root object");
            a.TiendaX = Config.Bind(pre + "Shop", "PosX", x, "Shop position X");
            a.TiendaY = Config.Bind(pre + "Shop", "PosY", y, "Shop position Y");
            a.TiendaZ = Config.Bind(pre + "Shop", "PosZ", z, "Shop position Z");
            // The tienda vector packs rotation in x, tilt in y and roll in z. PonerEnTienda and
            // Update feed them to Quaternion.Euler as (tilt, rotation, roll), so Hacha's default
            // (25, 90, 0) becomes Euler(90, 25, 0).
            a.TiendaGiro = Config.Bind(pre + "Shop", "Rotation", tienda.x, "Shop rotation");
            a.TiendaInclinacion = Config.Bind(pre + "Shop", "Tilt", tienda.y, "Shop tilt (90 = lying)");
            a.TiendaVuelta = Config.Bind(pre + "Shop", "Roll", tienda.z, "Shop roll (turns it over its own length)");
            a.Precio = Config.Bind(pre + "Shop", "Price", precio, "Price");
            // Changing the scene or root name needs the stall rebuilt, so these two settings
            // trigger CambiarTienda. Position and rotation edits need nothing here, because Update
            // copies them onto the existing stall every frame.
            a.TiendaEscena.SettingChanged += delegate(object o, EventArgs e) { CambiarTienda(a); };
            a.TiendaRaiz.SettingChanged += delegate(object o, EventArgs e) { CambiarTienda(a); };
            // The hook offsets are read only once, when RegistrarColgado passes them to the
            // hook-hanging plugin.
            a.ColgX = Config.Bind(pre + "Hook", "PosX", colg.x, "Offset X when hanging on a hook (HooksHangMore)");
            a.ColgY = Config.Bind(pre + "Hook", "PosY", colg.y, "Offset Y when hanging on a hook");
            a.ColgZ = Config.Bind(pre + "Hook", "PosZ", colg.z, "Offset Z when hanging on a hook");
            a.ColgRotX = Config.Bind(pre + "Hook", "RotX", colgGiro.x, "Rotation X when hanging on a hook");
            a.ColgRotY = Config.Bind(pre + "Hook", "RotY", colgGiro.y, "Rotation Y when hanging on a hook");
            a.ColgRotZ = Config.Bind(pre + "Hook", "RotZ", colgGiro.z, "Rotation Z when hanging on a hook");
        }

        /// <summary>
        /// Looks for the bundle file next to the plugin assembly. For each weapon it loads the held
        /// and flight prefabs, adds the matching item component and a SaveablePrefab, and measures
        /// the flight model. A weapon whose prefabs are missing keeps Objeto null, and Insertar,
        /// CambiarTienda and the scene-load handler all skip such a weapon.
        /// </summary>
        void CargarPaquete()
        {
            // Viene en el paquete, no la compila cada uno con Unity.
            string fichero = Path.Combine(Path.GetDirectoryName(Info.Location), "garfio_bundle");
            if (!File.Exists(fichero))
            {
                Logger.LogError("No encuentro garfio_bundle en " + fichero);
                return;
            }
            // LoadFromFile returns null when the file cannot be opened as a bundle, and the whole
            // load is abandoned in that case.
            AssetBundle bundle = AssetBundle.LoadFromFile(fichero);
            if (bundle == null)
            {
                Logger.LogError("No he podido abrir garfio_bundle");
                return;
            }
            foreach (Arma a in Armas)
            {
                GameObject go = bundle.LoadAsset<GameObject>(a.Prefab);
                GameObject vuelo = bundle.LoadAsset<GameObject>(a.PrefabVuelo);
                if (go == null || vuelo == null)
                {
                    Logger.LogError("Faltan prefabs de " + a.Clave + " en garfio_bundle");
                    continue;
                }
                AjustarColores(go);
                AjustarColores(vuelo);
                ShipItem item;
                // The component type is chosen by reference comparison with the static entries.
                // Any entry that is not Hacha, Arpon or Mikhtaf gets KaginawaItem.
                if (a == Hacha) item = go.AddComponent<HachaItem>();
                else if (a == Arpon) item = go.AddComponent<ArponItem>();
                else if (a == Mikhtaf) item = go.AddComponent<MikhtafItem>();
                else item = go.AddComponent<KaginawaItem>();
                // Hold distance, hold height and price are copied into the prefab only at this
                // point, so later edits to those settings do not reach this prefab.
                item.holdDistance = a.ManoDistancia.Value;
                item.holdHeight = a.ManoAltura.Value;
                item.furniturePlaceHeight = 0.04f;
                item.mass = a.Masa;
                item.value = a.Precio.Value;
                item.name = a.Nombre;
                item.category = TransactionCategory.Valuables;
                item.inventoryScale = 1f;
                item.floaterHeight = 1.6f;
                item.allowPlacingItems = true;
                // El juego busca este componente para saber cuál es cada objeto al guardar.
                // Sin él al cargar la partida no sabe qué objeto es el de esta posición y da un error.
                SaveablePrefab guardable = go.AddComponent<SaveablePrefab>();
                // The save index is the same slot that Insertar writes into
                // PrefabsDirectory.directory, so a saved item and the directory entry refer to one
                // another.
                guardable.prefabIndex = a.Indice;
                a.Objeto = go;
                a.Vuelo = vuelo;
                // Must come after Vuelo is assigned, because BuscarGeometria reads the flight
                // prefab from the entry.
                BuscarGeometria(a);
            }
        }

        // Los colores del modelo vienen ya corregidos para la pantalla.
        // Se guardan los de origen y se aplican, con el ajuste de brillo, sobre esos.
        static readonly Dictionary<Material, Color> coloresOriginales = new Dictionary<Material, Color>();

        /// <summary>
        /// Captures the gamma-space colour of every shared material on the object that has a _Color
        /// property. LinearToGammaSpace turns a linear 0.2 into about 0.48. A material is recorded
        /// only the first time it is seen, because after AplicarColores its colour already holds
        /// the converted value, and converting it again would brighten it twice.
        /// </summary>
        void AjustarColores(GameObject go)
        {
            foreach (Renderer r in go.GetComponentsInChildren<Renderer>())
            {
                foreach (Material m in r.sharedMaterials)
                {
                    if (m == null || !m.HasProperty("_Color") || coloresOriginales.ContainsKey(m))
                    {
                        continue;
                    }
                    Color ajustado = m.color;
                    coloresOriginales[m] = new Color(Mathf.LinearToGammaSpace(ajustado.r), Mathf.LinearToGammaSpace(ajustado.g), Mathf.LinearToGammaSpace(ajustado.b), ajustado.a);
                    Log.LogDebug("COLOR: " + m.name + " pasa de " + ajustado + " a " + coloresOriginales[m]);
                }
            }
            // Reapplies every stored material, not only those on this object, and reads Brillo and
            // SinReflejos, so those entries must already be bound.
            AplicarColores();
        }

        // Mira en el modelo de vuelo dónde están la argolla (por donde va la cuerda),
        // el mango y el filo o la punta, que es lo que se queda clavado.
        void BuscarGeometria(Arma a)
        {
            // All vertices of the readable meshes are gathered in the flight prefab root's local
            // space. They then yield ArgollaLocal, MangoDir, HojaDir and FiloLocal, which
            // GiroClavada, ActualizarVuelo and DibujarCuerda all rely on. If no vertex can be
            // read, the method returns and leaves those four fields as they were.
            GameObject go = a.Vuelo;
            List<Vector3> vertices = new List<Vector3>();
            foreach (MeshFilter mf in go.GetComponentsInChildren<MeshFilter>())
            {
                if (mf.sharedMesh == null)
                {
                    continue;
                }
                // A mesh without CPU read access does not expose its vertex array, so it is left
                // out of the measurement.
                if (!mf.sharedMesh.isReadable)
                {
                    Logger.LogWarning("El modelo " + a.PrefabVuelo + " no tiene Read/Write activado en Unity");
                    continue;
                }
                // Combines the child's local-to-world matrix with the root's world-to-local
                // matrix, so vertices from nested children with their own offset and scale all
                // land in one root-relative frame.
                Matrix4x4 aOrigen = go.transform.worldToLocalMatrix * mf.transform.localToWorldMatrix;
                foreach (Vector3 v in mf.sharedMesh.vertices)
                {
                    vertices.Add(aOrigen.MultiplyPoint3x4(v));
                }
            }
            if (vertices.Count == 0)
            {
                Logger.LogWarning("No puedo leer la forma de " + a.Clave + ": uso valores por defecto");
                return;
            }
            // Caja que lo envuelve, y cuál de sus lados es lo largo.
            Bounds caja = new Bounds(vertices[0], Vector3.zero);
            foreach (Vector3 v in vertices)
            {
                caja.Encapsulate(v);
            }
            // Picks the index of the longest box side, where 0 is x, 1 is y and 2 is z. Ties
            // favour x, then y. A size of (0.1, 0.8, 0.2) gives 1.
            int largo = caja.size.x >= caja.size.y && caja.size.x >= caja.size.z ? 0 : (caja.size.y >= caja.size.z ? 1 : 2);
            float lMin = caja.min[largo];
            float lMax = caja.max[largo];
            float lCaja = lMax - lMin;

            // Se toman los vértices de cada extremo a lo largo: el más estrecho es el de la argolla
            // y el otro lado es el del hierro.
            List<Vector3> bajo = new List<Vector3>(), sobreBajo = new List<Vector3>();
            List<Vector3> alto = new List<Vector3>(), sobreAlto = new List<Vector3>();
            foreach (Vector3 v in vertices)
            {
                // With lMin 0 and lMax 1, bajo takes vertices at or below 0.06, alto takes those
                // at or above 0.94, and the broader sobreBajo and sobreAlto slices reach 0.25 and
                // 0.75.
                if (v[largo] <= lMin + lCaja * 0.06f) bajo.Add(v);
                if (v[largo] >= lMax - lCaja * 0.25f) sobreAlto.Add(v);
                if (v[largo] >= lMax - lCaja * 0.06f) alto.Add(v);
                if (v[largo] <= lMin + lCaja * 0.25f) sobreBajo.Add(v);
            }
            // elAlto is true when the low end is the narrower one, so the ring is at the low end
            // and the head at the high end. Rotating weapons compare the thin 6% end slices, and
            // the harpoon compares the 25% slices. Because Ancho gives an empty slice
            // float.MaxValue, an empty end never counts as the narrower one.
            bool elAlto = a.Gira ? Ancho(bajo) < Ancho(alto) : Ancho(sobreBajo) < Ancho(sobreAlto);
            List<Vector3> puntaPero = elAlto ? bajo : alto;
            List<Vector3> parteDelMango = elAlto ? sobreAlto : sobreBajo;

            // En los que giran la argolla es la media del extremo; en el arpón, la del final justo.
            if (a.Gira)
            {
                a.ArgollaLocal = Media(puntaPero);
            }
            else
            {
                // For the harpoon the ring is the mean of the vertices within a fixed 0.04 units
                // of the narrow extreme, an absolute distance rather than a share of the length.
                // If none qualify, Media yields the zero vector.
                List<Vector3> extremo = new List<Vector3>();
                foreach (Vector3 v in vertices)
                {
                    if (elAlto ? v[largo] <= lMin + 0.04f : v[largo] >= lMax - 0.04f)
                    {
                        extremo.Add(v);
                    }
                }
                a.ArgollaLocal = Media(extremo);
            }
            Vector3 citaDelMango = Media(parteDelMango);
            // MangoDir is the unit vector from the ring to the centroid of the wide-end 25% slice.
            a.MangoDir = (citaDelMango - a.ArgollaLocal).normalized;

            // Se guarda la dirección del hierro respecto al mango, tomando el vértice
            // más alejado del eje por ese lado.
            float masLejos = -1f;
            Vector3 donde = Vector3.zero;
            // Keeps the wide-end vertex that lies farthest from the ring-to-head axis and sets
            // HojaDir to its perpendicular offset, normalised. Because masLejos starts at -1, the
            // first vertex is always taken, even with zero offset, in which case normalized gives
            // the zero vector.
            foreach (Vector3 v in parteDelMango)
            {
                Vector3 delta = v - a.ArgollaLocal;
                Vector3 perpendicular = delta - Vector3.Project(delta, a.MangoDir);
                if (perpendicular.sqrMagnitude > masLejos)
                {
                    masLejos = perpendicular.sqrMagnitude;
                    donde = v;
                    a.HojaDir = perpendicular.normalized;
                }
            }
            // Rotating weapons use the farthest-out vertex, the blade edge, as the point that
            // follows the path. The harpoon instead uses the wide-end vertex reaching farthest
            // along MangoDir, its tip.
            if (a.Gira)
            {
                a.FiloLocal = donde;
            }
            else
            {
                float delante = float.MinValue;
                foreach (Vector3 v in parteDelMango)
                {
                    float p = Vector3.Dot(v - a.ArgollaLocal, a.MangoDir);
                    if (p > delante)
                    {
                        delante = p;
                        a.FiloLocal = v;
                    }
                }
            }
            Logger.LogDebug(a.Clave + ": argolla " + a.ArgollaLocal.ToString("F3") + ", filo/punta " + a.FiloLocal.ToString("F3") + ", mango hacia " + a.MangoDir.ToString("F2") + ", hoja/pua hacia " + a.HojaDir.ToString("F2"));
        }

        /// <summary>
        /// Measures a slice as the squared diagonal of its bounding box. A 0.1 × 0.2 × 0.2 box
        /// gives 0.01 + 0.04 + 0.04 = 0.09.
        /// </summary>
        static float Ancho(List<Vector3> ps)
        {
            if (ps.Count == 0)
            {
                return float.MaxValue;
            }
            Bounds b = new Bounds(ps[0], Vector3.zero);
            foreach (Vector3 p in ps)
            {
                b.Encapsulate(p);
            }
            return b.size.sqrMagnitude;
        }

        /// <summary>
        /// Returns the centroid, or the zero vector for an empty list instead of dividing by zero.
        /// </summary>
        static Vector3 Media(List<Vector3> ps)
        {
            Vector3 suma = Vector3.zero;
            foreach (Vector3 p in ps)
            {
                suma += p;
            }
            return ps.Count > 0 ? suma / ps.Count : Vector3.zero;
        }

        // Gira el modelo para que apunte en la dirección dada: en los que giran manda la hoja,
        // en el arpón el mango.
        static Quaternion GiroClavada(Arma a, Vector3 dir)
        {
            // The product LookRotation(dir, up) × inverse(LookRotation(localForward, localUp))
            // turns the model so that its chosen local axis points along dir. If dir is within
            // about 18° of vertical, meaning |dot| > 0.95, world up would be nearly parallel to
            // it, so world forward is used as the up hint instead.
            Vector3 arriba = Vector3.up;
            if (Mathf.Abs(Vector3.Dot(dir.normalized, arriba)) > 0.95f)
            {
                arriba = Vector3.forward;
            }
            if (a.Gira)
            {
                // For rotating weapons the blade direction is the local forward axis and the
                // handle the local up axis, so the blade leads along dir.
                return Quaternion.LookRotation(dir, arriba) * Quaternion.Inverse(Quaternion.LookRotation(a.HojaDir, a.MangoDir));
            }
            // For the harpoon the handle leads, and the up hint is the axis perpendicular to both
            // handle and blade. When those two are nearly parallel the cross product vanishes, so
            // world up is used instead.
            Vector3 lateral = Vector3.Cross(a.MangoDir, a.HojaDir);
            if (lateral.sqrMagnitude < 0.0001f)
            {
                lateral = Vector3.up;
            }
            return Quaternion.LookRotation(dir, arriba) * Quaternion.Inverse(Quaternion.LookRotation(a.MangoDir, lateral.normalized));
        }

        // Con HooksHangMore los objetos se pueden colgar de los ganchos:
        // se registra cada arma con el desplazamiento de la configuración.
        public static System.Type TipoAttachable;
        /// <summary>
        /// These properties are filled by RegistrarColgado only when the hook-hanging plugin's
        /// attachable type is found, and stay null otherwise.
        /// </summary>
        public static System.Reflection.PropertyInfo PropPosColgado;
        public static System.Reflection.PropertyInfo PropGiroColgado;

        /// <summary>
        /// Polls once a second until the game's PrefabsDirectory exists and Hacha is registered.
        /// The wait loop sits before the try block because C# forbids yield return inside a try
        /// that has a catch clause, while yield break is allowed there.
        /// </summary>
        System.Collections.IEnumerator RegistrarColgado()
        {
            while (PrefabsDirectory.instance == null || !Hacha.Registrado) { yield return new WaitForSeconds(1f); }
            try
            {
                Type plugin = null;
                // Searches every loaded assembly by full type name and keeps the first match for
                // each of the two types.
                foreach (System.Reflection.Assembly a in AppDomain.CurrentDomain.GetAssemblies())
                {
                    if (plugin == null) plugin = a.GetType("HooksHangMore.HHM_Plugin");
                    if (TipoAttachable == null) TipoAttachable = a.GetType("HooksHangMore.AttachableItem");
                }
                if (plugin == null)
                {
                    Log.LogInfo("COLGAR: HooksHangMore no esta instalado");
                    yield break;
                }
                if (TipoAttachable != null)
                {
                    PropPosColgado = TipoAttachable.GetProperty("PositionOffset", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
                    PropGiroColgado = TipoAttachable.GetProperty("RotationOffset", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
                }
                System.Reflection.MethodInfo registrar = plugin.GetMethod("AddAttachedOffset", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static);
                if (registrar == null)
                {
                    Log.LogWarning("COLGAR: esta version de HooksHangMore no tiene AddAttachedOffset");
                    yield break;
                }
                // Only weapons that Insertar has placed in the directory are registered. Each one
                // is registered under its display name, with its position offset and its Euler
                // rotation offset taken from the Hook config section.
                foreach (Arma a in Armas)
                {
                    if (!a.Registrado)
                    {
                        continue;
                    }
                    object r = registrar.Invoke(null, new object[] { a.Nombre, new Vector3(a.ColgX.Value, a.ColgY.Value, a.ColgZ.Value), new Vector3(a.ColgRotX.Value, a.ColgRotY.Value, a.ColgRotZ.Value) });
                    Log.LogDebug("COLGAR: AddAttachedOffset('" + a.Nombre + "') -> " + r);
                }
            }
            catch (Exception e)
            {
                // Exceptions raised inside the invoked method arrive wrapped by reflection, so the
                // message logged here may be the wrapper's rather than the inner one.
                Log.LogWarning("COLGAR: no se pudo registrar: " + e.Message);
            }
        }

        /// <summary>
        /// Runs both from the Harmony prefix on PrefabsDirectory.Start and from Awake. Already
        /// registered weapons and weapons without a prefab are skipped, so calling it twice is
        /// harmless. A slot that holds a different object is left alone and that weapon stays
        /// unregistered. If the directory has 300 entries, registering index 24601 reallocates it
        /// to 24602 entries, copies the 300 and leaves the rest null.
        /// </summary>
        static void Insertar(PrefabsDirectory dir)
        {
            foreach (Arma a in Armas)
            {
                if (a.Objeto == null || a.Registrado)
                {
                    continue;
                }
                if (a.Indice < dir.directory.Length && dir.directory[a.Indice] != null && dir.directory[a.Indice] != a.Objeto)
                {
                    Log.LogError("La posicion " + a.Indice + " ya esta ocupada por otro objeto: no registro " + a.Clave);
                    continue;
                }
                if (a.Indice >= dir.directory.Length)
                {
                    GameObject[] nuevo = new GameObject[a.Indice + 1];
                    dir.directory.CopyTo(nuevo, 0);
                    dir.directory = nuevo;
                }
                dir.directory[a.Indice] = a.Objeto;
                a.Registrado = true;
                Log.LogDebug(a.Clave + " registrado en la posicion " + a.Indice);
            }
        }

        // Quita el puesto de la tienda y lo vuelve a poner si la escena de la isla está cargada.
        void CambiarTienda(Arma a)
        {
            // The old stall is renamed and unparented before Destroy because Destroy only takes
            // effect at the end of the frame. Otherwise the transform.Find check in PonerEnTienda
            // would still find the old stall by name under the root and refuse to build a new one.
            // A new stall is started only if the configured scene is loaded now. Otherwise the
            // sceneLoaded handler creates it later.
            if (a.Puesto != null)
            {
                a.Puesto.name = "viejo";
                a.Puesto.transform.SetParent(null);
                Destroy(a.Puesto);
            }
            a.Puesto = null;
            if (a.Objeto != null && SceneManager.GetSceneByName(a.TiendaEscena.Value).isLoaded)
            {
                StartCoroutine(PonerEnTienda(a));
            }
        }

        /// <summary>
        /// Waits until the weapon is registered, so the spawner never offers a prefab the directory
        /// cannot save. It then makes up to 30 checks, one second apart, for a root object with the
        /// configured name in the shop scene. An existing child with the stall's name stops the
        /// routine, which keeps the scene-load handler and CambiarTienda from creating two stalls.
        /// </summary>
        IEnumerator PonerEnTienda(Arma a)
        {
            while (!a.Registrado)
            {
                yield return new WaitForSeconds(1f);
            }
            GameObject raiz = null;
            for (int i = 0; i < 30 && raiz == null; i++)
            {
                Scene escena = SceneManager.GetSceneByName(a.TiendaEscena.Value);
                if (escena.isLoaded)
                {
                    foreach (GameObject go in escena.GetRootGameObjects())
                    {
                        if (go.name == a.TiendaRaiz.Value)
                        {
                            raiz = go;
                            break;
                        }
                    }
                }
                if (raiz == null)
                {
                    yield return new WaitForSeconds(1f);
                }
            }
            if (raiz == null)
            {
                Logger.LogError("TIENDA: no encuentro " + a.TiendaRaiz.Value);
                yield break;
            }
            string nombre = a.Prefab + " spawner";
            if (raiz.transform.Find(nombre) != null)
            {
                yield break;
            }
            a.Puesto = new GameObject(nombre);
            a.Puesto.transform.parent = raiz.transform;
            // Position and rotation are local to the island root, the same space that Localizar
            // prints.
            a.Puesto.transform.localPosition = new Vector3(a.TiendaX.Value, a.TiendaY.Value, a.TiendaZ.Value);
            a.Puesto.transform.localRotation = Quaternion.Euler(a.TiendaInclinacion.Value, a.TiendaGiro.Value, a.TiendaVuelta.Value);
            // The stall shows the first mesh found in the held prefab. No material is assigned
            // here.
            a.Puesto.AddComponent<MeshFilter>().sharedMesh = a.Objeto.GetComponentInChildren<MeshFilter>().sharedMesh;
            a.Puesto.AddComponent<MeshRenderer>();
            ShopItemSpawner p = a.Puesto.AddComponent<ShopItemSpawner>();
            p.itemPrefab = a.Objeto;
            Logger.LogDebug("TIENDA: " + a.Clave + " a la venta en " + a.TiendaRaiz.Value);
        }

        void Awake()
        {
            // Both statics are set first, because every later step logs through Log.
            Instancia = this;
            Log = Logger;
            // La posición (Indice) en el directorio de objetos no choca con nada del juego.
            Hacha = new Arma { Clave = "Hacha", Nombre = "grappling axe", Prefab = "hacha", PrefabVuelo = "hacha_vuelo", Indice = 24601, Gira = true, Hundir = 0.03f, Vel = 14f, Masa = 2f };
            Arpon = new Arma { Clave = "Arpon", Nombre = "harpoon", Prefab = "arpon_con_cuerda", PrefabVuelo = "arpon_vuelo", Indice = 24602, Gira = false, Hundir = 0.30f, Vel = 20f, Masa = 3f };
            Mikhtaf = new Arma { Clave = "Mikhtaf", Nombre = "mikhtaf", Prefab = "mikhtaf_con_cuerda", PrefabVuelo = "mikhtaf_vuelo", Indice = 24603, Gira = true, Hundir = 0.03f, Vel = 15f, Masa = 1.5f };
            Kaginawa = new Arma { Clave = "Kaginawa", Nombre = "kaginawa", Prefab = "kaginawa_con_cuerda", PrefabVuelo = "kaginawa_vuelo", Indice = 24604, Gira = true, Hundir = 0.03f, Vel = 15f, Masa = 1.5f };
            // The order of this array is the order in which loading, directory registration and
            // stall creation visit the weapons.
            Armas = new[] { Hacha, Arpon, Mikhtaf, Kaginawa };
            // Medidas, la tienda y la forma de cada uno, en el archivo de configuración.
            Configurar(Hacha, "", "axe", 0.6f, -0.1f, 0f, new Vector3(90f, 0f, -70f),
                "island 17 M (Mount Malefic)", "island 17 M (mount malefic) scenery", -412.218f, 4.266f, 281.102f, new Vector3(25f, 90f, 0), 300,
                new Vector3(0.1f, 0f, -0.1f), new Vector3(90f, 0f, 0));
            Configurar(Mikhtaf, "Mikhtaf ", "mikhtaf", 0.5f, -0.2f, 0.2f, new Vector3(0, 0, 165),
                "island 1 A Gold Rock", "island 1 A (gold rock) scenery", 1544.214f, 7.6f, -375.61f, new Vector3(90, 0, 0), 250,
                new Vector3(0f, -0.17f, -0.10f), Vector3.zero);
            Configurar(Kaginawa, "Kaginawa ", "kaginawa", 0.5f, -0.2f, 0.2f, new Vector3(0, 0, 165),
                "island 9 E Dragon Cliffs", "island 9 E (dragon cliffs) scenery", -66.2f, 4.45f, -547.221f, new Vector3(-25, 0, 0), 250,
                new Vector3(0f, -0.17f, -0.12f), Vector3.zero);
            Configurar(Arpon, "Harpoon ", "harpoon", 0.7f, 0.10f, 0.25f, Vector3.zero,
                "island 15 M (Fort)", "island 15 M (Fort) scenery", -125.202f, 3.025f, 32.083f, new Vector3(99f, 0f, 36), 450,
                new Vector3(0f, -0.20f, -0.1f), new Vector3(-90f, 0, 0));

            // The colour entries must be bound before CargarPaquete, because AjustarColores calls
            // AplicarColores, which reads Brillo.Value and SinReflejos.Value. Brightness is
            // limited to between 0.5 and 3.
            Brillo = Config.Bind("Colors", "Brightness", 1f, new ConfigDescription("Multiplies the colors (1 = as in Blender)", new AcceptableValueRange<float>(0.5f, 3f)));
            SinReflejos = Config.Bind("Colors", "NoShine", true, "Removes the grey shine of the sky");
            Brillo.SettingChanged += delegate(object sender, EventArgs e) { AplicarColores(); };
            SinReflejos.SettingChanged += delegate(object sender, EventArgs e) { AplicarColores(); };
            // A percentage checked in Lanzar against Random.value × 100. The default of 3 gives
            // about a 3% chance per sea landing.
            ProbPesca = Config.Bind("Harpoon Fishing", "Chance", 3f, new ConfigDescription("Chance (%) of spearing a fish when the harpoon falls into the sea", new AcceptableValueRange<float>(0f, 100f)));
            CargarPaquete();

            // The patch is installed after the bundle is loaded, so the prefix finds Objeto
            // already set.
            Harmony.CreateAndPatchAll(typeof(ParcheDirectorio), ID);
            // If the directory already exists, its Start has probably run and the prefix will not
            // fire for it, so the weapons are inserted directly and its PopulateShipItems method
            // is invoked through AccessTools, which also reaches non-public methods.
            if (PrefabsDirectory.instance != null)
            {
                Insertar(PrefabsDirectory.instance);
                AccessTools.Method(typeof(PrefabsDirectory), "PopulateShipItems").Invoke(PrefabsDirectory.instance, null);
            }
            // Each time a scene loads, every weapon whose shop scene has that name gets a stall
            // coroutine. The name check inside PonerEnTienda stops duplicates.
            SceneManager.sceneLoaded += delegate(Scene escena, LoadSceneMode modo)
            {
                foreach (Arma a in Armas)
                {
                    if (a.Objeto != null && escena.name == a.TiendaEscena.Value)
                    {
                        StartCoroutine(PonerEnTienda(a));
                    }
                }
            };
            StartCoroutine(RegistrarColgado());
            Logger.LogInfo("PELLANIA Throwing Hooks cargado");
        }

        /// <summary>
        /// Patches PrefabsDirectory.Start with a prefix, so the weapons sit in the directory array
        /// before Start runs on that instance.
        /// </summary>
        [HarmonyPatch(typeof(PrefabsDirectory), "Start")]
        static class ParcheDirectorio
        {
            static void Prefix(PrefabsDirectory __instance)
            {
                Insertar(__instance);
            }
        }

        // Ocupada mientras el hacha está fuera de la mano.
        public bool Ocupada { get { return fase != Fase.Nada; } }

        // Al soltar el hacha se guarda en el inventario o se deja a los pies;
        // lo que se ha traído, si está cerca, se pone en la mano.
        System.Collections.IEnumerator GuardarYCoger(GarfioItem h, ShipItem traido)
        {
            // Waits one physics step so the game finishes handling the drop. If the item is gone
            // or has been picked up again, nothing more is done.
            yield return new WaitForFixedUpdate();
            if (h == null || h.held != null)
            {
                yield break;
            }
            if (!AlInventario(h))
            {
                PonerAPies(h);
            }
            // Another physics step passes before the hooked item is handed over. The handover
            // happens only if nobody holds the item and it is less than 3.5 m from the camera.
            yield return new WaitForFixedUpdate();
            Camera cam = Camera.main;
            if (traido != null && traido.held == null && cam != null && Vector3.Distance(cam.transform.position, traido.transform.position) < 3.5f)
            {
                AlasManos(traido);
            }
        }

        // Guarda el hacha en un hueco libre del inventario, como cualquier otro objeto.
        // Los slots son los cuadraditos de abajo y se cuentan con GPButtonInventorySlot.
        bool AlInventario(GarfioItem h)
        {
            // Calls SaveablePrefab.PutInInventory through reflection with the number of the first
            // free slot found. A slot's number comes from an int field named slotIndex,
            // slotNumber, slot or index, and when several exist the last one read wins. Its
            // occupancy comes from any item or GameObject field whose name contains "item" or
            // "current". Slots without a number or without such a field are skipped. The order of
            // FindObjectsOfType is not defined, so which free slot is used can vary.
            SaveablePrefab guardable = h.GetComponent<SaveablePrefab>();
            if (guardable == null)
            {
                return false;
            }
            System.Reflection.MethodInfo guardar = typeof(SaveablePrefab).GetMethod("PutInInventory", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            if (guardar == null)
            {
                return false;
            }
            foreach (Component slot in UnityEngine.Object.FindObjectsOfType<GPButtonInventorySlot>())
            {
                Type t = slot.GetType();
                int numero = -1;
                bool ocupado = false, sabido = false;
                foreach (System.Reflection.FieldInfo campo in t.GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance))
                {
                    if (campo.FieldType == typeof(int))
                    {
                        if (campo.Name == "slotIndex" || campo.Name == "slotNumber" || campo.Name == "slot" || campo.Name == "index")
                        {
                            numero = (int)campo.GetValue(slot);
                        }
                    }
                    if (typeof(PickupableItem).IsAssignableFrom(campo.FieldType) || typeof(ShipItem).IsAssignableFrom(campo.FieldType) || campo.FieldType == typeof(GameObject))
                    {
                        if (campo.Name.ToLower().Contains("item") || campo.Name.ToLower().Contains("current"))
                        {
                            sabido = true;
                            object valor = campo.GetValue(slot);
                            // The Equals(null) test catches destroyed Unity objects, which are not
                            // C# null but report themselves equal to null.
                            if (valor != null && !valor.Equals(null))
                            {
                                ocupado = true;
                            }
                        }
                    }
                }
                if (numero < 0 || !sabido || ocupado)
                {
                    continue;
                }
                try
                {
                    // If the method returns an IEnumerator, it is run as a coroutine on this
                    // plugin. A false result from here makes the caller drop the item at the
                    // player's feet instead.
                    object rutina = guardar.Invoke(guardable, new object[] { numero });
                    if (rutina is IEnumerator)
                    {
                        StartCoroutine((IEnumerator)rutina);
                    }
                    Logger.LogDebug("HACHA: guardada en el hueco " + numero + " del inventario");
                    return true;
                }
                catch (Exception e)
                {
                    Logger.LogWarning("HACHA: no he podido guardarla: " + (e.InnerException ?? e).Message);
                    return false;
                }
            }
            Logger.LogDebug("HACHA: no hay hueco libre en el inventario (o no se como mirarlo)");
            return false;
        }

        // Lo pone a los pies del jugador moviendo su cuerpo físico, si nadie lo tiene cogido.
        void PonerAPies(GarfioItem h)
        {
            // The physics body lives on a separate itemRigidbodyC object, so the target point 1.3
            // m below the camera is moved into that body's frame through the item's frame. If the
            // body sits 100 m from the item with the same orientation and scale, the point is
            // shifted by those same 100 m. Both rb.position and the transform are set, so the move
            // shows at once instead of at the next physics step, and velocities are zeroed so the
            // body stays put.
            Camera cam = Camera.main;
            if (h == null || h.held != null || h.itemRigidbodyC == null || cam == null)
            {
                return;
            }
            Rigidbody rb = h.itemRigidbodyC.GetComponent<Rigidbody>();
            if (rb == null)
            {
                return;
            }
            Vector3 punto = cam.transform.position - Vector3.up * 1.3f;
            Matrix4x4 aMundo = rb.transform.localToWorldMatrix * h.transform.worldToLocalMatrix;
            Vector3 centro = aMundo.MultiplyPoint3x4(punto);
            rb.velocity = Vector3.zero;
            rb.angularVelocity = Vector3.zero;
            rb.position = centro;
            rb.transform.position = centro;
            Logger.LogDebug("HACHA: puesta a tus pies");
        }

        // Le da a uno lo que ha traído, como si lo cogiera él mismo con el puntero del juego.
        void AlasManos(ShipItem item)
        {
            // Looks through every GoPointer method named PickUpItem that takes one parameter
            // accepting this item's type. The first call that does not throw ends the search. A
            // failed call is logged and the next overload is tried.
            GoPointer ptr = UnityEngine.Object.FindObjectOfType<GoPointer>();
            if (ptr == null)
            {
                return;
            }
            foreach (System.Reflection.MethodInfo metodo in typeof(GoPointer).GetMethods(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance))
            {
                if (metodo.Name != "PickUpItem")
                {
                    continue;
                }
                System.Reflection.ParameterInfo[] pars = metodo.GetParameters();
                if (pars.Length != 1 || !pars[0].ParameterType.IsAssignableFrom(item.GetType()))
                {
                    continue;
                }
                try
                {
                    metodo.Invoke(ptr, new object[] { item });
                    Logger.LogDebug("HACHA: te doy '" + item.name + "'");
                    break;
                }
                catch (Exception e)
                {
                    Logger.LogWarning("HACHA: no he podido darte el objeto: " + (e.InnerException ?? e).Message);
                }
            }
        }

        /// <summary>
        /// Localizar runs from Update only when this entry is non-null, not KeyCode.None, and
        /// pressed in that frame.
        /// </summary>
        ConfigEntry<KeyCode> teclaLocalizar;
        public static ConfigEntry<float> Brillo;
        public static ConfigEntry<bool> SinReflejos;
        public static ConfigEntry<float> ProbPesca;
        /// <summary>
        /// Nada means idle. Volando is the outbound flight and Volviendo the return to the hand.
        /// Pescando means the harpoon is in the sea waiting for EngancharPez. Clavada means stuck
        /// in a target that FixedUpdate pulls on. Ocupada is true in every phase except Nada.
        /// </summary>
        enum Fase { Nada, Volando, Pescando, Clavada, Volviendo }
        Fase fase;
        const float Alcance = 35f;
        /// <summary>
        /// TiroMax serves two purposes: it caps the throw raycast at 35 m and the spring
        /// acceleration at 35 m/s². CuerdaMin is the shortest rope in metres, Rigidez the spring
        /// acceleration per metre of stretch, Freno the reel-in speed in m/s, TiempoMax the seconds
        /// allowed away from the hand, and NivelMar the sea-plane height.
        /// </summary>
        const float Recoger = 2f;
        const float CuerdaMin = 0.9f;
        const float Rigidez = 15f;
        const float TiroMax = 35f;
        const float Freno = 2f;
        const float TiempoMax = 40f;
        const float NivelMar = 0f;

        /// <summary>
        /// The throw state is valid only while fase is not Nada, and Soltar clears the references.
        /// desde and hasta are the ends of the current flight, and golpeLocal is the hit point in
        /// the target's local space. tVuelo and durVuelo time the flight, vueltas counts the
        /// outbound spins, giro accumulates the return spin, largo is the current rope length,
        /// inicio is the last time the target was near the hand, and tLanzado is the throw time.
        /// </summary>
        Arma arma;
        GarfioItem lanzadora;
        GameObject copia;
        ShipItem objetivo;
        Rigidbody cuerpo;
        Vector3 desde, hasta, golpeLocal;
        float vueltas, tVuelo, durVuelo, giro;
        float largo, inicio, tLanzado;
        LineRenderer cuerda;
        bool pescar;

        void Update()
        {
            if (teclaLocalizar != null && teclaLocalizar.Value != KeyCode.None && Input.GetKeyDown(teclaLocalizar.Value))
            {
                Localizar();
            }
            // Los puestos de la tienda siguen la posición de la configuración
            foreach (Arma a in Armas)
            {
                if (a.Puesto != null)
                {
                    a.Puesto.transform.localPosition = new Vector3(a.TiendaX.Value, a.TiendaY.Value, a.TiendaZ.Value);
                    a.Puesto.transform.localRotation = Quaternion.Euler(a.TiendaInclinacion.Value, a.TiendaGiro.Value, a.TiendaVuelta.Value);
                }
            }
            // Flight animation runs per frame here, while the pulling force is applied in
            // FixedUpdate.
            if (fase != Fase.Nada)
            {
                ActualizarVuelo();
            }
        }

        // Para adivinar la posición que hay que poner en la tienda: imprime en el
        // registro la escena, la raíz y dónde está, respecto a la raíz, lo que se mira.
        void Localizar()
        {
            // Casts 20 m from the camera against all layers, ignoring triggers. It logs the hit
            // point relative to the hit object's root transform, the same local space used by a
            // stall's position settings.
            Camera cam = Camera.main;
            if (cam == null)
            {
                return;
            }
            RaycastHit hit;
            if (Physics.Raycast(cam.transform.position, cam.transform.forward, out hit, 20f, ~0, QueryTriggerInteraction.Ignore))
            {
                Transform isla = hit.transform.root;
                Vector3 respecto = isla.InverseTransformPoint(hit.point);
                Logger.LogDebug("LOCALIZAR: escena '" + isla.gameObject.scene.name + "', raiz '" + isla.name + "', objeto '" + hit.transform.name + "', punto respecto a la raiz (" + respecto.x.ToString("F3") + ", " + respecto.y.ToString("F3") + ", " + respecto.z.ToString("F3") + ")");
            }
        }

        /// <summary>
        /// The hand point is 0.4 m forward, 0.3 m down and 0.2 m right of the camera. It starts the
        /// rope, is the return target, and is the spring's anchor.
        /// </summary>
        static Vector3 Mano(Transform cam)
        {
            return cam.position + cam.forward * 0.4f - cam.up * 0.3f + cam.right * 0.2f;
        }

        /// <summary>
        /// One button toggles the weapon: it throws when idle and releases during any other phase.
        /// </summary>
        public void PulsarUsar(GarfioItem hacha)
        {
            if (fase == Fase.Nada)
            {
                Lanzar(hacha);
            }
            else
            {
                Soltar("soltado con R");
            }
        }

        /// <summary>
        /// Picks the first real hit along the view ray, up to 35 m. A valid item becomes the
        /// target, while an invalid hit or empty air makes the weapon fly there and come back. It
        /// then spawns a collider-free copy of the flight model and enters Volando. Nothing happens
        /// if there is no camera, the weapon has no data, or its flight prefab failed to load.
        /// </summary>
        void Lanzar(GarfioItem hacha)
        {
            Camera cam = Camera.main;
            Arma a = hacha.Datos;
            if (cam == null || a == null || a.Vuelo == null)
            {
                return;
            }
            Transform cara = cam.transform;
            objetivo = null;
            cuerpo = null;
            // With no hit the weapon flies to a point TiroMax ahead.
            Vector3 donde = cara.position + cara.forward * TiroMax;
            pescar = false;

            // Lo primero a lo que apunta la mira
            float aun = float.MaxValue;
            RaycastHit[] hits = Physics.RaycastAll(cara.position, cara.forward, TiroMax, ~0, QueryTriggerInteraction.Ignore);
            // RaycastAll returns hits in no fixed order, so they are sorted nearest first.
            Array.Sort(hits, delegate(RaycastHit a1, RaycastHit b) { return a1.distance.CompareTo(b.distance); });
            foreach (RaycastHit hit in hits)
            {
                if (hit.distance < 1.2f)
                {
                    continue; // la propia tabla o la mano
                }
                ShipItem cogido = Buscar(hit.collider);
                if (cogido == hacha || hit.collider.transform.IsChildOf(hacha.transform))
                {
                    continue; // ella misma
                }
                // donde and aun take the first remaining hit whether or not it can be hooked, so
                // an unhookable object still blocks the throw, and the sea check below uses aun.
                donde = hit.point;
                aun = hit.distance;
                string queno = Valido(cogido);
                Logger.LogDebug("HACHA: toca '" + hit.collider.name + "' a " + hit.distance.ToString("F1") + " m" + (queno != null ? " (" + queno + ")" : ""));
                if (queno == null)
                {
                    objetivo = cogido;
                    cuerpo = cogido.itemRigidbodyC.GetComponent<Rigidbody>();
                    // The hit is stored in the target's local space, so the outbound flight and
                    // the rope keep following it if it moves.
                    golpeLocal = cogido.transform.InverseTransformPoint(hit.point);
                }
                break; // lo primero que toca tapa lo que hay detrás
            }

            // El arpón, si apunta al agua y no toca nada antes, cae al mar y puede pescar
            if (!a.Gira && objetivo == null && cara.forward.y < -0.02f)
            {
                // aMar is the distance along the view ray to the plane y = NivelMar. With the
                // camera at y 3 and forward.y at -0.2 it is (0 - 3) / -0.2 = 15 m. The water
                // counts only beyond 1.5 m, within 35 m, and no more than 0.3 m past the first
                // hit.
                float aMar = (NivelMar - cara.position.y) / cara.forward.y;
                if (aMar > 1.5f && aMar <= TiroMax && aMar < aun + 0.3f)
                {
                    donde = cara.position + cara.forward * aMar;
                    float suerte = UnityEngine.Random.value * 100f;
                    pescar = suerte < ProbPesca.Value;
                    Logger.LogDebug("ARPON: cae al mar a " + aMar.ToString("F1") + " m" + (pescar ? " ... y hay pez!" : " (sin pez)"));
                }
            }

            arma = a;
            lanzadora = hacha;
            // Esconder(true) is undone by Esconder(false) in Soltar.
            lanzadora.Esconder(true);
            tLanzado = Time.time;
            copia = UnityEngine.Object.Instantiate(a.Vuelo);
            // Colliders are removed from the copy so it neither pushes other bodies nor shows up
            // in later raycasts.
            foreach (Collider c in copia.GetComponentsInChildren<Collider>())
            {
                Destroy(c);
            }
            desde = Mano(cara);
            hasta = donde;
            tVuelo = 0f;
            // Tiempo de vuelo según lo lejos que haya que tirarlo
            durVuelo = Mathf.Max(0.2f, Vector3.Distance(desde, hasta) / a.Vel);
            // A 21 m throw at Vel 14 lasts 1.5 s, and vueltas becomes max(1, round(3.75)) = 4
            // turns. Short throws still last at least 0.2 s and spin once.
            vueltas = Mathf.Max(1f, Mathf.Round(durVuelo * 2.5f));
            giro = 0f;
            fase = Fase.Volando;
        }

        // Se puede enganchar si es un objeto comprado, suelto y con cuerpo físico libre.
        // Devuelve por qué no, o null si vale.
        string Valido(ShipItem item)
        {
            // Returns the first reason that applies, in this order: no item, unsold, held or
            // without a physics body, missing or kinematic rigidbody, then body more than 1 m from
            // the item.
            if (item == null)
            {
                return "no se puede traer";
            }
            if (!item.sold)
            {
                return "es de una tienda";
            }
            if (item.held != null || item.itemRigidbodyC == null)
            {
                return "no se puede mover ahora";
            }
            Rigidbody rb = item.itemRigidbodyC.GetComponent<Rigidbody>();
            if (rb == null || rb.isKinematic)
            {
                return "esta fijo";
            }
            // Si el objeto está lejos de su cuerpo físico, es que va dentro de un barco
            if (Vector3.Distance(item.transform.position, rb.position) > 1f)
            {
                return "ya va dentro de un barco";
            }
            return null;
        }

        /// <summary>
        /// Tries the collider's parents first. Failing that, every ShipItem in the scene is
        /// searched for one whose physics body object is, or contains, the collider.
        /// </summary>
        ShipItem Buscar(Collider c)
        {
            ShipItem sobre = c.GetComponentInParent<ShipItem>();
            if (sobre != null)
            {
                return sobre;
            }
            // Algunos objetos tienen la caja en su cuerpo físico, fuera del objeto
            // al que pertenece: se busca el objeto cuyo cuerpo la contiene.
            foreach (ShipItem s in UnityEngine.Object.FindObjectsOfType<ShipItem>())
            {
                if (s.itemRigidbodyC == null)
                {
                    continue;
                }
                Transform cuerp = s.itemRigidbodyC.transform;
                if (c.transform == cuerp || c.transform.IsChildOf(cuerp))
                {
                    return s;
                }
            }
            return null;
        }

        /// <summary>
        /// The copy is missing outside Clavada only if something destroyed it, and that ends the
        /// throw. In Clavada the copy may be gone with its target, and DibujarCuerda then falls
        /// back to the hit point.
        /// </summary>
        void ActualizarVuelo()
        {
            Camera cam = Camera.main;
            if (cam == null || (copia == null && fase != Fase.Clavada))
            {
                Soltar("se ha perdido el hacha");
                return;
            }
            // Si ya no lo llevas en la mano, no lo seguimos lanzando.
            if (lanzadora == null || lanzadora.held == null)
            {
                // The thrower and, in Clavada, the target are captured before Soltar clears those
                // fields, so the follow-up coroutine still has them.
                GarfioItem soltada = lanzadora;
                ShipItem traido = fase == Fase.Clavada ? objetivo : null;
                Soltar("has soltado el hacha (" + (Time.time - tLanzado).ToString("F2") + " s despues de lanzarla, fase " + fase + ")");
                if (soltada != null)
                {
                    // Se espera un momento antes de guardarla y de dar lo traído.
                    StartCoroutine(GuardarYCoger(soltada, traido));
                }
                return;
            }
            Transform cara = cam.transform;
            if (fase == Fase.Pescando)
            {
                // Mientras el pez no está enganchado, solo se dibuja la cuerda.
                DibujarCuerda(cara);
                return;
            }
            if (fase == Fase.Volando || fase == Fase.Volviendo)
            {
                // Outbound flights track the target's moving hit point, and returns track the
                // moving hand, so hasta is refreshed every frame.
                if (fase == Fase.Volando && objetivo != null)
                {
                    hasta = objetivo.transform.TransformPoint(golpeLocal);
                }
                if (fase == Fase.Volviendo)
                {
                    hasta = Mano(cara);
                }
                tVuelo += Time.deltaTime;
                float t = Mathf.Clamp01(tVuelo / durVuelo);
                Vector3 alpunto = Vector3.Lerp(desde, hasta, t);
                // Adds an arc peaking at t = 0.5 with a height of 8% of the span. A 20 m flight
                // rises 1.6 m at mid-flight.
                alpunto += Vector3.up * Mathf.Sin(t * Mathf.PI) * Vector3.Distance(desde, hasta) * 0.08f;
                Vector3 va = hasta - desde;
                if (va.sqrMagnitude < 0.0001f)
                {
                    va = cara.forward;
                }
                // Los que giran dan vueltas al tirarse; el arpón va siempre de punta
                Quaternion rot;
                if (arma.Gira)
                {
                    Vector3 haciaLado = Vector3.Cross(arma.HojaDir, arma.MangoDir).normalized;
                    float anadido;
                    if (fase == Fase.Volando)
                    {
                        // The outbound angle starts at -vueltas turns and reaches 0 at t = 1, so
                        // the weapon lands exactly in GiroClavada's pose. With vueltas 4, t = 0.5
                        // gives -720°. On the way back it spins freely at 720° per second.
                        anadido = -(1f - t) * vueltas * 360f;
                    }
                    else
                    {
                        giro += Time.deltaTime * 720f;
                        anadido = giro;
                    }
                    rot = GiroClavada(arma, va.normalized) * Quaternion.AngleAxis(anadido, haciaLado);
                }
                else
                {
                    // On the return, va points from the copy toward the hand, so the negated
                    // direction keeps the harpoon's point facing away from the player.
                    rot = GiroClavada(arma, fase == Fase.Volando ? va.normalized : -va.normalized);
                }
                copia.transform.rotation = rot;
                // El filo, o la punta, es lo que sigue la trayectoria
                copia.transform.position = alpunto - rot * arma.FiloLocal + va.normalized * (fase == Fase.Volando ? arma.Hundir : 0f);
                if (t >= 1f)
                {
                    if (fase == Fase.Volviendo)
                    {
                        Soltar("ha vuelto");
                    }
                    else if (objetivo != null && cuerpo != null)
                    {
                        // Parenting with worldPositionStays keeps the copy's current pose and lets
                        // it ride along with the target. largo starts as the hand-to-target
                        // distance, so the rope begins with no slack and no stretch.
                        copia.transform.SetParent(objetivo.transform, true);
                        largo = Vector3.Distance(Mano(cara), objetivo.transform.position);
                        inicio = Time.time;
                        fase = Fase.Clavada;
                        Logger.LogDebug(arma.Clave.ToUpper() + ": clavada en '" + objetivo.name + "'");
                    }
                    // Si se ha caído al agua y ha salido un pez, se queda tirando de él
                    else if (pescar && SacarPez(copia.transform.TransformPoint(arma.FiloLocal)))
                    {
                        fase = Fase.Pescando;
                    }
                    else
                    {
                        desde = copia.transform.position;
                        tVuelo = 0f;
                        // The return takes 1.5 times as long per metre as the outbound flight,
                        // with a 0.3 s minimum. Coming back 15 m at Vel 15 takes 1.5 s.
                        durVuelo = Mathf.Max(0.3f, Vector3.Distance(desde, Mano(cara)) / arma.Vel * 1.5f);
                        fase = Fase.Volviendo;
                    }
                }
            }
            // El arpón clavado se orienta hacia la mano, y cuelga cuando la cuerda está floja
            if (fase == Fase.Clavada && !arma.Gira && copia != null && objetivo != null)
            {
                ColocarArponClavado(cara);
            }
            DibujarCuerda(cara);
        }

        /// <summary>
        /// Blends the harpoon's direction between hand-to-hit and straight down according to how
        /// close the hand is. With a harpoon 1.5 m from ring to tip, any distance of 2.5 m or more
        /// gives 0 and points it along the rope, 1.75 m gives 0.5, and 1 m or less gives 1 and lets
        /// it hang vertically. The tip stays on the hit point and is sunk by Hundir.
        /// </summary>
        void ColocarArponClavado(Transform cara)
        {
            Vector3 alliEsta = objetivo.transform.TransformPoint(golpeLocal);
            Vector3 quiere = alliEsta - Mano(cara);
            float lLargo = (arma.FiloLocal - arma.ArgollaLocal).magnitude;
            // Cuanto más cerca estés, más cuelga hacia abajo.
            float mezcla = Mathf.Clamp01((lLargo + 1f - quiere.magnitude) / lLargo);
            Vector3 dirColgado = Vector3.Slerp(quiere.normalized, Vector3.down, mezcla);
            Quaternion rotColgado = GiroClavada(arma, dirColgado);
            copia.transform.rotation = rotColgado;
            copia.transform.position = alliEsta - rotColgado * arma.FiloLocal + dirColgado * arma.Hundir;
        }

        // Saca un pez del mar donde ha caído el arpón y lo deja clavado en él.
        bool SacarPez(Vector3 donde)
        {
            // Reaches the game's fish source through reflection: the static OceanFishes instance
            // and its GetFish method, called with the copy's transform. The returned fish is
            // spawned at the tip with a random yaw. A fish without a ShipItem is destroyed and the
            // catch fails, and so does any exception. A false result sends the harpoon back to the
            // hand.
            try
            {
                object mar = AccessTools.Field(typeof(OceanFishes), "instance").GetValue(null);
                if (mar == null)
                {
                    Logger.LogWarning("ARPON: no encuentro los peces del mar");
                    return false;
                }
                GameObject cogido = AccessTools.Method(typeof(OceanFishes), "GetFish").Invoke(mar, new object[] { copia.transform }) as GameObject;
                if (cogido == null)
                {
                    Logger.LogDebug("ARPON: aqui no hay peces");
                    return false;
                }
                GameObject p = UnityEngine.Object.Instantiate(cogido, donde, Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 360f), 0f));
                ShipItem objeto = p.GetComponent<ShipItem>();
                if (objeto == null)
                {
                    Destroy(p);
                    Logger.LogWarning("ARPON: el pez '" + cogido.name + "' no es un objeto");
                    return false;
                }
                // El pez se marca como comprado y se apunta para que se guarde en la partida
                Traverse.Create(objeto).Field("sold").SetValue(true);
                SaveablePrefab guardable = p.GetComponent<SaveablePrefab>();
                System.Reflection.MethodInfo apuntar = guardable != null ? AccessTools.Method(typeof(SaveablePrefab), "RegisterToSave") : null;
                // RegisterToSave is called only if it takes no parameters. Otherwise the fish
                // stays in the world without being marked for saving.
                if (apuntar != null && apuntar.GetParameters().Length == 0)
                {
                    apuntar.Invoke(guardable, null);
                }
                else
                {
                    Logger.LogWarning("ARPON: no he podido apuntar el pez para guardarlo en la partida");
                }
                Logger.LogDebug("ARPON: pez pescado: '" + cogido.name + "'");
                StartCoroutine(EngancharPez(objeto));
                return true;
            }
            catch (Exception e)
            {
                Logger.LogWarning("ARPON: no he podido pescar: " + (e.InnerException ?? e).Message);
                return false;
            }
        }

        // Se espera a que el pez tenga su cuerpo físico y se engancha como a cualquier otra cosa.
        IEnumerator EngancharPez(ShipItem pez)
        {
            // The first yield matters, because StartCoroutine runs this code at once inside
            // SacarPez, before ActualizarVuelo sets fase to Pescando. By the next physics step the
            // phase is set.
            yield return new WaitForFixedUpdate();
            // Waits at most 150 physics steps, about 3 s at the default 0.02 s step, for the
            // fish's physics body to appear.
            for (int i = 0; i < 150 && pez != null && pez.itemRigidbodyC == null; i++)
            {
                yield return new WaitForFixedUpdate();
            }
            // A release in the meantime ends the routine without another Soltar.
            if (fase != Fase.Pescando || copia == null)
            {
                yield break;
            }
            Camera cam = Camera.main;
            if (pez == null || pez.itemRigidbodyC == null || cam == null)
            {
                Soltar("el pez se ha escapado");
                yield break;
            }
            objetivo = pez;
            cuerpo = pez.itemRigidbodyC.GetComponent<Rigidbody>();
            // The hit point is taken from where the tip is now, so the harpoon stays where it
            // stuck in the fish.
            golpeLocal = pez.transform.InverseTransformPoint(copia.transform.TransformPoint(arma.FiloLocal));
            copia.transform.SetParent(pez.transform, true);
            largo = Vector3.Distance(Mano(cam.transform), pez.transform.position);
            inicio = Time.time;
            fase = Fase.Clavada;
            Logger.LogDebug("ARPON: pez clavado, tira de la cuerda");
        }

        // Tira del objeto clavado hacia la mano, como un muelle en la cuerda
        void FixedUpdate()
        {
            // Runs only in Clavada and ends the throw if the camera, the body or the target
            // disappears.
            if (fase != Fase.Clavada)
            {
                return;
            }
            Camera cam = Camera.main;
            if (cam == null || cuerpo == null || objetivo == null)
            {
                Soltar("se ha perdido el objeto");
                return;
            }
            // Si lo coges tú con la mano, se acabó la cuerda
            if (objetivo.held != null)
            {
                Soltar("lo has cogido");
                return;
            }
            // La mano, llevada al espacio del cuerpo físico del objeto
            Matrix4x4 aMundo = cuerpo.transform.localToWorldMatrix * objetivo.transform.worldToLocalMatrix;
            Vector3 donde = aMundo.MultiplyPoint3x4(Mano(cam.transform));
            Vector3 trae = donde - cuerpo.position;
            float metros = trae.magnitude;
            // Recoger poco a poco; la cuerda se queda más corta de lo que ha llegado
            largo = Mathf.Min(largo, metros + 0.5f);
            largo = Mathf.Max(CuerdaMin, largo - Freno * Time.fixedDeltaTime);
            // Cerca de la mano se reinicia el tiempo; si tarda demasiado, se suelta
            if (metros <= 1.5f)
            {
                inicio = Time.time;
            }
            else if (Time.time - inicio > TiempoMax)
            {
                Soltar("ha tardado demasiado");
                return;
            }
            float estira = metros - largo;
            if (estira <= 0f)
            {
                return;
            }
            Vector3 haciaTi = trae / metros;
            // Un muelle que tira solo cuando la cuerda está estirada
            float fuerza = Mathf.Min(estira * Rigidez, TiroMax) - Vector3.Dot(cuerpo.velocity, haciaTi) * 2f;
            if (fuerza > 0f)
            {
                cuerpo.AddForce(haciaTi * fuerza, ForceMode.Acceleration);
            }
            // Si la cuerda sigue muy estirada se le empuja hacia arriba
            if (estira > 0.8f)
            {
                // Adds upward acceleration beyond 0.8 m of stretch: 1.5 m gives 8.4 m/s², and
                // about 1.97 m or more reaches the 14 cap. The direction is world up carried
                // through the same frame change as the hand.
                Vector3 arriba = aMundo.MultiplyVector(Vector3.up).normalized;
                cuerpo.AddForce(arriba * Mathf.Min((estira - 0.8f) * 12f, 14f), ForceMode.Acceleration);
            }
            // Waking the body makes a sleeping rigidbody respond to the forces added in this step.
            cuerpo.WakeUp();
        }

        /// <summary>
        /// The rope object is created on first use and marked DontDestroyOnLoad, so it survives
        /// scene changes and is only hidden afterwards. The Sprites/Default shader renders the line
        /// with its own colour. The rope runs from the hand to the copy's ring, else to the
        /// target's hit point, else back to the hand, giving zero length.
        /// </summary>
        void DibujarCuerda(Transform cara)
        {
            if (cuerda == null)
            {
                GameObject go = new GameObject("HachaCuerda");
                UnityEngine.Object.DontDestroyOnLoad(go);
                cuerda = go.AddComponent<LineRenderer>();
                cuerda.positionCount = 2;
                cuerda.startWidth = cuerda.endWidth = 0.015f;
                cuerda.material = new Material(Shader.Find("Sprites/Default"));
                cuerda.startColor = cuerda.endColor = new Color(0.72f, 0.63f, 0.48f);
            }
            cuerda.enabled = true;
            cuerda.SetPosition(0, Mano(cara));
            // La cuerda se ata a la argolla
            Vector3 esOtro = copia != null ? copia.transform.TransformPoint(arma.ArgollaLocal)
                : (objetivo != null ? objetivo.transform.TransformPoint(golpeLocal) : Mano(cara));
            cuerda.SetPosition(1, esOtro);
        }

        /// <summary>
        /// Does nothing when already idle, so calling it twice is harmless. It clears the target
        /// and body, destroys the copy, calls Esconder(false) on the thrower and hides the rope.
        /// Running coroutines are not stopped, but EngancharPez checks the phase and exits by
        /// itself.
        /// </summary>
        public void Soltar(string motivo)
        {
            if (fase == Fase.Nada)
            {
                return;
            }
            Logger.LogDebug("HACHA: " + motivo);
            fase = Fase.Nada;
            objetivo = null;
            cuerpo = null;
            if (copia != null)
            {
                Destroy(copia);
                copia = null;
            }
            if (lanzadora != null)
            {
                lanzadora.Esconder(false);
            }
            lanzadora = null;
            arma = null;
            if (cuerda != null)
            {
                cuerda.enabled = false;
            }
        }
    }
}
