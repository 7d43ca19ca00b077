/*
 * Shows a leaderboard panel that slides down from above the screen, lets the player cycle through
 * six board views and page through ranks five at a time, then slides back up. Update runs a state
 * machine: 0 slides in, 1 reads input and polls game.steam, 2 slides out, and 3 makes Done true.
 * In state 1 a board is fetched in stages (find the board, download a five-entry range, then draw
 * it), tracked by the findinglb, grabbingscores and lbgrabbed flags. DisplayLeaderboardEntries,
 * FetchingEntries and DrawBoardTitle each clear fclb first, so every call replaces what was shown.
 */
using System;
using UnityEngine;

public class Leaderboards : GameState
{
    private Game1 game;
    private int state;
    /// <summary>
    /// Zero-based page of five entries: page p asks for ranks p*5+1 to p*5+5, so page 2 covers 11
    /// to 15.
    /// </summary>
    private int page;

    /// <summary>
    /// Board view in 0 to 5. Pairs pick the board (0-1 normal, 2-3 heartless, 4-5 boss), and the
    /// odd member of each pair is the friends view.
    /// </summary>
    private int lbtype;
    /// <summary>
    /// Set once the current range has been downloaded and drawn; while false, state 1 keeps polling
    /// steam and ignores the paging and board-switch keys.
    /// </summary>
    private bool lbgrabbed;
    /// <summary>
    /// Keeps the download request from being reissued every frame while one is pending.
    /// </summary>
    private bool grabbingscores;
    private bool findinglb;
    /// <summary>
    /// Set when the last draw had no entries or ran out before five rows; it blocks paging Down.
    /// </summary>
    private bool nomore;

    /// <summary>
    /// Holds the rows, title and arrows, so one RemoveAllChildren clears them while the box
    /// background and back button stay.
    /// </summary>
    private FContainer fclb;

    private AniManager arrowl;
    private AniManager arrowr;

    public Leaderboards(Game1 g)
    {
        game = g;
        state = 0;
        // Starts one screen height above rest; state 0 slides it down to y = 0.
        y = -Game1.HEIGHT;
        fclb = new FContainer();

        AddChild(new FSprite("extras-recordsbox1"));
        AddChild(fclb);

        FSprite backbtn = new FSprite("ui-backsm");
        backbtn.x = 187;
        backbtn.y = -160;
        AddChild(backbtn);

        lbgrabbed = false;
        grabbingscores = false;
        findinglb = false;
        lbtype = 0;

        // Two-frame arrows placed beside the title by DrawBoardTitle; they only animate in state
        // 1.
        arrowl = new AniManager("shop-arrow1-", 2);
        arrowl.AddBasicPose(2, 0.2f);
        arrowl.y = -130;

        arrowr = new AniManager("shop-arrow0-", 2);
        arrowr.AddBasicPose(2, 0.2f);
        arrowr.y = -130;

        nomore = false;
    }

    public override Game1.StateType Type
    {
        get { return Game1.StateType.LEADERBOARDS; }
    }

    public override bool Done
    {
        get { return state == 3; }
    }

    private void DisplayLeaderboardEntries()
    {
        // Because && binds tighter than ||, the message shows when offline, or when online with a
        // finished fetch (lbgrabbed set, no find or download pending) whose entry 0 has rank -1.
        if (!game.steam.Connected || game.steam.GetLeaderboardEntry(0).Rank == -1 && !findinglb && !grabbingscores && lbgrabbed)
        {
            fclb.RemoveAllChildren();

            FLabel flb = new FLabel("font", "There are no ranks to display.");
            nomore = true;
            flb.y = 28;
            fclb.AddChild(flb);
        }
        else
        {
            fclb.RemoveAllChildren();
            nomore = false;

            // Friends views read from index page*5 and the other views from 0; for example, page 3
            // of a friends view reads entries 15 to 19.
            int offset = 0;
            if (lbtype % 2 == 1)
            {
                offset = page * 5;
            }

            for (int i = 0; i < 5; i++)
            {
                LeaderboardStats stat = game.steam.GetLeaderboardEntry(i + offset);
                // A rank of -1 marks a missing entry; stopping here leaves fewer than five rows
                // and sets nomore.
                if (stat.Rank == -1)
                {
                    nomore = true;
                    break;
                }

                FLabel f = new FLabel("font", "#" + stat.Rank);
                f.alignment = FLabelAlignment.Left;
                f.x = -227;
                f.y = 28 - 32 * i;
                fclb.AddChild(f);

                f = new FLabel("font", stat.Name);
                f.alignment = FLabelAlignment.Left;
                f.x = -124;
                f.y = 28 - 32 * i;
                fclb.AddChild(f);

                // The boss views divide the score by 1000 before formatting it as a time, so 83500
                // becomes 83.5.
                if (lbtype == 4 || lbtype == 5)
                {
                    f = new FLabel("font", GameData.FormatToTime(stat.Score / 1000f));
                }else{
                    f = new FLabel("font", stat.Score.ToString());
                }
                f.alignment = FLabelAlignment.Right;
                f.x = 204;
                f.y = 28 - 32 * i;
                fclb.AddChild(f);
            }
        }

        DrawBoardTitle();
    }

    /// <summary>
    /// Any lbtype outside 1 to 5 is titled Normal. The arrows sit 16 units outside the text's left
    /// and right edges, so they follow the title's width.
    /// </summary>
    private void DrawBoardTitle()
    {
        FLabel flb;
        if (lbtype == 1)
        {
            flb = new FLabel("font", "Normal Friends");
        }
        else if (lbtype == 2)
        {
            flb = new FLabel("font", "Heartless");
        }
        else if (lbtype == 3)
        {
            flb = new FLabel("font", "Heartless Friends");
        }
        else if (lbtype == 4)
        {
            flb = new FLabel("font", "Boss Rush");
        }
        else if (lbtype == 5)
        {
            flb = new FLabel("font", "Friend Rush");
        }
        else
        {
            flb = new FLabel("font", "Normal");
        }

        flb.y = -132;
        fclb.AddChild(flb);

        arrowl.x = flb.textRect.xMin - 16;
        arrowr.x = flb.textRect.xMax + 16;
        fclb.AddChild(arrowl);
        fclb.AddChild(arrowr);
    }

    /// <summary>
    /// Offline this draws nothing and leaves the current contents in place.
    /// </summary>
    private void FetchingEntries()
    {
        if (!game.steam.Connected)
        {
            return;
        }
        fclb.RemoveAllChildren();

        FLabel flb = new FLabel("font", "Fetching Leaderboard scores...");
        flb.y = 28;
        fclb.AddChild(flb);

        DrawBoardTitle();
    }

    public override void Update(float dtime)
    {
        if (state == 0)
        {
            // Slides at 1200 units per second; Mathf.Min clamps y to exactly 0, so the equality
            // test below is reached.
            y = Mathf.Min(0, y + 1200 * dtime);

            if (y == 0)
            {
                state++;
                lbgrabbed = false;

                if (game.steam.Connected)
                {
                    FetchingEntries();
                    // The screen opens on the Normal board, whichever board was found last; the
                    // poll below downloads it once it is found.
                    findinglb = true;
                    // The state 1 poll reads LeaderboardDownloaded, so its flag is cleared before
                    // the new find starts.
                    game.steam.ClearDownloadFlag();
                    game.steam.FindLeaderboard(SteamScript.BOARDMODE.NORMAL);
                }
                else
                {
                    // Offline, this shows the no-ranks message at once.
                    DisplayLeaderboardEntries();
                }
            }
        }
        else if (state == 1)
        {
            // Back takes priority over every other key and starts the slide out.
            if (game.control.KeyDown("Back"))
            {
                state++;
            }
            else
            {
                arrowl.Update(dtime);
                arrowr.Update(dtime);

                // Each frame advances the fetch by at most one stage: find, then download, then
                // draw.
                if (!lbgrabbed && game.steam.Connected)
                {
                    if (!game.steam.LeaderboardFound)
                    {
                        // findinglb keeps the find from being reissued every frame while it is
                        // pending.
                        if (!findinglb)
                        {
                            findinglb = true;
                            if (lbtype == 0 || lbtype == 1)
                            {
                                game.steam.FindLeaderboard(SteamScript.BOARDMODE.NORMAL);
                            }
                            else if (lbtype == 2 || lbtype == 3)
                            {
                                game.steam.FindLeaderboard(SteamScript.BOARDMODE.HEARTLESS);
                            }
                            else if (lbtype == 4 || lbtype == 5)
                            {
                                game.steam.FindLeaderboard(SteamScript.BOARDMODE.BOSS);
                            }
                        }
                    }
                    else if (!game.steam.LeaderboardDownloaded)
                    {
                        if (!grabbingscores)
                        {
                            findinglb = false;

                            grabbingscores = true;
                            // Requests the page's 1-based range, so page 0 asks for 1 to 5; the
                            // flag asks for friends when lbtype is odd.
                            game.steam.DownloadLeaderboardEntries(page * 5 + 1, page * 5 + 5, lbtype % 2 == 1);
                        }
                    }
                    else
                    {
                        grabbingscores = false;
                        lbgrabbed = true;

                        DisplayLeaderboardEntries();
                    }
                }
                else if (game.control.KeyDown("Up") && page > 0 && game.steam.Connected)
                {
                    page--;
                    lbgrabbed = false;

                    FetchingEntries();
                    // Paging downloads from the board already found without a new find; lbgrabbed
                    // false lets the poll draw the result.
                    game.steam.DownloadLeaderboardEntries(page * 5 + 1, page * 5 + 5, lbtype % 2 == 1);
                }
                else if (game.control.KeyDown("Down") && page < 2000 && game.steam.Connected && !nomore)
                {
                    page++;
                    lbgrabbed = false;

                    FetchingEntries();
                    game.steam.DownloadLeaderboardEntries(page * 5 + 1, page * 5 + 5, lbtype % 2 == 1);
                }
                else if (game.control.KeyDown("Right") || game.control.KeyDown("Left"))
                {
                    page = 0;
                    // Right adds 1 and Left adds 5, which modulo 6 steps back by one, so Left from
                    // 0 gives 5.
                    lbtype = (lbtype + (game.control.KeyDown("Right") ? 1 : 5)) % 6;

                    FetchingEntries();
                    if (game.steam.Connected)
                    {
                        lbgrabbed = false;
                        findinglb = true;
                        grabbingscores = false;
                        game.steam.ClearDownloadFlag();

                        if (lbtype == 0 || lbtype == 1)
                        {
                            game.steam.FindLeaderboard(SteamScript.BOARDMODE.NORMAL);
                        }
                        else if (lbtype == 2 || lbtype == 3)
                        {
                            game.steam.FindLeaderboard(SteamScript.BOARDMODE.HEARTLESS);
                        }
                        else if (lbtype == 4 || lbtype == 5)
                        {
                            game.steam.FindLeaderboard(SteamScript.BOARDMODE.BOSS);
                        }
                    }
                    else
                    {
                        DisplayLeaderboardEntries();
                    }
                }
            }
        }
        else if (state == 2)
        {
            // Slides up at the same speed; Mathf.Max clamps y to exactly -HEIGHT so the state can
            // finish.
            y = Mathf.Max(-Game1.HEIGHT, y - 1200 * dtime);

            if (y == -Game1.HEIGHT)
            {
                state++;
            }
        }
    }
}
