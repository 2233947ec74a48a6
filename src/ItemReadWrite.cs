/*
 * Mirror serializers that send an Item as its ID plus three float counters, read in the order
 * written.
 */
using UnityEngine;
using Mirror;
public static class ItemReadWrite
{
    public static void WriteItem(this NetworkWriter writer, Item item)
    {
        writer.WriteInt((int)item.ID);
        writer.WriteFloat(item.TimeToCook);
        writer.WriteFloat(item.AmountGrated);
        writer.WriteFloat(item.NumTimesGrated);
    }

    public static Item ReadItem(this NetworkReader reader)
    {
        // The constructor's ID setter rebuilds names and flags first; the initializer then
        // overwrites the counters with received values.
        return new Item((Item.ItemID)reader.ReadInt())
        {
            TimeToCook = reader.ReadFloat(),
            AmountGrated = reader.ReadFloat(),
            NumTimesGrated = reader.ReadFloat()
        };
    }
}
