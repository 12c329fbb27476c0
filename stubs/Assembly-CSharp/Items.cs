// Stand-in for the game's items, their bodies and the player's pointer, written from what the
// mod, the example and the tests call. Not the game: a plain replacement doing the plain work its
// callers expect.
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public enum TransactionCategory { Other, Treasure }

public class PickupableItem : MonoBehaviour
{
    /// <summary>The pointer holding it, else null.</summary>
    public GoPointer held;
    public float holdDistance = 1f;
    public float holdHeight;

    /// <summary>Called by the pointer every frame the use button is down while held.</summary>
    public virtual void OnAltHeld() { }
    /// <summary>Called every frame in the item's late update, held or not, after the pointer placed it.</summary>
    public virtual void ExtraLateUpdate() { }
    /// <summary>Called when the item is bought.</summary>
    public virtual void OnBuy() { }

    void LateUpdate()
    {
        if (held != null) held.Colocar(this);
        ExtraLateUpdate();
    }
}

public class ShipItem : PickupableItem
{
    public bool sold;
    public bool nailed;
    public int value;
    public float mass = 1f;
    public TransactionCategory category;
    public float inventoryScale = 1f;
    public float floaterHeight;
    public float buoyancy;
    public bool allowPlacingItems;
    public float furniturePlaceHeight;
    public ItemRigidbody itemRigidbodyC;

    /// <summary>A live item gets its body when it starts; shop stock (unsold) stays where it is put.</summary>
    void Start()
    {
        if (itemRigidbodyC == null)
        {
            itemRigidbodyC = gameObject.AddComponent<ItemRigidbody>();
            itemRigidbodyC.item = this;
        }
        Rigidbody rb = GetComponent<Rigidbody>() ?? gameObject.AddComponent<Rigidbody>();
        rb.mass = mass;
        rb.isKinematic = !sold || held != null;
    }
}

/// <summary>The item's physics body: a loose item floats in the sea, and one that has rested for a second becomes kinematic until something makes it dynamic again.</summary>
public class ItemRigidbody : MonoBehaviour
{
    public bool attached;
    internal ShipItem item;
    internal Transform hueco;
    public Transform currentBox;
    float quieto;
    const float FrenoAgua = 4f;
    readonly Crest.SampleHeightHelper mar = new Crest.SampleHeightHelper();

    public ShipItem GetShipItem() => item;
    public Transform GetCurrentBox() => currentBox;
    /// <summary>The slot's transform while the item is in a slot, else null.</summary>
    public Transform GetCurrentInventorySlot() => hueco;

    void SetDynamicColTimer()
    {
        quieto = 0f;
        GetComponent<Rigidbody>().isKinematic = false;
    }

    void FixedUpdate()
    {
        Rigidbody rb = GetComponent<Rigidbody>();
        if (rb == null || rb.isKinematic || item == null || item.held != null) return;
        Flotar(rb);
        quieto = rb.velocity.sqrMagnitude < 0.0025f ? quieto + Time.fixedDeltaTime : 0f;
        if (quieto > 1f) rb.isKinematic = true;
    }

    /// <summary>Below the sea the item is pushed up by its buoyancy, growing to full at floaterHeight deep, and slowed by the water.</summary>
    void Flotar(Rigidbody rb)
    {
        mar.Init(rb.position);
        mar.Sample(out float altura);
        float fondo = altura - rb.position.y;
        if (fondo <= 0f) return;
        float parte = Mathf.Clamp01(fondo / item.floaterHeight);
        rb.AddForce(Vector3.up * item.buoyancy * -Physics.gravity.y * parte);
        float frenado = 1f - Mathf.Clamp01(FrenoAgua * Time.fixedDeltaTime * parte);
        rb.velocity *= frenado;
        rb.angularVelocity *= frenado;
    }
}

public class GoPointerButton : MonoBehaviour { }

public class GPButtonInventorySlot : GoPointerButton
{
    public static GPButtonInventorySlot[] inventorySlots;
    public int slotIndex;
    public ShipItem currentItem;

    /// <summary>The item goes into the slot and out of the world.</summary>
    public void InsertItem(ShipItem item)
    {
        currentItem = item;
        item.itemRigidbodyC.hueco = transform;
        Rigidbody rb = item.GetComponent<Rigidbody>();
        rb.isKinematic = true;
        rb.velocity = Vector3.zero;
        item.transform.position = transform.position;
        item.gameObject.SetActive(false);
    }
}

/// <summary>The player's pointer, on the camera. The use (alt) button is Mouse1; the drop/throw button is Mouse0: holding it grows the throw power, releasing it drops.</summary>
public class GoPointer : MonoBehaviour
{
    PickupableItem heldItem;
    float currentThrowPower;
    GoPointerButton pointedAtButton;
    const float AlcanceBoton = 3f;
    const float VelocidadTiro = 10f;

    public PickupableItem GetHeldItem() => heldItem;

    /// <summary>Holds the item: its body kinematic, placed in front of the camera every frame.</summary>
    public void PickUpItem(PickupableItem item)
    {
        if (heldItem != null) DropItem();
        if (heldItem != null) return;
        heldItem = item;
        item.held = this;
        item.gameObject.SetActive(true);
        if (item is ShipItem s && s.itemRigidbodyC != null) s.itemRigidbodyC.hueco = null;
        Rigidbody rb = item.GetComponent<Rigidbody>();
        if (rb != null) rb.isKinematic = true;
        Colocar(item);
    }

    /// <summary>Lets the held item go, thrown along the view when there is throw power.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DropItem()
    {
        if (heldItem == null) return;
        PickupableItem item = heldItem;
        heldItem = null;
        item.held = null;
        Rigidbody rb = item.GetComponent<Rigidbody>();
        if (rb == null) return;
        rb.isKinematic = false;
        rb.velocity = currentThrowPower > 0f ? transform.forward * currentThrowPower * VelocidadTiro : Vector3.zero;
    }

    internal void Colocar(PickupableItem item)
    {
        item.transform.position = transform.position + transform.forward * item.holdDistance + transform.up * item.holdHeight;
        item.transform.rotation = transform.rotation;
    }

    void Update()
    {
        // The first button along the view, looking past the held item.
        pointedAtButton = Physics.RaycastAll(transform.position, transform.forward, AlcanceBoton, ~0, QueryTriggerInteraction.Collide)
            .Where(h => heldItem == null || !h.collider.transform.IsChildOf(heldItem.transform)).OrderBy(h => h.distance)
            .Select(h => h.collider.GetComponentInParent<GoPointerButton>()).FirstOrDefault();
        if (heldItem != null && Input.GetKey(KeyCode.Mouse1)) heldItem.OnAltHeld();
        if (heldItem != null && Input.GetKey(KeyCode.Mouse0)) currentThrowPower = Mathf.Min(1f, currentThrowPower + Time.deltaTime);
        if (Input.GetKeyUp(KeyCode.Mouse0))
        {
            DropItem();
            currentThrowPower = 0f;
        }
    }
}
