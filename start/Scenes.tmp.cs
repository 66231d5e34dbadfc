public static partial class Game
{
    static void BuildBattle() { }
    static void BuildRainCity() { }
    static void BuildMidniteRider() { }
}
