/*
 * A Ship enemy that drifts left with growing speed and fires vertical bullets on a delay. dir
 * picks the variant. With 0, the ship has no laser child and fires one bullet up and one down
 * together. With -1 or 1, it adds a laser animation and fires a single bullet along dir. The laser
 * copies the main sprite's colour in DrawLogic, and gHitbox sets the collision rectangle inside
 * the sprite.
 */
using System.Linq;

public class Enemy3 : Ship
{

    private int shotdir;
    private float shotdelay;
    private AniManager laser;

    public Enemy3(Game1 g, int dir, float ShotDelay)
        : base(g)
    {
        if (dir == 0)
        {
            if (game.data.players.Any(pc => pc.HasHat(Hat.Hattr.TOPHAT)))
            {
                IMG = new AniManager("ships-sharkdarkproper", 6);
            }
            else
            {
                IMG = new AniManager("ships-sharkdark", 6);
            }
            IMG.AddBasicPose(6, 0.0667f);
        }
        else
        {
            if (game.data.players.Any(pc => pc.HasHat(Hat.Hattr.TOPHAT)))
            {
                IMG = new AniManager("ships-sharkproper", 4);
            }
            else
            {
                IMG = new AniManager("ships-shark", 4);
            }
            IMG.AddBasicPose(4, 0.0667f);
            laser = new AniManager((dir == -1 ? "ships-sharkdown" : "ships-sharkup"), 4);
            laser.AddBasicPose(4, 0.133f);
        }
        AddChild(IMG);
        // laser is null for dir 0, so each use of it is guarded.
        if (laser != null)
        {
            AddChild(laser);
        }
        pos = new UnityEngine.Vector2((Game1.WIDTH + IMG.width) / 2f, 0);
        hp = game.data.Easy ? 3 : 5;
        velocity = new UnityEngine.Vector2(-3, 0);
        state = 0;
        score = 18;
        confetti = 16;

        // ShotDelay is the wait before the first shot; each later shot resets it to the bullet's
        // cooldown.
        shotdelay = ShotDelay;
        shotdir = dir;

        scouter = new FSprite("effects-scouter");
        scouter.x = -8;
        scouter.y = 6;
        AddChild(scouter);

        ConfigureScouterBar();
    }

    public override UnityEngine.Rect gHitbox()
    {
        // The box is inset 8 on the left and 10 at the bottom, and is 10 narrower and 20 shorter
        // than the sprite, with its corner passed through Game1.RoundFloat.
        return new UnityEngine.Rect(
            Game1.RoundFloat(pos.x - (IMG.width / 2f) + 8),
            Game1.RoundFloat(pos.y - (IMG.height / 2f) + 10),
            IMG.width - 10,
            IMG.height - 20);
    }

    public override void Update(float dtime)
    {
        base.Update(dtime);

        if (delay > 0) { return; }

        IMG.Update(dtime);
        if(laser != null)
        {
            laser.Update(dtime);
        }

        if (ailments[3] > 0 && velocity.x < 0)
        {
            velocity.x *= -1;
        }
        pos += velocity * (1f - ailments[1]) * 60 * dtime;
        // Speed grows 1.8 per second leftward, so from -3 the ship is at -4.8 after one second;
        // while ailments[3] is positive it grows rightward instead.
        velocity.x -= (ailments[3] > 0 ? -1.8f : 1.8f ) * dtime;

        if (shotdelay > 0)
        {
            shotdelay -= dtime;
            if (shotdelay < 0) { shotdelay = 0; }
        }
        if (shotdelay <= 0)
        {

            // Shots are held back only when every player has the shark hat; if bouncy or
            // ailmentflags[3] blocks, shotdelay stays 0 and the shot is retried each frame.
            if (!game.data.players.All(pc => pc.HasHat(Hat.Hattr.SHARK)))
            {
                if (!game.data.AnyPlayer(Upgrade.UP.BOUNCY) && !ailmentflags[3])
                {
                    Bullet b = new Bullet(game, 3, pos + new UnityEngine.Vector2(6, 0));
                    // For dir 0 a second bullet is created, so the pair leave at the same moment
                    // in opposite directions.
                    if (shotdir == 0)
                    {
                        b.SetDirection(new UnityEngine.Vector2(0, -0.85f));
                        game.sfx.Play("lazor", 2);
                        wavestage.AddBullet(b);
                        b = new Bullet(game, 3, pos + new UnityEngine.Vector2(6, 0));
                        b.SetDirection(new UnityEngine.Vector2(0, 0.85f));
                        wavestage.AddBullet(b);
                        // The next delay is taken from the second bullet; both are type 3.
                        shotdelay = b.cooldown;
                    }
                    else
                    {
                        b.SetDirection(new UnityEngine.Vector2(0, shotdir));
                        game.sfx.Play("lazor", 2);
                        shotdelay = b.cooldown;
                        wavestage.AddBullet(b);
                    }
                }
            }
        }
        DrawLogic();
    }

    protected override void DrawLogic()
    {
        base.DrawLogic();
        if (laser != null)
        {
            laser.color = IMG.color;
        }
    }
}
