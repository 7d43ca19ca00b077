using UnityEngine;
using Xunit;

// Rules of what the screen shows: labels and one-shot effects. Effects draw through a Game1's background.
[Collection("Steam client")]
public class EffectTests
{
    // Text with a typographic quote and dash, parsed, makes a label: the two show as '?'.
    [Fact]
    public void ParsedTextOutsideTheFontShowsQuestionMarks()
    {
        FancyLabel label = new FancyLabel('l', "font", FontData.ParseString("it\u2019s \u2014 ok"), 0, 0, 0);
        Assert.Equal("it?s ? ok", ((FLabel)label.GetChildAt(0)).text);
    }

    // A replacing image is shown in the effect's place and keeps its own colour.
    [Fact]
    public void ReplacedImageIsShownInItsOwnColour()
    {
        ImageEffect effect = new ImageEffect(Game(), 23, Vector2.zero, Vector2.zero, 1);
        AniManager img = new AniManager("fx-r", 1);
        effect.ReplaceImage(img);
        effect.Update(1 / 60f);
        Assert.Same(img, effect.GetChildAt(0));
        Assert.Equal(Color.white, img.color);
    }

    // A fake beam fades with its 0.75 s life: a quarter left after 0.5 s.
    [Fact]
    public void FakeBeamFadesOverItsLife()
    {
        ImageEffect effect = new ImageEffect(Game(), 15, Vector2.zero, Vector2.zero, 1);
        for (int i = 0; i < 30; i++) effect.Update(1 / 60f);
        Assert.Equal(0.25f, ((FSprite)effect.GetChildAt(0)).color.a, 3);
    }

    // A heart's frames last 0.2 s: 0.25 s in, it shows its second frame.
    [Fact]
    public void HeartPlaysAtItsOwnSpeed()
    {
        ImageEffect effect = new ImageEffect(Game(), 25, Vector2.zero, Vector2.zero, 1);
        for (int i = 0; i < 15; i++) effect.Update(1 / 60f);
        Assert.Equal(1, ((AniManager)effect.GetChildAt(0)).CurrentFrame);
    }

    private static Game1 Game()
    {
        Game1 game = TestGame.New(0);
        game.bg = new Background(game);
        return game;
    }
}
