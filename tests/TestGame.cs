using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

// A Game1 set up in-process for rule tests: a Normal, non-boss-rush run with one player per PID given,
// sound muted, and the Steam stand-in.
public static class TestGame
{
    public static Game1 New(params int[] pids)
    {
        Game1 game = new GameObject("g").AddComponent<Game1>();
        game.profile.Achievements = new bool[AchievementEngine.COUNT];
        game.achievements = new AchievementEngine(game);
        game.sfx = new RWSound(game);
        game.sfx.MuteSFX = true;
        game.steam = new SteamScript(game);
        game.rand = new System.Random(1);
        game.data = new GameData(game, 2, false, pids.Select(pid => new Player(game, pid)).ToList());
        return game;
    }
}

// In-process games read and write the profile and the Steam files in the working directory, so the
// test process works in a new, empty one.
public static class TestDirectory
{
    [ModuleInitializer]
    public static void Enter()
    {
        Directory.SetCurrentDirectory(HostRun.NewDir());
    }
}
