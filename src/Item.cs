/*
 * Serializable record of one usable item: its ID, display name and description, an amount, whether
 * it is single, its name and icon sprites and its use cutscene, all set by the constructor.
 */
using UnityEngine;
using UnityEngine.Playables;

[System.Serializable]
public class Item
{
    public int itemID;
    public string itemName;
    public float itemAmount;
    public string itemDescription;
    public bool isSingle;
    public Sprite itemNameSprite;
    public Sprite itemIconSprite;
    public PlayableDirector useItemCutscene;

    public Item(int id, string name, float amount, string description, bool single, Sprite sprite, Sprite icon, PlayableDirector cutscene)
    {
        itemID = id;
        itemName = name;
        itemAmount = amount;
        itemDescription = description;
        isSingle = single;
        itemNameSprite = sprite;
        itemIconSprite = icon;
        useItemCutscene = cutscene;
    }
}
