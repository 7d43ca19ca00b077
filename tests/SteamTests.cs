using System;
using System.Linq;
using System.Text.RegularExpressions;
using Steamworks;
using Xunit;

// The stand-in client keeps its boards and callback queue in statics, so these tests run alone.
[CollectionDefinition("Steam client", DisableParallelization = true)]
public class SteamClientCollection { }

[Collection("Steam client")]
public class SteamTests
{
    // From launch to the Normal board's first wave: title, lobby, Normal, join, ready.
    private const string ToNormalGame = HostRun.ToTitle
        + "press C\nwait 120\npress C\nwait 120\npress C\nwait 60\npress Space\nwait 400\n";

    // Shooting in place, then idle until the fish has lost its lives. A score of 100 or less is not
    // posted, and a rare run ends that low, so a second game follows (C restarts from game over).
    private static readonly string PlayAGame = string.Concat(Enumerable.Repeat("hold 60 C\n", 80)) + "wait 6000\n";

    // The board is kept by the client, so the next run's Leaderboards screen lists the score.
    [Fact]
    public void GameOverPostsTheScoreAndTheLeaderboardsListItFirst()
    {
        string dir = HostRun.NewDir();
        string game = HostRun.Run(ToNormalGame + PlayAGame + "press C\n" + PlayAGame, dir);
        string output = HostRun.Run(HostRun.ToTitle
            + "press DownArrow\npress DownArrow\npress DownArrow\npress C\nwait 200\nlook\n", dir);
        MatchCollection posts = Regex.Matches(game, @"\[1106 - LeaderboardScoreUploaded\] - 1 -- (\d+) -- 1");
        Assert.NotEmpty(posts);
        string score = posts[posts.Count - 1].Groups[1].Value;
        Assert.Contains("state TITLE\nstate LEADERBOARDS\n", output);
        Assert.Matches("label \"#1\" .*\n *label \"" + Regex.Escape(Environment.UserName) + "\" .*\n *label \"" + score + "\"", output);
        Assert.Contains("label \"Normal\"", output);
    }

    // The title saves the profile to the cloud file too; with the local prefs gone, the next run's
    // LoadCloudSave brings the high score back to the difficulty panel.
    [Fact]
    public void ProfileComesBackFromTheCloudFile()
    {
        string dir = HostRun.NewDir();
        string prefs = System.IO.Path.Combine(dir, "PlayerPrefs.txt");
        System.IO.File.WriteAllText(prefs, "HighScore=int:323\nTotalScore=float:323\n");
        string toPanel = HostRun.ToTitle + "press C\nwait 120\nlook\n";
        HostRun.Run(toPanel, dir);
        System.IO.File.Delete(prefs);
        Assert.Contains("label \"323\"", HostRun.Run(toPanel, dir));

        // A cloud file of odd length that holds no save leaves the profile as it was.
        string other = HostRun.NewDir();
        System.IO.File.WriteAllText(System.IO.Path.Combine(other, "PlayerPrefs.txt"), "HighScore=int:323\n");
        System.IO.Directory.CreateDirectory(System.IO.Path.Combine(other, "SteamCloud"));
        System.IO.File.WriteAllText(System.IO.Path.Combine(other, "SteamCloud", "fishstats.dat"), "this is not a save file");
        string output = HostRun.Run(toPanel, other);
        Assert.Contains("label \"323\"", output);
        Assert.DoesNotContain("Exception", output);
    }

    // A board asked for before the first Update is looked up, not taken as already found.
    [Fact]
    public void BoardAskedForBeforeTheFirstUpdateIsFound()
    {
        SteamScript steam = new SteamScript(null);
        steam.FindLeaderboard(SteamScript.BOARDMODE.NORMAL);
        Assert.False(steam.LeaderboardFound);
        SteamAPI.RunCallbacks();
        Assert.True(steam.LeaderboardFound);
        steam.DownloadMyScore();
        SteamAPI.RunCallbacks();
        Assert.True(steam.MyLeaderboardDownloaded);
    }

    // One user: a later ForceUpdate post replaces the earlier, higher score; the global range holds
    // ranks 1 to 5 only, and the friends download gives the user whatever the range.
    [Fact]
    public void RankedDownloadsGiveTheUserByRangeOrAsFriend()
    {
        SteamScript steam = new SteamScript(null);
        steam.Update();
        SteamAPI.RunCallbacks();
        steam.FindLeaderboard(SteamScript.BOARDMODE.HEARTLESS);
        SteamAPI.RunCallbacks();
        Assert.True(steam.LeaderboardFound);
        steam.PostLeaderboardScore(500);
        steam.PostLeaderboardScore(300);
        SteamAPI.RunCallbacks();

        steam.DownloadLeaderboardEntries(1, 5, false);
        SteamAPI.RunCallbacks();
        Assert.True(steam.LeaderboardDownloaded);
        LeaderboardStats first = steam.GetLeaderboardEntry(0);
        Assert.Equal((1, 300, Environment.UserName), (first.Rank, first.Score, first.Name));
        Assert.Equal(-1, steam.GetLeaderboardEntry(1).Rank);

        steam.DownloadLeaderboardEntries(6, 10, false);
        SteamAPI.RunCallbacks();
        Assert.Equal(-1, steam.GetLeaderboardEntry(0).Rank);

        steam.DownloadLeaderboardEntries(6, 10, true);
        SteamAPI.RunCallbacks();
        Assert.Equal(1, steam.GetLeaderboardEntry(0).Rank);

        steam.DownloadMyScore();
        SteamAPI.RunCallbacks();
        Assert.True(steam.MyLeaderboardDownloaded);
        Assert.Equal(300, steam.GetMyLeaderboardScore().Score);
    }
}
