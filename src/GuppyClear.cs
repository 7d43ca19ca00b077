/*
 * Guppy-clear screen state: shows its scene with animated cigar smoke and records profile data on
 * entry. After a 0.5 s input delay, Shoot or Back marks it done and returns to the title.
 */
using System;
using UnityEngine;

public class GuppyClear : GameState
{
    private Game1 game;
    private bool done;
    private CigarSmoke smoke;
    private float inputdelay;

    public GuppyClear(Game1 g)
    {
        this.game = g;
        this.AddChild(new FSprite("scene-guppyclear"));
        this.smoke = new CigarSmoke(this.game, -150, -21, 60);
        this.AddChild(this.smoke);
        this.game.RecordData();
        this.inputdelay = 0.5f;
    }

    public override bool Done
    {
        get
        {
            return this.done;
        }
    }

    public override Game1.StateType Type
    {
        get
        {
            return Game1.StateType.GUPPYCLEAR;
        }
    }

    public override void Update(float dtime)
    {
        // Smoke animates every frame, even during the input delay.
        this.smoke.Update(dtime);
        if (this.inputdelay > 0f)
        {
            this.inputdelay -= dtime;
        }
        else if (this.game.KeyPressedByPlayers("Shoot") || this.game.KeyPressedByPlayers("Back"))
        {
            this.done = true;
            this.game.ChangeGameState(Game1.StateType.TITLE, false, true);
        }
    }
}
