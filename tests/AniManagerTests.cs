/*
 * Drives AniManager through its pose rules. Entries of a pose play for their own times and loop,
 * ONCE stops and holds on the last entry until SetPose restarts it, and THEREANDBACK bounces
 * between the ends. SetPose with a position carries the entry index and ticker into another pose,
 * and setting CurrentFrame shows that frame at once.
 */
using Xunit;

// Rules of the animated sprite: frames are elements name + frame number, times are in seconds.
public class AniManagerTests
{
    [Fact]
    public void PoseShowsEachEntryForItsTimeAndLoops()
    {
        AniManager ani = new AniManager("fx-a", 3);
        Assert.Equal("fx-a0", ani.element.name);

        // Four entries of 0.5, 0.25, 0.25 and 0.125 s make a 1.125 s cycle; the first entry, frame
        // 2, shows at once.
        ani.AddPose("2,1,0,1", 0.5f, 0.25f, 0.25f, 0.125f);
        Assert.Equal("fx-a2", ani.element.name);
        ani.Update(0.375f);
        Assert.Equal(2, ani.CurrentFrame);
        // After 0.625 s the second entry (frame 1) has run 0.125 s; 0.25 s more reaches the third
        // (frame 0).
        ani.Update(0.25f);
        Assert.Equal("fx-a1", ani.element.name);
        ani.Update(0.25f);
        Assert.Equal(0, ani.CurrentFrame);
        // 1.125 s is one whole cycle, so 1.25 s in is 0.125 s into the first entry again.
        ani.Update(0.375f);
        Assert.Equal(2, ani.CurrentFrame);
        Assert.Equal(0.125f, ani.CurrentTicker);
    }

    [Fact]
    public void OnceFinishesWhenTheLastEntryIsReachedAndHoldsIt()
    {
        AniManager ani = new AniManager("fx-b", 3);
        ani.AddPose("0,1,2", "1,1,99");
        ani.SetMode(AniManager.MODE.ONCE);

        // Entries last 1 s each, so 1.5 s is in the second; at 2 s the last entry is reached,
        // which ends a ONCE run though its 99 s have not passed.
        ani.Update(1.5f);
        Assert.Equal(1, ani.CurrentFrame);
        Assert.False(ani.AnimationFinished);
        ani.Update(0.5f);
        Assert.Equal(2, ani.CurrentFrame);
        Assert.True(ani.AnimationFinished);
        ani.Update(200f);
        Assert.Equal(2, ani.CurrentFrame);

        ani.SetPose(0);
        Assert.Equal(0, ani.CurrentFrame);
        Assert.False(ani.AnimationFinished);
    }

    [Fact]
    public void ThereAndBackPlaysForwardThenBackward()
    {
        AniManager ani = new AniManager("fx-c", 3);
        ani.AddBasicPose(3, 1f);
        ani.SetMode(AniManager.MODE.THEREANDBACK);

        int[] shown = new int[6];
        for (int i = 0; i < shown.Length; i++)
        {
            ani.Update(1f);
            shown[i] = ani.CurrentFrame;
        }
        Assert.Equal(new[] { 1, 2, 1, 0, 1, 2 }, shown);
    }

    [Fact]
    public void SetPoseWithPositionKeepsPlaceAndTimeInTheNewPose()
    {
        AniManager ani = new AniManager("fx-d", 4);
        ani.AddPose("0,1", 1f, 1f);
        ani.AddBasicPose(2, 3, 1f);
        // With 1 s entries, 1.25 s is entry 1 (frame 1) with 0.25 s on its ticker; pose 1's entry
        // 1 is frame 3, which runs out 0.75 s later and wraps to frame 2.
        ani.Update(1.25f);

        ani.SetPose(1 - ani.CurrentPose, ani.CurrentFrame, ani.CurrentTicker, 1);
        Assert.Equal(1, ani.CurrentPose);
        Assert.Equal(3, ani.CurrentFrame);
        Assert.Equal("fx-d3", ani.element.name);
        Assert.Equal(0.25f, ani.CurrentTicker);
        ani.Update(0.75f);
        Assert.Equal(2, ani.CurrentFrame);
    }

    [Fact]
    public void SettingCurrentFrameShowsItAndPlaysOnFromThere()
    {
        AniManager ani = new AniManager("fx-e", 3);
        ani.AddBasicPose(3, 1f);
        ani.Update(0.5f);

        ani.CurrentFrame = 2;
        Assert.Equal(2, ani.CurrentFrame);
        Assert.Equal("fx-e2", ani.element.name);
        ani.Update(1f);
        Assert.Equal(0, ani.CurrentFrame);

        // A frame outside the pose is still shown.
        ani.CurrentFrame = 7;
        Assert.Equal("fx-e7", ani.element.name);
    }
}
