/*
 * A Ship enemy that drifts left, gathering leftward speed over time, and fires a spread of three
 * bullets whenever its delay runs out. A short pose change before each volley acts as a tell. The
 * tail is a separate animated child. Its offset depends on Game1.Spooky, and its colour is copied
 * from the main sprite in DrawLogic. shotdelay counts down to the volley, shooting times the tell
 * pose, and SetLevel passes a much lower level to the base class.
 */
using System;
using System.Linq;

public class Enemy5 : Ship
{
    //Counter between the orb firing
    private float shotdelay, shooting;
    private AniManager tail;
    private UnityEngine.Vector2 tailpos;

    public Enemy5(Game1 g, float ShotDelay)
        : base(g)
    {
        tail = new AniManager("ships-kittysubtail", 6);
        tail.AddPose("0,1,2,3,4,5,4,3,2,1", 0.07f, 0.07f, 0.07f, 0.07f, 0.07f, 0.07f, 0.07f, 0.07f, 0.07f, 0.07f);
        if (Game1.Spooky)
        {
            tail.x = 30;
            tail.y = 8;
        }
        else
        {
            tail.x = 42;
            tail.y = -20;
        }
        // tail is added before IMG, so IMG comes after it among the children.
        AddChild(tail);

        if (game.data.players.Any(pc => pc.HasHat(Hat.Hattr.TOPHAT)))
        {
            IMG = new AniManager("ships-kittysubproper", 3);
        }
        else
        {
            IMG = new AniManager("ships-kittysub", 3);
        }
        IMG.AddPose("0,1", 0.133f, 0.133f);
        IMG.AddPose("2,2", "1,1");
        AddChild(IMG);
        pos = new UnityEngine.Vector2((Game1.WIDTH + IMG.width) / 2f, 0);
        hp = game.data.Easy ? 3 : 6;
        velocity = new UnityEngine.Vector2(-2.25f, 0);
        state = 0;
        score = 24;
        confetti = 16;

        // ShotDelay sets when the first volley comes; each volley resets it to a bullet's
        // cooldown.
        shotdelay = ShotDelay;

        scouter = new FSprite("effects-scouter");
        scouter.y = 13f;
        scouter.x = 24f;
        AddChild(scouter);

        ConfigureScouterBar();
        shooting = 0f;
    }

    public override UnityEngine.Rect gHitbox()
    {
        return new UnityEngine.Rect(
            x - (IMG.width / 2f) + 2,
            y - (IMG.height / 2f) + 2,
            IMG.width - 4,
            IMG.height - 6);
    }

    public override void SetLevel(int level)
    {
        // The level drops by 15 with a floor of 1: level 20 becomes 5, and any level up to 16
        // becomes 1.
        base.SetLevel(Math.Max(1, level - 15));
    }


    public override void UpdateCredits(float dtime)
    {
        base.UpdateCredits(dtime);

        // In the credits, the tail keeps animating alongside the base update.
        tail.Update(dtime);
    }

    public override void Update(float dtime)
    {
        base.Update(dtime);

        if (delay > 0) { return; }

        IMG.Update(dtime);
        tail.Update(dtime);

        // shooting counts down the 0.333 second tell; when it reaches 0, the pose returns to 0.
        if (shooting > 0)
        {
            shooting = UnityEngine.Mathf.Max(0, shooting - dtime);
            if(shooting == 0)
            {
                IMG.SetPose(0);
            }
        }

        if (ailments[3] > 0 && velocity.x < 0)
        {
            velocity.x *= -1;
        }

        // Velocity is in units per 60 Hz frame, hence the * 60 * dtime; it drifts by 0.3 per
        // second (0.005 a frame).
        pos += velocity * (1f - ailments[1]) * 60 * dtime;
        velocity.x -= (ailments[3] > 0 ? -0.3f : 0.3f) * dtime;

        if (shotdelay > 0)
        {
            shotdelay = Math.Max(0, shotdelay - dtime);
            // When Game1.Passed reports the 0.1667 mark for this frame, the tell pose starts ahead
            // of the volley.
            if (Game1.Passed(dtime, shotdelay, 0.1667f, false))
            {
                shooting = 0.333f;
                IMG.SetPose(1);
            }
            
        }
        if (shotdelay == 0)
        {

            //Shoot things!
            if (!game.data.players.All(pc => pc.HasHat(Hat.Hattr.CAT)))
            {
                // Volleys are skipped when every player has the cat hat; if bouncy or
                // ailmentflags[3] blocks, shotdelay stays 0 and the volley is retried each frame.
                if (!game.data.players.Any(pc => pc.GetUpgrade(Upgrade.UP.BOUNCY)) && !ailmentflags[3])
                {
                    game.sfx.Play("torpedorelease");
                    // All three bullets start at pos offset by (-30, -16). This one goes straight
                    // left at 6, and the other two go at -5 with -4.65 and +4.65 vertically.
                    Bullet b = new Bullet(game, 11, pos - new UnityEngine.Vector2(30, 16));
                    b.Velocity = new UnityEngine.Vector2(-6, 0);
                    shotdelay = b.cooldown;
                    // Next(9) gives 0 to 8 and the loop runs down to 0 inclusive, so each bullet's
                    // animation is advanced 1 to 9 times and the three are out of step.
                    for (int i = game.rand.Next(9); i >= 0; i--)
                    {
                        b.IMG.Update(dtime);
                    }
                    b.SetStage(wavestage);
                    wavestage.AddBullet(b);
                    b = new Bullet(game, 11, pos - new UnityEngine.Vector2(30, 16));
                    b.Velocity = new UnityEngine.Vector2(-5, -4.65f);
                    for (int i = game.rand.Next(9); i >= 0; i--)
                    {
                        b.IMG.Update(dtime);
                    }
                    b.SetStage(wavestage);
                    wavestage.AddBullet(b);
                    b = new Bullet(game, 11, pos - new UnityEngine.Vector2(30, 16));
                    b.Velocity = new UnityEngine.Vector2(-5, 4.65f);
                    b.SetStage(wavestage);
                    for (int i = game.rand.Next(9); i >= 0; i--)
                    {
                        b.IMG.Update(dtime);
                    }
                    wavestage.AddBullet(b);
                }
            }
        }

        DrawLogic();
    }

    protected override void DrawLogic()
    {
        base.DrawLogic();

        if (tail.color != IMG.color)
        {
            tail.color = IMG.color;
        }
    }

}
