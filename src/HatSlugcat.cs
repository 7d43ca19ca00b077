/*
 * Drives a hat that leaps straight up from its rest height, strikes what its box meets, then falls
 * back with a nine-segment tail dangling behind. Action(1) launches it with upward velocity and
 * Update applies gravity. Return switches to falling poses once velocity runs out or a hit lands,
 * and reaching y of 0 calls Action(0) to restore the rest height. Each frame the first tail
 * segment is pinned to the body at a per-animation-frame offset, and each later segment chases the
 * one before it.
 */
using System.Collections.Generic;
using UnityEngine;

public class HatSlugcat : Hat
{
    private Player player;
    private Game1 game;

    /// <summary>
    /// Captured from the base y in the constructor; ReadyForAction is true only while y equals it.
    /// </summary>
    private float homey;
    private float velocity;
    private float dmg;

    private bool canstrike;

    private int state;

    /// <summary>
    /// Frame before this Update's animation step, so tailanchor is recomputed only when the frame
    /// changes.
    /// </summary>
    private int prevframe;
    private Vector2 tailanchor;
    /// <summary>
    /// Player position at the end of the last Update; prevfishpos minus the current position is fed
    /// to the tail as momentum opposite to the player's motion.
    /// </summary>
    private Vector2 prevfishpos;
    private List<Tail> tails;

    public HatSlugcat(Game1 g, Player p, int id)
        : base(p, id)
    {
        homey = y;
        game = g;
        player = p;
        dmg = 5;
        tailanchor = TailAnchor();
        tails = new List<Tail>();
        tails.Add(new Tail(0, new Vector2(x, y) + tailanchor));
        // Segments start 4 units apart going down, matching Tail's rest spacing; (i - 1) / 3 gives
        // segments 1 to 3 sprite 0, 4 to 6 sprite 1 and 7 to 8 sprite 2.
        for (int i = 1; i < 9; i++)
        {
            tails.Add(new Tail((i - 1) / 3, new Vector2(x, y - (i * 4)) + tailanchor));
        }
        for (int i = 0; i < tails.Count; i++)
        {
            AddChild(tails[i]);
        }
        // The tail segments were added first, so bringing IMG forward draws the body over them.
        IMG.MoveToFront();
        prevfishpos = player.Position;
        Action(0);
    }
    public override Color color
    {
        get
        {
            return IMG.color;
        }
        // Sets the base colour and copies it onto every tail segment that differs.
        set
        {
            base.color = value;
            foreach (Tail tail in tails)
            {
                if (tail.color != value)
                {
                    tail.color = value;
                }
            }
        }
    }
    private Rect Hitbox
    {
        get
        {
            return new Rect(player.Position.x + (x * player.scale) - 19, player.Position.y + (y * player.scale) - 14, 28 * player.scale, 44 * player.scale);
        }
    }
    private Vector2 TailAnchor()
    {
        // Tail attachment offset for each animation frame; unlisted frames give no offset.
        switch (IMG.CurrentFrame)
        {
            case 0: return new Vector2(-8, -14);
            case 1: return new Vector2(-8, -14);
            case 2: return new Vector2(-7, -15);
            case 3: return new Vector2(2, -18);
            case 4: return new Vector2(0, -18);
            case 5: return new Vector2(2, -8);
            case 6: return new Vector2(2, -6);
            case 7: return new Vector2(2, -2);
            case 8: return new Vector2(2, 0);
            case 9: return new Vector2(0, 4);
            case 10: return new Vector2(0, 16);
            case 11: return new Vector2(0, 18);
            case 12: return new Vector2(2, 18);
            case 13: return new Vector2(2, 18);
            case 14: return new Vector2(0, 18);
            case 15: return new Vector2(2, 18);
            default: return new Vector2(0, 0); ;
        }
    }
    public override void Action(int id)
    {
        if (id == 0)
        {
            state = 0;
            y = homey;
            IMG.SetPose(0);
            IMG.SetMode(AniManager.MODE.LOOP);
            canstrike = false;
            for (int i = 0; i < tails.Count; i++)
            {
                if (i == 0)
                {
                    tails[i].Position = new Vector2(x, y) + tailanchor;
                }
                else
                {
                    // A tiny 0.01 time step re-lays each segment behind the one before it from the
                    // reset anchor.
                    tails[i].Update(0.01f, tails[i - 1].Position, prevfishpos - player.Position);
                }
                tails[i].SetDrawPos(new Vector2(x, y));
            }
        }
        else if (id == 1)
        {
            IMG.SetPose(1);
            state = 1; velocity = 10; canstrike = true;
        }
    }
    private void Return()
    {
        if (IMG.CurrentPose < 2)
        {
            IMG.SetPose(2);
            IMG.SetMode(AniManager.MODE.ONCE);
            tailanchor = TailAnchor();
        }
        // Cancels any remaining upward speed, so a hit while rising starts the fall at once.
        if (velocity > 0)
        {
            velocity = 0;
        }
        state = 2;
    }
    public override bool ReadyForAction
    {
        get
        {
            return y == homey;
        }
    }
    public override void Update(float dtime)
    {
        prevframe = IMG.CurrentFrame;
        IMG.Update(dtime);
        if (IMG.CurrentFrame != prevframe)
        {
            tailanchor = TailAnchor();
        }
        if (dmg < 5)
        {
            dmg = Mathf.Min(5, dmg + 1.5f * dtime);
        }
        if (state > 0)
        {
            // Dividing by player.scale evens out the on-screen rise across player sizes; velocity
            // 10 loses 18 per second, so the rise lasts about 0.56 s.
            y += 60 * velocity * dtime * (1 / player.scale);
            velocity -= 18 * dtime;
        }
        if (state == 1)
        {
            if (IMG.CurrentPose != 2 && velocity <= 0)
            {
                Return();
            }
        }
        else if (state == 2)
        {
            if (y <= 0)
            {
                Action(0);
            }
            else if (IMG.CurrentPose == 2 && IMG.AnimationFinished)
            {
                // Once the one-shot fall pose has played, pose 3 loops until landing.
                IMG.SetPose(3);
                IMG.SetMode(AniManager.MODE.LOOP);
            }
        }
        if (canstrike)
        {
            Rect hitbox = Hitbox;
            foreach (Ship ship in player.WaveStage.ships)
            {
                if (ship.CanCollide() && hitbox.CheckIntersect(ship.gHitbox()))
                {
                    ship.Damage(dmg, player.PID);
                    // A ship hit costs 2 and a boss hit 1, both floored at 0.5; recovery is 1.5
                    // per second up to 5.
                    dmg = Mathf.Max(0.5f, dmg - 2);
                    game.sfx.Play("mucus");
                    // Clearing canstrike keeps later frames of this leap from dealing more damage.
                    canstrike = false;
                    Return();
                    break;
                }
            }
            Ship boss = player.WaveStage.GetBoss;
            if (boss != null && boss.Collides(hitbox))
            {
                boss.Damage(dmg, player.PID);
                dmg = Mathf.Max(0.5f, dmg - 1);
                game.sfx.Play("mucus");
                canstrike = false;
                Return();
            }
        }
        for (int i = 0; i < tails.Count; i++)
        {
            if (i == 0)
            {
                tails[i].Position = new Vector2(x, y) + tailanchor;
            }
            else
            {
                // Each segment follows the one updated just before it, so the loop must run from 0
                // upward.
                tails[i].Update(dtime, tails[i - 1].Position, prevfishpos - player.Position);
            }
            tails[i].SetDrawPos(new Vector2(x, y));
        }
        // Stored last so the next frame's momentum is exactly this frame's player displacement.
        prevfishpos = player.Position;
    }
}
