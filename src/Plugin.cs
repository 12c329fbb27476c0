/*
 * Sells four rope-thrown hook tools and runs the whole cycle of a throw. Awake builds the weapon
 * descriptors and their settings, loads two prefabs for each weapon from an asset bundle,
 * registers the held prefab in the game's prefab directory, and places a shop spawner once the
 * shop scene loads. A throw comes from the patched drop button or a use press; it hides the held
 * tool and flies a separate copy, either on a straight lerp or step by step under gravity with
 * sphere casts. Hitting a valid loose item parents the copy to it and enters the hooked phase,
 * where FixedUpdate pulls the item's rigidbody toward the hand. A miss returns the copy, drags it
 * back, lets it fall and rest, or makes it a rope-bound physics body, and Soltar always ends the
 * cycle; every path shares the fase state and preallocated hit buffers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace GarfioMod
{
    /// <summary>
    /// Cuatro armas arrojadizas con cuerda (hacha, arpon, mikhtaf y kaginawa): se lanzan,
    /// se clavan en un objeto suelto y lo traen tirando de la cuerda. El arpon puede pescar
    /// al caer al mar.
    /// </summary>
    [BepInPlugin(ID, "PELLANIA Throwing Hooks", "1.0.5")]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Also passed as the Harmony id when the two patch classes are applied in Awake.
        /// </summary>
        public const string ID = "selvavel.grapplinghook";
        /// <summary>
        /// Set first thing in Awake; the static Harmony prefix reaches the running plugin's throw
        /// state only through this reference.
        /// </summary>
        public static Plugin Instancia;
        /// <summary>
        /// Static so that static helpers such as AlturaMar and the Harmony patch can log without an
        /// instance.
        /// </summary>
        public static ManualLogSource Log;

        /// <summary>
        /// Created in Awake before any settings, bundle loading or patches touch them; the loading
        /// code tells the weapons apart by comparing against these references.
        /// </summary>
        public static Arma Hacha, Arpon, Mikhtaf, Kaginawa;
        /// <summary>
        /// The four weapons in one array, so loading, directory registration, shop placement and
        /// hook offsets all run over the same set.
        /// </summary>
        public static Arma[] Armas;

        // colgar en los ganchos de HooksHangMore, si está instalado
        public static Type TipoAttachable;
        /// <summary>
        /// Looked up by reflection in RegistrarColgado; they stay null when the optional hanging
        /// plugin or its attachable type is absent.
        /// </summary>
        public static PropertyInfo PropPosColgado;
        public static PropertyInfo PropGiroColgado;

        ConfigEntry<KeyCode> teclaLocalizar;        // tecla para localizar un objeto mirandolo
        public static ConfigEntry<float> Brillo;            // multiplica los colores
        public static ConfigEntry<bool> SinReflejos;        // quita el brillo gris del metal
        public static ConfigEntry<float> ProbPesca;         // % de prob de pesca del arpon

        public static ConfigEntry<bool> AyudaApuntar;        // si no das, se engancha el objeto que tenga cerca de lo que apuntas
        public static ConfigEntry<bool> PuntoMira;          // cruz en la mira: blanca, verde si enganchara algo
        public static ConfigEntry<string> ModoTrayectoria;   // Arco: toda la trayectoria + circulo; Punto: circulo chico; Fuera: nada
        /// <summary>
        /// Compared as plain strings: "Classic" gives the straight lerp flight, "Aimed flight"
        /// solves a parabola to the aimed point, "Charged" enables the charge bar and the
        /// rest-and-reel behaviour, and the aim assist lob is only tried for "Realistic". Any other
        /// value flies like a forward throw without the charged features.
        /// </summary>
        public static ConfigEntry<string> ModoVuelo;
        public static ConfigEntry<float> ManoX;
        public static ConfigEntry<float> ManoY;
        public static ConfigEntry<float> ManoZ;

        /// <summary>
        /// Besides the rope length, this caps the aim rays, the assist capsule, the classic
        /// destination and the arc preview, so changing it changes reach everywhere at once.
        /// </summary>
        const float Alcance = 35f;     // largo de la cuerda, en metros
        const float Recoger = 2f;      // lo que se acorta la cuerda por segundo al tirar
        const float CuerdaMin = 0.9f;  // separacion minima mano/objeto
        /// <summary>
        /// Rigidez, TiroMax and Freno combine in FixedUpdate as acceleration = min(stretch × 15,
        /// 35) − (speed along the rope × 2); for example 1 m of stretch on a body at rest gives 15
        /// m/s².
        /// </summary>
        const float Rigidez = 15f;     // fuerza de la cuerda por metro estirado
        const float TiroMax = 35f;     // aceleracion maxima del tiron
        const float Freno = 2f;        // amortiguacion del tiron
        /// <summary>
        /// The timer is restarted whenever the item comes within 1.5 m of the hand, so this is 40 s
        /// of pulling without getting that close.
        /// </summary>
        const float TiempoMax = 40f;   // tiempo maximo tirando sin acercarse

        /// <summary>
        /// The state every per-frame path branches on; Lanzar leaves Nada, and only Soltar puts it
        /// back to Nada and destroys the flying copy.
        /// </summary>
        Fase fase;
        Arma arma;
        GarfioItem lanzadora;
        /// <summary>
        /// Exists from Lanzar to Soltar; it is parented first to the floating origin and later to
        /// the hooked item, so it moves with either.
        /// </summary>
        GameObject copia;                     // el arma que vuela (la de la mano se esconde)
        ShipItem objetivo;
        Rigidbody cuerpo;
        /// <summary>
        /// desde and hasta are the ends of the straight classic flight and of Volver's return, and
        /// they are shifted together with the other world positions when the world origin moves.
        /// </summary>
        Vector3 desde;
        Vector3 hasta;
        /// <summary>
        /// The hook point in the target's local space, so the rope end and a stuck harpoon follow
        /// the item as it moves or turns.
        /// </summary>
        Vector3 golpeLocal;
        /// <summary>
        /// Number of whole spins for a classic flight, counted down to zero at impact so the blade
        /// arrives aligned.
        /// </summary>
        float vueltas;
        float tVuelo;
        float durVuelo;
        float giro;
        /// <summary>
        /// Rope length while hooked; FixedUpdate only ever shortens it, never letting it run more
        /// than 0.5 m past the current distance.
        /// </summary>
        float largo;
        /// <summary>
        /// Restart time of the TiempoMax timer, set on hooking and again whenever the item is
        /// within 1.5 m.
        /// </summary>
        float inicio;
        /// <summary>
        /// Used by Update so the 70 m recall is not checked during the first second after a throw.
        /// </summary>
        float tLanzado;
        LineRenderer cuerda;
        /// <summary>
        /// Decided by a random roll, either when a classic harpoon is aimed at the sea or when it
        /// enters the water in flight; it tells the flight code to try SacarPez.
        /// </summary>
        bool pescar;

        /// <summary>
        /// Returned when no wave height helper can be used, and also the starting value of the last
        /// good sample.
        /// </summary>
        const float NivelMar = 0f;     // nivel del mar cuando no se puede preguntar a las olas

        // altura media del mar en un punto, preguntando al paquete de olas. Si no se puede
        // preguntar, 0. El ayudante se crea una sola vez.
        static object ayudanteMar;
        /// <summary>
        /// The Init and Sample methods of the wave helper type, found once by name and parameter
        /// shape.
        /// </summary>
        static MethodInfo mInitMar, mSampleMar;
        static object[] argsInitMar;
        /// <summary>
        /// Set before the search starts, so the search runs only once even if it throws or finds
        /// nothing.
        /// </summary>
        static bool marBuscado;
        /// <summary>
        /// Returned on every call, so when Sample reports false or throws, the result is the
        /// previous good height (0 before any success).
        /// </summary>
        static float ultimaAlturaMar;
        /// <summary>
        /// Reused on every call; reflection writes the by-ref float result back into element 0.
        /// </summary>
        static object[] argsSampleMar = new object[1];

        /// <summary>
        /// The first call searches every loaded assembly for the helper type and caches its
        /// instance and methods. Each later call re-runs Init with the new point and then reads the
        /// height through Sample's by-ref argument.
        /// </summary>
        public static float AlturaMar(Vector3 p)
        {
            if (!marBuscado)
            {
                marBuscado = true;
                try
                {
                    Type tipo = null;
                    // First assembly that defines the type by its full name wins; the others are
                    // not searched.
                    foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
                    {
                        tipo = a.GetType("Crest.SampleHeightHelper");
                        if (tipo != null)
                            break;
                    }
                    if (tipo != null)
                    {
                        // Needs a public parameterless constructor; if creation throws, the catch
                        // below logs it and every call returns the sea level constant.
                        ayudanteMar = Activator.CreateInstance(tipo);
                        foreach (MethodInfo m in tipo.GetMethods(BindingFlags.Public | BindingFlags.Instance))
                        {
                            ParameterInfo[] ps = m.GetParameters();
                            // el Init puede tener mas parametros: se rellenan con valores por defecto
                            if (m.Name == "Init" && ps.Length >= 1 && ps[0].ParameterType == typeof(Vector3) && mInitMar == null)
                            {
                                mInitMar = m;
                                argsInitMar = new object[ps.Length];
                                // Parameters past the first get fixed filler values: 30 for
                                // floats, true for bools, null for anything else; only the first
                                // slot is overwritten later.
                                for (int k = 0; k < ps.Length; k++)
                                    argsInitMar[k] = ps[k].ParameterType == typeof(float) ? (object)30f
                                                   : ps[k].ParameterType == typeof(bool)  ? (object)true
                                                   : null;
                            }
                            // Sample must take exactly one float by reference; its bool return
                            // says whether the sampled height is usable.
                            if (m.Name == "Sample" && ps.Length == 1 && ps[0].ParameterType == typeof(float).MakeByRefType())
                                mSampleMar = m;
                        }
                    }
                    // Logged once, at the end of the one-time search.
                    Log.LogDebug("MAR: altura de las olas " + ((mInitMar != null && mSampleMar != null) ? "disponible" : "no disponible (se usa 0)"));
                }
                catch (Exception e)
                {
                    Log.LogWarning("MAR: no puedo preguntar la altura del mar: " + e.Message);
                }
            }
            // If any part of the helper is missing, the answer is always the fixed sea level.
            if (ayudanteMar == null || mInitMar == null || mSampleMar == null)
                return NivelMar;
            try
            {
                // The point goes into slot 0 on every call while the filler values in the other
                // slots stay as set during the search.
                argsInitMar[0] = p;
                mInitMar.Invoke(ayudanteMar, argsInitMar);
                // The out slot is reset before each call, so a false return cannot leave a stale
                // boxed value that would be read later.
                argsSampleMar[0] = 0f;
                if ((bool)mSampleMar.Invoke(ayudanteMar, argsSampleMar))
                    ultimaAlturaMar = (float)argsSampleMar[0];
            }
            catch { }
            return ultimaAlturaMar;
        }

        /// <summary>
        /// Chosen per throw from the flight mode; true sends ActualizarVuelo down the straight lerp
        /// path instead of Volar.
        /// </summary>
        bool clasico;
        /// <summary>
        /// Position and velocity of the gravity flight, advanced one frame at a time by Volar.
        /// </summary>
        Vector3 posVuelo;
        Vector3 velVuelo;
        /// <summary>
        /// Path length flown so far; the flight ends without a hit after 200 m in charged mode or
        /// after the rope length otherwise.
        /// </summary>
        float recorrido;
        /// <summary>
        /// The game pointer's private throw power field, looked up once and reused.
        /// </summary>
        static FieldInfo campoFuerza;
        /// <summary>
        /// True while the bar mirrors the game's charge, so the bar is cleared only once when that
        /// charge drops back to zero.
        /// </summary>
        bool cargaJuego;

        /// <summary>
        /// ConMira counts the item as held only if VistoEnMano was refreshed within the last 0.25
        /// s, so whatever sets it must keep doing so every frame.
        /// </summary>
        public static GarfioItem EnMano;
        public static float VistoEnMano = -10f;
        /// <summary>
        /// −1 means no charge; otherwise 0 to 1, which drives the bar under the crosshair, the arc
        /// preview and the arc used by the green crosshair.
        /// </summary>
        public static float CargaMira = -1f;
        /// <summary>
        /// Next time the crosshair colour may be recomputed; throttles the casts to ten times a
        /// second.
        /// </summary>
        float proximaMira;
        bool miraVerde;
        /// <summary>
        /// Last predicted landing point; the next frame samples the sea height there, and it is
        /// shifted along with the world origin.
        /// </summary>
        Vector3 caidaPrevista;
        /// <summary>
        /// Charge used by Lanzar for the throw speed; it stays 1 except during LanzarConFuerza.
        /// </summary>
        float fuerza = 1f;

        /// <summary>
        /// Gamma-corrected base colour of each shared material, stored once, so the brightness
        /// factor always multiplies the original and never a colour that was already scaled.
        /// </summary>
        static readonly Dictionary<Material, Color> coloresOriginales = new Dictionary<Material, Color>();
        /// <summary>
        /// Preallocated hit buffers keep the per-frame casts allocation-free; NonAlloc casts return
        /// at most the buffer length, so hits beyond 16, 32 or 64 are dropped. golpesSim and
        /// golpesVuelo are shared by several routines, which works only because each routine
        /// finishes with its buffer before the next one runs.
        /// </summary>
        static readonly RaycastHit[] golpesMira = new RaycastHit[32];
        static readonly Collider[] cercanos = new Collider[64];
        static readonly RaycastHit[] vista = new RaycastHit[16];
        static readonly RaycastHit[] golpesSim = new RaycastHit[16];
        static readonly RaycastHit[] golpesBarco = new RaycastHit[16];
        static readonly RaycastHit[] golpesVuelo = new RaycastHit[16];

        /// <summary>
        /// Also sets each item's floater height and buoyancy, and the depth below the surface at
        /// which the flight and arc checks count the water as hit.
        /// </summary>
        const float FondoAgua = 1.6f;    // lo que cae bajo la superficie antes de pararse

        public bool Ocupada { get { return fase != Fase.Nada; } }

        /// <summary>
        /// Order matters here: the weapons must exist before Configurar, the bundle must load
        /// before the patches and Insertar (which skip weapons without an Objeto), and the shop and
        /// hanging hooks are set up last.
        /// </summary>
        void Awake()
        {
            Instancia = this;
            useGUILayout = false;   // OnGUI no usa GUILayout (menos coste cada fotograma)
            Log = Logger;
            // Indice is the weapon's slot in the prefab directory and save data; Gira makes it
            // spin in flight; Hundir is how far the tip sinks into a hooked item along the flight;
            // Vel is the throw speed in m/s; Masa sets item mass and buoyancy.
            Hacha = new Arma { Clave = "Hacha", Nombre = "grappling axe",
                Prefab = "hacha", PrefabVuelo = "hacha_vuelo",
                Indice = 24601, Gira = true, Hundir = 0.03f, Vel = 14, Masa = 2f };
            // el arpon no gira: se clava de punta
            Arpon = new Arma { Clave = "Arpon", Nombre = "harpoon",
                Prefab   = "arpon_con_cuerda", PrefabVuelo = "arpon_vuelo",
                Indice   = 24602, Gira = false, Hundir = 0.3f, Vel = 20, Masa = 3f };
            // Mikhtaf and Kaginawa share every value; they are also the only weapons that
            // AlgoCerca and the drag code let hook items near where they land or are dragged.
            Mikhtaf = new Arma { Clave = "Mikhtaf", Nombre = "mikhtaf",
                Prefab = "mikhtaf_con_cuerda", PrefabVuelo = "mikhtaf_vuelo",
                Indice = 24603, Gira = true, Hundir = 0.03f,
                Vel = 15, Masa = 1.5f };
            Kaginawa = new Arma { Clave = "Kaginawa", Nombre = "kaginawa",
                Prefab = "kaginawa_con_cuerda", PrefabVuelo = "kaginawa_vuelo",
                Indice = 24604, Gira = true, Hundir = 0.03f,
                Vel = 15, Masa = 1.5f };
            // Loading, registration and shop placement all follow this order.
            Armas = new[] { Hacha, Arpon, Mikhtaf, Kaginawa };

            // mano, tienda y gancho de cada arma
            Configurar(Hacha,  "",         "axe",
                0.6f, -0.1f, 0f, new Vector3(90f, 0f, -70f),
                "island 17 M (Mount Malefic)", "island 17 M (mount malefic) scenery",
                -412.218f, 4.266f, 281.102f, new Vector3(25f, 90f, 0f), 300,
                new Vector3(0.1f, 0f, -0.1f), new Vector3(90f, 0f, 0f));
            // The prefix string becomes part of each section name: the axe uses the bare "Hand",
            // "Shop" and "Hook" sections and the others get "Mikhtaf Hand", "Harpoon Shop" and so
            // on, keeping the keys unique.
            Configurar(Mikhtaf, "Mikhtaf ",  "mikhtaf",
                0.5f, -0.2f, 0.2f, new Vector3(0f, 0f, 165f),
                "island 1 A Gold Rock", "island 1 A (gold rock) scenery",
                1544.214f, 7.6f, -375.61f, new Vector3(90f, 0f, 0f), 250,
                new Vector3(0f, -0.17f, -0.1f), Vector3.zero);
            Configurar(Kaginawa, "Kaginawa ", "kaginawa",
                0.5f,-0.2f, 0.2f, new Vector3(0f, 0f, 165f),
                "island 9 E Dragon Cliffs", "island 9 E (dragon cliffs) scenery",
                -66.2f, 4.45f , -547.221f,new Vector3(-25f, 0f, 0f), 250,
                new Vector3(0f, -0.17f, -0.12f), Vector3.zero);
            Configurar(Arpon,  "Harpoon ",   "harpoon",
                0.7f, 0.1f, 0.25f, Vector3.zero,
                "island 15 M (Fort)", "island 15 M (Fort) scenery",
                -125.202f, 3.025f, 32.083f, new Vector3(99f, 0f, 36f), 450,
                new Vector3(0f, -0.2f, -0.1f), new Vector3(-90f, 0f, 0f));

            // Both colour settings go through Fijo, so their values always come from here rather
            // than from the file.
            Brillo      = Fijo("Colors", "Brightness", 1f,
                "Multiplies the colors (1 = as in Blender)");
            SinReflejos = Fijo("Colors", "NoShine", true,
                "Removes the grey shine of the sky");
            // Any change re-applies the stored colours to every recorded material of every weapon,
            // not only to the one being edited.
            Brillo.SettingChanged      += delegate { AplicarColores(); };
            SinReflejos.SettingChanged += delegate { AplicarColores(); };

            // donde se ve el arma en la mano: derecha/izquierda, arriba/abajo y delante/detras
            ManoX      = Config.Bind("Hand position", "Left / right", 0f,
                new ConfigDescription("Moves the tool in your hand to the left (-) or right (+), in metres",
                    new AcceptableValueRange<float>(-1f, 1f)));
            // These three are plain bindings, so values the user saves in the file persist, unlike
            // the Fijo entries; AcceptableValueRange keeps them within −1 to 1.
            ManoY      = Config.Bind("Hand position", "Down / up", 0f,
                new ConfigDescription("Moves the tool in your hand down (-) or up (+), in metres",
                    new AcceptableValueRange<float>(-1f, 1f)));
            ManoZ      = Config.Bind("Hand position", "Closer / farther", 0f,
                new ConfigDescription("Moves the tool in your hand closer to you (-) or farther away (+), in metres",
                    new AcceptableValueRange<float>(-1f, 1f)));

            // como apuntas y como se ve a donde vas
            ModoVuelo = Fijo("Aiming", "Flight mode", "Charged",
                "Classic, Aimed flight or Charged (testing)");
            // A plain binding that defaults to off; ConMira treats a missing entry as on.
            PuntoMira = Config.Bind("Aiming", "Crosshair", false,
                "Shows a small crosshair while holding a throwing item: white, or green when a throw would hook something");
            // Fixed to off through Fijo; Asistir returns nothing while it is false.
            AyudaApuntar = Fijo("Aiming", "Aim assist", false,
                "If you miss by a little, the throw still hooks a loose item close to the centre of your view (the crosshair turns green when it will)");
            // DibujarTrayectoria compares these exact strings; the list restriction keeps the
            // setting to one of them.
            ModoTrayectoria = Config.Bind("Aiming", "Trajectory", "Arc",
                new ConfigDescription("While you charge a throw: Arc = the whole flight and a circle where it lands; Landing spot = only a small circle where it lands; Off = throw by eye. Green when it will hook something",
                    new AcceptableValueList<string>("Arc", "Landing spot", "Off")));

            // tecla para localizar: escribe en el log lo que miras (None = apagado)
            teclaLocalizar = Config.Bind("Shop", "Locate key", KeyCode.None,
                "Logs the scene, root, object and point you look at, relative to the root (for placing shops)");

            // la pesca del arpon al caer al mar (en %)
            ProbPesca = Fijo("Harpoon Fishing", "Chance", 3f,
                "Chance (%) of spearing a fish when the harpoon falls into the sea");

            Config.Save();   // que aparezcan todos, tambien los que no se han probado
            // Must run before the directory code, because Insertar skips any weapon whose Objeto
            // was not loaded.
            CargarPaquete();
            // The directory patch inserts the weapons before any directory's Start runs; the drop
            // patch takes over the drop button in charged mode.
            Harmony harmony = new Harmony(ID);
            harmony.CreateClassProcessor(typeof(ParcheDirectorio)).Patch();
            harmony.CreateClassProcessor(typeof(ParcheLanzar)).Patch();
            // When the directory already exists, its Start has already run, so the prefix patch
            // will not fire for it and the weapons are inserted by hand.
            if (PrefabsDirectory.instance != null)
            {
                Insertar(PrefabsDirectory.instance);
                // el directorio ya ejecuto su Start antes de que hubiera algo que cargar:
                // se repite el llenado de la lista de objetos
                AccessTools.Method(typeof(PrefabsDirectory), "PopulateShipItems").Invoke(PrefabsDirectory.instance, null);
            }
            // Each time a scene loads, every loaded weapon whose shop scene has that name gets a
            // coroutine that places its spawner; weapons whose prefabs failed to load are skipped.
            SceneManager.sceneLoaded += delegate(Scene e, LoadSceneMode m)
            {
                // al cargar la escena de una tienda se pone el arma a la venta
                foreach (Arma a in Armas)
                    if (a.Objeto != null && e.name == a.TiendaEscena.Value)
                        StartCoroutine(PonerEnTienda(a));
            };
            // Runs in the background until the directory registration has happened.
            StartCoroutine(RegistrarColgado());

            Logger.LogInfo("PELLANIA Throwing Hooks cargado");
        }

        // el valor del archivo se ignora: queda el del código
        ConfigEntry<T> Fijo<T>(string apartado, string clave, T valor, string texto)
        {
            // Bind picks up any value already in the file; the next line overwrites it with the
            // code's value.
            ConfigEntry<T> c = Config.Bind(apartado, clave, valor, texto);
            c.Value = valor;
            // Removing the definition keeps the entry out of the saved file while the returned
            // entry object still holds its value and raises SettingChanged.
            Config.Remove(c.Definition);
            return c;
        }

        // la configuracion de cada arma
        void Configurar(Arma a, string pre, string cosa,
            float dist, float alto, float lado, Vector3 giro,
            string escena, string raiz, float x, float y, float z, Vector3 tienda, int precio,
            Vector3 colg, Vector3 colgGiro)
        {
            // Every setting goes through Fijo, so the arguments passed in Awake are the values
            // that always apply.
            a.ManoDistancia  = Fijo(pre + "Hand", "Distance", dist, "Distance from the camera when held");
            a.ManoAltura     = Fijo(pre + "Hand", "Height", alto, "Height when held");
            a.ManoLado       = Fijo(pre + "Hand", "Side", lado, "Moves it to the right (+) or left (-) when held");
            a.GiroX          = Fijo(pre + "Hand", "RotX", giro.x, "Rotation X when held");
            a.GiroY          = Fijo(pre + "Hand", "RotY", giro.y, "Rotation Y when held");
            a.GiroZ          = Fijo(pre + "Hand", "RotZ", giro.z, "Rotation Z when held");
            // The packed tienda vector is read as x = rotation, y = tilt, z = roll, and
            // PonerEnTienda builds Euler(tilt, rotation, roll); the axe's (25, 90, 0) becomes
            // Euler(90, 25, 0).
            a.TiendaEscena   = Fijo(pre + "Shop", "Scene", escena, "Island scene of the " + cosa + " shop");
            a.TiendaRaiz     = Fijo(pre + "Shop", "Root", raiz, "Island root object");
            a.TiendaX        = Fijo(pre + "Shop", "PosX", x, "Shop position X");
            a.TiendaY        = Fijo(pre + "Shop", "PosY", y, "Shop position Y");
            a.TiendaZ        = Fijo(pre + "Shop", "PosZ", z, "Shop position Z");
            a.TiendaGiro     = Fijo(pre + "Shop", "Rotation", tienda.x, "Shop rotation");
            a.TiendaInclinacion = Fijo(pre + "Shop", "Tilt", tienda.y, "Shop tilt (90 = lying)");
            a.TiendaVuelta      = Fijo(pre + "Shop", "Roll", tienda.z, "Shop roll (turns it over its own length)");
            a.Precio         = Fijo(pre + "Shop", "Price", precio, "Price");
            // Changing the scene or root moves the spawner at once through CambiarTienda.
            a.TiendaEscena.SettingChanged += delegate { CambiarTienda(a); };
            a.TiendaRaiz.SettingChanged   += delegate { CambiarTienda(a); };
            // These offsets are sent to the hanging plugin once, in RegistrarColgado.
            a.ColgX    = Fijo(pre + "Hook", "PosX",  colg.x, "Offset X when hanging on a hook (HooksHangMore)");
            a.ColgY    = Fijo(pre + "Hook", "PosY",  colg.y, "Offset Y when hanging on a hook");
            a.ColgZ    = Fijo(pre + "Hook", "PosZ",  colg.z, "Offset Z when hanging on a hook");
            a.ColgRotX = Fijo(pre + "Hook", "RotX", colgGiro.x, "Rotation X when hanging on a hook");
            a.ColgRotY = Fijo(pre + "Hook", "RotY", colgGiro.y, "Rotation Y when hanging on a hook");
            a.ColgRotZ = Fijo(pre + "Hook", "RotZ", colgGiro.z, "Rotation Z when hanging on a hook");

        }

        // lee los prefabs del paquete (el de lo que llevas en la mano y el de lo que vuela)
        void CargarPaquete()
        {
            // The bundle must sit beside the plugin's DLL under this exact file name; without it
            // no weapon gets an Objeto and nothing is registered or sold.
            string ruta = System.IO.Path.Combine(
                System.IO.Path.GetDirectoryName(Info.Location), "garfio_bundle");
            if (!System.IO.File.Exists(ruta)) { Logger.LogError("No encuentro garfio_bundle en " + ruta); return; }
            // The bundle is not unloaded here, so the loaded prefabs and their assets stay
            // available.
            AssetBundle bundle = AssetBundle.LoadFromFile(ruta);
            if (bundle == null) { Logger.LogError("No he podido abrir garfio_bundle"); return; }

            // Both prefabs of a weapon must be present; if either is missing the weapon is skipped
            // and stays unregistered and unsold.
            foreach (Arma a in Armas)
            {
                GameObject coger = bundle.LoadAsset<GameObject>(a.Prefab);
                GameObject volar = bundle.LoadAsset<GameObject>(a.PrefabVuelo);
                if (coger == null || volar == null) { Logger.LogError("Faltan prefabs de " + a.Clave + " en garfio_bundle"); continue; }

                // el proyecto del juego esta en espacio lineal: se corrigen los colores
                AjustarColores(coger);
                // Materials shared between the two prefabs were already recorded by the first
                // call, so the second call does not convert them twice.
                AjustarColores(volar);

                ShipItem item;
                // The component type is chosen by comparing descriptor references; anything that
                // is not the axe, harpoon or mikhtaf gets the kaginawa component.
                if (a == Hacha)          item = coger.AddComponent<HachaItem>();
                else if (a == Arpon)     item = coger.AddComponent<ArponItem>();
                else if (a == Mikhtaf)   item = coger.AddComponent<MikhtafItem>();
                else                     item = coger.AddComponent<KaginawaItem>();
                // Item fields are copied once from the settings at load time.
                item.holdDistance      = a.ManoDistancia.Value;
                item.holdHeight        = a.ManoAltura.Value;
                item.furniturePlaceHeight = 0.04f;
                item.mass              = a.Masa;
                item.value             = a.Precio.Value;
                item.name              = a.Nombre;
                item.category          = TransactionCategory.Treasure;
                item.inventoryScale    = 1f;
                // Floater height and buoyancy scale with FondoAgua: the axe gets 2 × 1.6 = 3.2 and
                // the harpoon 3 × 1.6 = 4.8.
                item.floaterHeight     = FondoAgua;
                item.buoyancy          = a.Masa * FondoAgua;
                item.allowPlacingItems = true;

                // The save index equals the directory slot, so a saved weapon is found again
                // through the same index.
                coger.AddComponent<SaveablePrefab>().prefabIndex = a.Indice;
                a.Objeto = coger;
                a.Vuelo  = volar;
                // Must come after Vuelo is set, because the geometry is read from the flight
                // prefab.
                BuscarGeometria(a);
            }
        }

        // pasa los colores del prefab de lineal a gamma, guarda el color de cada material
        // para el multiplicador del brillo y aplica brillo y reflejos
        void AjustarColores(GameObject go)
        {
            // Walks the shared materials of every renderer under the prefab, so the change applies
            // to every instance that uses them.
            foreach (Renderer r in go.GetComponentsInChildren<Renderer>())
            {
                foreach (Material m in r.sharedMaterials)
                {
                    // Materials without a _Color property are skipped, and so are materials
                    // already recorded, which keeps the gamma conversion to one pass.
                    if (m == null || !m.HasProperty("_Color") || coloresOriginales.ContainsKey(m)) continue;
                    Color c = m.color;
                    // Only RGB is converted and alpha is kept; a linear 0.5, for example, is
                    // stored as about 0.735.
                    coloresOriginales[m] = new Color(
                        Mathf.LinearToGammaSpace(c.r), Mathf.LinearToGammaSpace(c.g), Mathf.LinearToGammaSpace(c.b), c.a);
                    Log.LogDebug("COLOR: " + m.name + " pasa de " + c + " a " + coloresOriginales[m]);
                }
            }
            // Applies brightness and shine right away so the prefab is ready before anything is
            // spawned from it.
            AplicarColores();
        }

        // color guardado * brillo, y los reflejos fuera si no se quieren
        public static void AplicarColores()
        {
            // Each pass starts from the stored base colour, so repeated changes never compound: a
            // 0.6 channel becomes 0.9 at brightness 1.5 and is clamped to 1 at brightness 2.
            foreach (KeyValuePair<Material, Color> par in coloresOriginales)
            {
                Material m = par.Key;
                // Destroyed materials compare equal to null and are skipped rather than touched.
                if (m == null) continue;
                Color c = par.Value;
                float f = Brillo.Value;
                m.color = new Color(Mathf.Clamp01(c.r * f), Mathf.Clamp01(c.g * f), Mathf.Clamp01(c.b * f), c.a);
                bool off = SinReflejos.Value;
                if (off && m.HasProperty("_Metallic"))          m.SetFloat("_Metallic", 0f);
                if (off && m.HasProperty("_Glossiness"))        m.SetFloat("_Glossiness", 0f);
                // Both the float toggles and the matching shader keywords are set, so the material
                // values and the shader variant agree.
                if (m.HasProperty("_SpecularHighlights"))       m.SetFloat("_SpecularHighlights", off ? 0f : 1f);
                if (m.HasProperty("_GlossyReflections"))        m.SetFloat("_GlossyReflections", off ? 0f : 1f);
                if (off) { m.EnableKeyword("_SPECULARHIGHLIGHTS_OFF"); m.EnableKeyword("_GLOSSYREFLECTIONS_OFF"); }
                else     { m.DisableKeyword("_SPECULARHIGHLIGHTS_OFF"); m.DisableKeyword("_GLOSSYREFLECTIONS_OFF"); }
            }
        }

        // lee la geometria del prefab de vuelo y calcula la argolla (donde va la cuerda),
        // el filo, la direccion del mango y la de la hoja
        void BuscarGeometria(Arma a)
        {
            // Every result (ring, edge or tip, handle direction, blade direction) is in the flight
            // prefab's root space, and the flight, hooking and rope code all position the copy
            // from these points.
            GameObject obj = a.Vuelo;
            List<Vector3> puntos = new List<Vector3>();
            // vertices de todas las mallas, en el espacio del prefab
            foreach (MeshFilter mf in obj.GetComponentsInChildren<MeshFilter>())
            {
                if (mf.sharedMesh == null) continue;
                // Meshes without CPU-readable vertices are skipped with a warning; if every mesh
                // is skipped, the defaults stay.
                if (!mf.sharedMesh.isReadable) { Logger.LogWarning("El modelo " + a.PrefabVuelo + " no tiene Read/Write activado en Unity"); continue; }
                // Converts mesh vertices from each child's space into the prefab root's space.
                Matrix4x4 pasar = obj.transform.worldToLocalMatrix * mf.transform.localToWorldMatrix;
                foreach (Vector3 v in mf.sharedMesh.vertices) puntos.Add(pasar.MultiplyPoint3x4(v));
            }
            // With no vertices the descriptor keeps whatever values it already had.
            if (puntos.Count == 0) { Logger.LogWarning("No puedo leer la forma de " + a.Clave + ": uso valores por defecto"); return; }

            Bounds bb = new Bounds(puntos[0], Vector3.zero);
            foreach (Vector3 v in puntos) bb.Encapsulate(v);
            // el eje del asta: el lado mas largo
            int eje = bb.size.x >= bb.size.y && bb.size.x >= bb.size.z ? 0 : (bb.size.y >= bb.size.z ? 1 : 2);
            float izquierda = bb.min[eje];
            float derecha = bb.max[eje];
            // puntos de los extremos en un 6 % del largo y de los lados en un 25 %
            float extremo = (derecha - izquierda) * 0.06f;
            float centro = (derecha - izquierda) * 0.25f;
            List<Vector3> izqExtremo = new List<Vector3>(), derCentro = new List<Vector3>();
            List<Vector3> derExtremo = new List<Vector3>(), izqCentro = new List<Vector3>();
            foreach (Vector3 v in puntos)
            {
                if (v[eje] <= izquierda + extremo) izqExtremo.Add(v);
                if (v[eje] >= derecha - centro) derCentro.Add(v);
                if (v[eje] >= derecha - extremo) derExtremo.Add(v);
                if (v[eje] <= izquierda + centro) izqCentro.Add(v);
            }
            // la argolla esta en el extremo mas estrecho
            bool argollaIzq = a.Gira ? Ancho(izqExtremo) < Ancho(derExtremo)
                                     : Ancho(izqCentro) < Ancho(derCentro);
            // Spinning weapons compare the thin 6 % end slices, while the harpoon compares the 25
            // % quarters; the narrower side becomes the handle end and the opposite quarter is
            // used for the point.
            List<Vector3> extremoMango = argollaIzq ? izqExtremo : derExtremo;
            List<Vector3> extremoPunta = argollaIzq ? derCentro : izqCentro;
            if (a.Gira)
            {
                // The ring is the centroid of the narrow end slice.
                a.ArgollaLocal = Media(extremoMango);
            }
            else
            {
                // plano: la argolla = los puntos a menos de 4 cm del final del eje
                List<Vector3> del = new List<Vector3>();
                foreach (Vector3 v in puntos)
                    if (argollaIzq ? v[eje] <= izquierda + 0.04f : v[eje] >= derecha - 0.04f) del.Add(v);
                // A fixed 4 cm, whatever the harpoon's length.
                a.ArgollaLocal = Media(del);
            }
            Vector3 centroPunta = Media(extremoPunta);
            // The handle direction runs from the ring to the centroid of the far quarter.
            a.MangoDir = (centroPunta - a.ArgollaLocal).normalized;
            // la cara de la hoja: donde mas se separa de la recta argolla-centro
            float mejor = -1; Vector3 filo = Vector3.zero;
            // The vertex sticking out furthest sideways from the handle line gives the edge and
            // the blade direction; starting at −1 lets the first vertex win even when it lies on
            // the line.
            foreach (Vector3 v in extremoPunta)
            {
                Vector3 d = v - a.ArgollaLocal;
                Vector3 alto = d - Vector3.Project(d, a.MangoDir);
                if (alto.sqrMagnitude > mejor) { mejor = alto.sqrMagnitude; filo = v; a.HojaDir = alto.normalized; }
            }
            if (a.Gira)
            {
                // For spinning weapons the contact point is that sideways-most vertex.
                a.FiloLocal = filo;
            }
            else
            {
                // en el plano: el filo es lo mas lejos en la dirección del mango
                float lejos = float.MinValue;
                // For the harpoon the contact point is the vertex that reaches furthest along the
                // handle direction, so it lands point first.
                foreach (Vector3 v in extremoPunta)
                {
                    float cuerpo = Vector3.Dot(v - a.ArgollaLocal, a.MangoDir);
                    if (cuerpo > lejos) { lejos = cuerpo; a.FiloLocal = v; }
                }
            }
            Log.LogDebug(a.Clave + ": argolla " + a.ArgollaLocal.ToString("F3") + ", filo/punta " + a.FiloLocal.ToString("F3")
                + ", mango hacia " + a.MangoDir.ToString("F2") + ", hoja/pua hacia " + a.HojaDir.ToString("F2"));
        }

        // tamaño de un grupo de puntos (para saber cuál extremo es el mas estrecho)
        static float Ancho(List<Vector3> ps)
        {
            // An empty slice returns the maximum, so it never counts as the narrower end; the
            // value is a squared diagonal and is only ever compared.
            if (ps.Count == 0) return float.MaxValue;
            Bounds b = new Bounds(ps[0], Vector3.zero);
            foreach (Vector3 v in ps) b.Encapsulate(v);
            return b.size.sqrMagnitude;
        }

        // media de un grupo de puntos
        static Vector3 Media(List<Vector3> ps)
        {
            // An empty list gives the zero vector instead of a division by zero.
            Vector3 s = Vector3.zero;
            foreach (Vector3 v in ps) s += v;
            return ps.Count > 0 ? s / ps.Count : Vector3.zero;
        }

        // giro del arma clavada en la direccion dir
        static Quaternion GiroClavada(Arma a, Vector3 dir)
        {
            // si la dirección va casi de arriba abajo, no se puede usar el "arriba" como
            // referencia; se usa otra para esos casos
            Vector3 arriba = Vector3.up;
            // Above 0.95 the flight direction is within about 18° of vertical, where LookRotation
            // with an up hint would be nearly degenerate, so forward is used as the hint.
            if (Mathf.Abs(Vector3.Dot(dir.normalized, arriba)) > 0.95f) arriba = Vector3.forward;
            // The inverse factor maps the weapon's own frame (blade forward, handle up) onto the
            // identity, and the first factor then turns that frame to face dir, so the blade
            // leads.
            if (a.Gira)
            {
                // la hoja mira hacia la dirección del vuelo
                return Quaternion.LookRotation(dir, arriba) * Quaternion.Inverse(Quaternion.LookRotation(a.HojaDir, a.MangoDir));
            }
            else
            {
                // el plano: el mango mira hacia la dirección de vuelo (la pua al frente)
                Vector3 otroEje = Vector3.Cross(a.MangoDir, a.HojaDir);  // perpendicular al mango y a la hoja
                // Parallel handle and blade directions give a zero cross product, which would
                // break LookRotation; world up stands in.
                if (otroEje.sqrMagnitude < 0.0001f) otroEje = Vector3.up;
                // For the harpoon the handle axis itself is turned to face dir.
                return Quaternion.LookRotation(dir, arriba) * Quaternion.Inverse(Quaternion.LookRotation(a.MangoDir, otroEje.normalized));
            }
        }

        // registra en HooksHangMore (si esta instalado) la posicion y el giro de cada arma
        // al colgarla de un gancho
        IEnumerator RegistrarColgado()
        {
            // hay que esperar a que el arma este en el directorio de prefabs
            while (PrefabsDirectory.instance == null || !Hacha.Registrado)
            {
                // Polls once a second and waits only on the axe, whose registration shows that the
                // directory insert has taken place.
                yield return new WaitForSeconds(1f);
            }
            try
            {
                // Both types are looked up by full name across all loaded assemblies; the first
                // match of each is kept.
                Type tipoPlugin = null;
                foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
                {
                    if (tipoPlugin == null) tipoPlugin = a.GetType("HooksHangMore.HHM_Plugin");
                    if (TipoAttachable == null) TipoAttachable = a.GetType("HooksHangMore.AttachableItem");
                }
                // When the hanging plugin is not loaded, nothing is registered and the offsets are
                // never used.
                if (tipoPlugin == null) { Log.LogInfo("COLGAR: HooksHangMore no esta instalado"); yield break; }
                // The offset properties are kept in the static fields for use elsewhere; they stay
                // null when the attachable type is missing.
                if (TipoAttachable != null)
                {
                    PropPosColgado = TipoAttachable.GetProperty("PositionOffset", BindingFlags.Public | BindingFlags.Instance);
                    PropGiroColgado = TipoAttachable.GetProperty("RotationOffset", BindingFlags.Public | BindingFlags.Instance);
                }
                // A public static method taking the item name, a position offset and a rotation
                // offset.
                MethodInfo m = tipoPlugin.GetMethod("AddAttachedOffset", BindingFlags.Public | BindingFlags.Static);
                if (m == null) { Log.LogWarning("COLGAR: esta version de HooksHangMore no tiene AddAttachedOffset"); yield break; }
                foreach (Arma a in Armas)
                {
                    // Weapons that failed to register are not sent; each entry is keyed by Nombre,
                    // the same string given to the item's name at load.
                    if (!a.Registrado) continue;
                    object r = m.Invoke(null, new object[] { a.Nombre,
                        new Vector3(a.ColgX.Value, a.ColgY.Value, a.ColgZ.Value),
                        new Vector3(a.ColgRotX.Value, a.ColgRotY.Value, a.ColgRotZ.Value) });
                    Log.LogDebug("COLGAR: AddAttachedOffset('" + a.Nombre + "') -> " + r);
                }
            }
            catch (Exception e) { Log.LogWarning("COLGAR: no se pudo registrar: " + e.Message); }
        }

        // en el modo "Charged" copia la carga del lanzamiento del juego a la barra de la mira
        void CargaConTeclaDelJuego()
        {
            // Only in charged mode, with a hook tool actually held and nothing thrown; otherwise
            // the bar is left as it is.
            if (!CargaLanzamiento() || EnMano == null || EnMano.held == null || fase != Fase.Nada)
                return;
            // Looked up once; if the game lacks the field, the bar never follows the game's
            // charge.
            if (campoFuerza == null)
                campoFuerza = typeof(GoPointer).GetField("currentThrowPower", BindingFlags.Instance | BindingFlags.NonPublic);
            if (campoFuerza == null)
                return;
            // Read from the pointer that is holding the item.
            float f = (float)campoFuerza.GetValue(EnMano.held);
            // At 0.01 or below the charge counts as released; the bar is cleared only on the first
            // such frame, leaving −1 so the arc preview also hides.
            if (f <= 0.01f)
            {
                if (cargaJuego) { cargaJuego = false; if (CargaMira >= 0f)  { CargaMira = -1f; } }
                return;
            }
            cargaJuego = true;
            // Clamped because the bar and the speed lerp expect 0 to 1; a power of 1.3 shows as a
            // full bar.
            CargaMira = Mathf.Clamp01(f);
        }
        // mete las armas en la lista de prefabs del directorio
        static void Insertar(PrefabsDirectory dir)
        {
            // A weapon already registered or never loaded is skipped, so this can run from both
            // the Start prefix and Awake without doubling up.
            foreach (Arma a in Armas)
            {
                if (a.Objeto == null || a.Registrado) continue;
                // A slot that holds a different object is left alone and the weapon stays
                // unregistered.
                if (a.Indice < dir.directory.Length && dir.directory[a.Indice] != null && dir.directory[a.Indice] != a.Objeto)
                { Log.LogError("La posicion " + a.Indice + " ya esta ocupada por otro objeto: no registro " + a.Clave); continue; }
                // A directory too short for the index is replaced by a copy of length Indice + 1,
                // keeping the old entries at their positions.
                if (a.Indice >= dir.directory.Length)
                { GameObject[] nuevo = new GameObject[a.Indice + 1]; dir.directory.CopyTo(nuevo, 0); dir.directory = nuevo; }
                dir.directory[a.Indice] = a.Objeto;
                // This flag also gates the shop coroutine and the hanging registration.
                a.Registrado = true;
                Log.LogDebug(a.Clave + " registrado en la posicion " + a.Indice);
            }
        }

        void CambiarTienda(Arma a)
        {
            // Destroy only takes effect at the end of the frame, so the old spawner is renamed and
            // unparented first; otherwise PonerEnTienda would still find it by name under the root
            // and give up.
            if (a.Puesto != null) { a.Puesto.name = "viejo"; a.Puesto.transform.SetParent(null); Destroy(a.Puesto); }
            a.Puesto = null;
            // If the shop scene is not loaded now, the sceneLoaded handler will place the spawner
            // when it is.
            if (a.Objeto != null && SceneManager.GetSceneByName(a.TiendaEscena.Value).isLoaded)
                StartCoroutine(PonerEnTienda(a));
        }

        IEnumerator PonerEnTienda(Arma a)
        {
            // el spawner mira el PrefabsDirectory en su Start: sin el registro no se ve nada
            while (!a.Registrado) yield return new WaitForSeconds(1f);
            // Tries up to 30 times, one second apart, because the root object may appear after the
            // scene reports as loaded.
            GameObject raiz = null;
            for (int i = 0; i < 30 && raiz == null; i++)
            {
                Scene s = SceneManager.GetSceneByName(a.TiendaEscena.Value);
                if (s.isLoaded) foreach (GameObject g in s.GetRootGameObjects()) if (g.name == a.TiendaRaiz.Value) { raiz = g; break; }
                if (raiz == null) yield return new WaitForSeconds(1f);
            }
            // After about 30 s without the root, the weapon is not sold in that scene.
            if (raiz == null) { Log.LogError("TIENDA: no encuentro " + a.TiendaRaiz.Value); yield break; }
            string nombre = a.Prefab + " spawner";
            // An existing spawner with the same name under the root means the weapon is already
            // for sale, so no second one is made.
            if (raiz.transform.Find(nombre) != null) yield break;
            a.Puesto = new GameObject(nombre);
            a.Puesto.transform.parent = raiz.transform;
            // Position and rotation are in the root's local space, the same space Localizar logs;
            // Update keeps re-applying them from the settings.
            a.Puesto.transform.localPosition = new Vector3(a.TiendaX.Value, a.TiendaY.Value, a.TiendaZ.Value);
            a.Puesto.transform.localRotation = Quaternion.Euler(a.TiendaInclinacion.Value, a.TiendaGiro.Value, a.TiendaVuelta.Value);
            // The visible mesh is the first mesh found in the held prefab.
            a.Puesto.AddComponent<MeshFilter>().sharedMesh = a.Objeto.GetComponentInChildren<MeshFilter>().sharedMesh;
            a.Puesto.AddComponent<MeshRenderer>();
            // The spawner receives the registered held prefab, which is why the coroutine waits
            // for Registrado.
            a.Puesto.AddComponent<ShopItemSpawner>().itemPrefab = a.Objeto;
            Log.LogDebug("TIENDA: " + a.Clave + " a la venta en " + a.TiendaRaiz.Value);
        }

        // el juego a veces desplaza el mundo entero (origen flotante). Una marca colgada del
        // origen detecta el desplazamiento y las posiciones del vuelo se mueven con el.
        static Transform Mundo
        { get { return FloatingOriginManager.instance != null ? FloatingOriginManager.instance.transform : null; } }

        /// <summary>
        /// An empty object at local zero under the origin transform; its world position changes
        /// only when the origin itself moves.
        /// </summary>
        Transform marcaMundo;
        /// <summary>
        /// The marker's world position at the previous check, used to measure each frame's shift.
        /// </summary>
        Vector3 ultimaMarca;

        /// <summary>
        /// Must run before any flight code in the frame, so every stored world position is already
        /// corrected when it is used.
        /// </summary>
        void VigilarDesplazamiento()
        {
            Transform o = Mundo;
            if (o == null)
                return;
            // When the marker is new or the origin object changed, it is (re)attached and its
            // position recorded; that frame reports no shift.
            if (marcaMundo == null || marcaMundo.parent != o)
            {
                if (marcaMundo == null)
                {
                    marcaMundo = new GameObject("PELLANIA hooks marca").transform;
                }
                marcaMundo.SetParent(o, false);
                marcaMundo.localPosition = Vector3.zero;
                ultimaMarca = marcaMundo.position;
                return;
            }
            // Shifts under 1 m are ignored, as is any shift while nothing is thrown.
            Vector3 mov = marcaMundo.position - ultimaMarca;
            ultimaMarca = marcaMundo.position;
            if (mov.sqrMagnitude < 1f || fase == Fase.Nada)
                return;
            // Every stored world-space flight value moves by the same shift, so a jump of the
            // origin by (−1000, 0, 0) moves the weapon, its path and the preview together instead
            // of leaving them behind.
            posVuelo += mov;
            posVuelta += mov;
            desde += mov;
            hasta += mov;
            caidaPrevista += mov;
            // A copy parented to the origin or to a hooked item is already moved by Unity, so only
            // an unparented copy and its physics body are moved by hand.
            if (copia != null && copia.transform.parent == null)
            {
                copia.transform.position += mov;
                if (fisica != null)
                    fisica.position += mov;
            }
            Log.LogDebug("MUNDO: el juego ha desplazado el mundo " + mov.ToString("F0") + "; el arma va con el");
        }
        void Update()
        {
            // Before anything else, so the distance check and flight below see corrected
            // positions.
            VigilarDesplazamiento();
            // si el arma queda a mas de 70 m, vuelve a la mano
            if (fase != Fase.Nada && copia != null && Camera.main != null && Time.time - tLanzado > 1f
                && Vector3.Distance(Ojos(Camera.main.transform), copia.transform.position) > 70f)
            {
                // The check measures from the chest to the flying copy and skips the first second,
                // so a fast throw at close range is not recalled at once.
                Soltar("el arma ha quedado demasiado lejos (" + Vector3.Distance(Ojos(Camera.main.transform), copia.transform.position).ToString("F0") + " m): vuelve a tu mano");
            }

            // Runs only when a key entry exists and is set to a real key.
            if (teclaLocalizar != null && teclaLocalizar.Value != KeyCode.None &&
                Input.GetKeyDown(teclaLocalizar.Value))
                Localizar();

            // los puestos de las tiendas siguen a la config
            foreach (Arma a in Armas)
            {
                // Spawners follow their settings every frame, so shop edits show up live.
                if (a.Puesto == null) continue;
                a.Puesto.transform.localPosition = new Vector3(a.TiendaX.Value, a.TiendaY.Value, a.TiendaZ.Value);
                a.Puesto.transform.localRotation = Quaternion.Euler(a.TiendaInclinacion.Value, a.TiendaGiro.Value, a.TiendaVuelta.Value);
            }

            // Flight runs before the crosshair, the charge copy and the arc, so they see this
            // frame's phase; the charge is copied before the arc is drawn, so the arc uses this
            // frame's charge.
            if (fase != Fase.Nada)
                ActualizarVuelo();
            RevisarHuecos();
            RevisarPuntoMira();
            CargaConTeclaDelJuego();
            DibujarTrayectoria();
        }

        // la mira se ve con el arma en la mano y sin nada lanzado
        bool ConMira()
        {
            // A missing crosshair setting counts as on; the item must have been reported held
            // within the last 0.25 s and nothing may be thrown.
            return (PuntoMira == null || PuntoMira.Value) && EnMano != null && EnMano.held != null &&
                Time.time - VistoEnMano < 0.25f && fase == Fase.Nada;
        }
        void RevisarPuntoMira()
        {
            if (!ConMira())
            {
                miraVerde = false;
                return;
            }
            // blanca si no se engancha nada, verde si lo hace; se revisa cada 0,1 s
            if (Time.time < proximaMira)
                return;
            // Ten checks per second at most; between checks the previous colour stays.
            proximaMira = Time.time + 0.1f;
            miraVerde = false;
            // Without a camera the crosshair stays white until the next check.
            Camera cam = Camera.main;
            if (cam == null)
                return;
            Transform c = cam.transform;
            // el golpe mas cercano de lo que apuntas (sin contar el arma que llevas)
            int h = Physics.RaycastNonAlloc(c.position, c.forward, golpesMira, Alcance, ~0,
                QueryTriggerInteraction.Ignore);
            // Keeps the nearest hit beyond 1.2 m that is not part of the held item, checking both
            // the item's transform and its separate rigidbody object.
            float menor = float.MaxValue; int idxGolpe = -1;
            for (int k = 0; k < h; k++)
            {
                // Hits within 1.2 m are the player's own surroundings and hands; hits no closer
                // than the current best are skipped.
                if (golpesMira[k].distance < 1.2f || golpesMira[k].distance >= menor) continue;
                if (golpesMira[k].collider.transform.IsChildOf(EnMano.transform)) continue;
                if (EnMano.itemRigidbodyC != null && golpesMira[k].collider.transform.IsChildOf(EnMano.itemRigidbodyC.transform)) continue;
                menor = golpesMira[k].distance; idxGolpe = k;
            }
            // Outside classic mode the colour comes only from simulating the arc, and the straight
            // hit above is not used.
            if (ModoVuelo.Value != "Classic" && EnMano.Datos != null)
            {
                // se simula el arco del lanzamiento: verde si engancha algo antes de tocar otra cosa
                Vector3 arc0 = ModoVuelo.Value == "Aimed flight"
                    ? TiroHasta(Mano(c), DestinoMira(c, EnMano, EnMano.Datos), EnMano.Datos.Vel, Gravedad())
                    : c.forward * Velocidad(EnMano.Datos, CargaMira >= 0f ? CargaMira : 1f) + VelocidadBarco();
                // Green only when the first thing the simulated arc touches is a valid loose item.
                miraVerde = ArcoEngancha(c, EnMano, arc0);
                // In realistic mode with assist on, green also when a lob can be solved to the
                // assisted point at the current charge.
                if (!miraVerde && AyudaApuntar.Value && ModoVuelo.Value == "Realistic")
                {
                    Vector3 p0; ShipItem obj = Asistir(c, EnMano, out p0);
                    Vector3 dirC;
                    miraVerde = obj != null && ResolverTiro(Mano(c), p0, Velocidad(EnMano.Datos, CargaMira >= 0f ? CargaMira : 1f), Gravedad(), out dirC);
                }
                return;
            }
            // el modo clasico no sigue un arco: se mira lo que hay delante
            if (idxGolpe >= 0)
            {
                // In classic mode, green when the first thing straight ahead is a valid item other
                // than the held one.
                ShipItem hit = ItemDe(golpesMira[idxGolpe].collider);
                miraVerde = hit != null && hit != EnMano && Valido(hit) == null;
            }
            // If nothing is straight ahead, green when the aim assist would pick something.
            if (!miraVerde)
            {
                Vector3 pAyuda;
                miraVerde = Asistir(c, EnMano, out pAyuda) != null;
            }
        }

        /// <summary>
        /// Looks for a ShipItem among the collider's parents first, then through an ItemRigidbody
        /// parent for items whose physics body is a separate object; returns null for scenery.
        /// </summary>
        static ShipItem ItemDe(Collider col)
        {
            if (col == null) return null;
            ShipItem s = col.GetComponentInParent<ShipItem>();
            if (s != null) return s;
            ItemRigidbody b = col.GetComponentInParent<ItemRigidbody>();
            return b != null ? b.GetShipItem() : null;
        }

        // ayuda al apuntar: el objeto suelto mas cercano a la linea de la mira (en un
        // cilindro delante de la camara) que se vea sin nada en medio
        ShipItem Asistir(Transform c, GarfioItem propio, out Vector3 punto)
        {
            // The point is zero whenever nothing is chosen.
            punto = Vector3.zero;
            // A missing assist setting counts as on; an explicit false disables the assist
            // entirely.
            if (AyudaApuntar != null && !AyudaApuntar.Value) return null;
            Vector3 o = c.position, dir = c.forward;
            // A 0.7 m capsule along the view from 1.2 m out to the rope length gathers candidate
            // colliders.
            int n = Physics.OverlapCapsuleNonAlloc(o + dir * 1.2f, o + dir * Alcance, 0.7f,
                cercanos, ~0, QueryTriggerInteraction.Ignore);
            ShipItem mejor = null; float mejorDist = float.MaxValue;
            for (int k = 0; k < n; k++)
            {
                Collider col = cercanos[k];
                ShipItem it = ItemDe(col);
                // Items with several colliders are skipped once they are already the best
                // candidate.
                if (it == null || it == propio || it == mejor) continue;
                // no te ayudes con lo que llevas en la mano
                if (propio != null && propio.itemRigidbodyC != null && col.transform.IsChildOf(propio.itemRigidbodyC.transform)) continue;
                Bounds b = col.bounds;
                // The item's centre is projected onto the view line; anything behind the 1.2 m
                // start or beyond reach is dropped.
                float enL = Vector3.Dot(b.center - o, dir);
                if (enL < 1.2f || enL > Alcance) continue;
                Vector3 eje = o + dir * enL;
                Vector3 cp = b.ClosestPoint(eje);
                float alLado = Vector3.Distance(cp, eje);
                // The allowed sideways miss grows with distance: 0.25 + 0.01 × distance, so 0.35 m
                // at 10 m and 0.6 m at 35 m.
                if (alLado > 0.25f + 0.01f * enL) continue;     // demasiado al lado de lo que apuntas
                // Among candidates, the one closest to the view line wins.
                if (alLado >= mejorDist) continue;
                // Items that cannot be pulled, such as shop stock or held or fixed items, are
                // never offered.
                if (Valido(it) != null) continue;
                // solo si el rayo llega a el sin encontrarse antes otra cosa
                if (Visible(o, cp, it, propio)) { mejor = it; mejorDist = alLado; punto = cp; }
            }
            return mejor;
        }

        // si el rayo de o a p llega al objeto sin otra cosa en medio
        static bool Visible(Vector3 o, Vector3 p, ShipItem it, GarfioItem propio)
        {
            // A ray from o toward p, checking whether anything lies between.
            Vector3 d = p - o;
            // Stops 15 cm short of the point so the target's own surface is not counted as a
            // blocker.
            float largo = d.magnitude - 0.15f;
            // Targets closer than about 1.35 m are taken as visible without a cast.
            if (largo <= 1.2f) return true;
            int h = Physics.RaycastNonAlloc(o, d / d.magnitude, vista, largo, ~0, QueryTriggerInteraction.Ignore);
            for (int k = 0; k < h; k++)
            {
                // Hits within 1.2 m are the player's own surroundings and are ignored.
                if (vista[k].distance < 1.2f) continue;
                ShipItem otro = ItemDe(vista[k].collider);
                // Reaching any collider of the target itself counts as a clear view.
                if (otro == it) continue;                        // llego a el
                // The thrower's own item does not block.
                if (otro != null && otro == propio) continue;
                return false;    // otra cosa en medio
            }
            return true;
        }
        // colores de la mira (cruz blanca o verde si engancha, carga en forma de barra debajo)
        static readonly Color colorBlanco = new Color(1f, 1f, 1f, 0.85f);
        /// <summary>
        /// Slightly more opaque than the white, so the hook signal stands out.
        /// </summary>
        static readonly Color colorVerde = new Color(0.35f, 1f, 0.35f, 0.95f);
        /// <summary>
        /// Half-transparent black used behind the cross and the bar.
        /// </summary>
        static readonly Color colorSombra = new Color(0f, 0f, 0f, 0.5f);

        /// <summary>
        /// Draws the cross and, while charging, the charge bar; the colour comes from the last
        /// RevisarPuntoMira check.
        /// </summary>
        void OnGUI()
        {
            // Only repaint events draw, and only while ConMira holds.
            if (Event.current.type != EventType.Repaint || !ConMira())
                return;
            // Pixel scale relative to 1080 lines: 1 at 1080p, 2 at 2160p, and never below 1 on
            // smaller screens.
            float px = Mathf.Max(1f, Screen.height / 1080f);
            // At 1080p each arm is 7 px long with a 3 px centre gap and 2 px thickness.
            float largo = 7f * px;      // cada brazo de la cruz
            float hueco = 3f * px;      // hueco en el centro
            float grosor = Mathf.Round(2f * px);
            float cx = Screen.width / 2f, cy = Screen.height / 2f;
            Color previo = GUI.color;
            // sombra negra detrás, para no perderse con el cielo
            GUI.color = colorSombra;
            // The shadow is drawn first, one pixel down and right, so the coloured cross sits on
            // top.
            Cruz(cx + 1f, cy + 1f, largo, hueco, grosor);
            GUI.color = miraVerde ? colorVerde : colorBlanco;
            Cruz(cx, cy, largo, hueco, grosor);
            // la carga cuando la hay: una barra fina debajo de la cruz (del blanco al verde)
            if (CargaMira >= 0f)
            {
                // The bar is 44 px wide at 1080p; a 0.5 charge fills 22 px, and its colour goes
                // from white to green as the charge grows.
                float f = 44f * px;
                float grosor2 = Mathf.Max(2f, 3f * px);
                // Placed 6 px below the bottom arm of the cross.
                float y = cy + hueco + largo + 6f * px;
                GUI.color = colorSombra;
                GUI.DrawTexture(new Rect(cx - f / 2f, y, f, grosor2), Texture2D.whiteTexture);
                GUI.color = Color.Lerp(colorBlanco, colorVerde, CargaMira);
                GUI.DrawTexture(new Rect(cx - f / 2f, y, f * CargaMira, grosor2), Texture2D.whiteTexture);
            }
            // Restores the previous GUI colour so other OnGUI drawing is not tinted.
            GUI.color = previo;
        }
        /// <summary>
        /// Four rectangles around the centre, leaving a square gap of hueco on each side.
        /// </summary>
        static void Cruz(float cx, float cy, float largo, float hueco, float grosor)
        {
            Texture2D t = Texture2D.whiteTexture;
            float g2 = grosor / 2f;
            GUI.DrawTexture(new Rect(cx - hueco - largo, cy - g2, largo, grosor), t);
            GUI.DrawTexture(new Rect(cx + hueco, cy - g2, largo, grosor), t);
            GUI.DrawTexture(new Rect(cx - g2, cy - hueco - largo, grosor, largo), t);
            GUI.DrawTexture(new Rect(cx - g2, cy + hueco, grosor, largo), t);
        }

        // escribe en el log la escena, la raiz y el punto que miras (para colocar las tiendas)
        void Localizar()
        {
            // Logs where a shop could be placed relative to what the camera looks at.
            Camera cam = Camera.main;
            RaycastHit hit;
            // A 20 m ray from the camera; nothing is logged if it misses.
            if (cam != null && Physics.Raycast(cam.transform.position, cam.transform.forward, out hit, 20f, ~0, QueryTriggerInteraction.Ignore))
            {
                Transform raiz = hit.transform.root;
                // The point is given in the root's local space, which is the space the shop
                // position settings use because the spawner is parented to that root.
                Vector3 enPropia = raiz.InverseTransformPoint(hit.point);
                Log.LogDebug("LOCALIZAR: escena '" + raiz.gameObject.scene.name + "', raiz '" + raiz.name
                    + "', objeto '" + hit.transform.name + "', punto respecto a la raiz ("
                    + enPropia.x.ToString("F3") + ", " + enPropia.y.ToString("F3") + ", " + enPropia.z.ToString("F3") + ")");
            }
        }

        // punto de la mano: delante, abajo y a la derecha de los ojos
        static Vector3 Mano(Transform cam)
        {
            // The offsets are 0.4 m ahead, 0.3 m down and 0.2 m right of Ojos; every throw, rope
            // end and pull is measured from this point.
            return Ojos(cam) + cam.forward * 0.4f - cam.up * 0.3f + cam.right * 0.2f;
        }

        // la altura del pecho segun el collider del jugador; si queda cerca de la camara
        // (a 0,8 m o menos) se usa la camara
        static Vector3 Ojos(Transform cam)
        {
            // Without the character controller the camera position is used.
            CharacterController col = Refs.charController;
            if (col == null)
                return cam.position;
            // The observer mirror's transform, when present, places the capsule instead of the
            // controller's own transform.
            Transform marca = Refs.observerMirror != null ? Refs.observerMirror.transform : col.transform;
            // Near the top of the capsule: 15 cm below its upper end, so a 1.8 m capsule gives
            // 0.75 m above its centre.
            Vector3 pecho = marca.TransformPoint(col.center + Vector3.up * (col.height * 0.5f - 0.15f));
            return Vector3.Distance(pecho, cam.position) > 0.8f ? pecho : cam.position;
        }

        // la linea de la trayectoria y el circulo donde caeria
        LineRenderer NuevaLinea(string nombre, float ancho)
        {
            // Each line is its own object, made once on first use and reused after that.
            GameObject obj = new GameObject(nombre);
            // Kept across scene loads so the preview does not lose its renderers.
            DontDestroyOnLoad(obj);
            LineRenderer l = obj.AddComponent<LineRenderer>();
            // Falls back to a legacy particle shader if the sprite shader is not found.
            Shader s = Shader.Find("Sprites/Default");
            if (s == null) s = Shader.Find("Legacy Shaders/Particles/Alpha Blended");
            l.material = new Material(s);
            l.widthMultiplier = ancho;
            l.useWorldSpace = true;
            l.numCapVertices = 2;
            l.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            l.receiveShadows = false;
            // Starts hidden; DibujarTrayectoria turns it on only while a throw is being charged.
            l.enabled = false;
            return l;
        }

        // dibuja el arco del lanzamiento mientras cargas y el circulo donde cae. Verde
        // cuando engancharia algo.
        LineRenderer linea, circulo;
        /// <summary>
        /// 160 points of 0.03 s each give up to 159 steps, about 4.8 s of flight.
        /// </summary>
        readonly Vector3[] puntosArco = new Vector3[160];
        /// <summary>
        /// 25 points with 24 steps, so the last point lands on the first and the circle closes.
        /// </summary>
        readonly Vector3[] puntosCirculo = new Vector3[25];

        /// <summary>
        /// Steps the charged throw forward with the same start speed and gravity as Volar, casting
        /// between points, until it hooks an item, hits something, reaches the sea or runs out of
        /// points; the last point becomes the landing circle.
        /// </summary>
        void DibujarTrayectoria()
        {
            // A missing trajectory setting counts as "Arc".
            string modo = ModoTrayectoria != null ? ModoTrayectoria.Value : "Arc";
            // Shown only while charging with a tool held and nothing thrown.
            bool ver = modo != "Off" && CargaMira >= 0f && EnMano != null && EnMano.held != null
                && EnMano.Datos != null && fase == Fase.Nada;
            if (!ver)
            {
                if (linea != null) linea.enabled = false;
                if (circulo != null) circulo.enabled = false;
                return;
            }
            // Created lazily, once.
            if (linea == null) linea = NuevaLinea("trayectoria", 0.025f);
            if (circulo == null) circulo = NuevaLinea("caida", 0.03f);
            Camera cam = Camera.main;
            if (cam == null)
                return;
            Transform t = cam.transform;
            Vector3 p = Mano(t);
            Vector3 origen = p;
            // Same start velocity as a charged throw in Lanzar (forward × charged speed plus boat
            // velocity), so the preview matches the real flight.
            Vector3 vel = t.forward * Velocidad(EnMano.Datos, CargaMira) + VelocidadBarco();
            int n = 0;
            puntosArco[n++] = p;
            // One sea height for the whole arc, taken at the previous frame's landing point.
            float mar = AlturaMar(caidaPrevista);
            bool engancha = false;
            bool enMar = false;
            Vector3 normal = Vector3.up;
            for (int i = 0; i < puntosArco.Length - 1; i++)
            {
                // Velocity is updated before position, the same order Volar uses, so the two paths
                // agree step for step.
                vel += Vector3.down * Gravedad() * 0.03f;
                Vector3 sig = p + vel * 0.03f;
                // al final de la cuerda cae recto
                if (Vector3.Distance(origen, sig) >= Alcance)
                {
                    // At the end of the rope, horizontal motion stops and the point drops straight
                    // down, just as Volar does in charged mode.
                    vel.x = 0f;
                    vel.z = 0f;
                    sig = new Vector3(p.x, sig.y, p.z);
                }
                Vector3 paso = sig - p;
                float largoPaso = paso.magnitude;
                if (largoPaso > 0.0001f)
                {
                    Vector3 dir = paso / largoPaso;
                    // A thin 6 cm sphere finds the first solid thing along the step.
                    int h = Physics.SphereCastNonAlloc(p, 0.06f, dir, golpesSim, largoPaso, ~0, QueryTriggerInteraction.Ignore);
                    float menor = float.MaxValue;
                    int idx = -1;
                    for (int k = 0; k < h; k++)
                    {
                        RaycastHit g = golpesSim[k];
                        if (g.collider == null || g.distance >= menor) continue;
                        // A zero distance together with a zero point means the sphere began inside
                        // a collider, and such hits are ignored.
                        if (g.distance == 0f && g.point == Vector3.zero) continue;
                        if (EsJugador(g.collider) || g.collider.transform.IsChildOf(EnMano.transform)) continue;
                        if (EnMano.itemRigidbodyC != null && g.collider.transform.IsChildOf(EnMano.itemRigidbodyC.transform)) continue;
                        menor = g.distance;
                        idx = k;
                    }
                    float dBarco; Vector3 pBarco, nBarco; Transform pieza; string nombre;
                    // Hits on the player's own boat come from its walk collider; when closer, they
                    // replace the ordinary hit.
                    bool barco = GolpeEnMiBarco(p, dir, largoPaso, 0.06f, menor, out dBarco, out pBarco, out nBarco, out pieza, out nombre);
                    if (barco)
                    {
                        menor = dBarco;
                        idx = -1;
                    }
                    // objetos que se enganchan al pasar cerca
                    float hastaGolpe = idx >= 0 || barco ? menor : largoPaso;
                    // A wider 25 cm sweep finds items grabbed in passing, but only up to the solid
                    // hit, so items behind a wall are not counted.
                    int h2 = Physics.SphereCastNonAlloc(p, 0.25f, dir, golpesVuelo, hastaGolpe, ~0, QueryTriggerInteraction.Ignore);
                    for (int k = 0; k < h2; k++)
                    {
                        RaycastHit g = golpesVuelo[k];
                        if (g.collider == null) continue;
                        if (g.distance == 0f && g.point == Vector3.zero) continue;
                        if (EsJugador(g.collider)) continue;
                        ShipItem it = ItemDe(g.collider);
                        if (it != null && it != EnMano && Valido(it) == null)
                        {
                            engancha = true;
                            // The arc ends where the passing item is met.
                            sig = p + dir * g.distance;
                            normal = Vector3.up;
                            break;
                        }
                    }
                    // A passing hook ends the arc in green.
                    if (engancha)
                    {
                        puntosArco[n++] = sig;
                        break;
                    }
                    // A boat hit ends the arc on the deck, with the deck's normal for the circle.
                    if (barco)
                    {
                        sig = pBarco;
                        normal = nBarco;
                        puntosArco[n++] = sig;
                        break;
                    }
                    // A solid hit ends the arc; it is green only when that thing is itself a valid
                    // item.
                    if (idx >= 0)
                    {
                        RaycastHit g = golpesSim[idx];
                        sig = g.point;
                        normal = g.normal;
                        ShipItem it = ItemDe(g.collider);
                        // The held item and items that cannot be pulled stay white.
                        engancha = it != null && it != EnMano && Valido(it) == null;
                        puntosArco[n++] = sig;
                        break;
                    }
                }
                // Reaching the sea clamps the point to the surface and lays the circle flat.
                if (sig.y <= mar)
                {
                    sig.y = mar;
                    enMar = true;
                    puntosArco[n++] = sig;
                    break;
                }
                puntosArco[n++] = sig;
                p = sig;
            }
            // Mikhtaf and kaginawa also hook something within 0.7 m of where they land, so the arc
            // turns green for that too; for the other weapons AlgoCerca returns nothing.
            if (!engancha && n > 0 && AlgoCerca(puntosArco[n - 1], 0.7f, EnMano) != null)
                engancha = true;
            // Green when something will be hooked, white otherwise; the line fades toward its end.
            Color color = engancha ? new Color(0.35f, 1f, 0.35f, 0.9f) : new Color(1f, 1f, 1f, 0.75f);
            linea.startColor = color;
            linea.endColor = new Color(color.r, color.g, color.b, 0.35f);
            linea.positionCount = n;
            linea.SetPositions(puntosArco);
            // The line shows only in Arc mode; the circle shows in both visible modes, larger in
            // Arc mode.
            linea.enabled = modo == "Arc";
            float radio = modo == "Arc" ? 0.7f : 0.25f;
            Vector3 caida = puntosArco[n - 1];
            // Saved for the next frame's sea sample and kept in step with origin shifts.
            caidaPrevista = caida;
            if (enMar)
                normal = Vector3.up;
            // Builds two axes across the surface normal; if the normal is close to world forward,
            // world right is used so the cross product does not vanish.
            Vector3 ejeA = Vector3.Cross(normal, Vector3.forward);
            if (ejeA.sqrMagnitude < 0.01f)
                ejeA = Vector3.Cross(normal, Vector3.right);
            ejeA.Normalize();
            Vector3 ejeB = Vector3.Cross(normal, ejeA);
            for (int i = 0; i < puntosCirculo.Length; i++)
            {
                // Steps of 360° / 24 = 15°; the first and last points meet.
                float ang = i * Mathf.PI * 2f / (puntosCirculo.Length - 1);
                // Lifted 3 cm along the normal so the ring is not hidden inside the surface.
                puntosCirculo[i] = caida + normal * 0.03f + (ejeA * Mathf.Cos(ang) + ejeB * Mathf.Sin(ang)) * radio;
            }
            circulo.startColor = color;
            circulo.endColor = color;
            circulo.positionCount = puntosCirculo.Length;
            circulo.SetPositions(puntosCirculo);
            circulo.enabled = true;
        }

        /// <summary>
        /// True only for the exact value "Charged".
        /// </summary>
        public static bool CargaLanzamiento()
        {
            return ModoVuelo != null && ModoVuelo.Value == "Charged";
        }

        /// <summary>
        /// Same test as Ocupada, exposed as a method for the drop patch.
        /// </summary>
        public bool Volando()
        {
            return fase != Fase.Nada;
        }

        public GarfioItem Lanzadora { get { return lanzadora; } }

        // si el arma (o lo que trae) esta al alcance de la mano
        public bool AMano()
        {
            Camera cam = Camera.main;
            // With no camera, the tool is treated as within reach.
            if (cam == null)
                return true;
            Vector3 ojos = Ojos(cam.transform);
            // While hooked, reach is measured to the item; otherwise to the flying copy, within
            // 3.5 m of the chest.
            if (fase == Fase.Clavada && objetivo != null)
                return Vector3.Distance(ojos, objetivo.transform.position) < 3.5f;
            return copia == null || Vector3.Distance(ojos, copia.transform.position) < 3.5f;
        }

        static float Velocidad(Arma a, float f)
        {
            // The charge maps linearly from 35 % to 115 % of the base speed: the harpoon's 20 m/s
            // gives 7 at zero charge, 15 at half and 23 at full.
            return a.Vel * Mathf.Lerp(0.35f, 1.15f, f);
        }

        public void LanzarConFuerza(GarfioItem hacha, float f)
        {
            // Clears the just-released item so a fresh throw may hook it again.
            recienSoltado = null;
            if (fase != Fase.Nada)
                return;
            // The charge is held only for this one Lanzar call and then reset, so other launches
            // fly at full charge.
            fuerza = Mathf.Clamp01(f);
            Lanzar(hacha);
            fuerza = 1f;
        }

        /// <summary>
        /// The same press throws when idle and ends the current throw otherwise.
        /// </summary>
        public void PulsarUsar(GarfioItem hacha)
        {
            if (fase == Fase.Nada)
            {
                Lanzar(hacha);
                return;
            }
            Soltar("soltado con R");
        }

        /// <summary>
        /// Sets up one throw: classic mode picks a fixed destination and possibly a target at once,
        /// the other modes set an initial velocity for Volar; both then hide the held tool and
        /// spawn the flying copy.
        /// </summary>
        void Lanzar(GarfioItem hacha)
        {
            Camera cam = Camera.main;
            Arma datos = hacha.Datos;
            // Without a camera, weapon data or flight prefab, the press does nothing.
            if (cam == null || datos == null || datos.Vuelo == null)
                return;
            Transform t = cam.transform;
            objetivo = null;
            cuerpo = null;
            pescar = false;
            // Decided per throw, so changing the mode mid-flight does not switch paths.
            clasico = ModoVuelo.Value == "Classic";
            Vector3 destino = Vector3.zero;
            if (clasico)
            {
                // clasico: el arma va en linea a lo primero que toca la mira
                destino = t.position + t.forward * Alcance;
                // Distance of the first solid thing, used later to stop a harpoon from reaching
                // the sea through something closer.
                float distGolpe = float.MaxValue;
                // RaycastAll does not return hits in order, so they are sorted by distance first.
                RaycastHit[] golpes = Physics.RaycastAll(t.position, t.forward, Alcance, ~0, QueryTriggerInteraction.Ignore);
                Array.Sort(golpes, (x, y) => x.distance.CompareTo(y.distance));
                foreach (RaycastHit g in golpes)
                {
                    // Hits within 1.2 m are the player's surroundings.
                    if (g.distance < 1.2f) continue;
                    ShipItem it = Buscar(g.collider);
                    // The held tool's own colliders are skipped.
                    if (it == hacha || g.collider.transform.IsChildOf(hacha.transform)) continue;
                    destino = g.point;
                    distGolpe = g.distance;
                    string motivo = Valido(it);
                    Logger.LogDebug("HACHA: toca '" + g.collider.name + "' a " + g.distance.ToString("F1") + " m" + (motivo != null ? " (" + motivo + ")" : ""));
                    // The first thing that cannot be pulled stops the search; the weapon flies
                    // there and hooks nothing.
                    if (motivo != null) break;
                    objetivo = it;
                    cuerpo = it.itemRigidbodyC.GetComponent<Rigidbody>();
                    // Resting kinematic items are made dynamic before any pull force is applied.
                    Despertar(cuerpo);
                    golpeLocal = it.transform.InverseTransformPoint(g.point);
                    break;
                }
                // Nothing hooked straight ahead, so the assist gets a chance.
                if (objetivo == null)
                {
                    Vector3 pAyuda;
                    ShipItem ayuda = Asistir(t, hacha, out pAyuda);
                    if (ayuda != null)
                    {
                        objetivo = ayuda;
                        cuerpo = ayuda.itemRigidbodyC.GetComponent<Rigidbody>();
                        Despertar(cuerpo);
                        golpeLocal = ayuda.transform.InverseTransformPoint(pAyuda);
                        destino = pAyuda;
                        Logger.LogDebug("HACHA: ayuda al apuntar: '" + ayuda.name + "'");
                    }
                }
                // el arpon que apunta al mar cae al agua y puede pescar
                if (!datos.Gira && objetivo == null && t.forward.y < -0.02f)
                {
                    // Distance along the view to the plane y = 0: a camera at y = 3 looking down
                    // with a forward y of −0.2 reaches it after 15 m.
                    float dMar = (NivelMar - t.position.y) / t.forward.y;
                    // The sea counts only if it is more than 1.5 m away, within the rope, and not
                    // behind a closer hit (with 0.3 m slack).
                    if (dMar > 1.5f && dMar <= Alcance && dMar < distGolpe + 0.3f)
                    {
                        destino = t.position + t.forward * dMar;
                        // A roll from 0 to 100 against the percentage, so the default 3 succeeds
                        // about three times in a hundred.
                        pescar = UnityEngine.Random.value * 100f < ProbPesca.Value;
                        Logger.LogDebug("ARPON: cae al mar a " + dMar.ToString("F1") + " m" + (pescar ? " ... y hay pez!" : " (sin pez)"));
                    }
                }
            }
            arma = datos;
            lanzadora = hacha;
            // The held tool is hidden and the copy is what the player sees fly.
            lanzadora.Esconder(true);
            tLanzado = Time.time;
            copia = Instantiate(datos.Vuelo);
            copia.transform.position = Mano(t);
            // Parented to the origin so origin shifts carry it.
            if (Mundo != null)
                copia.transform.SetParent(Mundo, true);
            // The copy carries no colliders, so it never pushes anything; all contact is found by
            // casts.
            foreach (Collider col in copia.GetComponentsInChildren<Collider>())
                Destroy(col);
            if (clasico)
            {
                arrastrando = false;
                desde = Mano(t);
                hasta = destino;
                tVuelo = 0f;
                // Flight time is distance over speed, at least 0.2 s; a 28 m axe throw at 14 m/s
                // takes 2 s and spins 5 times.
                durVuelo = Mathf.Max(0.2f, Vector3.Distance(desde, hasta) / datos.Vel);
                vueltas = Mathf.Max(1f, Mathf.Round(durVuelo * 2.5f));
                giro = 0f;
                fase = Fase.Volando;
                return;
            }
            // Set at every gravity throw, replacing the field's starting value.
            gravedad = Gravedad();
            posVuelo = Mano(t);
            arrastrando = false;
            if (ModoVuelo.Value == "Aimed flight")
            {
                // A velocity that reaches the aimed point along a parabola at the weapon's speed.
                velVuelo = TiroHasta(posVuelo, DestinoMira(t, hacha, datos), datos.Vel, gravedad);
                Logger.LogDebug(arma.Clave.ToUpper() + ": lanzada en parabola");
            }
            else
            {
                // Adds the boat's velocity, so a throw from a moving ship carries that motion.
                velVuelo = t.forward * Velocidad(datos, fuerza) + VelocidadBarco();
            }
            // In realistic mode the assist replaces the aim with the lower lob toward the chosen
            // item, when one can be solved.
            if (AyudaApuntar.Value && ModoVuelo.Value == "Realistic")
            {
                Vector3 pAyuda, dirAyuda;
                ShipItem ayuda = Asistir(t, hacha, out pAyuda);
                if (ayuda != null && ResolverTiro(posVuelo, pAyuda, Velocidad(datos, fuerza), gravedad, out dirAyuda))
                {
                    velVuelo = dirAyuda * Velocidad(datos, fuerza) + VelocidadBarco();
                    Logger.LogDebug(arma.Clave.ToUpper() + ": ayuda al apuntar, tiro calculado a '" + ayuda.name + "'");
                }
            }
            // Counters restart for the new flight.
            recorrido = 0f;
            tVuelo = 0f;
            giro = 0f;
            fase = Fase.Volando;
            Logger.LogDebug(arma.Clave.ToUpper() + ": lanzada");
        }

        // null si el objeto se puede traer; si no, el motivo
        string Valido(ShipItem item)
        {
            // Null means the item can be pulled; any other value is a reason used only in the
            // logs.
            if (item == null)
                return "no se puede traer";
            // Unsold items belong to a shop.
            if (!item.sold)
                return "es de una tienda";
            // Items held by someone or lacking a physics body are refused.
            if (item.held != null || item.itemRigidbodyC == null)
                return "no se puede mover ahora";
            Rigidbody rb = item.itemRigidbodyC.GetComponent<Rigidbody>();
            // A kinematic body is accepted only if it is merely resting loose; anything else
            // kinematic counts as fixed.
            if (rb == null || (rb.isKinematic && !Dormido(item)))
                return "esta fijo";
            // A ShipItem more than 1 m from its own rigidbody is treated as already carried inside
            // a boat.
            if (Vector3.Distance(item.transform.position, rb.position) > 1f)
                return "ya va dentro de un barco";
            return null;
        }

        // suelto pero quieto (no clavado, ni en caja, ni en el inventario)
        static bool Dormido(ShipItem item)
        {
            ItemRigidbody rb = item.itemRigidbodyC;
            // Loose means not attached, not nailed, not in a box and not in an inventory slot.
            return rb != null && !rb.attached && !item.nailed && rb.GetCurrentBox() == null && rb.GetCurrentInventorySlot() == null;
        }

        static MethodInfo despertarMetodo;    // SetDynamicColTimer es privado: no se llama directo

        static void Despertar(Rigidbody rb)
        {
            // Dynamic bodies need nothing; only kinematic ones are woken.
            if (rb == null || !rb.isKinematic)
                return;
            ItemRigidbody ir = rb.GetComponent<ItemRigidbody>();
            if (ir == null)
                return;
            if (despertarMetodo == null)
                despertarMetodo = typeof(ItemRigidbody).GetMethod("SetDynamicColTimer", BindingFlags.Instance | BindingFlags.NonPublic);
            if (despertarMetodo != null)
                despertarMetodo.Invoke(ir, null);
            rb.isKinematic = false;
            rb.WakeUp();
        }

        /// <summary>
        /// Like ItemDe, but as a last resort scans every ShipItem in the scene for one whose
        /// rigidbody object holds the collider; that scan grows with the number of items and runs
        /// only for classic throws.
        /// </summary>
        ShipItem Buscar(Collider c)
        {
            ShipItem s = c.GetComponentInParent<ShipItem>();
            if (s != null)
                return s;
            ItemRigidbody b = c.GetComponentInParent<ItemRigidbody>();
            if (b != null && b.GetShipItem() != null)
                return b.GetShipItem();
            foreach (ShipItem it in FindObjectsOfType<ShipItem>())
            {
                if (it.itemRigidbodyC == null) continue;
                Transform rt = it.itemRigidbodyC.transform;
                if (c.transform == rt || c.transform.IsChildOf(rt))
                    return it;
            }
            return null;
        }

        void ActualizarVuelo()
        {
            Camera cam = Camera.main;
            // Losing the camera, or the copy outside the hooked phase, ends the throw.
            if (cam == null || (copia == null && fase != Fase.Clavada))
            {
                Soltar("se ha perdido el hacha");
                return;
            }
            // The tool left the player's hand; what was hooked is saved before Soltar clears it,
            // so the coroutine can store the tool and hand the item over.
            if (lanzadora == null || lanzadora.held == null)
            {
                // has soltado el arma de la mano: se guarda y, si traia algo cerca, te lo da
                GarfioItem soltada = lanzadora;
                ShipItem traido = fase == Fase.Clavada ? objetivo : null;
                Soltar("has soltado el hacha (" + (Time.time - tLanzado).ToString("F2") + " s despues de lanzarla, fase " + fase + ")");
                if (soltada != null)
                    StartCoroutine(GuardarYCoger(soltada, traido));
                return;
            }
            Transform t = cam.transform;
            // While fishing only the rope is drawn; EngancharPez moves the phase on.
            if (fase == Fase.Pescando)
            {
                DibujarCuerda(t);
                return;
            }
            // Volar may change the phase; if it is still flying the frame ends here, otherwise the
            // new phase is handled below in the same frame.
            if (fase == Fase.Volando && !clasico)
            {
                Volar(t);
                if (fase == Fase.Volando)
                {
                    DibujarCuerda(t);
                    return;
                }
            }
            // A physics-driven return is moved by FixedUpdate, so only the rope is drawn here.
            if (fase == Fase.Volviendo && fisica != null)
            {
                DibujarCuerda(t);
                return;
            }
            // Every other return is a drag toward the hand and always ends the frame here.
            if (fase == Fase.Volviendo)
            {
                Arrastrar(t);
                if (fase == Fase.Volviendo)
                    DibujarCuerda(t);
                return;
            }
            // Only the classic straight flight reaches this block.
            if (fase == Fase.Volando || fase == Fase.Volviendo)
            {
                // A moving target is followed, so the flight ends on the hook point wherever the
                // item has gone.
                if (fase == Fase.Volando && objetivo != null)
                    hasta = objetivo.transform.TransformPoint(golpeLocal);
                if (fase == Fase.Volviendo)
                    hasta = Mano(t);
                tVuelo += Time.deltaTime;
                // Progress from 0 to 1 over durVuelo.
                float avance = Mathf.Clamp01(tVuelo / durVuelo);
                Vector3 pos = Vector3.Lerp(desde, hasta, avance);
                // A sine bump peaking at 8 % of the distance, so a 20 m throw rises 1.6 m at its
                // midpoint.
                pos += Vector3.up * Mathf.Sin(avance * Mathf.PI) * Vector3.Distance(desde, hasta) * 0.08f;
                Vector3 dir = hasta - desde;
                if (dir.sqrMagnitude < 0.0001f)
                    dir = t.forward;
                Quaternion rot;
                if (arma.Gira)
                {
                    // The spin axis is perpendicular to both the blade and the handle, so the
                    // weapon turns in its own plane.
                    Vector3 ejeGiro = Vector3.Cross(arma.HojaDir, arma.MangoDir).normalized;
                    float angulo;
                    if (fase != Fase.Volando)
                    {
                        giro -= Time.deltaTime * 720f;
                        angulo = giro;
                    }
                    else
                    {
                        // Counts down to zero on impact: with 3 turns the start angle is 1080°.
                        angulo = (1f - avance) * vueltas * 360f;
                    }
                    rot = GiroClavada(arma, dir.normalized) * Quaternion.AngleAxis(angulo, ejeGiro);
                }
                else
                {
                    // The harpoon points along the flight, and backwards on a return.
                    rot = GiroClavada(arma, fase == Fase.Volando ? dir.normalized : -dir.normalized);
                }
                copia.transform.rotation = rot;
                // The copy is placed so its edge sits on the path, pushed Hundir deeper along the
                // flight so it looks embedded.
                copia.transform.position = pos - rot * arma.FiloLocal + dir.normalized * (fase == Fase.Volando ? arma.Hundir : 0f);
                if (avance >= 1f)
                {
                    if (fase == Fase.Volviendo)
                    {
                        Soltar("ha vuelto");
                        return;
                    }
                    // Arrival at a target parents the copy to it and starts the pull, with the
                    // rope as long as the current hand-to-item distance.
                    if (objetivo != null && cuerpo != null)
                    {
                        copia.transform.SetParent(objetivo.transform, true);
                        largo = Vector3.Distance(Mano(t), objetivo.transform.position);
                        inicio = Time.time;
                        fase = Fase.Clavada;
                        Logger.LogDebug(arma.Clave.ToUpper() + ": clavada en '" + objetivo.name + "'");
                    }
                    else if (pescar && SacarPez(copia.transform.TransformPoint(arma.FiloLocal)))
                    {
                        fase = Fase.Pescando;
                    }
                    else
                    {
                        // A miss turns back at 1.5 times slower: 14 m at 14 m/s takes 1.5 s, never
                        // less than 0.3 s.
                        desde = copia.transform.position;
                        tVuelo = 0f;
                        durVuelo = Mathf.Max(0.3f, Vector3.Distance(desde, Mano(t)) / arma.Vel * 1.5f);
                        fase = Fase.Volviendo;
                    }
                }
            }
            // A stuck harpoon is re-aimed every frame while hooked.
            if (fase == Fase.Clavada && !arma.Gira && copia != null && objetivo != null)
                ColocarArponClavado(t);
            DibujarCuerda(t);
        }

        /// <summary>
        /// Overwritten by Gravedad at every gravity throw; this value is only the starting one.
        /// </summary>
        float gravedad = 3.2700002f;         // se toma del juego al lanzar

        static float Gravedad()
        {
            // A fixed 9.81 used by every gravity path and preview.
            return 9.81f;
        }

        static bool EsJugador(Collider col)
        {
            if (col == null)
                return false;
            // Any character controller on the collider or its parents counts as the player.
            if (col is CharacterController || col.GetComponentInParent<CharacterController>() != null)
                return true;
            // A root named with the player-rig prefix also counts as the player.
            Transform raiz = col.transform.root;
            return raiz != null && raiz.name.StartsWith("OVRPlayerController");
        }

        // el punto al que apuntas: lo que ayuda al apuntar, lo primero que toca la mira o
        // el fondo del agua
        Vector3 DestinoMira(Transform c, GarfioItem propio, Arma a)
        {
            // An assisted item's point takes priority over the straight aim.
            Vector3 ayuda;
            if (AyudaApuntar.Value && Asistir(c, propio, out ayuda) != null)
                return ayuda;
            // Nearest hit beyond 1.2 m, skipping the player and the tool's own colliders; with no
            // hit the full rope length is used.
            int n = Physics.RaycastNonAlloc(c.position, c.forward, golpesSim, Alcance, ~0, QueryTriggerInteraction.Ignore);
            float dist = Alcance;
            for (int k = 0; k < n; k++)
            {
                RaycastHit g = golpesSim[k];
                if (g.distance < 1.2f || g.distance >= dist || g.collider == null || EsJugador(g.collider)) continue;
                if (propio != null && (g.collider.transform.IsChildOf(propio.transform)
                    || (propio.itemRigidbodyC != null && g.collider.transform.IsChildOf(propio.itemRigidbodyC.transform)))) continue;
                dist = g.distance;
            }
            // Looking down, the point can also stop at FondoAgua below sea level: a camera at y =
            // 3.4 with forward y = −0.5 reaches y = −1.6 after 10 m.
            if (c.forward.y < -0.01f)
            {
                float alAgua = (-FondoAgua - c.position.y) / c.forward.y;
                if (alAgua > 1.2f && alAgua < dist)
                    dist = alAgua;
            }
            return c.position + c.forward * dist;
        }

        // velocidad para llegar de "de" a "a" en una parabola
        static Vector3 TiroHasta(Vector3 de, Vector3 a, float v, float g)
        {
            // The aim is a straight line from one point to the other.
            Vector3 d = a - de;
            // Flight time is the straight distance over the speed, at least 0.15 s.
            float tiempo = Mathf.Max(0.15f, d.magnitude / v);
            // The upward term cancels the fall over that time: 20 m at 20 m/s gives 1 s and an
            // extra 4.9 m/s of lift.
            return d / tiempo + Vector3.up * (0.5f * g * tiempo);
        }

        // direccion de tiro (la parabola baja) para dar en "a" con velocidad v
        static bool ResolverTiro(Vector3 de, Vector3 a, float v, float g, out Vector3 dir)
        {
            // The direction is zero whenever false is returned.
            dir = Vector3.zero;
            Vector3 d = a - de;
            Vector3 plano = new Vector3(d.x, 0f, d.z);
            float x = plano.magnitude;
            float y = d.y;
            // A target almost straight above or below is aimed at directly.
            if (x < 0.01f)
            {
                dir = d.normalized;
                return true;
            }
            float v2 = v * v;
            // The discriminant of the projectile angle formula; for v = 10, g = 9.81 and a level
            // target 5 m away it is about 7594.
            float raiz = v2 * v2 - g * (g * x * x + 2f * y * v2);
            // A negative value means the speed cannot reach the target.
            if (raiz < 0f)
                return false;
            // The lower of the two angle solutions: the example above gives about 14.7°.
            float angulo = Mathf.Atan((v2 - Mathf.Sqrt(raiz)) / (g * x));
            // Built from the horizontal direction and that elevation, with unit length.
            dir = plano / x * Mathf.Cos(angulo) + Vector3.up * Mathf.Sin(angulo);
            return true;
        }

        // si el arco con velocidad vel engancharia algo
        bool ArcoEngancha(Transform c, GarfioItem propio, Vector3 vel)
        {
            // A coarser simulation than the preview: at most 40 steps of 0.06 s (2.4 s), or until
            // the path reaches the rope length.
            float g = Gravedad();
            Vector3 p = Mano(c);
            float hecho = 0f;
            // Ends early once the path length reaches the rope length.
            for (int i = 0; i < 40 && hecho < Alcance; i++)
            {
                // The position advances with the current velocity and gravity is applied
                // afterwards.
                Vector3 sig = p + vel * 0.06f;
                vel += Vector3.down * g * 0.06f;
                Vector3 paso = sig - p;
                float largoPaso = paso.magnitude;
                int n = Physics.SphereCastNonAlloc(p, 0.06f, paso / largoPaso, golpesSim, largoPaso, ~0, QueryTriggerInteraction.Ignore);
                float menor = float.MaxValue;
                Collider primero = null;
                for (int k = 0; k < n; k++)
                {
                    RaycastHit h = golpesSim[k];
                    if (h.collider == null || h.distance >= menor) continue;
                    if (h.distance == 0f && h.point == Vector3.zero) continue;
                    if (EsJugador(h.collider)) continue;
                    if (propio != null && (h.collider.transform.IsChildOf(propio.transform)
                        || (propio.itemRigidbodyC != null && h.collider.transform.IsChildOf(propio.itemRigidbodyC.transform)))) continue;
                    menor = h.distance;
                    primero = h.collider;
                }
                // The first solid hit decides: green only if it is a valid item other than the
                // held one.
                if (primero != null)
                {
                    ShipItem it = ItemDe(primero);
                    return it != null && it != propio && Valido(it) == null;
                }
                // Passing FondoAgua below sea level ends the arc without a hook.
                if (sig.y <= -FondoAgua)
                    return false;
                p = sig;
                hecho += largoPaso;
            }
            return false;
        }

        /// <summary>
        /// The velocity of the rigidbody above the current boat, or zero when on foot.
        /// </summary>
        static Vector3 VelocidadBarco()
        {
            if (GameState.currentBoat == null)
                return Vector3.zero;
            Rigidbody rb = GameState.currentBoat.GetComponentInParent<Rigidbody>();
            return rb != null ? rb.velocity : Vector3.zero;
        }

        // un paso del vuelo con gravedad
        void Volar(Transform t)
        {
            // One frame of gravity flight: integrate, sweep the step, pick the nearest of solid
            // hit, boat, passing item and assist, place the copy, and then hook, land, sink or run
            // out of range.
            float dt = Time.deltaTime;
            tVuelo += dt;
            Vector3 antes = posVuelo;
            // Velocity before position, the same order as the preview.
            velVuelo += Vector3.down * gravedad * dt;
            Vector3 ahora = antes + velVuelo * dt;
            // al final de la cuerda cae recto
            if (CargaLanzamiento() && Vector3.Distance(Mano(t), ahora) >= Alcance)
            {
                // At the end of the rope in charged mode, horizontal motion stops and the weapon
                // drops straight down.
                velVuelo.x = 0f;
                velVuelo.z = 0f;
                ahora = new Vector3(antes.x, ahora.y, antes.z);
            }
            Vector3 paso = ahora - antes;
            float largoPaso = paso.magnitude;
            Vector3 dir = largoPaso > 0.0001f ? paso / largoPaso : t.forward;
            // No cast is made for a zero-length step.
            int n = largoPaso > 0.0001f ? Physics.SphereCastNonAlloc(antes, 0.06f, dir, golpesVuelo, largoPaso, ~0, QueryTriggerInteraction.Ignore) : 0;
            float menor = float.MaxValue;
            int idx = -1;     // -1 nada, -2 enganche al pasar, -3 tu barco
            for (int k = 0; k < n; k++)
            {
                RaycastHit g = golpesVuelo[k];
                if (g.distance >= menor || g.collider == null) continue;
                if (lanzadora != null && (g.collider.transform.IsChildOf(lanzadora.transform)
                    || (lanzadora.itemRigidbodyC != null && g.collider.transform.IsChildOf(lanzadora.itemRigidbodyC.transform)))) continue;
                if (g.distance == 0f && g.point == Vector3.zero) continue;
                if (EsJugador(g.collider)) continue;
                menor = g.distance;
                idx = k;
            }
            float dBarco; Vector3 pBarco, nBarco; Transform pieza; string nombreBarco;
            // A hit on the own boat's walk collider replaces a farther ordinary hit.
            if (GolpeEnMiBarco(antes, dir, largoPaso, 0.06f, menor, out dBarco, out pBarco, out nBarco, out pieza, out nombreBarco))
            {
                menor = dBarco;
                idx = -3;
            }
            ShipItem enganchado = null;
            Vector3 punto = ahora;
            Vector3 normal = Vector3.up;
            // In charged mode a wider 25 cm sweep grabs items in passing, but only up to the
            // nearest solid contact.
            if (CargaLanzamiento() && largoPaso > 0.0001f)
            {
                // objetos sueltos que se enganchan al pasar cerca
                int n2 = Physics.SphereCastNonAlloc(antes, 0.25f, dir, golpesSim, largoPaso, ~0, QueryTriggerInteraction.Ignore);
                for (int k = 0; k < n2; k++)
                {
                    RaycastHit g = golpesSim[k];
                    // Each accepted item lowers menor, so the nearest valid item before any solid
                    // hit wins.
                    if (g.collider == null || g.distance > menor) continue;
                    if (g.distance == 0f && g.point == Vector3.zero) continue;
                    if (EsJugador(g.collider)) continue;
                    ShipItem it = ItemDe(g.collider);
                    if (it == null || it == lanzadora || Valido(it) != null) continue;
                    enganchado = it;
                    punto = g.point;
                    menor = g.distance;
                    idx = -2;
                }
                if (enganchado != null)
                    Logger.LogDebug(arma.Clave.ToUpper() + ": engancha '" + enganchado.name + "' al pasar");
            }
            // Landing on the own boat uses the deck point and normal.
            if (idx == -3)
            {
                punto = pBarco;
                normal = nBarco;
                Logger.LogDebug(arma.Clave.ToUpper() + ": toca tu barco ('" + nombreBarco + "') a " + (recorrido + dBarco).ToString("F1") + " m");
            }
            // A solid hit hooks only when its item can be pulled; otherwise it is just where the
            // weapon stops.
            if (idx >= 0)
            {
                RaycastHit g = golpesVuelo[idx];
                punto = g.point;
                normal = g.normal;
                ShipItem it = ItemDe(g.collider);
                string motivo = Valido(it);
                Logger.LogDebug(arma.Clave.ToUpper() + ": toca '" + g.collider.name + "' a " + (recorrido + g.distance).ToString("F1") + " m" + (motivo != null ? " (" + motivo + ")" : ""));
                if (motivo == null && it != lanzadora)
                    enganchado = it;
            }
            // With nothing hit, the assist looks in a 0.4 m capsule around the step and takes the
            // item nearest its end; idx 0 then marks it as a hit.
            if (enganchado == null && idx < 0 && AyudaApuntar != null && AyudaApuntar.Value && largoPaso > 0.0001f)
            {
                int n3 = Physics.OverlapCapsuleNonAlloc(antes, ahora, 0.4f, cercanos, ~0, QueryTriggerInteraction.Ignore);
                float mejor = float.MaxValue;
                for (int k = 0; k < n3; k++)
                {
                    ShipItem it = ItemDe(cercanos[k]);
                    if (it == null || it == lanzadora || Valido(it) != null) continue;
                    Vector3 cp = cercanos[k].bounds.ClosestPoint(ahora);
                    float d = Vector3.Distance(cp, ahora);
                    if (d < mejor)
                    {
                        mejor = d;
                        enganchado = it;
                        punto = cp;
                    }
                }
                if (enganchado != null)
                {
                    idx = 0;
                    Logger.LogDebug(arma.Clave.ToUpper() + ": ayuda al apuntar: '" + enganchado.name + "'");
                }
            }
            Quaternion rot;
            if (arma.Gira)
            {
                Vector3 ejeGiro = Vector3.Cross(arma.HojaDir, arma.MangoDir).normalized;
                // Spins at 900°/s while flying and stops turning on a hit.
                rot = GiroClavada(arma, dir) * (idx >= 0 ? Quaternion.identity : Quaternion.AngleAxis(-tVuelo * 900f, ejeGiro));
            }
            else
            {
                rot = GiroClavada(arma, dir);
            }
            copia.transform.rotation = rot;
            // The placement point is the contact point for any hit, or the step's end when nothing
            // was hit.
            Vector3 punta = idx != -1 ? punto : ahora;
            // Sinks Hundir into the target only when something is hooked.
            copia.transform.position = punta - rot * arma.FiloLocal + dir * (enganchado != null ? arma.Hundir : 0f);
            posVuelo = ahora;
            recorrido += largoPaso;
            // A hook parents the copy to the item and starts the pull with the rope at the current
            // distance.
            if (enganchado != null)
            {
                objetivo = enganchado;
                cuerpo = enganchado.itemRigidbodyC.GetComponent<Rigidbody>();
                Despertar(cuerpo);
                golpeLocal = enganchado.transform.InverseTransformPoint(punto);
                copia.transform.SetParent(objetivo.transform, true);
                largo = Vector3.Distance(Mano(t), objetivo.transform.position);
                inicio = Time.time;
                fase = Fase.Clavada;
                Logger.LogDebug(arma.Clave.ToUpper() + ": clavada en '" + objetivo.name + "'");
                return;
            }
            // A solid hit without a hook bounces in charged mode (30 % of the reflected velocity
            // plus 0.5 m/s off the surface); otherwise the weapon returns straight.
            if (idx >= 0 || idx == -3)
            {
                if (CargaLanzamiento())
                {
                    Posar(punta, false, Vector3.Reflect(velVuelo, normal) * 0.3f + normal * 0.5f);
                    return;
                }
                Volver(t, punta);
                return;
            }
            // Counts as water only when falling and deeper than FondoAgua below the local wave
            // height.
            if (ahora.y <= AlturaMar(ahora) - FondoAgua && dir.y < 0f)
            {
                if (!arma.Gira)
                {
                    // The harpoon rolls for a fish on entering the water.
                    pescar = UnityEngine.Random.value * 100f < ProbPesca.Value;
                    Logger.LogDebug("ARPON: cae al mar" + (pescar ? " ... y hay pez!" : " (sin pez)"));
                    if (pescar && SacarPez(copia.transform.TransformPoint(arma.FiloLocal)))
                    {
                        fase = Fase.Pescando;
                        return;
                    }
                }
                Logger.LogDebug(arma.Clave.ToUpper() + ": cae al agua a " + recorrido.ToString("F1") + " m");
                if (CargaLanzamiento())
                {
                    Posar(punta, true, Vector3.zero);
                    return;
                }
                Volver(t, punta);
                return;
            }
            // Charged throws may travel 200 m of path before giving up; others stop at the rope
            // length.
            if (recorrido >= (CargaLanzamiento() ? 200f : Alcance))
            {
                Logger.LogDebug(arma.Clave.ToUpper() + ": no toca nada en " + recorrido.ToString("F1") + " m");
                if (CargaLanzamiento())
                {
                    // Only vertical speed is kept, so the weapon drops where it stopped.
                    Posar(punta, false, new Vector3(0f, velVuelo.y, 0f));
                    return;
                }
                Volver(t, punta);
            }
        }

        /// <summary>
        /// Read by Arrastrar and PasoFisica; while true, a resting weapon is reeled in and a
        /// physics rope shortens.
        /// </summary>
        public static bool TirandoCuerda;     // mantenlo para traer la cuerda
        /// <summary>
        /// The item just let go of; drag hooks and nearby hooks skip it until the next throw clears
        /// it.
        /// </summary>
        ShipItem recienSoltado;               // lo que acabas de soltar: no lo vuelvas a enganchar de inmediato

        bool arrastrando;                     // el arma vuelve arrastrada por la cuerda
        Vector3 posVuelta;                    // punta del arma mientras vuelve (sin fisica)
        float velVueltaY;                     // velocidad vertical al volver (cae)
        bool cayendo;                         // cae por la gravedad hasta posarse
        Vector3 velCaida;                     // velocidad de la caida
        Transform apoyo;                      // donde se ha posado, para moverse con ello
        Vector3 apoyoLocal;                   // donde se posa, respecto al apoyo
        bool enAgua;                          // flota en el agua

        /// <summary>
        /// Non-null only while the copy is a physics body; FixedUpdate then runs PasoFisica instead
        /// of the pull.
        /// </summary>
        Rigidbody fisica;                     // cuerpo del arma cuando cae con fisica
        /// <summary>
        /// Rope length for the physics body; shortened while pulling and paid out otherwise.
        /// </summary>
        float cuerdaLargo;
        /// <summary>
        /// The player's collider, found once and kept so every physics copy can ignore it.
        /// </summary>
        static Collider cuerpoJugador;

        /// <summary>
        /// Next time the inventory slots may be checked; limits RevisarHuecos to once a second.
        /// </summary>
        float proximaRevision;

        // el arma vuelve arrastrada hacia la mano (o espera posada hasta que tires)
        void Arrastrar(Transform t)
        {
            // Without the copy the throw ends.
            if (copia == null)
            {
                Soltar("se ha perdido");
                return;
            }
            // On the first dragged frame, the tip's world position is taken, only downward
            // vertical speed is kept, and the copy is parented to the origin.
            if (!arrastrando)
            {
                arrastrando = true;
                posVuelta = copia.transform.TransformPoint(arma.FiloLocal);
                velVueltaY = Mathf.Min(0f, velVuelo.y);
                copia.transform.SetParent(Mundo, true);
            }
            float dt = Time.deltaTime;
            // In charged mode the weapon stays where it is until the rope is pulled, still
            // falling, riding on what it landed on, or bobbing at sea height.
            if (CargaLanzamiento() && (!TirandoCuerda || cayendo))
            {
                if (cayendo)
                {
                    Caer(dt);
                    // Tumbles at 360°/s while falling.
                    copia.transform.Rotate(Vector3.right, 360f * dt, Space.Self);
                }
                else if (apoyo != null)
                {
                    posVuelta = apoyo.TransformPoint(apoyoLocal);
                }
                else if (enAgua)
                {
                    posVuelta.y = AlturaMar(posVuelta);
                }
                // The copy is kept so its tip sits on posVuelta.
                copia.transform.position = posVuelta - copia.transform.rotation * arma.FiloLocal;
                return;
            }
            // Pulling detaches the weapon from whatever it rested on.
            apoyo = null;
            Vector3 antes = posVuelta;
            Vector3 mano = Mano(t);
            Vector3 falta = mano - posVuelta;
            Vector3 plano = new Vector3(falta.x, 0f, falta.z);
            // Within 0.6 m of the hand the throw ends.
            if (falta.magnitude < 0.6f)
            {
                Soltar("ha vuelto");
                return;
            }
            // More than 2.5 m away horizontally, the weapon slides toward the hand at up to 9 m/s
            // while gravity pulls it onto the ground or sea.
            if (plano.magnitude > 2.5f)
            {
                // lejos: se arrastra por el suelo o el agua
                posVuelta += plano.normalized * Mathf.Min(9f * dt, plano.magnitude);
                velVueltaY -= Gravedad() * dt;
                posVuelta.y += velVueltaY * dt;
                // The ground is the higher of the sea and whatever a 3 m ray cast down from 1.5 m
                // above finds.
                float mar = AlturaMar(posVuelta);
                float suelo = mar;
                RaycastHit bajo;
                if (Physics.Raycast(posVuelta + Vector3.up * 1.5f, Vector3.down, out bajo, 3f, ~0, QueryTriggerInteraction.Ignore) && bajo.point.y > suelo)
                    suelo = bajo.point.y;
                // Once the rope is let go, it floats again only if the sea is what it lies on.
                enAgua = suelo == mar;
                // Kept 3 cm above that ground, with the fall stopped.
                if (posVuelta.y < suelo + 0.03f)
                {
                    posVuelta.y = suelo + 0.03f;
                    velVueltaY = 0f;
                }
            }
            else
            {
                // Close in, it flies straight to the hand at 9 m/s.
                posVuelta = Vector3.MoveTowards(posVuelta, mano, 9f * dt);
            }
            Vector3 mov = posVuelta - antes;
            // No sweep is made when the weapon did not move.
            if (mov.sqrMagnitude > 1e-06f)
            {
                // el mikhtaf y la kaginawa enganchan lo que encuentran al arrastrarse
                int n = Physics.SphereCastNonAlloc(antes, 0.45f, mov.normalized, golpesVuelo, mov.magnitude, ~0, QueryTriggerInteraction.Ignore);
                for (int k = 0; k < n; k++)
                {
                    RaycastHit g = golpesVuelo[k];
                    if (g.collider == null || EsJugador(g.collider)) continue;
                    ShipItem it = ItemDe(g.collider);
                    if (it == null || it == lanzadora || Valido(it) != null) continue;
                    // Only mikhtaf and kaginawa catch items while being dragged.
                    if (!(lanzadora is MikhtafItem || lanzadora is KaginawaItem)) continue;
                    // The item just released is not caught again at once.
                    if (it == recienSoltado) continue;
                    objetivo = it;
                    cuerpo = it.itemRigidbodyC.GetComponent<Rigidbody>();
                    Despertar(cuerpo);
                    golpeLocal = it.transform.InverseTransformPoint(posVuelta);
                    copia.transform.SetParent(objetivo.transform, true);
                    largo = Vector3.Distance(Mano(t), objetivo.transform.position);
                    inicio = Time.time;
                    fase = Fase.Clavada;
                    Logger.LogDebug(arma.Clave.ToUpper() + ": enganchada al arrastrar en '" + it.name + "'");
                    return;
                }
            }
            Vector3 haciaMano = mano - posVuelta;
            if (haciaMano.sqrMagnitude < 0.0001f)
                haciaMano = -t.forward;
            // The tip points away from the hand, so the weapon trails on the rope.
            Quaternion rot = GiroClavada(arma, -haciaMano.normalized);
            copia.transform.rotation = rot;
            copia.transform.position = posVuelta - rot * arma.FiloLocal;
        }

        // el arma se queda donde ha caido (o pasa a fisica lejos del barco) hasta que tires
        void Posar(Vector3 punta, bool agua, Vector3 vel)
        {
            // In charged mode, landing more than 40 m from the own boat (or with no boat) makes
            // the weapon a physics body instead.
            if (CargaLanzamiento() && !CercaDeMiBarco(punta))
            {
                EmpezarFisica(punta, vel);
                return;
            }
            // On water the tip is set to the wave height.
            if (agua)
                punta.y = AlturaMar(punta);
            posVuelta = punta;
            velVueltaY = 0f;
            arrastrando = true;
            enAgua = agua;
            // On land it keeps falling from the given velocity until it settles; on water it
            // simply floats.
            cayendo = !agua;
            velCaida = vel;
            apoyo = null;
            if (copia != null)
                copia.transform.SetParent(Mundo, true);
            // Laid flat on the water.
            if (agua)
                Tumbar();
            fase = Fase.Volviendo;
            Logger.LogDebug(arma.Clave.ToUpper() + ": " + (agua ? "flota en el agua" : "rebota y cae") + "; manten R para traerla");
            // On water, mikhtaf and kaginawa hook anything within 0.7 m at once.
            if (agua)
            {
                ShipItem cerca = AlgoCerca(punta, 0.7f, lanzadora);
                if (cerca != null)
                    EngancharYa(cerca, punta);
            }
        }

        // golpe contra el barco en el que vas, usando su collider para andar (walkCol)
        bool GolpeEnMiBarco(Vector3 desde, Vector3 dir, float largo, float radio, float maximo,
            out float dist, out Vector3 punto, out Vector3 normal, out Transform pieza, out string nombre)
        {
            // Starts at the caller's best distance, so only boat hits closer than that count.
            dist = maximo;
            punto = Vector3.zero;
            normal = Vector3.up;
            pieza = null;
            nombre = null;
            Transform barco = GameState.currentBoat;
            // Nothing to hit when not on a boat or when the step is zero.
            if (barco == null || largo <= 0.0001f)
                return false;
            // Without the boat's walk collider there is nothing to test.
            BoatRefs refs = barco.GetComponentInParent<BoatRefs>();
            Transform andar = refs != null ? refs.walkCol : null;
            if (andar == null)
                return false;
            // The sweep is moved from the boat's frame into the walk collider's frame and run
            // there.
            Vector3 o = andar.TransformPoint(barco.InverseTransformPoint(desde));
            Vector3 d = andar.TransformDirection(barco.InverseTransformDirection(dir));
            int n = Physics.SphereCastNonAlloc(o, radio, d, golpesBarco, largo, ~0, QueryTriggerInteraction.Ignore);
            bool toca = false;
            for (int k = 0; k < n; k++)
            {
                RaycastHit g = golpesBarco[k];
                if (g.collider == null || g.distance >= dist) continue;
                if (g.distance == 0f && g.point == Vector3.zero) continue;
                // Only colliders under the walk collider count, excluding the player and any
                // items.
                if (!g.collider.transform.IsChildOf(andar) || EsJugador(g.collider) || g.collider.GetComponentInParent<ItemRigidbody>() != null) continue;
                dist = g.distance;
                toca = true;
                nombre = g.collider.name;
                // The hit is mapped back into the boat's frame, where the flight is.
                punto = barco.TransformPoint(andar.InverseTransformPoint(g.point));
                normal = barco.TransformDirection(andar.InverseTransformDirection(g.normal));
            }
            if (toca)
                pieza = barco;
            return toca;
        }

        // deja el arma tumbada (el mango en horizontal)
        void Tumbar()
        {
            // Needs both the copy and the weapon data.
            if (copia == null || arma == null)
                return;
            // The handle's world direction, which is to be laid horizontal.
            Vector3 mango = copia.transform.rotation * arma.MangoDir;
            Vector3 plano = new Vector3(mango.x, 0f, mango.z);
            if (plano.sqrMagnitude < 0.0001f)
                plano = Vector3.forward;
            // The smallest rotation that flattens the handle while keeping its heading; a vertical
            // handle is laid toward world forward.
            copia.transform.rotation = Quaternion.FromToRotation(mango, plano.normalized) * copia.transform.rotation;
        }

        static bool CercaDeMiBarco(Vector3 punto)
        {
            Transform barco = GameState.currentBoat;
            if (barco == null)
                return false;
            Rigidbody rb = barco.GetComponentInParent<Rigidbody>();
            Vector3 centro = rb != null ? rb.worldCenterOfMass : barco.position;
            // Measured from the boat's centre of mass when it has a rigidbody.
            return Vector3.Distance(punto, centro) < 40f;
        }

        // el objeto suelto mas cercano (solo para el mikhtaf y la kaginawa)
        ShipItem AlgoCerca(Vector3 punto, float radio, GarfioItem propio)
        {
            // Only mikhtaf and kaginawa hook by proximity; the others always get null.
            if (!(propio is MikhtafItem) && !(propio is KaginawaItem))
                return null;
            int n = Physics.OverlapSphereNonAlloc(punto, radio, cercanos, ~0, QueryTriggerInteraction.Ignore);
            ShipItem mejor = null;
            float mejorDist = float.MaxValue;
            for (int k = 0; k < n; k++)
            {
                ShipItem it = ItemDe(cercanos[k]);
                // Skips the tool itself, the item just released, and items that cannot be pulled.
                if (it == null || it == propio || it == recienSoltado || Valido(it) != null) continue;
                // Distance is measured to each collider's bounds, so the nearest item surface
                // wins.
                float d = Vector3.Distance(cercanos[k].bounds.ClosestPoint(punto), punto);
                if (d < mejorDist)
                {
                    mejorDist = d;
                    mejor = it;
                }
            }
            return mejor;
        }

        // pone el gancho sobre el objeto con el mango hacia la mano
        Vector3 OrientarGancho(ShipItem it, Vector3 punto, Vector3 mano)
        {
            // The item's first collider under its physics body.
            Collider col = it.itemRigidbodyC != null ? it.itemRigidbodyC.GetComponentInChildren<Collider>() : null;
            Vector3 cerca = punto;
            if (col != null)
            {
                MeshCollider mc = col as MeshCollider;
                // ClosestPoint works only on convex mesh colliders, so non-convex ones use their
                // bounds box instead.
                cerca = mc != null && !mc.convex ? col.bounds.ClosestPoint(punto) : col.ClosestPoint(punto);
            }
            Vector3 dir = cerca - mano;
            if (dir.sqrMagnitude < 0.0001f)
                return cerca;
            dir.Normalize();
            Transform tr = copia.transform;
            Vector3 mango = tr.TransformDirection(arma.MangoDir);
            // Turns the handle to point from the hand toward the item.
            tr.rotation = Quaternion.FromToRotation(mango, dir) * tr.rotation;
            // The point on the handle axis at the edge's depth.
            Vector3 enEje = arma.ArgollaLocal + arma.MangoDir * Vector3.Dot(arma.FiloLocal - arma.ArgollaLocal, arma.MangoDir);
            // Moves that point 5 cm past the item's nearest surface, so the hook rests just over
            // it.
            tr.position += cerca + dir * 0.05f - tr.TransformPoint(enEje);
            return cerca;
        }

        void EngancharYa(ShipItem it, Vector3 punto)
        {
            Camera cam = Camera.main;
            objetivo = it;
            cuerpo = it.itemRigidbodyC.GetComponent<Rigidbody>();
            Despertar(cuerpo);
            if (copia != null && cam != null)
                punto = OrientarGancho(it, punto, Mano(cam.transform));
            golpeLocal = it.transform.InverseTransformPoint(punto);
            if (copia != null)
                copia.transform.SetParent(objetivo.transform, true);
            // Rope length is the current distance, or 5 m without a camera.
            largo = cam != null ? Vector3.Distance(Mano(cam.transform), objetivo.transform.position) : 5f;
            inicio = Time.time;
            cayendo = false;
            apoyo = null;
            fase = Fase.Clavada;
            Logger.LogDebug(arma.Clave.ToUpper() + ": enganchada al caer junto a '" + it.name + "'");
        }

        // caida libre hasta posarse (rebota en lo inclinado) o flotar en el agua
        void Caer(float dt)
        {
            // Gravity, then a 6 cm sweep along this frame's fall.
            velCaida += Vector3.down * Gravedad() * dt;
            Vector3 paso = velCaida * dt;
            float largoPaso = paso.magnitude;
            if (largoPaso > 0.0001f)
            {
                Vector3 dir = paso / largoPaso;
                // Ignores the player and the tool's own colliders.
                int n = Physics.SphereCastNonAlloc(posVuelta, 0.06f, dir, golpesVuelo, largoPaso, ~0, QueryTriggerInteraction.Ignore);
                float menor = float.MaxValue;
                int idx = -1;
                for (int k = 0; k < n; k++)
                {
                    RaycastHit g = golpesVuelo[k];
                    if (g.collider == null || g.distance >= menor) continue;
                    if (g.distance == 0f && g.point == Vector3.zero) continue;
                    if (EsJugador(g.collider)) continue;
                    if (lanzadora != null && (g.collider.transform.IsChildOf(lanzadora.transform)
                        || (lanzadora.itemRigidbodyC != null && g.collider.transform.IsChildOf(lanzadora.itemRigidbodyC.transform)))) continue;
                    menor = g.distance;
                    idx = k;
                }
                bool toca = idx >= 0;
                Vector3 punto = Vector3.zero;
                Vector3 normal = Vector3.up;
                Transform pieza = null;
                if (toca)
                {
                    punto = golpesVuelo[idx].point;
                    normal = golpesVuelo[idx].normal;
                    pieza = golpesVuelo[idx].collider.transform;
                }
                float dBarco; Vector3 pBarco, nBarco; Transform tBarco; string nombre;
                if (GolpeEnMiBarco(posVuelta, dir, largoPaso, 0.06f, menor, out dBarco, out pBarco, out nBarco, out tBarco, out nombre))
                {
                    toca = true;
                    punto = pBarco;
                    normal = nBarco;
                    pieza = tBarco;
                }
                if (toca)
                {
                    posVuelta = punto + normal * 0.03f;
                    // Rests on surfaces flatter than about 57° (normal y above 0.55) or when
                    // slower than about 0.7 m/s; otherwise it bounces.
                    if (normal.y > 0.55f || velCaida.sqrMagnitude < 0.5f)
                    {
                        cayendo = false;
                        apoyo = pieza;
                        // Kept relative to what it hit, so it rides on moving things such as the
                        // boat.
                        apoyoLocal = apoyo.InverseTransformPoint(posVuelta);
                        Tumbar();
                        ShipItem cerca = AlgoCerca(posVuelta, 0.7f, lanzadora);
                        if (cerca != null)
                        {
                            EngancharYa(cerca, posVuelta);
                            return;
                        }
                    }
                    else
                    {
                        // A bounce keeps 35 % of the reflected speed.
                        velCaida = Vector3.Reflect(velCaida, normal) * 0.35f;
                    }
                    return;
                }
            }
            // No contact, so it falls freely.
            posVuelta += paso;
            float mar = AlturaMar(posVuelta);
            // Reaching the wave height stops the fall and leaves the weapon floating.
            if (posVuelta.y <= mar)
            {
                posVuelta.y = mar;
                cayendo = false;
                enAgua = true;
                apoyo = null;
                Tumbar();
                ShipItem cerca = AlgoCerca(posVuelta, 0.7f, lanzadora);
                if (cerca != null)
                    EngancharYa(cerca, posVuelta);
            }
        }

        // suelta lo enganchado y deja el arma en la cuerda
        public void PulsarCargado()
        {
            // Only while something is hooked and the copy exists.
            if (fase != Fase.Clavada || copia == null || arma == null)
                return;
            Logger.LogDebug(arma.Clave.ToUpper() + ": sueltas '" + (objetivo != null ? objetivo.name : "-") + "' (sigues con la cuerda)");
            // Remembered so it is not hooked again at once.
            recienSoltado = objetivo;
            Vector3 punta = copia.transform.TransformPoint(arma.FiloLocal);
            objetivo = null;
            cuerpo = null;
            Posar(punta, false, Vector3.zero);
        }

        /// <summary>
        /// Starts a straight return with the same timing as a classic miss, 1.5 times slower than
        /// the throw.
        /// </summary>
        void Volver(Transform t, Vector3 punta)
        {
            desde = punta;
            tVuelo = 0f;
            durVuelo = Mathf.Max(0.3f, Vector3.Distance(desde, Mano(t)) / arma.Vel * 1.5f);
            fase = Fase.Volviendo;
        }

        // el arpon clavado mira hacia la mano, y cuelga cuando el objeto esta cerca
        void ColocarArponClavado(Transform t)
        {
            // The hook point on the item in world space.
            Vector3 clavo = objetivo.transform.TransformPoint(golpeLocal);
            Vector3 desdeMano = clavo - Mano(t);
            // Length from the ring to the point.
            float asta = (arma.FiloLocal - arma.ArgollaLocal).magnitude;
            // 0 when the item is at least the shaft length plus 1 m from the hand, 1 when within 1
            // m: with a 1.5 m shaft, 2.5 m gives 0 and 1.75 m gives 0.5.
            float colgar = Mathf.Clamp01((asta + 1f - desdeMano.magnitude) / asta);
            // Blends from pointing away from the hand to hanging straight down.
            Vector3 dir = Vector3.Slerp(desdeMano.normalized, Vector3.down, colgar);
            Quaternion rot = GiroClavada(arma, dir);
            copia.transform.rotation = rot;
            copia.transform.position = clavo - rot * arma.FiloLocal + dir * arma.Hundir;
        }

        // saca un pez del mar donde cae el arpon
        bool SacarPez(Vector3 donde)
        {
            try
            {
                // Reaches the fish spawner's instance and GetFish by reflection, passing the
                // copy's transform.
                object peces = AccessTools.Field(typeof(OceanFishes), "instance").GetValue(null);
                if (peces == null)
                {
                    Logger.LogWarning("ARPON: no encuentro los peces del mar");
                    return false;
                }
                // A null fish means none can be caught here.
                GameObject modelo = AccessTools.Method(typeof(OceanFishes), "GetFish").Invoke(peces, new object[] { copia.transform }) as GameObject;
                if (modelo == null)
                {
                    Logger.LogDebug("ARPON: aqui no hay peces");
                    return false;
                }
                // The fish is spawned at the tip with a random heading.
                GameObject nuevo = Instantiate(modelo, donde, Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 360f), 0f));
                ShipItem pez = nuevo.GetComponent<ShipItem>();
                if (pez == null)
                {
                    Destroy(nuevo);
                    Logger.LogWarning("ARPON: el pez '" + modelo.name + "' no es un objeto");
                    return false;
                }
                // Marked as sold so Valido accepts it and the rope can pull it.
                Traverse.Create(pez).Field("sold").SetValue(true);
                SaveablePrefab guardable = nuevo.GetComponent<SaveablePrefab>();
                // Registered for saving only when the method takes no parameters; otherwise a
                // warning is logged.
                MethodInfo registrar = guardable != null ? AccessTools.Method(typeof(SaveablePrefab), "RegisterToSave") : null;
                if (registrar != null && registrar.GetParameters().Length == 0)
                    registrar.Invoke(guardable, null);
                else
                    Logger.LogWarning("ARPON: no he podido apuntar el pez para guardarlo en la partida");
                Logger.LogDebug("ARPON: pez pescado: '" + modelo.name + "'");
                StartCoroutine(EngancharPez(pez));
                return true;
            }
            catch (Exception e)
            {
                // Reflection wraps the real error, so the inner exception's message is logged.
                Logger.LogWarning("ARPON: no he podido pescar: " + (e.InnerException ?? e).Message);
                return false;
            }
        }

        // espera a que el pez tenga su cuerpo y lo clava al arpon
        IEnumerator EngancharPez(ShipItem pez)
        {
            // Waits at least one physics step, then up to 150 more (3 s at the default 0.02 s
            // step) for the fish's physics body to appear.
            yield return new WaitForFixedUpdate();
            for (int i = 0; i < 150 && pez != null && pez.itemRigidbodyC == null; i++)
                yield return new WaitForFixedUpdate();
            // If the throw ended or changed phase meanwhile, the fish is left alone.
            if (fase != Fase.Pescando || copia == null)
                yield break;
            Camera cam = Camera.main;
            if (pez == null || pez.itemRigidbodyC == null || cam == null)
            {
                Soltar("el pez se ha escapado");
                yield break;
            }
            objetivo = pez;
            cuerpo = pez.itemRigidbodyC.GetComponent<Rigidbody>();
            Despertar(cuerpo);
            golpeLocal = pez.transform.InverseTransformPoint(copia.transform.TransformPoint(arma.FiloLocal));
            copia.transform.SetParent(pez.transform, true);
            largo = Vector3.Distance(Mano(cam.transform), pez.transform.position);
            inicio = Time.time;
            fase = Fase.Clavada;
            Logger.LogDebug("ARPON: pez clavado, tira de la cuerda");
        }

        // el arma pasa a ser un cuerpo fisico que rebota y cae, atado por la cuerda
        void EmpezarFisica(Vector3 punta, Vector3 vel)
        {
            // Nothing to do once the copy is gone.
            if (copia == null)
                return;
            // Parented to the origin so shifts carry it.
            copia.transform.SetParent(Mundo, true);
            Bounds caja = default(Bounds);
            bool hay = false;
            // Builds a box in the copy's space from the min and max corners of each mesh's bounds.
            foreach (MeshFilter mf in copia.GetComponentsInChildren<MeshFilter>())
            {
                if (mf.sharedMesh == null) continue;
                Bounds mb = mf.sharedMesh.bounds;
                Vector3 min = copia.transform.InverseTransformPoint(mf.transform.TransformPoint(mb.min));
                Vector3 max = copia.transform.InverseTransformPoint(mf.transform.TransformPoint(mb.max));
                if (!hay)
                {
                    caja = new Bounds(min, Vector3.zero);
                    hay = true;
                }
                else
                {
                    caja.Encapsulate(min);
                }
                caja.Encapsulate(max);
            }
            BoxCollider bc = copia.AddComponent<BoxCollider>();
            if (hay)
            {
                bc.center = caja.center;
                // At least 5 cm on every side, so a flat part still collides.
                bc.size = Vector3.Max(caja.size, Vector3.one * 0.05f);
            }
            fisica = copia.AddComponent<Rigidbody>();
            // At least 0.5 kg.
            fisica.mass = Mathf.Max(0.5f, arma.Masa);
            fisica.drag = 0.15f;
            fisica.angularDrag = 0.6f;
            fisica.interpolation = RigidbodyInterpolation.Interpolate;
            // Continuous detection stops a fast weapon from passing through thin things.
            fisica.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
            fisica.velocity = vel;
            // A random spin of up to 6 rad/s.
            fisica.angularVelocity = UnityEngine.Random.insideUnitSphere * 6f;
            // The player's collider is found once and reused.
            if (cuerpoJugador == null)
            {
                CharacterController cc = FindObjectOfType<CharacterController>();
                if (cc != null)
                    cuerpoJugador = cc;
            }
            if (cuerpoJugador != null)
                Physics.IgnoreCollision(cuerpoJugador, bc);
            // no choca con tu barco
            Transform barco = GameState.currentBoat != null ? GameState.currentBoat : GameState.lastBoat;
            // The box ignores every collider of the own boat, or of the last boat when not aboard.
            if (barco != null)
            {
                Rigidbody rbBarco = barco.GetComponentInParent<Rigidbody>();
                Transform raiz = rbBarco != null ? rbBarco.transform : barco;
                // Includes inactive colliders, so parts enabled later are ignored too.
                foreach (Collider col in raiz.GetComponentsInChildren<Collider>(true))
                    if (col != null && col != bc)
                        Physics.IgnoreCollision(bc, col, true);
            }
            Camera cam = Camera.main;
            // The rope starts 0.3 m longer than the current hand-to-ring distance, capped at the
            // rope length.
            cuerdaLargo = cam != null ? Mathf.Min(Alcance, Vector3.Distance(Mano(cam.transform), copia.transform.TransformPoint(arma.ArgollaLocal)) + 0.3f) : Alcance;
            cayendo = false;
            apoyo = null;
            arrastrando = true;
            fase = Fase.Volviendo;
            Logger.LogDebug(arma.Clave.ToUpper() + ": pasa a fisica (rebota y cae); manten el boton para recoger la cuerda");
        }

        /// <summary>
        /// Removes the rigidbody and box so the non-physics paths can move the copy again.
        /// </summary>
        void QuitarFisica()
        {
            if (fisica != null)
                Destroy(fisica);
            if (copia != null)
            {
                BoxCollider bc = copia.GetComponent<BoxCollider>();
                if (bc != null)
                    Destroy(bc);
            }
            fisica = null;
        }

        // flotacion, cuerda y enganche del arma con fisica
        void PasoFisica()
        {
            // Runs in FixedUpdate while the copy is a physics body.
            Camera cam = Camera.main;
            if (cam == null || copia == null || fisica == null)
                return;
            float dt = Time.fixedDeltaTime;
            Vector3 filo = copia.transform.TransformPoint(arma.FiloLocal);
            // Depth below the local wave height; negative means above the water.
            float hundido = AlturaMar(fisica.position) - fisica.position.y;
            if (hundido > -0.05f)
            {
                // Buoyancy ramps from 0 at 5 cm above the surface to full at 20 cm below.
                float f = Mathf.Clamp01((hundido + 0.05f) / 0.25f);
                // Full buoyancy is 1.7 g upward, a net 0.7 g against gravity.
                fisica.AddForce(Vector3.up * Gravedad() * 1.7f * f, ForceMode.Acceleration);
                // Water damping grows with depth, 2.5 per second for speed and 3 per second for
                // spin.
                fisica.velocity *= 1f - Mathf.Clamp01(2.5f * dt * f);
                fisica.angularVelocity *= 1f - Mathf.Clamp01(3f * dt * f);
            }
            Vector3 mano = Mano(cam.transform);
            Vector3 argolla = copia.transform.TransformPoint(arma.ArgollaLocal);
            Vector3 tiro = mano - argolla;
            float dist = tiro.magnitude;
            // Pulling shortens the rope by 7 m/s down to 0.6 m; otherwise it pays out to the
            // current distance, capped at the rope length.
            if (TirandoCuerda)
                cuerdaLargo = Mathf.Max(0.6f, cuerdaLargo - 7f * dt);
            else
                cuerdaLargo = Mathf.Clamp(Mathf.Max(cuerdaLargo, dist), 0.6f, Alcance);
            if (dist > cuerdaLargo && dist > 0.001f)
            {
                Vector3 d = tiro / dist;
                // A spring of 60 per metre of stretch, damped by 6 times the ring's speed along
                // the rope; multiplying by mass makes it an acceleration.
                float fuerzaCuerda = (dist - cuerdaLargo) * 60f - Vector3.Dot(fisica.GetPointVelocity(argolla), d) * 6f;
                if (fuerzaCuerda > 0f)
                    fisica.AddForceAtPosition(d * fuerzaCuerda * fisica.mass, argolla, ForceMode.Force);
            }
            // Moving faster than 0.2 m/s lets the tip catch an item within 0.45 m.
            if (fisica.velocity.sqrMagnitude > 0.04f)
            {
                ShipItem cerca = AlgoCerca(filo, 0.45f, lanzadora);
                if (cerca != null)
                {
                    QuitarFisica();
                    EngancharYa(cerca, filo);
                    return;
                }
            }
            // Pulled within 1.3 m, the weapon is back.
            if (TirandoCuerda && dist < 1.3f)
            {
                QuitarFisica();
                Soltar("ha vuelto");
            }
        }

        // la cuerda tira del objeto enganchado hacia la mano
        void FixedUpdate()
        {
            // A physics-body return takes the place of the pull.
            if (fase == Fase.Volviendo && fisica != null)
            {
                PasoFisica();
                return;
            }
            // Otherwise this only works while something is hooked.
            if (fase != Fase.Clavada)
                return;
            Camera cam = Camera.main;
            if (cam == null || cuerpo == null || objetivo == null)
            {
                Soltar("se ha perdido el objeto");
                return;
            }
            // Picking the item up ends the throw.
            if (objetivo.held != null)
            {
                Soltar("lo has cogido");
                return;
            }
            // Maps the hand from the item's frame into its rigidbody's frame, so the pull acts
            // where the body actually is when the two differ.
            Matrix4x4 pasar = cuerpo.transform.localToWorldMatrix * objetivo.transform.worldToLocalMatrix;
            Vector3 tiro = pasar.MultiplyPoint3x4(Mano(cam.transform)) - cuerpo.position;
            float dist = tiro.magnitude;
            // The rope never runs more than 0.5 m past the current distance, then reels in 2 m/s
            // down to 0.9 m: at 10 m with a 12 m rope, it becomes 10.5 then 10.46.
            largo = Mathf.Min(largo, dist + 0.5f);
            largo = Mathf.Max(CuerdaMin, largo - Recoger * Time.fixedDeltaTime);
            // Within 1.5 m the give-up timer restarts.
            if (dist <= 1.5f)
            {
                inicio = Time.time;
            }
            else if (Time.time - inicio > TiempoMax)
            {
                Soltar("ha tardado demasiado");
                return;
            }
            // A slack rope applies no force.
            float estirado = dist - largo;
            if (estirado <= 0f)
                return;
            Despertar(cuerpo);
            Vector3 dir = tiro / dist;
            // 1 m of stretch on a body already moving 3 m/s toward the hand gives 15 − 6 = 9 m/s².
            float f = Mathf.Min(estirado * Rigidez, TiroMax) - Vector3.Dot(cuerpo.velocity, dir) * Freno;
            if (f > 0f)
                cuerpo.AddForce(dir * f, ForceMode.Acceleration);
            // Beyond 0.8 m of stretch, a lift along the body's up adds (stretch − 0.8) × 12,
            // capped at 14: 1.5 m of stretch gives 8.4 m/s².
            if (estirado > 0.8f)
                cuerpo.AddForce(pasar.MultiplyVector(Vector3.up).normalized * Mathf.Min((estirado - 0.8f) * 12f, 14f), ForceMode.Acceleration);
            cuerpo.WakeUp();
        }

        void DibujarCuerda(Transform t)
        {
            // Created once and kept across scenes.
            if (cuerda == null)
            {
                GameObject obj = new GameObject("HachaCuerda");
                DontDestroyOnLoad(obj);
                cuerda = obj.AddComponent<LineRenderer>();
                cuerda.positionCount = 2;
                cuerda.startWidth = 0.015f;
                cuerda.endWidth = 0.015f;
                cuerda.material = new Material(Shader.Find("Sprites/Default"));
                Color color = new Color(0.72f, 0.63f, 0.48f);
                cuerda.startColor = color;
                cuerda.endColor = color;
            }
            cuerda.enabled = true;
            cuerda.SetPosition(0, Mano(t));
            // Ends at the flying copy's ring, else at the hook point, else at the hand (no visible
            // rope).
            Vector3 fin = copia != null ? copia.transform.TransformPoint(arma.ArgollaLocal)
                        : objetivo != null ? objetivo.transform.TransformPoint(golpeLocal)
                        : Mano(t);
            cuerda.SetPosition(1, fin);
        }

        // guarda el arma en un hueco libre del inventario
        bool AlInventario(GarfioItem h)
        {
            // Fails if the tool is held again or has no physics body.
            if (h == null || h.held != null || h.itemRigidbodyC == null)
                return false;
            // Already in a slot counts as stored.
            if (h.itemRigidbodyC.GetCurrentInventorySlot() != null)
                return true;
            GPButtonInventorySlot[] huecos = GPButtonInventorySlot.inventorySlots;
            if (huecos == null)
                return false;
            // A slot that already points at the tool counts as stored.
            foreach (GPButtonInventorySlot s in huecos)
                if (s != null && s.currentItem == h)
                    return true;
            // Uses the first empty slot; a failed insert stops and returns false.
            foreach (GPButtonInventorySlot s in huecos)
            {
                if (s == null || s.currentItem != null) continue;
                try
                {
                    s.InsertItem(h);
                    Logger.LogDebug("Hook: stored in inventory slot " + s.slotIndex);
                    return true;
                }
                catch (Exception e)
                {
                    Logger.LogWarning("Hook: could not store it in the inventory: " + e.Message);
                    return false;
                }
            }
            Logger.LogDebug("Hook: no free inventory slot");
            return false;
        }

        // libera los huecos del inventario que apuntan a un arma que ya no esta en ellos
        void RevisarHuecos()
        {
            // Runs at most once a second.
            if (Time.time < proximaRevision)
                return;
            proximaRevision = Time.time + 1f;
            GPButtonInventorySlot[] huecos = GPButtonInventorySlot.inventorySlots;
            if (huecos == null)
                return;
            foreach (GPButtonInventorySlot s in huecos)
            {
                if (s == null) continue;
                GarfioItem g = s.currentItem as GarfioItem;
                if (g == null) continue;
                // A slot keeps its hook tool only when the tool is unheld and its body reports
                // that same slot.
                bool dentro = g.held == null && g.itemRigidbodyC != null && g.itemRigidbodyC.GetCurrentInventorySlot() == s.transform;
                if (dentro) continue;
                s.currentItem = null;
                Logger.LogWarning("Hook: inventory slot " + s.slotIndex + " still pointed to the " + g.name + " (which is not in it): slot freed");
            }
        }

        // deja el arma a los pies del jugador
        void PonerAPies(GarfioItem h)
        {
            Camera cam = Camera.main;
            // Needs an unheld tool with a body and a camera.
            if (h == null || h.held != null || h.itemRigidbodyC == null || cam == null)
                return;
            Rigidbody rb = h.itemRigidbodyC.GetComponent<Rigidbody>();
            if (rb == null)
                return;
            // 1.3 m below the chest.
            Vector3 pies = Ojos(cam.transform) - Vector3.up * 1.3f;
            // Converts the target from the item's frame into its body's frame, as the pull does.
            Matrix4x4 pasar = rb.transform.localToWorldMatrix * h.transform.worldToLocalMatrix;
            Vector3 pos = pasar.MultiplyPoint3x4(pies);
            rb.velocity = Vector3.zero;
            rb.angularVelocity = Vector3.zero;
            rb.position = pos;
            rb.transform.position = pos;
            Logger.LogDebug("HACHA: puesta a tus pies");
        }

        // pone el objeto en la mano del jugador
        void AlasManos(ShipItem item)
        {
            // Uses the first pointer found in the scene.
            GoPointer puntero = FindObjectOfType<GoPointer>();
            if (puntero == null)
                return;
            // Tries every PickUpItem overload that takes one argument compatible with the item.
            foreach (MethodInfo m in typeof(GoPointer).GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (m.Name != "PickUpItem") continue;
                ParameterInfo[] ps = m.GetParameters();
                // Skips overloads that cannot accept this item type.
                if (ps.Length != 1 || !ps[0].ParameterType.IsAssignableFrom(item.GetType())) continue;
                try
                {
                    m.Invoke(puntero, new object[] { item });
                    Logger.LogDebug("HACHA: te doy '" + item.name + "'");
                }
                catch (Exception e)
                {
                    Logger.LogWarning("HACHA: no he podido darte el objeto: " + (e.InnerException ?? e).Message);
                    continue;
                }
                // Stops after the first overload that succeeds.
                break;
            }
        }

        public void Soltar(string motivo)
        {
            // Calling this again when idle does nothing.
            if (fase == Fase.Nada)
                return;
            Logger.LogDebug("HACHA: " + motivo);
            fase = Fase.Nada;
            objetivo = null;
            cuerpo = null;
            // Destroying the copy also removes its physics components.
            fisica = null;
            if (copia != null)
                Destroy(copia);
            copia = null;
            // The held tool shows again.
            if (lanzadora != null)
                lanzadora.Esconder(false);
            lanzadora = null;
            arma = null;
            if (cuerda != null)
                cuerda.enabled = false;
        }

        // en modo Charged: el boton de soltar lanza el arma con la carga del juego, anula
        // una carga en curso o, con el arma clavada lejos, suelta lo enganchado
        [HarmonyPatch(typeof(GoPointer), "DropItem")]
        static class ParcheLanzar
        {
            /// <summary>
            /// Returning false skips the game's own drop; true lets it run.
            /// </summary>
            static bool Prefix(GoPointer __instance)
            {
                // Outside charged mode the button drops as usual.
                if (!CargaLanzamiento() || Instancia == null)
                    return true;
                // Only hook tools are taken over.
                GarfioItem h = __instance.GetHeldItem() as GarfioItem;
                // A charge in progress is cancelled instead of dropping the tool.
                if (h != null && h.Cargando) { h.CancelarCarga(); Log.LogDebug("CARGA: anulada con el boton de soltar"); return false; }
                // A thrown tool out of reach lets go of its hooked item, unless the pointer is on
                // an inventory slot.
                if (h != null && Instancia.Volando() && h == Instancia.Lanzadora && !Instancia.AMano()
                    && !(Traverse.Create(__instance).Field("pointedAtButton").GetValue<GoPointerButton>() is GPButtonInventorySlot))
                {
                    Instancia.PulsarCargado();
                    return false;
                }
                // Unsold tools, and anything pressed while a throw is active, fall back to the
                // normal drop.
                if (h == null || !h.sold || Instancia.Volando())
                    return true;
                // The game's private charge, read by reflection.
                float f = Traverse.Create(__instance).Field("currentThrowPower").GetValue<float>();
                // Almost no charge means a normal drop.
                if (f <= 0.05f)
                    return true;                 // sin carga: lo suelta el juego
                CargaMira = -1f;               // el indicador de carga se apaga al soltar
                // Throws with the game's charge and skips the drop.
                Instancia.LanzarConFuerza(h, f);
                return false;
            }
        }

        // registra las armas en el directorio de prefabs antes de su Start
        [HarmonyPatch(typeof(PrefabsDirectory), "Start")]
        static class ParcheDirectorio
        {
            /// <summary>
            /// Inserts the weapons before each directory fills its lists.
            /// </summary>
            static void Prefix(PrefabsDirectory __instance) { Insertar(__instance); }
        }

        // tras soltar el arma de la mano: al inventario (o a tus pies) y, si traia algo
        // cerca, te lo pone en la mano
        IEnumerator GuardarYCoger(GarfioItem h, ShipItem traido)
        {
            // Waits one physics step so the game finishes dropping the tool.
            yield return new WaitForFixedUpdate();
            // Stops if the tool was destroyed or picked up again.
            if (h == null || h.held != null)
                yield break;
            // Goes to the inventory if a slot is free, otherwise to the player's feet.
            if (!AlInventario(h))
                PonerAPies(h);
            // Another physics step before handing over the item.
            yield return new WaitForFixedUpdate();
            Camera cam = Camera.main;
            // Hands over the hooked item only if it is unheld and within 3.5 m.
            if (traido != null && traido.held == null && cam != null
                && Vector3.Distance(Ojos(cam.transform), traido.transform.position) < 3.5f)
                AlasManos(traido);
        }

        /// <summary>
        /// The phases of one throw: idle, flying, fishing, hooked and returning.
        /// </summary>
        enum Fase
        {
            Nada,
            Volando,
            Pescando,
            Clavada,
            Volviendo
        }
    }
}
