// The host's part for the tests: a clean world on the stand-ins for each test, the player, the
// ground, crates, the plug-in loaded as the loader loads it, and the mod's log.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using GarfioMod;
using HarmonyLib;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GarfioMod.Tests
{
    /// <summary>
    /// xUnit creates one instance per test and calls Dispose after it, so the constructor and
    /// Dispose frame every test; tests run one at a time because they share statics, the console
    /// and the current directory.
    /// </summary>
    public abstract class Mundo : IDisposable
    {
        /// <summary>
        /// Captures everything written to the console from the constructor on; Log returns it as
        /// one string.
        /// </summary>
        readonly StringWriter log = new StringWriter();
        readonly TextWriter salida = Console.Out;
        /// <summary>
        /// A unique temp folder per test, made the current directory so that the relative config
        /// path used by Config lands inside it.
        /// </summary>
        protected readonly string carpeta = Path.Combine(Path.GetTempPath(), "garfio-" + Guid.NewGuid().ToString("N"));
        protected GameObject jugador, camara;
        protected GoPointer puntero;
        protected PrefabsDirectory directorio;
        protected Plugin plugin;

        protected Mundo()
        {
            // These statics outlive the test instances, so each is reset here to keep one test's
            // state out of the next.
            EngineLoop.Reset();
            Directory.CreateDirectory(carpeta);
            Environment.CurrentDirectory = carpeta;
            Console.SetOut(log);
            Plugin.Instancia = null; Plugin.EnMano = null; Plugin.CargaMira = -1f; Plugin.TirandoCuerda = false;
            Plugin.TipoAttachable = null; Plugin.PropPosColgado = Plugin.PropGiroColgado = null;
            PrefabsDirectory.instance = null; FloatingOriginManager.instance = null;
            GPButtonInventorySlot.inventorySlots = null;
            Refs.charController = null; Refs.observerMirror = null;
            GameState.currentBoat = GameState.lastBoat = null;
            SaveablePrefab.registered.Clear();
            Crest.SampleHeightHelper.waveAmplitude = 0f;

            jugador = new GameObject("Player");
            // With a 1.8 m controller centred at 0.9, the feet stand on the ground top at 0, and
            // the camera 0.7 higher sits at eye height 1.6.
            jugador.transform.position = new Vector3(0f, 0.9f, -3f);
            CharacterController cc = jugador.AddComponent<CharacterController>();
            cc.height = 1.8f;
            cc.radius = 0.3f;
            Refs.charController = cc;
            camara = new GameObject("Main Camera");
            camara.transform.SetParent(jugador.transform, false);
            camara.transform.localPosition = new Vector3(0f, 0.7f, 0f);
            camara.AddComponent<Camera>();
            puntero = camara.AddComponent<GoPointer>();
            Object.DontDestroyOnLoad(jugador);
        }

        public void Dispose()
        {
            // Removes the plug-in's patches so they do not carry over, restores the console, and
            // leaves the folder before deleting it; an IOException during the delete is ignored.
            new Harmony(Plugin.ID).UnpatchAll(Plugin.ID);
            Console.SetOut(salida);
            Environment.CurrentDirectory = Path.GetTempPath();
            try { Directory.Delete(carpeta, true); } catch (IOException) { }
        }

        protected string Log => log.ToString();

        /// <summary>
        /// The hand point is 0.4 m ahead of the camera, 0.3 m below it and 0.2 m to its right.
        /// </summary>
        protected Vector3 Mano => camara.transform.position + camara.transform.forward * 0.4f - camara.transform.up * 0.3f + camara.transform.right * 0.2f;

        protected void Directorio()
        {
            GameObject g = new GameObject("Prefabs");
            Object.DontDestroyOnLoad(g);
            directorio = g.AddComponent<PrefabsDirectory>();
            // Ten empty entries in the prefab directory.
            directorio.directory = new GameObject[10];
        }

        /// <summary>As the loader: its manager object, kept across scenes, and AddComponent&lt;Plugin&gt;().</summary>
        protected Plugin Cargar(bool conDirectorio = true)
        {
            // A directory is created only when asked for and none exists yet.
            if (conDirectorio && directorio == null) Directorio();
            GameObject g = new GameObject("BepInEx_Manager");
            Object.DontDestroyOnLoad(g);
            plugin = g.AddComponent<Plugin>();
            // One frame lets the new plug-in's start-up run before the test goes on.
            EngineLoop.Frame();
            return plugin;
        }

        protected void Config(string texto)
        {
            Directory.CreateDirectory(Path.Combine(carpeta, "BepInEx", "config"));
            // The file name is the plug-in ID plus .cfg, inside BepInEx/config under the test
            // folder.
            File.WriteAllText(Path.Combine(carpeta, "BepInEx", "config", Plugin.ID + ".cfg"), texto);
        }

        protected static BoxCollider Suelo(float alto = 0f)
        {
            BoxCollider b = new GameObject("ground").AddComponent<BoxCollider>();
            // A 1 m thick box of 300 by 300 m, centred 0.5 below alto, so its top lies at alto.
            b.transform.position = new Vector3(0f, alto - 0.5f, 0f);
            b.size = new Vector3(300f, 1f, 300f);
            return b;
        }

        protected static ShipItem Caja(Vector3 donde, float lado = 1f, bool vendida = true)
        {
            GameObject c = new GameObject("crate");
            c.transform.position = donde;
            c.AddComponent<BoxCollider>().size = Vector3.one * lado;
            ShipItem s = c.AddComponent<ShipItem>();
            // vendida false marks the crate as store goods, which the hook refuses; every crate
            // has a mass of 5.
            s.sold = vendida;
            s.mass = 5f;
            return s;
        }

        /// <summary>A bought copy of the tool, in hand.</summary>
        protected GarfioItem EnMano(Arma a)
        {
            // A copy is instantiated so the template stays untouched, and one frame lets the copy
            // start before it is picked up.
            GarfioItem g = Object.Instantiate(a.Objeto).GetComponent<GarfioItem>();
            g.sold = true;
            EngineLoop.Frame();
            puntero.PickUpItem(g);
            EngineLoop.Frame();
            return g;
        }

        /// <summary>
        /// A negative pitch tilts the camera up, and giro turns it about the vertical axis.
        /// </summary>
        protected void Mirar(float abajo, float giro = 0f) { camara.transform.localRotation = Quaternion.Euler(abajo, giro, 0f); }

        /// <summary>Holds the use button for the given time and releases it.</summary>
        protected void Lanzar(float segundos)
        {
            Input.Press(KeyCode.Mouse1);
            EngineLoop.Run(segundos);
            Input.Release(KeyCode.Mouse1);
            EngineLoop.Frame();
        }

        /// <summary>
        /// Holds the key for exactly one frame, then plays a frame after the release.
        /// </summary>
        protected static void Pulsar(KeyCode k)
        {
            Input.Press(k);
            EngineLoop.Frame();
            Input.Release(k);
            EngineLoop.Frame();
        }

        /// <summary>Plays frames until the condition holds, for at most the given seconds.</summary>
        protected static bool Hasta(Func<bool> cond, float segundos, float dt = 1f / 60f)
        {
            // The condition is checked before each step and once more after the loop, so it
            // returns true as soon as it holds; with zero seconds only the final check runs.
            for (float t = 0f; t < segundos; t += dt)
            {
                if (cond()) return true;
                EngineLoop.Frame(dt);
            }
            return cond();
        }

        /// <summary>
        /// Single throws unless exactly one LineRenderer has this name.
        /// </summary>
        protected static LineRenderer Linea(string nombre) => Object.FindObjectsOfType<LineRenderer>().Single(l => l.name == nombre);

        /// <summary>
        /// Reads a private instance field of the current plug-in by name; an unknown name makes
        /// GetField return null, and the call then throws.
        /// </summary>
        protected T Campo<T>(string nombre) =>
            (T)typeof(Plugin).GetField(nombre, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(plugin);
    }
}
