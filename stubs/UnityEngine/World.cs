// Stand-in for the game engine's scenes, camera, screen, input and rendering data (nothing is
// drawn: renderers, materials and the GUI keep what they are given so the host and the tests can
// read it). Written from what the mod, the other stand-ins, the example and the tests call.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal readonly Escena escena;
        internal Scene(Escena e) { escena = e; }
        public string name => escena?.nombre;
        public bool isLoaded => escena != null && escena.cargada;
        public GameObject[] GetRootGameObjects()
        {
            Escena e = escena;
            return !isLoaded ? new GameObject[0] : EngineLoop.vivos.Where(g => !g.destruido && g.transform.parent == null && g.escena == e).ToArray();
        }
    }

    public static class SceneManager
    {
        static readonly Dictionary<string, Action> contenidos = new Dictionary<string, Action>();
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetSceneByName(string name) =>
            new Scene(Escena.cargadas.FirstOrDefault(e => e.cargada && e.nombre == name));

        /// <summary>What a scene holds, given by whoever plays the host as the game's data would be: the builder makes its root objects.</summary>
        public static void RegisterScene(string name, Action build) { contenidos[name] = build; }

        /// <summary>Makes the scene's objects and then raises sceneLoaded; a single-mode load first unloads the other scenes (what is under DontDestroyOnLoad stays).</summary>
        public static void LoadScene(string name, LoadSceneMode mode = LoadSceneMode.Single)
        {
            // An unregistered name throws ArgumentException here, where Unity logs an error and
            // loads nothing.
            if (!contenidos.TryGetValue(name, out Action build)) throw new ArgumentException("Scene '" + name + "' is not known");
            if (mode == LoadSceneMode.Single)
                foreach (Escena e in Escena.cargadas.ToList())
                {
                    foreach (GameObject g in new Scene(e).GetRootGameObjects()) EngineLoop.Borrar(g);
                    e.cargada = false;
                    Escena.cargadas.Remove(e);
                }
            Escena nueva = new Escena(name);
            Escena antes = Escena.Activa;
            Escena.Activa = nueva;
            // The whole load, builder and sceneLoaded included, happens inside this call, where
            // Unity completes a LoadScene in the following frame.
            build();
            if (mode == LoadSceneMode.Additive) Escena.Activa = antes;
            sceneLoaded?.Invoke(new Scene(nueva), mode);
        }

        internal static void Reiniciar() { sceneLoaded = null; contenidos.Clear(); }
    }
}

namespace UnityEngine
{
    using UnityEngine.SceneManagement;

    internal sealed class Escena
    {
        internal static readonly List<Escena> cargadas = new List<Escena>();
        internal static Escena Activa;
        internal static Escena Permanente;
        internal readonly string nombre;
        internal bool cargada = true;

        internal Escena(string nombre) { this.nombre = nombre; cargadas.Add(this); }

        internal static void Reiniciar()
        {
            cargadas.Clear();
            SceneManager.Reiniciar();
            Permanente = new Escena("DontDestroyOnLoad");
            cargadas.Remove(Permanente);
            Activa = new Escena("Main");
        }
    }

    public class Camera : Behaviour
    {
        /// <summary>
        /// Any enabled camera qualifies here, the first one found, whereas Unity returns the first
        /// enabled camera tagged MainCamera.
        /// </summary>
        public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled);
    }

    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public enum KeyCode
    {
        None = 0,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Mouse0 = 323, Mouse1, Mouse2
    }

    /// <summary>Keys and buttons; the host presses and releases them, and what it presses is down from the next frame on.</summary>
    public static class Input
    {
        static readonly HashSet<KeyCode> pulsadas = new HashSet<KeyCode>(), bajadas = new HashSet<KeyCode>(), subidas = new HashSet<KeyCode>();
        public static bool GetKey(KeyCode k) => pulsadas.Contains(k);
        public static bool GetKeyDown(KeyCode k) => bajadas.Contains(k);
        public static bool GetKeyUp(KeyCode k) => subidas.Contains(k);
        public static void Press(KeyCode k) { if (pulsadas.Add(k)) bajadas.Add(k); }
        public static void Release(KeyCode k) { if (pulsadas.Remove(k)) subidas.Add(k); }
        internal static void FinDeFotograma() { bajadas.Clear(); subidas.Clear(); }
        internal static void Limpiar() { pulsadas.Clear(); FinDeFotograma(); }
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> conocidos = new Dictionary<string, Shader>();
        internal readonly HashSet<string> propiedades;
        internal Shader(string nombre, IEnumerable<string> props) { name = nombre; propiedades = new HashSet<string>(props); }

        /// <summary>
        /// Only shaders registered through Registrar are found, and after Reiniciar that is just
        /// Sprites/Default with the single property _Color; Unity can find any shader included in
        /// the build.
        /// </summary>
        public static Shader Find(string name) => conocidos.TryGetValue(name, out Shader s) ? s : null;
        internal static void Registrar(Shader s) { conocidos[s.name] = s; }
        internal static void Reiniciar()
        {
            conocidos.Clear();
            Registrar(new Shader("Sprites/Default", new[] { "_Color" }));
        }
    }

    public class Material : Object
    {
        readonly Dictionary<string, float> numeros = new Dictionary<string, float>();
        readonly HashSet<string> claves = new HashSet<string>();
        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }
        public Shader shader { get; }
        /// <summary>The _Color property.</summary>
        public Color color { get; set; } = Color.white;
        public bool HasProperty(string name) => shader != null && shader.propiedades.Contains(name);
        public void SetFloat(string name, float value) { numeros[name] = value; }
        public float GetFloat(string name) => numeros.TryGetValue(name, out float v) ? v : 0f;
        public void EnableKeyword(string keyword) { claves.Add(keyword); }
        public void DisableKeyword(string keyword) { claves.Remove(keyword); }
        public bool IsKeywordEnabled(string keyword) => claves.Contains(keyword);
    }

    public class Mesh : Object
    {
        Vector3[] puntos = new Vector3[0];
        public bool isReadable { get; internal set; } = true;
        public Vector3[] vertices { get { return (Vector3[])puntos.Clone(); } set { puntos = (Vector3[])value.Clone(); } }
        public Bounds bounds
        {
            get
            {
                if (puntos.Length == 0) return new Bounds(Vector3.zero, Vector3.zero);
                Bounds b = new Bounds(puntos[0], Vector3.zero);
                foreach (Vector3 v in puntos) b.Encapsulate(v);
                return b;
            }
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    namespace Rendering
    {
        public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
    }

    public class Renderer : Behaviour
    {
        Material[] materiales = new Material[0];
        public Material[] sharedMaterials { get { return (Material[])materiales.Clone(); } set { materiales = (Material[])value.Clone(); } }
        public Material material
        {
            // The getter hands back the shared material itself, unlike Unity, where
            // renderer.material makes and returns a per-renderer copy on first access.
            get { return materiales.Length > 0 ? materiales[0] : null; }
            set { if (materiales.Length == 0) materiales = new Material[1]; materiales[0] = value; }
        }
        public Rendering.ShadowCastingMode shadowCastingMode = Rendering.ShadowCastingMode.On;
        public bool receiveShadows = true;
    }

    public class MeshRenderer : Renderer { }

    public class LineRenderer : Renderer
    {
        Vector3[] puntos = new Vector3[0];
        public float widthMultiplier = 1f, startWidth = 1f, endWidth = 1f;
        public bool useWorldSpace = true;
        public int numCapVertices;
        public Color startColor = Color.white, endColor = Color.white;
        public int positionCount { get { return puntos.Length; } set { Array.Resize(ref puntos, value); } }
        public void SetPosition(int index, Vector3 position) { puntos[index] = position; }
        public void SetPositions(Vector3[] positions) { Array.Copy(positions, puntos, Math.Min(positions.Length, puntos.Length)); }
        public Vector3 GetPosition(int index) => puntos[index];
    }

    public class Texture : Object { }
    public class Texture2D : Texture
    {
        public static Texture2D whiteTexture { get; } = new Texture2D { name = "white" };
    }

    public enum EventType { Layout, Repaint }
    public class Event
    {
        public static Event current { get; internal set; } = new Event();
        public EventType type { get; set; } = EventType.Layout;
    }

    /// <summary>Nothing is drawn: each DrawTexture of the frame's OnGUI is recorded with the colour in force.</summary>
    public static class GUI
    {
        public struct Drawn { public Rect rect; public Color color; }
        public static readonly List<Drawn> drawn = new List<Drawn>();
        public static Color color { get; set; } = Color.white;
        public static void DrawTexture(Rect position, Texture image) { drawn.Add(new Drawn { rect = position, color = color }); }
    }
}
