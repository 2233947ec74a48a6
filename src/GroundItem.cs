/*
 * A pickup lying in the world. Its synced Item is shown on its ItemDisplay, set in Start and again
 * by the SyncVar hook on each change. On the server, Interact first drops the player's current
 * item, then hands over this one and destroys the object.
 */
using UnityEngine;
using Mirror;

[RequireComponent(typeof(Rigidbody))]
public class GroundItem : InteractableItem
{
    [SyncVar(hook = nameof(HandleItemChange))]
    public Item item = new Item(Item.ItemID.EMPTY);
    [SerializeField] private ItemDisplay itemDisplay;

    void Start()
    {
        itemDisplay.Name = item.Name;
    }

    void HandleItemChange(Item oldItem, Item newItem)
    {
        itemDisplay.Name = newItem.Name;
    }

    [Server]
    public override void Interact(NetworkGamePlayer interactingPlayer)
    {
        if (interactingPlayer.item.ID != Item.ItemID.EMPTY)
        {
            interactingPlayer.SrvThrowItemOnGround(false);
        }
        interactingPlayer.item = item;
        NetworkServer.Destroy(gameObject);
    }
}
