using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// Jobs past a boss that play can't reach in a test's time: Game1 started and run a frame at a time as
// the host runs it, with the run set at the boss round. Its Steam stand-in and the engine's input and
// clock are statics, so these run alone.
[Collection("Steam client")]
public class StoryJobTests
{
    const BindingFlags ANY = BindingFlags.Instance | BindingFlags.NonPublic;
    static readonly MethodInfo update = typeof(Game1).GetMethod("Update", ANY);

    Game1 game;

    // Cape and Halfway: after the 3rd boss (Normal) the cape (award 14, hat 45), halfway, Shoot's fake-out, shop.
    [Fact]
    public void CapeSceneEndsInTheHalfwayScreenWhoseFakeOutEndsInTheShop()
    {
        KillBoss(2, 2);
        Frames(1200);
        Assert.Equal(Game1.StateType.HALFWAY, game.TopState);
        Assert.True(game.profile.Achievements[14]);
        Assert.True(game.profile.Cape);

        Frames(1, KeyCode.C);
        Frames(500);
        Assert.Equal(Game1.StateType.HALFWAY, game.TopState);
        Frames(200);
        Assert.Equal(Game1.StateType.SHOP, game.TopState);
    }

    // Guppy clear: after the 2nd boss (Easy) the clear screen records the run; Shoot returns to the title.
    [Fact]
    public void GuppyClearRecordsTheRunAndReturnsToTheTitle()
    {
        KillBoss(1, 1);
        Frames(500);
        Assert.Equal(Game1.StateType.GUPPYCLEAR, game.TopState);
        Assert.Equal(9, game.profile.HighWave);

        Frames(1, KeyCode.C);
        Frames(100);
        Assert.Equal(Game1.StateType.TITLE, game.TopState);
        Assert.Contains("HighWave=int:9", File.ReadAllText(Path.Combine(Application.dataPath, "PlayerPrefs.txt")));
    }

    // Credits and victory laps: after the 6th boss award 23, credits shop, credits wave on white, a victory lap's banner.
    [Fact]
    public void SixthBossGivesAward23TheCreditsAndThenVictoryLaps()
    {
        KillBoss(2, 5);
        Frames(700);
        Assert.True(game.profile.Achievements[23]);
        Assert.Equal(Game1.StateType.SHOP, game.TopState);

        Frames(1, KeyCode.C);
        Frames(100);
        Assert.IsType<CreditsWave>(game.GetWaveStage());
        // The credits upgrade gives the plain white backdrop, with no random colour or layers.
        Assert.Equal(Color.white, game.bg.BGColor);

        Frames(4750);
        Assert.Equal(Game1.StateType.SHOP, game.TopState);
        Frames(1, KeyCode.C);
        Frames(100);
        Assert.True(Shows(game.GetWaveStage(), "ui-wavevictory"));
    }

    // Starts Game1, sets a one-fish run at the given boss's round with the bosses before it beaten, goes
    // to that boss as a new game does and kills it through its own damage path.
    void KillBoss(int difficulty, int boss)
    {
        game = new GameObject("Game1").AddComponent<Game1>();
        typeof(Game1).GetMethod("Start", ANY).Invoke(game, null);
        Frames(1);
        game.data = new GameData(game, difficulty, false, new List<Player> { new Player(game, 0) });
        for (int i = 0; i < boss; i++) game.data.SetBossHP(i, 0);
        game.data.Round = 5 * (boss + 1);
        game.ChangeGameState(Game1.StateType.BOSS, false, true);
        Frames(300);
        Ship ship = game.GetWaveStage().GetBoss;
        for (int i = 0; i < 600 && ship.HP > 0; i++)
        {
            ship.Damage(ship.HP, 0);
            Frames(1);
        }
    }

    // Whether the node shows a sprite of that element.
    static bool Shows(FNode node, string element)
    {
        FContainer c = node as FContainer;
        if (!node.isVisible || node.alpha <= 0) return false;
        return node is FSprite && ((FSprite)node).element.name == element
            || c != null && Enumerable.Range(0, c.GetChildCount()).Any(i => Shows(c.GetChildAt(i), element));
    }

    // Frames of 1/60 s with the keys held, as the host runs them.
    void Frames(int n, params KeyCode[] keys)
    {
        for (int i = 0; i < n; i++)
        {
            Time.deltaTime = 1f / 60f;
            Time.realtimeSinceStartup += 1f / 60f;
            Input.SetFrameKeys(keys);
            update.Invoke(game, null);
            AudioSource.AdvanceAll(1f / 60f);
        }
    }
}
