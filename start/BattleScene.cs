// Scene 2 (the battle), laid out as its scene file would be, with blank placeholders for art.
public static partial class Game
{
    static void BuildBattle()
    {
    }
}
