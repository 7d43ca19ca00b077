/*
 * A small escort ship that circles a centre point passed to Update, dies to any hit, and fires
 * bullets on its own cooldown. Each Update advances the orbit angle and places the sprite at the
 * unscaled offset, while the hitbox, pos and bullet origin use ppos plus the offset times
 * fishscale.
 */
using System;
using UnityEngine;

public class Fishlet : Ship
{
    private float cooldown; //can only shoot once this hits 0
    private float degrees; //actualy vector x,y will be set according to this

    private float fscale;
    private Vector2 hbpos;

    public Fishlet(Game1 g, int initpos, int costumeid) : base(g)
    {
        game = g;
        // Degrees use a scale where 90 is a full turn, so each initpos step of 18 is a fifth of a
        // circle; initpos 2 starts at 36, which is 144 real degrees.
        degrees = initpos * 18; //angle between is 36 degrees, so move half as far

        IMG = new AniManager("ships-fishlet"+costumeid, 0);
        AddChild(IMG);


        hp = 1;
        confetti = 8;
    }

    static double RAD = 2d * Math.PI;

    /// <summary>
    /// Any hit destroys it at once, whatever dmg is.
    /// </summary>
    public override void Damage(float dmg, int pid)
    {
        Destroy();
    }


    protected override Vector2 pos
    {
        get
        {
            return hbpos;
        }
    }

    public override Rect gHitbox()
    {
        return new Rect(hbpos.x - IMG.width*fscale/2,
                        hbpos.y - IMG.height*fscale/2,
                        IMG.width*fscale,
                        IMG.height*fscale);
    }

    public Color color
    {
        set { IMG.color = value; }
        get { return IMG.color; }
    }

    public void Update(float dtime, float fishscale, Vector2 ppos, bool shootbutton, float spacefromcenter, int playerid )
    {
        fscale = fishscale;

        if (cooldown > 0)
            cooldown = Mathf.Max(0, cooldown - dtime);

        // At 60 units per second, one 90-unit turn takes 1.5 seconds.
        degrees += (60 * dtime); //90/1.5;
        if (degrees >= 90)
        {
            degrees -= 90;
        }

        Vector2 offset = new Vector2(
            (spacefromcenter * (float)Math.Cos(degrees * RAD / 90)),
           -(spacefromcenter * (float)Math.Sin(degrees * RAD / 90)));

        x = offset.x;
        y = offset.y;

        hbpos = ppos + offset * fscale;

        // Cooldown can be tested for exactly zero because the decrement above is clamped at 0.
        if (cooldown == 0 && shootbutton)
        {
            // The bullet's own cooldown value sets how long until the next shot.
            Bullet b = new Bullet(game, 12, hbpos + new Vector2(6,0));
            b.PID = playerid;
            wavestage.AddBullet(b);
            cooldown = b.cooldown;
        }
    }

}
