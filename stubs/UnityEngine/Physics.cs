// Stand-in for the game engine's physics: colliders, casts and rigidbodies, written from what the
// mod, the other stand-ins, the example and the tests call. Not the engine's solver: casts find
// real answers by sphere tracing the colliders' exact distance fields (boxes and upright
// capsules), and bodies move under gravity and forces with each step swept against the other
// colliders, stopping at the first contact and losing their speed into that surface.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }
    public enum ForceMode { Force, Acceleration }
    public enum RigidbodyInterpolation { None, Interpolate, Extrapolate }
    public enum CollisionDetectionMode { Discrete, Continuous, ContinuousDynamic, ContinuousSpeculative }

    public struct RaycastHit
    {
        public Collider collider;
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        public Transform transform => collider != null ? collider.transform : null;
    }

    public abstract class Collider : Behaviour
    {
        public bool isTrigger;
        /// <summary>Signed distance from a world point to the surface (negative inside).</summary>
        internal abstract float Distancia(Vector3 p);
        public abstract Bounds bounds { get; }
        public abstract Vector3 ClosestPoint(Vector3 position);
        /// <summary>Points on the shape that a moving body sweeps against the others (a capsule, the player's, never moves as a body).</summary>
        internal virtual IEnumerable<Vector3> Muestras() => Enumerable.Empty<Vector3>();

        internal Vector3 Normal(Vector3 p)
        {
            const float e = 1e-3f;
            return new Vector3(Distancia(p + Vector3.right * e) - Distancia(p - Vector3.right * e),
                               Distancia(p + Vector3.up * e) - Distancia(p - Vector3.up * e),
                               Distancia(p + Vector3.forward * e) - Distancia(p - Vector3.forward * e)).normalized;
        }
    }

    /// <summary>A box in its transform's space; BoxCollider and MeshCollider (its mesh's box).</summary>
    public abstract class ColliderDeCaja : Collider
    {
        internal abstract Bounds Caja { get; }

        internal override float Distancia(Vector3 p)
        {
            Bounds c = Caja;
            Vector3 l = transform.InverseTransformPoint(p) - c.center;
            Vector3 q = new Vector3(Math.Abs(l.x), Math.Abs(l.y), Math.Abs(l.z)) - c.extents;
            float fuera = Vector3.Max(q, Vector3.zero).magnitude;
            return fuera + Math.Min(Math.Max(q.x, Math.Max(q.y, q.z)), 0f);
        }

        public override Vector3 ClosestPoint(Vector3 position) =>
            transform.TransformPoint(Caja.ClosestPoint(transform.InverseTransformPoint(position)));

        internal override IEnumerable<Vector3> Muestras()
        {
            Bounds c = Caja;
            for (int i = 0; i < 8; i++)
                yield return transform.TransformPoint(c.center + new Vector3(
                    (i & 1) == 0 ? -c.extents.x : c.extents.x, (i & 2) == 0 ? -c.extents.y : c.extents.y, (i & 4) == 0 ? -c.extents.z : c.extents.z));
            yield return transform.TransformPoint(c.center - new Vector3(0f, c.extents.y, 0f));
        }

        public override Bounds bounds
        {
            get
            {
                List<Vector3> esquinas = Muestras().Take(8).ToList();
                Bounds b = new Bounds(esquinas[0], Vector3.zero);
                foreach (Vector3 v in esquinas) b.Encapsulate(v);
                return b;
            }
        }
    }

    public class BoxCollider : ColliderDeCaja
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
        internal override Bounds Caja => new Bounds(center, size);
    }

    public class MeshCollider : ColliderDeCaja
    {
        public bool convex;
        public Mesh sharedMesh;
        internal override Bounds Caja
        {
            get
            {
                Mesh m = sharedMesh ?? GetComponent<MeshFilter>()?.sharedMesh;
                return m != null ? m.bounds : new Bounds(Vector3.zero, Vector3.zero);
            }
        }
    }

    /// <summary>An upright capsule.</summary>
    public class CharacterController : Collider
    {
        public Vector3 center;
        public float height = 2f;
        public float radius = 0.5f;

        void Segmento(out Vector3 a, out Vector3 b)
        {
            float medio = Math.Max(0f, height * 0.5f - radius);
            a = transform.TransformPoint(center - Vector3.up * medio);
            b = transform.TransformPoint(center + Vector3.up * medio);
        }

        Vector3 EnSegmento(Vector3 p)
        {
            Segmento(out Vector3 a, out Vector3 b);
            Vector3 ab = b - a;
            float t = ab.sqrMagnitude < 1e-10f ? 0f : Mathf.Clamp01(Vector3.Dot(p - a, ab) / ab.sqrMagnitude);
            return a + ab * t;
        }

        internal override float Distancia(Vector3 p) => Vector3.Distance(p, EnSegmento(p)) - radius;

        public override Vector3 ClosestPoint(Vector3 position)
        {
            Vector3 s = EnSegmento(position);
            Vector3 d = position - s;
            return d.magnitude <= radius ? position : s + d.normalized * radius;
        }

        public override Bounds bounds
        {
            get
            {
                Segmento(out Vector3 a, out Vector3 b);
                Bounds r = new Bounds(a, Vector3.one * radius * 2f);
                r.Encapsulate(b + Vector3.one * radius);
                r.Encapsulate(b - Vector3.one * radius);
                return r;
            }
        }
    }

    public class Rigidbody : Component
    {
        Vector3 vel;
        Vector3 aceleracion, aceleracionGiro;
        bool dormido;
        float quieto;
        public Vector3 angularVelocity;
        public float mass = 1f;
        public float drag;
        public float angularDrag = 0.05f;
        public bool isKinematic;
        /// <summary>
        /// interpolation and collisionDetectionMode are stored but never read: every step sweeps
        /// the same way and moves the transform directly, unlike Unity, which interpolates rendered
        /// poses and picks discrete or continuous detection by these fields.
        /// </summary>
        public RigidbodyInterpolation interpolation;
        public CollisionDetectionMode collisionDetectionMode;

        public Vector3 velocity { get { return vel; } set { vel = value; WakeUp(); } }
        public Vector3 position { get { return transform.position; } set { transform.position = value; } }

        internal Collider[] Propios => GetComponentsInChildren<Collider>().Where(c => c.enabled && !c.isTrigger).ToArray();

        /// <summary>
        /// This stub takes the centre of the combined bounds of the body's own colliders, or the
        /// position when there are none, unlike Unity, which derives the centre of mass from the
        /// colliders' shapes and volumes.
        /// </summary>
        public Vector3 worldCenterOfMass
        {
            get
            {
                Collider[] propios = Propios;
                if (propios.Length == 0) return position;
                Bounds b = propios[0].bounds;
                foreach (Collider c in propios) { b.Encapsulate(c.bounds.min); b.Encapsulate(c.bounds.max); }
                return b.center;
            }
        }

        /// <summary>
        /// One scalar stands in for Unity's per-axis inertia tensor, built only from the first
        /// collider's bounds; for example mass 1 and extents (0.5, 0.5, 0.5) give 1 × 0.75 × 2 / 9
        /// ≈ 0.167, with 0.001 as the floor.
        /// </summary>
        float Inercia
        {
            get
            {
                Collider[] propios = Propios;
                Vector3 e = propios.Length > 0 ? propios[0].bounds.extents : Vector3.one * 0.5f;
                return Math.Max(1e-3f, mass * e.sqrMagnitude * 2f / 9f);
            }
        }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            aceleracion += mode == ForceMode.Force ? force / mass : force;
            WakeUp();
        }

        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
        {
            AddForce(force, mode);
            Vector3 f = mode == ForceMode.Force ? force : force * mass;
            aceleracionGiro += Vector3.Cross(position - worldCenterOfMass, f) / Inercia;
        }

        public Vector3 GetPointVelocity(Vector3 worldPoint) => vel + Vector3.Cross(angularVelocity, worldPoint - worldCenterOfMass);

        public void WakeUp() { dormido = false; quieto = 0f; }

        internal void Paso(float dt)
        {
            if (isKinematic || dormido) { aceleracion = aceleracionGiro = Vector3.zero; return; }
            vel += (Physics.gravity + aceleracion) * dt;
            angularVelocity += aceleracionGiro * dt;
            aceleracion = aceleracionGiro = Vector3.zero;
            vel *= Mathf.Clamp01(1f - drag * dt);
            angularVelocity *= Mathf.Clamp01(1f - angularDrag * dt);
            float w = angularVelocity.magnitude;
            if (w > 1e-5f)
            {
                Vector3 centro = worldCenterOfMass;
                Quaternion giro = Quaternion.AngleAxis(w * dt * Mathf.Rad2Deg, angularVelocity);
                transform.rotation = giro * transform.rotation;
                transform.position = centro + giro * (transform.position - centro);
            }
            Physics.Mover(this, vel * dt, ref vel, ref angularVelocity);
            // A body here sleeps after more than 2 seconds with both squared speeds under 1e-4,
            // unlike Unity, which compares a mass-normalised kinetic energy with sleepThreshold.
            quieto = vel.sqrMagnitude < 1e-4f && angularVelocity.sqrMagnitude < 1e-4f ? quieto + dt : 0f;
            if (quieto > 2f) dormido = true;
        }
    }

    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);
        internal static readonly HashSet<(Collider, Collider)> ignorados = new HashSet<(Collider, Collider)>();
        const float Piel = 0.002f;

        public static void IgnoreCollision(Collider a, Collider b, bool ignore = true)
        {
            if (ignore) { ignorados.Add((a, b)); ignorados.Add((b, a)); }
            else { ignorados.Remove((a, b)); ignorados.Remove((b, a)); }
        }

        static IEnumerable<Collider> Activos(QueryTriggerInteraction q) =>
            Object.FindObjectsOfType<Collider>().Where(c => c.enabled && !(c.isTrigger && q == QueryTriggerInteraction.Ignore));

        /// <summary>Sphere tracing along the ray; a start inside the (widened) shape is reported with distance 0.</summary>
        static bool Trazar(Collider c, Vector3 o, Vector3 d, float radio, float max, out RaycastHit hit, out bool dentro)
        {
            hit = default(RaycastHit);
            dentro = c.Distancia(o) - radio <= 0f;
            if (dentro) return true;
            float t = 0f;
            for (int i = 0; i < 400 && t <= max; i++)
            {
                Vector3 p = o + d * t;
                float s = c.Distancia(p) - radio;
                if (s < 1e-4f)
                {
                    Vector3 n = c.Normal(p);
                    hit = new RaycastHit { collider = c, distance = t, normal = n, point = p - n * (s + radio) };
                    return true;
                }
                t += s;
            }
            return false;
        }

        static List<RaycastHit> Lanzar(Vector3 o, Vector3 d, float radio, float max, QueryTriggerInteraction q)
        {
            List<RaycastHit> lista = new List<RaycastHit>();
            d = d.normalized;
            foreach (Collider c in Activos(q))
            {
                if (!Trazar(c, o, d, radio, max, out RaycastHit h, out bool dentro)) continue;
                if (dentro)
                {
                    // A ray does not see a shape it starts in; a sphere reports distance 0 and point zero.
                    if (radio > 0f) lista.Add(new RaycastHit { collider = c, distance = 0f, point = Vector3.zero, normal = -d });
                    continue;
                }
                lista.Add(h);
            }
            return lista;
        }

        static int Llenar<T>(List<T> lista, T[] results)
        {
            int n = Math.Min(lista.Count, results.Length);
            for (int i = 0; i < n; i++) results[i] = lista[i];
            return n;
        }

        /// <summary>
        /// layerMask is ignored by this and every other cast and overlap in this stub, so all
        /// enabled colliders are tested; Unity skips colliders whose layer is not in the mask.
        /// </summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
            int layerMask = ~0, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            List<RaycastHit> lista = Lanzar(origin, direction, 0f, maxDistance, queryTriggerInteraction);
            hitInfo = lista.OrderBy(h => h.distance).FirstOrDefault();
            return lista.Count > 0;
        }

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity,
            int layerMask = ~0, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Lanzar(origin, direction, 0f, maxDistance, queryTriggerInteraction).ToArray();

        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance = float.PositiveInfinity,
            int layerMask = ~0, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Llenar(Lanzar(origin, direction, 0f, maxDistance, queryTriggerInteraction), results);

        public static int SphereCastNonAlloc(Vector3 origin, float radius, Vector3 direction, RaycastHit[] results, float maxDistance = float.PositiveInfinity,
            int layerMask = ~0, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Llenar(Lanzar(origin, direction, radius, maxDistance, queryTriggerInteraction), results);

        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = ~0,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Llenar(Activos(queryTriggerInteraction).Where(c => c.Distancia(position) <= radius).ToList(), results);

        /// <summary>The distance field of a convex shape is convex along the segment, so a ternary search finds its least value.</summary>
        public static int OverlapCapsuleNonAlloc(Vector3 point0, Vector3 point1, float radius, Collider[] results, int layerMask = ~0,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Llenar(Activos(queryTriggerInteraction).Where(c =>
            {
                float a = 0f, b = 1f;
                for (int i = 0; i < 50; i++)
                {
                    float m1 = a + (b - a) / 3f, m2 = b - (b - a) / 3f;
                    if (c.Distancia(Vector3.Lerp(point0, point1, m1)) < c.Distancia(Vector3.Lerp(point0, point1, m2))) b = m2; else a = m1;
                }
                return c.Distancia(Vector3.Lerp(point0, point1, (a + b) / 2f)) <= radius;
            }).ToList(), results);
        }

        internal static void Paso(float dt)
        {
            foreach (Rigidbody rb in Object.FindObjectsOfType<Rigidbody>()) rb.Paso(dt);
        }

        /// <summary>Moves the body by the step, swept against the other colliders: it stops at the first contact, loses its speed into that surface (with some friction) and slides on along it.</summary>
        internal static void Mover(Rigidbody rb, Vector3 paso, ref Vector3 vel, ref Vector3 giro)
        {
            Collider[] propios = rb.Propios;
            List<Collider> otros = Activos(QueryTriggerInteraction.Ignore).Where(c => !c.transform.IsChildOf(rb.transform)).ToList();
            for (int iter = 0; iter < 3 && paso.sqrMagnitude > 1e-12f; iter++)
            {
                float largo = paso.magnitude;
                Vector3 dir = paso / largo;
                float mejor = largo;
                Vector3 normal = Vector3.zero;
                foreach ((Vector3 p, Collider c) in Pares(propios, otros))
                {
                    float s0 = c.Distancia(p);
                    if (s0 <= Piel)
                    {
                        Vector3 n0 = c.Normal(p);
                        if (Vector3.Dot(dir, n0) < -1e-4f) { mejor = 0f; normal = n0; }
                        continue;
                    }
                    if (Trazar(c, p, dir, 0f, largo + Piel, out RaycastHit h, out bool dentro) && !dentro && h.distance - Piel < mejor)
                    {
                        mejor = Math.Max(0f, h.distance - Piel);
                        normal = h.normal;
                    }
                }
                rb.transform.position += dir * mejor;
                if (normal == Vector3.zero) break;
                float vn = Vector3.Dot(vel, normal);
                if (vn < 0f)
                {
                    vel -= normal * vn;
                    // Friction is a fixed 0.4 of the speed lost into the surface and nothing
                    // bounces, unlike Unity, which takes friction and bounciness from the physic
                    // materials; for example vn = -5 and a remaining speed of 3 give freno = 2, so
                    // the speed drops to 1.
                    float vt = vel.magnitude, freno = 0.4f * -vn;
                    vel = vt <= freno ? Vector3.zero : vel * (1f - freno / vt);
                    giro *= 0.8f;
                }
                paso = dir * (largo - mejor);
                float pn = Vector3.Dot(paso, normal);
                if (pn < 0f) paso -= normal * pn;
            }
            // What a turn pushed into another collider is pushed back out.
            Vector3 salida = Vector3.zero;
            foreach ((Vector3 p, Collider c) in Pares(propios, otros))
            {
                float s = c.Distancia(p);
                if (s < -Piel && -s > salida.magnitude && -s < 0.25f) salida = c.Normal(p) * -s;
            }
            rb.transform.position += salida;
        }

        /// <summary>Each sample point of the body's own colliders with each other collider that pair does not ignore.</summary>
        static IEnumerable<(Vector3, Collider)> Pares(Collider[] propios, List<Collider> otros) =>
            from propio in propios
            from p in propio.Muestras()
            from c in otros
            where !ignorados.Contains((propio, c))
            select (p, c);
    }
}
