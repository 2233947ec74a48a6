/*
 * Describes one game item by its ItemID and derives everything else from it. Setting ID resets the
 * cooking and grating counters and fills in names, cookability, whether the item goes on food, and
 * the ID it turns into. UpgradeToNextItem follows that chain, such as raw beef to beef, by
 * building a fresh Item.
 */
using UnityEngine;

public class Item
{
    public enum ItemID
    {
        EMPTY,
        RAW_BEEF,
        BEEF,
        KITCHEN_KNIFE,
        LETTUCE,
        TACO,
        BLOCK_CHEESE,
        SHREDDED_CHEESE,
        GREASE_BOTTLE,
        INSTANT_RISE_DOUGH,
        CARROT
    }
    private ItemID id;

    /// <summary>
    /// ID produced by UpgradeToNextItem; EMPTY where the item has no further step.
    /// </summary>
    private ItemID nextID;

    public bool IsCookable { get; private set; }
    /// <summary>
    /// This setter is the single place per-item data is assigned; counters are reset before the
    /// switch, so reassigning an ID discards cooking and grating progress.
    /// </summary>
    public ItemID ID
    {
        get { return id; }
        set
        {
            AmountGrated = 300.0f;
            NumTimesGrated = 0.0f;
            // Field initializers run before any constructor body, so new Item(id) ends with
            // TimeToCook 31 from baseTimeToCook, not the initializer's 10.
            TimeToCook = baseTimeToCook;

            id = value;
            switch (value)
            {
                // EMPTY leaves CanPutOnFood untouched, so it keeps its previous value.
                case ItemID.EMPTY:
                    Name = "item-empty";
                    DisplayName = "item-empty";
                    IsCookable = false;
                    nextID = ItemID.EMPTY;
                    break;
		case ItemID.RAW_BEEF:
		Name = "raw-beef";
		DisplayName = "Raw Beef";
                    IsCookable = true;
                    nextID = ItemID.BEEF;
		CanPutOnFood = false;
       	         break;
                case ItemID.BEEF:
                    Name = "beef";
                    DisplayName = "Beef";
                    IsCookable = false;
                    nextID = ItemID.EMPTY;
		CanPutOnFood = true;
                    break;
                case ItemID.KITCHEN_KNIFE:
                    Name = "kitchen-knife";
			DisplayName = "Knife";
                    IsCookable = false;
                    nextID = ItemID.EMPTY;
		CanPutOnFood = false;
                    break;
                case ItemID.LETTUCE:
                    Name = "lettuce";
			DisplayName = "Lettuce";
                    IsCookable = false;
                    nextID = ItemID.EMPTY;
		CanPutOnFood = true;
                    break;
		case ItemID.TACO:
			Name = "taco";
			DisplayName = "Taco";
			IsCookable = false;
			nextID = ItemID.EMPTY;
		CanPutOnFood = false;
			break;
	case ItemID.BLOCK_CHEESE:
		Name = "block_cheese";
		DisplayName = "Cheese";
		IsCookable = false;
		nextID = ItemID.SHREDDED_CHEESE;
		CanPutOnFood = false;
       	         break;
	case ItemID.SHREDDED_CHEESE:
		Name = "shredded_cheese";
		DisplayName = "Shredded Cheese";
		IsCookable = false;
		nextID = ItemID.EMPTY;
		CanPutOnFood = true;
       	         break;
                case ItemID.GREASE_BOTTLE:
                    Name = "grease-bottle";
		DisplayName = "Bottle o' Grease";
                    IsCookable = false;
                    nextID = ItemID.EMPTY;
		CanPutOnFood = false;
                    break;
	
	case ItemID.INSTANT_RISE_DOUGH:
		Name = "instant-rise-dough";
		DisplayName = "Instant Rise Dough";
		IsCookable = false;
		nextID = ItemID.EMPTY;
		CanPutOnFood = false;
       	         break;
		
		case ItemID.CARROT:
			Name = "carrot";
			DisplayName = "Carrot";
			IsCookable = false;
			nextID = ItemID.EMPTY;
			CanPutOnFood = false;
			break;
            }
        }
    }
    public string DisplayName = "item-empty";
    public string Name = "item-empty";

    public float TimeToCook = 10.0f;

    private float baseTimeToCook = 31.0f;

    public float AmountGrated = 300.0f;

    public float NumTimesGrated = 0.0f;

    public bool CanPutOnFood = false;

    public Item(ItemID id)
    {
        this.ID = id;
	
    }

    /// <summary>
    /// TimeToCook is assigned after the ID setter, overriding the 31 the setter just applied.
    /// </summary>
    public Item(ItemID id, float timeToCook)
    {
        this.ID = id;
        this.TimeToCook = timeToCook;
    }

    /// <summary>
    /// Returns a new object and leaves this one unchanged; with a next ID of EMPTY the result is an
    /// empty item.
    /// </summary>
    public Item UpgradeToNextItem()
    {
        return new Item(this.nextID);
    }

    public void Print()
    {
        Debug.Log("Item ID: " + id.ToString() + "\nNext ID: " + nextID.ToString() + "\nTime to Cook: " + TimeToCook.ToString() +"\nAmount Grated: " + AmountGrated.ToString() +"\nTimes Grated: " + NumTimesGrated.ToString() +"\nCan put on food: " + CanPutOnFood.ToString());
    }
}
