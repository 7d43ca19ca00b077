/*
 * A Ship enemy that alternates between gliding along its given velocity and a pause in which it
 * only creeps sideways. Each phase has its own pose and hitbox. ticker times the phases,
 * velocity.y reverses at the top and bottom edges, and SetLevel scales hp, speed and score by
 * level. In the credits, the pose instead follows the horizontal position.
 */
using System;
using System.Linq;

public class Enemy4 : Ship
{
    //Counter between state swaps
    private float ticker;

    public Enemy4(Game1 g, UnityEngine.Vector2 newvel)
        : base(g)
    {
        if (game.data.players.Any(pc => pc.HasHat(Hat.Hattr.TOPHAT)))
        {
            IMG = new AniManager("ships-bearproper", 5);
        }
        else
        {
            IMG = new AniManager("ships-bear", 5);
        }
        IMG.AddPose("0,1", 0.08f, 0.08f);
        IMG.AddPose("2,3,4,3", 0.08f, 0.08f, 0.08f, 0.08f);
        AddChild(IMG);
        pos = new UnityEngine.Vector2((Game1.WIDTH + IMG.width) / 2f, 0);
        hp = game.data.Easy ? 2 : 4.5f;
        // hpm keeps the starting hp; SetLevel sets it again after scaling hp.
        hpm = hp;
        velocity = newvel;
        score = 20;
        confetti = 20;
        state = 0;
        // Next(20, 90) excludes 90, so the first glide lasts 20 to 89 frames, about 0.33 to 1.48
        // seconds.
        ticker = ((float)game.rand.Next(20, 90)) / 60;

        //Scouter
        scouter = new FSprite("effects-scouter");
        scouter.y = 46f;
        scouter.x = 32f;
        AddChild(scouter);

        ConfigureScouterBar();
    }

    /// <summary>
    /// Levels above 30 count as 30. At level 30, hp rises 15%, speed is multiplied by 2.01 and the
    /// score of 20 becomes 78. At level 0, speed drops to 0.96 times and the score truncates to 18.
    /// </summary>
    public override void SetLevel(int level)
    {
        level = Math.Min(30, level);
        hp *= 1f + 0.005f * level;
        velocity.x *= 0.96f + 0.035f * level;
        velocity.y *= 0.96f + 0.035f * level;
        score = (int)(score * (0.9f + (0.1f * level)));
        hpm = hp;
    }

    public override UnityEngine.Rect gHitbox()
    {
        if (state == 0)
        {
            // The gliding box is 75 by 72; the pause pose uses a narrower, taller 54 by 88 box.
            return new UnityEngine.Rect(x + 5 - (IMG.width / 2), y - 12 - (IMG.height / 2), 75, 72);
        }
        return new UnityEngine.Rect(x + 16 - (IMG.width / 2), y - 6 - (IMG.height / 2), 54, 88);
    }

    public override void UpdateCredits(float dtime)
    {
        base.UpdateCredits(dtime);

        if (delay > 0) { return; }

        // Pose 1 is shown only while x is above -90 and at most 90.
        if (x > 90)
        {
            if (IMG.CurrentPose != 0)
            {
                IMG.SetPose(0);
            }
        }
        else if (x > -90)
        {
            if (IMG.CurrentPose != 1)
            {
                IMG.SetPose(1);
            }
        }
        else
        {
            if (IMG.CurrentPose != 0)
            {
                IMG.SetPose(0);
            }
        }
    }

    public override void Update(float dtime)
    {
        base.Update(dtime);

        if (delay > 0) { return; }

        IMG.Update(dtime);
        ticker = Math.Max(0, ticker - dtime);

        if (ailments[3] > 0 && velocity.x < 0)
        {
            velocity.x *= -1;
        }

        if (ticker == 0)
        {
            if (state == 0)
            {
                state = 1;
                ticker = .75f;
                IMG.SetPose(1);
            }
            else if (state == 1)
            {
                state = 0;
                // Later glides last 90 to 149 frames, about 1.5 to 2.48 seconds; each pause lasts
                // 0.75 seconds.
                ticker = ((float)game.rand.Next(90, 150)) / 60;
                IMG.SetPose(0);
            }
        }


        if (state == 0)
        {
            pos += velocity * 60f * dtime * (1f - ailments[1]);
        }
        else
        {
            if(ailments[3] > 0)
            {
                // The creep is half of velocity.x but at least 1.5 leftward: -4 gives -2, and -2
                // gives -1.5. Under ailments[3], subtracting it sends the ship right.
                x -= Math.Min(-1.5f, velocity.x/2f) * (1f - ailments[1]) * 60f * dtime;
            }
            else
            {
                x += Math.Min(-1.5f, velocity.x/2f) * (1f - ailments[1]) * 60f * dtime;
            }
        }

        //Vertical mirror
        if ((y < ((-Game1.HEIGHT + IMG.height) / 2) - 10 && velocity.y < 0)
            || (y > ((Game1.HEIGHT - IMG.height) / 2) + 10 && velocity.y > 0))
        {
            // The flip happens only while still moving outward, so a ship that is still past the
            // edge after flipping is not flipped back the next frame.
            velocity.y *= -1;
        }

        DrawLogic();

    }
}
