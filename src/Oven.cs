/*
 * A networked cooking station that holds one item, cooks it on the server while its owning player
 * is present, and can catch fire. Interact moves or swaps items between the player and the oven,
 * while a grease bottle sets IsOnFire instead. The IsOnFire hook restarts the fire timer, ejects
 * the held item as a tossed ground item, and toggles the flame effect on clients. FixedUpdate
 * counts the fire down and, during cooking, decrements the item's cook time, mirrors it to clients
 * and awards the owner score.
 */
using UnityEngine;
using Mirror;

public class Oven : InteractableItem
{
    [SyncVar(hook = (nameof(HandleItemChange)))]
    public Item item = new(Item.ItemID.EMPTY);
    [SerializeField] ItemDisplay itemDisplay;
    [SerializeField] GameObject firePS;

    [SerializeField] private GroundItem groundItemPrefab;

    /// <summary>
    /// Owner's player number; cooking and scoring pause whenever Room.FindPlayer finds no game
    /// player with it.
    /// </summary>
    [SyncVar]
    [SerializeField] private int playerOwnerNumber;

    [SyncVar(hook = nameof(ServerHandleFireChange))]
    public bool IsOnFire = false;
    /// <summary>
    /// Each ignition copies baseFireTime into fireTime, which FixedUpdate counts down to zero
    /// before clearing IsOnFire.
    /// </summary>
    float baseFireTime = 10f;
    float fireTime = 10f;

    /// <summary>
    /// Accumulates cooking seconds; each time it reaches 1 the owner gains 100 points, roughly
    /// every 50 steps at a fixedDeltaTime of 0.02.
    /// </summary>
    private float ScoreToAdd=0;

    private NetworkManagerMK room;
    /// <summary>
    /// Cached cast of NetworkManager.singleton; yields null when the singleton is not a
    /// NetworkManagerMK.
    /// </summary>
    private NetworkManagerMK Room
    {
        get
        {
            if (room != null) { return room; }
            return room = NetworkManager.singleton as NetworkManagerMK;
        }
    }

    void Awake()
    {
        itemDisplay.Name = item.Name;
    }

    [ServerCallback]
    void FixedUpdate()
    {
        if (!NetworkServer.active) { return; }

        if (IsOnFire)
        {
            if(fireTime > 0f)
            {
                fireTime -= Time.fixedDeltaTime;
            }
            else
            {
                IsOnFire = false;
            }
        } 

        if (item.IsCookable==true && Room.FindPlayer(playerOwnerNumber) != null)
        {
            item.TimeToCook -= Time.fixedDeltaTime;
            updateTime(item.TimeToCook);

            ScoreToAdd += Time.fixedDeltaTime;
            if (ScoreToAdd >= 1)
            {
                NetworkGamePlayer npOwner = Room.FindPlayer(playerOwnerNumber);
                // The cast truncates, and since ScoreToAdd resets right after, each award is 100
                // points.
                npOwner.Score += ((int)ScoreToAdd) * 100;
                ScoreToAdd = 0;
            }

            // When cook time runs out the item becomes its next stage and the owner gains 300
            // points; raw beef also sends every game player a prompt.
            if (item.TimeToCook<=0)
            {
                if (item.ID == Item.ItemID.RAW_BEEF)
                {
                    foreach(NetworkGamePlayer np in Room.GamePlayers)
                    {
                        np.ChangeTopText("Beef is cooked, put it on the Taco!");
                    }
                }
                item = item.UpgradeToNextItem();
                NetworkGamePlayer npOwner = Room.FindPlayer(playerOwnerNumber);
                npOwner.Score += 300;
            }
        }
    }


    [ClientRpc]
    void updateTime(float time)
    {
        this.item.TimeToCook = time;
    }

    public void SetItem(Item newItem)
    {
        item = newItem;
    }

    void HandleItemChange(Item oldItem, Item newItem)
    {
        itemDisplay.Name = newItem.Name;
    }

    void throwOutItem()
    {
        // Nothing is ejected when the oven holds nothing.
        if (item == null || item.ID == Item.ItemID.EMPTY) return;
        Debug.Log("Spawning Ground Item From Oven");
        GroundItem groundItemInstance = Instantiate(groundItemPrefab);
        groundItemInstance.item = item;
        groundItemInstance.transform.position = this.transform.position + this.transform.forward * 1f;
        // The oven empties before the ground item is spawned, and the impulse is applied after
        // spawning: a random unit direction plus five units along the oven's forward axis.
        item = new Item(Item.ItemID.EMPTY);
        NetworkServer.Spawn(groundItemInstance.gameObject);
        Rigidbody rigidbody = groundItemInstance.gameObject.GetComponent<Rigidbody>();
        rigidbody.AddForce((new Vector3(Random.Range(-15, 15), Random.Range(-15, 15), Random.Range(-15, 15)).normalized + this.transform.forward * 5f), ForceMode.Impulse);
        rigidbody.AddTorque(new Vector3(1f, 1f, 1f), ForceMode.Impulse);
    }

    [ServerCallback]
    void ServerHandleFireChange(bool oldOnFire, bool newOnFire)
    {
        // Extinguishing only updates clients; igniting also restarts the timer and ejects the held
        // item before showing the flames.
        if (!NetworkServer.active) { return; }

        if (!newOnFire)
        {
            ClientHandleFireChange(newOnFire);
            return;
        }

        fireTime = baseFireTime;
        throwOutItem();
        ClientHandleFireChange(newOnFire);
    }

    [ClientRpc]
    void ClientHandleFireChange(bool onFire)
    {
        if (!onFire)
        {
            firePS.SetActive(false);
        }
        else
        {
            firePS.SetActive(true);
        }
    }


    [Server]
    public override void Interact(NetworkGamePlayer interactingPlayer)
    {
        Debug.Log("Oven interact called");

        // If the GreaseBottle is used on the Oven
        if (interactingPlayer.item.ID == Item.ItemID.GREASE_BOTTLE)
        {
            IsOnFire = true;
            interactingPlayer.ClearItem();
            return;
        }

        // While burning, every interaction other than the grease bottle above is ignored.
        if(IsOnFire) return;

        // A full hand into an empty oven stores the item; two full slots swap; an empty hand takes
        // the oven's item and leaves a fresh empty item behind, which also covers the case where
        // both are empty.
        if (interactingPlayer.item.ID != Item.ItemID.EMPTY && item.ID==Item.ItemID.EMPTY)
        {
            Debug.Log("Oven is Empty and Player item is not");

            SetItem(interactingPlayer.item);
            interactingPlayer.ClearItem();
        }
        else
        {
            if (interactingPlayer.item.ID != Item.ItemID.EMPTY && item.ID != Item.ItemID.EMPTY)
            {
                Item tmpItem = interactingPlayer.item;
                interactingPlayer.item=item;
                item = tmpItem;
            }
            else
            {
                if (interactingPlayer.item.ID == Item.ItemID.EMPTY)
                {
                    interactingPlayer.item = item;
                    item = new Item(Item.ItemID.EMPTY);
                }
            }
        }

    }
}
