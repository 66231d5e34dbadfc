/*
 * Builds the three mecha items at startup and seeds the player's inventory with them. Item i takes
 * the sprite, icon and cutscene at index i of the Inspector arrays, so each array needs at least
 * three entries. The player's ID, quantity and item lists are filled in matching order, giving
 * quantities 2, 1 and 2.
 */
using UnityEngine;
using UnityEngine.Playables;

public class ItemDatabase : MonoBehaviour
{
    public PlayerAttributes playerAttr;
    public Sprite[] itemSprites;
    public Sprite[] itemIcons;
    public PlayableDirector[] itemPlayableDirectors;
    Item[] mechaItems;

    // Start is called before the first frame update
    void Start()
    {
        MechaRepairItemInit();
    }

    void MechaRepairItemInit()
    {
        mechaItems = new Item[3];
        mechaItems[0] = new Item(0, "Repair Pass I", 0.25f, "Repair 25% damage for a single unit.", true, itemSprites[0], itemIcons[0], itemPlayableDirectors[0]);
        mechaItems[1] = new Item(1, "All Repair Pass I", 0.25f, "Repair 25% damage for all units.", false, itemSprites[1], itemIcons[1], itemPlayableDirectors[1]);
        mechaItems[2] = new Item(2, "Rifle Magazine", 1, "Reload rifle ammo.", true, itemSprites[2], itemIcons[2], itemPlayableDirectors[2]);

        // Runs after the table is filled because GetItem reads mechaItems.
        PlayerItemInit();
    }

    private void PlayerItemInit()
    {
        // id
        playerAttr.charItemsID.Add(0);
        playerAttr.charItemsID.Add(1);
        playerAttr.charItemsID.Add(2);

        // quantity
        playerAttr.charItemsQtd.Add(2);
        playerAttr.charItemsQtd.Add(1);
        playerAttr.charItemsQtd.Add(2);

        for (int i = 0; i < mechaItems.Length; i++)
        {
            playerAttr.charItems.Add(GetItem(i));
        }
    }

    /// <summary>
    /// Linear search by itemID that returns the matching entry; an unknown ID falls back to index
    /// 0.
    /// </summary>
    Item GetItem(int itemID)
    {
        int xID = 0;

        for (int i = 0; i < mechaItems.Length; i++)
        {
            if (itemID == mechaItems[i].itemID)
            {
                xID = i;
                break;
            }
        }

        return mechaItems[xID];
    }
}
