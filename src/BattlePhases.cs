/// <summary>
/// START comes first, so a new battle waits until BattleStartPhase sets WAIT.
/// </summary>
public enum PlayerBattlePhase
{
    START,
    WAIT,
    ACTIVE,
    MOVE,
    CHOOSE_ATTACK,
    CHOOSE_TARGET,
    CHOOSE_DEFEND,
    CHOOSE_ITEM,
    GIVE_UP,
    GAME_OVER
}

public enum EnemyBattlePhase
{
    START,
    WAIT,
    ACTIVE
}
