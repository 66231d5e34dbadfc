/*
 * Drives the battle scene, build index 2, through the Play helper, which runs scripted steps such
 * as waits, button presses and selections. Each test then checks phases, texts, animator states,
 * active objects, logs and how often timelines were played. The static properties below look
 * objects up by name, so every check reads the scene that Play last loaded. FirstTurn is the
 * shared setup for tests that start from the player's first active turn. It places the enemy
 * before any time passes, so the expected distances, blocked squares and AP costs later in the
 * file all depend on that position.
 */
using System.Linq;
using Cinemachine;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Playables;
using Xunit;

public class BattleTests
{
    /// <summary>
    /// Each access looks the object up again by name, so these never hold on to objects from an
    /// earlier load.
    /// </summary>
    public static PlayerController Player => Play.Get<PlayerController>("PlayerControl");
    public static EnemyController Enemy => Play.Get<EnemyController>("EnemyControl");
    public static PlayerAttributes Pa => Player.playerAttr;
    public static EnemyAttributes Ea => Enemy.enemyAttr;
    /// <summary>
    /// The director stub only counts calls to Play, so a count is how these tests tell that a
    /// cutscene was started.
    /// </summary>
    public static int Played(string director) => Play.Get<PlayableDirector>(director).playCount;
    public static string Text(string name) => Play.Get<UnityEngine.UI.Text>(name).text;
    /// <summary>
    /// Throws a NullReferenceException when nothing is selected, since currentSelectedGameObject is
    /// then null.
    /// </summary>
    public static string Selected => EventSystem.current.currentSelectedGameObject.name;

    /// <summary>Loads the battle with the enemy at a board position and waits for the player's first turn, with the commands up.</summary>
    internal static void FirstTurn(int seed = 1, int enemyPosition = 1)
    {
        Play.Load(2, seed);
        // The board position and the portrait's x are set together so they agree. The tests expect
        // x = 230 × (position − 3): position 0 gives −690, 3 gives 0, 4 gives 230 and 6 gives 690.
        Ea.boardPositionID = enemyPosition;
        Ea.enemyPortraitRect.anchoredPosition = new Vector2(Game.BoardX(enemyPosition), 60);
        // By 10.1 seconds the commands are opening, and at 10.6 the cursor is up with Move
        // selected, as the commands test below checks.
        Play.Do("wait 10.6");
    }

    [Fact]
    public void TheBattleStartsWithTheFadeTheThemeAndTheBannerThenBothSidesWait()
    {
        Play.Load(2);
        Play.Do("wait 0.1");
        Assert.Equal(("FadeIn", "Battle Theme", true), (Play.Get<Animator>("FadeImage").state, Play.Music.clip.name, Play.Music.isPlaying));
        Assert.Equal("Battle_Start_Open", Play.Get<Animator>("StartPanel").state);
        // At 2.6 seconds the banner is closing but the player is still in START. Both sides wait
        // only once the panel has gone, by 3.05 seconds.
        Play.Do("wait 2.5");
        Assert.Equal("Battle_Start_Close", Play.Get<Animator>("StartPanel").state);
        Assert.Equal(PlayerBattlePhase.START, Player.curPhase);
        Play.Do("wait 0.45");
        Assert.False(Play.Active("StartPanel"));
        Assert.Equal((PlayerBattlePhase.WAIT, EnemyBattlePhase.WAIT), (Player.curPhase, Enemy.curPhase));
    }

    [Fact]
    public void TheWaitPhaseSplitsTheScreenCountsDownAndHandsTheTurnToTheFirstSideAtZero()
    {
        Play.Load(2);
        Play.Do("wait 4.9");
        Assert.Equal((true, true, true, false), (Play.Active("SplitLine"), Play.Active("MoveBoard"), Play.Active("PlayerSplitCamera"), Play.Active("MainCamera")));
        Assert.Equal(("10", "10"), (Text("PlayerWaitText"), Text("EnemyWaitText")));
        // The player's count falls faster, reaching 4 against the enemy's 6 at 7.7 seconds, so the
        // player gets the first turn.
        Play.Do("wait 2.8");
        Assert.Equal(("4", "6"), (Text("PlayerWaitText"), Text("EnemyWaitText")));
        Play.Do("wait 2.4");
        CinemachineBasicMultiChannelPerlin noise = Play.Get<CinemachineBasicMultiChannelPerlin>("MainCinemachineP");
        Assert.Equal((PlayerBattlePhase.ACTIVE, true, 1f, "Shake Noise"), (Player.curPhase, Play.Active("MainCinemachineP"), noise.m_AmplitudeGain, noise.m_NoiseProfile.name));
        Assert.Equal((true, false, "Battle_WaitBalloon_WaitToActive"), (Play.Active("PlayerGoImage"), Play.Active("PlayerWaitBalloon"), Play.Get<Animator>("EnemyWaitBalloon").state));
        // The enemy's text is captured here because its countdown must stay frozen while the
        // player acts. One second later the text must be unchanged, after the shake has stopped
        // and the Go image has gone.
        string enemyWait = Text("EnemyWaitText");
        Play.Do("wait 1");
        Assert.Equal((0f, false, enemyWait), (noise.m_AmplitudeGain, Play.Active("PlayerGoImage"), Text("EnemyWaitText")));
    }

    [Fact]
    public void WhenBothCountdownsEndTogetherThePlayerActsAndTheEnemyKeepsWaiting()
    {
        Play.Load(2);
        // Raising the enemy's wait speed makes its count end together with the player's. The check
        // on the log then depends on that exact logged line.
        Ea.waitSpeed = 5;
        Play.Do("wait 10.3");
        Assert.Equal((PlayerBattlePhase.ACTIVE, EnemyBattlePhase.WAIT), (Player.curPhase, Enemy.curPhase));
        Assert.Contains("Inimigo e player entraram em active junto, inimigo então continua em wait", Play.logs);
    }

    [Fact]
    public void ThePlayersTurnOpensTheCommandsAndReloadsArmorAndAP()
    {
        Play.Load(2);
        Play.Do("wait 10.1");
        // Rest's state is still null at 10.1 seconds, so only Move has opened by then.
        Assert.Equal(("CommandsButtonOpen", null), (Play.Get<Animator>("Move").state, Play.Get<Animator>("Rest").state));
        Assert.Equal((30, 4), (Pa.curArmorPoint, Pa.curActionPoint));
        Play.Do("wait 0.5");
        Assert.True(Play.Active("CommandsCursor"));
        Assert.Equal("Move", Selected);
    }

    [Fact]
    public void MovingForwardPlaysTheMoveCutsceneMovesThePortraitAndSpendsAP()
    {
        FirstTurn();
        Play.Do("press Submit", "wait 0.1", "select Board4", "wait 0.1");
        Assert.True(Pa.apSquaresAC[3].bools["isActive"]);
        Play.Do("press Submit", "wait 0.1");
        Assert.Equal("GO!", Text("MoveSign"));
        Play.Do("wait 7.5");
        // The player starts at 5, with the enemy at 1, so moving to 4 costs one AP (4 → 3). The
        // portrait then sits at x = 230.
        Assert.Equal((1, 4, 3, 230f), (Played("CowboyTimeline4"), Pa.boardPositionID, Pa.curActionPoint, Pa.playerPortraitRect.anchoredPosition.x));
        Play.Do("wait 0.5");
        Assert.Equal((PlayerBattlePhase.ACTIVE, true), (Player.curPhase, Play.Active("CommandsCursor")));
    }

    [Fact]
    public void MovesAreRefusedOnTheEnemysSideOrBeyondTheAPAndCancelReturnsToTheCommands()
    {
        FirstTurn();
        Play.Do("press Submit", "wait 0.1", "select Board6", "wait 0.1", "press Submit", "wait 0.1");
        Assert.Equal(("GO!", 0), (Text("MoveSign"), Played("CowboyTimeline15")));
        // After the move back to 6 (AP 4 → 3), Submit reopens the board and the selection steps
        // one square at a time from 5 down to 1.
        Play.Do("wait 8", "press Submit", "wait 0.6", "select Board5", "wait 0.1", "select Board4", "wait 0.1", "select Board3", "wait 0.1",
            "select Board2", "wait 0.1", "select Board1", "wait 0.1", "press Submit", "wait 0.1");
        // Board1 holds the enemy, from FirstTurn's default, so the move is Blocked and nothing is
        // spent: the player stays at 6 with 3 AP.
        Assert.Equal((6, 3, "Blocked"), (Pa.boardPositionID, Pa.curActionPoint, Text("MoveSign")));
        Play.Do("wait 0.5", "select Board2", "wait 0.1", "press Submit", "wait 0.1");
        // From 6 to 2 is four squares against 3 AP, so the move is refused with No AP.
        Assert.Equal("No AP", Text("MoveSign"));
        Play.Do("wait 0.5", "press Cancel", "wait 0.6");
        Assert.Equal((PlayerBattlePhase.ACTIVE, "Move", false), (Player.curPhase, Selected, Play.Active("MoveCursor")));
    }

    [Fact]
    public void TheEndTurnKeySpendsFourAPClosesTheMenusAndPassesTheTurn()
    {
        FirstTurn();
        // The turn ends at once with all four AP spent (4 → 0). About 0.65 seconds later the panel
        // is gone and the player is waiting again.
        Play.Do("press RightControl", "wait 0.1");
        Assert.Equal((0, "Battle_WaitMoveBoard_Close", "Battle_Commands_Close"), (Pa.curActionPoint, Play.Get<Animator>("MoveBoard").state, Play.Get<Animator>("CommandsPanel").state));
        Play.Do("wait 0.55");
        Assert.Equal((false, PlayerBattlePhase.WAIT), (Play.Active("CommandsPanel"), Player.curPhase));
    }

    [Fact]
    public void TheEnemyReloadsAndMovesTwoTowardThePlayerFromDistanceFourThenTheWaitCentresOnIt()
    {
        FirstTurn();
        Play.Do("press RightControl", "wait 3.5");
        Assert.Equal((EnemyBattlePhase.ACTIVE, 2), (Enemy.curPhase, Ea.curActionPoint));
        Play.Do("wait 7");
        // D4 is the distance from the enemy at 1 to the player at 5. Moving two squares takes the
        // enemy to 3, which uses both of its AP and puts its portrait at x = 0.
        Assert.Contains("D4, AP2, Move+2", Play.logs);
        Assert.Equal((3, 0, 0f, 1), (Ea.boardPositionID, Ea.curActionPoint, Ea.enemyPortraitRect.anchoredPosition.x, Played("WormTimeline0")));
        Assert.Equal(EnemyBattlePhase.WAIT, Enemy.curPhase);
        Play.Do("wait 0.1");
        Assert.Equal((false, true, true), (Play.Active("MainCinemachineE"), Play.Active("EnemySplitCinemachine"), Play.Active("SplitLine")));
    }

    [Fact]
    public void GivingUpAsksFirstThenEndsInDefeatAndLoadsSceneOne()
    {
        FirstTurn();
        Play.Do("select GiveUp", "press Submit", "wait 0.3");
        Assert.False(Play.Active("GiveUpPanel"));
        Play.Do("wait 1");
        // The popup opens with No selected, so a single Submit declines and returns the player to
        // the commands.
        Assert.Equal(("GiveUpPopupOpen", "GiveUpNo"), (Play.Get<Animator>("GiveUpPanel").state, Selected));
        Play.Do("press Submit", "wait 1");
        Assert.Equal((PlayerBattlePhase.ACTIVE, true), (Player.curPhase, Play.Active("CommandsCursor")));

        Play.Do("select GiveUp", "press Submit", "wait 1.1", "select GiveUpYes", "press Submit", "wait 1.1");
        // On defeat the music stops and the player's cutscene plays at once. The enemy's
        // WormTimeline9 starts only within the next 3 seconds.
        Assert.Equal((false, "Game Over", 1, 0), (Play.Music.isPlaying, Text("ResultText"), Played("CowboyTimeline14"), Played("WormTimeline9")));
        Play.Do("wait 3");
        Assert.Equal(1, Played("WormTimeline9"));
        Play.Do("wait 2");
        Assert.True(Play.Active("ResultPanel"));
        // The test sets the stored music time and calls LoopBGM itself. It then expects loading
        // scene 1 to reset that time to 0 and leave the music looping.
        BGM_Controller.musicTime[0] = 9f;
        BGM_Controller.LoopBGM(false);
        Play.Do("wait 2.5");
        Assert.Equal(new[] { 1 }, Play.loads);
        Assert.Equal((0f, true), (BGM_Controller.musicTime[0], Play.Music.loop));
    }

    [Fact]
    public void TheDebugKeyDamagesThePlayersUnitZeroAndShowsItsDamageSprites()
    {
        FirstTurn();
        Play.Do("press Z", "wait 0.1");
        Unit head = Pa.charUnits[0];
        // The debug key leaves unit 0 at 0 of 100, which gives the deepest damage sprite on both
        // its scene renderer and its cutscene renderer.
        Assert.Equal(("Status: 0K / 100K", "Offline"), (head.healthText.text, head.curStatus));
        Assert.Equal("Player unit 0 attach 1 damage 3", Play.Get<SpriteRenderer>("PlayerUnit0Attach1").sprite.name);
        Assert.Equal("Player unit 0 attach 1 damage 3", head.unitAttachs[1].attachRenderCutscene.sprite.name);
    }

    [Fact]
    public void BoardPositionsAreClampedToTheBoardAndPortraitsMoveOnlyTheStepsTaken()
    {
        FirstTurn();
        // From 5, +3 would be 8 and is clamped to 6. For the enemy at 1, −3 would be −2 and gives
        // 0, and +9 gives 6. The portraits follow the clamped squares.
        Player.UpdatePlayerBoardPosition(3);
        Assert.Equal((6, 690f), (Pa.boardPositionID, Pa.playerPortraitRect.anchoredPosition.x));
        Enemy.UpdateEnemyBoardPosition(-3);
        Assert.Equal((0, -690f), (Ea.boardPositionID, Ea.enemyPortraitRect.anchoredPosition.x));
        Enemy.UpdateEnemyBoardPosition(9);
        Assert.Equal((6, 690f), (Ea.boardPositionID, Ea.enemyPortraitRect.anchoredPosition.x));
    }

    [Fact]
    public void ActionPointsAreClampedAndTheirSquaresFollow()
    {
        FirstTurn();
        // 4 + 3 is clamped to 5, so only square index 4 turns on ("idle"). Then 5 − 7 is clamped
        // to 0, and square 0's last trigger is "used".
        Pa.UpdateActionPoints(3);
        Assert.Equal(5, Pa.curActionPoint);
        Assert.Equal(new[] { "idle" }, Pa.apSquaresAC[4].triggers);
        Pa.UpdateActionPoints(-7);
        Assert.Equal(0, Pa.curActionPoint);
        Assert.Equal("used", Pa.apSquaresAC[0].triggers.Last());
    }

    [Fact]
    public void UnitStatusFollowsTheQuarterThresholdsAndHealthIsClamped()
    {
        FirstTurn();
        Unit unit = Pa.charUnits[2];
        // Select is lazy, so the health changes run only inside ToArray, in order, each starting
        // from the previous result, beginning at 100.
        var seen = new[] { -25, -1, -24, -1, -24, -1, -24, -30, 300 }.Select(amount => { unit.UpdateUnitHealth(amount); return (unit.curHealth, unit.damageLevel, unit.curStatus); });
        // 75 is still Online, while 74 to 50 are Damaged, 49 to 25 Emergency, 24 to 1 In Danger
        // and 0 Offline. Health is clamped to 0 to 100, so −30 stays at 0 and +300 gives 100.
        Assert.Equal(new[] { (75, 0, "Online"), (74, 1, "Damaged"), (50, 1, "Damaged"), (49, 2, "Emergency"), (25, 2, "Emergency"), (24, 3, "In Danger"), (0, 4, "Offline"), (0, 4, "Offline"), (100, 0, "Online") }, seen.ToArray());
    }
}
