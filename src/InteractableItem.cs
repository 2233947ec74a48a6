/*
 * Base for things a player can use. Interact is marked server-only and does nothing unless
 * overridden.
 */
using UnityEngine;
using Mirror;

public class InteractableItem : NetworkBehaviour
{
    [Server]
    public virtual void Interact(NetworkGamePlayer interactingPlayer) { }
}
