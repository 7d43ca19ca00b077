using System.Collections.Generic;
using System.IO;
using Steamworks;
using Xunit;

// The in-process test uses the stand-in Steam client, whose boards and callback queue are statics.
[Collection("Steam client")]
public class BossRushTests
{
    // Title → difficulty panel → Boss rush → character 0 → the first boss (the sub) is on screen.
    const string ToBossRush = HostRun.ToTitle
        + "press C\nwait 120\npress RightArrow\nwait 5\npress RightArrow\nwait 5\npress C\nwait 120\npress C\n";

    // Kills the sub with its one life, shooting all the time. The sub moves and fires the same
    // way every run (only a shot's 1-3 px drop is random). It fires a pair of torpedoes
    // every 61 frames; each aims once at the fish and flies on straight. The fish waits in line
    // with the sub's armour, swims 100 px sideways (x 60 / -40) right after each aim and follows
    // the armour up or down between aims. Once the armour drops (a quarter of the HP left) it
    // swims to x 140, past the torpedoes' line, so they no longer aim at it, and shoots the hull.
    const string KillTheSub = "hold 218 C\n"
        + "hold 21 C RightArrow DownArrow\nhold 10 C RightArrow\nhold 5 C RightArrow DownArrow\nhold 51 C RightArrow\n"
        + "hold 5 C UpArrow\nhold 11 C\nhold 5 C UpArrow\nhold 13 C\n"
        + "hold 29 C LeftArrow\nhold 19 C\nhold 6 C UpArrow\nhold 7 C\n"
        + "hold 29 C RightArrow\nhold 19 C\nhold 11 C DownArrow\nhold 2 C\n"
        + "hold 29 C LeftArrow\nhold 32 C\n"
        + "hold 29 C RightArrow\nhold 19 C\nhold 11 C UpArrow\nhold 2 C\n"
        + "hold 29 C LeftArrow\nhold 19 C\nhold 11 C DownArrow\nhold 2 C\n"
        + "hold 48 C RightArrow\nhold 4 C RightArrow UpArrow\n"
        + "hold 7 C UpArrow\nhold 50 C\nhold 11 C UpArrow\nhold 50 C\nhold 6 C UpArrow\nhold 34 C\n";

    // A rush that beats the furthest boss unlocked so far (boss 1 of a profile with BossUnlocked
    // 0) ends on the short clear screen with the time; Shoot returns to the title. No record.
    [Fact]
    public void RushBeatingTheFurthestUnlockedBossEndsOnTheShortClearAndReturnsToTheTitle()
    {
        string dir = HostRun.NewDir();
        File.WriteAllText(Path.Combine(dir, "PlayerPrefs.txt"), "BossUnlocked=int:0\n");
        string output = HostRun.Run(ToBossRush + KillTheSub + "wait 600\nlook\npress C\nwait 120\n", dir);

        Assert.Contains("state LOBBY\nstate WAVE\nstate BREND1\nlook\n", output);
        Assert.Matches("BRClearShort 0,0\n.*\n.*\n +label \"0:\\d\\d\\.\\d{3}\" 0,-99\nstate TITLE\n", output);
        Assert.Contains("BossRush=float:0\n", File.ReadAllText(Path.Combine(dir, "PlayerPrefs.txt")));
    }

    // A rush past the sixth boss: its time becomes the record (RecordMS, which the difficulty
    // panel shows), award 24 is given and the time goes to the Boss Rush board rounded to the ms,
    // as the screens show it. A slower rush changes neither.
    [Fact]
    public void FullClearRecordsTheTimeGivesAward24AndPostsItToTheBossRushBoard()
    {
        Game1 game = TestGame.New();
        game.steam.Update();
        Rush(game, 95.5006f);

        BRClearFull screen = new BRClearFull(game);
        Assert.Equal(Game1.StateType.BREND2, screen.Type);
        Assert.Equal(95.5006f, game.profile.RecordMS);
        Assert.True(game.profile.Achievements[24]);
        Assert.Equal(95501, BossRushBoardTop(game));

        Rush(game, 100f);
        new BRClearFull(game);
        Assert.Equal(95.5006f, game.profile.RecordMS);
        Assert.Equal(95501, BossRushBoardTop(game));
    }

    // A boss rush that has run for the given seconds; its start finds the Boss Rush board, as
    // Game1.NewGame does.
    private static void Rush(Game1 game, float seconds)
    {
        game.data = new GameData(game, 2, true, new List<Player>());
        game.steam.FindLeaderboard(SteamScript.BOARDMODE.BOSS);
        SteamAPI.RunCallbacks();
        game.data.UpdateTimer(seconds);
    }

    // The top score of the Boss Rush board, fetched as the Leaderboards screen fetches it.
    private static int BossRushBoardTop(Game1 game)
    {
        SteamAPI.RunCallbacks();
        game.steam.DownloadLeaderboardEntries(1, 5, false);
        SteamAPI.RunCallbacks();
        return game.steam.GetLeaderboardEntry(0).Score;
    }
}
