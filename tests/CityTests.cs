/*
 * Plays scene 3, the city map, through scripted input. The tests cover which part and theme it
 * opens on, switching between its upper and lower parts, the sounds its buttons trigger, choosing
 * a location to save it and load a scene, the bar menu, and Shade's smoking idle driven by holding
 * DAB. Most tests wait 0.6 s after loading before giving any input. Results are read through
 * object names, animator states and triggers, the music and sound sources, and the scene indices
 * collected in Play.loads.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

public class CityTests
{
    /// <summary>
    /// A location counts as selected only when its animator's isSelected bool has been set and is
    /// true; a bool that was never set reads as not selected.
    /// </summary>
    static bool Selected(string location) => Play.Get<Animator>(location).bools.TryGetValue("isSelected", out bool on) && on;

    [Fact]
    public void RainCityOpensWithItsThemeOnThePartOfTheCurrentLocation()
    {
        Play.Load(3);
        // Set after Load, which resets the ID to 0, but before the opening wait, so the map opens
        // on the lower part for location 5.
        GameController.curLocationID = 5;
        Play.Do("wait 0.6");
        Assert.Equal(("Rain City Theme", true), (Play.Music.clip.name, Play.Music.isPlaying));
        Assert.Equal((true, false, "DownPartOpen"), (Play.Active("DownPart"), Play.Active("UpPart"), Play.Get<Animator>("DownPart").state));
        Assert.True(Selected("Location5"));
    }

    [Fact]
    public void RainCityOpensTheUpPartAtLocationZeroAndDoesNotRestartItsPlayingTheme()
    {
        Play.Load(3);
        // The theme is started before the wait. If the map restarted it, its time after one second
        // would not be about 1.
        BGM_Controller.PlayBGM(BGM_Database.rainCityTheme);
        Play.Do("wait 1");
        Assert.Equal(1f, Play.Music.time, 1);
        // With location 0, the value Load sets, the upper part opens and the lower one stays
        // hidden.
        Assert.Equal((true, false), (Play.Active("UpPart"), Play.Active("DownPart")));
        Assert.True(Selected("Location0"));
    }

    [Fact]
    public void HorizontalFlipsToTheOtherPartWithTheSoundAndBlocksInputDuringTheSwap()
    {
        Play.Load(3);
        string heard = null;
        // This listener runs ahead of Location5's own Select entries, so it records the sound
        // played at the moment the flip selects Location5.
        EventTrigger.Entry sound = new EventTrigger.Entry { eventID = EventTriggerType.Select };
        sound.callback.AddListener(() => heard = Play.Sounds.lastOneShot.name);
        Play.Get<EventTrigger>("Location5").triggers.Insert(0, sound);
        Play.Do("wait 0.6", "axis Horizontal 1", "wait 0.1");
        Assert.Equal("UI Change City Part", heard);
        // Mid-swap, both parts are active while the upper one plays its close animation.
        Assert.Equal((true, true, "UpPartClose"), (Play.Active("DownPart"), Play.Active("UpPart"), Play.Get<Animator>("UpPart").state));
        // The axis stays held through the swap. The lower part reaches its open state, and 0.6 s
        // after the flip the upper part and its cursor are hidden.
        Play.Do("wait 0.3", "axis Horizontal 0");
        Assert.Equal("DownPartOpen", Play.Get<Animator>("DownPart").state);
        Play.Do("wait 0.2");
        Assert.False(Play.Active("UpPart"));
        Assert.False(Play.Active("UpPartCursor"));
    }

    [Fact]
    public void TheButtonsTriggersPlayTheCursorAndCancelSoundsAndTheBattleCommandsConfirm()
    {
        Play.Load(3);
        Play.Do("wait 0.6", "select Location1");
        Assert.Equal("UI Cursor", Play.Sounds.lastOneShot.name);
        Play.Do("press Cancel", "wait 0.1");
        Assert.Equal("UI Cancel", Play.Sounds.lastOneShot.name);
        // After FirstTurn from BattleTests, Submit on the GiveUp command is expected to play the
        // confirm sound.
        BattleTests.FirstTurn();
        Play.Do("select GiveUp", "wait 0.1", "press Submit", "wait 0.1");
        Assert.Equal("UI Confirm", Play.Sounds.lastOneShot.name);
    }

    [Fact]
    public void TheHighlightAndCursorFollowTheSelectedLocation()
    {
        Play.Load(3);
        Play.Do("wait 0.6", "select Location2", "wait 0.1");
        Assert.True(Selected("Location2"));
        Assert.False(Selected("Location0"));
        // Only the newly selected location is highlighted, and the upper part's cursor is expected
        // at x 400 for Location2.
        Assert.Equal(400f, Play.Get<RectTransform>("UpPartCursor").anchoredPosition.x);
    }

    [Fact]
    public void ChoosingLocationSevenSavesItFadesOutAndLoadsTheBattle()
    {
        Play.Load(3);
        // Flips to the lower part, releases the axis, waits out the swap, then submits Location7.
        Play.Do("wait 0.6", "axis Horizontal 1", "wait 0.1", "axis Horizontal 0", "wait 0.5", "select Location7", "press Submit", "wait 0.1");
        Assert.Equal(7, GameController.curLocationID);
        Assert.Equal("FadeOut", Play.Get<Animator>("FadeImage").state);
        Play.Do("wait 0.5");
        // Scene 2 loads half a second after the fade-out starts.
        Assert.Equal(new[] { 2 }, Play.loads);
    }

    [Fact]
    public void ALocationWhoseSceneIsSharedSavesTheLastLocationOfThatScene()
    {
        Play.Load(3);
        // Submitting Location1 saves ID 10, not 1, and loads scene 0.
        Play.Do("wait 0.6", "select Location1", "press Submit", "wait 0.6");
        Assert.Equal(10, GameController.curLocationID);
        Assert.Equal(new[] { 0 }, Play.loads);
    }

    [Fact]
    public void TheBarMenuOpensTalksAndLeavesBackToTheDownPartOfRainCity()
    {
        Play.Load(3);
        // Location5 opens the bar scene, where the joy theme plays and the saved location is 5.
        Play.Do("wait 0.6", "axis Horizontal 1", "wait 0.1", "axis Horizontal 0", "wait 0.5", "select Location5", "press Submit", "wait 1");
        Assert.Equal(("Joy Theme", 5), (Play.Music.clip.name, GameController.curLocationID));

        Play.Do("press Submit", "wait 0.15");
        // 0.15 s after Submit the Order button is opening, while Jobs has not entered any state
        // yet (null).
        Assert.Equal(("CommandsButtonOpen", null), (Play.Get<Animator>("Order").state, Play.Get<Animator>("Jobs").state));
        Play.Do("wait 0.5");
        Assert.True(Play.Active("MenuCursor"));
        Play.Do("press Submit", "wait 0.6");
        // Submitting the first command logs the dialogue opening and hides the menu panel.
        Assert.Contains("Open Joy Dialogue", Play.logs);
        Assert.False(Play.Active("MenuPanel"));

        Play.Do("press Submit", "wait 0.7", "select Leave", "press Submit", "wait 0.6");
        // The list holds the bar's load (4) followed by the return to the map (3), where the lower
        // part opens with Location5 selected again.
        Assert.Equal(new[] { 4, 3 }, Play.loads);
        Play.Do("wait 0.1");
        Assert.True(Play.Active("DownPart"));
        Assert.True(Selected("Location5"));
    }

    [Fact]
    public void ShadeSmokesOnceAfterAHoldOfOneAndAHalfSecondsAndIgnoresDabMeanwhile()
    {
        Play.Load(3);
        Animator shade = Play.Get<Animator>("Shade"), smoke = Play.Get<Animator>("Smoke");
        // A 2 s hold passes the 1.5 s threshold: Shade fires isSmoking and the first smoke, and
        // the smoke animator fires isSmoking.
        Play.Do("down DAB", "wait 2", "up DAB", "wait 0.1");
        Assert.Equal(new[] { "isSmoking", "isSmoke1" }, shade.triggers);
        Assert.Equal(new[] { "isSmoking" }, smoke.triggers);
        // A short press soon after adds no Shade triggers for the next 2.9 s, and the smoke then
        // ends with isNotSmoking.
        Play.Do("down DAB", "wait 0.5", "up DAB", "wait 2.4");
        Assert.Equal(2, shade.triggers.Count);
        Play.Do("wait 0.2");
        Assert.Equal("isNotSmoking", smoke.triggers.Last());
    }

    [Fact]
    public void SmokeHoldsAreCountedWithoutTheirFirstBlockedMoments()
    {
        Play.Load(3);
        Animator shade = Play.Get<Animator>("Shade");
        // 1.75 s held counts under 1.5 s, as the counting pauses for 0.3 s: a cancel.
        Play.Do("down DAB", "wait 1.75", "up DAB", "wait 0.1");
        Assert.Equal(new[] { "isSmoking", "isNotSmoking" }, shade.triggers);
        // A new press within 0.3 s of the last start does nothing.
        Play.Do("down DAB", "wait 0.05", "up DAB", "wait 0.05", "down DAB", "wait 0.1", "up DAB", "wait 0.3");
        Assert.Equal(new[] { "isSmoking", "isNotSmoking", "isSmoking", "isNotSmoking" }, shade.triggers);
        // From 5 s counted, the second smoke, and DAB is ignored for 4.9 s.
        Play.Do("down DAB", "wait 5.4", "up DAB", "wait 4.8", "down DAB", "wait 0.1");
        // Skip(4) drops the four triggers left by the earlier holds.
        Assert.Equal(new[] { "isSmoking", "isSmoke2" }, shade.triggers.Skip(4));
        // The press at 4.8 s produced nothing; one made just past 4.9 s starts a new isSmoking.
        Play.Do("up DAB", "wait 0.1", "down DAB", "wait 0.1");
        Assert.Equal("isSmoking", shade.triggers.Last());
    }
}
