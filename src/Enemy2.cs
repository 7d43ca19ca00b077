/*
 * A Ship enemy that flies in from the right, alternating leftward glides with short rightward hops
 * up or down, and fires aimed shots on a cooldown. ticker times the two movement states and
 * shotdelay times the shots. Both count down in Update and are clamped at 0, so the equality tests
 * can fire. The first shot comes after a random 0.3 to 1.5 seconds, and later ones after each
 * bullet's cooldown.
 */
using System.Linq;

public class Enemy2 : Ship
{
    private int direction;
    private float shotdelay, ticker;
    public Enemy2(Game1 g)
        : base(g)
    {
        if (game.data.players.Any(pc => pc.HasHat(Hat.Hattr.TOPHAT) ) )
        {
            IMG = new AniManager("ships-pelicanproper", 4);
        }
        else
        {
            IMG = new AniManager("ships-pelican", 4);
        }
        IMG.AddBasicPose(4, 0.084f);
        AddChild(IMG);
        pos = new UnityEngine.Vector2((Game1.WIDTH + IMG.width) / 2f, 0);
        hp = game.data.Easy ? 2.5f : 4.5f;
        velocity = new UnityEngine.Vector2(-5, 0);
        state = 0;
        ticker = 1f;
        direction = 0;
        score = 16;
        confetti = 12;

        shotdelay = (float)game.rand.NextDouble() * 1.2f + .3f;

        //Scouter
        scouter = new FSprite("effects-scouter");
        scouter.y = 2f;
        scouter.x = 8f;
        AddChild(scouter);

        ConfigureScouterBar();
    }

    public override void Update(float dtime)
    {
        base.Update(dtime);
        if (delay > 0) { return; }
        IMG.Update(dtime);
        // The first switch to a hop comes after 1 second, and every switch sets ticker again.
        if (ticker > 0)
        {
            ticker -= dtime;
            if (ticker < 0) { ticker = 0; }
        }

        if (ailments[3] > 0 && velocity.x < 0)
        {
            velocity.x *= -1;
        }

        pos += velocity * (1f - ailments[1]) * 60 * dtime;

        if (shotdelay > 0) 
        {
            shotdelay -= dtime; 
            if (shotdelay < 0) { shotdelay = 0; }
        }
        // While any check below blocks the shot, shotdelay stays 0 and the shot is retried every
        // frame.
        if (shotdelay == 0)
        {
            //Shoot things!
            if (pos.x > -Game1.WIDTH/4 )
            {
                if (!game.data.players.Any(pc => pc.Invisible))
                {
                    //No firing if they have bouncy
                    if (!game.data.players.Any(pc => pc.GetUpgrade(Upgrade.UP.BOUNCY)) && !ailmentflags[3])
                    {
                        Bullet b = new Bullet(game, 2, pos + new UnityEngine.Vector2(45, 0));
                        // The shot is aimed from the ship toward one player picked by the game.
                        b.SetDirection(Game1.GetAngle(game.PickPlayer().Position, pos));
                        game.sfx.Play("eggshot");
                        shotdelay = b.cooldown;
                        wavestage.AddBullet(b);
                    }
                }
            }
        }


        if (state == 0 && ticker == 0)
        {
            ticker = 0.33f;
            state += 1;
            velocity.x = 2;
            // Within 90 units of the top or bottom, the hop heads back toward the middle;
            // otherwise Next(2) * 2 - 1 maps 0 to -1 and 1 to +1.
            if (pos.y > (Game1.HEIGHT / 2) - 90)
            { direction = -1; }
            else if (pos.y < (-Game1.HEIGHT / 2) + 90)
            { direction = 1; }
            else
            { direction = game.rand.Next(2) * 2 - 1; }
            velocity.y = 3.5f * direction;
        }
        else if (state == 1 && ticker == 0)
        {
            if (pos.x > 0)
            {
                ticker = .75f;
            }
            else
            {
                // Once the ship is left of centre, the 60 second wait keeps it gliding left from
                // then on.
                ticker = 60f;
            }
            state -= 1;
            // Glides after the first use -4 rather than the starting -5.
            velocity.x = -4;
            velocity.y = 0;
        }



        DrawLogic();
    }

}
