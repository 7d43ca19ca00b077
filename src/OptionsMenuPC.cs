/*
 * Options screen for the PC build: it reuses the base menu, packs the first four rows closer
 * together and adds screen size and controller config rows. The constructor runs after the base
 * one has built everything, then moves sprites and rebuilds the two text boxes. Update repeats the
 * base state machine, adding a back sound, handling the two new rows and letting Game1.Spooky stop
 * the music swap.
 */
using UnityEngine;

public class OptionsMenuPC : OptionsMenu
{
    private FLabel vscale;

    public OptionsMenuPC(Game1 g) : base(g)
    {
        // Rows are respaced about 32 to 34 apart so that six rows fit.
        labels[0].y = 66;
        labels[1].y = 34;
        labels[2].y = 0;
        labels[3].y = -34;

        sfxbox.y = labels[0].y+1;
        sfxbar.y = sfxbox.y;

        bgmbox.y = labels[1].y+1;
        bgmbar.y = bgmbox.y;

        // The text boxes get their position through the constructor, so the old ones are removed
        // and new ones are built at the new heights.
        fgm.RemoveFromContainer();
        fgm = new TextBox('c', 49, labels[2].y-2, 100, 14, " ", "font");
        // The double toggle keeps UseVRC unchanged but fills the new box; false avoids swapping
        // the music twice.
        ToggleFGM(false); ToggleFGM(false);
        AddChild(fgm);

        vfx.RemoveFromContainer();
        vfx = new TextBox('c', 43, labels[3].y-2, 100, 14, " ", "font");
        ToggleVFX(); ToggleVFX();
        AddChild(vfx);

        labels.Add(new FSprite("title-screensize"));
        labels[4].x = -47;
        labels[4].y = -66;
        AddChild(labels[4]);

        labels.Add(new FSprite("title-controllerconfig"));
        labels[5].x = -9;
        labels[5].y = -100;
        AddChild(labels[5]);

        vscale = new FLabel("font", " ");
        // Scale 4 is shown as "Full"; any other value shows as, for example, "2x".
        if (game.profile.Scale == 4)
            vscale.text = "Full";
        else
            vscale.text = game.profile.Scale + "x";
        vscale.x = 61;
        vscale.y = labels[4].y-1;
        AddChild(vscale);

        // The arrows move to row 0's new height.
        cursorl.y = labels[0].y;
        cursorr.y = cursorl.y;
    }

    public override bool Done
    {
        get
        {
            return state == 3;
        }
    }

    private void SetScale(int newval)
    {
        // Clamps to 1..4, so 0 becomes 1 and 5 becomes 4; an unchanged value returns early, so
        // pressing at either end does not reset the window.
        newval = Mathf.Min(4, Mathf.Max(1, newval));

        if (newval == game.profile.Scale)
            return;

        game.profile.Scale = newval;

        if (game.profile.Scale == 4)
            vscale.text = "Full";
        else
            vscale.text = game.profile.Scale + "x";

        game.ResetWindowSize();
    }

    public override void Update(float dtime)
    {
        vfx.Update(dtime);
    
        if (state == 0)
        {
            alpha = Mathf.Min(1, alpha + 2 * dtime);

            if (alpha == 1)
                state++;
        }
        else if (state == 1)
        {
            if(game.control.KeyDown("Back"))
            {
                game.sfx.Play("menuback");
                state++;
            }
            else if (game.control.KeyDown("Up"))
            {
                MoveCursor(-1);
            }
            else if (game.control.KeyDown("Down"))
            {
                MoveCursor(1);
            }
            else if (cpos == 0 && game.control.KeyDown("Left"))
            {
                ChangeSFX(-0.1f);
            }
            else if (cpos == 0 && game.control.KeyDown("Right"))
            {
                ChangeSFX(0.1f);
            }
            else if (cpos == 1 && game.control.KeyDown("Left"))
            {
                ChangeBGM(-0.1f);
            }
            else if (cpos == 1 && game.control.KeyDown("Right"))
            {
                ChangeBGM(0.1f);
            }
            else if (cpos == 2 && (game.control.KeyDown( "Left" ) || game.control.KeyDown("Right")))
            {
                // While Game1.Spooky is true, the profile setting still flips but the music is not
                // swapped.
                ToggleFGM(!Game1.Spooky);
            }
            else if (cpos == 3 && (game.control.KeyDown( "Left" ) || game.control.KeyDown("Right")))
            {
                ToggleVFX();
            }
            else if (cpos == 4 && game.control.KeyDown("Left"))
            {
                SetScale(game.profile.Scale - 1);
            }
            else if (cpos == 4 && game.control.KeyDown("Right"))
            {
                SetScale(game.profile.Scale + 1);
            }
            else if (cpos == 5 && game.control.KeyDown("Shoot"))
            {
                game.sfx.Play("menuselect");
                game.ChangeGameState(Game1.StateType.CONFIG, true, false);
            }
        }
        else if (state == 2)
        {
            alpha = Mathf.Max(0, alpha - 2 * dtime);

            if (alpha == 0)
            {
                // As in the base menu, the save runs once, when the fade-out completes.
                state++;
                game.SaveData();
            }
        }
    }


}
