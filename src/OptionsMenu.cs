/*
 * An options screen that fades in, lets the player move a cursor over four rows to change sound
 * volume, music volume, music type and visual mode, then fades out and saves. The settings are
 * read from and written straight to game.sfx and game.profile, so every change takes effect at
 * once. cpos indexes the labels list: the selected label is tinted cyan and two arrow sprites
 * follow it.
 */
using System.Collections.Generic;

using UnityEngine;

public class OptionsMenu : GameState
{
    protected Game1 game;

    protected FSprite cursorl;
    protected FSprite cursorr;

    protected FSprite bgmbox;
    protected FSprite sfxbox;

    protected FWipeSprite sfxbar;
    protected FWipeSprite bgmbar;

    protected List<FSprite> labels;

    protected TextBox vfx;
    protected TextBox fgm;

    /// <summary>
    /// Done reports true only once state reaches 3, which happens after the fade-out and the save.
    /// </summary>
    protected int state; //0=fade in, 1=show, 2=fade out
    /// <summary>
    /// Index into labels of the selected row.
    /// </summary>
    protected int cpos;

    public OptionsMenu(Game1 g) : base()
    {
        game = g;
        alpha = 0;

        AddChild( new FSprite("title-optionsbg") );

        FLabel l = new FLabel("font", "Build "+Game1.VERSION);
        l.alignment = FLabelAlignment.Right;
        l.x = Game1.HWIDTH - 4;
        l.y = -Game1.HHEIGHT + 10;
        AddChild(l);

        FSprite backlabel = new FSprite("ui-backsm");
        backlabel.x = 67;
        backlabel.y = -121;
        AddChild(backlabel);

        labels = new List<FSprite>();

        labels.Add( new FSprite("title-sfx") );
        labels[0].x = -32;
        labels[0].y = 54;
        AddChild( labels[0] );

        labels.Add( new FSprite("title-music") );
        labels[1].x = -44;
        labels[1].y = 12;
        AddChild(labels[1]);

        labels.Add( new FSprite("title-bgmtype") );
        labels[2].x = -58;
        labels[2].y = -34;
        AddChild(labels[2]);

        labels.Add(new FSprite("title-visuals"));
        labels[3].x = -42;
        labels[3].y = -76;
        AddChild(labels[3]);

        cpos = 0;
        state = 0;

        // Row 0 starts highlighted to match cpos 0; MoveCursor turns the old row white again
        // before moving.
        labels[0].color = Color.cyan;

        sfxbox = new FSprite("title-volbox");
        sfxbox.x = 42;
        sfxbox.y = labels[0].y+1;
        AddChild(sfxbox);

        sfxbar = new FWipeSprite("title-volbar");
        sfxbar.x = sfxbox.x;
        sfxbar.y = sfxbox.y;
        // Each bar's fill is set from the stored volume so it matches the current level on entry.
        sfxbar.wipeLeftAmount = game.sfx.SFXVolume;
        AddChild(sfxbar);

        bgmbox = new FSprite("title-volbox");
        bgmbox.x = 42;
        bgmbox.y = labels[1].y+1;
        AddChild(bgmbox);

        bgmbar = new FWipeSprite("title-volbar");
        bgmbar.x = bgmbox.x;
        bgmbar.y = bgmbox.y;
        bgmbar.wipeLeftAmount = game.sfx.BGMVolume;
        AddChild(bgmbar);

        // SetFGMString fills the box from the profile without flipping UseVRC.
        fgm = new TextBox('c', 49, labels[2].y-2, 100, 14, " ", "font");
        SetFGMString();
        AddChild(fgm);

        vfx = new TextBox('c', 43, labels[3].y-2, 100, 14, " ", "font");
        // Toggling twice leaves Epilepsy as it was but runs the text update, so vfx shows the
        // current mode; vfx must already be assigned at this point.
        ToggleVFX(); ToggleVFX();
        AddChild(vfx);

        cursorl = new FSprite("title-oparwleft");
        cursorl.x = 9;
        cursorl.y = labels[0].y;
        AddChild(cursorl);

        cursorr = new FSprite("title-oparwright");
        cursorr.x = 75;
        cursorr.y = cursorl.y;
        AddChild(cursorr);
    }

    public override bool Done
    {
        get
        {
            return state == 3;
        }
    }

    /// <summary>
    /// Dir is -1 for up and 1 for down, and moves past either end of labels are ignored; the cases
    /// for rows 4 and 5 serve lists with more rows, such as the subclass that adds two.
    /// </summary>
    public void MoveCursor(int dir)
    {
        if (cpos == 0 && dir == -1)
            return;
        if (cpos == labels.Count - 1 && dir == 1)
            return;

        if (dir == 1)
            game.sfx.Play("menudown");
        else if (dir == -1)
            game.sfx.Play("menuup");

        labels[cpos].color = Color.white;

        cpos += dir;

        labels[cpos].color = Color.cyan;

        // The arrow x positions differ per row to frame each row's value widget.
        if (cpos == 0 || cpos == 1)
        {
            cursorl.x = 9;
            cursorr.x = 75;
        }
        else if (cpos == 2)
        {
            cursorl.x = 13;
            cursorr.x = 85;
        }
        else if (cpos == 3)
        {
            cursorl.x = 13;
            cursorr.x = 73;
        }
        else if (cpos == 4)
        {
            cursorl.x = 35;
            cursorr.x = 87;
        }
        else if (cpos == 5)
        {
            // Row 5 has no value to frame, so the arrows are hidden; the check below shows them
            // again when the cursor leaves it.
            cursorl.isVisible = false;
            cursorr.isVisible = false;
        }

        if (cpos != 5 && !cursorl.isVisible)
        {
            cursorl.isVisible = true;
            cursorr.isVisible = true;
        }

        cursorl.y = labels[cpos].y;
        cursorr.y = cursorl.y;
    }

    public void ChangeSFX(float amt)
    {
        // The bar is refreshed from the property read back rather than from amt, and the sample
        // plays so the new level can be heard.
        game.sfx.SFXVolume += amt;
        sfxbar.wipeLeftAmount = game.sfx.SFXVolume;
        game.sfx.Play("extraguy");
    }

    public void ChangeBGM(float amt)
    {
        game.sfx.BGMVolume += amt;
        bgmbar.wipeLeftAmount = game.sfx.BGMVolume;
    }

    public void ToggleVFX()
    {

        game.profile.Epilepsy = !game.profile.Epilepsy;
        if (game.profile.Epilepsy)
            vfx.NewString( "|7|Mild", "font" );
        else
            vfx.NewString( "|3||1|Wild", "font" );
    }

    /// <summary>
    /// With updateAudio false the profile value still flips and the text updates, but the playing
    /// music is not swapped.
    /// </summary>
    public void ToggleFGM(bool updateAudio)
    {
        game.profile.UseVRC = !game.profile.UseVRC;
        SetFGMString();
        if (updateAudio)
            game.sfx.SwapBGMMode();
    }

    private void SetFGMString()
    {
        if (game.profile.UseVRC)
            fgm.NewString("|3|VRC6", "font");
        else
            fgm.NewString("|7|2A03", "font");
    }

    /// <summary>
    /// The else-if chain handles at most one action per frame, with Back taking priority.
    /// </summary>
    public override void Update(float dtime)
    {
        vfx.Update(dtime);

        if (state == 0)
        {
            // Alpha rises 2 per second, so the fade takes half a second; the clamp makes the exact
            // comparison with 1 reliable.
            alpha = Mathf.Min(1, alpha + 2 * dtime);

            if (alpha == 1)
                state++;
        }
        else if (state == 1)
        {
            if(game.control.KeyDown("Back"))
            {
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
                ToggleFGM(true);
            }
            else if (cpos == 3 && (game.control.KeyDown( "Left" ) || game.control.KeyDown("Right")))
            {
                ToggleVFX();
            }

        }
        else if (state == 2)
        {
            alpha = Mathf.Max(0, alpha - 2 * dtime);

            // Reaching 0 moves state to 3, so the save runs only once.
            if (alpha == 0)
            {
                state++;
                game.SaveData();
            }
        }
    }


}
