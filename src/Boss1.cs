/*
 * Drives a submarine boss through a numbered state machine: 0 glides on screen, 1 fires torpedo
 * pairs, 99 flees right, and 777 to 780 play the death sequence, after which IsDone reports true.
 * Max health grows with player count, and the fraction hp/hpm picks the weak point, the propeller
 * speed and the armor frame. Damage removes armor at the 75, 50 and 25 percent marks, and at 25
 * percent the plate falls away. Once it is gone, the small exposed hitbox becomes the target.
 * Collision checks and damage are ignored whenever state is above 10, which covers fleeing and
 * dying.
 */
using System;
using UnityEngine;

public class Boss1 : BossShip
{
    AniManager propellor;
    AniManager armor;
    FSprite topcap;
    FSprite bottomcap;

    Vector2 armorvel;
    Vector2 shakeoffset;

    int floatdir;
    float proprate;
    float shotdelay;
    float shooting;
    
    float shaketicker;
    float sfxticker;
    float boomticker;
    float nextflash;

    bool jettisonarmor;
    bool steam;
    bool exploded;

    public Boss1( Game1 g, float inithp ) : base( g, inithp )
    {
        score = 0;
        bossscore = 1000;
        // Max health depends on how many players are present when the boss is built.
        hpm = GetHPM( g.data.PlayerCount );

        IMG = new AniManager( "boss-sub", 2 );
        IMG.AddBasicPose( 2, 1f );

        propellor = new AniManager( "boss-subprop", 3 );
        propellor.AddBasicPose( 3, 0.2f );
        propellor.x = IMG.width / 2f;
        propellor.y = -30f;

        SetPropFRate();

        armor = new AniManager( "boss-subarmor", 3 );
        armor.AddBasicPose( 3, 1f );
        // A boss created at or below a quarter of its max health starts with its armor already
        // hidden.
        armor.isVisible = hp/hpm > 0.25f;
        armor.x = -109f;
        armor.y = -31f;

        pos = new Vector2( ( Game1.WIDTH + IMG.width + armor.width ) / 2f , 10 );
        state = 0;
        velocity = new Vector2( -3.5f, -1.4f );

        floatdir = 1;
        shotdelay = 0.05f;
        shooting = 0f;

        shaketicker = 0f;
        shakeoffset = Vector2.zero;

        confetti = 64;
        SetArmorFrame();

        steam = true;
        sfxticker = 0f;

        // Children are added propeller first and armor last, so the armor draws over the hull and
        // the hull over the propeller.
        AddChild( propellor );
        AddChild( IMG );
        AddChild( armor );

        nextflash = 1f;
        exploded = false;

        topcap = new FSprite("boss-subflap0");
        topcap.x = -79f;
        topcap.y = 5f;
        topcap.isVisible = false;
        AddChild(topcap);

        bottomcap = new FSprite("boss-subflap1");
        bottomcap.x = -79f;
        bottomcap.y = -65f;
        bottomcap.isVisible = false;
        AddChild(bottomcap);
    }

    /// <summary>
    /// Max health is 45 times 1.6 for each extra player, for example 45 for one player, 72 for two
    /// and 115.2 for three.
    /// </summary>
    public static float GetHPM( int PlayerCount )
    {
        return 45f * (float)System.Math.Pow(1.6f,PlayerCount-1);
    }

    /// <summary>
    /// Keeps the same health fraction under the new player count, for example 30 of 45 with one
    /// player becomes 30/45*72 = 48 when a second player joins.
    /// </summary>
    public static float BoostHP( int PlayerCount, float currenthp )
    {
        return currenthp / GetHPM( PlayerCount ) * GetHPM( PlayerCount+1 ) ;
    }

    override public bool IsDone()
    {
        // 780 is reached only after the death sequence calls BossDeathComplete.
        return state == 780;
    }

    override public void Collision( Ship s )
    {
        if( state > 10 )
            return;

        if( CanCollide()
         && s.CanCollide()
         && !s.IsDone()
         && RXRectExtensions.CheckIntersect( gHitbox(), s.gHitbox() ) )
        {
            s.Destroy();
        }
    }

    override public void Collision( Bullet b )
    {
        if( state > 10 )
            return;

        if( !CanCollide() )
            return;

        if( !b.CanHit )
            return;

        Rect hitbox;

        // While armor remains, only the armor plate takes damage, and after that only a 20 by 64
        // strip at the hull's left edge does.
        if( hp/hpm > 0.25f )
        {
            hitbox = new Rect(   x + armor.x - armor.width / 2f,
                                 y + armor.y - armor.height / 2f,
                                 armor.width,
                                 armor.height );
        }
        else
        {
            hitbox = new Rect(   x - IMG.width/2f,
                                 y - IMG.height / 2f + 12f,
                                 20,
                                 64f );
        }


        if( RXRectExtensions.CheckIntersect( hitbox, b.gHitbox() ) )
        {
            // Bullets with BID 7 deal half damage here and BID 4 deal one and a half times their
            // damage.
            if( b.BID == 7 )
            {
                Damage( b.Damage/2f, b.PID );
            }
            else if( b.BID == 4 )
            {
                Damage( b.Damage*1.5f, b.PID );
            }
            else
            {
                Damage( b.Damage, b.PID );
            }

            b.Strikes( hp == 0 );
        }
        else
        {
            // A bullet that misses the weak point but touches either body box is used up without
            // doing any damage.
            if( RXRectExtensions.CheckIntersect( gHitbox(), b.gHitbox() )
                || RXRectExtensions.CheckIntersect( gOtherHitbox(), b.gHitbox() ) )
            {
                b.Strikes( false );
            }
        }
    }

    /// <summary>
    /// Uses the same armor or exposed-strip choice as bullet collision, gated by CanCollide.
    /// </summary>
    override public bool Collides( Rect shb )
    {
        Rect hitbox;

        if( hp/hpm > 0.25f )
        {
            hitbox = new Rect(   x + armor.x - armor.width / 2f,
                                 y + armor.y - armor.height / 2f,
                                 armor.width,
                                 armor.height );
        }
        else
        {
            hitbox = new Rect(   x - IMG.width/2f,
                                 y - IMG.height / 2f + 12f,
                                 20,
                                 64f );
        }

        return CanCollide() && RXRectExtensions.CheckIntersect( hitbox ,shb );
    }

    override public void Destroy()
    {
        // The state check lets the death sequence start only once. Since hp is zeroed first, this
        // boss, if it is in the ship list, is skipped by the HP check below.
        if( state < 777 )
        {
            hp = 0f;
            state = 777;

            foreach( Ship s in wavestage.ships )
            {
                if( s.HP > 0f )
                    s.Destroy();
            }
        }
    }

    override public void Flee()
    {
        state = 99;
    }

    public void DamageArmor()
    {
        SetArmorFrame();
        game.sfx.Play("enemydeath"+game.rand.Next(1,4));

        if( hp/hpm <= 0.25f )
        {
            jettisonarmor = true;
            armorvel = new Vector2( -0.75f, 0f );
        }

        Ship.CreateConfetti( game, wavestage, new Vector2( x+armor.x, y+armor.y ), 16 );
    }

    override public void Damage( float dmg, int pid )
    {
        // Hits after death or while fleeing or dying are ignored, which also stops BossDefeated
        // from being reported twice.
        if( state > 10 || hp <= 0f )
            return;

        base.Damage( dmg, true, pid );

        if( hp <= 0 )
        {
            bossstage.BossDefeated( bossscore, pid, pos - new Vector2( IMG.width / 2f, 0 ) );
        }

        SetPropFRate();

        // afterpercent is the health after this hit and beforepercent the health before it. For example,
        // with HPM 45, going from 36 to 33 moves from 0.8 to 0.73 and crosses the 0.75 mark. A hit
        // that crosses several marks calls DamageArmor once.
        var afterpercent = HP / HPM;
        var beforepercent = ( HP + dmg ) / HPM;

        if( afterpercent <= 0.75f
         && beforepercent > 0.75f )
        {
            DamageArmor();
        }
        else if( afterpercent <= 0.5f
              && beforepercent > 0.5f )
        {
            DamageArmor();
        }
        else if( afterpercent <= 0.25f
              && beforepercent > 0.25f )
        {
            DamageArmor();
        }
    }

    override public Rect gHitbox()
    {
        return new Rect(    x - IMG.width / 2f + 8,
                            y - IMG.height / 2f ,
                            IMG.width - 12f,
                            44f );
    }

    Rect gOtherHitbox()
    {
        return new Rect(    x - IMG.width / 2f + 56,
                            y + IMG.height / 2f - 60f ,
                            50,
                            36f );
    }

    void SetPropFRate()
    {
        // The propeller spins faster with more health left, for example 0.5 of max health gives
        // 1.5 times speed and 0.2 or less gives 1.
        var pc = hp / hpm;
        if( pc > 0.8f )
        {
           proprate = 2.25f;
        }
        else if( pc > 0.8f )
        {
           proprate = 2f;
        }
        else if( pc > 0.6f )
        {
           proprate = 1.75f;
        }
        else if( pc > 0.4f )
        {
           proprate = 1.5f;
        }
        else if( pc > 0.2f )
        {
           proprate = 1.25f;
        }
        else
        {
           proprate = 1f;
        }
    }

    void SetArmorFrame()
    {
        // Frame 0 is shown above 75 percent health, frame 1 above 50 percent and frame 2 below
        // that.
        var pc = HP / HPM;
        if( pc > 0.75f )
        {
           armor.CurrentFrame = 0;
        }
        else if( pc > 0.5f )
        {
           armor.CurrentFrame = 1;
        }
        else 
        {
           armor.CurrentFrame = 2;
        }
    }

    void Float( float dtime )
    {
        // Vertical speed ramps by 1.5 per second toward floatdir and flips direction once it
        // passes 1.25, which makes a slow bob. Velocities are in per-frame units scaled by 60
        // times dtime.
        velocity.y += 1.5f * floatdir * dtime;
        if( velocity.y * floatdir > 1.25f )
        {
            floatdir *= -1;
        }
        y += velocity.y * 60f * dtime;
    }

    void Shake( float dtime )
    {
        shaketicker = Mathf.Max( 0f, shaketicker - dtime );

        if( shaketicker == 0 )
        {
            // The previous offset is taken back out before a new one from -2 to 2 per axis is
            // added, so pos jitters around its true track without drifting.
            pos -= shakeoffset;
            shaketicker = 0.05f;
            shakeoffset = new Vector2( game.rand.Next(5)-2, game.rand.Next(5)-2 );
            pos += shakeoffset;
        }
    }

    void Flash( float dtime )
    {
        sfxticker += dtime;
        if( flash > 0f )
        {
            flash = Mathf.Max( 0f, flash - dtime );
        }
        else
        {
            // Each flash is shorter than the last by a factor of 0.85, from 1 to 0.85 to 0.7225
            // and so on, down to a floor of 0.05, so the bubbling speeds up.
            if( nextflash > 0.05f )
            {
                nextflash = Mathf.Max( 0.05f, nextflash * 0.85f );
            }

            flash = nextflash;

            wavestage.AddImage( new ImageEffect( game, 8, pos + new Vector2( game.rand.Next(200) - IMG.width/2f - 10 , 
                                                                     game.rand.Next(88) + 40 - IMG.height / 2f ),
                                                          new Vector2( 0f, -1f ), 1f ) ,true);

            IMG.CurrentFrame = 1 - IMG.CurrentFrame;

            // Sounds play at most once every 0.05 seconds, and the steam sound plays only on every
            // other bubble sound.
            if( sfxticker > 0.05f )
            {
                sfxticker = 0f;

                if( steam )
                {
                    game.sfx.Play( "bubblesteam" );
                }

                game.sfx.Play( "bubble" + (game.rand.Next(4)+1) );
                steam = !steam;
            }
        }
    }

    public override void UpdateCredits (float dtime)
    {
        base.UpdateCredits (dtime);
        // Keeps the propeller turning at base speed during credits, when Update is not doing it.
        propellor.Update( dtime );
    }

    override public void Update( float dtime )
    {
        propellor.Update( dtime * proprate );

        // The jettisoned plate falls with 6 per second of gravity and blinks each frame until it
        // passes -400.
        if( jettisonarmor && armor.y > -400f )
        {
            armorvel.y -= 6f * dtime;
            armor.x += armorvel.x * 60 * dtime;
            armor.y += armorvel.y * 60 * dtime;
            armor.isVisible = !armor.isVisible;
        }

        if( flash > 0f )
        {
            flash = Mathf.Max( 0f, flash - dtime );
        }

        if( state == 0 ) //move on screen
        {
            pos += velocity * 60 * dtime;
            Float( dtime );

            // Once past x 230, leftward speed shrinks by 3 times itself per second. When it is
            // slower than 0.5 it snaps to zero and shooting begins.
            if( x < 230f && velocity.x < 0f )
            {
                velocity.x -= 3f * velocity.x * dtime;

                if( velocity.x > -0.5f )
                {
                    velocity.x = 0f;
                    state++;
                }
            }
        }
        else if( state == 1 ) //shoot
        {
            if( shooting > 0f  )
            {
                shooting = Mathf.Max( 0f, shooting - dtime );
            }

            Float( dtime );

            shotdelay = Mathf.Max( 0, shotdelay - dtime );

            if( shotdelay == 0 )
            {
                // The last argument rises from 0.5 at full health toward 1 as health drops.
                wavestage.AddShip(new Torpedo( game, 1, pos + new Vector2(-80f,14f), 1, 1f - HP / HPM * 0.5f ));

                for( int i = -3; i <= 3; i++ )
                    wavestage.AddImage( new ImageEffect( game, 8, pos + new Vector2( -80, 6 ), new Vector2( i * 0.5f, -0.5f ), 0.95f ) ,true);

                wavestage.AddShip(new Torpedo( game, 2, pos + new Vector2(-80f,-74f), 1, 1f - HP / HPM * 0.5f ));

                for( int i = -3; i <= 3; i++ )
                    wavestage.AddImage( new ImageEffect( game, 8, pos + new Vector2( -80, -66 ), new Vector2( i * 0.5f, 0.5f ), 0.95f ) ,true);

                shotdelay = 1f;

                game.sfx.Play("torpedorelease");
            }
            else if( shotdelay < 1f-0.83f && shooting == 0f )
            {
                shooting = shotdelay + 0.18f;
            }
        }
        else if( state == 99 ) //flee
        {
            if( velocity.y != 0f )
            {
                // Vertical speed eases toward zero and snaps to zero below 0.2, while horizontal
                // speed keeps growing to the right.
                velocity.y -= 1.5f * velocity.y * dtime;
                if( Math.Abs( velocity.y ) < 0.2f )
                {
                    velocity.y = 0f;
                }
            }

            velocity.x += 12f * dtime;
            pos += velocity * 60 * dtime;
        }
        else if( state == 777 )
        {
            // State 777 lasts a single frame: it sets the drift velocity and the first flash, then
            // moves to 778.
            velocity = Game1.GetAngle( new Vector2( 0f, 0f ), pos ) * 1.5f;
            flash = 0.6f;
            state ++;
        }
        else if( state == 778 )
        {
            pos += velocity * 60 * dtime;
            Shake( dtime );
            Flash( dtime );
            // Reaching x 0 starts a 2 second delay with one-off effects at the 0.45 and 0.2 marks.
            // The 3.33 second boomticker runs after that delay.
            if( x <= 0f )
            {
                boomticker = 3.33f;
                state++;
                delay = 2f;
            }
        }
        else if( state == 779 )
        {
            if( !exploded )
            {
                Shake( dtime );
                Flash( dtime );
            }

            if( delay > 0f )
            {
                delay = Mathf.Max( 0f, delay - dtime );

                if( Game1.Passed( dtime, delay, 0.45f ) )
                {
                    wavestage.AddImage( new ImageEffect( game, 19, pos + new Vector2( 0f, -14f ), Vector2.zero, 1f ) ,true);
                }

                if( Game1.Passed( dtime, delay, 0.2f ) )
                {
                    game.sfx.Play( "subexplosion" );
                }
            }
            else
            {
                boomticker = Mathf.Max( 0f, boomticker - dtime );

                // At the 2.8 mark the sprites are removed and the explosion, debris and 80
                // confetti pieces are spawned. Setting exploded stops the shaking and flashing.
                if( Game1.Passed( dtime, boomticker, 2.8f ) )
                {
                    RemoveAllChildren();
                    wavestage.AddImage( new ImageEffect( game, 20, pos, Vector2.zero, 1f ) );

                    wavestage.AddImage( new ImageEffect( game, 9, pos, new Vector2( 1f, 1f ), 0.975f ) ,true);
                    wavestage.AddImage( new ImageEffect( game, 9, pos, new Vector2( 1f, -1f ), 0.975f ) ,true);
                    wavestage.AddImage( new ImageEffect( game, 9, pos, new Vector2( -1f, -1f ), 0.975f ) ,true);
                    wavestage.AddImage( new ImageEffect( game, 9, pos, new Vector2( -1f, 1f ), 0.975f ) ,true);

                    exploded = true;

                    for( int i = 0; i < 80; i++ )
                    {
                        wavestage.AddConfetti( pos + new Vector2( 0f, -10f ),
                                               new Vector2( (float)game.rand.NextDouble() * 2f - 1f, (float)game.rand.NextDouble() * 2f - 1f ) * 10f,
                                               0.945f + (float)game.rand.NextDouble() * 0.04f,
                                               4f );
                    }
                }

                // When the ticker runs out the stage is told the death is finished and state
                // becomes 780, so IsDone returns true.
                if( boomticker == 0f )
                {
                    bossstage.BossDeathComplete();
                    state++;
                }
            }

        }

        DrawLogic();
    }

    override protected void DrawLogic()
    {
        // A flashing background turns every boss sprite black, and otherwise the attached armor is
        // tinted red while the hit flash lasts.
        if( game.bg.Flashing )
        {
            IMG.color = Color.black;
            topcap.color = Color.black;
            bottomcap.color = Color.black;
            armor.color = Color.black;
        }
        else
        {
            if( !jettisonarmor && flash > 0f )
            {
                armor.color = Color.red;
            }
            else
            {
                armor.color = Color.white;
            }

            IMG.color = Color.white;
            topcap.color = Color.white;
            bottomcap.color = Color.white;
        }

        // At 15 health or less the hull frame follows the hit flash.
        if( hp <= 15f && hp > 0f )
        {
            IMG.CurrentFrame = flash > 0f ? 1 : 0;
        }

        // The flap sprites are shown only while the shooting window set in state 1 is open.
        if( shooting > 0f )
        {
            if( !topcap.isVisible )
            {
                topcap.isVisible = true;
                bottomcap.isVisible = true;
            }
        }
        else
        {
            if( topcap.isVisible )
            {
                topcap.isVisible = false;
                bottomcap.isVisible = false;
            }
        }
    }
}
