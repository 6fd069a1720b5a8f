/// <summary>
/// An item as a player holds it or it lies on the ground; its fixed facts come from the item data table.
/// </summary>
public class Item
{
    public enum ItemID { EMPTY, BEEF, LETTUCE, BLOCK_CHEESE, SHREDDED_CHEESE, TACO, KITCHEN_KNIFE, INSTANT_RISE_DOUGH, SLICED_BREAD }

    public class Data
    {
        public int MAXCUTS;
        // Degrees of looking up and down that grate one shred.
        public float MAXGRATE;
        // Shreds that use up one block.
        public int MAXTIMESGRATE;
        public bool CanPutOnFood;
    }

    // One row per ItemID, in the enum's order.
    static readonly Data[] itemData =
    {
        new Data(),
        new Data { CanPutOnFood = true },
        new Data { MAXCUTS = 3, CanPutOnFood = true },
        new Data { MAXGRATE = 60, MAXTIMESGRATE = 3 },
        new Data { CanPutOnFood = true },
        new Data(),
        new Data(),
        new Data(),
        new Data { MAXCUTS = 4 },
    };

    public ItemID ID;
    public int DisplayLevel;
    public int NumTimesCut;
    public float AmountGrated;
    public int NumTimesGrated;

    public Item(ItemID id)
    {
        ID = id;
        AmountGrated = GetData().MAXGRATE;
    }

    public Data GetData()
    {
        return itemData[(int)ID];
    }
}
