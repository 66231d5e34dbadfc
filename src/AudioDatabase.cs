/// <summary>
/// Themes in the order BGM_Controller declares its clips, so an unset value reads as the title theme.
/// </summary>
public enum BGM_Database
{
    titleTheme,
    battleTheme,
    rainCityTheme,
    shadeTheme,
    joyTheme,
    repairTheme,
    victoryTheme
}

public enum BGS_Database
{
    temp
}

public enum SFX_Database
{
    uiCursor,
    uiConfirm,
    uiCancel,
    uiChangeCityPart
}
