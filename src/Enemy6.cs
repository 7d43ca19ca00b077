/*
 * A Ship enemy that runs a one-way chain of timed states: it moves in at an angle, slows to aim,
 * readies a trident, throws it as a bullet and then moves off. state indexes the chain and ticker
 * times states 0 to 3. Reaching state 5 makes IsDone true, after which Update returns at once. The
 * trident is an animated child that slides ahead before the throw and is hidden once the bullet is
 * made. proper records the top hat check so the bullet type matches the sprite.
 */
using System.Linq;

public class Enemy6 : Ship
{
    private AniManager trident;
    private float ticker;
    private bool proper;
    public Enemy6(Game1 g)
        : base(g)
    {
        if(game.data.players.Any(pc=>pc.HasHat(Hat.Hattr.TOPHAT)))
        {
            proper = true;
        }
        else
        {
            proper = false;
        }
        if(proper)
        {
            IMG = new AniManager("ships-merphyproper", 6);
            trident = new AniManager("bullets-merphydap", 3);
        }
        else
        {
            IMG = new AniManager("ships-merphy", 6);
            trident = new AniManager("bullets-merphy", 3);
        }
        trident.x = 8;
        trident.y = 17;
        IMG.AddBasicPose(4, 0.1f);
        // Pose 1 plays frames 4, 5, 5 with the last held for 1 second; state 3 runs it once and
        // throws when it finishes.
        IMG.AddPose("4,5,5", 0.09f, 0.09f, 1);
        AddChild(IMG);
        trident.AddPose("0,0", "5,5");
        trident.AddPose("1,2", 0.07f, 0.07f);
        AddChild(trident);
        // Starts just past the right edge; y is not set here.
        x = (Game1.WIDTH + IMG.width) / 2f;
        hp = game.data.Easy ? 2.5f : 4.5f;
        state = 0;
        ticker = (0.667f);
        score = 20;
        confetti = 24;
        //Scouter
        scouter = new FSprite("effects-scouter");
        scouter.y = 34f;
        scouter.x = 17f;
        AddChild(scouter);

        ConfigureScouterBar();
    }

    public override bool IsDone()
    {
        //Enemy is removed once the 'leave' part has happened
        return state == 5 || base.IsDone();
    }

    public override UnityEngine.Rect gHitbox()
    {
        return new UnityEngine.Rect(
            x - (IMG.width / 2f)+8,
            y - (IMG.height / 2f) - 2,
            IMG.width - 10,
            IMG.height - 14);
    }

    public override void Update(float dtime)
    {
        // Checked before base.Update, so an enemy in state 5 gets no further updates.
        if (IsDone()) { return; }
        base.Update(dtime);

        // The body animation runs before the delay check, so it keeps animating during the delay.
        IMG.Update(dtime);

        if (delay > 0) { return; }

        if (ticker > 0)
        {
            ticker = UnityEngine.Mathf.Max(0, ticker - dtime);
        }
        // dirmod reverses every horizontal step while ailments[3] is positive.
        int dirmod = (ailments[3] > 0 ? -1 : 1);
        //Point in the right direction
        if (state == 0)
        {
            if (ticker == 0)
            {
                state += 1;
                ticker = .75f;
            }
            // Steps are per 60 Hz frame: state 0 moves 2 sideways and 3 in y per frame, and each
            // later state moves more slowly.
            pos += new UnityEngine.Vector2(-2 * dirmod, 3) * 60f * dtime * (1f - ailments[1]);
        }
        //pause for a bit to aim
        else if (state == 1)
        {
            if (ticker == 0)
            {
                state += 1;
                ticker = (0.667f);
                trident.SetPose(1);
            }
            pos += new UnityEngine.Vector2(-.5f * dirmod, .75f) * 60f * dtime * (1f - ailments[1]);
        }
        //Fire!
        else if (state == 2)
        {
            trident.Update(dtime);
            if (ticker == 0)
            {
                state += 1;
                ticker = .75f;
                IMG.SetPose(1);
                IMG.SetMode(AniManager.MODE.ONCE);
            }
            pos += new UnityEngine.Vector2(-.25f * dirmod, .5f) * 60f * dtime * (1f - ailments[1]);
        }
        //Actually fire
        else if (state == 3)
        {
            if (trident.isVisible)
            {
                trident.Update(dtime);
                // The trident slides left at 180 units per second ahead of the throw.
                trident.x -= 180f * dtime;
            }

            // Hiding the trident means this branch runs at most once, so at most one bullet is
            // thrown; it starts at pos plus the trident's local offset.
            if (IMG.AnimationFinished && trident.isVisible)
            {
                trident.isVisible = false;
                if (!game.data.players.Any(pc => pc.GetUpgrade(Upgrade.UP.BOUNCY)) && !ailmentflags[3])
                {
                    Bullet b = new Bullet(game, proper ? 17 : 16, pos + new UnityEngine.Vector2(trident.x, trident.y));
                    Player p = game.PickPlayer();
                    if(p.Invisible)
                    {
                        // If the picked player is invisible, the throw goes straight left.
                        b.SetDirection(new UnityEngine.Vector2(-1, 0));
                    }
                    else
                    {
                        b.SetDirection(Game1.GetAngle(p.Position, pos));
                    }
                    b.SetStage(wavestage);
                    game.sfx.Play("tridentthrow");
                    wavestage.AddBullet(b);
                }
            }
            else if (ticker <= 0)
            {
                // Reached only on frames where the throw branch is not taken, once the ticker set
                // on entering state 3 has run out.
                state += 1;
                IMG.SetPose(0);
                IMG.SetMode(AniManager.MODE.LOOP);
            }
            y += 30f * dtime * (1f - ailments[1]);
        }
        else if(state == 4)
        {
            if(y > Game1.HEIGHT/2+40)
            {
                // Once y passes half the screen height plus 40, state 5 makes IsDone report true.
                state+=1;
            }
            else
            {
                pos += new UnityEngine.Vector2(-0.75f * dirmod, 2f) * 60f * dtime * (1f - ailments[1]);
            }
        }
        DrawLogic();
    }

    protected override void DrawLogic()
    {
        base.DrawLogic();
        if(trident.color != IMG.color)
        {
            trident.color = IMG.color;
        }
    }

}
