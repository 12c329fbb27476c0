// Stand-in for the game engine's objects, components, transforms and messages, written from
// what the mod, the other stand-ins, the example and the tests call. Not the engine: a plain
// replacement. Objects loaded from a bundle are assets (not live): they get no messages, are not
// found by FindObjectsOfType and are not hit by casts; Instantiate makes live copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object
    {
        string nombre = "";
        internal bool destruido;

        public virtual string name { get { return nombre; } set { nombre = value; } }

        public static bool operator ==(Object a, Object b)
        {
            bool an = ReferenceEquals(a, null) || a.destruido, bn = ReferenceEquals(b, null) || b.destruido;
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => o != null;
        public override bool Equals(object o) => o is Object u ? this == u : o == null && destruido;
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name;

        public static T Instantiate<T>(T original) where T : Object => Copiar(original, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            T copia = Copiar(original, null);
            Transform t = copia is GameObject g ? g.transform : ((Component)(Object)copia).transform;
            t.position = position;
            t.rotation = rotation;
            return copia;
        }

        static T Copiar<T>(T original, Transform padre) where T : Object
        {
            GameObject origen = original as GameObject ?? ((Component)(Object)original).gameObject;
            Dictionary<Object, Object> mapa = new Dictionary<Object, Object>();
            GameObject copia = Clonar(origen, mapa);
            foreach (KeyValuePair<Object, Object> par in mapa)
                if (par.Value is Component c && !(c is Transform))
                    CopiarCampos((Component)par.Key, c, mapa);
            if (copia.activeInHierarchy)
                foreach (MonoBehaviour mb in copia.GetComponentsInChildren<MonoBehaviour>(true))
                    EngineLoop.Despertar(mb);
            return (T)mapa[original];
        }

        static GameObject Clonar(GameObject origen, Dictionary<Object, Object> mapa)
        {
            // The root copy keeps the original's name, unlike Unity's Instantiate, which appends
            // (Clone) to it.
            GameObject g = new GameObject(origen.name, true, origen.activeSelf);
            mapa[origen] = g;
            mapa[origen.transform] = g.transform;
            g.transform.localPosition = origen.transform.localPosition;
            g.transform.localRotation = origen.transform.localRotation;
            foreach (Component c in origen.componentes)
                if (!(c is Transform))
                    mapa[c] = g.Agregar(c.GetType(), false);
            foreach (Transform h in origen.transform.hijos)
                Clonar(h.gameObject, mapa).transform.SetParent(g.transform, false);
            return g;
        }

        static readonly Type[] sinCopia = { typeof(Object), typeof(Component), typeof(MonoBehaviour), typeof(Transform) };

        /// <summary>
        /// Every instance field is copied by reflection, public or private, serialized or not, and
        /// only references to cloned objects and arrays of engine objects are remapped, so other
        /// reference fields such as lists are shared with the original; Unity copies only
        /// serialized fields, so non-serialized ones start at their defaults.
        /// </summary>
        static void CopiarCampos(Component de, Component a, Dictionary<Object, Object> mapa)
        {
            for (Type t = de.GetType(); t != null && !sinCopia.Contains(t); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    f.SetValue(a, Remapear(f.GetValue(de), mapa));
        }

        static object Remapear(object v, Dictionary<Object, Object> mapa)
        {
            if (v is Object o && mapa.TryGetValue(o, out Object nuevo)) return nuevo;
            if (v is Array arr && typeof(Object).IsAssignableFrom(arr.GetType().GetElementType()))
            {
                Array copia = (Array)arr.Clone();
                for (int i = 0; i < copia.Length; i++) copia.SetValue(Remapear(copia.GetValue(i), mapa), i);
                return copia;
            }
            return v;
        }

        /// <summary>Takes effect at the end of the frame.</summary>
        public static void Destroy(Object obj) { if (obj != null) EngineLoop.pendientes.Add(obj); }

        /// <summary>
        /// The root of the given object is marked, moving its whole hierarchy, whereas Unity's
        /// DontDestroyOnLoad only works on root objects and warns otherwise.
        /// </summary>
        public static void DontDestroyOnLoad(Object obj)
        {
            GameObject g = obj as GameObject ?? (obj as Component)?.gameObject;
            if (g != null) g.transform.root.gameObject.escena = Escena.Permanente;
        }

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object =>
            EngineLoop.vivos.Where(g => !g.destruido && g.activeInHierarchy)
                .SelectMany(g => g.componentes).OfType<T>().Where(c => c != null).ToArray();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> componentes = new List<Component>();
        internal readonly bool vivo;
        internal Escena escena;
        bool activo;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, true, true) { }
        internal GameObject(string name, bool vivo, bool activo)
        {
            this.name = name;
            this.vivo = vivo;
            this.activo = activo;
            transform = new Transform();
            transform.gameObject = this;
            componentes.Add(transform);
            if (vivo)
            {
                escena = Escena.Activa;
                EngineLoop.vivos.Add(this);
            }
        }

        public Transform transform { get; }
        public Scene scene => new Scene(transform.root.gameObject.escena);
        public bool activeSelf => activo;
        public bool activeInHierarchy => activo && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            activo = value;
            if (value && vivo && activeInHierarchy)
                foreach (MonoBehaviour mb in GetComponentsInChildren<MonoBehaviour>())
                    EngineLoop.Despertar(mb);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type tipo) => Agregar(tipo, true);

        internal Component Agregar(Type tipo, bool despertar)
        {
            Component c = (Component)Activator.CreateInstance(tipo, true);
            c.gameObject = this;
            componentes.Add(c);
            if (vivo && despertar && c is MonoBehaviour mb && activeInHierarchy)
                EngineLoop.Despertar(mb);
            return c;
        }

        public T GetComponent<T>() => componentes.Where(c => !c.destruido).OfType<T>().FirstOrDefault();
        public Component GetComponent(Type tipo) => componentes.FirstOrDefault(c => !c.destruido && tipo.IsInstanceOfType(c));
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> lista = new List<T>();
            Recoger(this, includeInactive, lista);
            return lista.ToArray();
        }

        static void Recoger<T>(GameObject g, bool inactivos, List<T> lista)
        {
            if (g.destruido || (!inactivos && !g.activeInHierarchy)) return;
            lista.AddRange(g.componentes.Where(c => !c.destruido).OfType<T>());
            foreach (Transform h in g.transform.hijos) Recoger(h.gameObject, inactivos, lista);
        }

        /// <summary>
        /// Inactive objects are searched too, unlike Unity's GetComponentInParent without
        /// includeInactive, which skips inactive ones.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default(T);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public Component GetComponent(Type tipo) => gameObject.GetComponent(tipo);
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// This is a plain field, so changing it sends no OnEnable or OnDisable, unlike Unity's
        /// enabled property; here it only gates the loop's messages.
        /// </summary>
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool despierto, iniciado;
        public bool useGUILayout = true;

        /// <summary>Runs the routine at once up to its first yield.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine c = new Coroutine { dueno = this, rutina = routine };
            EngineLoop.Avanzar(c);
            if (!c.fin) EngineLoop.rutinas.Add(c);
            return c;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DefaultExecutionOrder : Attribute
    {
        public int order;
        public DefaultExecutionOrder(int order) { this.order = order; }
    }

    public enum Space { World, Self }

    public class Transform : Component
    {
        Vector3 posLocal;
        Quaternion giroLocal = Quaternion.identity;
        Transform padre;
        internal readonly List<Transform> hijos = new List<Transform>();

        public Vector3 localPosition { get { return posLocal; } set { posLocal = value; } }
        public Quaternion localRotation { get { return giroLocal; } set { giroLocal = value; } }
        public Vector3 position
        {
            get { return padre == null ? posLocal : padre.TransformPoint(posLocal); }
            set { posLocal = padre == null ? value : padre.InverseTransformPoint(value); }
        }
        public Quaternion rotation
        {
            get { return padre == null ? giroLocal : padre.rotation * giroLocal; }
            set { giroLocal = padre == null ? value : Quaternion.Inverse(padre.rotation) * value; }
        }
        public Transform parent { get { return padre; } set { SetParent(value, true); } }
        public Transform root { get { Transform t = this; while (t.padre != null) t = t.padre; return t; } }

        public void SetParent(Transform p, bool worldPositionStays = true)
        {
            Vector3 pos = position;
            Quaternion rot = rotation;
            Escena antes = root.gameObject.escena;
            padre?.hijos.Remove(this);
            padre = p;
            p?.hijos.Add(this);
            if (p == null) gameObject.escena = antes;
            if (worldPositionStays) { position = pos; rotation = rot; }
        }

        /// <summary>
        /// Only direct children are matched, by exact name; Unity's Find also walks slash-separated
        /// paths such as a/b.
        /// </summary>
        public Transform Find(string n) => hijos.FirstOrDefault(h => h.name == n && !h.destruido);
        public bool IsChildOf(Transform p)
        {
            for (Transform t = this; t != null; t = t.padre) if (t == p) return true;
            return false;
        }

        public Vector3 TransformPoint(Vector3 p) => position + rotation * p;
        public Vector3 InverseTransformPoint(Vector3 p) => Quaternion.Inverse(rotation) * (p - position);
        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;
        public Vector3 forward => rotation * Vector3.forward;

        public void Rotate(Vector3 eulers, Space relativeTo = Space.Self)
        {
            if (relativeTo == Space.Self) giroLocal = giroLocal * Quaternion.Euler(eulers);
            else rotation = Quaternion.Euler(eulers) * rotation;
        }
        public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self)
        {
            if (relativeTo == Space.Self) giroLocal = giroLocal * Quaternion.AngleAxis(angle, axis);
            else rotation = Quaternion.AngleAxis(angle, axis) * rotation;
        }

        public Matrix4x4 localToWorldMatrix => Matrix4x4.TRS(position, rotation);
        public Matrix4x4 worldToLocalMatrix
        {
            get { Quaternion inv = Quaternion.Inverse(rotation); return Matrix4x4.TRS(-(inv * position), inv); }
        }
    }

    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float segundos;
        public WaitForSeconds(float seconds) { segundos = seconds; }
    }
    public sealed class WaitForFixedUpdate : YieldInstruction { }
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour dueno;
        internal IEnumerator rutina;
        internal object espera;
        internal float hasta;
        internal bool fin;
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
    }

    /// <summary>
    /// The frame loop that whoever plays the host calls once per frame: Start for new behaviours,
    /// the fixed steps (FixedUpdate, the physics step, then routines waiting on WaitForFixedUpdate),
    /// Update, routines, LateUpdate, OnGUI (repaint), then the pending destroys.
    /// </summary>
    public static class EngineLoop
    {
        internal static readonly List<GameObject> vivos = new List<GameObject>();
        internal static readonly List<MonoBehaviour> conductas = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> rutinas = new List<Coroutine>();
        internal static readonly HashSet<Object> pendientes = new HashSet<Object>();
        static readonly Dictionary<(Type, string), MethodInfo> mensajes = new Dictionary<(Type, string), MethodInfo>();
        static float tiempoFijo;

        /// <summary>Exceptions thrown by messages and routines; logged and passed over, as the engine does.</summary>
        public static readonly List<Exception> Exceptions = new List<Exception>();

        /// <summary>Empties the world and starts again at time zero with one loaded scene.</summary>
        public static void Reset()
        {
            foreach (GameObject g in vivos.ToList()) Borrar(g);
            vivos.Clear(); conductas.Clear(); rutinas.Clear(); pendientes.Clear(); Exceptions.Clear();
            Time.time = Time.deltaTime = Time.unscaledTime = tiempoFijo = 0f;
            Time.fixedDeltaTime = 0.02f;
            Input.Limpiar();
            Physics.ignorados.Clear();
            Escena.Reiniciar();
            Shader.Reiniciar();
            GUI.color = Color.white;
            GUI.drawn.Clear();
            Screen.width = 1920;
            Screen.height = 1080;
            Random.InitState(1);
        }

        public static void Frame(float deltaTime = 1f / 60f)
        {
            Iniciar();
            float fin = Time.time + deltaTime;
            while (tiempoFijo + Time.fixedDeltaTime <= fin + 1e-5f)
            {
                tiempoFijo += Time.fixedDeltaTime;
                Time.time = tiempoFijo;
                Time.deltaTime = Time.fixedDeltaTime;
                Enviar("FixedUpdate");
                Physics.Paso(Time.fixedDeltaTime);
                Rutinas(c => c.espera is WaitForFixedUpdate);
            }
            Time.time = fin;
            Time.deltaTime = deltaTime;
            Time.unscaledTime += deltaTime;
            Iniciar();
            Enviar("Update");
            // Only routines that yielded null or a WaitForSeconds resume here, so one that yields
            // a Coroutine or any other object is never resumed, whereas Unity waits for a yielded
            // Coroutine to finish and treats other values as a one-frame wait.
            Rutinas(c => c.espera == null || (c.espera is WaitForSeconds && Time.time >= c.hasta));
            Enviar("LateUpdate");
            GUI.drawn.Clear();
            Event.current = new Event { type = EventType.Repaint };
            Enviar("OnGUI");
            foreach (Object o in pendientes.ToList()) Borrar(o);
            pendientes.Clear();
            Input.FinDeFotograma();
        }

        /// <summary>Plays frames for the given seconds.</summary>
        public static void Run(float seconds, float deltaTime = 1f / 60f)
        {
            for (float t = 0f; t < seconds - 1e-5f; t += deltaTime) Frame(deltaTime);
        }

        /// <summary>
        /// Waking sends only Awake, and the loop never sends OnEnable, OnDisable or OnDestroy, all
        /// of which Unity sends.
        /// </summary>
        internal static void Despertar(MonoBehaviour mb)
        {
            if (mb.despierto) return;
            mb.despierto = true;
            conductas.Add(mb);
            Llamar(mb, "Awake");
        }

        static bool Activa(MonoBehaviour mb) => !mb.destruido && mb.enabled && mb.gameObject.activeInHierarchy;

        static readonly Dictionary<Type, int> ordenes = new Dictionary<Type, int>();

        static int Orden(Type tipo)
        {
            if (!ordenes.TryGetValue(tipo, out int orden))
                ordenes[tipo] = orden = tipo.GetCustomAttribute<DefaultExecutionOrder>(true)?.order ?? 0;
            return orden;
        }

        static IEnumerable<MonoBehaviour> EnOrden() => conductas.Where(Activa).OrderBy(mb => Orden(mb.GetType())).ToList();

        static void Iniciar()
        {
            foreach (MonoBehaviour mb in EnOrden())
                if (!mb.iniciado && Activa(mb)) { mb.iniciado = true; Llamar(mb, "Start"); }
        }

        static void Enviar(string mensaje)
        {
            foreach (MonoBehaviour mb in EnOrden())
                if (mb.iniciado && Activa(mb)) Llamar(mb, mensaje);
        }

        static void Llamar(MonoBehaviour mb, string mensaje)
        {
            Type tipo = mb.GetType();
            if (!mensajes.TryGetValue((tipo, mensaje), out MethodInfo m))
            {
                for (Type t = tipo; t != null && m == null; t = t.BaseType)
                    m = t.GetMethod(mensaje, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                mensajes[(tipo, mensaje)] = m;
            }
            if (m == null) return;
            try
            {
                object r = m.Invoke(mb, null);
                if (r is IEnumerator rutina) mb.StartCoroutine(rutina);
            }
            catch (TargetInvocationException e) { Fallo(tipo.Name + "." + mensaje, e.InnerException); }
        }

        static void Fallo(string donde, Exception e)
        {
            Exceptions.Add(e);
            Console.Error.WriteLine("Exception in " + donde + ": " + e);
        }

        static void Rutinas(Func<Coroutine, bool> lista)
        {
            foreach (Coroutine c in rutinas.ToList())
            {
                if (c.dueno == null || !c.dueno.gameObject.activeInHierarchy) { c.fin = true; continue; }
                if (!c.fin && lista(c)) Avanzar(c);
            }
            rutinas.RemoveAll(c => c.fin);
        }

        internal static void Avanzar(Coroutine c)
        {
            try
            {
                if (!c.rutina.MoveNext()) { c.fin = true; return; }
            }
            catch (Exception e) { Fallo("coroutine of " + c.dueno.GetType().Name, e); c.fin = true; return; }
            c.espera = c.rutina.Current;
            c.hasta = c.espera is WaitForSeconds w ? Time.time + w.segundos : 0f;
        }

        internal static void Borrar(Object o)
        {
            if (o.destruido) return;
            if (o is GameObject g)
            {
                foreach (Transform h in g.transform.hijos.ToList()) Borrar(h.gameObject);
                g.transform.SetParent(null, true);
                foreach (Component c in g.componentes) c.destruido = true;
                vivos.Remove(g);
                g.destruido = true;
            }
            else if (o is Component c && !(c is Transform))
            {
                c.gameObject.componentes.Remove(c);
                c.destruido = true;
            }
            else if (!(o is Component)) o.destruido = true;
            if (o is MonoBehaviour mb) conductas.Remove(mb);
            conductas.RemoveAll(mb2 => mb2.destruido);
        }
    }
}
