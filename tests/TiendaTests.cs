// J2 Shop, J3 Buy and hold, J15 Locate.
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

namespace GarfioMod.Tests
{
    /// <summary>
    /// Covers spawning the axe shop on island 17, buying and holding the axe, the logging when the
    /// scenery root is missing, and the locate key. Each test calls Cargar before it registers and
    /// loads the island; J3 and J15 call Config before Cargar.
    /// </summary>
    public class TiendaTests : Mundo
    {
        const string Isla = "island 17 M (Mount Malefic)";
        /// <summary>
        /// The root's name is the scene name in lower case plus " scenery", and the missing-root
        /// log message must quote it exactly.
        /// </summary>
        const string Raiz = "island 17 M (mount malefic) scenery";

        /// <summary>The axe's island: its root placed so that the shop is a few metres ahead of the player.</summary>
        GameObject raiz;
        /// <summary>
        /// With conRaiz false the builder creates only an object with a different name, so no
        /// object named Raiz exists and raiz stays unset.
        /// </summary>
        void Isla17(bool conRaiz = true)
        {
            SceneManager.RegisterScene(Isla, () =>
            {
                if (!conRaiz) { new GameObject("other scenery"); return; }
                raiz = new GameObject(Raiz);
                raiz.transform.position = new Vector3(412.218f, -3.266f, -281.102f);
                // worldPositionStays is true, so the ground keeps its world placement while moving
                // under the offset root.
                Suelo().transform.SetParent(raiz.transform, true);
            });
        }

        ShopItemSpawner Puesto()
        {
            ShopItemSpawner p = null;
            // The lambda stores the spawner in p as a side effect, so the value found is the one
            // returned; Hasta is given 5f.
            Assert.True(Hasta(() => (p = Object.FindObjectOfType<ShopItemSpawner>()) != null, 5f));
            EngineLoop.Frame();
            return p;
        }

        [Fact]
        public void J2_Al_cargar_la_isla_aparece_un_puesto_bajo_la_raiz_que_ofrece_el_hacha_sin_vender()
        {
            Cargar();
            Isla17();
            SceneManager.LoadScene(Isla);
            ShopItemSpawner p = Puesto();

            Assert.Equal("hacha spawner", p.name);
            Assert.Same(raiz.transform, p.transform.parent);
            // The root is only translated, so this local position is the world point (0, 1, 0): 0
            // − 412.218 = −412.218, 1 + 3.266 = 4.266, 0 + 281.102 = 281.102.
            Assert.Equal(new Vector3(-412.218f, 4.266f, 281.102f), p.transform.localPosition);
            Vector3 esperado = Quaternion.Euler(90f, 25f, 0f) * Vector3.forward;
            Assert.True(Vector3.Distance(esperado, p.transform.rotation * Vector3.forward) < 1e-4f);
            Assert.Same(Plugin.Hacha.Objeto.GetComponent<MeshFilter>().sharedMesh, p.GetComponent<MeshFilter>().sharedMesh);
            // Single throws unless exactly one HachaItem exists, so this also checks that the
            // stock is not duplicated.
            ShipItem stock = Object.FindObjectsOfType<HachaItem>().Single();
            Assert.False(stock.sold);
            Assert.True(Vector3.Distance(p.transform.position, stock.transform.position) < 1e-3f);

            // the scene's load raised again: still one spawner under the root
            GameObject primera = raiz;
            SceneManager.LoadScene(Isla, LoadSceneMode.Additive);
            EngineLoop.Run(2f);
            Assert.Single(primera.GetComponentsInChildren<ShopItemSpawner>());
        }

        [Fact]
        public void Una_raiz_que_no_aparece_se_registra_tras_30_intentos()
        {
            Cargar();
            Isla17(conRaiz: false);
            SceneManager.LoadScene(Isla);
            // The message must be absent after 29 s and present after 31 s, which brackets the 30
            // attempts named in the test.
            EngineLoop.Run(29f, 0.1f);
            Assert.DoesNotContain("TIENDA: no encuentro", Log);
            EngineLoop.Run(2f, 0.1f);
            Assert.Contains("TIENDA: no encuentro " + Raiz, Log);
            Assert.Null(Object.FindObjectOfType<ShopItemSpawner>());
        }

        [Fact]
        public void J3_El_hacha_comprada_va_en_la_mano_con_sus_ajustes_y_la_pulsacion_de_la_compra_no_lanza()
        {
            Config("[Hand position]\nLeft / right = 0.2\nDown / up = -0.1\nCloser / farther = 0.3\n");
            Cargar();
            Isla17();
            SceneManager.LoadScene(Isla);
            ShopItemSpawner p = Puesto();

            // Mouse1 is still held when the axe is picked up. The checks below require that this
            // press leaves CargaMira at −1 and that nothing is flying.
            Input.Press(KeyCode.Mouse1);          // the press that buys
            EngineLoop.Frame();
            ShipItem hacha = p.Buy();
            puntero.PickUpItem(hacha);
            EngineLoop.Run(1.2f);
            Assert.Equal(-1f, Plugin.CargaMira);
            Assert.False(plugin.Volando());

            Transform c = camara.transform;
            // The base hold offsets are 0.6 forward and 0.1 down, and the configured values are
            // added to them. Here that gives 0.9 forward, −0.2 up and 0.2 right.
            Vector3 donde = c.position + c.forward * (0.6f + 0.3f) + c.up * (-0.1f - 0.1f) + c.right * 0.2f;
            Assert.True(Vector3.Distance(donde, hacha.transform.position) < 1e-3f, hacha.transform.position.ToString("F3"));
            Quaternion giro = c.rotation * Quaternion.Euler(90f, 0f, -70f);
            // Checking both the forward and the up vectors fixes the full orientation, not only
            // the pointing direction.
            Assert.True(Vector3.Distance(giro * Vector3.forward, hacha.transform.forward) < 1e-3f);
            Assert.True(Vector3.Distance(giro * Vector3.up, hacha.transform.up) < 1e-3f);

            Input.Release(KeyCode.Mouse1);
            EngineLoop.Run(0.2f);
            // Only a press that begins after the button was released may start charging.
            Input.Press(KeyCode.Mouse1);          // a new press charges
            EngineLoop.Run(0.3f);
            Assert.True(Plugin.CargaMira > 0f);
        }

        [Fact]
        public void J15_La_tecla_de_localizar_registra_escena_raiz_objeto_y_punto_respecto_a_la_raiz()
        {
            Config("[Shop]\nLocate key = J\n");
            Cargar();
            Isla17();
            SceneManager.LoadScene(Isla);
            Mirar(90f);                           // straight down at the ground under the player
            Pulsar(KeyCode.J);

            // The root has no rotation, so the world point (0, 0, −3) maps to (−412.218, 3.266,
            // 278.102) relative to the root.
            Vector3 punto = raiz.transform.InverseTransformPoint(new Vector3(0f, 0f, -3f));
            // Invariant culture with "F3" makes the expected text use a dot and three decimals on
            // any machine locale.
            Assert.Contains("LOCALIZAR: escena '" + Isla + "', raiz '" + Raiz + "', objeto 'ground', punto respecto a la raiz ("
                + punto.x.ToString("F3", System.Globalization.CultureInfo.InvariantCulture) + ", "
                + punto.y.ToString("F3", System.Globalization.CultureInfo.InvariantCulture) + ", "
                + punto.z.ToString("F3", System.Globalization.CultureInfo.InvariantCulture) + ")", Log);
        }
    }
}
