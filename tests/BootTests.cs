/*
 * Checks the boot scene's start-up behaviour: the persistent GameController and hidden cursor,
 * music, ambience and sound playback, language and font switching, screen fades, and UI selection
 * with a following cursor. Each test begins with Play.Load(0). That resets the shared statics
 * (current music, location, saved music times, selection) and seeds Random, so static fields can
 * be asserted without leftovers from earlier tests. Time passes only through Play.Do wait
 * commands, and every Do also asserts that the engine recorded no errors.
 */
using System.Collections;
using System.Globalization;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

public class BootTests
{
    [Fact]
    public void GameControllerHidesTheCursorAndSurvivesASceneLoadWhileASecondCopyDestroysItself()
    {
        // Set to visible first, so the later check shows the controller hid the cursor and not
        // that it started hidden.
        Cursor.visible = true;
        Play.Load(0);
        GameObject boot = Engine.Find("GameController");
        // Set before the scene change, so the last assertion shows the static value outlives the
        // load.
        GameController.curLocationID = 7;
        Engine.LoadSceneNow(1);
        // A second GameController built after the load is expected to remove its own object. The
        // original boot object then stays the one found by name.
        Engine.Build(() => new GameObject("Copy").AddComponent<GameController>());
        Play.Do("wait 0.1");

        Assert.False(Cursor.visible);
        // This is a reference comparison: the object found after the load must be the very one
        // from scene 0, not a new one with the same name.
        Assert.True(boot == Engine.Find("GameController"));
        Assert.Null(Engine.Find("Copy"));
        Assert.Equal(7, GameController.curLocationID);
    }

    [Fact]
    public void MusicPlaysEachThemeFromItsSavedPositionAndSoundsPlay()
    {
        Play.Load(0);
        // Index 0 is checked as the music source, 1 as ambience and 2 as one-shot sounds, the same
        // indices Play.Music and Play.Sounds read.
        AudioSource[] sources = Engine.Find("GameController").GetComponents<AudioSource>();
        var themes = new[] { (BGM_Database.battleTheme, "Battle Theme"), (BGM_Database.titleTheme, "Title Theme"), (BGM_Database.rainCityTheme, "Rain City Theme"),
            (BGM_Database.shadeTheme, "Shade Theme"), (BGM_Database.joyTheme, "Joy Theme"), (BGM_Database.repairTheme, "Repair Theme"), (BGM_Database.victoryTheme, "Victory Theme") };
        for (int i = 0; i < themes.Length; i++)
        {
            // Slot i of musicTime is paired with themes[i]. For example, i = 3 stores 3.5 s, and
            // that theme must start at 3.5 s with its clip loaded and playing.
            BGM_Controller.musicTime[i] = i + 0.5f;
            BGM_Controller.PlayBGM(themes[i].Item1);
            Assert.Equal((themes[i].Item2, i + 0.5f, true), (sources[0].clip.name, sources[0].time, sources[0].isPlaying));
            Assert.Equal(themes[i].Item1, GameController.curMusic);
        }

        // The victory theme started at 6.5 s, so after one second, storing slot 6 records about
        // 7.5 s; the check compares to two decimal places.
        Play.Do("wait 1");
        BGM_Controller.StoreBGM_TimePosition(6);
        Assert.Equal(7.5f, BGM_Controller.musicTime[6], 2);
        BGM_Controller.ResetBGM_TimePosition(6);
        BGM_Controller.LoopBGM(false);
        BGM_Controller.StopBGM();
        // After the reset, turning looping off and stopping, the slot reads 0 and the music source
        // is neither looping nor playing.
        Assert.Equal((0f, false, false), (BGM_Controller.musicTime[6], sources[0].loop, sources[0].isPlaying));

        BGS_Controller.PlayBGS(BGS_Database.temp);
        Assert.Equal(("Temp Ambience", true), (sources[1].clip.name, sources[1].isPlaying));
        foreach (var (sound, clip) in new[] { (SFX_Database.uiCursor, "UI Cursor"), (SFX_Database.uiConfirm, "UI Confirm"), (SFX_Database.uiCancel, "UI Cancel"), (SFX_Database.uiChangeCityPart, "UI Change City Part") })
        {
            // Each sound is a one-shot on the third source, identified by the last clip handed to
            // it.
            SFX_Controller.PlaySFX(sound);
            Assert.Equal(clip, sources[2].lastOneShot.name);
        }
        SFX_Controller.StopSFX();
        Assert.False(sources[2].isPlaying);
    }

    [Fact]
    public void LanguageFollowsTheSystemAndChangeLanguageSetsWordsAndFont()
    {
        // The UI culture is Brazilian Portuguese during the load, so the boot is expected to pick
        // language 3 with its font and words.
        CultureInfo.CurrentUICulture = new CultureInfo("pt-BR");
        Play.Load(0);
        Assert.Equal((3, "Portuguese Font", "Desistir"), (StringsController.curLanguage, StringsController.curFont.name, StringsController.battleCommandsMenu[5]));
        // Restored right after the load, so this culture does not carry into later tests.
        CultureInfo.CurrentUICulture = CultureInfo.InvariantCulture;

        StringsController.ChangeLanguage(1);
        Assert.Equal(("English Font", "Give Up"), (StringsController.curFont.name, StringsController.battleCommandsMenu[5]));
        // Switching to language 2 changes the font again, along with the battle command words.
        StringsController.ChangeLanguage(2);
        Assert.Equal(("Japanese Font", ""), (StringsController.curFont.name, StringsController.battleCommandsMenu[0]));
    }

    [Fact]
    public void FadesPlayTheirAnimationsAndFadeOutLoadsItsSceneAfterHalfASecond()
    {
        Play.Load(0);
        // Coroutines need a MonoBehaviour to run on; the FadeController on GameController serves
        // as the host.
        MonoBehaviour host = Play.Get<FadeController>("GameController");
        Animator fade = Play.Get<Animator>("FadeImage");
        host.StartCoroutine(FadeController.FadeIn());
        Assert.Equal("FadeIn", fade.state);

        // The fade image is deactivated first, to show that FadeOut turns it back on.
        Engine.Find("FadeImage").SetActive(false);
        host.StartCoroutine(FadeController.FadeOut(1));
        Assert.Equal("FadeOut", fade.state);
        Assert.True(Play.Active("FadeImage"));
        // Scene 1 must not have loaded at 0.45 s but must have by 0.55 s, which pins the delay to
        // about half a second.
        Play.Do("wait 0.45");
        Assert.Empty(Play.loads);
        Play.Do("wait 0.1");
        Assert.Equal(new[] { 1 }, Play.loads);
    }

    [Fact]
    public void SelectionStartsOnTheFirstObjectAndTheCursorFollowsUntilReset()
    {
        Play.Load(0);
        GameObject first = null, second = null, cursor = null;
        Engine.Build(() =>
        {
            first = new GameObject("First", true);
            second = new GameObject("Second", true);
            cursor = new GameObject("Cursor", true);
            ((RectTransform)second.transform).anchoredPosition = new Vector2(200, 0);
        });
        RectTransform cursorRect = (RectTransform)cursor.transform;
        // The cursor starts at -50, so reading 0 afterwards shows InitSelectedInterface moved it
        // onto the first object.
        cursorRect.anchoredPosition = new Vector2(-50, 0);

        SelectedInterfaceController.InitSelectedInterface(first, cursorRect);
        Assert.True(EventSystem.current.currentSelectedGameObject == first);
        Assert.Equal(0f, cursorRect.anchoredPosition.x);
        // Selecting the second object moves the cursor to that object's x of 200.
        Play.Do("select Second", "wait 0.1");
        Assert.Equal(200f, cursorRect.anchoredPosition.x);
        // After the selection is cleared, the next frames are expected to restore the last
        // selected object.
        EventSystem.current.SetSelectedGameObject(null);
        Play.Do("wait 0.1");
        Assert.True(EventSystem.current.currentSelectedGameObject == second);

        // Once the selection is reset, selecting the first object no longer moves the cursor,
        // which stays at 200.
        SelectedInterfaceController.ResetSelectInterface();
        Play.Do("select First", "wait 0.1");
        Assert.Equal(200f, cursorRect.anchoredPosition.x);
    }
}
