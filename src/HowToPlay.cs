/*
 * Runs a two-page how-to-play screen as a state machine: fade in (0), page one (1), page two (2),
 * fade out (3) and finished (4), which Done reports. Shoot advances a page, and Back from any
 * earlier state jumps straight to the fade-out.
 */
using UnityEngine;

public class HowToPlay : GameState
{
    private int state;
    /// <summary>
    /// Input lockout in seconds after each page change, so one held Shoot press cannot skip two
    /// pages.
    /// </summary>
    private float ticker;

    private FSprite img;
    private FSprite next;

    private FSprite controller;
    private FSprite move;
    private FSprite shoot;
    private FSprite special;
    private FSprite specialsm;

    FSprite dpadl;
    FSprite dpadr;

    private Game1 game;

    public HowToPlay(Game1 g)
    {
        game = g;
        state = 0;
        ticker = 0f;
        alpha = 0f;
        img = new FSprite("scene-howtoplay0");
        AddChild(img);
        next = new FSprite("ui-acceptsm");
        next.x = 213; next.y = -159;
        AddChild(next);

        controller = new FSprite("scene-controller");
        controller.x = -186; controller.y = -77;
        AddChild(controller);
        shoot = new FSprite("ui-acceptlg");
        shoot.x = -28; shoot.y = 14;
        AddChild(shoot);
        move = new FSprite("ui-dpadlg");
        move.x = -206; move.y = 14;
        AddChild(move);
        special = new FSprite("ui-speciallg");
        special.x = 132; special.y = 14;
        AddChild(special);
        specialsm = new FSprite("ui-specialsm");
        specialsm.x = 189; specialsm.y = 77;
        AddChild(specialsm);
    }
    public override bool Done
    {
        get
        {
            return state == 4;
        }
    }
    public override void Update(float dtime)
    {
        if (state < 3 && game.control.KeyDown("Back"))
        {
            state = 3;
        }
        if (state == 0)
        {
            // Fades in at 3 per second, about a third of a second from 0.
            alpha += 3f * dtime;
            if (alpha >= 1)
            {
                alpha = 1;
                state++;
                ticker = 0.25f;
            }
        }
        else if (state == 1 || state == 2)
        {
            if (ticker > 0) { ticker -= dtime; }
            else if (game.control.KeyDown("Shoot"))
            {
                ticker = 0.25f;
                state++;
                // Entering page two swaps the picture, hides the controller prompts and adds the
                // left and right d-pad prompts, which are created only here; Shoot on page two
                // instead moves to the fade-out.
                if (state == 2)
                {
                    img.SetElementByName("scene-howtoplay1");
                    next.x = 207;

                    shoot.isVisible = false;
                    move.isVisible = false;
                    special.isVisible = false;
                    specialsm.isVisible = false;
                    controller.isVisible = false;

                    dpadl = new FSprite("ui-dpadleftlg");
                    dpadl.x = 180 + 10;
                    dpadl.y = -12;
                    AddChild(dpadl);

                    dpadr = new FSprite("ui-dpadrightlg");
                    dpadr.x = 206 + 60;
                    dpadr.y = -12;
                    AddChild(dpadr);
                }
            }
        }
        else if (state == 3)
        {
            // Fades out at the same rate, then state 4 makes Done true.
            alpha -= 3f * dtime;
            if (alpha <= 0)
            {
                alpha = 0;
                state++;
            }
        }
    }
}
