/*
 * A Ship enemy that rises from below the screen in pulses. Each thrust sets a fresh velocity that
 * decays every frame, and once vertical speed drops to 0.25 the enemy pauses for a random time
 * before thrusting again. Touching a player that can be bounced knocks the player back, slows them
 * and puts the enemy into a timed state 2 at a quarter speed; state 2 then ends in a pause. Thrust
 * and Scrunch make the state changes, and ticker times both the pause and state 2.
 */
using System;
using System.Linq;

public class Enemy7 : Ship
{
    /*
     States 
     0 = Thrust - Direction specified 
     1 = Prep - Pause counter
     */
    //Used for counting down things
    private float ticker;
    public Enemy7(Game1 g)
        : base(g)
    {
        if(game.data.players.Any(pc=>pc.HasHat(Hat.Hattr.TOPHAT)))
        {
            IMG = new AniManager("ships-yujellyproper", 8);
        }
        else
        {
            IMG = new AniManager("ships-yujelly", 8);
        }
        IMG.AddBasicPose(2, 0.1f);
        IMG.AddPose("2,3", 0.1f, 0.1f);     //Charging Phase
        IMG.AddPose("4,5,6,7", 0.075f, 0.075f, 0.075f, 0.075f);     //THRUST
        AddChild(IMG);
        //Start spawn off-screen at the bottom, pick a horizontal position too
        pos = new UnityEngine.Vector2(-Game1.WIDTH/2 + game.rand.Next(1, 11) * 60, -(Game1.HEIGHT + IMG.height) / 2f);
        // The spawn above puts x in one of ten columns 60 apart, from -WIDTH/2 + 60 to -WIDTH/2 +
        // 600, with the sprite fully below the bottom edge.
        Thrust();
        hp = game.data.Easy ? 1 : 2;
        ticker = 0;
        score = 14;
        confetti = 30;

        //Scouter
        scouter = new FSprite("effects-scouter");
        scouter.y = 16f;
        scouter.x = 28f;
        AddChild(scouter);

        ConfigureScouterBar();
    }

    public override UnityEngine.Rect gHitbox()
    {
        // A fixed 38 by 38 box, inset 4 and 18 from the sprite's corner.
        return new UnityEngine.Rect(
            x - (IMG.width / 2f) + 4,
            y - (IMG.height / 2f) + 18,
            38,
            38);
    }

    public override void Collision(Ship s)
    {
        if (!(s is Player)) { return; }
        Player p = (Player)s;
        if (!p.CanBunce) { return; }
        UnityEngine.Rect r2 = p.gHitbox();
        UnityEngine.Rect r = gHitbox();

        if(r2.CheckIntersect(r) && s.CanCollide())
        {
            p.Bunce(pos, s.Position, 12, false);
            p.AilMe(AILMENT.SLOW, 0.85f);
            //Become a lil jellyfish zone for a bit!!! They're so pretty ;9
            state = 2;
            // For 1.25 seconds the enemy moves at a quarter of unit speed in its current
            // direction, then Scrunch starts a pause.
            ticker = (1.25f);
            IMG.SetPose(2);
            game.sfx.Play("jellyfishzap");
            velocity.Normalize();
            velocity *= 0.25f;
        }
    }

    private void Thrust()
    {
        state = 0;
        velocity = new UnityEngine.Vector2(-1, 4f);
        // The speed scale is 0.6 to 1.0, so vertical speed starts between 2.4 and 4.
        velocity *= 0.6f + ((float)(game.rand.NextDouble() * 0.4));
        IMG.SetPose(0);
    }
    private void Scrunch()
    {
        state = 1;
        // Next(45, 76) gives 45 to 75 frames, 0.75 to 1.25 seconds.
        ticker = game.rand.Next(45, 76) / 60f;
        IMG.SetPose(1);
    }

    public override void Update(float dtime)
    {
        if (IsDone()) { return; }

        base.Update(dtime);

        IMG.Update(dtime);

        if (delay > 0) { return; }

        // Thrust resets x to -1, so while ailments[3] lasts this flip is applied again after every
        // thrust.
        if(ailments[3] > 0 && velocity.x < 0)
        {
            velocity.x *= -1;
        }

        if(state == 0)
        {
            pos += velocity * 60f * dtime * (1f - ailments[1]);
            // The velocity decays at 1.5 per second. At 60 frames per second each frame keeps
            // 97.5%, so a vertical speed of 4 falls to 0.25 in about 110 frames, near 1.8 seconds.
            velocity -= velocity * (1.5f * dtime);
            if(velocity.y <= 0.25f)
            {
                Scrunch();
            }
        }
        else if(state == 1)
        {
            if(ticker > 0)
            {
                ticker = UnityEngine.Mathf.Max(0, ticker - dtime);
            }
            if(ticker == 0)
            {
                Thrust();
            }
            // During the pause the leftover velocity still moves it, but no longer decays.
            pos += velocity * 60f * dtime * (1f - ailments[1]);
        }
        else if(state == 2)
        {
            if (ticker > 0)
            {
                ticker = UnityEngine.Mathf.Max(0, ticker - dtime);
            }
            if (ticker == 0)
            {
                Scrunch();
            }
            pos += velocity * 60f * dtime * (1f - ailments[1]);
        }

        DrawLogic();
    }
}
