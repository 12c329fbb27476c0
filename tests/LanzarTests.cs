// J4 Charge and throw with the use button, J5 the game's drop/throw button, J10 Crosshair.
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace GarfioMod.Tests
{
    public class LanzarTests : Mundo
    {
        /// <summary>
        /// The arc colour expected when the throw would hook something; its alpha, 0.9, differs
        /// from the crosshair's 0.95.
        /// </summary>
        static readonly Color Verde = new Color(0.35f, 1f, 0.35f, 0.9f);

        [Fact]
        public void J4_Cargar_un_segundo_y_soltar_lanza_a_1_15_veces_la_velocidad_mas_la_del_barco_con_el_arco_verde_si_engancha()
        {
            Cargar();
            Suelo();
            // A kinematic boat moving 1 m/s along x, set as the current boat, has its velocity
            // added to the throw.
            GameObject barco = new GameObject("boat");
            Rigidbody rb = barco.AddComponent<Rigidbody>();
            rb.isKinematic = true;
            rb.velocity = new Vector3(1f, 0f, 0f);
            GameState.currentBoat = barco.transform;
            EnMano(Plugin.Hacha);

            Input.Press(KeyCode.Mouse1);
            EngineLoop.Run(0.5f);
            // Half a second of charging gives about 0.5, so the charge rises about 1 per second up
            // to a cap.
            Assert.InRange(Plugin.CargaMira, 0.45f, 0.55f);
            LineRenderer linea = Linea("trayectoria"), circulo = Linea("caida");
            Assert.True(linea.enabled && circulo.enabled);
            Assert.Equal(1f, linea.startColor.r);   // white: nothing in the way

            // The crate is added after charging starts, and the line must turn green once the
            // crate lies on the arc.
            Caja(new Vector3(0f, 0.5f, 3f));
            EngineLoop.Run(0.7f);
            // By now 1.2 s have passed, and the charge is capped at 1.
            Assert.Equal(1f, Plugin.CargaMira);
            Assert.Equal(Verde, linea.startColor);
            Assert.Equal(Verde, circulo.startColor);

            Input.Release(KeyCode.Mouse1);
            Assert.True(Hasta(() => plugin.Volando(), 0.5f));
            // With the camera facing +z this gives 14 * 1.15 = 16.1 ahead plus the boat's 1 along
            // x, i.e. (1, 0, 16.1).
            Vector3 esperada = camara.transform.forward * 14f * 1.15f + new Vector3(1f, 0f, 0f);
            Assert.True(Vector3.Distance(esperada, Campo<Vector3>("velVuelo")) < 1e-3f);
            EngineLoop.Frame();
            // One frame after the throw, both the arc and the landing circle are hidden.
            Assert.False(linea.enabled || circulo.enabled);
        }

        [Fact]
        public void Un_toque_corto_no_lanza_y_perder_el_garfio_cargando_anula_la_carga()
        {
            Cargar();
            Suelo();
            GarfioItem h = EnMano(Plugin.Hacha);
            // A one-frame tap of the use button counts as a short touch and does not throw.
            Pulsar(KeyCode.Mouse1);
            EngineLoop.Run(0.3f);
            Assert.Contains("toque corto", Log);
            Assert.False(plugin.Volando());

            Input.Press(KeyCode.Mouse1);
            EngineLoop.Run(0.4f);
            Assert.True(h.Cargando);
            // Taking the tool out of the hand in the middle of a charge must clear Cargando and
            // reset the shared charge to -1, so releasing later throws nothing.
            h.held = null;                        // the game takes it out of the hand
            EngineLoop.Frame();
            Assert.False(h.Cargando);
            Assert.Equal(-1f, Plugin.CargaMira);
            Input.Release(KeyCode.Mouse1);
            EngineLoop.Run(0.3f);
            Assert.False(plugin.Volando());
        }

        /// <summary>
        /// Each mode gives whether the arc is shown and the radius of the landing circle; Off shows
        /// no line at all.
        /// </summary>
        [Theory]
        [InlineData("Arc", true, 0.7f)]
        [InlineData("Landing spot", false, 0.25f)]
        [InlineData("Off", false, 0f)]
        public void La_trayectoria_sigue_su_ajuste(string modo, bool arco, float radio)
        {
            Cargar();
            Suelo();
            Plugin.ModoTrayectoria.Value = modo;
            EnMano(Plugin.Hacha);
            Input.Press(KeyCode.Mouse1);
            EngineLoop.Run(0.3f);
            if (modo == "Off")
            {
                Assert.DoesNotContain(Object.FindObjectsOfType<LineRenderer>(), l => l.enabled);
                return;
            }
            LineRenderer linea = Linea("trayectoria"), circulo = Linea("caida");
            Assert.Equal(arco, linea.enabled);
            Assert.True(circulo.enabled);
            // The arc's last point is the landing point, and the circle's first point lies the
            // mode's radius away from that point raised by 0.03, even when the arc itself is
            // hidden.
            Vector3 caida = linea.GetPosition(linea.positionCount - 1);
            Assert.Equal(0f, caida.y, 1);          // it lands on the ground
            Assert.Equal(radio, Vector3.Distance(circulo.GetPosition(0), caida + Vector3.up * 0.03f), 3);
        }

        /// <summary>
        /// Reads the pointer's private throw power by reflection to compare it with the crosshair's
        /// charge.
        /// </summary>
        float Fuerza() => (float)typeof(GoPointer).GetField("currentThrowPower", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(puntero);

        [Fact]
        public void J5_El_boton_de_soltar_del_juego_carga_la_barra_y_al_soltarlo_lanza_con_esa_fuerza()
        {
            Cargar();
            Suelo();
            GarfioItem h = EnMano(Plugin.Hacha);
            // Holding the game's drop button charges its own throw bar, and the crosshair's charge
            // mirrors it, about 0.6 after 0.6 s.
            Input.Press(KeyCode.Mouse0);
            EngineLoop.Run(0.6f);
            Assert.Equal(Fuerza(), Plugin.CargaMira);
            Assert.InRange(Plugin.CargaMira, 0.55f, 0.65f);
            float f = Fuerza();
            Input.Release(KeyCode.Mouse0);
            EngineLoop.Frame();
            Assert.True(plugin.Volando());
            Assert.Same(h, puntero.GetHeldItem());
            Assert.Equal(-1f, Plugin.CargaMira);
            // Speed is 14 times Lerp(0.35, 1.15, f); for f = 0.6 that is 14 * 0.83 = 11.62, within
            // 0.2.
            Assert.True(Vector3.Distance(camara.transform.forward * 14f * Mathf.Lerp(0.35f, 1.15f, f), Campo<Vector3>("velVuelo")) < 0.2f);
        }

        [Fact]
        public void Soltar_mientras_se_carga_anula_y_sin_fuerza_el_juego_suelta_el_garfio()
        {
            Cargar();
            Suelo();
            GarfioItem h = EnMano(Plugin.Hacha);
            Input.Press(KeyCode.Mouse1);
            EngineLoop.Run(0.3f);
            // A drop press during a use-button charge only cancels the charge, and the tool stays
            // in hand.
            Pulsar(KeyCode.Mouse0);
            Assert.Contains("CARGA: anulada con el boton de soltar", Log);
            Assert.False(h.Cargando);
            Assert.Same(h, puntero.GetHeldItem());
            Input.Release(KeyCode.Mouse1);
            EngineLoop.Run(0.3f);
            Assert.False(plugin.Volando());

            // With no charge pending, the game's own drop goes through and empties the hand.
            puntero.DropItem();
            Assert.Null(h.held);
            Assert.Null(puntero.GetHeldItem());
        }

        [Fact]
        public void Con_algo_enganchado_lejos_soltar_deja_la_presa_y_sigue_la_cuerda()
        {
            Cargar();
            Suelo();
            // The player is the boat, and the crate stays out of reach of the hand, so a drop
            // press lets go of the catch but keeps the rope out and the tool in hand.
            GameState.currentBoat = jugador.transform;
            GarfioItem h = EnMano(Plugin.Hacha);
            ShipItem caja = Caja(new Vector3(0f, 0.5f, 3f));
            Lanzar(1.2f);
            Assert.True(Hasta(() => Log.Contains("clavada en 'crate'"), 1f));
            Pulsar(KeyCode.Mouse0);
            Assert.Contains("sueltas 'crate' (sigues con la cuerda)", Log);
            Assert.True(plugin.Volando());
            Assert.Same(h, puntero.GetHeldItem());
            Assert.Null(Campo<ShipItem>("objetivo"));
        }

        [Fact]
        public void J10_La_cruz_es_blanca_verde_si_engancharia_escalada_a_la_pantalla_y_con_la_barra_al_cargar()
        {
            // The config file is written before Cargar so that the crosshair is on when the
            // plug-in starts.
            Config("[Aiming]\nCrosshair = true\n");
            Cargar();
            Suelo();
            // 2160 lines is twice 1080, so every crosshair size is doubled.
            Screen.height = 2160;
            EngineLoop.Frame();
            Assert.Empty(GUI.drawn);              // no tool in hand

            EnMano(Plugin.Hacha);
            EngineLoop.Run(0.2f);
            // Eight rectangles are drawn with a tool in hand; index 7 is white when nothing would
            // be hooked, and index 4 is an arm whose left edge lies 6 plus its 14 width left of
            // the screen centre.
            Assert.Equal(8, GUI.drawn.Count);
            Assert.Equal(new Color(1f, 1f, 1f, 0.85f), GUI.drawn[7].color);
            Rect brazo = GUI.drawn[4].rect;
            Assert.Equal(14f, brazo.width);       // 7 px at 1080 lines, doubled
            Assert.Equal(Screen.width / 2f - 6f - 14f, brazo.x);

            Caja(new Vector3(0f, 0.5f, 3f));
            EngineLoop.Run(0.2f);
            Assert.Equal(new Color(0.35f, 1f, 0.35f, 0.95f), GUI.drawn[7].color);

            Input.Press(KeyCode.Mouse1);
            EngineLoop.Run(0.5f);
            // Charging adds two rectangles, the last being a bar 88 times the charge wide, e.g. 44
            // at half charge.
            Assert.Equal(10, GUI.drawn.Count);
            Assert.Equal(88f * Plugin.CargaMira, GUI.drawn[9].rect.width, 3);

            // Turning the crosshair setting off clears all drawing on the next frame.
            Plugin.PuntoMira.Value = false;
            EngineLoop.Frame();
            Assert.Empty(GUI.drawn);
        }
    }
}
