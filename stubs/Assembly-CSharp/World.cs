// Stand-in for the game's world: the prefab directory, saving, the shops, the floating origin,
// the player's and boats' references, the ocean's fish and the wave height helper. Written from
// what the mod, the example and the tests call. Not the game: a plain replacement.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public class PrefabsDirectory : MonoBehaviour
{
    public static PrefabsDirectory instance;
    public GameObject[] directory = new GameObject[0];
    /// <summary>The items of the directory, filled by PopulateShipItems.</summary>
    public List<ShipItem> shipItems = new List<ShipItem>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    void Start()
    {
        instance = this;
        PopulateShipItems();
    }

    void PopulateShipItems()
    {
        shipItems = directory.Where(g => g != null).Select(g => g.GetComponent<ShipItem>()).Where(s => s != null).ToList();
    }
}

public class SaveablePrefab : MonoBehaviour
{
    /// <summary>The objects recorded among those saved.</summary>
    public static readonly List<SaveablePrefab> registered = new List<SaveablePrefab>();
    public int prefabIndex;
    public void RegisterToSave() { if (!registered.Contains(this)) registered.Add(this); }
}

/// <summary>Puts an unsold copy of its prefab at its place when it starts; buying it is the shop's part.</summary>
public class ShopItemSpawner : MonoBehaviour
{
    public GameObject itemPrefab;
    ShipItem stock;

    void Start()
    {
        stock = Instantiate(itemPrefab, transform.position, transform.rotation).GetComponent<ShipItem>();
        stock.sold = false;
    }

    /// <summary>Marks the stock sold and calls its OnBuy; null when there is none.</summary>
    public ShipItem Buy()
    {
        if (stock == null || stock.sold) return null;
        stock.sold = true;
        stock.OnBuy();
        return stock;
    }
}

/// <summary>Its transform is the world's origin: when the player gets farther than shiftDistance from the world's zero, the origin (and all under it) and the player move back by that much.</summary>
public class FloatingOriginManager : MonoBehaviour
{
    public static FloatingOriginManager instance;
    public float shiftDistance = 1000f;

    void Awake() { instance = this; }

    void LateUpdate()
    {
        Transform jugador = Refs.charController != null ? Refs.charController.transform.root : null;
        if (jugador == null || jugador.IsChildOf(transform)) return;
        Vector3 lejos = jugador.position;
        lejos.y = 0f;
        if (lejos.magnitude <= shiftDistance) return;
        transform.position -= lejos;
        jugador.position -= lejos;
    }
}

public static class Refs
{
    public static CharacterController charController;
    public static GameObject observerMirror;
}

public static class GameState
{
    public static Transform currentBoat;
    public static Transform lastBoat;
}

public class BoatRefs : MonoBehaviour
{
    public Transform walkCol;
}

public class OceanFishes : MonoBehaviour
{
    static OceanFishes instance;
    /// <summary>Fish prefabs: each a GameObject with ShipItem and SaveablePrefab.</summary>
    public GameObject[] fishes = new GameObject[0];

    void Awake() { instance = this; }

    /// <summary>One of its fish for that place, or null when it has none.</summary>
    GameObject GetFish(Transform place) => fishes.Length == 0 ? null : fishes[Random.Range(0, fishes.Length)];
}

namespace Crest
{
    /// <summary>The sea height at a point from a plain wave: flat at 0 unless the host sets waves.</summary>
    public class SampleHeightHelper
    {
        public static float waveAmplitude;
        public static float waveLength = 20f;
        Vector3 punto;

        public void Init(Vector3 i_queryPos, float i_minLength = 0f, bool allowMultipleCallsPerFrame = false) { punto = i_queryPos; }

        public bool Sample(out float o_height)
        {
            o_height = waveAmplitude * Mathf.Sin(2f * Mathf.PI * punto.x / waveLength);
            return true;
        }
    }
}
