/*
 * Runs once at scene start and wires scene objects into the player controller, the enemy
 * controller and the item database. Start runs three steps in order: it hands each controller its
 * cutscene character object, assigns timeline directors to named cutscene slots by fixed array
 * index, and finds sprite renderers by fixed child-index paths inside the two cutscene characters.
 * Nothing is computed. Every link depends on how the inspector arrays are ordered and how the
 * character prefabs are laid out, so reordering either one silently remaps cutscenes or renderers.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Playables;
using UnityEngine.Timeline;


public class CutsceneMechanicLinkController : MonoBehaviour
{
    public PlayerController playerControl;
    public GameObject cowboyCutsceneCharacter;
    /// <summary>
    /// The highest index read is 15, so this array needs at least 16 entries. Index 6 is not read
    /// by this class.
    /// </summary>
    public PlayableDirector[] cowboyTimelineDirectors;
    public EnemyController enemyControl;
    public GameObject wormCutsceneCharacter;
    /// <summary>
    /// The highest index read is 13, so this array needs at least 14 entries. Indices 4 and 8 are
    /// not read by this class.
    /// </summary>
    public PlayableDirector[] wormTimelineDirectors;
    /// <summary>
    /// Only its itemPlayableDirectors array is written here, at slots 0 to 2, so it needs at least
    /// three slots.
    /// </summary>
    public ItemDatabase itemDB;


    /// <summary>
    /// Each step only assigns references and none reads what another wrote, so their relative order
    /// does not change the result. Every array and child index is used without a bounds check, so a
    /// short array or a changed hierarchy throws here.
    /// </summary>
    void Start()
    {
        CutsceneGeneralRelinkInit();
        CutscenesTimelinesRelinkInit();
        CutsceneCharacterUnitPartsSpriteRenderersRelinkInit();
    }

 
    /// <summary>
    /// Gives each controller its own cutscene character object, which the same objects later serve
    /// as roots for the renderer lookups.
    /// </summary>
    void CutsceneGeneralRelinkInit()
    {
        playerControl.cutsceneCharacter = cowboyCutsceneCharacter;
        enemyControl.cutsceneCharacter = wormCutsceneCharacter;
    }
    
    
    /// <summary>
    /// Maps director array positions to cutscene slots. The position in the array is the only key,
    /// so the inspector order must match the slots listed below.
    /// </summary>
    void CutscenesTimelinesRelinkInit()
    {
        //attack cutscenes
        playerControl.playerAttr.charWeapons[0].attackCutscene = cowboyTimelineDirectors[0];
        // Weapons 0 to 2 take directors 0 to 2 in the same order, so charWeapons needs at least
        // three entries.
        playerControl.playerAttr.charWeapons[1].attackCutscene = cowboyTimelineDirectors[1];
        playerControl.playerAttr.charWeapons[2].attackCutscene = cowboyTimelineDirectors[2];

        //player char cutscene standards
        playerControl.playerAttr.guardCutscene = cowboyTimelineDirectors[3];          
        playerControl.playerAttr.moveCutscene = cowboyTimelineDirectors[4];            
        playerControl.playerAttr.damageCutscene = cowboyTimelineDirectors[5];                
        // Knockback jumps from director 5 to director 7.
        playerControl.playerAttr.knockbackCutscene = cowboyTimelineDirectors[7];             
        playerControl.playerAttr.victoryCutscene = cowboyTimelineDirectors[8];                
        playerControl.playerAttr.fbmbRechargeCutscene = cowboyTimelineDirectors[9];           
        
        // Item directors are interleaved with character slots and take directors 10, 12 and 13.
        itemDB.itemPlayableDirectors[0] = cowboyTimelineDirectors[10];

        playerControl.playerAttr.defendCutscene = cowboyTimelineDirectors[11];               

        itemDB.itemPlayableDirectors[1] = cowboyTimelineDirectors[12];
        itemDB.itemPlayableDirectors[2] = cowboyTimelineDirectors[13];
        playerControl.playerAttr.defeatCutscene = cowboyTimelineDirectors[14];
        playerControl.playerAttr.moveBackCutscene = cowboyTimelineDirectors[15];
        
        /////////////////
        //ENEMY CUTSCENES
        /////////////////
        //enemy standard cutscenes
        enemyControl.enemyAttr.moveCutscene = wormTimelineDirectors[0];
        // The enemy weapons are paired crosswise: director 1 goes to weapon 1 and director 2 goes
        // to weapon 0.
        enemyControl.enemyAttr.enemyWeapons[1].attackCutscene = wormTimelineDirectors[1];      //attack 1
        enemyControl.enemyAttr.enemyWeapons[0].attackCutscene = wormTimelineDirectors[2];      //attack 2

        // Damage uses director 3, and charge then jumps to director 5.
        enemyControl.enemyAttr.damageCutscene = wormTimelineDirectors[3];
        
        enemyControl.enemyAttr.chargeCutscene = wormTimelineDirectors[5];                 
        
        enemyControl.enemyAttr.knockbackCutscene = wormTimelineDirectors[6];      
 
        enemyControl.enemyAttr.missHitCutscene = wormTimelineDirectors[7];  
             
        //end of battle cutscenes
        enemyControl.enemyAttr.victoryCutscene = wormTimelineDirectors[9];
        enemyControl.enemyAttr.crowdCutscene = wormTimelineDirectors[10];
        enemyControl.enemyAttr.defeatCutscene = wormTimelineDirectors[11];
        enemyControl.enemyAttr.moveBackCutscene = wormTimelineDirectors[12];  
        enemyControl.enemyAttr.damageAllCutscene = wormTimelineDirectors[13];  
    }


    /// <summary>
    /// Each path is a chain of GetChild indices from the character root. Unity's GetChild throws
    /// when an index is out of range. GetComponent returns null when the final child has no
    /// SpriteRenderer, and that null is stored without complaint.
    /// </summary>
    void CutsceneCharacterUnitPartsSpriteRenderersRelinkInit()
    {
        //assign the spriterenderers for the unit parts inside the cutscenes prefabs
        //player char
        playerControl.playerAttr.charUnits[0].unitAttachs[0].attachRenderCutscene = cowboyCutsceneCharacter.transform.GetChild(3).GetChild(4).GetChild(0).GetComponent<SpriteRenderer>();
        playerControl.playerAttr.charUnits[0].unitAttachs[1].attachRenderCutscene = cowboyCutsceneCharacter.transform.GetChild(3).GetChild(4).GetChild(0).GetChild(0).GetComponent<SpriteRenderer>();
        playerControl.playerAttr.charUnits[1].unitAttachs[0].attachRenderCutscene = cowboyCutsceneCharacter.transform.GetChild(0).GetChild(1).GetChild(1).GetComponent<SpriteRenderer>();
        playerControl.playerAttr.charUnits[1].unitAttachs[1].attachRenderCutscene = cowboyCutsceneCharacter.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<SpriteRenderer>();
        playerControl.playerAttr.charUnits[1].unitAttachs[2].attachRenderCutscene = cowboyCutsceneCharacter.transform.GetChild(0).GetChild(0).GetComponent<SpriteRenderer>();
        playerControl.playerAttr.charUnits[1].unitAttachs[3].attachRenderCutscene = cowboyCutsceneCharacter.transform.GetChild(3).GetChild(3).GetComponent<SpriteRenderer>();
        playerControl.playerAttr.charUnits[1].unitAttachs[4].attachRenderCutscene = cowboyCutsceneCharacter.transform.GetChild(3).GetChild(0).GetComponent<SpriteRenderer>();
        playerControl.playerAttr.charUnits[1].unitAttachs[5].attachRenderCutscene = cowboyCutsceneCharacter.transform.GetChild(3).GetChild(1).GetComponent<SpriteRenderer>();
        playerControl.playerAttr.charUnits[2].unitAttachs[0].attachRenderCutscene = cowboyCutsceneCharacter.transform.GetChild(1).GetChild(1).GetComponent<SpriteRenderer>();
        playerControl.playerAttr.charUnits[2].unitAttachs[1].attachRenderCutscene = cowboyCutsceneCharacter.transform.GetChild(1).GetChild(2).GetComponent<SpriteRenderer>();
        // Unit 2, attach 2 is the only attach here whose idle renderer is also set, and both
        // fields point at the same child 1/0. A sprite update therefore writes that one renderer
        // twice.
        playerControl.playerAttr.charUnits[2].unitAttachs[2].attachRenderIdle = cowboyCutsceneCharacter.transform.GetChild(1).GetChild(0).GetComponent<SpriteRenderer>();
        playerControl.playerAttr.charUnits[2].unitAttachs[2].attachRenderCutscene = cowboyCutsceneCharacter.transform.GetChild(1).GetChild(0).GetComponent<SpriteRenderer>();
        playerControl.playerAttr.charUnits[2].unitAttachs[3].attachRenderCutscene = cowboyCutsceneCharacter.transform.GetChild(4).GetChild(1).GetComponent<SpriteRenderer>();
        playerControl.playerAttr.charUnits[3].unitAttachs[0].attachRenderCutscene = cowboyCutsceneCharacter.transform.GetChild(2).GetChild(0).GetComponent<SpriteRenderer>();
        playerControl.playerAttr.charUnits[3].unitAttachs[1].attachRenderCutscene = cowboyCutsceneCharacter.transform.GetChild(2).GetChild(2).GetComponent<SpriteRenderer>();
        playerControl.playerAttr.charUnits[3].unitAttachs[2].attachRenderCutscene = cowboyCutsceneCharacter.transform.GetChild(2).GetChild(1).GetComponent<SpriteRenderer>();           
        // This path ends on a child of the renderer found at 2/2 for attach 1 above, so the two
        // parts are nested in the hierarchy.
        playerControl.playerAttr.charUnits[3].unitAttachs[3].attachRenderCutscene = cowboyCutsceneCharacter.transform.GetChild(2).GetChild(2).GetChild(0).GetComponent<SpriteRenderer>();
        playerControl.playerAttr.charUnits[3].unitAttachs[4].attachRenderCutscene = cowboyCutsceneCharacter.transform.GetChild(2).GetChild(4).GetComponent<SpriteRenderer>();
        playerControl.playerAttr.charUnits[3].unitAttachs[5].attachRenderCutscene = cowboyCutsceneCharacter.transform.GetChild(2).GetChild(3).GetComponent<SpriteRenderer>();
        
        //enemy cherault case
        if (enemyControl.enemyID == 1) //only do something if it's Cherault
        {
            // These links are made only when enemyID equals 1; any other enemy keeps whatever
            // renderers it already had. EnemyAttributes.UpdateAttachsSprite sets
            // attachRenderCutscene.sprite for every attach of a damaged unit, so these are the
            // renderers that show damage sprites during cutscenes.
            enemyControl.enemyAttr.enemyUnits[0].unitAttachs[0].attachRenderCutscene = wormCutsceneCharacter.transform.GetChild(1).GetChild(4).GetChild(1).GetComponent<SpriteRenderer>();
            enemyControl.enemyAttr.enemyUnits[1].unitAttachs[0].attachRenderCutscene = wormCutsceneCharacter.transform.GetChild(0).GetChild(0).GetComponent<SpriteRenderer>();
            enemyControl.enemyAttr.enemyUnits[1].unitAttachs[1].attachRenderCutscene = wormCutsceneCharacter.transform.GetChild(1).GetChild(0).GetComponent<SpriteRenderer>();
            enemyControl.enemyAttr.enemyUnits[1].unitAttachs[2].attachRenderCutscene = wormCutsceneCharacter.transform.GetChild(1).GetChild(1).GetComponent<SpriteRenderer>();
            enemyControl.enemyAttr.enemyUnits[2].unitAttachs[0].attachRenderCutscene = wormCutsceneCharacter.transform.GetChild(1).GetChild(3).GetChild(0).GetComponent<SpriteRenderer>();
            // This path and the next share the parent 1/3/2 and differ only in the last index, so
            // swapping those children swaps the two attaches.
            enemyControl.enemyAttr.enemyUnits[2].unitAttachs[1].attachRenderCutscene = wormCutsceneCharacter.transform.GetChild(1).GetChild(3).GetChild(2).GetChild(1).GetComponent<SpriteRenderer>();
            enemyControl.enemyAttr.enemyUnits[2].unitAttachs[2].attachRenderCutscene = wormCutsceneCharacter.transform.GetChild(1).GetChild(3).GetChild(2).GetChild(0).GetComponent<SpriteRenderer>();
            enemyControl.enemyAttr.enemyUnits[3].unitAttachs[0].attachRenderCutscene = wormCutsceneCharacter.transform.GetChild(1).GetChild(2).GetChild(0).GetComponent<SpriteRenderer>();
            // Same pattern under 1/2/1: child 0 goes to attach 1 and child 1 goes to attach 2.
            enemyControl.enemyAttr.enemyUnits[3].unitAttachs[1].attachRenderCutscene = wormCutsceneCharacter.transform.GetChild(1).GetChild(2).GetChild(1).GetChild(0).GetComponent<SpriteRenderer>();
            enemyControl.enemyAttr.enemyUnits[3].unitAttachs[2].attachRenderCutscene = wormCutsceneCharacter.transform.GetChild(1).GetChild(2).GetChild(1).GetChild(1).GetComponent<SpriteRenderer>();
        }
    }
}
