using System.Reflection;
using UnityEngine;
using Xunit;

// Rules of the sound manager. Its listener object is a static, kept by the first one made.
[Collection("Steam client")]
public class SoundTests
{
    // A second sound manager plays and updates as the first does.
    [Fact]
    public void ASecondSoundManagerPlaysMusic()
    {
        Game1 game = TestGame.New(0);
        RWSound sfx = new RWSound(game);
        sfx.PlayBGM("gameover");
        sfx.Update(1 / 60f);
        Assert.True(sfx.BGMPlaying);
    }

    // Two reversed songs in a row, then a plain one: the plain one plays with no filter left.
    [Fact]
    public void PlainMusicAfterTwoReversedSongsHasNoFilter()
    {
        RWSound sfx = TestGame.New(0).sfx;
        sfx.PlayRandomSong(false, true);
        sfx.PlayRandomSong(false, true);
        sfx.PlayRandomSong(false, false);
        SoundObject bgm = (SoundObject)typeof(RWSound).GetField("bgm", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(sfx);
        Assert.Null(bgm.soundsource.gameObject.GetComponent<AudioLowPassFilter>());
        Assert.Null(bgm.soundsource.gameObject.GetComponent<AudioHighPassFilter>());
    }
}
