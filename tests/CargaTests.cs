// J1 Load, J13 Colours and the settings file.
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace GarfioMod.Tests
{
    public class CargaTests : Mundo
    {
        /// <summary>
        /// Read afresh on each access, so a check sees the settings file as it is on disk at that
        /// moment, under BepInEx/config in the test folder and named after Plugin.ID.
        /// </summary>
        string Archivo => File.ReadAllText(Path.Combine(carpeta, "BepInEx", "config", Plugin.ID + ".cfg"));

        [Fact]
        public void J1_Awake_escribe_la_config_carga_los_cuatro_garfios_y_los_registra_al_arrancar_el_directorio()
        {
            Directorio();
            Cargar();

            string cfg = Archivo;
            // Each of these settings must be written out as "key = ", the form an entry takes in
            // the file.
            foreach (string clave in new[] { "Left / right", "Down / up", "Closer / farther", "Crosshair", "Trajectory", "Locate key" })
                Assert.Contains(clave + " = ", cfg);
            // Values fixed in code must not reach the file at all; the last test shows they also
            // ignore what a file says.
            foreach (string fija in new[] { "Flight mode", "Aim assist", "Brightness", "NoShine", "Chance", "Distance", "PosX", "Price" })
                Assert.DoesNotContain(fija + " = ", cfg);

            Assert.IsType<HachaItem>(Plugin.Hacha.Objeto.GetComponent<GarfioItem>());
            Assert.IsType<ArponItem>(Plugin.Arpon.Objeto.GetComponent<GarfioItem>());
            Assert.IsType<MikhtafItem>(Plugin.Mikhtaf.Objeto.GetComponent<GarfioItem>());
            Assert.IsType<KaginawaItem>(Plugin.Kaginawa.Objeto.GetComponent<GarfioItem>());
            // The four items take consecutive indices in Plugin.Armas order: index 0 gets 24601
            // and index 3 gets 24604, and each must sit in that directory slot and carry the same
            // prefabIndex.
            for (int i = 0; i < 4; i++)
            {
                Arma a = Plugin.Armas[i];
                Assert.Same(a.Objeto, directorio.directory[24601 + i]);
                Assert.Equal(24601 + i, a.Objeto.GetComponent<SaveablePrefab>().prefabIndex);
                Assert.True(a.Registrado);
            }
            Assert.Equal(4, directorio.shipItems.Count);
            Assert.Equal(300, Plugin.Hacha.Objeto.GetComponent<ShipItem>().value);

            // geometry from the flight prefab: the ring at the narrow end, the axe's edge off the
            // handle line, the harpoon's point furthest along the handle
            Assert.True(Plugin.Hacha.ArgollaLocal.z < 0.05f);
            Assert.Equal(0.14f, Plugin.Hacha.FiloLocal.x, 3);
            Assert.True(Plugin.Hacha.HojaDir.x > 0.9f);
            Assert.Equal(new Vector3(0f, 0f, 1.3f), Plugin.Arpon.FiloLocal);
            Assert.True(Plugin.Arpon.MangoDir.z > 0.99f);
            // The geometry is logged with three decimals per coordinate.
            Assert.Contains("Hacha: argolla (0.000, 0.000, 0.000)", Log);
        }

        [Fact]
        public void Sin_paquete_se_registra_el_error_y_no_se_registra_nada()
        {
            string ruta = Path.Combine(Path.GetDirectoryName(typeof(Plugin).Assembly.Location), "garfio_bundle");
            // The finally puts the bundle back even if loading throws, so the other tests still
            // find it beside the assembly.
            File.Move(ruta, ruta + ".fuera");
            try
            {
                Cargar();
                // A tenth of a second of frames runs before the checks, so registration attempted
                // on later frames is covered too.
                EngineLoop.Run(0.1f);
            }
            finally { File.Move(ruta + ".fuera", ruta); }
            Assert.Matches(@"\[Error:[^\]]*\] No encuentro garfio_bundle", Log);
            Assert.All(Plugin.Armas, a => Assert.False(a.Registrado));
            // Every directory slot must stay null.
            Assert.All(directorio.directory, Assert.Null);
        }

        [Fact]
        public void Una_posicion_ocupada_no_se_pisa_y_un_directorio_ya_arrancado_recibe_los_garfios_y_rellena_su_lista()
        {
            Directorio();
            // A length of 24603 reaches index 24602 only: the harpoon's slot exists and is
            // occupied, while the kaginawa's 24604 lies past the end.
            directorio.directory = new GameObject[24603];
            GameObject otro = new GameObject("otro");
            directorio.directory[24602] = otro;
            EngineLoop.Frame();   // the directory's Start has run before the plug-in
            Assert.Same(directorio, PrefabsDirectory.instance);

            Cargar();

            Assert.Same(otro, directorio.directory[24602]);
            Assert.False(Plugin.Arpon.Registrado);
            Assert.Contains("La posicion 24602 ya esta ocupada", Log);
            Assert.Same(Plugin.Hacha.Objeto, directorio.directory[24601]);
            Assert.Same(Plugin.Kaginawa.Objeto, directorio.directory[24604]);
            // Growing the array to the highest index plus one gives 24604 + 1 = 24605.
            Assert.Equal(24605, directorio.directory.Length);
            Assert.Contains(Plugin.Hacha.Objeto.GetComponent<ShipItem>(), directorio.shipItems);
        }

        [Fact]
        public void J13_Los_colores_pasan_de_lineal_a_gamma_sin_brillo_ni_reflejos()
        {
            Cargar();
            Material m = Plugin.Hacha.Objeto.GetComponent<Renderer>().sharedMaterials[0];
            // The expected values are the linear inputs passed through LinearToGammaSpace,
            // compared to four decimals.
            Assert.Equal(Mathf.LinearToGammaSpace(0.3f), m.color.r, 4);
            Assert.Equal(Mathf.LinearToGammaSpace(0.04f), m.color.b, 4);
            Assert.Equal(0f, m.GetFloat("_Metallic"));
            Assert.Equal(0f, m.GetFloat("_Glossiness"));
            Assert.Equal(0f, m.GetFloat("_SpecularHighlights"));
            Assert.Equal(0f, m.GetFloat("_GlossyReflections"));
            Assert.True(m.IsKeywordEnabled("_SPECULARHIGHLIGHTS_OFF") && m.IsKeywordEnabled("_GLOSSYREFLECTIONS_OFF"));
        }

        [Fact]
        public void Los_valores_fijos_son_los_del_codigo_aunque_el_archivo_diga_otra_cosa_y_una_trayectoria_fuera_de_lista_no_se_toma()
        {
            // The file is written before loading, with fixed values that differ from the code and
            // a trajectory that is not among the allowed choices.
            Config("[Aiming]\nFlight mode = Classic\nAim assist = true\nTrajectory = Sideways\n\n[Colors]\nBrightness = 2\n\n[Hand]\nDistance = 3\n");
            Cargar();
            Assert.Equal("Charged", Plugin.ModoVuelo.Value);
            Assert.False(Plugin.AyudaApuntar.Value);
            Assert.Equal(1f, Plugin.Brillo.Value);
            Assert.Equal(0.6f, Plugin.Hacha.ManoDistancia.Value);
            // The out-of-list Sideways falls back to Arc.
            Assert.Equal("Arc", Plugin.ModoTrayectoria.Value);
            Assert.DoesNotContain("Flight mode", Archivo);
        }
    }
}
