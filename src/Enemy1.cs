/*
 * A Ship enemy that flies left while its vertical speed swings between two limits, so its path
 * weaves up and down. The constructor picks a sprite from the players' upgrades and hats and sets
 * the starting swing direction from initstate. SetLevel then retunes the swing limit and the
 * acceleration. Each Update accelerates vertically toward the current limit, reverses on reaching
 * it, widens the limit, and moves by the velocity.
 */
using System;
using System.Linq;
using UnityEngine;

public class Enemy1 : Ship
{
    private float waverate, arclimit;
    public Enemy1(Game1 g, int initstate, float rate) : base(g)
    {
        if (game.data.players.Any(pc => pc.GetUpgrade(Upgrade.UP.BUTTS)))
        {
            IMG = new AniManager("ships-butt", 4);
            IMG.AddBasicPose(4, 0.2f);
        }
        else if (game.data.players.Any(pc => pc.HasHat(Hat.Hattr.TOPHAT)))
        {
            IMG = new AniManager("ships-buttproper", 4);
            IMG.AddBasicPose(4, 0.2f);
        }
        else
        {
            IMG = new AniManager("ships-squid", 7);
            IMG.AddBasicPose(7, 0.2f);
        }
        AddChild(IMG);
        pos = new Vector2(Game1.WIDTH / 2 + IMG.width, 0);
        hp = game.data.Easy ? 1f : 1.75f;
        state = initstate;
        // initstate 1 starts at +2, and state 1 pushes velocity.y up toward +arclimit; any other
        // value starts at -2, heading for -arclimit.
        velocity = new Vector2(-4.5f, 2 * (state == 1 ? 1 : -1 ) );
        arclimit = 3.5f;
        // rate is scaled by 60, so once multiplied by dtime in Update it is the change in vertical
        // speed per second.
        waverate = rate * 60;

        //Scouter
        scouter = new FSprite("effects-scouter");
        scouter.y = 8f;
        scouter.x = 18f;
        AddChild(scouter);

        ConfigureScouterBar();
    }

    /// <summary>
    /// Each call also adds up to 0.1 to waverate (0.01 per level, counting at most 10 levels), so
    /// repeated calls keep raising it.
    /// </summary>
    public override void SetLevel(int level)
    {
        base.SetLevel(level);
        //Descends SLIGHT faster
        if (game.data.players.Any(pc => pc.HasHat(Hat.Hattr.BOWLER)) ) //Bowler hat makes it flatter
        {
            arclimit = 2.5f;
        }
        else if (game.data.Round < 5) //On a softer curve for the first 4 levels
        {
            arclimit = 3.5f;
        }
        else
        {
            // From round 5 on, level 20 gives 3.5 + 1.5 = 5.0, while level 30 would give 5.75 and
            // is clamped to 5.5.
            arclimit = Math.Min(3.5f + (0.075f * level), 5.5f);
        }

        //Goes down/Up faster as well
        waverate += 0.01f * Math.Min(level, 10);

    }

    public override void Update(float dtime)
    {
        base.Update(dtime);

        if (delay > 0) { return; }

        IMG.Update(dtime);

        if (ailments[3] > 0 &&  velocity.x < 0)
        {
            velocity.x *= -1;
        }
        if (state == 0)
        {
            velocity.y -=waverate * dtime;
            if (velocity.y <= -arclimit)
            {
                velocity.y = -arclimit;
                state += 1;
                if(game.data.Round < 5)
                {
                    // Each turn widens the swing: with the 1.2 factor, 3.5 becomes 4.2, then 5.04,
                    // then 6.05, and then stops at the cap of 7.
                    arclimit *= 1.1f;
                }
                else
                {
                    arclimit *= 1.2f;
                }
                arclimit = Mathf.Min(7f, arclimit);
            }
        }
        else if (state == 1)
        {
            velocity.y += waverate * dtime;
            if (velocity.y >= arclimit)
            {
                velocity.y = arclimit;
                state = 0;
                if (game.data.Round < 5)
                {
                    arclimit *= 1.1f;
                }
                else
                {
                    arclimit *= 1.2f;
                }
                arclimit = Mathf.Min(7f, arclimit);
            }
        }

        // Velocity is per 60 Hz frame, hence the 60 * dtime; ailments[1] scales movement down, and
        // a value of 1 stops it.
        pos += velocity * (1f - ailments[1]) * 60 * dtime;
        DrawLogic();
    }

}
