// J6 Hook and pull, J9 Let go mid-throw.
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace GarfioMod.Tests
{
    /// <summary>
    /// Every test here starts from a loaded plug-in, the ground and a grappling axe in hand,
    /// through Preparar.
    /// </summary>
    public class GancharTests : Mundo
    {
        GarfioItem Preparar()
        {
            Cargar();
            Suelo();
            return EnMano(Plugin.Hacha);
        }

        /// <summary>Another player's hand holding the item at the given place.</summary>
        static GoPointer OtraMano(ShipItem item, Vector3 donde)
        {
            GoPointer otro = new GameObject("other hand").AddComponent<GoPointer>();
            otro.transform.position = donde - Vector3.forward * item.holdDistance;
            EngineLoop.Frame();
            otro.PickUpItem(item);
            return otro;
        }

        [Fact]
        public void J6_Un_lanzamiento_que_da_en_una_caja_suelta_la_engancha_la_trae_y_cogerla_acaba_el_lanzamiento()
        {
            Preparar();
            ShipItem caja = Caja(new Vector3(0f, 0.5f, 3f));
            Rigidbody rb = null;
            // rb is assigned inside the condition so that it can be used later; a kinematic body
            // means the crate has come to rest.
            Assert.True(Hasta(() => (rb = caja.GetComponent<Rigidbody>()) != null && rb.isKinematic, 3f));   // resting

            Lanzar(1.2f);
            Assert.True(Hasta(() => Log.Contains("HACHA: clavada en 'crate'"), 1f));
            // The hit parents the thrown copy to the crate, and the hook also wakes the crate's
            // body so that it can be pulled.
            Assert.Same(caja.transform, Campo<GameObject>("copia").transform.parent);
            Assert.False(rb.isKinematic);         // woken
            // Pulling must bring the crate within 1.5 m of the hand within 10 s while the flight
            // goes on.
            Assert.True(Hasta(() => Vector3.Distance(Mano, caja.transform.position) < 1.5f, 10f));
            Assert.True(plugin.Volando());

            // Another player's hand picking up the crate ends the throw and destroys the copy.
            OtraMano(caja, caja.transform.position);
            EngineLoop.Frame();
            Assert.False(plugin.Volando());
            Assert.Contains("HACHA: lo has cogido", Log);
            Assert.Null(Campo<GameObject>("copia"));
        }

        [Fact]
        public void Pasar_a_menos_de_25_cm_engancha_y_40_s_sin_acercarse_lo_suelta()
        {
            Preparar();
            ShipItem caja = Caja(new Vector3(0.7f, 0.5f, 3f));   // its side 20 cm off the path
            EngineLoop.Frame();
            Lanzar(1.2f);
            Assert.True(Hasta(() => Log.Contains("engancha 'crate' al pasar"), 1f));
            caja.GetComponent<Rigidbody>().drag = 1000f;            // it won't come
            // 39 s at 0.1 s steps must still be in flight, and 2 s more must not, which brackets a
            // 40 s limit for a catch that does not come closer.
            EngineLoop.Run(39f, 0.1f);
            Assert.True(plugin.Volando());
            EngineLoop.Run(2f, 0.1f);
            Assert.False(plugin.Volando());
            Assert.Contains("ha tardado demasiado", Log);
        }

        [Theory]
        [InlineData("es de una tienda")]
        [InlineData("esta fijo")]
        [InlineData("no se puede mover ahora")]
        public void No_se_enganchan_la_mercancia_lo_fijo_ni_lo_que_otro_tiene_en_la_mano(string motivo)
        {
            Preparar();
            Vector3 donde = new Vector3(0f, 0.5f, 3f);
            // Only the store case builds an unsold crate, and each of the other two cases adds its
            // own condition after one frame.
            ShipItem caja = Caja(donde, 1f, motivo != "es de una tienda");
            EngineLoop.Frame();
            if (motivo == "esta fijo") { caja.nailed = true; caja.GetComponent<Rigidbody>().isKinematic = true; }
            if (motivo == "no se puede mover ahora") OtraMano(caja, donde);
            Lanzar(1.2f);
            Assert.True(Hasta(() => Log.Contains("toca 'crate'"), 1f));
            // The touch is logged with the reason in parentheses, and no hook may follow.
            Assert.Contains("(" + motivo + ")", Log);
            Assert.DoesNotContain("clavada en", Log);
        }

        /// <summary>
        /// Builds n slots with indices 0 to n-1, 20 m below the scene and 1 m apart along z, and
        /// sets them as the game's static slot list, which it also returns.
        /// </summary>
        GPButtonInventorySlot[] Huecos(int n)
        {
            GPButtonInventorySlot[] huecos = new GPButtonInventorySlot[n];
            for (int i = 0; i < n; i++)
            {
                huecos[i] = new GameObject("slot " + i).AddComponent<GPButtonInventorySlot>();
                huecos[i].slotIndex = i;
                huecos[i].transform.position = new Vector3(0f, -20f, i);
            }
            return GPButtonInventorySlot.inventorySlots = huecos;
        }

        [Fact]
        public void J9_Soltar_el_garfio_con_la_presa_cerca_lo_guarda_en_el_primer_hueco_libre_y_da_la_presa()
        {
            GarfioItem h = Preparar();
            GPButtonInventorySlot[] huecos = Huecos(2);
            // The bottle fills slot 0, so the first free slot is 1; it is placed off the throw
            // path at x = 5.
            ShipItem botella = Caja(new Vector3(5f, 0.5f, 0f), 0.2f);
            EngineLoop.Frame();
            huecos[0].InsertItem(botella);
            ShipItem caja = Caja(new Vector3(0f, 0.5f, 3f));
            EngineLoop.Frame();
            Lanzar(1.2f);
            // The drop is only pressed once the hooked catch has come within reach of the hand.
            Assert.True(Hasta(() => plugin.Volando() && plugin.AMano() && Log.Contains("clavada"), 10f));

            // Pressing drop here stores the axe in slot 1 and hands the crate to the pointer.
            Pulsar(KeyCode.Mouse0);
            EngineLoop.Run(0.2f);
            Assert.False(plugin.Volando());
            Assert.Same(botella, huecos[0].currentItem);
            Assert.Same(h, huecos[1].currentItem);
            Assert.Same(huecos[1].transform, h.itemRigidbodyC.GetCurrentInventorySlot());
            Assert.Same(caja, puntero.GetHeldItem());
        }

        [Fact]
        public void Sin_hueco_libre_va_a_los_pies_y_con_la_mira_en_un_hueco_la_presa_lejana_no_se_da()
        {
            GarfioItem h = Preparar();
            GPButtonInventorySlot hueco = Huecos(1)[0];
            // The only slot is 1.5 m ahead of the camera with a trigger collider, so the aim falls
            // on it; filling it with another item leaves no free slot.
            hueco.transform.position = camara.transform.position + Vector3.forward * 1.5f;
            BoxCollider boton = hueco.gameObject.AddComponent<BoxCollider>();
            boton.isTrigger = true;
            ShipItem otro = Caja(new Vector3(5f, 0.5f, 0f), 0.2f);
            EngineLoop.Frame();
            hueco.InsertItem(otro);
            ShipItem caja = Caja(new Vector3(0f, 0.5f, 7f));
            EngineLoop.Frame();
            // The crate at z = 7 is 10 m from the player, and a 7 degree upward pitch reaches it
            // while keeping the catch out of reach of the hand.
            Mirar(-7f);
            Lanzar(1.2f);
            Assert.True(Hasta(() => Log.Contains("clavada"), 2f));
            Assert.False(plugin.AMano());

            Pulsar(KeyCode.Mouse0);              // on the slot: the tool is let go, not the catch
            EngineLoop.Run(0.2f);
            Assert.DoesNotContain("sigues con la cuerda", Log);
            Assert.False(plugin.Volando());
            Assert.Contains("Hook: no free inventory slot", Log);
            Assert.Contains("HACHA: puesta a tus pies", Log);
            // With the camera 1.6 m up, the feet lie at height 0.3, and the axe must land within
            // 0.5 m of that point in the horizontal plane.
            Vector3 pies = camara.transform.position - Vector3.up * 1.3f;
            Assert.True(new Vector3(h.transform.position.x - pies.x, 0f, h.transform.position.z - pies.z).magnitude < 0.5f);
            Assert.Null(puntero.GetHeldItem());
        }

        [Fact]
        public void Un_hueco_que_apunta_a_un_garfio_que_no_esta_en_el_se_libera()
        {
            GarfioItem h = Preparar();
            GPButtonInventorySlot hueco = Huecos(1)[0];
            // After 1.1 s the stale slot is cleared and the clearing is logged.
            hueco.currentItem = h;                // the tool is in hand, not in the slot
            EngineLoop.Run(1.1f);
            Assert.Null(hueco.currentItem);
            Assert.Contains("inventory slot 0 still pointed to the grappling axe", Log);
        }
    }
}
