/*
 * Drives the battle scene into the enemy's turn and checks what its actions do. The tests cover
 * charging and the power punch with knockback, left punches with criticals and morale, a guarding
 * player, defeat, the battle camera calls, and the action-choice and targeting rules read through
 * private members. EnemyTurn builds on BattleTests.FirstTurn: it ends the player's turn, either at
 * once or through a defend option, then steps time until the enemy phase is active. Outcomes
 * depend on the Random seed passed in, and each assertion is read at a fixed time after the
 * enemy's turn begins.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using static BattleTests;

public class EnemyActionTests
{
    /// <summary>The battle with the enemy at a board position (by default 4, next to the player at 5), up to the enemy's first turn after the player ends its own.</summary>
    static void EnemyTurn(int seed, string defend = null, int enemyPosition = 4)
    {
        FirstTurn(seed, enemyPosition);
        // RightControl ends the turn directly. Otherwise the defend submenu is opened and the
        // given command runs before Submit; for example "wait 0.1" leaves the first option, Guard,
        // selected.
        if (defend == null) Play.Do("press RightControl");
        else Play.Do("select Defend", "press Submit", "wait 0.6", defend, "press Submit");
        Play.Do("wait 1");
        // Stops as soon as the enemy phase is ACTIVE, or after 600 steps of 0.1 s.
        Play.Until(() => Enemy.curPhase == EnemyBattlePhase.ACTIVE);
    }

    /// <summary>
    /// Reads the private targetID field of WormageddonActions from the enemy's action script by
    /// reflection. If no such private instance field exists, GetField returns null and GetValue
    /// throws.
    /// </summary>
    static int TargetID => (int)typeof(WormageddonActions).GetField("targetID", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Enemy.wormActions);

    [Fact]
    public void ChargingSpendsOneAPArmsThePowerPunchWhichKnocksThePlayerBackAndUncharges()
    {
        // With seed 2 the enemy chooses to charge.
        EnemyTurn(seed: 2);
        Play.Do("wait 0.6");
        Assert.Contains("D1, AP1, Charge 50%", Play.logs);
        // The charge costs one point, leaving the enemy at 1.
        Assert.Equal(1, Ea.curActionPoint);
        Play.Do("wait 0.5");
        Assert.Equal("Battle_WaitMoveBoard_Close", Play.Get<Animator>("MoveBoard").state);
        Play.Do("wait 3.5");
        // The power arm is armed, its timeline has played once, and the idle animator shows
        // charging.
        Assert.Equal((1, true, true), (Played("WormTimeline5"), Ea.enemyWeapons[1].isActive, Enemy.idleCharacterAC.bools["isCharging"]));
        Play.Do("wait 1");
        Assert.Contains("D1, AP1, Power Punch", Play.logs);
        // The power punch uses up the charge.
        Assert.False(Ea.enemyWeapons[1].isActive);
        Play.Do("wait 4.5");
        // During the punch, the first impact track set stays muted and the second plays.
        Assert.Equal((false, true), (Pa.impact02DamageTrackAssets[0].muted, Pa.impact01DamageTrackAssets[0].muted));
        Play.Do("wait 6");
        // The player is knocked from 5 to 6 and the enemy steps from 4 to 5; the head unit drops
        // to 74.
        Assert.Equal((74, 6, 5), (Pa.charUnits[0].curHealth, Pa.boardPositionID, Ea.boardPositionID));
        // Portrait x follows -690 + 230 × position: 6 gives 690 and 5 gives 460.
        Assert.Equal((690f, 460f), (Pa.playerPortraitRect.anchoredPosition.x, Ea.enemyPortraitRect.anchoredPosition.x));
        Assert.Equal((2, 10), (Pa.curMoralePoint, Ea.curMoralePoint));
    }

    [Fact]
    public void APowerPunchOnTheLastSpaceKnocksNothingBackAndMutesItsImpactTracksAgain()
    {
        EnemyTurn(seed: 1, enemyPosition: 5);
        // The enemy chooses 0.5 s into its turn, so both are set before the choice.
        Pa.boardPositionID = 6;
        Ea.enemyWeapons[1].isActive = true;
        Play.Do("wait 9");
        Assert.Contains("D1, AP1, Power Punch", Play.logs);
        // Both impact02 tracks are muted again after the punch.
        Assert.Equal((6, 5, true, true), (Pa.boardPositionID, Ea.boardPositionID, Pa.impact02DamageTrackAssets[0].muted, Pa.impact02DamageTrackAssets[1].muted));
    }

    [Fact]
    public void LeftPunchesHitTheNextUnitsWithCriticalsElementsMoraleAndTheCrowd()
    {
        // Seed 1 picks the left punch, here with a critical that shows the enemy critical card.
        EnemyTurn(seed: 1);
        Play.Do("wait 2.1");
        Assert.Contains("D1, AP1, Left Punch 50%", Play.logs);
        Assert.True(Play.Active("EnemyCriticalCard"));
        Play.Do("wait 3.6");
        Assert.Equal((false, true), (Pa.impact01DamageTrackAssets[1].muted, Pa.impact02DamageTrackAssets[1].muted));
        // The head unit goes from 100 to 70, and the cutscene shows 30K.
        Assert.Equal((70, "30K"), (Pa.charUnits[0].curHealth, Text("CutsceneDamageText")));
        Play.Do("wait 3");
        // Morale after the first hit is 4 for the player and 8 for the enemy, before the crowd
        // timeline has played.
        Assert.Equal((4, 8, 0), (Pa.curMoralePoint, Ea.curMoralePoint, Played("WormTimeline10")));
        Play.Do("wait 7.5");
        // A second left punch brings unit 2 to 90 without knockback, so the positions stay 5 and
        // 4.
        Assert.Equal((90, 5, 4), (Pa.charUnits[2].curHealth, Pa.boardPositionID, Ea.boardPositionID));
        // The crowd timeline then plays once, and morale settles at 2 and 10.
        Assert.Equal((2, 10, 1), (Pa.curMoralePoint, Ea.curMoralePoint, Played("WormTimeline10")));
    }

    [Fact]
    public void AGuardingPlayerTakesTheHitOnArmorWithTheAPBarAndGetsOneAPBack()
    {
        EnemyTurn(seed: 1, defend: "wait 0.1");
        Play.Do("wait 5.5");
        // The hit plays the guard cutscene and the commands panel shows, with armor still reading
        // 30 at that moment.
        Assert.Equal((1, true, 30), (Played("CowboyTimeline11"), Play.Active("CommandsPanel"), Pa.curArmorPoint));
        Play.Do("wait 2");
        // The hit then lands on armor (30 → 10) while the head unit stays at 100; one AP comes
        // back and the guard stance (2) holds.
        Assert.Equal((1, 10, 100, 2, 6), (Pa.curActionPoint, Pa.curArmorPoint, Pa.charUnits[0].curHealth, Pa.curStanceID, Pa.curMoralePoint));
        Play.Do("wait 1");
        Assert.Equal((5, 4, false), (Pa.boardPositionID, Ea.boardPositionID, Play.Active("CommandsPanel")));
    }

    [Fact]
    public void LosingTheWeakSpotToAnEnemyActionIsTheDefeat()
    {
        // Loads the battle scene directly with seed 3, without FirstTurn.
        Play.Load(2, 3);
        Play.Do("wait 0.1");
        Pa.UpdateUnit(0, -100);
        Pa.UpdateUnit(2, -100);
        // Units 0 and 2 are emptied and unit 1 is left at 10, so the enemy's attack on unit 1 ends
        // the battle.
        Pa.UpdateUnit(1, -90);
        Ea.boardPositionID = 4;
        // Waits out the opening, ends the turn, then waits through the enemy's action.
        Play.Do("wait 10.5", "press RightControl", "wait 12");
        Assert.Equal((0, PlayerBattlePhase.GAME_OVER), (Pa.charUnits[1].curHealth, Player.curPhase));
        Play.Do("wait 1");
        Assert.Equal((1, 0, "Game Over"), (Played("CowboyTimeline14"), Played("WormTimeline9"), Text("ResultText")));
        Play.Do("wait 3");
        // The enemy's timeline plays once, and about 7.5 s later scene 1 loads.
        Assert.Equal(1, Played("WormTimeline9"));
        Play.Do("wait 4.5");
        Assert.Equal(new[] { 1 }, Play.loads);
    }

    static BattleController Battle => Play.Get<BattleController>("BattleController");
    /// <summary>
    /// Builds a four-character mask of which of a side's mecha cameras 0–3 are active, e.g. "0010"
    /// when only camera 2 is.
    /// </summary>
    static string Cams(string side) => string.Concat(Enumerable.Range(0, 4).Select(i => Play.Active(side + "MechaCam" + i) ? "1" : "0"));
    static float Lens(string camera) => Play.Get<Cinemachine.CinemachineVirtualCamera>(camera).m_Lens.OrthographicSize;

    [Fact]
    public void UpdateTargetCinemachineMovesFromTheMainOrPreviousCameraToTheTargetsMecha()
    {
        FirstTurn();
        // (3, 2, -1) turns off the player's main camera and turns on player mecha camera 2. (3, 1,
        // 2) then moves to camera 1, and (1, 3, -1) turns on enemy camera 3.
        Battle.UpdateTargetCinemachine(3, 2, -1);
        Assert.Equal((false, "0010"), (Play.Active("MainCinemachineP"), Cams("Player")));
        Battle.UpdateTargetCinemachine(3, 1, 2);
        Assert.Equal("0100", Cams("Player"));
        Battle.UpdateTargetCinemachine(1, 3, -1);
        Assert.Equal("0001", Cams("Enemy"));
    }

    [Fact]
    public void ChangeAndBackCameraPlayerToEnemyFrameTheWholeEnemyForTheRifleAndOneMechaOtherwise()
    {
        FirstTurn();
        // Weapon 2 (the rifle) frames the whole enemy with its main camera; weapon 0 instead turns
        // on enemy mecha camera 1.
        Battle.ChangeCameraPlayerToEnemy(2, 1);
        Assert.Equal((false, true, false), (Play.Active("MainCinemachineP"), Play.Active("MainCinemachineE"), Cams("Enemy")[1] == '1'));
        Battle.BackCameraPlayerToEnemy(2, 1);
        Assert.Equal((true, false), (Play.Active("MainCinemachineP"), Play.Active("MainCinemachineE")));
        Battle.ChangeCameraPlayerToEnemy(0, 1);
        Assert.Equal((false, false, true), (Play.Active("MainCinemachineP"), Play.Active("MainCinemachineE"), Cams("Enemy")[1] == '1'));
        Battle.BackCameraPlayerToEnemy(0, 1);
        Assert.Equal((true, false), (Play.Active("MainCinemachineP"), Cams("Enemy")[1] == '1'));
    }

    [Fact]
    public void UseCameraZoomZoomsWhicheverCameraIsLive()
    {
        FirstTurn();
        // With the main camera live, the zoom sets its lens to 3 and leaves mecha camera 1 at 5.
        Battle.UseCameraZoom(true, 1, 3f);
        Assert.Equal((3f, 5f), (Lens("MainCinemachineP"), Lens("PlayerMechaCam1")));
        Battle.UpdateTargetCinemachine(3, 1, -1);
        // Once mecha camera 1 is live, the zoom goes to it and the main camera keeps 3.
        Battle.UseCameraZoom(true, 1, 2f);
        Assert.Equal((3f, 2f), (Lens("MainCinemachineP"), Lens("PlayerMechaCam1")));
        // false selects the enemy side: its main camera stays at 5 and EnemyMechaCam2 becomes 4.
        Battle.UseCameraZoom(false, 2, 4f);
        Assert.Equal((5f, 4f), (Lens("MainCinemachineE"), Lens("EnemyMechaCam2")));
    }

    [Fact]
    public void BackToPlayerCinemachineTurnsOffTheTargetedGroupsCameras()
    {
        FirstTurn();
        Battle.UpdateTargetCinemachine(1, 0, -1);
        Battle.UpdateTargetCinemachine(1, 3, 0);
        // Ending on group 1 turns off the enemy cameras the two earlier calls turned on and brings
        // back the player's main camera.
        Battle.BackToPlayerCinemachine(1);
        Assert.Equal((true, "0000"), (Play.Active("MainCinemachineP"), Cams("Enemy")));
        Battle.UpdateTargetCinemachine(3, 2, -1);
        Battle.BackToPlayerCinemachine(3);
        Assert.Equal((true, "0000"), (Play.Active("MainCinemachineP"), Cams("Player")));
    }

    [Fact]
    public void UpdateMaxArmorPointsRaisesTheMaximumAndLeavesTheCurrentArmor()
    {
        FirstTurn();
        // Adding 10 raises the maximum from 40 to 50 and its text to 50K, while current armor
        // stays at 30.
        Pa.UpdateMaxArmorPoints(10);
        Assert.Equal((50, "50K", 30), (Pa.maxArmorPoint, Pa.maxArmorText.text, Pa.curArmorPoint));
    }

    [Fact]
    public void TheChoiceTableFollowsDistanceAPAndTheArms()
    {
        FirstTurn();
        // Sets AP, arms the power arm or not, breaks unit 2 or 3 through damageLevel 4, and
        // reseeds Random before each choice. The logged line it returns shows the distance, AP and
        // chosen action.
        string Choose(int distance, int seed, int ap = 2, bool charged = false, int brokenUnit = -1)
        {
            Ea.curActionPoint = ap;
            Ea.enemyWeapons[1].isActive = charged;
            Ea.enemyUnits[2].damageLevel = brokenUnit == 2 ? 4 : 0;
            Ea.enemyUnits[3].damageLevel = brokenUnit == 3 ? 4 : 0;
            Random.InitState(seed);
            Enemy.wormActions.ChooseAnAction(distance);
            return Play.logs.Last();
        }
        // Seed 1 rolls 0 and seed 2 rolls 1 for the half-and-half choice.
        Assert.Equal(new[] { "D1, AP1, Power Punch", "D1, AP1, Charge 50%", "D1, AP1, Left Punch 50%", "D1, AP1, Charge 50% | Left Arm Breaked", "D1, AP1, Left Punch | Power Arm Breaked" },
            new[] { Choose(1, 1, charged: true), Choose(1, 2), Choose(1, 1), Choose(1, 1, brokenUnit: 2), Choose(1, 2, brokenUnit: 3) });
        // At distance 2 with one AP the enemy charges, or moves if the arm is already charged or
        // broken; with two AP it moves.
        Assert.Equal(new[] { "D2, AP1, Charge", "D2, AP1, Move+1 | Power Arm Charged", "D2, AP1, Move+1 | Power Arm Breaked", "D2, AP2, Move+1" },
            new[] { Choose(2, 1, ap: 1), Choose(2, 1, ap: 1, charged: true), Choose(2, 1, ap: 1, brokenUnit: 3), Choose(2, 1) });
        // At distance 3 the step depends on the power arm; distance 5 is logged as D4.
        Assert.Equal(new[] { "D3, AP2, Move+2 | Power Arm Charged", "D3, AP2, Move+1 | Power Arm Not Charged", "D3, AP2, Move+2 | Power Arm Break", "D4, AP2, Move+2" },
            new[] { Choose(3, 1, charged: true), Choose(3, 1), Choose(3, 1, brokenUnit: 3), Choose(5, 1) });
    }

    [Fact]
    public void TargetsFollowTheOrderSkippingDestroyedUnitsOrAreRandomOnceTheHeadIsDown()
    {
        FirstTurn();
        Pa.UpdateUnit(0, -100);
        Pa.UpdateUnit(2, -100);
        // With player units 0 and 2 destroyed, successive attacks target 1, 3, then 1 again.
        var targets = Enumerable.Range(0, 3).Select(_ => { Play.Call(Enemy.wormActions, "WormAttackAction", 0); return TargetID; });
        Assert.Equal(new[] { 1, 3, 1 }, targets.ToArray());
        // Once the enemy's unit 0 is down, 20 draws land only on the living units 1 and 3.
        Ea.UpdateUnit(0, -100);
        Assert.All(Enumerable.Range(0, 20).Select(_ => { Play.Call(Enemy.wormActions, "WormAttackAction", 0); return TargetID; }), t => Assert.Contains(t, new[] { 1, 3 }));
    }

    [Fact]
    public void OnlyDamageBeyondTheArmorReachesAGuardingUnitAndBreaksTheGuard()
    {
        EnemyTurn(seed: 1, defend: "wait 0.1");
        // Armor 30 − 25 leaves 5. The hit then empties the armor, takes 15 from health (100 → 85)
        // and ends the guard stance.
        Pa.UpdateArmorPoints(-25);
        Play.Do("wait 8.5");
        Assert.Equal((85, 0, 0, false), (Pa.charUnits[0].curHealth, Pa.curArmorPoint, Pa.curStanceID, Player.idleCharacterAC.bools["isGuarding"]));
    }
}
