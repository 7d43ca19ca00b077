/*
 * Plays the intro story scene as a timed state machine driven by Update, then hands over to the
 * title screen. The constructor builds a fish animation, a window sprite and cigar smoke, all
 * starting invisible, and starts the story music. Update fades these in step by step and shows
 * five caption sprites one after another inside the window. It then fades the window out, plays a
 * last fish pose and changes state. Pressing Pause or Shoot before the end jumps to a short music
 * fadeout and the same title change.
 */
using System;
using Random = UnityEngine.Random;
using UnityEngine;

public class Story : GameState
{
    private Game1 game;

    private float fishtarget, ticker;
    private float delay;

    private FSprite window, text;

    private int state;
    private bool textfading;

    private CigarSmoke cigar;
    private AniManager fish;

    public Story(Game1 g)
    {
        game = g;
        game.bg.isVisible = false;
        ticker = 0;
        state = 0;
        delay = 0;
        fish = new AniManager("scene-storyfish", 7);
        fish.AddPose("0,1,2,2", new float[]{0.4f, 0.2f, 0.2f, 9});
        fish.AddPose("3,4,5,5", new float[]{0.15f, 0.15f, 0.15f, 9});
        fish.AddPose("5,6,5,5", new float[]{1.0f, 0.35f, 0.1f, 9});
        fish.SetPose(0);
        fish.SetMode(AniManager.MODE.ONCE);
        fish.alpha = 0; fish.y = 10;
        AddChild(fish);
        window = new FSprite("scene-story"); window.y = -90; window.x = -34; window.alpha = 0;
        AddChild(window);
        cigar = new CigarSmoke(game, 70, -14, 0); cigar.alpha = 0;
        if (!Game1.Spooky)
            AddChild(cigar);
        game.sfx.PlayBGM("story", false);
    }

    public override Game1.StateType Type { get {return Game1.StateType.SPLASH2;} }
    public override bool Done { get {return false;} }
    /// <summary>
    /// Swaps in caption sprite story-text plus n just above the window, invisible, and resets
    /// ticker and textfading so the caption begins its fade-in.
    /// </summary>
    private void _AddText(int n) {
        if (text != null)
            RemoveChild(text);
        text = new FSprite("story-text" + n);
        text.y = window.y - 16;
        text.alpha = 0;
        AddChild(text);
        textfading = false;
        ticker = 0;
    }

    public override void Update(float dtime)
    {
        // skip screen if the player hammers a key
        if (state < 10 && (game.control.KeyDown("Pause") || game.control.KeyDown("Shoot")))
        { state = 10; delay = 0; }
        // The fish fades toward fishtarget at 0.4 per second and is clamped to it, so state 1 can
        // test for exactly 0.4.
        if (fish.alpha < fishtarget)
            fish.alpha = Math.Min(fish.alpha + dtime*0.4f, fishtarget);
        cigar.Update(dtime);
        if (!fish.AnimationFinished && fishtarget > 0) fish.Update(dtime);
        if (delay > 0)
            delay -= dtime;
        else if (state == 0)
        {
            if (cigar.alpha < 1)
                cigar.alpha = Math.Min(1.0f, cigar.alpha + dtime);
            else
            { state++; fishtarget = 0.4f; }
        }
        else if (state == 1 && fish.alpha == 0.4f)
            state++;
        else if (state == 2)
        {
            if (cigar.alpha < 1) cigar.alpha = Math.Min(1.0f, cigar.alpha + dtime*0.5f);
            if (window.alpha < 1) window.alpha = Math.Min(1, window.alpha + 2f*dtime);
            else
            { state++; _AddText(1); }
        }
        else if (state > 2 && state < 8)
        {
            if (cigar.alpha < 1) cigar.alpha = Math.Min(1.0f, cigar.alpha + dtime*0.5f);
            // Each caption cycles: it fades in at 1 per second, holds 3.25 seconds on ticker,
            // fades out, and then the next caption loads after a 0.2-second delay. State n shows
            // caption n-2, so states 3 to 7 cover captions 1 to 5.
            if (ticker > 0)
            {
                ticker -= dtime;
                // 0.25 seconds into the second caption's hold, the fish switches to pose 1 and
                // fades toward 0.8.
                if (state == 4 && ticker < 3 && fish.CurrentPose == 0)
                { fish.SetPose(1); fishtarget = 0.8f; }
                if (ticker <= 0)
                { ticker = 0; textfading = true; }
            }
            else if (!textfading && text.alpha < 1)
            {
                text.alpha += dtime;
                if (text.alpha >= 1)
                { text.alpha = 1; ticker = 3.25f; }
            }
            else if (text.alpha > 0)
                text.alpha = Math.Max(0, text.alpha - dtime);
            else
            {
                // Once state 7's caption is gone no caption follows, and state 8 fades the window
                // out.
                if (state < 7)
                    _AddText(state-1);
                state++; delay = 0.2f;
            }
        }
        else if (state == 8)
        {
            if (window.alpha > 0)
                window.alpha = Math.Max(0, window.alpha - dtime*1.5f);
            else
            {
                state++; ticker = 2.5f;
                fish.SetPose(2);
                game.sfx.FadeoutBGM(0.5f);
            }
        }
        else if (state == 9)
        {
            ticker -= dtime;
            // Fires once, in the frame where the countdown crosses 1.5, which is 1 second after
            // the music fadeout began; the title opens when the countdown reaches 0.5.
            if (ticker <= 1.5f && ticker + dtime > 1.5f)
                game.sfx.Play("shotgun_cock");
            if (ticker <= 0.5f)
                game.ChangeGameState(Game1.StateType.TITLE, false, true);
        }
        else if (state == 10)
        {
            // Skip path: state 10 lasts one frame, to start a 1-second music fadeout, and state 11
            // changes to the title on the next frame.
            game.sfx.FadeoutBGM(1);
            state++;
        }
        else if (state == 11)
            game.ChangeGameState(Game1.StateType.TITLE, false, true);
    }
}
