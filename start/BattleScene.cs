// Scene 2 (the battle), laid out as its scene file would be, with blank placeholders for art. The
// board runs 0 to 6, the enemy on the low side; a portrait at position p stands at x = -690 + 230 p.
using System;
using System.Linq;
using System.Reflection;
using Cinemachine;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using UnityEngine.UI;

public static partial class Game
{
    /// <summary>
    /// Registered as the builder for scene 2. Engine.Build runs it while waking is held off, so
    /// every field assigned below is in place before any of these scripts gets its Awake.
    /// </summary>
    static void BuildBattle()
    {
        // Script order: the controllers find their attributes, then the cutscene link reads them and
        // fills the item database's director slots, then the item database starts.
        GameObject playerObj = Obj("PlayerControl", null);
        PlayerController player = playerObj.AddComponent<PlayerController>();
        // The attributes sit on a child of PlayerControl, so they are deactivated and destroyed
        // with it. EnemyAttributes below hangs on EnemyControl the same way.
        player.playerAttr = Obj("PlayerAttributes", playerObj).AddComponent<PlayerAttributes>();
        GameObject enemyObj = Obj("EnemyControl", null);
        EnemyController enemy = enemyObj.AddComponent<EnemyController>();
        enemy.enemyAttr = Obj("EnemyAttributes", enemyObj).AddComponent<EnemyAttributes>();
        CutsceneMechanicLinkController link = Obj("CutsceneMechanicLink", null).AddComponent<CutsceneMechanicLinkController>();
        ItemDatabase itemDB = Obj("ItemDatabase", null).AddComponent<ItemDatabase>();
        BattleController battle = Obj("BattleController", null).AddComponent<BattleController>();

        // BuildBattleStage must come first, since the later helpers hang objects on
        // battle.waitPanel, battle.cowboyRealObj and battle.wormRealObj. BuildPlayerMenus must
        // precede BuildPlayerAttributes, which reads player.hudStatusPanel and
        // player.commandsPanel. Obj treats a null parent as none, so a wrong order would quietly
        // leave these objects at the root.
        BuildBattleStage(battle, player, enemy);
        BuildPlayerMenus(player, battle);
        BuildPlayerAttributes(player.playerAttr, player, battle, itemDB);
        BuildEnemy(enemy, battle);
        BuildCutscenes(link, player, enemy, itemDB);
        itemDB.playerAttr = player.playerAttr;
        itemDB.itemSprites = Sprites("Item Name", 3);
        itemDB.itemIcons = Sprites("Item Icon", 3);
        // Three null slots, as many as the item names and icons above, so one item index addresses
        // all three arrays.
        itemDB.itemPlayableDirectors = new PlayableDirector[3];
    }

    static void BuildBattleStage(BattleController battle, PlayerController player, EnemyController enemy)
    {
        battle.playerControl = player;
        battle.enemyControl = enemy;
        battle.mainCamera = Obj("MainCamera", null);
        // Only the player-side main virtual camera starts active. The enemy-side one and both
        // split rigs start inactive, so Engine.Build skips their Awake until something activates
        // them.
        battle.mainCinemachineP = Vcam("MainCinemachineP", true);
        battle.mainCinemachineE = Vcam("MainCinemachineE", false);
        battle.playerSplitCamera = Obj("PlayerSplitCamera", null, false);
        battle.playerSplitCinemachine = Vcam("PlayerSplitCinemachine", false);
        battle.enemySplitCamera = Obj("EnemySplitCamera", null, false);
        battle.enemySplitCinemachine = Vcam("EnemySplitCinemachine", false);
        battle.shakeNoise = new NoiseSettings("Shake Noise");
        battle.startPanel = Anim("StartPanel", null, false).gameObject;
        // The wait panel is the MoveBoard object itself. The seven board buttons, the range
        // cursors and both portraits are built under it, so activating or hiding it carries them
        // all.
        battle.waitPanel = Anim("MoveBoard", null, false).gameObject;
        battle.splitLineObj = Obj("SplitLine", null, false);
        battle.wideBarsPanelObj = Obj("WideBars", null, false);
        battle.screenFlashPanelObj = Obj("ScreenFlash", null, false);
        battle.gameOverPanel = Obj("ResultPanel", null, false);
        battle.gameOverText = TextObj("ResultText", battle.gameOverPanel);
        battle.cutsceneEffectsObj = Obj("CutsceneEffects", null, false);
        // damageTextObj is the GameObject of a Text child of CutsceneEffects, so it only shows
        // once that inactive parent is activated.
        battle.damageTextObj = TextObj("CutsceneDamageText", battle.cutsceneEffectsObj).gameObject;
        battle.cowboyRealObj = Obj("CowboyReal", null);
        battle.wormRealObj = Obj("WormReal", null);
    }

    static void BuildPlayerMenus(PlayerController player, BattleController battle)
    {
        player.battleController = battle;
        // Read once at build time, so it holds whichever EventSystem is current then. Game.Start
        // builds the boot object, which adds an EventSystem, before it loads any scene.
        player.es = EventSystem.current;
        player.waitBalloonObj = Anim("PlayerWaitBalloon", null).gameObject;
        TextObj("PlayerWaitText", player.waitBalloonObj);
        player.waitGoImage = Obj("PlayerGoImage", null, false);
        player.idleCharacterAC = Anim("CowboyIdle", null, false);
        player.criticalCardObj = Obj("PlayerCriticalCard", null, false);

        player.commandsPanel = Anim("CommandsPanel", null, false).gameObject;
        // This array and the label array below run in step, and button i calls commands[i](i). So
        // the button labelled Defend calls CallDefendCommand(2), and the one labelled Rest calls
        // CallSpecialCommand(4).
        Action<int>[] commands = { player.CallMoveCommand, player.CallAttackCommand, player.CallDefendCommand, player.CallUseItemCommand, player.CallSpecialCommand, player.CallGiveUpCommand };
        string[] commandNames = { "Move", "Attack", "Defend", "UseItem", "Rest", "GiveUp" };
        // Buttons stack 80 units apart, from y 0 down to y -400. Each plays the confirm sound
        // before its command and the move-cursor sound when selected. Many passes i as a lambda
        // parameter, so each closure keeps its own index.
        player.commandsButtons = Many(6, i => Btn(commandNames[i], player.commandsPanel, 0, -80 * i, () => { battle.PlayConfirmSFX(); commands[i](i); }, battle.PlayMoveCursorSFX));
        // commandsButtonsAC is private, so it is set by reflection. Its animators line up one for
        // one with commandsButtons.
        Serialized(player, "commandsButtonsAC", player.commandsButtons.Select(b => b.gameObject.AddComponent<Animator>()).ToArray());
        player.commandsFirstSelectedObj = player.commandsButtons[0].gameObject;
        player.commandsCursorObj = Obj("CommandsCursor", player.commandsPanel, false);
        player.hudStatusPanel = Obj("HudStatusPanel", null, false);
        Serialized(player, "hudStatusAC", Many(3, i => Anim("HudStatus" + i, player.hudStatusPanel)));

        GameObject board = battle.waitPanel;
        // Board button p sits at BoardX(p) and reports p, so Board0 is at x -690, Board3 at 0 and
        // Board6 at 690.
        player.moveBoardButtons = Many(7, p => Btn("Board" + p, board, BoardX(p), 0, () => player.CallUpdatePlayerBoardPosition(p), battle.PlayMoveCursorSFX));
        player.moveSelectedObjs = player.moveBoardButtons.Select(b => b.gameObject).ToArray();
        player.moveCursorObj = Obj("MoveCursor", board, false);
        player.moveSubmitEffectObj = Obj("MoveSubmitEffect", board, false);
        player.targetRangeCursorObjs = Many(3, i => Obj("RangeCursor" + (i + 1), board, false, 0, -60));
        player.moveSignText = TextObj("MoveSign", board, "Move");
        Serialized(player, "moveSignAC", player.moveSignText.gameObject.AddComponent<Animator>());

        GameObject subMenu = player.subMenuChoosePanel = Anim("SubMenuPanel", null, false).gameObject;
        // Three option buttons sit at x 0, 480 and 960. CallChoosedSubMenuOption takes no
        // argument, so a click carries no index.
        player.subMenuButtons = Many(3, i => Btn("SubMenu" + i, subMenu, 480 * i, 0, player.CallChoosedSubMenuOption, battle.PlayMoveCursorSFX));
        // Each option button is also made inactive on its own, so activating the sub-menu panel
        // alone shows none of them.
        Array.ForEach(player.subMenuButtons, b => b.gameObject.SetActive(false));
        player.subMenuFirstSelectedObj = player.subMenuButtons[0].gameObject;
        player.subMenuChooseCursorObj = Obj("SubMenuCursor", subMenu, false);
        player.subMenuNotificationObj = Obj("SubMenuNotification", subMenu, false);
        player.subMenuNotificationText = TextObj("SubMenuNotificationText", player.subMenuNotificationObj);
        player.subMenuTexts = new[] { TextObj("SubMenuTitle", subMenu) };
        player.subMenuOptionsBarObj = Obj("SubMenuOptionsBar", subMenu);
        GameObject atk = Obj("AttackData", subMenu, false), def = Obj("DefendData", subMenu, false), item = Obj("ItemData", subMenu, false);
        // Index 0 is the attack data, 1 the defend data and 2 the item data; all three start
        // inactive.
        player.subMenuDataObjs = new[] { atk, def, item };
        player.atkTargetText = TextObj("AtkTargetText", atk);
        player.atkTargetIcon = Obj("AtkTargetIcon", atk).AddComponent<Image>();
        player.singleTargetIcon = new Sprite("Single Target Icon");
        player.allTargetIcon = new Sprite("All Target Icon");
        player.atkApSquareIcons = Many(5, i => Obj("AtkAP" + i, atk));
        player.atkKnockbackText = TextObj("AtkKnockbackText", atk);
        player.atkAmmoIcons = Many(3, i => Obj("AtkAmmo" + i, atk).AddComponent<Image>().gameObject);
        // Named from 1, matching the range the element fields in this scene take (1 to 3) rather
        // than the zero-based i.
        player.atkElementIcons = Many(3, i => Obj("AtkElement" + (i + 1), atk));
        player.defendDescriptionText = TextObj("DefendDescriptionText", def);
        player.itemTargetText = TextObj("ItemTargetText", item);
        player.itemTargetIcon = Obj("ItemTargetIcon", item).AddComponent<Image>();
        player.itemQtdIcon = Obj("ItemQtdIcon", item).AddComponent<Image>();
        player.itemQtdText = TextObj("ItemQtdText", item);
        player.itemDescriptionText = TextObj("ItemDescriptionText", item);

        player.chooseTargetPanel = Obj("ChooseTargetPanel", null, false);
        // Four target buttons, 200 units apart, as many as the units Units always makes for each
        // side.
        player.targetsButtonsObjs = Many(4, i => Btn("Target" + i, player.chooseTargetPanel, 200 * i, 0, player.CallChoosedTarget, battle.PlayMoveCursorSFX).gameObject);
        player.chooseTargetCursor = Obj("TargetCursor", player.chooseTargetPanel, false);
        player.targetUnitNameText = TextObj("TargetUnitName", player.chooseTargetPanel);
        player.targetUnitQtdText = TextObj("TargetUnitQtd", player.chooseTargetPanel);
        player.targetUnitStatusText = TextObj("TargetUnitStatus", player.chooseTargetPanel);
        player.targetUnitHealthText = TextObj("TargetUnitHealth", player.chooseTargetPanel);

        player.giveUpPanel = Anim("GiveUpPanel", null, false).gameObject;
        // Yes passes 1 and No passes 2 to CallGiveUpOptions, each after the confirm sound.
        player.giveUpButtons = new[] { Btn("GiveUpYes", player.giveUpPanel, -150, 0, () => { battle.PlayConfirmSFX(); player.CallGiveUpOptions(1); }, battle.PlayMoveCursorSFX), Btn("GiveUpNo", player.giveUpPanel, 150, 0, () => { battle.PlayConfirmSFX(); player.CallGiveUpOptions(2); }, battle.PlayMoveCursorSFX) };
        // The No button, the second in the array, is the one first selected.
        player.giveUpFirstSelectedObj = player.giveUpButtons[1].gameObject;
        player.giveUpCursorObj = Obj("GiveUpCursor", player.giveUpPanel, false);
    }

    static void BuildPlayerAttributes(PlayerAttributes a, PlayerController player, BattleController battle, ItemDatabase itemDB)
    {
        GameObject hud = player.hudStatusPanel;
        a.playerControl = player;
        a.itemDB = itemDB;
        a.charName = "Cowboy";
        a.charNameText = TextObj("PlayerName", hud);
        // Position 5 puts the player's portrait at BoardX(5) = 460 below; the enemy, at position
        // 1, stands at -460.
        a.boardPositionID = 5;
        a.element = 1;
        a.weakSpotID = 1;
        // Attachment counts 2, 6, 4 and 6 give the four cowboy units 18 attachment renderers under
        // CowboyReal.
        a.charUnits = Units("Player", a.gameObject, battle.cowboyRealObj, hud, new[] { "Head", "Body", "L-Arm", "R-Arm" }, new[] { 2, 6, 4, 6 });
        a.charWeapons = new[]
        {
            new Weapon(12, 1, 1, 0, 1.5f, 10, 1, 2, -1, -1, true, "Revolver", new Sprite("Revolver"), new[] { 3 }, true, 1, null),
            new Weapon(20, 2, 2, 1, 1.5f, 10, 1, 1, -1, -1, true, "Hammer Punch", new Sprite("Hammer Punch"), new[] { 2 }, true, 2, null),
            new Weapon(8, 3, 3, 0, 1.5f, 5, 1, 3, 2, 3, false, "Rifle", new Sprite("Rifle"), new[] { 1 }, true, 3, null),
        };
        a.maxWaitPoint = 10;
        a.waitSpeed = 5;
        a.maxActionPoint = 5;
        a.apSquaresAC = Many(5, i => Anim("APSquare" + i, player.commandsPanel));
        a.curArmorPoint = 20;
        a.maxArmorPoint = 40;
        a.curArmorText = TextObj("CurArmor", hud);
        a.maxArmorText = TextObj("MaxArmor", hud);
        a.curMoralePoint = 6;
        a.maxMoralePoint = 20;
        // The cast holds because Obj makes objects whose transform is a RectTransform. The
        // portrait stands on the move board at (460, 60).
        a.playerPortraitRect = (RectTransform)Obj("PlayerPortrait", battle.waitPanel, true, BoardX(5), 60).transform;
        a.portraitObjs = Many(5, i => Obj("PlayerMorale" + i, a.playerPortraitRect.gameObject, i == 0));
        a.moraleChangeEffectObj = Anim("PlayerMoraleEffect", battle.waitPanel).gameObject;
        a.curStanceBonusText = TextObj("StanceBonus", hud);
        a.stanceImage = Obj("StanceImage", hud).AddComponent<Image>();
        a.stanceIcons = Sprites("Stance Icon", 3);
        a.defendNameImageTexts = new[] { new Sprite("Guard"), new Sprite("F.B.M.B. Recharge") };
        // Kept in the same order as defendNameImageTexts: index 0 is Guard and index 1 is
        // Recharge.
        a.defendDescriptions = new[] { "Guard: the F.B.M.B. takes the hits until your next turn.", "F.B.M.B. Recharge: recharge 25% of the F.B.M.B." };
        Serialized(a, "stanceTransitionAC", Anim("StanceTransition", hud));
        Serialized(a, "stanceArrowAC", Anim("StanceArrow", hud));
        a.damageTimelineAsset = new TimelineAsset("Cowboy Damage", 16);
        a.repairTimelineAsset = new TimelineAsset("Cowboy Repair", 4);
        a.duqueSingleRepairTimelineAsset = new TimelineAsset("Duque Single Repair", 20);
        a.duqueAllRepairTimelineAsset = new TimelineAsset("Duque All Repair", 20);
        // Four mecha virtual cameras, all inactive; the positions below pair with them by index.
        a.mechaCinemachines = Many(4, i => Vcam("PlayerMechaCam" + i, false));
        // Player positions run x = 2 to 5 (i = 3 gives (5, 0, -10)). The enemy's run from -2 to
        // -5, the mirror on the other side.
        a.cinemachinesPositions = Many(4, i => new Vector3(2 + i, 0, -10));
    }

    static void BuildEnemy(EnemyController enemy, BattleController battle)
    {
        enemy.battleController = battle;
        enemy.enemyID = 1;
        enemy.waitBalloonObj = Anim("EnemyWaitBalloon", null).gameObject;
        TextObj("EnemyWaitText", enemy.waitBalloonObj);
        enemy.waitGoImage = Obj("EnemyGoImage", null, false);
        enemy.idleCharacterAC = Anim("WormIdle", null, false);
        enemy.criticalCardObj = Obj("EnemyCriticalCard", null, false);
        enemy.wormActions = enemy.gameObject.AddComponent<WormageddonActions>();
        enemy.wormActions.battleController = battle;
        enemy.wormActions.enemyControl = enemy;

        EnemyAttributes e = enemy.enemyAttr;
        GameObject hud = Obj("EnemyHud", null);
        e.boardPositionID = 1;
        // Attachment counts 1, 3, 3 and 3 give ten worm attachment renderers under WormReal.
        e.enemyUnits = Units("Enemy", e.gameObject, battle.wormRealObj, hud, new[] { "Head", "Body", "Left Arm", "Power Arm" }, new[] { 1, 3, 3, 3 });
        e.enemyWeapons = new[]
        {
            new Weapon(20, 1, 1, 0, 1.5f, 10, 1, 1, -1, -1, true, "Left Punch", new Sprite("Left Punch"), new[] { 2 }, true, 2, null),
            new Weapon(35, 1, 2, 2, 1.5f, 10, 1, 1, -1, -1, true, "Power Punch", new Sprite("Power Punch"), new[] { 3 }, false, 4, null),
        };
        e.weakSpotID = 1;
        e.element = 2;
        e.reloadActionPoint = 2;
        e.maxWaitPoint = 10;
        e.waitSpeed = 7;
        e.curMoralePoint = 6;
        e.maxMoralePoint = 20;
        // Position 1 gives x = -690 + 230 = -460 on the move board.
        e.enemyPortraitRect = (RectTransform)Obj("EnemyPortrait", battle.waitPanel, true, BoardX(1), 60).transform;
        e.portraitObjs = Many(5, i => Obj("EnemyMorale" + i, e.enemyPortraitRect.gameObject, i == 0));
        e.moraleChangeEffectObj = Anim("EnemyMoraleEffect", battle.waitPanel).gameObject;
        e.damageTimelineAsset = new TimelineAsset("Worm Damage", 4);
        e.mechaCinemachines = Many(4, i => Vcam("EnemyMechaCam" + i, false));
        e.cinemachinesPositions = Many(4, i => new Vector3(-2 - i, 0, -10));
    }

    /// <summary>The cutscene characters hold a child at every path the link follows; each director sits on its own object.</summary>
    static void BuildCutscenes(CutsceneMechanicLinkController link, PlayerController player, EnemyController enemy, ItemDatabase itemDB)
    {
        // The link gets the controllers and item database by field. Both cutscene characters start
        // inactive, so their nodes take no Awake until shown.
        link.playerControl = player;
        link.enemyControl = enemy;
        link.itemDB = itemDB;
        link.cowboyCutsceneCharacter = Obj("CowboyCutscene", null, false);
        // Tree walks the paths in the order listed. A later path such as "3/4/0/0" reuses the
        // nodes earlier ones made and adds only what is missing.
        Tree(link.cowboyCutsceneCharacter, "Cowboy", "0/0", "0/1/0", "0/1/1", "1/0", "1/1", "1/2", "2/0", "2/1", "2/2/0", "2/3", "2/4", "3/0", "3/1", "3/3", "3/4/0/0", "4/1");
        link.wormCutsceneCharacter = Obj("WormCutscene", null, false);
        Tree(link.wormCutsceneCharacter, "Worm", "0/0", "1/0", "1/1", "1/2/0", "1/2/1/0", "1/2/1/1", "1/3/0", "1/3/2/0", "1/3/2/1", "1/4/1");
        // Moves last 6 s (4 s for the worm), item cutscenes 8 s, the rest 3 s.
        double[] cowboySeconds = { 3, 3, 3, 3, 6, 3, 3, 3, 3, 3, 8, 3, 8, 8, 3, 6 };
        GameObject timelines = Obj("Timelines", null);
        // CowboyTimeline i lasts cowboySeconds[i]: CowboyTimeline4 and 15 run 6 s, and 10, 12 and
        // 13 run 8 s. The array needs at least 16 entries, or Many throws once i passes its end.
        link.cowboyTimelineDirectors = Many(16, i => Director("CowboyTimeline" + i, timelines, cowboySeconds[i]));
        // WormTimeline0 and WormTimeline12 last 4 s; the other twelve last 3 s.
        link.wormTimelineDirectors = Many(14, i => Director("WormTimeline" + i, timelines, i == 0 || i == 12 ? 4 : 3));
    }

    /// <summary>
    /// Always makes four units, so names and attachCounts need at least four entries. Unit objects
    /// hang on the attributes object, while their name and health texts go to the HUD.
    /// </summary>
    static Unit[] Units(string side, GameObject parent, GameObject idleRoot, GameObject hud, string[] names, int[] attachCounts) => Many(4, u =>
    {
        Unit unit = Obj(side + "Unit" + u, parent).AddComponent<Unit>();
        unit.unitName = names[u];
        unit.unitNameText = TextObj(side + "Unit" + u + "Name", hud);
        unit.healthText = TextObj(side + "Unit" + u + "Health", hud);
        // Units 0 to 3 get elements 1, 2, 3 and 1.
        unit.element = u % 3 + 1;
        unit.curHealth = unit.maxHealth = 100;
        unit.damageTrackAssetID = unit.repairTrackAssetID = u;
        // Attachment k of unit u is a SpriteRenderer on an object such as PlayerUnit2Attach3 under
        // idleRoot, given four damage sprites. Its second constructor argument is left null.
        unit.unitAttachs = Many(attachCounts[u], k => new AttachmentUnit(Obj($"{side}Unit{u}Attach{k}", idleRoot).AddComponent<SpriteRenderer>(), null,
            Sprites($"{side} unit {u} attach {k} damage", 4)));
        return unit;
    });

    static GameObject Vcam(string name, bool active)
    {
        GameObject go = Obj(name, null, active);
        // Each virtual camera gets an orthographic size of 5 and a Perlin noise component on its
        // own object, where the stub's GetCinemachineComponent looks for it.
        go.AddComponent<CinemachineVirtualCamera>().m_Lens.OrthographicSize = 5f;
        go.AddComponent<CinemachineBasicMultiChannelPerlin>();
        return go;
    }

    static PlayableDirector Director(string name, GameObject parent, double seconds)
    {
        PlayableDirector director = Obj(name, parent, false).AddComponent<PlayableDirector>();
        director.duration = seconds;
        return director;
    }

    /// <summary>Creates a child at each GetChild path ("3/4/0"), with the siblings before it, each with a SpriteRenderer.</summary>
    static void Tree(GameObject root, string prefix, params string[] paths)
    {
        foreach (string path in paths)
        {
            GameObject node = root;
            string name = prefix;
            // int.Parse throws on a segment that is not a number, so a path may hold only digits
            // and slashes.
            foreach (int index in path.Split('/').Select(int.Parse))
            {
                // Fills every missing child up to index, so GetChild cannot fail. After "3/0",
                // "3/1" and "3/3", Cowboy-3 holds four children (Cowboy-3-2 made as filler). So
                // "3/4/0/0" adds just Cowboy-3-4, then Cowboy-3-4-0 and Cowboy-3-4-0-0.
                for (int k = node.transform.childCount; k <= index; k++)
                    Obj($"{name}-{k}", node).AddComponent<SpriteRenderer>();
                node = node.transform.GetChild(index).gameObject;
                // Names follow the path taken, so the node reached by "2/2/0" is named
                // Cowboy-2-2-0.
                name += "-" + index;
            }
        }
    }

    /// <summary>
    /// Positions 0 to 6 map to x = -690 to 690 in steps of 230; position 3 is the centre, x = 0.
    /// </summary>
    public static float BoardX(int position) => -690 + 230 * position;

    /// <summary>
    /// ToArray runs make in index order from 0 to count - 1, so any objects it creates come into
    /// being in that order. A count of 0 gives an empty array.
    /// </summary>
    static T[] Many<T>(int count, Func<int, T> make) => Enumerable.Range(0, count).Select(make).ToArray();

    static Sprite[] Sprites(string name, int count) => Many(count, i => new Sprite(name + " " + i));

    /// <summary>Sets a script's private field, as the scene file sets those marked SerializeField.</summary>
    public static void Serialized(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);
}
