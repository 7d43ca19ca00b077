using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// The hat test gives an award through the stand-in Steam client, whose statics the collection guards.
[Collection("Steam client")]
public class SlipTests
{
    // A wave whose main phase ends on its next frame.
    private class EndingWave : Wave
    {
        public EndingWave(Game1 g) : base(g, 1)
        {
            timeelapsed = timecompleted - 0.01f;
        }
    }

    // At the round's end the ships left are sorted by x, and the outro destroys one a frame from
    // the left, whatever order they came in.
    [Fact]
    public void RoundEndDestroysTheShipsFromTheLeft()
    {
        Game1 game = TestGame.New(0);
        game.bg = new Background(game);
        Wave wave = new EndingWave(game);
        // The wave keeps its own list of one fish; with none in the data no controls are read.
        game.data.players = new List<Player>();
        foreach (float x in new[] { 100f, -100f, 0f })
        {
            Ship ship = new Enemy1(game, 0, 0.2f);
            ship.x = x;
            wave.AddShip(ship);
        }

        wave.Update(1 / 60f);
        Assert.Equal(new[] { -100f, 0f, 100f }, wave.ships.Select(s => s.x));
        wave.Update(1 / 60f);
        Assert.Equal(new[] { 0f, 100f }, wave.ships.Select(s => s.x));
    }

    // Joins during a wave land in the list the running wave holds, in PID order, so every joiner
    // is updated from its first frame, the second joiner as well as the first.
    [Fact]
    public void PlayersJoiningMidWaveAreInTheWavesListInPidOrder()
    {
        Game1 game = TestGame.New(0);
        Wave wave = new Wave(game, -1);

        game.data.AddPlayer(new Player(game, 2));
        game.data.AddPlayer(new Player(game, 1));

        Assert.Equal(new[] { 0, 1, 2 }, wave.players.Select(p => p.PID));
    }

    // Each hat the shop hands out counts once towards award 10 (three hats in one game): the shop
    // draws the hat's id without putting a hat on the first fish.
    [Fact]
    public void EachShopHatCountsOnceTowardsTheThreeHatAward()
    {
        Game1 game = TestGame.New(0);
        game.bg = new Background(game);
        game.profile.HatInfo = new bool[Player.HATS];
        Shop shop = new Shop(game);
        typeof(Shop).GetField("sloteffect", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(shop, new[] { 5, 5, 5 });
        MethodInfo buy = typeof(Shop).GetMethod("ProcessUpgrade", BindingFlags.NonPublic | BindingFlags.Instance);

        buy.Invoke(shop, null);
        buy.Invoke(shop, null);
        Assert.False(game.profile.Achievements[10]);
        buy.Invoke(shop, null);
        Assert.True(game.profile.Achievements[10]);
    }
}
