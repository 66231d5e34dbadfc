/*
 * Plays the player's side of a battle through its menus. The tests cover the attack, defend and
 * item submenus with their refusal notices, targeting, damage, criticals, morale, items and the
 * stance changes at the next turn. Tests start from BattleTests.FirstTurn with a seed and an enemy
 * board position, write state straight into the battle scripts, then drive the menus with select,
 * press and wait commands. Texts, active objects, health and points are read at fixed times.
 * Private rules such as damage and item lookup are reached through Play.Call and Game.Serialized,
 * so their numbers are checked without a cutscene.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static BattleTests;

public class PlayerActionTests
{
    /// <summary>Opens a command's sub menu and steps the selection to an option, one step at a time.</summary>
    static void Choose(string command, int option)
    {
        // The submenu is given 0.6 s to open before any option is selected.
        Play.Do("select " + command, "press Submit", "wait 0.6");
        // Options 1 up to the target are selected in turn, 0.1 s apart; option 0 needs no step.
        for (int i = 1; i <= option; i++) Play.Do("select SubMenu" + i, "wait 0.1");
    }

    static string Notification => Text("SubMenuNotificationText");

    [Fact]
    public void TheWeaponMenuShowsEachWeaponAndRefusesOneOutOfRange()
    {
        // With the enemy on 1 and the player on 5, the distance is 4.
        FirstTurn(enemyPosition: 1);
        Choose("Attack", 0);
        Assert.Equal(new[] { "Revolver", "Hammer Punch", "Rifle" }, Player.subMenuButtons.Select(b => b.GetComponent<UnityEngine.UI.Image>().sprite.name));
        // The revolver's panel: single target, knockback X 0, no ammo icon 0, element icon 1 on.
        Assert.Equal(("Single", "X 0", false, true), (Text("AtkTargetText"), Text("AtkKnockbackText"), Play.Active("AtkAmmo0"), Play.Active("AtkElement1")));
        // One AP icon and range cursors up to 2 are shown, with cursor 1 at x 230.
        Assert.Equal((true, true, false, 230f), (Play.Active("AtkAP0"), Play.Active("RangeCursor2"), Play.Active("RangeCursor3"), Play.Get<RectTransform>("RangeCursor1").anchoredPosition.x));
        Play.Do("press Submit", "wait 0.1");
        // At distance 4 the revolver is refused as out of range.
        Assert.Equal("Out of Range", Notification);
        Play.Do("select SubMenu1", "wait 0.1", "select SubMenu2", "wait 0.1");
        // The rifle targets all units and shows three AP icons (0–2).
        Assert.Equal(("All", "All Target Icon", true, false), (Text("AtkTargetText"), Play.Get<UnityEngine.UI.Image>("AtkTargetIcon").sprite.name, Play.Active("AtkAP2"), Play.Active("AtkAP3")));
        // Ammo icon 1 is full colour and icon 2 is dimmed to 0.25 red; range cursor 3 is at -230.
        Assert.Equal((1f, 0.25f, true, -230f), (Play.Get<UnityEngine.UI.Image>("AtkAmmo1").color.r, Play.Get<UnityEngine.UI.Image>("AtkAmmo2").color.r, Play.Active("AtkElement3"), Play.Get<RectTransform>("RangeCursor3").anchoredPosition.x));
        Assert.True(Pa.apSquaresAC[1].bools["isActive"]);
        Play.Do("press Cancel", "wait 0.6");
        // Cancel returns to the active phase with Move selected.
        Assert.Equal((PlayerBattlePhase.ACTIVE, "Move"), (Player.curPhase, Selected));
    }

    [Fact]
    public void AWeaponIsRefusedForAnOfflineUnitThenAPThenAmmoBeforeRange()
    {
        FirstTurn(enemyPosition: 4);
        Pa.UpdateUnit(2, -100);
        Pa.UpdateActionPoints(-3);
        // Unit 2 is destroyed, AP drops from 4 to 1, and the rifle is emptied.
        Pa.charWeapons[2].ammoSize = 0;
        Choose("Attack", 1);
        Play.Do("press Submit", "wait 0.1");
        // Hammer Punch (option 1) is refused because unit 2 is offline.
        Assert.Equal("Unit is Offline", Notification);
        Play.Do("select SubMenu2", "wait 0.1", "press Submit", "wait 0.1");
        // The rifle is refused for AP first, while ammo is also empty.
        Assert.Equal("Out of AP", Notification);
        Pa.UpdateActionPoints(3);
        Play.Do("press Submit", "wait 0.1");
        // With AP back, the empty rifle is refused for ammo.
        Assert.Equal("Out of Ammo", Notification);
    }

    [Fact]
    public void TheTargetMenuMovesTheCameraHidesUnrevealedUnitsAndRefusesDestroyedOnes()
    {
        FirstTurn(enemyPosition: 4);
        Ea.enemyUnits[1].isRevealed = true;
        Ea.UpdateUnit(2, -100);
        Choose("Attack", 0);
        Play.Do("press Submit", "wait 0.1");
        // Target 0 is unrevealed, so it shows placeholder text, and its camera turns on.
        Assert.Equal(("? / ?", "Status: Unknown", "Health: ???K / ???K", true), (Text("TargetUnitQtd"), Text("TargetUnitStatus"), Text("TargetUnitHealth"), Play.Active("EnemyMechaCam0")));
        Play.Do("select Target1", "wait 0.1");
        // Revealed unit 1 shows its real number, status and health.
        Assert.Equal(("2 / 4", "Status: Online - Weak Spot", "Health: 100K / 100K"), (Text("TargetUnitQtd"), Text("TargetUnitStatus"), Text("TargetUnitHealth")));
        Assert.Equal((false, true), (Play.Active("EnemyMechaCam0"), Play.Active("EnemyMechaCam1")));
        Play.Do("select Target2", "wait 0.1", "press Submit", "wait 0.1");
        // Destroyed unit 2 is refused with the cancel sound, and the phase stays on choosing a
        // target.
        Assert.Equal((PlayerBattlePhase.CHOOSE_TARGET, "UI Cancel"), (Player.curPhase, Play.Sounds.lastOneShot.name));
        Play.Do("press Cancel", "wait 0.1");
        // Cancel returns to the weapon menu and the main camera.
        Assert.Equal((PlayerBattlePhase.CHOOSE_ATTACK, true, false), (Player.curPhase, Play.Active("MainCinemachineP"), Play.Active("EnemyMechaCam2")));
    }

    [Fact]
    public void TheHammerPunchRevealsHitsKnocksBackAndPassesMorale()
    {
        FirstTurn(3, enemyPosition: 4);
        // Enemy unit 1 starts at 90.
        Ea.UpdateUnit(1, -10);
        Choose("Attack", 1);
        Play.Do("press Submit", "wait 0.1", "select Target1", "wait 0.1", "press Submit", "wait 0.1");
        // Hammer Punch costs 2 AP (4 → 2), sets stance 1 and reveals the target.
        Assert.Equal((2, 1, true), (Pa.curActionPoint, Pa.curStanceID, Ea.enemyUnits[1].isRevealed));
        Play.Do("wait 10.5");
        Assert.False(Pa.isCritical);
        // 90 − 20 = 70, shown as 70K / 100K and marked Damaged.
        Assert.Equal(("Status: 70K / 100K", "Damaged", "20K"), (Ea.enemyUnits[1].healthText.text, Ea.enemyUnits[1].curStatus, Text("CutsceneDamageText")));
        Assert.Equal("Enemy unit 1 attach 2 damage 1", Play.Get<SpriteRenderer>("EnemyUnit1Attach2").sprite.name);
        // Knockback moves the enemy from 4 to 3, so its portrait goes to -690 + 230 × 3 = 0.
        Assert.Equal((3, -690 + 230 * 3f, 8, 4), (Ea.boardPositionID, Ea.enemyPortraitRect.anchoredPosition.x, Pa.curMoralePoint, Ea.curMoralePoint));
        Assert.Equal((PlayerBattlePhase.ACTIVE, true), (Player.curPhase, Play.Active("CommandsPanel")));
    }

    [Fact]
    public void TheRifleSpendsAmmoAndHitsAllUnitsInOrderAndABrokenPowerArmStopsTheCharge()
    {
        FirstTurn(3, enemyPosition: 2);
        // Unit 3 is left at 5, so the rifle destroys it.
        Ea.UpdateUnit(3, -95);
        Enemy.idleCharacterAC.SetBool("isCharging", true);
        Choose("Attack", 2);
        Play.Do("press Submit", "wait 4.5");
        // The rifle costs 3 AP (4 → 1) and leaves one round.
        Assert.Equal((1, 1), (Pa.curActionPoint, Pa.charWeapons[2].ammoSize));
        Play.Do("wait 0.4");
        // Unit 1 is hit first (100 → 96); the others follow within the next 6 s, and unit 3
        // reaches 0.
        Assert.Equal(new[] { 100, 96, 100, 5 }, Ea.enemyUnits.Select(u => u.curHealth));
        Play.Do("wait 6");
        Assert.Equal(new[] { 88, 96, 92, 0 }, Ea.enemyUnits.Select(u => u.curHealth));
        Play.Do("wait 1");
        // The broken power arm clears the enemy's charging state.
        Assert.False(Enemy.idleCharacterAC.bools["isCharging"]);
    }

    [Fact]
    public void ACriticalShowsTheCardAndTheSameWeaponTwiceInATurnCanMiss()
    {
        FirstTurn(14, enemyPosition: 3);
        Choose("Attack", 0);
        Play.Do("press Submit", "wait 0.1", "select Target1", "press Submit", "wait 1.1");
        // Seed 14 gives a critical, and the player critical card shows.
        Assert.True(Play.Active("PlayerCriticalCard"));
        Play.Do("wait 7.5");
        Assert.Equal(73, Ea.enemyUnits[1].curHealth);
        Choose("Attack", 0);
        Play.Do("press Submit", "wait 0.1", "select Target1", "press Submit", "wait 5");
        // The same weapon again in the turn misses: the enemy's timeline plays, health stays 73,
        // and play returns to the active phase.
        Assert.Equal(1, Played("WormTimeline7"));
        Play.Do("wait 3");
        Assert.Equal((73, 7, PlayerBattlePhase.ACTIVE), (Ea.enemyUnits[1].curHealth, Pa.curMoralePoint, Player.curPhase));
    }

    [Fact]
    public void WithUnitZeroOfflineASingleAttackHitsARandomLivingTarget()
    {
        FirstTurn(2, enemyPosition: 3);
        Ea.UpdateUnit(0, -100);
        Ea.UpdateUnit(2, -100);
        Play.Do("press Z", "wait 0.1");
        Choose("Attack", 0);
        Play.Do("press Submit", "wait 0.1");
        // With unit 0 offline, no target panel opens; the revolver costs one AP, leaving 3.
        Assert.Equal((false, 0), (Play.Active("ChooseTargetPanel"), Pa.curActionPoint - 3));
        Play.Do("wait 7.5");
        // Exactly one of the living units 1 and 3 takes damage.
        Assert.Equal(1, new[] { 1, 3 }.Count(u => Ea.enemyUnits[u].curHealth < 100));
    }

    [Fact]
    public void DestroyingTheWeakSpotWinsWithTheVictoryThemeTheCutscenesAndSceneOne()
    {
        FirstTurn(3, enemyPosition: 3);
        // Leaves the enemy's unit 1 at 10, so one revolver hit destroys it.
        Ea.UpdateUnit(1, -90);
        Choose("Attack", 0);
        Play.Do("press Submit", "wait 0.1", "select Target1", "press Submit", "wait 7.7");
        // The victory theme plays without looping.
        Assert.Equal((PlayerBattlePhase.GAME_OVER, "Victory Theme", false), (Player.curPhase, Play.Music.clip.name, Play.Music.loop));
        Play.Do("wait 1.1");
        Assert.Equal(("Victory", 1, 0), (Text("ResultText"), Played("WormTimeline11"), Played("CowboyTimeline8")));
        Play.Do("wait 3");
        Assert.Equal(1, Played("CowboyTimeline8"));
        Play.Do("wait 2");
        Assert.True(Play.Active("ResultPanel"));
        Play.Do("wait 2.5");
        // The result panel shows, and scene 1 loads about 8.5 s after the game-over check.
        Assert.Equal(new[] { 1 }, Play.loads);
    }

    [Fact]
    public void GuardSpendsFourAPSetsTheGuardStanceAndPassesTheTurn()
    {
        FirstTurn(enemyPosition: 1);
        Choose("Defend", 0);
        Assert.Equal("Guard: the F.B.M.B. takes the hits until your next turn.", Text("DefendDescriptionText"));
        Play.Do("press Submit", "wait 0.6");
        // Guard spends all 4 AP, and the stance becomes 2 with its icon.
        Assert.Equal((0, 2, "Stance Icon 2"), (Pa.curActionPoint, Pa.curStanceID, Pa.stanceImage.sprite.name));
        Play.Do("wait 4.6");
        Assert.Equal((1, true), (Played("CowboyTimeline3"), Player.idleCharacterAC.bools["isGuarding"]));
        // The guard cutscene plays, the idle animator guards, and the turn passes to WAIT.
        Assert.Equal(PlayerBattlePhase.WAIT, Player.curPhase);
    }

    [Fact]
    public void GuardIsRefusedWhenDischargedThenWhenInUseThenWithTheRightArmOffline()
    {
        FirstTurn(enemyPosition: 1);
        Pa.UpdateUnit(3, -100);
        Pa.charStances[2].isBlocked = true;
        // The right arm unit is offline, the guard stance is blocked, and the armor is emptied.
        Pa.UpdateArmorPoints(-100);
        Choose("Defend", 0);
        Play.Do("press Submit", "wait 0.1");
        // The discharged check comes first.
        Assert.Equal("FBMB is Discharged", Notification);
        Pa.UpdateArmorPoints(5);
        Play.Do("press Submit", "wait 0.1");
        // With some armor back, the blocked stance is refused next.
        Assert.Equal("Already in Use", Notification);
        Pa.charStances[2].isBlocked = false;
        Play.Do("press Submit", "wait 0.1");
        // Last comes the offline right arm, and AP stays at 4 through all three refusals.
        Assert.Equal(("R-Arm Unit Offline", 4), (Notification, Pa.curActionPoint));
    }

    [Fact]
    public void RechargeSpendsOneAPAndRefillsAQuarterOfTheArmorAfterItsCutscene()
    {
        FirstTurn(enemyPosition: 1);
        Choose("Defend", 1);
        Play.Do("press Submit", "wait 0.1");
        // Recharge spends its AP at once (4 → 3), but the armor changes only after the cutscene.
        Assert.Equal((3, 30), (Pa.curActionPoint, Pa.curArmorPoint));
        Play.Do("wait 4");
        // A quarter of the maximum of 40 is 10, so the armor goes from 30 to 40.
        Assert.Equal((1, 40, "40K"), (Played("CowboyTimeline9"), Pa.curArmorPoint, Pa.curArmorText.text));
        Play.Do("press Cancel", "wait 1.5", "select Defend", "press Submit", "wait 0.6", "select SubMenu1", "wait 0.1", "press Submit", "wait 0.1");
        // At 40 of 40 a second recharge is refused and AP stays at 3.
        Assert.Equal(("F.B.M.B. at Max", 3), (Notification, Pa.curActionPoint));
    }

    [Fact]
    public void RepairPassRepairsTheChosenUnitUnderTheRepairThemeThenTheBattleThemeResumes()
    {
        FirstTurn(enemyPosition: 1);
        Assert.Equal(Pa.charItems.Select(item => item.itemID), Pa.charItemsID);
        // Unit 2 drops from 100 to 50.
        Pa.UpdateUnit(2, -50);
        Choose("UseItem", 0);
        Assert.Equal(("Single", "X 2", "Repair 25% damage for a single unit."), (Text("ItemTargetText"), Text("ItemQtdText"), Text("ItemDescriptionText")));
        Play.Do("press Submit", "wait 0.1", "press Submit", "wait 0.1");
        // Submitting the first target, which is undamaged, is refused with the cancel sound and no
        // AP is spent.
        Assert.Equal((4, "UI Cancel"), (Pa.curActionPoint, Play.Sounds.lastOneShot.name));
        Play.Do("select Target2", "wait 0.1", "press Submit", "wait 1.1");
        // Using the item costs one AP and one pass, and the repair theme takes over.
        Assert.Equal(("Repair Theme", 3, 1), (Play.Music.clip.name, Pa.curActionPoint, Pa.charItemsQtd[0]));
        Assert.False(Pa.charUnits[2].repairTrackAsset.muted || Pa.duqueSingleRepairTrackAssets[0].muted || Pa.duqueSingleRepairTrackAssets[1].muted);
        // The battle theme's stored time is read while the repair theme plays.
        float battleTime = BGM_Controller.musicTime[0];
        Play.Do("wait 3.5");
        // The repair raises 50 to 75.
        Assert.Equal(75, Pa.charUnits[2].curHealth);
        Play.Do("wait 4.6");
        Assert.Equal(("Battle Theme", true, 1), (Play.Music.clip.name, Pa.charUnits[2].repairTrackAsset.muted, Pa.duqueUsage));
        // The battle theme resumes within 0.2 s of its stored time.
        Assert.InRange(Play.Music.time - battleTime, 0f, 0.2f);
    }

    [Fact]
    public void AllRepairPassRepairsEveryUnitAndTheMagazineReloadsTheRifle()
    {
        FirstTurn(enemyPosition: 1);
        Pa.UpdateUnit(0, -10);
        Pa.UpdateUnit(3, -50);
        Pa.charWeapons[2].ammoSize = 1;
        Choose("UseItem", 1);
        Play.Do("press Submit", "wait 10");
        // Every unit gets 25, capped at 100: 90 → 100 and 50 → 75.
        Assert.Equal(new[] { 100, 100, 100, 75 }, Pa.charUnits.Select(u => u.curHealth));
        Assert.Equal((3, 0, true, 1), (Pa.curActionPoint, Pa.charItemsQtd[1], Pa.duqueAllRepairTrackAssets[1].muted, Pa.duqueUsage));
        Play.Do("wait 0.6");
        Choose("UseItem", 2);
        Play.Do("press Submit", "wait 9");
        // The magazine adds a round (1 → 2), costing one AP (3 → 2).
        Assert.Equal((2, 2, 1), (Pa.charWeapons[2].ammoSize, Pa.curActionPoint, Pa.charItemsQtd[2]));
    }

    [Fact]
    public void ItemsAreRefusedWhenUsedUpWithNoDamageOrAtFullAmmo()
    {
        FirstTurn(enemyPosition: 1);
        Pa.UpdateItemQTD(1, -1);
        Choose("UseItem", 0);
        Play.Do("press Submit", "wait 0.1");
        // Item 0 is refused because no unit is damaged.
        Assert.Equal("No Damaged Units", Notification);
        Play.Do("select SubMenu1", "wait 0.1", "press Submit", "wait 0.1");
        // Item 1, now used up, is refused.
        Assert.Equal("Not Available", Notification);
        Pa.charWeapons[2].ammoSize = 3;
        Play.Do("select SubMenu2", "wait 0.1", "press Submit", "wait 0.1");
        // A full rifle refuses the magazine, and AP stays at 4 through all three refusals.
        Assert.Equal(("Max Ammo Size", 4), (Notification, Pa.curActionPoint));
    }

    [Fact]
    public void DamageIsTruncatedAtEachStepAndElementsWrapFromFourToOne()
    {
        FirstTurn(enemyPosition: 1);
        Pa.charStances[1].curStanceLevel = 2;
        Pa.isCritical = true;
        Game.Serialized(Player, "curSubOptionID", 2);
        // Weapon 2 with stance level 2 and a critical gives 19, 6 and 13 for elements 1–3, and the
        // text keeps the last result.
        Assert.Equal(new object[] { 19, 6, 13 }, new object[] { 1, 2, 3 }.Select(e => Play.Call(Player, "DamageCalculation", e)));
        Assert.Equal("13K", Text("CutsceneDamageText"));
        Pa.isCritical = false;
        Game.Serialized(Player, "curSubOptionID", 1);
        // Weapon 1 without a critical gives 12, 24 and 36.
        Assert.Equal(new object[] { 12, 24, 36 }, new object[] { 1, 2, 3 }.Select(e => Play.Call(Player, "DamageCalculation", e)));
    }

    [Fact]
    public void MoraleBandsFollowThePointsWhichAreClamped()
    {
        FirstTurn(enemyPosition: 1);
        var bands = new[] { -9, 5, 3, 1, 3, 1, 3, 1, 3, 1, 9 }.Select(amount => { Pa.UpdateMorale(amount); return (Pa.curMoralePoint, Pa.curMoraleID); });
        // Points are clamped to 0–20; bands run 0–4 → 0, 5–8 → 1, 9–12 → 2, 13–16 → 3, 17–20 → 4.
        Assert.Equal(new[] { (0, 0), (5, 1), (8, 1), (9, 2), (12, 2), (13, 3), (16, 3), (17, 4), (20, 4), (20, 4), (20, 4) }, bands.ToArray());
        Play.Do("wait 0.4");
        // After a short wait, the morale icons show band 4 and hide band 1.
        Assert.Equal((false, true), (Play.Active("PlayerMorale1"), Play.Active("PlayerMorale4")));
    }

    [Fact]
    public void ACriticalLandsUpToTheWeaponChancePlusSevenPerMoraleLevel()
    {
        FirstTurn(enemyPosition: 1);
        // The roll for seed 99 is computed once. The boundary between no critical (chance = roll −
        // 15) and a critical (roll − 14) pins the morale bonus at 14 points.
        int roll = new System.Random(99).Next(0, 101);
        Pa.charWeapons[0].criticalChance = roll - 15;
        Random.InitState(99);
        Pa.CriticalHitVerification(0);
        Assert.False(Pa.isCritical);
        Pa.charWeapons[0].criticalChance = roll - 14;
        Random.InitState(99);
        Pa.CriticalHitVerification(0);
        Assert.True(Pa.isCritical);
    }

    [Fact]
    public void ItemQuantitiesStayWithinZeroToNinetyNineAndAnUnknownItemIsTheFirst()
    {
        FirstTurn(enemyPosition: 1);
        Pa.UpdateItemQTD(0, 200);
        // Quantities are capped at 99 and floored at 0.
        Assert.Equal(99, Pa.charItemsQtd[0]);
        Pa.UpdateItemQTD(0, -500);
        Assert.Equal(0, Pa.charItemsQtd[0]);
        // GetItem for ID 5 returns Repair Pass I.
        Assert.Equal("Repair Pass I", ((Item)Play.Call(Play.Get<ItemDatabase>("ItemDatabase"), "GetItem", 5)).itemName);
    }

    [Fact]
    public void TheNextTurnRaisesTheAttackStanceEndsAGuardAndLiftsTheBlocks()
    {
        FirstTurn(3, enemyPosition: 3);
        Choose("Attack", 0);
        Play.Do("press Submit", "wait 0.1", "select Target1", "press Submit", "wait 8", "press RightControl");
        NextTurn();
        // After an attack turn, the next turn leaves stance 1 at level 1 and unblocked.
        Assert.Equal((1, 1, false), (Pa.curStanceID, Pa.charStances[1].curStanceLevel, Pa.charStances[1].isBlocked));
        Choose("Defend", 0);
        Play.Do("press Submit", "wait 0.1");
        NextTurn();
        // After a guard turn, the stance returns to 0, the guard stance is unblocked, and guarding
        // ends, which is logged.
        Assert.Equal((0, 0, false, false), (Pa.curStanceID, Pa.charStances[1].curStanceLevel, Pa.charStances[2].isBlocked, Player.idleCharacterAC.bools["isGuarding"]));
        Assert.Contains("Desliga Guard", Play.logs);
    }

    /// <summary>
    /// Waits until the player phase is active with the command cursor shown, for at most a minute,
    /// then gives the menu 0.6 s.
    /// </summary>
    static void NextTurn()
    {
        Play.Do("wait 1");
        Play.Until(() => Player.curPhase == PlayerBattlePhase.ACTIVE && Play.Active("CommandsCursor"));
        Play.Do("wait 0.6");
    }
}
