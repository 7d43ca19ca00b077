using Xunit;

// Enemies move by game time, not by frames.
public class EnemyTests
{
    // The torpedo sub creeps as far in a second of 30 frames as in one of 60.
    [Fact]
    public void TorpedoSubMovesAsFarInASecondAtAnyFrameRate()
    {
        Game1 game = TestGame.New(0);
        game.bg = new Background(game);
        Enemy5 at60 = new Enemy5(game, 100f), at30 = new Enemy5(game, 100f);

        for (int i = 0; i < 60; i++) at60.Update(1 / 60f);
        for (int i = 0; i < 30; i++) at30.Update(1 / 30f);
        Assert.Equal(at60.x, at30.x, 1f);
    }
}
