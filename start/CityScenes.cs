// Scenes 3 (Rain City) and 4 (the Midnite Rider bar), laid out as their scene files would be, with
// blank placeholders for art.
using UnityEngine;
using UnityEngine.UI;

public static partial class Game
{
    static void BuildRainCity()
    {
        RainCityManager city = Obj("RainCityManager", null).AddComponent<RainCityManager>();
        city.ShadeCircleAC = Anim("ShadeCircle", null);
        // The Shade script sits on a child of ShadeCircle and holds its own Animator and the Smoke
        // child's.
        DynamicActionsController shade = Obj("Shade", city.ShadeCircleAC.gameObject).AddComponent<DynamicActionsController>();
        shade.shadeAC = shade.gameObject.AddComponent<Animator>();
        shade.smokeAC = Anim("Smoke", shade.gameObject);

        city.upPartAC = Anim("UpPart", null, false);
        city.upPartPanelObj = city.upPartAC.gameObject;
        city.upPartSpritesAC = Anim("UpPartSprites", city.upPartPanelObj);
        city.upPartCursorRectTransform = (RectTransform)Obj("UpPartCursor", city.upPartPanelObj).transform;
        city.downPartAC = Anim("DownPart", null, false);
        city.downPartPanelObj = city.downPartAC.gameObject;
        city.downPartSpritesAC = Anim("DownPartSprites", city.downPartPanelObj);
        city.downPartCursorRectTransform = (RectTransform)Obj("DownPartCursor", city.downPartPanelObj).transform;

        // One entry per location button, eleven in all. Location 5 passes scene 4 and location 7
        // passes scene 2; the rest pass 0.
        int[] sceneIDs = { 0, 0, 0, 0, 0, 4, 0, 2, 0, 0, 0 };
        city.locationsACs = new Animator[sceneIDs.Length];
        city.locationButtonObjs = new GameObject[sceneIDs.Length];
        for (int i = 0; i < sceneIDs.Length; i++)
        {
            // Copied into a local so each button's lambda keeps its own scene ID; the for-loop
            // variable would be shared by all of them.
            int sceneID = sceneIDs[i];
            // Locations 0 to 4 go on the upper panel and 5 to 10 on the lower, at x = 200 i, so
            // the lower row starts at x = 1000.
            Button location = Btn("Location" + i, i < 5 ? city.upPartPanelObj : city.downPartPanelObj, 200 * i, 0, () => { city.PlayConfirmSFX(); city.CallLocationScene(sceneID); }, city.PlayMoveCursorSFX, city.PlayCancelSFX);
            city.locationsACs[i] = location.gameObject.AddComponent<Animator>();
            city.locationButtonObjs[i] = location.gameObject;
        }
        city.upPartFirstSelectedObj = city.locationButtonObjs[0];
        // Location 5 is the first button of the lower panel.
        city.downPartFirstSelectedObj = city.locationButtonObjs[5];
    }

    static void BuildMidniteRider()
    {
        MidniteRiderManager bar = Obj("MidniteRiderManager", null).AddComponent<MidniteRiderManager>();
        bar.menuPanelObj = Obj("MenuPanel", null, false);
        bar.cursorObj = Obj("MenuCursor", bar.menuPanelObj, false);
        System.Action<int>[] options = { bar.TalkAction, bar.OrderOption, bar.JobsOption, bar.BathroomOption, bar.LeaveOption };
        string[] names = { "Talk", "Order", "Jobs", "Bathroom", "Leave" };
        bar.menuOptionsBtns = new Button[names.Length];
        bar.menuOptionsACs = new Animator[names.Length];
        for (int i = 0; i < names.Length; i++)
        {
            // The same local copy as in BuildRainCity, so button i calls options[i](i); Jobs, for
            // example, calls JobsOption(2).
            int optionID = i;
            bar.menuOptionsBtns[i] = Btn(names[i], bar.menuPanelObj, 0, -100 * i, () => { bar.PlayConfirmSFX(); options[optionID](optionID); }, bar.PlayMoveCursorSFX, bar.PlayCancelSFX);
            // Every menu button starts non-interactable, so clicks do nothing until a script
            // enables it.
            bar.menuOptionsBtns[i].interactable = false;
            bar.menuOptionsACs[i] = bar.menuOptionsBtns[i].gameObject.AddComponent<Animator>();
        }
    }
}
