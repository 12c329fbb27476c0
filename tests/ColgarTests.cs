// J11 Hanging (optional hanging plug-in).
using System;
using System.Collections;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace GarfioMod.Tests
{
    /// <summary>
    /// Each test gets a fresh instance of this class, so the Mundo constructor has already built
    /// the player, the camera and the pointer, and has reset the shared statics before the test
    /// body runs.
    /// </summary>
    public class ColgarTests : Mundo
    {
        [Fact]
        public void J11_Sin_el_plugin_de_colgar_se_registra_y_con_el_recibe_los_desplazamientos_de_cada_garfio()
        {
            Cargar();
            EngineLoop.Run(1.5f);
            // The first load runs before the HooksHangMore assembly has been loaded, so the
            // plug-in only logs that it is missing and leaves the hanging position property unset.
            Assert.Contains("COLGAR: HooksHangMore no esta instalado", Log);
            Assert.Null(Plugin.PropPosColgado);

            // the host installs the hanging plug-in, then the game starts the plug-in and a directory again
            UnityEngine.Object.Destroy(plugin.gameObject);
            UnityEngine.Object.Destroy(directorio.gameObject);
            EngineLoop.Frame();
            // Removes the first load's Harmony patches so that the second Cargar patches from a
            // clean state.
            new HarmonyLib.Harmony(Plugin.ID).UnpatchAll(Plugin.ID);
            PrefabsDirectory.instance = null;
            // Cargar only builds a directory while the field is null, so both the static instance
            // and the field are cleared to get a new one.
            directorio = null;
            // The assembly is loaded before the second Cargar, so the plug-in starts with it
            // already present.
            Assembly hhm = Assembly.Load("HooksHangMore");
            Cargar();
            EngineLoop.Run(1.5f);
            Type hhmPlugin = hhm.GetType("HooksHangMore.HHM_Plugin"), colgable = hhm.GetType("HooksHangMore.AttachableItem");
            // offsets is a static field read by reflection, and the assertion below needs all four
            // tool names as keys.
            IDictionary offsets = (IDictionary)hhmPlugin.GetField("offsets").GetValue(null);
            Assert.True(offsets.Contains("grappling axe") && offsets.Contains("harpoon") && offsets.Contains("mikhtaf") && offsets.Contains("kaginawa"));
            Assert.Contains("AddAttachedOffset('grappling axe') -> ", Log);

            GarfioItem hacha = UnityEngine.Object.Instantiate(Plugin.Hacha.Objeto).GetComponent<GarfioItem>();
            // Adding the hanging component to a fresh axe copy and playing one frame lets the
            // component pick up the offsets registered for the axe: (0.1, 0, -0.1) for position
            // and 90 degrees about x for rotation.
            Component c = hacha.gameObject.AddComponent(colgable);
            EngineLoop.Frame();
            Assert.Equal(new Vector3(0.1f, 0f, -0.1f), (Vector3)colgable.GetProperty("PositionOffset").GetValue(c));
            Assert.Equal(new Vector3(90f, 0f, 0f), (Vector3)colgable.GetProperty("RotationOffset").GetValue(c));
        }
    }
}
