/*
 * A submarine-style boss that enters from the right, slows to a hover, bobs vertically and fires a
 * pair of torpedoes from an upper and a lower port. The integer state drives Update: 0 is the
 * entry, 1 is the attack loop, 99 is fleeing, and 777 to 780 are the death sequence, which ends
 * when IsDone sees 780. While health is above 25% only the armor plate's rect takes damage. Below
 * that, only a small strip at the hull's left edge does. Crossing the 75%, 50% and 25% marks
 * advances the armor frame, and the last one sends the armor flying off. DrawLogic runs at the end
 * of Update to sync colors, pose and the hatch caps.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

public class Boss4 : BossShip
{
    private AniManager propellor;
    private AniManager armor;
    private AniManager heart;
    private Vector2 armorvel;
    /// <summary>
    /// Random offset currently added to pos by Shake; it is subtracted before a new one is chosen
    /// so the shakes never accumulate into drift.
    /// </summary>
    private Vector2 shakeoffset;

    /// <summary>
    /// Either 1 or -1; the sign of the vertical acceleration in Float.
    /// </summary>
    private int floatdir;
    /// <summary>
    /// Multiplier on the propellor animation's time step, set from health by SetPropFRate.
    /// </summary>
    private float proprate;
    /// <summary>
    /// Seconds until the next torpedo pair in state 1.
    /// </summary>
    private float shotdelay;
    /// <summary>
    /// Seconds the hatch caps stay visible; DrawLogic shows them while this is above zero.
    /// </summary>
    private float shooting;
    private float shaketicker;
    private float sfxticker;
    private float boomticker;
    /// <summary>
    /// Interval for the next death flash, shrunk by Flash each time it fires.
    /// </summary>
    private float nextflash;
    private bool jettisonarmor;
    /// <summary>
    /// Alternates so the steam sound plays on every other bubble sound.
    /// </summary>
    private bool steam;
    private bool exploded;

    private FSprite topcap;
    private FSprite bottomcap;

    public Boss4(Game1 g, float inithp)
        : base(g, inithp)
    {
        score = 0;
        bossscore = 2000;
        // Maximum health scales with player count through GetHPM.
        hpm = GetHPM(g.data.PlayerCount);

        IMG = new AniManager("boss-resub", 4);
        IMG.AddPose("0,1", new float[] { 0.5f, 0.1f });
        IMG.AddPose("2,3", new float[] { 0.5f, 0.1f });

        heart = new AniManager("boss-resubcore", 3);
        heart.AddBasicPose(3, 0.12f);
        heart.x = -103f;
        heart.y = -28f;

        propellor = new AniManager("boss-resubprop", 3);
        propellor.AddBasicPose(3, 0.2f);
        // The propellor sits at the image's right edge.
        propellor.x = IMG.width / 2f;
        propellor.y = -30f;
        SetPropFRate();

        armor = new AniManager("boss-resubarmor", 3);
        armor.AddBasicPose(3, 1f);
        // A boss created with 25% health or less starts with no visible armor.
        armor.isVisible = hp / hpm > 0.25f;
        armor.x = -112f;
        armor.y = -28f;

        // Starts 136 units right of Game1.HWIDTH and drifts left and slightly up until state 0
        // brakes it.
        pos = new Vector2(Game1.HWIDTH + 136, 10f);
        state = 0;
        velocity = new Vector2(-3.7f, -1.4f);
        floatdir = 1;
        shotdelay = 0.05f;
        shooting = 0f;
        shaketicker = 0f;
        shakeoffset = Vector2.zero;
        confetti = 64;

        SetArmorFrame();
        steam = true;
        sfxticker = 0f;
        AddChild(propellor);
        AddChild(IMG);
        AddChild(heart);
        AddChild(armor);

        nextflash = 1f;
        exploded = false;

        topcap = new FSprite("boss-resubflap0");
        topcap.x = -84f;
        topcap.y = 8f;
        topcap.isVisible = false;
        AddChild(topcap);

        bottomcap = new FSprite("boss-resubflap1");
        bottomcap.x = -84f;
        bottomcap.y = -62f;
        bottomcap.isVisible = false;
        AddChild(bottomcap);
    }

    public static float GetHPM(int PlayerCount)
    {
        // Grows by 1.6 times per extra player: 90 for one player, 144 for two, about 230 for
        // three.
        return 90f * (float)Math.Pow(1.6f, PlayerCount - 1);
    }

    public static float BoostHP(int PlayerCount, float currenthp)
    {
        // Keeps the same health fraction under the next player count's maximum: for example, 45 of
        // 90 with one player becomes 72 of 144 with two.
        return currenthp / GetHPM(PlayerCount) * GetHPM(PlayerCount + 1);
    }

    public override bool IsDone()
    {
        // Reached only after BossDeathComplete has been called at the end of state 779.
        return state == 780;
    }

    public override void Collision(Ship s)
    {
        // States above 10 (fleeing or dying) have no contact effect.
        if (state > 10)
        {
            return;
        }
        if (!CanCollide() || !s.CanCollide() || s.IsDone())
        {
            return;
        }
        if (!gHitbox().CheckIntersect(s.gHitbox()))
        {
            return;
        }
        // Contact destroys the other ship; the boss itself takes no damage here.
        s.Destroy();
    }

    public override void Collision(Bullet b)
    {
        if (state > 10)
        {
            return;
        }
        if (!CanCollide())
        {
            return;
        }
        if (!b.CanHit)
        {
            return;
        }
        Rect r;
        // The weak spot moves: it is the armor plate's rect above 25% health, then a 20 by 64
        // strip at the image's left edge.
        if (hp / hpm > 0.25f)
        {
            r = new Rect(x + armor.x - armor.width / 2f, y + armor.y - armor.height / 2f, armor.width, armor.height);
        }
        else
        {
            r = new Rect(x - IMG.width / 2f, (y - IMG.height / 2f) + 12f, 20f, 64f);
        }
        if (!r.CheckIntersect(b.gHitbox()))
        {
            // A bullet that misses the weak spot but hits either hull box is consumed without
            // dealing damage.
            if (gHitbox().CheckIntersect(b.gHitbox()) || gOtherHitbox().CheckIntersect(b.gHitbox()))
            {
                b.Strikes(false);
            }
        }
        else
        {
            // Bullet kind 7 deals half damage and kind 4 deals one and a half times damage.
            if (b.BID == 7)
            {
                Damage(b.Damage / 2f, b.PID);
            }
            else if (b.BID == 4)
            {
                Damage(b.Damage * 1.5f, b.PID);
            }
            else
            {
                Damage(b.Damage, b.PID);
            }
            // Strikes receives whether this hit brought health to zero.
            b.Strikes(hp == 0f);
        }
    }

    public override bool Collides(Rect shb)
    {
        
        Rect r;
        if (hp / hpm > 0.25f)
        {
            r = new Rect(x + armor.x - armor.width / 2f, y + armor.y - armor.height / 2f, armor.width, armor.height);
        }
        else
        {
            r = new Rect(x - IMG.width / 2f, (y - IMG.height / 2f) + 12f, 20f, 64f);
        }
        // Uses the same weak-spot rect as the bullet collision, so only that area counts.
        return CanCollide() && r.CheckIntersect(shb);
    }

    public override void Destroy()
    {
        // The guard makes Destroy run once; because state is set before the loop, a repeated call
        // returns with no effect.
        if (state < 777)
        {
            hp = 0f;
            state = 777;
            // Every ship still alive in the wave stage is destroyed along with the boss, including
            // any torpedoes in flight.
            foreach (Ship s in wavestage.ships)
            {
                if (s.HP > 0f)
                {
                    s.Destroy();
                }
            }
        }
    }

    public override void Flee()
    {
        // State 99 brakes the vertical drift and accelerates the boss to the right.
        state = 99;
    }

    public void DamageArmor()
    {
        SetArmorFrame();
        game.sfx.Play("enemydeath" + game.rand.Next(1, 4));
        // The check reads current health, so even a single hit that crosses several marks down to
        // 25% or below still jettisons the armor.
        if (hp / hpm <= 0.25f)
        {
            jettisonarmor = true;
            armorvel = new Vector2(-0.75f, 0f);
        }
        CreateConfetti(game, wavestage, new Vector2(x + armor.x, y + armor.y), 16);
    }

    public override void Damage(float dmg, int pid)
    {
        if (state > 10 || hp <= 0f)
        {
            return;
        }
        base.Damage(dmg, true, pid);
        SetPropFRate();
        float afterper = HP / HPM;
        // Rebuilds the pre-hit fraction by adding dmg back. For example, with hpm 90, going from
        // 70 to 65 moves the fraction from 0.78 to 0.72 and crosses the 75% mark.
        float beforeper = (HP + dmg) / HPM;
        // The else-if chain handles at most one mark per hit, and SetArmorFrame inside DamageArmor
        // still picks the frame from current health.
        if (afterper <= 0.75f && beforeper > 0.75f)
        {
            DamageArmor();
        }
        else if (afterper <= 0.5f && beforeper > 0.5f)
        {
            DamageArmor();
        }
        else if (afterper <= 0.25f && beforeper > 0.25f)
        {
            DamageArmor();
        }
        if (hp <= 0f)
        {
            bossstage.BossDefeated(bossscore, pid, pos - new Vector2(IMG.width / 2f, 0f));
        }
    }

    public override Rect gHitbox()
    {     
        // Main hull box, used for ship contact and for absorbing bullets away from the weak spot.
        return new Rect(x - IMG.width / 2f + 8f, y - IMG.height / 2f, IMG.width - 12f, 44f);
    }

    /// <summary>
    /// Second hull box that only absorbs bullets.
    /// </summary>
    private Rect gOtherHitbox()
    {
        return new Rect(x - IMG.width / 2f + 56f, (y + IMG.height / 2f) - 60f, 50f, 36f);
    }

    private void SetPropFRate()
    {
        // The rate falls stepwise as health drops: 1.75 between 60% and 80%, 1.5 at half health,
        // and 1 below 20%.
        float per = hp / hpm;
        if (per > 0.8f)
        {
            proprate = 2.25f;
        }
        else if (per > 0.8f)
        {
            proprate = 2f;
        }
        else if (per > 0.6f)
        {
            proprate = 1.75f;
        }
        else if (per > 0.4f)
        {
            proprate = 1.5f;
        }
        else if (per > 0.2f)
        {
            proprate = 1.25f;
        }
        else
        {
            proprate = 1f;
        }
    }

    private void SetArmorFrame()
    {
        float per = HP / HPM;
        if (per > 0.75f)
        {
            armor.CurrentFrame = 0;
        }
        else if (per > 0.5f)
        {
            armor.CurrentFrame = 1;
        }
        else
        {
            armor.CurrentFrame = 2;
        }
    }

    private void Float(float dtime)
    {
        // Velocity accelerates at 1.5 per second toward floatdir until it exceeds 1.25 that way,
        // then reverses, which gives a bob up and down.
        velocity.y += 1.5f * floatdir * dtime;
        if (velocity.y * floatdir > 1.25f)
        {
            floatdir *= -1;
        }
        // Velocities are per-frame values, so they are scaled by 60 times dtime.
        y += velocity.y * 60f * dtime;
    }

    private void Shake(float dtime)
    {
        shaketicker = Mathf.Max(0f, shaketicker - dtime);
        if (shaketicker == 0f)
        {
            pos -= shakeoffset;
            shaketicker = 0.05f;
            // Next(5) minus 2 gives a whole offset from -2 to 2 on each axis, renewed every 0.05
            // seconds.
            shakeoffset = new Vector2(game.rand.Next(5) - 2, game.rand.Next(5) - 2);
            pos += shakeoffset;
        }
    }

    private void TogglePose()
    {
        // Switches between poses 0 and 1 without restarting the frame or ticker.
        IMG.SetPose(1 - IMG.CurrentPose, IMG.CurrentFrame, IMG.CurrentTicker, 1);
    }

    private void Flash(float dtime)
    {
        sfxticker += dtime;
        if (flash > 0f)
        {
            flash = Mathf.Max(0f, flash - dtime);
        }
        else
        {
            if (nextflash > 0.05f)
            {
                // Each flash is 15% shorter than the last, from 0.85 then 0.72, until it reaches
                // the 0.05 floor.
                nextflash = Mathf.Max(0.05f, nextflash * 0.85f);
            }
            flash = nextflash;

            wavestage.AddImage(new ImageEffect(game, 8, pos + new Vector2(game.rand.Next(200) - IMG.width / 2f - 10f, game.rand.Next(88) + 40 - IMG.height / 2f), new Vector2(0f, -1f), 1f), true);
            TogglePose();

            // Sounds are limited to one burst per 0.05 seconds even when flashes are shorter.
            if (sfxticker > 0.05f)
            {
                sfxticker = 0f;
                if (steam)
                {
                    game.sfx.Play("bubblesteam");
                }
                game.sfx.Play("bubble" + (game.rand.Next(4) + 1));
                steam = !steam;
            }
        }
    }

    public override void UpdateCredits(float dtime)
    {
        // During credits only the propellor and heart animate.
        base.UpdateCredits(dtime);
        propellor.Update(dtime);
        heart.Update(dtime);
    }

    public override void Update(float dtime)
    {
        propellor.Update(dtime * proprate);
        heart.Update(dtime);
        IMG.Update(dtime);

        // Jettisoned armor falls under 6 per second of gravity while drifting left and blinks each
        // frame, until it is below -400.
        if (jettisonarmor && armor.y > -400f)
        {
            armorvel.y -= 6f * dtime;
            armor.x += armorvel.x * 60f * dtime;
            armor.y += armorvel.y * 60f * dtime;
            armor.isVisible = !armor.isVisible;
        }
        if (flash > 0f)
        {
            flash = Mathf.Max(0f, flash - dtime);
        }

        if (state == 0)
        {
            pos += velocity * 60f * dtime;
            Float(dtime);

            // Once past x 234, horizontal speed decays by 3 times itself per second. When it is
            // slower than 0.5 the boss stops and starts attacking.
            if (x < 234f && velocity.x < 0f)
            {
                velocity.x -= 3f * velocity.x * dtime;
                if (velocity.x > -0.5f)
                {
                    velocity.x = 0f;
                    state++;
                }
            }
        }
        else if (state == 1)
        {
            if (shooting > 0f)
            {
                shooting = Mathf.Max(0f, shooting - dtime);
            }
            Float(dtime);
            shotdelay = Mathf.Max(0f, shotdelay - dtime);
            if (shotdelay == 0f)
            {
                // The last torpedo argument is 0.5 at full health and rises to 1 at zero health.
                wavestage.AddShip(new Torpedo(game, 1, pos + new Vector2(-80f, 14f), 2, 1f - HP / HPM * 0.5f));
                for (int i = -3; i <= 3; i++)
                {
                    wavestage.AddImage(new ImageEffect(game, 8, pos + new Vector2(-80f, 6f), new Vector2(i * 0.5f, -0.5f), 0.95f), true);
                }
                wavestage.AddShip(new Torpedo(game, 2, pos + new Vector2(-80f, -74f), 2, 1f - HP / HPM * 0.5f));
                for (int j = -3; j <= 3; j++)
                {
                    wavestage.AddImage(new ImageEffect(game, 8, pos + new Vector2(-80f, -66f), new Vector2(j * 0.5f, 0.5f), 0.95f), true);
                }
                // The pair interval is 1.1 seconds at full health, dropping to 0.8 at 25%.
                shotdelay = 0.7f + 0.4f * (hp / hpm);
                game.sfx.Play("torpedorelease");
            }
            else
            {
                // The hatch opens 0.17 seconds before a shot and, set to shotdelay plus 0.18,
                // stays open 0.18 seconds after it.
                if (shotdelay < 0.17f && shooting == 0f)
                {
                    shooting = shotdelay + 0.18f;
                }
            }
        }
        else if (state == 99)
        {
            if (velocity.y != 0f)
            {
                velocity.y -= 1.5f * velocity.y * dtime;
                if (Math.Abs(velocity.y) < 0.2f)
                {
                    velocity.y = 0f;
                }
            }
            velocity.x += 12f * dtime;
            pos += velocity * 60f * dtime;
        }
        else if (state == 777)
        {
            // Heading comes from Game1.GetAngle between the origin and pos, at speed 1.5, and
            // starts a 0.6-second flash.
            velocity = Game1.GetAngle(new Vector2(0f, 0f), pos) * 1.5f;
            flash = 0.6f;
            state++;
        }
        else if (state == 778)
        {
            pos += velocity * 60f * dtime;
            Shake(dtime);
            Flash(dtime);
            // When x reaches 0 the boss halts and waits a 2-second delay before the blast
            // countdown.
            if (x <= 0f)
            {
                boomticker = 3.33f;
                state++;
                delay = 2f;
            }
        }
        else if (state == 779)
        {
            if (!exploded)
            {
                Shake(dtime);
                Flash(dtime);
            }
            if (delay > 0f)
            {
                delay = Mathf.Max(0f, delay - dtime);
                // Effect 19 is added and the explosion sound plays at fixed points in the
                // countdown, as reported by Game1.Passed.
                if (Game1.Passed(dtime, delay, 0.45f, false))
                {
                    wavestage.AddImage(new ImageEffect(game, 19, pos + new Vector2(0f, -14f), Vector2.zero, 1f), true);
                }
                if (Game1.Passed(dtime, delay, 0.2f, false))
                {
                    game.sfx.Play("subexplosion");
                }
                // The early return also skips DrawLogic until the delay ends.
                return;
            }
            boomticker = Mathf.Max(0f, boomticker - dtime);
            // The blast happens about 0.53 seconds into the 3.33-second countdown: the sprites are
            // removed, four burst effects and 80 confetti pieces are added, and shaking stops.
            if (Game1.Passed(dtime, boomticker, 2.8f, false))
            {
                RemoveAllChildren();
                wavestage.AddImage(new ImageEffect(game, 20, pos, Vector2.zero, 1f), false);
                wavestage.AddImage(new ImageEffect(game, 9, pos, new Vector2(1f, 1f), 0.975f), true);
                wavestage.AddImage(new ImageEffect(game, 9, pos, new Vector2(1f, -1f), 0.975f), true);
                wavestage.AddImage(new ImageEffect(game, 9, pos, new Vector2(-1f, -1f), 0.975f), true);
                wavestage.AddImage(new ImageEffect(game, 9, pos, new Vector2(-1f, 1f), 0.975f), true);
                exploded = true;
                for (int c = 0; c < 80; c++)
                {
                    wavestage.AddConfetti(pos + new Vector2(0f, -10f), new Vector2((float)game.rand.NextDouble() * 2f - 1f, (float)game.rand.NextDouble() * 2f - 1f) * 10f, 0.945f + (float)game.rand.NextDouble() * 0.04f, 4f);
                }
            }
            // When the countdown ends the stage is told the death is complete, and state 780 makes
            // IsDone true.
            if (boomticker == 0f)
            {
                bossstage.BossDeathComplete();
                state++;
            }
        }
        DrawLogic();
    }

    protected override void DrawLogic()
    {
        if (game.bg.Flashing)
        {
            IMG.color = Color.black;
            topcap.color = Color.black;
            bottomcap.color = Color.black;
            heart.color = Color.black;
            armor.color = Color.black;
        }
        else
        {
            // The armor turns red while a hit flash is active, unless it is being jettisoned.
            if (jettisonarmor || flash == 0f)
            {
                armor.color = Color.white;
            }
            else
            {
                armor.color = Color.red;
            }
            IMG.color = Color.white;
            topcap.color = Color.white;
            bottomcap.color = Color.white;
            heart.color = Color.white;
        }

        // At 15 health or below (an absolute amount, not a fraction) the pose follows the flash:
        // pose 1 while flashing, pose 0 otherwise.
        if (hp <= 15f && hp > 0f)
        {
            if (IMG.CurrentPose != ((flash > 0f) ? 1 : 0))
            {
                TogglePose();
            }
        }

        if (shooting > 0f && !topcap.isVisible)
        {
            topcap.isVisible = true;
            bottomcap.isVisible = true;
        }
        else if (shooting == 0f && topcap.isVisible)
        {
            topcap.isVisible = false;
            bottomcap.isVisible = false;
        }
    }
}
