/*
 * Holds one morale level: its ID, its critical bonus value and its portrait object.
 */
using UnityEngine;

public class Morale
{
    public int moraleID;
    public float criticalBonus;
    public GameObject moralePortrait;

    public Morale(int id, float bonus, GameObject portraitObj)
    {
        moraleID = id;
        criticalBonus = bonus;
        moralePortrait = portraitObj;
    }
}
