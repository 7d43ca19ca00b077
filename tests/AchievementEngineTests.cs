/*
 * Checks the achievement counters. Each Tally method raises one count, and only the call that
 * reaches the threshold sets that award in profile.Achievements and makes a pop-up active. Reset
 * methods and ResetAll start counts again from zero, and queued pop-ups show one after another
 * under Update. One test drives the built game through HostRun scripts to see an award earned in
 * play kept for a second run in the same folder.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class AchievementEngineTests
{
    /// <summary>
    /// Maps a test name to that Tally method on the given engine; any name not listed, such as
    /// "Snot", falls to TallySnot.
    /// </summary>
    private static Action Tally(AchievementEngine a, string name) => name switch
    {
        "Hats" => a.TallyHats,
        "FoamDome" => a.TallyFoamDome,
        "Shopper" => a.TallyShopper,
        "Inversion" => a.TallyInversion,
        "BulletPoof" => a.TallyBulletPoof,
        "Bowling" => a.TallyBowling,
        "Credits" => a.TallyCredits,
        "Trippy" => a.TallyTrippy,
        _ => a.TallySnot
    };

    private static void Repeat(Action action, int times)
    {
        for (int i = 0; i < times; i++) action();
    }

    /// <summary>
    /// Each row is name, threshold and award index: for "Hats", 2 calls leave award 10 unset with
    /// no pop-up, and the 3rd call sets it and shows one.
    /// </summary>
    [Theory]
    [InlineData("Hats", 3, 10)]
    [InlineData("FoamDome", 10, 12)]
    [InlineData("Shopper", 10, 18)]
    [InlineData("Inversion", 10, 6)]
    [InlineData("BulletPoof", 25, 8)]
    [InlineData("Bowling", 5, 11)]
    [InlineData("Credits", 50, 22)]
    [InlineData("Snot", 20, 25)]
    [InlineData("Trippy", 5, 6)]
    public void TallyAwardsItsIdAtItsThresholdWithAPopUp(string name, int threshold, int id)
    {
        Game1 game = TestGame.New();
        Repeat(Tally(game.achievements, name), threshold - 1);
        Assert.False(game.profile.Achievements[id]);
        Assert.False(game.achievements.Active);

        Tally(game.achievements, name)();
        Assert.True(game.profile.Achievements[id]);
        Assert.True(game.achievements.Active);
    }

    [Theory]
    [InlineData("FoamDome", 10, 12)]
    [InlineData("BulletPoof", 25, 8)]
    [InlineData("Bowling", 5, 11)]
    [InlineData("Snot", 20, 25)]
    [InlineData("Trippy", 5, 6)]
    public void ResetInBetweenStartsTheCountAgain(string name, int threshold, int id)
    {
        Game1 game = TestGame.New();
        AchievementEngine a = game.achievements;
        Action reset = name switch
        {
            "FoamDome" => a.ResetFoamDome, "BulletPoof" => a.ResetBulletPoof, "Bowling" => a.ResetBowling,
            "Trippy" => a.ResetTrippy, _ => a.ResetSnot
        };
        // The reset sits between two runs of threshold - 1 calls, so for "Bowling" 4 + 4 = 8 calls
        // would pass 5 if the count were kept; no award proves it restarted at zero.
        Repeat(Tally(a, name), threshold - 1);
        reset();
        Repeat(Tally(a, name), threshold - 1);
        Assert.False(game.profile.Achievements[id]);

        Tally(a, name)();
        Assert.True(game.profile.Achievements[id]);
    }

    [Fact]
    public void ResetAllClearsEveryCount()
    {
        Game1 game = TestGame.New();
        string[] names = { "Hats", "FoamDome", "Shopper", "Inversion", "BulletPoof", "Bowling", "Credits", "Snot", "Trippy" };
        int[] thresholds = { 3, 10, 10, 10, 25, 5, 50, 20, 5 };
        for (int i = 0; i < names.Length; i++) Repeat(Tally(game.achievements, names[i]), thresholds[i] - 1);
        game.achievements.ResetAll();
        for (int i = 0; i < names.Length; i++) Repeat(Tally(game.achievements, names[i]), thresholds[i] - 1);
        // Each count got threshold - 1 calls on both sides of ResetAll, so every total (2 + 2 = 4
        // for Hats' 3) passes its threshold; zero awards means all nine counts were cleared.
        Assert.Equal(0, game.AwardCount);
    }

    [Fact]
    public void PopUpsShowOneAtATimeForAFewSecondsEach()
    {
        AchievementEngine a = TestGame.New().achievements;
        a.EarnedAchievement(3);
        a.BossUnlocked();
        // Each pop-up takes 3.6 s: in for 0.3 s, held for 3 s, out for 0.3 s. The second starts
        // after the first, so 5 s in it is still showing.
        for (int i = 0; i < 60 * 5; i++) a.Update(1 / 60f);
        Assert.True(a.Active);
        // 8 s have now passed in all, beyond the 2 × 3.6 = 7.2 s both pop-ups take, so none is
        // showing.
        for (int i = 0; i < 60 * 3; i++) a.Update(1 / 60f);
        Assert.False(a.Active);
    }

    // Award 30 comes with the 1001st kill in play: its pop-up shows, and the next run's Awardments table
    // has it. Holding C through a game over starts a new game, so kills come whatever the waves are.
    [Fact]
    public void AwardEarnedInPlayShowsItsPopupAndIsKept()
    {
        string dir = HostRun.NewDir();
        // Seeds the save so that the first kill in play makes 1001.
        System.IO.File.WriteAllText(System.IO.Path.Combine(dir, "PlayerPrefs.txt"), "Kills=float:1000\n");
        string boot = HostRun.ToTitle;
        string play = boot + "press C\nwait 120\npress C\nwait 60\npress C\nwait 30\npress Space\nwait 400\n";
        for (int i = 0; i < 30; i++) play += "hold 45 C UpArrow\nhold 45 C DownArrow\nlook\n";
        play += "wait 60\npress Space\nhold 150 X\nwait 700\npress Space\nhold 150 X\nwait 200\n";
        string first = HostRun.Run(play, dir);
        Assert.Contains("sprite ui-A30", first);
        Assert.Contains("label \"The Dead Sea\"", first);
        string table = boot + "press DownArrow\npress DownArrow\npress C\nwait 30\n"
            + "press RightArrow\npress RightArrow\npress RightArrow\npress C\nwait 30\n";
        for (int i = 0; i < 30; i++) table += "press DownArrow\n";
        // Both runs share dir, so the second starts from the PlayerPrefs.txt the first left there.
        string second = HostRun.Run(table + "look\n", dir);
        Assert.Contains("sprite ui-A30", second);
    }
}
