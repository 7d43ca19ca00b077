/*
 * Runs the title menu: a floating logo, a bouncing cursor beside five stacked menu items, and
 * input handling that opens another state or quits. The constructor lays out the sprites, adds
 * bats when Game1.Spooky is set, and starts the title music. Update then advances the float
 * motions in fixed substeps, reads Up, Down and Shoot, and keeps the highlighted item and the
 * cursor in step with cursorpos.
 */
using System;
using Random = UnityEngine.Random;
using UnityEngine;

public class Title : GameState
{
    private Game1 game;
    
    private FSprite fishy;
    private FSprite title;
    private FSprite cursor;
    private FSprite[] menuitems;
    private CigarSmoke cigar;
    private float offset, offsetvel;
    private float cursoroffset, cursoroffsetvel;
    private int offsetdir;
    private int cursorpos;
    private AniManager bat0, bat1;
    
    public Title(Game1 g)
    {
        game = g;
        fishy = new FSprite("scene-storyfish6");
        fishy.x = 190; fishy.y = -12;
        AddChild(fishy);
        cigar = new CigarSmoke(game, 260, -34, 135);
        if (!Game1.Spooky)
            AddChild(cigar);
        title = new FSprite("title-logo");
        title.y = 90; title.x = -80;
        AddChild(title);
        offsetvel = 0;
        offset = 0;
        offsetdir = 1;
        menuitems = new FSprite[5];
        menuitems[0] = new FSprite("title-start");
        menuitems[1] = new FSprite("title-options");
        menuitems[2] = new FSprite("title-extras");
        menuitems[3] = new FSprite("title-leaderboards");
        menuitems[4] = new FSprite("title-quit");
        for (int q=0; q<menuitems.Length; q++)
        {
            menuitems[q].anchorX = 0;
            // Items step 20 right and 38 down each; e.g. the fifth item sits at (-120, -132).
            menuitems[q].x = -200+20*q; menuitems[q].y = 20-38*q;
            AddChild(menuitems[q]);
        }
        cursor = new FSprite("title-cursor");
        UpdateMenuItem();
        AddChild(cursor);
        FSprite keys = new FSprite("title-keys");
        keys.x = -142; keys.y = -163;
        AddChild(keys);
        if (Game1.Spooky)
        {
            bat0 = new AniManager("title-bat0-", 3);
            bat0.AddBasicPose(3, 0.1f);
            bat0.x = 18; bat0.y = 6;
            AddChild(bat0);
            bat1 = new AniManager("title-bat1-", 3);
            bat1.AddBasicPose(3, 0.1f);
            bat1.x = 260; bat1.y = 120;
            AddChild(bat1);
        }
        if (Game1.Spooky)
            game.sfx.PlayBGM("Titletheme",true);
        else
            game.sfx.PlayBGMWithIntro("Titletheme");
    }
    
    public override Game1.StateType Type { get {return Game1.StateType.TITLE;} }
    public override bool Done { get {return false;} }
    
    /// <summary>
    /// Velocity changes at 1.3 per second in offsetdir and flips direction on reaching 0.65 in that
    /// direction. Offset moves by velocity times 60 per second and is held between 0 and 30.
    /// </summary>
    private void StepFloat(float dtime)
    {
        offsetvel = Math.Min(0.65f, offsetvel + 1.3f*offsetdir*dtime);
        if (offsetvel*offsetdir >= 0.65f)
            offsetdir *= -1;
        offset += offsetvel*60*dtime;
        offset = Math.Max(0, Math.Min(offset, 30));
    }
    
    private void ResetCursorFloat()
    {
        cursoroffset = 0;
        cursoroffsetvel = 3f;
    }
    
    /// <summary>
    /// Works like a bounce: starting from the reset velocity of 3 and losing 12 per second, the
    /// offset peaks near 22.5 after 0.25 seconds. It falls back to 0 after about 0.5 seconds, when
    /// ResetCursorFloat starts the next bounce.
    /// </summary>
    private void StepCursorFloat(float dtime)
    {
        cursoroffsetvel -= 12*dtime;
        cursoroffset += cursoroffsetvel*60*dtime;
        if (cursoroffset <= 0)
            ResetCursorFloat();
    }

    /// <summary>
    /// Only the new item is recolored here, so callers must set the previous item back to white
    /// before changing cursorpos. cursorpos starts at 0, so the constructor highlights the first
    /// item.
    /// </summary>
    private void UpdateMenuItem()
    {
        cursor.x = menuitems[cursorpos].x - 24;
        cursor.y = menuitems[cursorpos].y;
        menuitems[cursorpos].color = Color.cyan;
        ResetCursorFloat();
    }
    
    public override void Update(float dtime)
    {
        // The logo and cursor offsets are taken off before stepping and put back after, so the
        // sprites move only by the change in offset. The logo is then clamped to y 90 to 110.
        title.y -= offset;
        cursor.x += cursoroffset;
        if (Game1.Spooky)
        {
            bat0.Update(dtime);
            bat1.Update(dtime);
        }
        // Steps in slices of at most 0.01 seconds, so the motion does not depend on frame length;
        // e.g. a dtime of 0.025 runs steps of 0.01, 0.01 and 0.005.
        for (float n=dtime; n>0; n -= 0.01f)
        {
            StepFloat(Mathf.Min(0.01f, n));
            StepCursorFloat(Mathf.Min(0.01f, n));
        }
        title.y += offset;
        title.y = Mathf.Min(110, Mathf.Max(title.y, 90));
        cursor.x -= cursoroffset;
        if (!isVisible)
            isVisible = true;
        cigar.Update(dtime);
        
        // Only one input acts per frame, with Up checked first; moves stop at the first and last
        // items.
        if (game.control.KeyDown("Up") && cursorpos > 0)
        {
            menuitems[cursorpos].color = Color.white;
            cursorpos--;
            game.sfx.Play("menuup");
            UpdateMenuItem();
        }
        else if (game.control.KeyDown("Down") && cursorpos < menuitems.Length-1)
        {
            menuitems[cursorpos].color = Color.white;
            cursorpos++;
            game.sfx.Play("menudown");
            UpdateMenuItem();
        }
        else if (game.control.KeyDown("Shoot"))
        {
            if (cursorpos == 0)
                // Level-select
                game.ChangeGameState(Game1.StateType.LOBBY,false,true);
            else if (cursorpos == 1)
                // Option menu
                game.ChangeGameState(Game1.StateType.OPTIONS,true,false);
            else if (cursorpos == 2)
                // Extras menu
                game.ChangeGameState(Game1.StateType.EXTRAS,true,false);
            else if (cursorpos == 3)
                // Leaderboard menu
                game.ChangeGameState(Game1.StateType.LEADERBOARDS,true,false);
            else if (cursorpos == 4)
                // Goodbyyyeeee!
                Application.Quit();
            // Quit is the only choice that plays no select sound.
            if (cursorpos != 4)
                game.sfx.Play("menuselect");
        }
    }
}
