/*
 * Plays one short-lived animated effect chosen by a numeric type: LoadData sets up the animation,
 * scale, colour and lifetime for that type, and Update moves it and decides when it ends. IsDone
 * reports the end once life reaches 0. A positive life counts down in seconds, -1 lets the effect
 * run until its animation finishes, and -2 exempts it from that finished-animation check. Several
 * types return early from Update with their own fade or bounce logic, and DrawLogic blacks the
 * image out while the background flashes.
 */
using UnityEngine;

public class ImageEffect : FContainer
{
    protected Game1 game;
    protected AniManager IMG;
    /// <summary>
    /// In units per 60th of a second, since Update moves by velocity * 60 * dtime.
    /// </summary>
    protected Vector2 velocity;

    protected int ID;

    /// <summary>
    /// 1 keeps speed constant; 0.9 at 60 frames per second multiplies velocity by 0.9 each frame.
    /// </summary>
    protected float frick;
    /// <summary>
    /// Bounce Castle types also reuse -1 as a one-bounce flag that becomes -2 after the first
    /// landing.
    /// </summary>
    protected float life;

    /// <summary>
    /// Colour restored after a background flash; refreshed by LoadData, ReplaceImage and SetColor.
    /// </summary>
    protected Color truecolor;

    public ImageEffect(Game1 g, int type, Vector2 position, Vector2 initialVelocity, float friction)
    {
        // ID is set before LoadData because branches such as 4/5, 15/16, 17/18 and 24/25 read ID
        // rather than the type argument.
        ID = type;
        game = g;
        frick = friction;
        x = position.x;
        y = position.y;
        velocity = initialVelocity;
        // Types whose branch leaves life unset (1, 2, 3 and 6) keep the default 0 here, which
        // IsDone treats as finished until SetLife gives them a duration.
        LoadData(type);        
    }
    public ImageEffect(Game1 g, int type, Vector2 position, Vector2 initialVelocity, float friction, float duration)
    {
        ID = type;
        game = g;
        frick = friction;
        x = position.x;
        y = position.y;
        velocity = initialVelocity;
        // Set before LoadData, so the duration survives only for types whose branch leaves life
        // alone.
        life = duration;
        LoadData(type);
    }
    public Vector2 Position
    {
        get
        {
            return new Vector2(x, y);
        }
        set
        {
            x = value.x;
            y = value.y;
        }
    }
    public Vector2 Velocity
    {
        get
        {
            return velocity;
        }
        set
        {
            velocity = value;
        }
    }
    public void SetFrame(int newframe)
    {
        IMG.CurrentFrame = newframe;
    }
    public void LoadData(int type)
    {
        switch (type)
        {
            case 1: //Confetti
                IMG = new AniManager("effects-confetti", 6);
                IMG.AddPose("0,1,2,3,4,5,4,3,2,1", new float[] { 0.1f, 0.1f, 0.1f, 0.1f, 0.1f, 0.1f, 0.1f, 0.1f, 0.1f, 0.1f });
                break;
            case 2: //Star Confetti
                IMG = new AniManager("effects-confettistar", 6);
                IMG.AddPose("0,1,2,3,4,5,4,3,2,1", new float[] { 0.1f, 0.1f, 0.1f, 0.1f, 0.1f, 0.1f, 0.1f, 0.1f, 0.1f, 0.1f });
                break;
            case 3: //Glass Confetti
                IMG = new AniManager("effects-confettiglass", 6);
                IMG.AddPose("0,1,2,3,4,5,4,3,2,1", new float[] { 0.1f, 0.1f, 0.1f, 0.1f, 0.1f, 0.1f, 0.1f, 0.1f, 0.1f, 0.1f });
                break;
            case 4:
            case 5: //Shotgun pellets
                // ID 5 picks the alternate sprite sheet with the extra suffix.
                IMG = new AniManager("bullets-pshotgun" + (ID == 5 ? "pk" : string.Empty), 5);
                IMG.AddPose("0,1,2,3,4,4", new float[] { 0.03f, 0.03f, 0.03f, 0.03f, 0.03f, 0.03f });
                IMG.SetMode(AniManager.MODE.ONCE);
                life = -1;
                break;
            case 6: //Money Confetti
                IMG = new AniManager("effects-confettimoney", 6);
                IMG.AddPose("0,1,2,3,4,5,4,3,2,1", new float[] { 0.1f, 0.1f, 0.1f, 0.1f, 0.1f, 0.1f, 0.1f, 0.1f, 0.1f, 0.1f });
                break;
            case 7: //Mask shard
                IMG = new AniManager("effects-maskcrumble", 4);
                IMG.AddPose("0,1,2,3,3", new float[] { 0.083f, 0.083f, 0.083f, 0.083f, 0.083f });
                IMG.SetMode(AniManager.MODE.ONCE);
                life = -1;
                break;
            case 8: //Gulp bubbles
                IMG = new AniManager("effects-bubbletrail0-", 6);
                IMG.SetMode(AniManager.MODE.ONCE);
                life = -1;
                IMG.AddPose("0,1,2,3,4,5,5", new float[] { 0.083f, 0.083f, 0.083f, 0.083f, 0.083f, 0.083f, 0.083f });
                break;
            case 9: //Boom texture
                IMG = new AniManager("effects-subboom", 4);
                IMG.AddBasicPose(4, 0.13f);
                IMG.SetMode(AniManager.MODE.ONCE);
                life = 0.54f;
                break;
            case 10: //Smoke puff
                IMG = new AniManager("effects-cigar-puff", 4);
                IMG.AddPose("0,1,2,3,3", new[] {0.4f, 0.4f, 0.4f, 0.4f, 99f});
                IMG.SetMode(AniManager.MODE.ONCE);
                life = -1;
                break;
            case 11: //Sparkle
                // Picks one of six sparkle sequences at random; a roll of 5 falls to the last
                // branch.
                int rand = game.rand.Next(6);
                IMG = new AniManager("effects-sparkle", 10);
                IMG.SetMode(AniManager.MODE.ONCE);
                if (rand == 0) //Diamond
                {
                    IMG.AddPose("0,1,6,1,6,2,7,1,6,1,0,0", new float[] { 0.08f, 0.08f, 0.08f, 0.08f, 0.08f, 0.08f, 0.08f, 0.08f, 0.08f, 0.08f, 0.08f, 0.08f });
                }
                else if (rand == 1) //Star (4)
                {
                    IMG.AddPose("0,1,6,2,7,3,8,3,8,2,7,1,6,1,0", new float[] { 0.08f, 0.08f, 0.08f, 0.08f, 0.08f, 0.08f, 0.08f, 0.08f, 0.08f, 0.08f, 0.08f, 0.08f, 0.08f, 0.08f, 0.08f });
                }
                else if (rand == 2) //Star (6)
                {
                    IMG.AddPose("0,1,6,2,7,3,8,4,9,3,8,2,7,1,5,0", new float[] { 0.08f, 0.08f, 0.08f, 0.08f, 0.08f, 0.08f, 0.08f, 0.08f, 0.08f, 0.08f, 0.08f, 0.08f, 0.08f, 0.08f, 0.08f, 0.08f });
                }
                else if (rand == 3) //Misshapen Star
                {
                    IMG.AddPose("0,1,7,3,9,4,7,2,8,4,8,2,6,0", new float[] { 0.08f, 0.08f, 0.08f, 0.08f, 0.08f, 0.08f, 0.08f, 0.08f, 0.08f, 0.08f, 0.08f, 0.08f, 0.08f, 0.08f });
                }
                else if (rand == 4) //Pentagon
                {
                    IMG.AddPose("0,1,2,3,4,3,2,3,4,3,2,1,0", new float[] { 0.08f, 0.08f, 0.08f, 0.08f, 0.08f, 0.08f, 0.08f, 0.08f, 0.08f, 0.08f, 0.08f, 0.08f, 0.08f });
                }
                else
                {
                    IMG.AddPose("0,6,7,8,9,8,7,8,9,8,7,6,0", new float[] { 0.08f, 0.08f, 0.08f, 0.08f, 0.08f, 0.08f, 0.08f, 0.08f, 0.08f, 0.08f, 0.08f, 0.08f, 0.08f });
                }
                life = -1;
                break;
            case 12: //Poof
                IMG = new AniManager("effects-poof", 6);
                IMG.SetMode(AniManager.MODE.ONCE);
                IMG.AddBasicPose(6, 0.07f);
                life = -1;
                break;
            case 13: //Bounce Castle BG
                IMG = new AniManager("bouncecastleback", 2);
                IMG.AddBasicPose(2, 0.25f);
                life = -1;
                break;
            case 14: //Bounce Castle FG
                IMG = new AniManager("bouncecastlefront", 2);
                IMG.AddBasicPose(2, 0.25f);
                life = -1;
                break;
            case 15:
            case 16: //Merphy fake beam
                IMG = new AniManager("bullets-merphy" + (ID == 16 ? "dap3-0" : "3-0"), 0);
                IMG.AddPose("0,0", "1,1");
                // Update keeps recomputing the colour as white * life, so the beam fades along
                // with its countdown.
                life = 0.75f;
                IMG.color = Color.white * life;
                break;
            case 17:
            case 18: //Shotgun pellets up
                IMG = new AniManager("bullets-pshotgunup" + (ID == 18 ? "pk" : string.Empty), 5);
                IMG.AddPose("0,1,2,3,4,4", new float[] { 0.03f, 0.03f, 0.03f, 0.03f, 0.03f, 0.03f });
                IMG.SetMode(AniManager.MODE.ONCE);
                life = -1;
                break;
            case 19:
            case 22: //Explosion! 
                IMG = new AniManager("effects-explosion", 0);
                IMG.AddBasicPose(1, 1f);
                // Starts large and almost transparent; Update shrinks it toward 0.1 while fading
                // it in.
                IMG.alpha = 0.01f;
                IMG.scale = 2f;
                life = 3f;
                break;
            case 20: //Mine Splash
                IMG = new AniManager("effects-white", 0);
                IMG.AddBasicPose(1, 1f);
                IMG.width = Game1.WIDTH;
                IMG.height = Game1.HEIGHT;
                life = 9f;
                // With Epilepsy on, the whole container is also held at 0.45 alpha.
                if (game.Epilepsy) { alpha = 0.45f; }
                break;
            case 21: //Subreticle
                IMG = new AniManager("effects-subreticle", 3);
                IMG.AddBasicPose(1, 1f);
                IMG.AddPose("1,2", new float[] { 0.15f, 0.15f });
                life = 1f;
                IMG.scale = 3f;
                // Starts invisible at triple size; Update spins and shrinks it in, then switches
                // to the looping pose 1.
                IMG.alpha = 0f;
                break;
            case 23: //Sparkle Blue
                int rand_ = game.rand.Next(3);
                IMG = new AniManager("effects-sparkle", 10);
                IMG.SetMode(AniManager.MODE.ONCE);
                IMG.color = Color.blue;
                if (rand_ == 0) //Diamond
                {
                    IMG.AddPose("0,1,6,1,6,2,7,1,6,1,0,0", new float[] { 0.08f, 0.08f, 0.08f, 0.08f, 0.08f, 0.08f, 0.08f, 0.08f, 0.08f, 0.08f, 0.08f, 0.08f });
                }
                else if (rand_ == 1) //Star (4)
                {
                    IMG.AddPose("0,1,6,2,7,3,8,3,8,2,7,1,6,1,0", new float[] { 0.08f, 0.08f, 0.08f, 0.08f, 0.08f, 0.08f, 0.08f, 0.08f, 0.08f, 0.08f, 0.08f, 0.08f, 0.08f, 0.08f, 0.08f });
                }
                else //Pentagon
                {
                    IMG.AddPose("0,1,2,3,4,3,2,3,4,3,2,1,0", new float[] { 0.08f, 0.08f, 0.08f, 0.08f, 0.08f, 0.08f, 0.08f, 0.08f, 0.08f, 0.08f, 0.08f, 0.08f, 0.08f });
                }
                life = -1;
                break;
            case 24: //Half Heart
            case 25: //Heart
                IMG = new AniManager("effects-heart", 3);
                if (ID == 24)
                {
                    IMG.AddBasicPose(2, 0.2f);
                }
                if (ID == 25)
                {
                    IMG.AddBasicPose(3, 0.2f);
                }
                // -2 keeps the effect alive after its one-shot animation so Update can fade it
                // out.
                life = -2f;
                IMG.SetMode(AniManager.MODE.ONCE);
                break;
            case 26: //Comv Splash
                IMG = new AniManager("hats-hat38-1", 0);
                IMG.AddBasicPose(1, 1);
                life = 4;
                break;
            case 27: //Pebble Puff
                IMG = new AniManager("effects-pebbarf", 5);
                IMG.AddPose("0,1,2,3,4,4", new float[] { 0.1f, 0.1f, 0.1f, 0.1f, 0.1f, 0.2f });
                IMG.SetMode(AniManager.MODE.ONCE);
                life = -1;
                break;
            case 28: //Cat
                IMG = new AniManager("hats-cat", 16);
                IMG.AddBasicPose(12, 15, 0.08f);
                life = 3;
                break;
            case 29: //Comv Trail
                IMG = new AniManager("hats-comvidtrail", 0);
                IMG.AddBasicPose(1, 1f);
                life = 5;
                break;
            case 30: //Black Hole Shadow
                IMG = new AniManager("effects-blackholecircle", 0);
                IMG.AddBasicPose(1, 1f);
                life = 1;
                IMG.scale = 1/4f;
                break;
            case 31: //Quickclear
                IMG = new AniManager("boss-quickclear", 6);
                IMG.SetMode(AniManager.MODE.ONCE);
                IMG.AddPose("0,1,2,3,4,5,5", new[] {0.12f, 0.12f, 0.24f, 0.12f, 0.12f, 0.12f, 0.12f});
                life = -1;
                break;
            case 32: //Buzzer Beater
                IMG = new AniManager("boss-buzzerbeater", 11);
                IMG.SetMode(AniManager.MODE.ONCE);
                IMG.AddPose("0,1,2,3,4,5,6,5,6,5,6,7,8,9,10,10", new[] { 0.07f, 0.07f, 0.07f, 0.07f, 0.07f, 0.07f, 0.07f, 0.07f, 0.07f, 0.07f, 0.07f, 0.07f, 0.07f, 0.07f, 0.07f, 1f});
                life = -1;
                break;
            case 33: //Dave Flip
                IMG = new AniManager("hats-dave", 2);
                IMG.AddBasicPose(2, 0.12f);
                life = 3;
                break;
            case 34: //Smoke Ring
                IMG = new AniManager("effects-smokering", 4);
                IMG.AddPose("0,1,2,3,3", new[] { 0.18f, 0.17f, 0.17f, 0.2f, 9f });
                IMG.SetMode(AniManager.MODE.ONCE);
                life = -1;
                break;
        }
        AddChild(IMG);
        // Captured after the branch so tints such as the blue sparkle become the colour restored
        // after flashes.
        truecolor = IMG.color;
    }
    public void ReplaceImage(AniManager img)
    {
        // Detaches the old animation before adopting the new one, and takes the new one's colour
        // as the restore colour.
        IMG.RemoveFromContainer();
        IMG = img;
        AddChild(IMG);
        truecolor = IMG.color;
    }
    public void SetColor(Color newcolor)
    {
        IMG.color = newcolor;
        truecolor = IMG.color;
    }
    public void SetLife(float amount)
    {
        life = amount;
    }
    public void SetFriction(float amount)
    {
        frick = amount;
    }
    public void Destroy()
    {
        life = 0;
    }
    public virtual bool IsDone()
    {
        // Only exactly 0 counts as done, so effects at -1 or -2 keep running.
        return life == 0;
    }
    public int IMAGEID
    {
        get
        {
            return ID;
        }
    }
    public virtual void Update(float dtime)
    {
        // Bounce Castle falls under 24 units of gravity per second. On first reaching y 0 with
        // life -1 it bounces from y 1 at 4.5 and marks life -2, and on the next landing it stops
        // at 0. It returns before the shared countdown, so only Destroy or SetLife ends it.
        if (ID == 13 || ID == 14) //Bounce Castle
        {
            IMG.Update(dtime);
            if (y > 0)
            {
                velocity.y -= 24 * dtime;
                y += velocity.y * 60 * dtime;
                if (y <= 0)
                {
                    if (life == -1)
                    {
                        life--;
                        y=1;
                        velocity.y = 4.5f;
                    }
                    else
                    {
                        y = 0;
                        velocity.y = 0;
                    }
                }
            }
            DrawLogic();
            return;
        }
        else if (ID == 19 || ID == 22) //Explosion / Shotgunner Boom!
        {
            // Type 19 shrinks 2 per second and 22 shrinks 3, so from scale 2 they reach the 0.1
            // floor after 0.95 s and about 0.63 s; Epilepsy halves the fade-in rate.
            IMG.scale = Mathf.Max(0.1f, IMG.scale - ((ID == 19 ? 2 : 3) * dtime));
            IMG.alpha = Mathf.Min(1, IMG.alpha + ((ID == 19 ? 1.1f : 2) * (game.Epilepsy ? 0.5f : 1f) * dtime));
            if (IMG.scale == 0.1f)
            {
                life = 0f;
            }
            // Returning here skips animation, movement and DrawLogic, so these effects are not
            // blacked out during flashes.
            return;
        }
        else if (ID == 20) //Mine Effect
        {
            // Fades at 0.5 per second, or 0.225 with Epilepsy, and ends at alpha 0; the early
            // return means its life of 9 is not counted down.
            IMG.alpha = Mathf.Max(0, IMG.alpha - ((game.Epilepsy ? 0.225f : 0.5f) * dtime));
            if (IMG.alpha == 0)
            {
                life = 0f;
            }
            return;
        }
        else if (ID == 21) //Subreticle
        {
            // Alpha reaches 1 after 0.25 s, exactly when rotation reaches 180, but scale has only
            // fallen from 3 to 1.5 by then, so the snap below forces it to 1.
            if (IMG.alpha != 1)
            {
                IMG.alpha = Mathf.Min(1, IMG.alpha + (4 * dtime));
                IMG.rotation = Mathf.Min(180f, IMG.rotation + (720f * dtime));
                IMG.scale = Mathf.Max(1, IMG.scale - (6 * dtime));
                if (IMG.alpha == 1)
                {
                    IMG.rotation = 180f;
                    IMG.scale = 1;
                    IMG.SetPose(1);
                }
            }
        }
        else if (ID == 24 || ID == 25) //Heart
        {
            // Hearts fade at 2 per second only after their animation finishes, and end at alpha 0.
            if (IMG.AnimationFinished)
            {
                IMG.alpha = Mathf.Max(0, IMG.alpha - (2f * dtime));
            }
            if (IMG.alpha == 0)
            {
                life = 0;
            }
        }
        else if (ID == 28) //Cat
        {
            // Cat and Dave Flip add their own gravity to velocity.y before the shared friction and
            // movement below.
            velocity.y -= 4.5f * dtime;
            y += velocity.y * 60 * dtime;
        }
        else if (ID == 30) //BlackHole
        {
            // Grows 4 scale units per second from 0.25 while losing 1 alpha per second; life 1
            // ends it.
            IMG.scale += 4 * dtime;
            IMG.alpha = Mathf.Max(0, IMG.alpha - (1 * dtime));
        }
        else if (ID == 33) //Dave Flip
        {
            velocity.y -= 9 * dtime;
            y += velocity.y * 60 * dtime;
            // Spins the whole container 720 degrees per second.
            rotation += 720 * dtime;
        }
        if (life > 0) { life = System.Math.Max(0, life - dtime); }
        // Ties colour to the remaining life: 0.375 s left gives half-strength white, and SetColor
        // also updates truecolor so flashes restore the faded value.
        if (ID == 15 || ID == 16) { SetColor(Color.white * life); }
        IMG.Update(dtime);
        // A finished animation ends any effect except one at life -2, even with seconds still
        // left.
        if (IMG.AnimationFinished && life != -2)
        {
            life = 0;
        }
        if (velocity != Vector2.zero)
        {
            // Damping comes before movement: with friction 0.9 at 60 fps, velocity drops 10% and
            // the position advances by the reduced velocity each frame.
            velocity.x -= (1 - frick) * velocity.x * 60 * dtime;
            velocity.y -= (1 - frick) * velocity.y * 60 * dtime;
            x += velocity.x * 60 * dtime;
            y += velocity.y * 60 * dtime;
        }
        DrawLogic();
    }
    private void DrawLogic()
    {
        // While the background flashes the image is forced black; otherwise the stored colour is
        // restored if it differs.
        if (game.bg.Flashing)
        {
            IMG.color = Color.black;
        }
        else if (IMG.color != truecolor)
        {
            IMG.color = truecolor;
        }
    }
}
