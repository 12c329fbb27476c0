// Stand-in for the game engine's asset bundles. It reads a plain text bundle, one entry a line:
//   shader <name> <property> ...
//   material <name> <shader> _Color=r,g,b,a <property>=<value> ...
//   mesh <name> x,y,z x,y,z ...
//   object <name> <mesh> <material>
// An object becomes an asset GameObject (not live) with a MeshFilter, a MeshRenderer and a
// BoxCollider fitted to its mesh. Lines starting with # are comments.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        readonly Dictionary<string, Object> contenido = new Dictionary<string, Object>();

        /// <summary>Null when the file can't be read as a bundle.</summary>
        public static AssetBundle LoadFromFile(string path)
        {
            try
            {
                AssetBundle b = new AssetBundle { name = Path.GetFileName(path) };
                Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
                Dictionary<string, Material> materiales = new Dictionary<string, Material>();
                Dictionary<string, Mesh> mallas = new Dictionary<string, Mesh>();
                foreach (string linea in File.ReadAllLines(path))
                {
                    string[] p = linea.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    if (p.Length == 0 || p[0].StartsWith("#")) continue;
                    switch (p[0])
                    {
                        case "shader":
                            Shader s = new Shader(p[1], p.Skip(2));
                            Shader.Registrar(s);
                            shaders[p[1]] = s;
                            break;
                        case "material":
                            Material m = new Material(shaders[p[2]]) { name = p[1] };
                            foreach (string[] kv in p.Skip(3).Select(x => x.Split('=')))
                            {
                                float[] n = Numeros(kv[1]);
                                if (kv[0] == "_Color") m.color = new Color(n[0], n[1], n[2], n[3]);
                                else m.SetFloat(kv[0], n[0]);
                            }
                            materiales[p[1]] = m;
                            break;
                        case "mesh":
                            mallas[p[1]] = new Mesh { name = p[1], vertices = p.Skip(2).Select(Numeros).Select(v => new Vector3(v[0], v[1], v[2])).ToArray() };
                            break;
                        case "object":
                            GameObject g = new GameObject(p[1], false, true);
                            Mesh malla = mallas[p[2]];
                            g.AddComponent<MeshFilter>().sharedMesh = malla;
                            g.AddComponent<MeshRenderer>().sharedMaterials = new[] { materiales[p[3]] };
                            BoxCollider caja = g.AddComponent<BoxCollider>();
                            caja.center = malla.bounds.center;
                            caja.size = malla.bounds.size;
                            b.contenido[p[1]] = g;
                            break;
                        default:
                            return null;
                    }
                }
                return b;
            }
            catch (Exception e) when (e is IOException || e is KeyNotFoundException || e is IndexOutOfRangeException || e is FormatException)
            {
                return null;
            }
        }

        static float[] Numeros(string texto) => texto.Split(',').Select(x => float.Parse(x, CultureInfo.InvariantCulture)).ToArray();

        /// <summary>Null when the bundle has no such object of that type.</summary>
        public T LoadAsset<T>(string name) where T : Object => contenido.TryGetValue(name, out Object o) ? o as T : null;
    }
}
