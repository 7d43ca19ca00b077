/*
 * A single-player character picker for the lobby. Five overlapping tabs stand for the characters,
 * a side panel shows the chosen one's text and animated ship, and four rows of stat dots are
 * rolled at random each time the choice moves. Left and Right change cpos and call NewPosition,
 * which re-layers the tabs, starts a 25-unit slide that UpdateState plays out, swaps art and rolls
 * new stats. Shoot hands one Player with cpos as its costume to the Lobby, and Back asks the Lobby
 * to reopen.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SelectPlayer : FContainer
{
    private Game1 game;

    private FSprite[] tabs;
    private List<FSprite>[] stats;
    private FSprite text;
    private FSprite backtab;

    /// <summary>
    /// Selected character in 0 to 4, also used as the tab index and the art suffix.
    /// </summary>
    private int cpos;

    private AniManager fishy;
    /// <summary>
    /// Slide distance still to play: positive after moving right, negative after moving left, zero
    /// at rest.
    /// </summary>
    private float moveamt;

    public SelectPlayer(Game1 g)
    {
        game = g;
        cpos = 0;

        //There are 4 stat rows, and each gets at least 1 dot
        stats = new List<FSprite>[4];
        stats[0] = new List<FSprite>();
        stats[1] = new List<FSprite>();
        stats[2] = new List<FSprite>();
        stats[3] = new List<FSprite>();

        tabs = new FSprite[5];

        tabs[0] = new FSprite("lobby-tab-open0");
        tabs[0].x = -260;
        tabs[1] = new FSprite("lobby-tab-close1");
        tabs[1].x = -235;
        tabs[2] = new FSprite("lobby-tab-close2");
        tabs[2].x = -210;
        tabs[3] = new FSprite("lobby-tab-close3");
        tabs[3].x = -185;
        tabs[4] = new FSprite("lobby-tab-close4");
        tabs[4].x = -160;
        // Drawn behind every tab; moving left gives it the closed art of the new cpos.
        backtab = new FSprite("lobby-tab-close4");
        backtab.x = -160;

        FSprite static1 = new FSprite("lobby-static");
        static1.x = 115;
        static1.y = -27;
        AddChild(static1);
        
        FSprite backbtn = new FSprite("ui-backsm");
        backbtn.x = 76;
        backbtn.y = -161;
        AddChild(backbtn);

        FSprite choosebtn = new FSprite("ui-acceptsm");
        choosebtn.x = 180;
        choosebtn.y = -161;
        AddChild(choosebtn);


        text = new FSprite("lobby-text0");
        text.x = 122;
        text.y = 27;
        AddChild(text);

        // Added back to front so tabs[0], the open one at start, is drawn on top.
        AddChild(backtab);
        AddChild(tabs[4]);
        AddChild(tabs[3]);
        AddChild(tabs[2]);
        AddChild(tabs[1]);
        AddChild(tabs[0]);

        fishy = new AniManager("ships-player0-", 8);
        fishy.AddBasicPose(8, 0.15f);
        fishy.x = -8 + 2;
        fishy.y = 132 + 4;
        AddChild(fishy);

        AllocateStats();
        // With a dtime of 1 each dot grows by 3 in one step, and the left-to-right loop lets each
        // grown dot release the next in the same call, so the first stats appear fully drawn.
        UpdateStats(1);
        UpdateStats(1);
        UpdateStats(1);
    }

    private void InsertStat(int slot)
    {
        FSprite stat = new FSprite("lobby-stat-dot");
        if (slot == 0)
        {
            stat.x = 179;
            stat.y = -25;
        }
        else if (slot == 1)
        {
            stat.x = 175;
            stat.y = -51;
        }
        else if (slot == 2)
        {
            stat.x = 171;
            stat.y = -77;
        }
        else if (slot == 3)
        {
            stat.x = 167;
            stat.y = -103;
        }

        // Each further dot in a row sits 26 units to the right; each row also starts 4 units
        // further left than the one above.
        stat.x += stats[slot].Count * 26;

        // Only a row's first dot appears at full size; later dots start at scale 0 and UpdateStats
        // grows them.
        if (stats[slot].Count > 0)
        {
            stat.scale = 0;
        }

        AddChild(stat);
        stats[slot].Add(stat);
    }

    private void AllocateStats()
    {
        // The four rows share 10 dots.
        int dotsleft = 10;
        int rowdots;

        //Re-Add stats each time, because adding them in succession fades them in.
        for (int i = 0; i < 4; i++)
        {
            while (stats[i].Count > 0)
            {
                stats[i][0].RemoveFromContainer();
                stats[i].RemoveAt(0);
            }
        }

        int mindots;
        for (int i = 0; i < 4; i++)
        {
            if (i < 2)
            {
                mindots = 1;
            }
            else
            {
                // Rows 2 and 3 get at least an even share of what is left; with 6 left, row 2
                // needs at least 3.
                mindots = dotsleft / (4 - i);
            }

            if (dotsleft < 2)
            {
                rowdots = 1;
            }
            else
            {
                // The upper bound is min(5, dotsleft - 2 + i); for row 0 with 10 left that is
                // min(5, 8) = 5.
                rowdots = game.rand.Next(mindots, Mathf.Min(5, dotsleft + 1 - 3 + i));
            }

            for (int m = 0; m < rowdots; m++)
            {
                InsertStat(i);
            }

            dotsleft -= rowdots;
        }
    }

    private void NewPosition(int dir)
    {
        text.SetElementByName("lobby-text" + cpos);

        // prevtab is the tab before cpos and nexttab the tab after. Both get closed art and cpos
        // gets open art.
        int prevtab = (4 + cpos) % 5;
        int nexttab = (1 + cpos) % 5;
        tabs[prevtab].SetElementByName("lobby-tab-close" + prevtab);
        tabs[nexttab].SetElementByName("lobby-tab-close" + nexttab);
        tabs[cpos].SetElementByName("lobby-tab-open" + cpos);

        // Re-layers the other four tabs so the tab after cpos ends up in front of them, with x
        // from -160 for the tab before cpos down to -235 for the tab after it.
        for (int i = 4; i >= 1; i--)
        {
            int tab = (cpos + i) % 5;
            tabs[tab].MoveToFront();
            tabs[tab].x = -160 - 25 * (4 - i);
        }

        tabs[cpos].MoveToFront();
        tabs[cpos].x = -260;

        // Moving right offsets cpos and the next three tabs by +25; moving left shifts all five by
        // -25, and UpdateState slides them back.
        if (dir == 1)
        {
            for (int i = 0; i < 4; i++)
            {
                tabs[(cpos + i) % 5].x += 25;
            }
            moveamt = 25;
        }
        else if (dir == -1)
        {
            for (int i = 0; i < 5; i++)
            {
                tabs[i].x -= 25;
            }
            moveamt = -25;

            backtab.SetElementByName("lobby-tab-close" + cpos);
        }

        // The ship animation and stat rows change with the selection.
        fishy.SetSprite("ships-player" + cpos + "-", 8);
        AllocateStats();

        if (dir == -1)
        {
            game.sfx.Play("charselectback");
        }
        else
        {
            game.sfx.Play("charselectfwd");
        }
    }

    private void UpdateStats(float dtime)
    {
        for (int i = 0; i < 4; i++)
        {
            for (int j = 1; j < stats[i].Count; j++)
            {
                if (stats[i][j - 1].scale > 0.5f)
                {
                    stats[i][j].scale = Mathf.Min(1, stats[i][j].scale + 3.0f * dtime);
                }
            }
        }
    }

    private void UpdateState(float dtime)
    {
        if (moveamt == 0)
        {
            return;
        }

        float change = 0;

        if (moveamt > 0)
        {
            // Slides at 100 units per second, clamped to what remains, so a 25-unit move takes a
            // quarter second.
            change = Mathf.Min(moveamt, 100 * dtime);

            for (int i = 0; i < 4; i++)
            {
                tabs[(cpos + i) % 5].x -= change;
            }
        }
        else if (moveamt < 0)
        {
            change = Mathf.Max(moveamt, -100 * dtime);

            for (int i = 0; i < 5; i++)
            {
                tabs[i].x -= change;
            }
        }

        moveamt -= change;
        // Snaps float leftovers to zero so the early return stops further slides.
        if (Math.Abs(moveamt) < 0.001f)
        {
            moveamt = 0;
        }
    }

    public void Update(float dtime, Lobby lb)
    {
        fishy.Update(dtime);
        UpdateStats(dtime);
        UpdateState(dtime);

        // Only one key acts per frame, in the order Back, Shoot, Left, Right.
        if (game.control.KeyDown("Back"))
        {
            lb.Reopen();
        }
        else if (game.control.KeyDown("Shoot"))
        {
            List<Player> players = new List<Player>();

            // The new Player takes its id from LastPlayerPressed.
            Player pl = new Player(game, game.control.LastPlayerPressed);
            pl.Costume = cpos;
            players.Add(pl);

            lb.StartNewGame(players);
        }
        else if (game.control.KeyDown("Left"))
        {
            // Adding 4 modulo 5 steps back one and wraps, so 0 becomes 4.
            cpos = (4 + cpos) % 5;
            NewPosition(-1);
        }
        else if (game.control.KeyDown("Right"))
        {
            cpos = (1 + cpos) % 5;
            NewPosition(1);
        }
    }
}
