/*
 * Builds the end-of-round results screen, then runs a small state machine over it. The constructor
 * adds one card per player, a champion card and crown for each top scorer, blank cards for empty
 * seats, and accept and back prompts. Update fades the scene in, then waits for Shoot to restart
 * the run into the boss or wave state, or Back to return to the title. Done turns true after
 * either choice.
 */
using System.Linq;
using UnityEngine;

public class PlayerResults : GameState
{
    private Game1 game;
    private int state;

    public PlayerResults (Game1 g)
    {
        game = g;
        alpha = 0f;

        AddChild(new FSprite("scene-results"));

        state = 0;

        // Starting at -1 means a score of 0 still counts as the maximum.
        int highest = -1;
        foreach(Player p in game.data.players)
        {
            if(p.Score > highest)
            {
                highest = p.Score;
            }
        }

        foreach(Player p in game.data.players)
        {
            // Ties are not broken: every player whose score matches the maximum gets the champion
            // card and crown.
            CreatePanel(p, highest == p.Score);
        }

        // Seats follow PID 0 to 3, not list order, so players with PIDs 0 and 2 leave blank cards
        // at seats 1 and 3.
        if(game.data.PlayerCount < 4)
        {
            if(!game.data.players.Any(pc => pc.PID == 0))
            {
                CreateBlankPanel(0);
            }
            if(!game.data.players.Any(pc => pc.PID == 1))
            {
                CreateBlankPanel(1);
            }
            if(!game.data.players.Any(pc => pc.PID == 2))
            {
                CreateBlankPanel(2);
            }
            if(!game.data.players.Any(pc => pc.PID == 3))
            {
                CreateBlankPanel(3);
            }
        }

        FSprite accept = new FSprite("ui-acceptsm");
        accept.x = 79;
        accept.y = -158;
        AddChild(accept);

        FSprite back = new FSprite("ui-backsm");
        back.x = 201;
        back.y = -158;
        AddChild(back);
    }

    private void CreatePanel(Player p, bool champ)
    {
        FSprite panel = new FSprite("scene-resultscard" + (champ ? 1 : 0));
        // Cards sit 120 units apart starting at -179, so PID 0 is at -179 and PID 3 at 181.
        // CreateBlankPanel uses the same spacing.
        panel.x = -179 + 120 * p.PID;
        panel.y = -31;
        AddChild(panel);

        FSprite head = new FSprite("lobby-p" + p.PID);
        head.color = p.CostumeColor;
        head.x = panel.x;
        head.y = panel.y + 61;
        AddChild(head);

        if(champ)
        {
            FSprite crown = new FSprite("scene-resultscrown");
            crown.x = head.x - 28;
            crown.y = head.y + 21;
            AddChild(crown);
        }

        FSprite swimmer = new FSprite("lobby-fish" + p.Costume);
        swimmer.x = panel.x;
        swimmer.y = panel.y - 20;
        AddChild(swimmer);

        FLabel scorecount = new FLabel("font", p.Score.ToString());
        scorecount.x = panel.x;
        scorecount.y = panel.y - 83;
        AddChild(scorecount);
    }

    private void CreateBlankPanel(int pane)
    {
        FSprite panel = new FSprite("scene-resultscard2");
        panel.x = -179 + 120 * pane;
        panel.y = -33;
        AddChild(panel);
    }

    public override bool Done
    {
        get
        {
            return state == 3;
        }
    }

    public override void Update(float dtime)
    {
        if(state == 0)
        {
            // Fading at 3 per second takes about a third of a second. Min lands alpha exactly on 1
            // so the equality test below can pass.
            alpha = Mathf.Min(1, alpha + dtime * 3);
            if(alpha == 1)
            {
                state++;
            }
        }
        else if(state == 1)
        {
            if (game.KeyPressedByPlayers("Shoot"))
            {
                game.data.Restart();
                if(game.data.IsBossRush == true)
                {
                    game.ChangeGameState(Game1.StateType.BOSS, false, true);
                }
                else
                {
                    game.ChangeGameState(Game1.StateType.WAVE, false, true);
                }
                // Leaving state 1 stops any further input checks, so only one choice is acted on.
                state = 3;
            }
            else if (game.KeyPressedByPlayers("Back"))
            {
                game.ChangeGameState(Game1.StateType.TITLE, false, true);
                state = 3;
            }
        }
    }
}
