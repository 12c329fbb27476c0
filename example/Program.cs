// Plays the host's part: builds a small world on the stand-ins, loads the plug-in the way the
// loader does and plays a short session with the axe. Every throw, hook and pull comes from the
// mod itself.
using System;
using System.Linq;
using GarfioMod;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

static class Program
{
    const string Isla = "island 17 M (Mount Malefic)";
    const string Raiz = "island 17 M (mount malefic) scenery";

    static int Main()
    {
        EngineLoop.Reset();
        Environment.CurrentDirectory = AppContext.BaseDirectory;

        // the player: a character controller with the camera and the game's pointer
        GameObject jugador = new GameObject("Player");
        jugador.transform.position = new Vector3(0f, 0.9f, -3f);
        CharacterController cc = jugador.AddComponent<CharacterController>();
        cc.height = 1.8f;
        cc.radius = 0.3f;
        Refs.charController = cc;
        GameObject camara = new GameObject("Main Camera");
        camara.transform.SetParent(jugador.transform, false);
        camara.transform.localPosition = new Vector3(0f, 0.7f, 0f);
        camara.AddComponent<Camera>();
        GoPointer puntero = camara.AddComponent<GoPointer>();
        Object.DontDestroyOnLoad(jugador);

        // the prefab directory and three inventory slots
        GameObject juego = new GameObject("Game");
        juego.AddComponent<PrefabsDirectory>().directory = new GameObject[100];
        GPButtonInventorySlot.inventorySlots = Enumerable.Range(0, 3).Select(i =>
        {
            GameObject g = new GameObject("slot " + i);
            g.transform.SetParent(juego.transform, false);
            g.transform.localPosition = new Vector3(0f, -10f - i, 0f);
            GPButtonInventorySlot s = g.AddComponent<GPButtonInventorySlot>();
            s.slotIndex = i;
            return s;
        }).ToArray();
        Object.DontDestroyOnLoad(juego);

        // the axe's island: its root, ground under the shop and a loose bought crate ahead
        ShipItem caja = null;
        SceneManager.RegisterScene(Isla, () =>
        {
            GameObject raiz = new GameObject(Raiz);
            raiz.transform.position = new Vector3(412.218f, -3.266f, -281.102f);
            GameObject suelo = new GameObject("ground");
            suelo.transform.SetParent(raiz.transform, true);
            BoxCollider bs = suelo.AddComponent<BoxCollider>();
            bs.center = new Vector3(0f, -0.5f, 0f);
            bs.size = new Vector3(200f, 1f, 200f);
            GameObject c = new GameObject("crate");
            c.transform.position = new Vector3(0f, 0.26f, 8f);
            c.AddComponent<BoxCollider>().size = Vector3.one * 0.5f;
            caja = c.AddComponent<ShipItem>();
            caja.sold = true;
            caja.mass = 5f;
        });

        // the loader: its manager GameObject (kept across scenes) and AddComponent<Plugin>()
        GameObject cargador = new GameObject("BepInEx_Manager");
        Object.DontDestroyOnLoad(cargador);
        cargador.AddComponent<Plugin>();
        SceneManager.LoadScene(Isla);

        ShopItemSpawner puesto = null;
        for (int i = 0; i < 600 && puesto == null; i++)
        {
            EngineLoop.Frame();
            puesto = Object.FindObjectOfType<ShopItemSpawner>();
        }
        if (puesto == null) return Fallo("no spawner appeared for the axe");
        EngineLoop.Run(0.2f);
        ShipItem hacha = puesto.Buy();
        if (hacha == null) return Fallo("the axe could not be bought");
        puntero.PickUpItem(hacha);
        Console.WriteLine("Host: bought '" + hacha.name + "' for " + hacha.value + " and took it in hand");
        EngineLoop.Run(1.5f);   // the crate settles on the ground

        // aim at the crate, hold the use button about half a second and release
        camara.transform.localRotation = Quaternion.Euler(-18f, 0f, 0f);
        Input.Press(KeyCode.Mouse1);
        EngineLoop.Run(0.5f);
        Input.Release(KeyCode.Mouse1);
        Console.WriteLine("Host: released the use button");

        Vector3 ojos = camara.transform.position;
        for (int i = 0; i < 60 * 20 && Vector3.Distance(ojos, caja.transform.position) > 2.5f; i++)
            EngineLoop.Frame();
        if (Vector3.Distance(ojos, caja.transform.position) > 3.5f) return Fallo("the crate was not pulled within reach");

        // drop the axe: a tap of the drop button
        Input.Press(KeyCode.Mouse0);
        EngineLoop.Frame();
        Input.Release(KeyCode.Mouse0);
        EngineLoop.Run(0.5f);

        GPButtonInventorySlot hueco = GPButtonInventorySlot.inventorySlots.FirstOrDefault(s => s.currentItem != null);
        PickupableItem enMano = puntero.GetHeldItem();
        Console.WriteLine("Host: crate at " + caja.transform.position.ToString("F2") + ", hand holds '"
            + (enMano != null ? enMano.name : "nothing") + "', inventory slot "
            + (hueco != null ? hueco.slotIndex + " holds '" + hueco.currentItem.name + "'" : "-: empty"));
        if (EngineLoop.Exceptions.Count > 0) return Fallo(EngineLoop.Exceptions.Count + " exceptions in the frames");
        return enMano == caja && hueco != null && hueco.currentItem == hacha ? 0 : Fallo("the axe was not stored or the crate is not in hand");
    }

    static int Fallo(string motivo)
    {
        Console.WriteLine("Host: " + motivo);
        return 1;
    }
}
