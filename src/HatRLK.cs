/*
 * Drives a hat that dashes sideways from its rest spot on the player, damages ships or the boss
 * its box touches, then slides back and resets. Action(1) starts the dash, Return begins the slide
 * home, and Update calls Action(0) once x reaches 0. ReadyForAction holds only while x sits at
 * homex, and damage recharges between hits.
 */
using UnityEngine;

public class HatRLK : Hat
{
    private Player player;
    private Game1 game;

    private float homex;
    private float dmg;

    /// <summary>
    /// 0 resting, 1 dashing outward, 2 sliding home.
    /// </summary>
    private int state;

    public HatRLK(Game1 g, Player p, int id)
        : base(p, id)
    {
        game = g;
        player = p;
        Action(0);
        dmg = 3.5f;
    }

    private Rect Hitbox
    {
        get
        {
            // A fixed 38 by 28 box centred on the hat's screen position, which is the player
            // position plus the local offset times player.scale.
            return new Rect(player.Position.x + (x * player.scale) - 19, player.Position.y + (y * player.scale) - 14, 38, 28);
        }
    }

    public override void Action(int id)
    {
        if (id == 0) //Reset
        {
            state = 0;
            // At player.scale 0.5 homex is -1, so the slide home (clamped at 0) stops one unit
            // short and Action(0) snaps it back.
            if (player.scale == 0.5f)
            {
                y = 38;
                x = -1;
                homex = -1;
            }
            else
            {
                homex = 0;
                y = 16;
            }
            x = homex;
            if (player.scale == 0.5f)
            {
                IMG.SetPose(1);
                IMG.SetMode(AniManager.MODE.LOOP);

            }
            else
            {
                IMG.SetPose(0);
                IMG.SetMode(AniManager.MODE.THEREANDBACK);
            }
        }
        else if (id == 1) //Strike
        {
            IMG.SetPose(2);
            state = 1;
            game.sfx.Play("meow" + game.rand.Next(6));
        }
        else if (id == 2)
        {
            // Spawns effect type 28 at the hat, drifting right at 4 while dashing and left at 4
            // while returning; friction 1 keeps that speed.
            player.WaveStage.AddImage(new ImageEffect(game, 28, player.Position + new Vector2(x, y), new Vector2(state == 1 ? 4f : state == 2 ? -4 : 0, 0), 1), false);
        }
    }
    private void Return()
    {
        IMG.SetPose(3);
        IMG.SetMode(AniManager.MODE.LOOP);
        state = 2;
    }
    public override bool ReadyForAction
    {
        get
        {
            return x == homex;
        }
    }
    public override void Update(float dtime)
    {
        // With scale at the reciprocal of player.scale (2 for a player at 0.5), the dash below
        // covers 600 screen units per second at any player size.
        if (scale != 1 / player.scale)
        {
            scale = 1 / player.scale;
        }
        IMG.Update(dtime);
        if (dmg < 3.5f)
        {
            // Recharges 1.5 per second up to 3.5, so a drop from 3.5 to 2.5 is refilled two-thirds
            // of a second later.
            dmg = Mathf.Min(3.5f, dmg + 1.5f * dtime);
        }
        if (state == 1)
        {
            x += 600 * dtime * scale;

            Rect hitbox = Hitbox;
            foreach (Ship ship in player.WaveStage.ships)
            {
                if (ship.CanCollide() && hitbox.CheckIntersect(ship.gHitbox()))
                {
                    ship.Damage(dmg, player.PID);
                    // Each hit costs 1, floored at 0.5: 3.5, 2.5, 1.5, 0.5.
                    dmg = Mathf.Max(0.5f, dmg - 1);
                    game.sfx.Play("mucus");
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
                Return();
            }

            if (x * player.scale + player.Position.x > Game1.HWIDTH)
            {
                Return();
            }
        }
        else if (state == 2)
        {
            x = Mathf.Max(0, x - 600 * dtime * scale);
            if (x == 0)
            {
                Action(0);
            }
        }
    }
}
