using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class AchievementEngineTests
{
    // A Normal, non-boss-rush run, so Game1.SetAchievement lets every award through.
    private static Game1 NewGame()
    {
        Game1 game = new GameObject("g").AddComponent<Game1>();
        game.profile.Achievements = new bool[AchievementEngine.COUNT];
        game.achievements = new AchievementEngine(game);
        game.sfx = new RWSound(game);
        game.sfx.MuteSFX = true;
        game.steam = new SteamScript(game);
        game.data = new GameData(game, 2, false, new List<Player>());
        return game;
    }

    private static Action Tally(AchievementEngine a, string name)
    {
        switch (name)
        {
            case "Hats": return a.TallyHats;
            case "FoamDome": return a.TallyFoamDome;
            case "Shopper": return a.TallyShopper;
            case "Inversion": return a.TallyInversion;
            case "BulletPoof": return a.TallyBulletPoof;
            case "Bowling": return a.TallyBowling;
            case "Credits": return a.TallyCredits;
            default: return a.TallySnot;
        }
    }

    private static void Repeat(Action action, int times)
    {
        for (int i = 0; i < times; i++) action();
    }

    [Theory]
    [InlineData("Hats", 3, 10)]
    [InlineData("FoamDome", 10, 12)]
    [InlineData("Shopper", 10, 18)]
    [InlineData("Inversion", 10, 6)]
    [InlineData("BulletPoof", 25, 8)]
    [InlineData("Bowling", 5, 11)]
    [InlineData("Credits", 50, 22)]
    [InlineData("Snot", 20, 25)]
    public void TallyAwardsItsIdAtItsThresholdWithAPopUp(string name, int threshold, int id)
    {
        Game1 game = NewGame();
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
    public void ResetInBetweenStartsTheCountAgain(string name, int threshold, int id)
    {
        Game1 game = NewGame();
        AchievementEngine a = game.achievements;
        Action reset = name == "FoamDome" ? a.ResetFoamDome : name == "BulletPoof" ? a.ResetBulletPoof
            : name == "Bowling" ? (Action)a.ResetBowling : a.ResetSnot;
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
        Game1 game = NewGame();
        string[] names = { "Hats", "FoamDome", "Shopper", "Inversion", "BulletPoof", "Bowling", "Credits", "Snot" };
        int[] thresholds = { 3, 10, 10, 10, 25, 5, 50, 20 };
        for (int i = 0; i < names.Length; i++) Repeat(Tally(game.achievements, names[i]), thresholds[i] - 1);
        game.achievements.ResetAll();
        for (int i = 0; i < names.Length; i++) Repeat(Tally(game.achievements, names[i]), thresholds[i] - 1);
        Assert.Equal(0, game.AwardCount);
    }

    [Fact]
    public void PopUpsShowOneAtATimeForAFewSecondsEach()
    {
        AchievementEngine a = NewGame().achievements;
        a.EarnedAchievement(3);
        a.BossUnlocked();
        // Each pop-up takes 3.6 s: in for 0.3 s, held for 3 s, out for 0.3 s. The second starts
        // after the first, so 5 s in it is still showing.
        for (int i = 0; i < 60 * 5; i++) a.Update(1 / 60f);
        Assert.True(a.Active);
        for (int i = 0; i < 60 * 3; i++) a.Update(1 / 60f);
        Assert.False(a.Active);
    }
}
