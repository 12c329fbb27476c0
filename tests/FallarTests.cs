// J7 Miss, rest and reel in, J8 Harpoon fishing, J12 World origin shift, J14 Sea height.
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace GarfioMod.Tests
{
    public class FallarTests : Mundo
    {
        /// <summary>
        /// Loads the plug-in, adds the ground unless it is off, makes the player the current boat
        /// unless that is off, and puts in hand the first weapon in Plugin.Armas whose Clave equals
        /// the given key.
        /// </summary>
        GarfioItem Preparar(string clave, bool suelo = true, bool barco = true)
        {
            Cargar();
            if (suelo) Suelo();
            if (barco) GameState.currentBoat = jugador.transform;
            return EnMano(System.Array.Find(Plugin.Armas, a => a.Clave == clave));
        }

        Vector3 Copia => Campo<GameObject>("copia").transform.position;

        /// <summary>
        /// Holds the use button until the plug-in no longer reports a flight, waiting at most 15 s,
        /// then releases it and checks for the return message.
        /// </summary>
        void Recoger()
        {
            Input.Press(KeyCode.Mouse1);
            Assert.True(Hasta(() => !plugin.Volando(), 15f));
            Input.Release(KeyCode.Mouse1);
            Assert.Contains("ha vuelto", Log);
        }

        [Fact]
        public void J7_Un_fallo_rebota_cae_y_se_posa_y_mantener_el_boton_lo_trae_por_el_suelo()
        {
            Preparar("Hacha");
            // A pitch of -10 degrees tilts the camera upward, so the throw arcs over open ground
            // and misses.
            Mirar(-10f);
            Lanzar(0.6f);
            Assert.True(Hasta(() => Log.Contains("rebota y cae"), 3f));
            // Once the private falling flag clears, posVuelta holds the resting point, which
            // should sit on the ground 0.03 above its top and more than 5 m ahead.
            Assert.True(Hasta(() => !Campo<bool>("cayendo"), 3f));
            Vector3 posada = Campo<Vector3>("posVuelta");
            Assert.Equal(0.03f, posada.y, 2);     // on the ground
            Assert.True(posada.z > 5f);
            // Another second of idling must keep the flight alive and leave the resting point
            // where it was.
            EngineLoop.Run(1f);
            Assert.True(plugin.Volando());
            Assert.Equal(posada, Campo<Vector3>("posVuelta"));
            Recoger();
        }

        [Fact]
        public void En_el_mar_junto_al_barco_flota_a_la_altura_de_las_olas_y_se_recoge_por_el_agua()
        {
            // With no ground the throw lands in the sea; the player counts as the boat, and 0.4 m
            // waves let the test check that the height really follows the sea.
            Preparar("Hacha", suelo: false);
            Crest.SampleHeightHelper.waveAmplitude = 0.4f;
            Lanzar(0.6f);
            Assert.True(Hasta(() => Log.Contains("flota en el agua"), 3f));
            EngineLoop.Run(0.5f);
            Vector3 punta = Campo<Vector3>("posVuelta");
            // The point's height must match the sea height at that spot to 3 decimals, and no
            // Rigidbody may be created while a boat is present.
            Assert.Equal(Plugin.AlturaMar(punta), punta.y, 3);
            Assert.Null(Campo<Rigidbody>("fisica"));
            Recoger();
        }

        [Fact]
        public void Sin_barco_pasa_a_cuerpo_fisico_que_flota_en_la_cuerda_y_se_recoge()
        {
            // With neither ground nor boat the weapon must switch to a physics body instead of
            // floating along the waves.
            Preparar("Hacha", suelo: false, barco: false);
            Lanzar(0.6f);
            Assert.True(Hasta(() => Log.Contains("pasa a fisica"), 3f));
            Rigidbody fisica = Campo<Rigidbody>("fisica");
            Assert.NotNull(fisica);
            EngineLoop.Run(6f);
            Assert.InRange(fisica.position.y, -0.4f, 0.3f);     // buoyancy holds it at the surface
            Recoger();
        }

        [Fact]
        public void Mas_de_70_m_lejos_vuelve_a_la_mano()
        {
            Preparar("Hacha");
            Lanzar(0.6f);
            Assert.True(Hasta(() => Log.Contains("rebota y cae"), 3f));
            EngineLoop.Run(1f);
            // Moving the player 80 m back puts them beyond the 70 m limit, and one frame is enough
            // to end the flight.
            jugador.transform.position += new Vector3(0f, 0f, -80f);
            EngineLoop.Frame();
            Assert.False(plugin.Volando());
            Assert.Contains("demasiado lejos", Log);
        }

        /// <summary>Where a throw with this charge comes to rest, from a first throw that is then ended.</summary>
        Vector3 Posada()
        {
            Lanzar(0.6f);
            // The 4 s wait needs all three at once: still flying, no longer falling, and the
            // bounce logged.
            Assert.True(Hasta(() => plugin.Volando() && !Campo<bool>("cayendo") && Log.Contains("rebota"), 4f));
            Vector3 p = Campo<Vector3>("posVuelta");
            plugin.Soltar("prueba");
            EngineLoop.Run(0.3f);
            return p;
        }

        [Theory]
        [InlineData("Mikhtaf", true)]
        [InlineData("Hacha", false)]
        public void El_mikhtaf_engancha_lo_que_queda_a_menos_de_0_7_m_de_donde_cae_y_el_hacha_no(string clave, bool engancha)
        {
            Preparar(clave);
            // A second throw with the same 0.6 s charge is expected to land at this same point.
            Vector3 p = Posada();
            // The crate is 0.5 m to the side of the landing point, inside the 0.7 m reach; centred
            // 0.15 m up with 0.3 m sides, it rests on the ground.
            Caja(new Vector3(p.x + 0.5f, 0.15f, p.z), 0.3f);
            EngineLoop.Frame();
            Lanzar(0.6f);
            EngineLoop.Run(3f);
            Assert.Equal(engancha, Log.Contains("enganchada al caer junto a 'crate'"));
        }

        [Fact]
        public void La_kaginawa_engancha_lo_que_encuentra_al_arrastrarse()
        {
            Preparar("Kaginawa");
            Lanzar(0.6f);
            Assert.True(Hasta(() => plugin.Volando() && !Campo<bool>("cayendo") && Log.Contains("rebota"), 4f));
            Vector3 p = Campo<Vector3>("posVuelta");
            // The crate is 3 m nearer the player along z, so reeling in drags the weapon through
            // it.
            Caja(new Vector3(p.x, 0.15f, p.z - 3f), 0.3f);
            EngineLoop.Frame();
            Input.Press(KeyCode.Mouse1);
            Assert.True(Hasta(() => Log.Contains("enganchada al arrastrar en 'crate'"), 3f));
        }

        [Fact]
        public void J8_El_arpon_que_entra_en_el_mar_saca_un_pez_que_se_guarda_se_engancha_y_se_trae()
        {
            GameObject modelo = new GameObject("fish");
            // The fish template sits 200 m below the scene so that no throw or ray hits it.
            modelo.transform.position = new Vector3(0f, -200f, 0f);
            modelo.AddComponent<BoxCollider>().size = Vector3.one * 0.3f;
            ShipItem pescado = modelo.AddComponent<ShipItem>();
            pescado.floaterHeight = 0.3f;
            pescado.buoyancy = 2f;
            modelo.AddComponent<SaveablePrefab>();
            // OceanFishes is the only fish source, so a caught fish has to be a copy of this
            // template, and that copy keeps the name 'fish'.
            new GameObject("ocean").AddComponent<OceanFishes>().fishes = new[] { modelo };
            Preparar("Arpon", suelo: false);
            // A chance of 100 makes the catch certain, so the test does not depend on chance.
            Plugin.ProbPesca.Value = 100f;
            Lanzar(0.6f);
            Assert.True(Hasta(() => Log.Contains("ARPON: pez clavado"), 4f));
            Assert.Contains("ARPON: cae al mar ... y hay pez!", Log);
            ShipItem pez = Campo<ShipItem>("objetivo");
            Assert.Equal("fish", pez.name);
            // The caught fish must count as bought and be registered for saving, like any other
            // owned item.
            Assert.True(pez.sold);
            Assert.Contains(pez.GetComponent<SaveablePrefab>(), SaveablePrefab.registered);
            // Reeling brings the fish within 2 m of the hand, and picking it up then ends the
            // flight and leaves the fish held.
            Assert.True(Hasta(() => Vector3.Distance(Mano, pez.transform.position) < 2f, 20f));
            puntero.PickUpItem(pez);
            EngineLoop.Frame();
            Assert.False(plugin.Volando());
            Assert.Same(pez, puntero.GetHeldItem());
        }

        [Fact]
        public void Sin_peces_en_el_mar_se_registra_y_el_arpon_flota()
        {
            // The ocean exists but its fishes are never set, which gives the 'no fish here' path.
            new GameObject("ocean").AddComponent<OceanFishes>();
            Preparar("Arpon", suelo: false);
            Plugin.ProbPesca.Value = 100f;
            Lanzar(0.6f);
            Assert.True(Hasta(() => Log.Contains("flota en el agua"), 4f));
            Assert.Contains("ARPON: aqui no hay peces", Log);
        }

        [Fact]
        public void J12_Si_el_juego_desplaza_el_origen_durante_el_vuelo_el_arma_va_con_el_mundo()
        {
            FloatingOriginManager origen = new GameObject("origin").AddComponent<FloatingOriginManager>();
            // Ground and crate are parented to the origin object so that a world shift moves them
            // together, and the crate still lies on the throw path.
            origen.shiftDistance = 3.2f;
            Suelo().transform.SetParent(origen.transform, true);
            Caja(new Vector3(0f, 0.5f, 3f)).transform.SetParent(origen.transform, true);
            Preparar("Hacha", suelo: false);
            // The 1.2 s press aims the throw straight at the crate 3 m ahead.
            Input.Press(KeyCode.Mouse1);
            EngineLoop.Run(1.2f);
            Input.Release(KeyCode.Mouse1);
            Assert.True(Hasta(() => plugin.Volando(), 0.5f));
            EngineLoop.Frame();
            jugador.transform.position += new Vector3(1.5f, 0f, 0f);    // past the shift distance
            EngineLoop.Run(1f);
            // Exactly one shift has to be logged during the flight.
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(Log, "MUNDO: el juego ha desplazado el mundo"));
            // (-1.5, 0, 3) is the negated horizontal position of the player after the move to
            // (1.5, 0.9, -3).
            Assert.Equal(new Vector3(-1.5f, 0f, 3f), origen.transform.position);
            // The axe still hits the crate, so the thrown copy must have moved with the shifted
            // world.
            Assert.Contains("HACHA: clavada en 'crate'", Log);
        }

        [Fact]
        public void J14_La_altura_del_mar_viene_del_ayudante_de_olas()
        {
            Cargar();
            // With zero amplitude the sea is flat at 0; with 0.5 m waves the height is +0.5 at x =
            // 5 and -0.5 at x = 15, to 4 decimals.
            Assert.Equal(0f, Plugin.AlturaMar(new Vector3(5f, 0f, 0f)));
            Crest.SampleHeightHelper.waveAmplitude = 0.5f;
            Assert.Equal(0.5f, Plugin.AlturaMar(new Vector3(5f, 0f, 0f)), 4);
            Assert.Equal(-0.5f, Plugin.AlturaMar(new Vector3(15f, 0f, 0f)), 4);
        }
    }
}
