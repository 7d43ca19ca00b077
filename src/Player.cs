/*
 * Runs one player's ship, tied to a single control slot. The constructor builds the body, cape,
 * shield bowl, markers and hint bubbles as child sprites, then resets stats and costume. Each
 * frame Update reads input, works out speed from upgrades, hat and ailments, moves and clamps the
 * ship, fires, bounces off other players, and ends with DrawLogic, which sets visibility and tint.
 * A player with no lives left runs UpdateDead as a ghost instead, and a respawn grace period runs
 * Intro until input arrives. Most timing is done with per-field countdown timers clamped at zero,
 * and bullets and effects are handed to the shared wavestage.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// A ship that takes input, carries one hat and a set of upgrades, and treats any damage as a lost
/// life unless a shield or size upgrade absorbs it.
/// </summary>
public class Player : Ship
{
    /// <summary>
    /// Highest costume index. The Costume setter wraps around it, so the valid range is 0 to 4,
    /// which lines up with ApplyCostume's four explicit tints plus its default.
    /// </summary>
    private static int MAXCOSTUMES = 4;
    /// <summary>
    /// Seconds that the caped shotgun's bullet-deflecting zone lasts. UpdateShotgunEater steps the
    /// zone through sizes at 0.12, 0.09 and 0.06 as this counts down.
    /// </summary>
    private static float SHOTGUNTIMER = 0.15f;
	/// <summary>
	/// GetCape records this index as found for the cape itself, and NewHat passes it as the bound
	/// of its random draw.
	/// </summary>
	public static int HATS = 45; //a.k.a. what the last index is

    /// <summary>
    /// Most of these are countdown timers in seconds. They are cut by dtime and clamped with
    /// Mathf.Max(0, ...), so the code can test them with exact == 0f. chargeticker is the
    /// exception: it counts up while Shoot is held.
    /// </summary>
    private float speed, dmg, cooldown, livesticker, deathticker,
                   markerticker, mbubbletimer, biggiesmall, bunceticker,
                   swapticker, superticker, hatticker, chargeticker, chargeexpend,
                   shootinfoticker, shotgunticker, cloakticker, mashticker;
    /// <summary>
    /// lives is kept to 0..9 by the Lives setter. chargelevel is 0, 1 or 2. flips is a signed count
    /// of rolls still to spin. bouncecombo is capped at 20. lastdeg stores the angle of the last
    /// charge ring.
    /// </summary>
    private int weapontype, rainbowshots, lives, costume, plscore, chargelevel, lastdeg, CID,
                flips, bouncecombo, mashcounter;
    /// <summary>
    /// Holds the active upgrade flags and the shield hit count that gHitbox, Destroy and SetShield
    /// read.
    /// </summary>
    private Upgrade upgrades;
    /// <summary>
    /// ghostmode is the state after the last life is lost. reviving is set by ExtraLife, blocks
    /// Bunce, and is cleared by ResetPosition.
    /// </summary>
    private bool hasshot, hascape, ghostmode, reviving;
    private FSprite hattex, armtex, lbubble, pmarker, pmarkernum, hatbubble,
                    shootinfo, shootinfobtn, revbubble, maskbubble, maskbubblebtn;
    /// <summary>
    /// bunce is knockback velocity that decays by friction each frame. force is firing recoil that
    /// decays separately. shotgunsource is the origin of the caped shotgun's deflect zone.
    /// </summary>
    private Vector2 bunce, force, shotgunsource;
    private Hat hat;
    private AniManager cigar, cape, lbubblenumber, bowltex, chargecirclecenter;
    private List<Fishlet> fishlets;
    /// <summary>
    /// bubbles holds the six tether beads; chargecircleorbits holds the shrinking rings spawned
    /// while charging.
    /// </summary>
    private List<AniManager> bubbles, chargecircleorbits;

    /// <summary>
    /// Every child sprite is created before ResetStats and Costume run at the end. Those calls
    /// touch upgrades, cape and pmarkernum, and ApplyCostume overwrites the marker tint that is set
    /// below.
    /// </summary>
    public Player(Game1 g, int controlid) : base(g)
    {
        chargecirclecenter = new AniManager("effects-charge", 3);
        chargecirclecenter.AddBasicPose(3, 0.1f);
        chargecirclecenter.isVisible = false;
        chargecirclecenter.x = 4;
        AddChild(chargecirclecenter);

        armtex = new FSprite("ships-arms");
        armtex.isVisible = false;
        AddChild(armtex);
        
        CID = controlid;
        IMG = new AniManager("ships-player0-", 8);
        IMG.AddBasicPose(8, 0.15f);
        AddChild(IMG);
        cape = new AniManager("hats-cape", 5);
        cape.AddBasicPose(5, 0.1f); cape.x = -19; cape.y = 11; cape.isVisible = false;
        hascape = false;
        AddChild(cape);
        upgrades = new Upgrade();

        fishlets = new List<Fishlet>();
        bubbles = new List<AniManager>();
        confetti = 24;
        superticker = 0;
        markerticker = 0;
        hatticker = 0;

        bowltex = new AniManager("effects-bowl", 3);
        bowltex.AddBasicPose(3, 1);
        bowltex.x = 2; AddChild(bowltex);
        bowltex.isVisible = false;

        lbubble = new FSprite("effects-lives");
        // Offsets are written as halved pixel values, for example 132 / 2 = 66. All the numerators
        // are even, so integer division loses nothing.
        lbubble.x = 132 / 2; lbubble.y = 64 / 2;
        AddChild(lbubble);
        lbubblenumber = new AniManager("effects-livesnum", 10);
        // The lives number is never played as an animation. DrawLogic picks its frame directly as
        // lives - 1.
        lbubblenumber.AddBasicPose(10, 10);
        lbubblenumber.x = 172 / 2; lbubblenumber.y = 84 / 2;
        AddChild(lbubblenumber);

        pmarker = new FSprite("effects-pmarker");
        // Sits just below the ship: half the body height plus half the marker height, plus 2 px.
        pmarker.y = (IMG.height + pmarker.height) / 2 + 2;
        pmarker.x = 4;
        pmarker.isVisible = false;
        AddChild(pmarker);
        // The element name includes the control id, so each slot gets its own marker number
        // sprite.
        pmarkernum = new FSprite("effects-pmarkernum" + CID);
        pmarkernum.y = (IMG.height + pmarker.height) / 2 + 5;
        pmarkernum.x = 4;
        pmarkernum.isVisible = false;
        pmarkernum.color = new Color(1, 0.4157f, 0);
        AddChild(pmarkernum);

        maskbubble = new FSprite("effects-bubble");
        maskbubble.isVisible = false;
        maskbubble.x = 108 / 2; maskbubble.y = 60 / 2;
        AddChild(maskbubble);
        maskbubblebtn = new FSprite("ui-specialsm");
        maskbubblebtn.isVisible = false;
        maskbubblebtn.x = maskbubble.x + 26; maskbubblebtn.y = 80 / 2;
        AddChild(maskbubblebtn);

        hatbubble = new FSprite("hats-redneck0");
        hatbubble.x = 108 / 2;
        hatbubble.y = 68 / 2;
        hatbubble.isVisible = false;
        AddChild(hatbubble);

        // The hint starts at 1.5 s only when the profile's ShootInfo flag is set. Update cuts it
        // down only while Shoot is held, and restores it on release, so it takes 1.5 s of unbroken
        // holding to clear.
        shootinfoticker = (game.profile.ShootInfo == true ? 1.5f : 0f);
        shootinfo = new FSprite("effects-holdtoshoot");
        shootinfo.x = 76 / 2; shootinfo.y = 68 / 2;
        AddChild(shootinfo);
        shootinfobtn = new FSprite("ui-acceptsm");
        shootinfobtn.x = 24 / 2;
        shootinfobtn.y = 84 / 2;
        AddChild(shootinfobtn);
        // Created but not added here. ExtraLife attaches it while reviving, and ResetPosition
        // detaches it again.
        revbubble = new FSprite("effects-reviving");
        revbubble.x = 60 / 2; revbubble.y = 60 / 2;
        if(shootinfoticker == 0f)
        {
            shootinfobtn.isVisible = false;
            shootinfo.isVisible = false;
        }

        chargecircleorbits = new List<AniManager>();

        ResetStats();
        Costume = 0;
    }

    public int ControlID { get { return CID; } }
    public int Score { get { return plscore; } set { plscore = value; } }
    /// <summary>
    /// Wraps in both directions, so -1 becomes 4 and 5 becomes 0, then re-skins the body and
    /// marker.
    /// </summary>
    public int Costume
    {
        get { return costume; }
        set
        {
            if (value < 0) costume = MAXCOSTUMES;
            else if (value > MAXCOSTUMES) costume = 0;
            else costume = value;
            ApplyCostume();
        }
    }
    /// <summary>
    /// Exposes the marker tint so other code can match a player's color.
    /// </summary>
    public Color CostumeColor { get { return pmarkernum.color; } }

    public bool HasCape { get { return hascape; } }
    /// <summary>
    /// True for hats whose Special press does something. ResetPosition uses it to show the
    /// special-button bubble for 4.5 s, and ApplyHat clears that bubble timer for other hats.
    /// </summary>
    private bool SpecialMove { get { return this.HasHat(Hat.Hattr.MASK) || this.HasHat(Hat.Hattr.BEAN) ||
                                            this.HasHat(Hat.Hattr.FEZ) || this.HasHat(Hat.Hattr.CAT) ||
                                            this.HasHat(Hat.Hattr.PIG) || this.HasHat(Hat.Hattr.RLK) ||
                                            this.HasHat(Hat.Hattr.SLUGCAT) || this.HasHat(Hat.Hattr.COMMVID) ||
                                            this.HasHat(Hat.Hattr.CIGAR); } }
    public bool Invisible { get { return GetUpgrade(Upgrade.UP.CLOAKED) || this.HasHat(Hat.Hattr.CLOAK); } }
    public bool Night { get { return GetUpgrade(Upgrade.UP.NIGHT) || this.HasHat(Hat.Hattr.JASON); } }
    public float InkLevel { get { return ailments[(int)AILMENT.INK]; } }

    /// <summary>
    /// With no hat this is false for every attribute. Hattribute below reports NONE in the same
    /// case.
    /// </summary>
    public bool HasHat(Hat.Hattr hattribute) { if (hat == null) return false; else return hattribute == this.hat.Hattribute; }
    public Hat.Hattr Hattribute { get { if (hat == null) return Hat.Hattr.NONE; else return hat.Hattribute; } }

    public Wave WaveStage { get { return wavestage; } }
    public bool ShootInfoDisplayed { get { return shootinfoticker > 0; } }
    public Vector2 Velocity { get { return this.velocity; } }

    /// <summary>
    /// Advances the body, cape and hat animations and refreshes visuals without moving the ship. A
    /// COMMVID hat receives Action(2) on every call.
    /// </summary>
    public void UpdateAnimation(float dtime)
    {
        IMG.Update(dtime);
        cape.Update(dtime);
        DrawLogic();
        if (hat != null)
        {
            hat.Update(dtime);

            if (hat.Hattribute == Hat.Hattr.COMMVID)
                hat.Action(2);
        }
    }
    public void HideFishlets()
    {
        foreach (Fishlet f in fishlets)
            f.isVisible = false;
    }
    public void ShowFishlets()
    {
        foreach (Fishlet f in fishlets)
            f.isVisible = true;
    }
    /// <summary>
    /// Body frames are named "ships-player" + costume + "-", eight frames. Costume 4 and anything
    /// else falls to the default tint.
    /// </summary>
    private void ApplyCostume()
    {
        IMG.SetSprite("ships-player" + costume + '-', 8);
        switch (costume)
        {
            case 0: pmarkernum.color = new Color(1, 0.4657f, 0.15f); break;
            case 1: pmarkernum.color = new Color(0.2157f, 0.6589f, 1); break;
            case 2: pmarkernum.color = new Color(1, 0.3275f, 0.3275f); break;
            case 3: pmarkernum.color = new Color(0.3059f, 0.8863f, 0.3059f); break;
            default: pmarkernum.color = new Color(0.8667f, 0.3255f, 1f); break;
        }
    }
    public int PID { get { return CID; } }
    /// <summary>
    /// A HIPPIE hat makes the player ignore every ailment.
    /// </summary>
    public override void AilMe(AILMENT AIL, float amt)
    {
        if (HasHat(Hat.Hattr.HIPPIE))
            return;

        base.AilMe(AIL, amt);
    }

    /// <summary>
    /// Uses the current position; the overload below lets callers test a position the ship has not
    /// moved to yet.
    /// </summary>
    public override Rect gHitbox()
    {
        return gHitbox(new Vector2(x, y));
    }
    /// <summary>
    /// Centered on newpos and shrunk 2 px on every side. A shield widens it 20% and raises its
    /// height 50%, still centered. Example: a 28 x 20 box gets x - 2.8, width 33.6, y - 5, height
    /// 30.
    /// </summary>
    public Rect gHitbox(Vector2 newpos)
    {
        Rect r = new Rect(newpos.x - IMG.width * scale / 2 + 2, newpos.y - IMG.height * scale / 2 + 2, IMG.width * scale - 4, IMG.height * scale - 4) ;
        if (upgrades.Shield > 0)
        {
            r.x -= r.width * 0.1f; r.width += r.width * 0.2f;
            r.y -= r.height * 0.25f; r.height += r.height * 0.5f;
        }
        return r;
    }
    /// <summary>
    /// Blinking after a hit and ghost mode both make the player untouchable.
    /// </summary>
    public override bool CanCollide()
    {
        return flash == 0f && !ghostmode;
    }
    /// <summary>
    /// Lets the ship s be hit by each fishlet. This is skipped on bouncy turf.
    /// </summary>
    public void FishletCollision(Ship s)
    {
        if (GetUpgrade(Upgrade.UP.BOUNCY)) return;
        foreach (Fishlet f in fishlets)
            s.Collision(f);
    }
    /// <summary>
    /// Under BOUNCY or CREDITS, touching a ship does no harm. The player bounces off it instead,
    /// unless it is mid-roll or inside the bounce cooldown. Each bounce raises the combo, to at
    /// most 20, and awards that many points, so the third bounce in a row gives 3. Bind resets the
    /// combo when the player hits the lower edge.
    /// </summary>
    public override void Collision(Ship s)
    {
        if (GetUpgrade(Upgrade.UP.BOUNCY) || GetUpgrade(Upgrade.UP.CREDITS)) //big fella do no hurt
        {
            if (flips != 0) return;
            if (bunceticker > 0f) return;
            Rect R = s.gHitbox(), P = gHitbox();
            if (RXRectExtensions.CheckIntersect(R, P))
            {
                if (s.CanCollide())
                {
                    float Bonk_Pos_X;
                    if (P.xMin > R.xMin && P.xMax < R.xMax) //contact from the wall (CAVE) or a tall obstacle
                        Bonk_Pos_X = 0f;
                    else
                        Bonk_Pos_X = R.width / 2; //contact from the top or bottom
                    // Both points are offset by half their box sizes before Bunce turns their
                    // difference into a unit direction, with a force of 18.
                    this.Bunce(
                        s.Position + new Vector2(Bonk_Pos_X, R.height / 2),
                        pos + new Vector2(P.width / 2, P.height / 2), 18f, true);
                    bouncecombo = Mathf.Min(20, bouncecombo + 1);
                    wavestage.AddPoints(bouncecombo, this.PID);
                }
            }
        }
        else
            base.Collision(s);
    }
    /// <summary>
    /// Ignores bullets that are finished or fired by players. BIDs 9, 30, 13 and 15 apply ailments
    /// instead of killing. Every other bullet is offered to each fishlet first, then to the base
    /// ship collision.
    /// </summary>
    public override void Collision(Bullet b)
    {
        if (b.done || b.PlayerBullet) return;
        Rect r = b.gHitbox(), mr = gHitbox();
        if (b.BID == 9 || b.BID == 30)
        {
            if (!CanCollide()) return;
            // These cases also count the player's position falling inside the bullet's box, not
            // only a box overlap.
            if (mr.CheckIntersect(r) || r.Contains(pos))
            {
                this.AilMe(AILMENT.DARK, 0.025f);
                if (b.BID == 30) this.AilMe(AILMENT.SLOW, 0.02f);
            }
        }
        else if (b.BID == 13)
        {
            if (!CanCollide()) return;
            if (mr.CheckIntersect(r) || r.Contains(pos))
            {
                if (b.BID == 13)
                    this.AilMe(AILMENT.SLOW, 0.028f);
            }
        }
        else if (b.BID == 15)
        {
            if (!CanCollide()) return;
            if (mr.CheckIntersect(r))
            {
                this.AilMe(AILMENT.SLOW, 0.8f);
                this.AilMe(AILMENT.STUN, 0.6f);
                this.Bunce(b.Position, this.Position, 3.5f, true);
                // Sets two rolls. The direction is positive when the bullet's y is greater than
                // the player's and negative otherwise.
                this.SetFlips(b.Position.y > Position.y ? 2 : -2);
                game.achievements.TallyTrippy();
                // Tells the bullet it struck, passing whether this player's hp is now zero.
                b.Strikes(this.hp == 0f);
            }
        }
        else if (!b.done)
        {
            foreach (Fishlet f in fishlets)
                f.Collision(b);
            base.Collision(b);
        }
    }
    
    public int Weapon { get { return weapontype; } }
    public int Shield { get { return upgrades.Shield; } }
    public int Fishlets { get { return fishlets.Count; } }
    public bool GetUpgrade(Upgrade.UP up) { return upgrades.IsActive(up); }
    public void SetUpgrade(Upgrade.UP up, bool val) { upgrades.SetActive(up, val); }
    /// <summary>
    /// If costume swap was active, the player's own skin is put back before the flags are cleared,
    /// because ResetPosition may have shown a partner's skin. It then drops the tether beads, hides
    /// the arms and zeroes the INK, SLOW and TRIPPY ailments.
    /// </summary>
    public void ClearRoundUpgrades()
    {
        if (GetUpgrade(Upgrade.UP.COSTUMESWAP)) ApplyCostume();
        upgrades.ClearRound(); 
        foreach (AniManager a in bubbles)
            RemoveChild(a);
        for (int x = 0; x < bubbles.Count; x++)
            bubbles[x].RemoveFromContainer();
        bubbles.Clear();
        if (armtex.isVisible) armtex.isVisible = false;
        ailments[(int)AILMENT.INK] = ailments[(int)AILMENT.SLOW] = ailments[(int)AILMENT.TRIPPY] = 0f;
    }

    /// <summary>
    /// Vertical speed times -8, truncated. Example: velocity.y of 0.5 gives -4.
    /// </summary>
    public int ShadesOffset { get { return (int)(velocity.y * -8); } }

    /// <summary>
    /// Starts from dmg, which ResetStats sets to 1, and adds 0.1 for a visible cape. Only the first
    /// matching upgrade in the else-chain applies, and then at most one hat multiplier applies.
    /// Example: cape plus DAMAGE gives 1.6, and a VIKING hat makes that 2.08. HEADBAND, SNOT and
    /// CYBORG only boost weapon types 1, 5 and 3 in turn.
    /// </summary>
    private float ShotDamage(int btype)
    {
        float bdamage = dmg;
        if (cape.isVisible) bdamage += 0.1f;
        if (GetUpgrade(Upgrade.UP.DAMAGE)) bdamage += 0.5f;
        else if (GetUpgrade(Upgrade.UP.EAGLE)) bdamage += 2.25f;
        else if (GetUpgrade(Upgrade.UP.RAPIDFIRE)) bdamage -= 0.25f;
        else if (GetUpgrade(Upgrade.UP.CHARGE)) bdamage -= 0.1f;
        if (HasHat(Hat.Hattr.VIKING) || this.HasHat(Hat.Hattr.SAIYAN))
            return bdamage * 1.3f;
        if (HasHat(Hat.Hattr.HEADBAND) && btype == 1)
            return bdamage * 1.25f;
        if (HasHat(Hat.Hattr.SNOT) && btype == 5)
            return bdamage * 1.25f;
        if (HasHat(Hat.Hattr.CYBORG) && btype == 3)
            return bdamage * 1.25f;
        return bdamage;
    }
    /// <summary>
    /// Detaches and forgets the current hat. Callers that want the hat's own teardown call
    /// hat.Destroy first, as Destroy, ResetDeath and ExtraLife do.
    /// </summary>
    public void RemoveHat(bool andcape)
    {
        if (hat != null) RemoveChild(hat);
        hat = null;
    }
    /// <summary>
    /// DrawLogic shows the cape from the next frame while lives remain. Achievement 15 is granted
    /// only when the MASK hat is also worn; 14 is granted on every call.
    /// </summary>
    public void GetCape()
    {
        hascape = true;
        game.SetHatFound(Player.HATS);
        if (this.HasHat(Hat.Hattr.MASK))
            game.SetAchievement(15);
        game.SetAchievement(14);
    }
    /// <summary>
    /// Returns -1 with no hat. Otherwise it returns the attribute as an int, which the code treats
    /// as the same number that ApplyHat and NewHat use as a hat id.
    /// </summary>
    public int GetHatID()
    {
        if (hat == null) return -1;
        else return (int)hat.Hattribute;
    }
    /// <summary>
    /// Ids 22 and 40 to 44 build dedicated Hat subclasses; every other id builds a plain Hat.
    /// </summary>
    public void ApplyHat(int hatID)
    {
        if (hat != null) RemoveHat(false);
        if (hatID == 22) hat = new HatFez(game, this, hatID);
        else if (hatID == 40) hat = new HatPEB(game, this, hatID);
        else if (hatID == 41) hat = new HatRLK(game, this, hatID);
        else if (hatID == 42) hat = new HatSlugcat(game, this, hatID);
        else if (hatID == 43) hat = new HatComm(this, hatID);
        else if (hatID == 44) hat = new HatDave(game, this, hatID);
        else hat = new Hat(this, hatID);
        AddChild(hat);
        // Keeps the shield bowl drawn over the newly added hat.
        bowltex.MoveToFront();
        // A hat without a special move must not leave the special-button bubble showing.
        if (SpecialMove == false) mbubbletimer = 0f;
        game.SetHatFound(hatID);
        game.achievements.TallyHats();
        if (HasHat(Hat.Hattr.MASK) && HasCape)
            game.SetAchievement(15);
        else if (HasHat(Hat.Hattr.PIRATE) && Weapon == 4)
            game.SetAchievement(13);
    }
    public void NewHat()
    {
        int j;
        // Rerolls until the id differs from the hat being worn, so a new hat never repeats the
        // current one.
        do j = game.rand.Next(Player.HATS); while (j == (int)Hattribute);
        ApplyHat(j);
    }
    /// <summary>
    /// Starts a 0.62 s fuse only once; further presses are ignored while it burns. When Update sees
    /// the fuse reach zero, it calls MaskExplode at the player and removes the hat.
    /// </summary>
    private void ActivateSuper()
    {
        if (superticker > 0f) return;
        superticker = 0.62f;
        game.sfx.Play("maskexplosion");
        wavestage.AddImage(new ImageEffect(game, 22, pos, Vector2.zero, 1f), true);       
    }

    public void SetWeapon(int newwep)
    {
        weapontype = newwep;
        if (weapontype == 4 && this.HasHat(Hat.Hattr.PIRATE))
            game.SetAchievement(13);
    }
    /// <summary>
    /// The guards run in this order: blinking invulnerability, already dead or ghost, and bouncy or
    /// credits mode. Then a shield hit is absorbed, then the HUGE upgrade is spent, and only after
    /// that is a life lost.
    /// </summary>
    public override void Destroy()
    {
        if (flash > 0f) return; //invincible
        if (hp <= 0f || ghostmode) return;
        if (GetUpgrade(Upgrade.UP.BOUNCY) || GetUpgrade(Upgrade.UP.CREDITS)) return; //do no hurt

        if (upgrades.Shield > 0)
        {
            // Bowl frame is shield - 1, so shield 3 shows frame 2, a crack at 2 shows frame 1, and
            // reaching 0 shatters the bowl. Each absorbed hit grants one second of blinking.
            upgrades.Shield--;
            if (upgrades.Shield == 0)
            {
                game.sfx.Play("glassbreak");
                // The loop bounds 0..24 inclusive spawn 25 glass shards with random directions
                // scaled by 5.
                for (int x = 0; x <= 24; x++)
                    wavestage.AddImage(new ImageEffect(game, 3, pos,
                                      new Vector2((float)game.rand.NextDouble() * 2 - 1,
                                                  (float)game.rand.NextDouble() * 2 - 1) * 5f, 0.93f,
                                       0.333f + game.rand.Next(10, 30) * 0.0167f), false);
                bowltex.isVisible = false;
            }
            else
            {
                game.sfx.Play("glasscrack" + game.rand.Next(1, 5));
                bowltex.CurrentFrame = upgrades.Shield - 1;
            }
            flash = 1;
            return;
        }
        // Being huge counts as an extra hit. The ship loses the upgrade, flickers between sizes
        // for one second through biggiesmall, and blinks for 1.75 s.
        if (GetUpgrade(Upgrade.UP.HUGE))
        {
            SetUpgrade(Upgrade.UP.HUGE, false);
            biggiesmall = 1f; flash = 1.75f;
            game.sfx.Play("shrink");
            return;
        }

        Destroy(false);
        foreach (Fishlet f in fishlets)
            RemoveChild(f);
        fishlets.Clear();
        // Deaths are only counted while the top state is a wave or a boss fight.
        if (game.TopState == Game1.StateType.WAVE ||
            game.TopState == Game1.StateType.BOSS)
            game.AddDeath();
        // Goes through the Lives setter, so it stops at zero.
        Lives--;
        
        String voiceclip = HasHat(Hat.Hattr.CAT) ? "meow" : "youjustdied";
        game.sfx.Play(voiceclip);

        //alert makeup, if applicable
        if (HasHat(Hat.Hattr.MAKEUP))
            wavestage.AddImage(new ImageEffect(game, 25, pos + new Vector2(20, 12), new Vector2(0, 1.5f), 0.98f, -1), true);
        else if (HasHat(Hat.Hattr.RLK) || HasHat(Hat.Hattr.DAVE))
            hat.Action(2);
        // On the last life the player becomes a ghost. The charge sound, hat, shoot hint and
        // charge visuals are cleared, and the wave checks whether everyone is out. With lives
        // left, ResetDeath respawns the player instead.
        if (Lives == 0)
        {
            ghostmode = true;
            game.sfx.KillSpecificSound("chargeshot" + CID);
            if (hat != null)
                hat.Destroy(this, wavestage, game);
            RemoveHat(false);
            wavestage.CheckDeath();
            if (shootinfoticker != 0f)
            {
                shootinfoticker = 0f;
                shootinfobtn.isVisible = false;
                shootinfo.isVisible = false;
            }
            if (chargecirclecenter.isVisible)
                chargecirclecenter.isVisible = false;
            if (chargecircleorbits.Count > 0)
            {
                foreach (AniManager a in chargecircleorbits)
                    a.RemoveFromContainer();
                chargecircleorbits.Clear();
            }
        }
        else
            ResetDeath();
    }
    /// <summary>
    /// Fishlets already attached follow the new stage here. Fishlets made later by SetFishlets take
    /// whatever wavestage holds at that time.
    /// </summary>
    public override void SetStage(Wave s)
    {
        wavestage = s;
        foreach (Fishlet f in fishlets)
            f.SetStage(s);
    }
    /// <summary>
    /// Every call is routed through Destroy, so shield, size and invulnerability rules decide the
    /// outcome.
    /// </summary>
    public override void Damage(float dmg, int pid)
    {
        Destroy(); //die
    }
    /// <summary>
    /// Multiplies stick input, so the INVERTED upgrade flips both axes.
    /// </summary>
    private int Reverse { get { return upgrades.IsActive(Upgrade.UP.INVERTED) ? -1 : 1; } }
    public bool PartyVision { get { return GetUpgrade(Upgrade.UP.PARTY) || HasHat(Hat.Hattr.FOAMDOME); } set { SetUpgrade(Upgrade.UP.PARTY, value); } }
    public bool TrippingBalls { get { return ailments[(int)AILMENT.TRIPPY] > 0f; } }
    public float TrippyState { get { return ailments[(int)AILMENT.TRIPPY]; } }
    /// <summary>
    /// Three hits, with bowl frame 2 matching Destroy's shield - 1 rule.
    /// </summary>
    public void SetShield()
    {
        upgrades.Shield = 3;
        bowltex.isVisible = true;
        bowltex.CurrentFrame = 2;
    }
    /// <summary>
    /// Each call appends five fishlets, numbered 0 to 4 and colored by costume, on top of any that
    /// already exist.
    /// </summary>
    public void SetFishlets()
    {
        for(int x = 0; x < 5; x++)
        {
            fishlets.Add(new Fishlet(game, x, costume));
            fishlets[fishlets.Count - 1].SetStage(wavestage);
            AddChild(fishlets[fishlets.Count - 1]);
        }
    }
    public bool HaveIShot { get { return hasshot; } }
    /// <summary>
    /// Clamped to 0..9, so 12 becomes 9 and -1 becomes 0. ExtraLife and ResetDeath write the lives
    /// field directly in places.
    /// </summary>
    public int Lives
    { get { return lives; } set { lives = Math.Min(9, Mathf.Max(0, value)); } }

    /// <summary>
    /// TINY wins over HUGE when both are set. Arms show only while the player has lives.
    /// </summary>
    private void UpdateUpgrades()
    {
        armtex.isVisible = GetUpgrade(Upgrade.UP.ARMS) && lives > 0;
        if (GetUpgrade(Upgrade.UP.TINY)) scale = 0.5f;
        else scale = GetUpgrade(Upgrade.UP.HUGE) ? 2 : 1;
        if (hat != null)
            hat.Action(0);
    }

    /// <summary>
    /// Full reset for a new game: score, base speed 3.5, damage 1, hp 1, weapon 1, no shield, no
    /// cape and no hat. Only ailment slots 0 to 2 and their flags are cleared here, along with the
    /// round upgrades.
    /// </summary>
    public void ResetStats()
    {
        ghostmode = false;
        destroyed = false;
        plscore = 0;
        speed = 3.5f;
        dmg = 1;
        hp = 1;
        RemoveHat(true);
        weapontype = 1;
        upgrades.Shield = 0;
        cape.isVisible = false;
        hascape = false;
        for (int x = 0; x < 3; x++)
        {
            ailments[x] = 0;
            ailmentflags[x] = false;
        }
        hatticker = 0f; cloakticker = 0f;
        upgrades.ClearRound();
    }

    public void ResetBlinker() { flash = 0f; livesticker = 0f; }
    /// <summary>
    /// Places the ship off the left edge, with rows stacked 72 px apart by control id. Example: CID
    /// 0 gets y = HHEIGHT - 72 and CID 1 gets HHEIGHT - 144; a single player is centered at y = 0.
    /// It also clears motion, charge, rolls and blinking. Ghost mode is cleared only if lives
    /// remain, which is how a revive finishes.
    /// </summary>
    public void ResetPosition()
    {
        if (lives > 0) ghostmode = false;
        reviving = false;
        revbubble.RemoveFromContainer();
        pos = new Vector2(-Game1.HWIDTH - 130, Game1.HHEIGHT - 72 - 72 * CID);
        force = Vector2.zero;
        chargeticker = 0f; game.sfx.KillSpecificSound("chargeshot" + CID); chargelevel = 0; chargeexpend = 0f;
        shotgunticker = 0f;
        flips = 0;
        if (rotation != 0) rotation = 0;
        if (game.data.PlayerCount == 1) y = 0;
        deathticker = 0;
        if (game.data.PlayerCount > 1)
            markerticker = 2.5f;
        //swap if player 1 has it on
        if (GetUpgrade(Upgrade.UP.BAITSWITCH) && CID == game.data.FirstPID)
            swapticker = (float)game.rand.NextDouble() * 2.5f + 1.5f;
        else swapticker = 0f;

        if (GetUpgrade(Upgrade.UP.TINY)) { if (scale != 0.5f) scale = 0.5f; }
        else if (GetUpgrade(Upgrade.UP.HUGE)) { if (scale != 2f) scale = 2f; }

        velocity.x = 2.5f; velocity.y = 0;
        cooldown = 0; hasshot = false;
        bunce = Vector2.zero;
        biggiesmall = 0;
        flash = 0;
        rainbowshots = 0;
        if (SpecialMove) mbubbletimer = 4.5f; else mbubbletimer = 0f;

        // Costume swap shows the next player's skin. In that case the tether beads are neither
        // built nor removed here.
        if (GetUpgrade(Upgrade.UP.COSTUMESWAP))
            IMG.SetSprite("ships-player" + game.data.GetPlayerByID(game.data.GetNextPID(CID)).Costume + '-', 8);
        else
        {
            // With exactly two players only the lower-numbered one builds the six beads, so a
            // single chain is drawn between them. With any other count each player builds its own.
            if (GetUpgrade(Upgrade.UP.TETHER) && bubbles.Count == 0 && (CID <= game.data.FirstPID || game.data.PlayerCount != 2))
            {
                for (int x = 0; x < 6; x++)
                {
                    AniManager b = new AniManager("effects-bubbletether", 2);
                    b.AddBasicPose(2, 0.2f);
                    // Frames come out as 0,0,0,1,1,1, and each bead is pre-advanced 0.067 s more
                    // than the last, so the beads animate out of step.
                    b.CurrentFrame = x / 3;
                    b.Update(0.067f * x);
                    AddChild(b);
                    bubbles.Add(b);
                }
            }
            else if (!GetUpgrade(Upgrade.UP.TETHER) && bubbles.Count > 0)
            {
                for (int x = bubbles.Count - 1; x >= 0; x--)
                {
                    bubbles[x].RemoveFromContainer();
                    bubbles.RemoveAt(x);
                }
            }
        }
        UpdateUpgrades();
    }
    /// <summary>
    /// Called after losing a non-final life. The hat is lost. The ship re-enters at speed 3.5 with
    /// 3 s of blinking and 2 s of grace, during which Update runs Intro. The lives bubble is shown,
    /// hp is restored, and lives is raised to at least 1.
    /// </summary>
    public void ResetDeath()
    {
        if (hat != null)
            hat.Destroy(this, wavestage, game);
        RemoveHat(false);
        destroyed = false;
        ResetPosition();
        velocity.x = 3.5f;
        flash = 3f; deathticker = 2f;
        ShowLives();
        hp = 1f;
        if (lives == 0) lives = 1;
    }

    /// <summary>
    /// Clamps the center so half the scaled sprite stays on screen. On bouncy turf, touching the
    /// lower edge zeroes the bounce cooldown and the combo first, so that Bunce pushes the ship
    /// with force 20 along the direction from (0, -1) to the origin, which is +y.
    /// </summary>
    private void Bind()
    {
        if (x < -Game1.HWIDTH + IMG.width * scale / 2) x = -Game1.HWIDTH + IMG.width * scale / 2;
        if (x > Game1.HWIDTH - IMG.width * scale / 2) x = Game1.HWIDTH - IMG.width * scale / 2;
        if (y < -Game1.HHEIGHT + IMG.height * scale / 2)
        {
            y = -Game1.HHEIGHT + IMG.height * scale / 2;
            if (GetUpgrade(Upgrade.UP.BOUNCY))
            { bunceticker = 0f; game.achievements.Bouncing++; bouncecombo = 0; Bunce(new Vector2(0, -1), Vector2.zero, 20f, true); }
            y = -Game1.HHEIGHT + IMG.height * scale / 2; //double-stop in case of bunce
        }
        if (y > Game1.HHEIGHT - IMG.height * scale / 2) y = Game1.HHEIGHT - IMG.height * scale / 2;
    }

    /// <summary>
    /// With a cape, bullet subtype 1 becomes 18 and every other subtype is raised by 15, so 4, 5
    /// and 6 become 19, 20 and 21. Without a cape the subtype is returned unchanged. Shoot passes
    /// cape visibility, not the field of the same name.
    /// </summary>
    public int SetBulletUpgrade(bool hascape, int btype)
    {
        if (!hascape) return btype;
        if (btype == 1) return 18;
        btype += 15;
        return btype;
    }
    public void SetFlips(int flipcount)
    { flips = flipcount; }
    /// <summary>
    /// Spins at 1080 degrees per second, one turn every third of a second. Each time rotation
    /// passes plus or minus 360, one roll is used up and the angle wraps, and the last roll snaps
    /// back to 0. Example: flips = 2 takes about 0.67 s.
    /// </summary>
    private void UpdateFlips(float dtime)
    {
        if (flips == 0) return;
        if (flips < 0)
        {
            rotation -= 360 * 3 * dtime;
            if (rotation < -360) { flips++; if (flips == 0) rotation = 0; else rotation += 360; }
        }
        else
        {
            rotation += 360 * 3 * dtime;
            if (rotation > 360) { flips--; if (flips == 0) rotation = 0; else rotation -= 360; }
        }
    }
    /// <summary>
    /// The deflect zone grows as the timer falls: 18 x 16, then 30 x 36, then 34 x 44, then 120 x
    /// 104. Each frame, bullets inside the current rectangle are deflected through the wave.
    /// </summary>
    private void UpdateShotgunEater(float dtime)
    {
        shotgunticker = Mathf.Max(0f, shotgunticker - dtime);
        if (shotgunticker == 0f) return;
        Rect conic;
        if (shotgunticker > 0.12f)
            conic = new Rect(shotgunsource.x, shotgunsource.y - 5, 18, 16);
        else if (shotgunticker > 0.09f)
            conic = new Rect(shotgunsource.x, shotgunsource.y - 15, 30, 36);
        else if (shotgunticker > 0.06f)
            conic = new Rect(shotgunsource.x + 7, shotgunsource.y - 19, 34, 44);
        else
            conic = new Rect(shotgunsource.x + 25, shotgunsource.y - 51, 120, 104);
        wavestage.DeflectBullets(conic, true);
    }

    /// <summary>
    /// Nothing fires without lives, while jammed, or on bouncy turf. The bullet type comes from the
    /// rainbow cycle or the current weapon.
    /// </summary>
    private void Shoot(Vector2 shotpos, bool playsound)
    {
        if (lives == 0 || ailments[(int)AILMENT.JAM] > 0f) return;
        if (GetUpgrade(Upgrade.UP.BOUNCY)) return; //doesn't shoot on bouncy turf

        hasshot = true;

        Bullet _b; //base bullet
        String bsnd;
        int btype;
        if (GetUpgrade(Upgrade.UP.RAINBOWGUN))
        {
            // The rainbow counter runs in a 35-shot cycle: shots 1 to 7 are type 1, 8 to 10 type
            // 2, 11 to 25 type 3, 26 to 28 type 4 and 29 to 35 type 5. The 35th shot wraps the
            // counter back to 0.
            rainbowshots++;
            if (rainbowshots < 8) btype = 1;
            else if (rainbowshots < 11) btype = 2;
            else if (rainbowshots < 26) btype = 3;
            else if (rainbowshots < 29) btype = 4;
            else btype = 5;
            if (rainbowshots >= 35) rainbowshots -= 35;
        }
        else btype = weapontype;
        // The muzzle sits half the hitbox width plus 4 px ahead, with a small random downward
        // jitter scaled by ship size.
        shotpos += new Vector2(gHitbox().width / 2 + 4, scale * (-1 - game.rand.Next(3)));

        if (btype != 2)
        {
            int subtype;

            // Weapon 1 maps to subtype 1, 3 to 4, 4 to 5 and 5 to 6. The cape upgrade mapping is
            // applied afterwards.
            if (btype == 1) { subtype = 1; bsnd = "playershot"; }
            else if (btype == 3) { subtype = 4; bsnd = "lazor" + (cape.isVisible ? "upgrade" : String.Empty); }
            else if (btype == 4) { subtype = 5; bsnd = "canonball"; }
            else if (btype == 5) { subtype = 6; bsnd = "mucus" + (cape.isVisible ? "upgrade" : String.Empty); }
            else { subtype = 1; bsnd = "playershot"; }
            subtype = this.SetBulletUpgrade(cape.isVisible, subtype);
            _b = new Bullet(game, subtype, shotpos);

            _b.PID = CID;

            if (HasHat(Hat.Hattr.PKMN))
                _b.MakeBall(subtype);
            // Damage is keyed on the weapon type, not the bullet subtype, so the hat bonuses in
            // ShotDamage match weapon numbers.
            _b.Damage = ShotDamage(btype);
            cooldown = _b.cooldown;

            // Charged cannonballs grow to scale 2 or 4, with damage x1.5 at level 1 and x2 at
            // level 2. A PIRATE hat cuts the cannon's cooldown by 20%.
            if (btype == 4)
            {
                game.achievements.ResetBowling();
                if (chargelevel > 0)
                {
                    _b.scale = 2 * chargelevel;
                    _b.Damage *= chargelevel == 2 ? 2 : 1.5f;
                }
                if (HasHat(Hat.Hattr.PIRATE)) cooldown *= 0.8f;
            }
            else if (btype == 3 && chargelevel > 0)
            {
                _b.scale = 1 + 0.5f * this.chargelevel;
                _b.Velocity *= 1 - 0.2f * this.chargelevel;
                _b.Damage += 0.2f + 0.25f * this.chargelevel;
                _b.x += 10 * this.chargelevel;
            }
            if (GetUpgrade(Upgrade.UP.SLOWBULLETS))
                _b.Velocity = new Vector2(_b.Velocity.x * 0.25f, _b.Velocity.y);
            _b.SetStage(wavestage);
            wavestage.AddBullet(_b);
        }
        else if (btype == 2) //shotgun
        {
            // Five pellets are fired, one for each x from -2 to 2, and the cooldown is taken from
            // the first. Damage is ShotDamage(2) x (2.1 + 0.5 x level), so 3.1 at level 2 with
            // base 1. Each pellet's vertical speed is 0.1 x x times the base horizontal speed,
            // which fans the spread. Charging lengthens the pellets' timers by 50% per level.
            for (int x = -2; x < 3; x++)
            {
                _b = new Bullet(game, 7, shotpos);
                _b.PID = CID;
                if (cooldown == 0) cooldown = _b.cooldown;
                _b.Damage = ShotDamage(2) * (2.1f + 0.5f * chargelevel); //shotgun damage
                _b.Velocity = new Vector2(_b.Velocity.x * (1 + chargelevel * 0.4f) - Math.Abs(0.09f * x), _b.Velocity.x * 0.1f * x);
                _b.Timer *= 1 + chargelevel * 0.5f; //slower bullets, but wider spread (just sweeter range)
                if (this.chargelevel > 0)
                {
                    _b.Velocity = new Vector2(_b.Velocity.x * 1.5f , _b.Velocity.y * (chargelevel == 2 ? 0.4f : 0.65f));
                }
                wavestage.AddBullet(_b);
            }
            bsnd = "shotgun" + (cape.isVisible ? "upgrade" : String.Empty);
            ImageEffect _i;
            if (cape.isVisible)
            {
                _i = new ImageEffect(game, HasHat(Hat.Hattr.PKMN) ? 18 : 17,
                                        shotpos + new Vector2(16 * 4, -2), Vector2.zero, 0f); //super pokeballing
                shotgunsource = shotpos + new Vector2(16 * 4, -2);
                shotgunticker = SHOTGUNTIMER;
                // A zero-time step puts the first, smallest deflect zone into effect on the same
                // frame the shot is fired.
                UpdateShotgunEater(0f);
            }
            else
                _i = new ImageEffect(game, HasHat(Hat.Hattr.PKMN) ? 5 : 4,
                                        shotpos + new Vector2(16 * 4, -2), Vector2.zero, 0f, 100f); //shotty or pokeballin'
            // Each charge level moves the muzzle flash 32 px forward and widens it by half.
            _i.x += 32 * this.chargelevel;
            _i.scaleX = 1 + 0.5f * this.chargelevel;
            wavestage.AddImage(_i, false);
            if (GetUpgrade(Upgrade.UP.SLOWBULLETS))
                cooldown *= 1.1f; //lag occurs when both below slowfish and slowbullets are active, so minimize the effect.
            if (HasHat(Hat.Hattr.COP))
                cooldown *= 0.85f;
        }
        else //should not happen
            return;
        if (playsound) game.sfx.Play(bsnd);

        // Applied after the weapon-specific factors, and only the first matching upgrade counts.
        // Example: a shotgun with COP and EAGLE ends at base x0.85 x2.
        if (GetUpgrade(Upgrade.UP.EAGLE)) cooldown *= 2;
        else if (GetUpgrade(Upgrade.UP.CHARGE)) cooldown *= 1.25f;
        else if (GetUpgrade(Upgrade.UP.SLOWRELOAD)) cooldown *= 1.25f; //otherwise, less OP.

        //bullet visuals
        if (HasHat(Hat.Hattr.CLOWN))
        {
            if (btype == 1 || btype == 3) //confetti laser
            {
                ImageEffect _i = new ImageEffect(game, 1, shotpos, new Vector2(8, game.rand.Next(15) - 7), (0.9f + (float)game.rand.NextDouble() * 0.06f), 0.333f + game.rand.Next(30) * 0.0167f);
                _i.SetColor(Wave.ConfettiColor(game.rand.Next(11)));
                wavestage.AddImage(_i, false);
            }
            else //multi-confetti shots: shotgun and PEL
            {
                // Shotgun and cannon shots get nine confetti pieces, and weapon 5 gets three.
                int confetticount;
                if (btype == 5) confetticount = 3; else confetticount = 9;
                for (int x = 0; x < confetticount; x++)
                {
                    ImageEffect _i = new ImageEffect(game, 1, shotpos, new Vector2(8, game.rand.Next(15) - 7), (0.9f + (float)game.rand.NextDouble() * 0.06f), 0.333f + game.rand.Next(30) * 0.0167f);
                    _i.SetColor(Wave.ConfettiColor(game.rand.Next(11)));
                    wavestage.AddImage(_i, false);
                }
            }
        }
    }

    /// <summary>
    /// Per-frame hat logic. It hides the speech bubble when other bubbles or a non-REDNECK hat need
    /// it hidden, counts down hatticker, dispatches the Special button by hat, then runs the
    /// ongoing visor, bow, redneck and cigar behaviours. allowinput is false during Intro and
    /// Outro, and while dead, jammed or bouncing. dpos is this frame's movement.
    /// </summary>
    private void UpdateHat(float dtime, bool allowinput, Vector2 dpos)
    {
        if (hat == null)
        {
            if (hatbubble.isVisible)
                hatbubble.isVisible = false;
            return;
        }
        if (ShootInfoDisplayed || lbubble.isVisible)
        {
            if (hatbubble.isVisible)
                hatbubble.isVisible = false;
        }
        if (hat.Hattribute != Hat.Hattr.REDNECK && hatbubble.isVisible)
            hatbubble.isVisible = false;

        if (hatticker > 0f)
            hatticker = Mathf.Max(0f, hatticker - dtime);

        hat.Update(dtime); //updates the animation
        if (allowinput && game.control.KeyDown("Special", CID)) //activate the hat's special!
        {
            if (hat.Hattribute == Hat.Hattr.MASK)
                ActivateSuper();
            else if (hat.Hattribute == Hat.Hattr.BEAN)
            {
                // Adds 4.5 to bunce.x. This is above the 2 at which Update stops overriding
                // horizontal velocity with stick input, so the fart boost is not cancelled by the
                // stick.
                bunce.x += 4.5f;
                game.sfx.Play("fart");
                wavestage.AddImage(new ImageEffect(game, 8, new Vector2(x - (scale * IMG.width / 2), y + 3), new Vector2(0, 1), 1f), false);
            }
            else if (hat.Hattribute == Hat.Hattr.CAT)
                game.sfx.Play("meow" + game.rand.Next(6));
            else if (hat.ReadyForAction &&
                (hat.Hattribute == Hat.Hattr.PIG || hat.Hattribute == Hat.Hattr.RLK ||
                 hat.Hattribute == Hat.Hattr.SLUGCAT || hat.Hattribute == Hat.Hattr.COMMVID
                 || hat.Hattribute == Hat.Hattr.FEZ || hat.Hattribute == Hat.Hattr.DAVE))
                 hat.Action(1); //use it one extra time, as to deploy them or quickly disinflate
            else if (hat.Hattribute == Hat.Hattr.CIGAR)
                this.wavestage.AddImage(new ImageEffect(game, 34, pos + new Vector2(16 + 2, -4), new Vector2(3, 0.75f), 0.955f), false); //generates a cigar smoke
            else if (game.data.PlayerCount > 1) //just display the marker!
                markerticker = 2.5f;
        }
        // Fires a weak visor laser of damage 0.045 every 0.075 s while Shoot is held.
        if(allowinput && game.control.KeyHeld("Shoot", CID) && hatticker == 0f &&
            HasHat(Hat.Hattr.VISOR))
        {
            hat.Action(1);
            Bullet v = new Bullet(game, 4, pos + new Vector2(16 + 5, 6 + 1));
            v.PID = CID;
            v.Damage = 0.045f;
            v.SetStage(wavestage);
            v.IMG.SetSprite("bullets-pvisor", 3);
            wavestage.AddBullet(v);
            game.sfx.Play("hatlaser");
            hatticker = 0.075f;
        }
        else if (HasHat(Hat.Hattr.BOW) && hatticker == 0f)
        {
            // Sparkles every 0.12 s while the ship moved more than half a pixel this frame.
            // Otherwise it checks again after 0.01 s.
            if (Math.Abs(dpos.magnitude) > 0.5f)
            {
                wavestage.AddImage(
                    new ImageEffect(game, 11,
                            new Vector2(x - 8, y - 8) + new Vector2(game.rand.Next(16 + 1), game.rand.Next(16 + 1)),
                            Vector2.zero, 0f), false);
                hatticker = 0.12f;
            }
            else hatticker = 0.01f;
        }
        else if (hatticker == 0 && HasHat(Hat.Hattr.REDNECK))
        {
            // Alternates a random speech bubble shown for 2 to 4 s with a quiet gap of 1.5 to 3 s.
            if (hatbubble.isVisible)
            {
                hatbubble.isVisible = false;
                hatticker = 1.5f + (float)game.rand.NextDouble() * 1.5f; //we say what now
            }
            else
            {
                hatbubble.SetElementByName("hats-redneck" + game.rand.Next(5));
                hatbubble.isVisible = true;
                hatticker = 2f + (float)game.rand.NextDouble() * 2f;
            }
        }
        else if (HasHat(Hat.Hattr.CIGAR))
        {
            // Movement lays a trail of smoke back along dpos, stepping both offsets one unit
            // toward zero per puff. Example: dpos (3, -1) gives puffs at offsets (-3, 1), (-2, 0)
            // and (-1, 0). Moving holds hatticker at 1.5. When idle it runs down and then restarts
            // at 1, which drives the wobble below.
            if (dpos.magnitude != 0)
            {
                //fill in the gaps between smoke points.
                float xp = -dpos.x, yp = -dpos.y;
                hatticker = 1.5f;
                while (Math.Abs(xp) >= 1 || Math.Abs(yp) >= 1)
                {
                    //add a smoke, then the counter.
                    Smoke _s = new Smoke(x + 34 * scale + xp, y - 3 * scale + yp);
                    _s.Duration = 1.25f;
                    _s.scale = this.scale;
                    wavestage.AddSmoke(_s);
                    if (xp < 0) xp++; else if (xp > 0) xp--; //each move is only -1 or 1, but it can jump a few pixels sometimes.
                    if (yp < 0) yp++; else if (yp > 0) yp--;
                }
            }
            else if (hatticker == 0f) hatticker = 1f; //emphasize smoking

            // As the idle ticker falls from 1 to 0 in eighths, the puff offset runs 1, 2, 1, 0,
            // -1, -2, -1, 0, and the 0.5 to 0.625 band also gives 0. While moving, the ticker is
            // 1.5, so the offset is 1.
            float xOffset;
            if (hatticker > 0.875f) xOffset = 1;
            else if (hatticker > 0.75f && hatticker <= 0.875f) xOffset = 2;
            else if (hatticker > 0.625f && hatticker <= 0.75f) xOffset = 1;
            else if (hatticker > 0.375f && hatticker <= 0.5f) xOffset = -1;
            else if (hatticker > 0.25f && hatticker <= 0.375f) xOffset = -2;
            else if (hatticker > 0.125f && hatticker <= 0.25f) xOffset = -1;
            else xOffset = 0;
            Smoke smoke = new Smoke(x + (34 + xOffset) * scale, y - (3 * scale)); //the extra x value accounts for the smoke heading in a sinusoidal pattern
            smoke.scale = this.scale;
            smoke.Duration = 1.25f;
            wavestage.AddSmoke(smoke);
        }
    }
    /// <summary>
    /// Per-frame timers and decorative children: size flicker, marker, lives bubble, tether beads,
    /// cloak smoke, charge rings and rolls.
    /// </summary>
    private void UpdateEffects(float dtime)
    {
        //this "if" will stop the mask bubble from fading while active marker or life displayed, will only resume fading when markerticker <= 0f.
        if (mbubbletimer > 0f && !ShootInfoDisplayed && !lbubble.isVisible)
            mbubbletimer = Mathf.Max(0f, mbubbletimer - dtime);

        if (biggiesmall > 0f)
        {
            biggiesmall = Mathf.Max(0f, biggiesmall - dtime);
            // Flickers between scale 2 and 1 every 5/60 s. Example: 0.9 s left gives (int)54 % 10
            // = 4, which is below 5, so scale 2. When the timer ends, scale returns to 1 unless
            // HUGE is active.
            scale = ((int)(biggiesmall * 60) % 10 < 5f) ? 2 : 1;
        }
        else if (scale == 2f && !GetUpgrade(Upgrade.UP.HUGE)) scale = 1;

        if (markerticker > 0f) markerticker = Mathf.Max(markerticker - dtime, 0f);
        //hide the life bubble if the shooting panel is visible
        if (livesticker > 0f && !ShootInfoDisplayed) livesticker = Mathf.Max(0f, livesticker - dtime);

        //bubbled tether
        if (bubbles.Count > 0)
        {
            if (!GetUpgrade(Upgrade.UP.TETHER))
            {
                foreach (AniManager m in bubbles)
                    m.RemoveFromContainer();
                bubbles.Clear();
            }
            else
            {
                // Beads sit at sevenths of the way to the next player. The offset is divided by
                // scale because the beads are children of this scaled ship.
                Vector2 _orbit = game.data.GetPlayerByID(game.data.GetNextPID(CID)).Position - this.pos;
                for (int f = 1; f < 7; f++)
                {
                    bubbles[f - 1].SetPosition(_orbit.x * (f / 7f) * (1f / scale), _orbit.y * (f / 7f) * (1f / scale));
                }
            }
        }
        foreach (AniManager m in bubbles)
            m.Update(dtime);
        // While cloaked, a puff in the costume color marks the ship's position every 0.12 s.
        if (Invisible) //add smoke if invisible
        {
            if (cloakticker > 0f)
                cloakticker = Mathf.Max(0f, cloakticker - dtime);
            if (cloakticker == 0f)
            {
                ImageEffect _img = new ImageEffect(game, 23, new Vector2(x - 8, y - 8) + new Vector2(game.rand.Next(16 + 1), game.rand.Next(16 + 1)), Vector2.zero, 0f);
                _img.SetColor(pmarkernum.color);
                wavestage.AddImage(_img, false);
                cloakticker = 0.12f;
            }
        }

        if (chargecirclecenter.isVisible) chargecirclecenter.Update(dtime);
        // Walks backwards so RemoveAt is safe. Each ring moves toward the center by 3 x its offset
        // per second and is dropped once its one-shot animation ends.
        for (int x = chargecircleorbits.Count - 1; x >= 0; x--)
        {
            chargecircleorbits[x].Update(dtime);
            chargecircleorbits[x].x -= chargecircleorbits[x].x * 3 * dtime;
            chargecircleorbits[x].y -= chargecircleorbits[x].y * 3 * dtime;
            if (chargecircleorbits[x].AnimationFinished)
            {
                RemoveChild(chargecircleorbits[x]);
                chargecircleorbits.RemoveAt(x);
            }
        }
        UpdateFlips(dtime);
    }
    /// <summary>
    /// Scripted coasting to the right with no player input. Once past HWIDTH + 32 from the left
    /// edge, speed decays 5% per 60 fps frame and snaps to 0 below 0.2. Update uses this during the
    /// respawn grace period.
    /// </summary>
    public void Intro(float dtime)
    {
        StepAilments(dtime);
        HandleFishlets(dtime, false);
        if (flash > 0f) flash = Mathf.Max(0f, flash - dtime);
        IMG.Update(dtime);
        if (cape.isVisible) cape.Update(dtime);

        UpdateHat(dtime, false, velocity * 60 * dtime);
        UpdateEffects(dtime);

        if (velocity.x == 0f) return;
        if (x > -Game1.HWIDTH + 32) velocity.x -= velocity.x * 0.05f * dtime * 60;
        if (velocity.x < 0.2f) velocity.x = 0;
        x += velocity.x * dtime * 60;
        DrawLogic();
    }
    /// <summary>
    /// A FEZ or DAVE hat that is not ReadyForAction is removed when the round ends.
    /// </summary>
    public void EndRound()
    {
        if (HasHat(Hat.Hattr.FEZ) || this.HasHat(Hat.Hattr.DAVE))
        {
            if (hat.ReadyForAction == false) RemoveHat(false);
        }
    }
    /// <summary>
    /// Exit run. Vertical motion stops and horizontal speed starts at no less than 0.5, gaining
    /// 0.15 per 60 fps frame until it reaches 8. Any charge or charged burst is cancelled.
    /// </summary>
    public void Outro(float dtime)
    {
        if (velocity.y != 0)
            velocity.y = 0;
        UpdateEffects(dtime);
        StepAilments(dtime);
        HandleFishlets(dtime, false);
        if (flash > 0f) flash = Mathf.Max(0f, flash - dtime);
        IMG.Update(dtime);
        if (cape.isVisible) cape.Update(dtime);

        UpdateHat(dtime, false, velocity * 60 * dtime);
        if (velocity.x < 0.5f) velocity.x = 0.5f;
        else if (velocity.x < 8f) velocity.x += 0.15f * dtime * 60;
        x += velocity.x * dtime * 60;

        if (chargeticker > 0f)
        {
            chargeticker = 0f; game.sfx.KillSpecificSound("chargeshot" + CID);
        }
        if (chargeexpend > 0f)
        {
            chargeexpend = 0f; chargelevel = 0;
        }
        DrawLogic();
    }
    public bool CanBunce { get { return bunceticker == 0f; } }

    /// <summary>
    /// Ignored while blinking, in respawn grace, inside the 0.1 s cooldown, while reviving, or when
    /// weaker than the knockback already in effect. A force above 2 clears velocity even if the two
    /// points then turn out equal. Example: origin (0, 0), mypos (3, 4) and force 8 give bunce
    /// (4.8, 6.4).
    /// </summary>
    public void Bunce(Vector2 origin, Vector2 mypos, float force, bool playsfx)
    {
        if (flash > 0f || deathticker > 0f) return;
        if (bunceticker > 0f || reviving) return;
        if (force <= bunce.magnitude) return;
        if (force > 2f) velocity = Vector2.zero;
        if (mypos == origin) return;
        Vector2 dir = mypos - origin;
        dir /= dir.magnitude;
        bunce = dir * force;
        if (playsfx) game.sfx.Play("bounce");
        bunceticker = 0.1f;
    }
    /// <summary>
    /// Unlike the overload above, this skips the cooldown and strength checks and sets vertical
    /// knockback of 12 in the given sign directly.
    /// </summary>
    public void Bunce(int dir) //used for bouncy turf
    {
        if (flash > 0f || deathticker > 0f) return;
        bunce.y = 12f * dir;
        velocity.y = 0f;
        bunceticker = 0.1f;
        game.sfx.Play("bounce");
    }
    /// <summary>
    /// Pull starts past 160 px and is shared equally. Example: at 200 px apart, each ship moves 4
    /// px toward the other.
    /// </summary>
    private void Tether(Player otherp)
    {
        // Does nothing while either ship is blinking.
        if (flash > 0f || otherp.flash > 0f) return;
        float dist = (Position - otherp.Position).magnitude;
        if (Math.Abs(dist) > 160f)
        {
            Vector2 pull = otherp.Position - this.Position;
            pull.Normalize();
            pull *= (dist - 160f) * 0.1f;
            x += pull.x;
            y += pull.y;
            otherp.Position -= pull;
        }
    }
    /// <summary>
    /// Capped at 9 lives. In multiplayer a dead player is revived in place with one life and the
    /// revive bubble. Ghost mode stays on until ResetPosition sees lives above zero.
    /// </summary>
    public void ExtraLife()
    {
        if (Lives >= 9) return;
        if (lives == 0 && game.data.PlayerCount > 1) //revive dead player!
        {
            if (hat != null)
                hat.Destroy(this, wavestage, game);
            RemoveHat(false);
            destroyed = false;
            revbubble.RemoveFromContainer();
            AddChild(revbubble);
            this.reviving = true;
            hp = 1;
            lives = 1;
        }
        else
        {
            this.Lives++;
            ShowLives();
            game.sfx.Play("extraguy");
        }
    }
    public void ShowLives() { livesticker = 2.5f; }

    /// <summary>
    /// Iterates backwards so removal is safe. Fishlets at HP 0 are dropped, and achievement 28 is
    /// granted when the last one goes. The rest follow the ship and fire when shootan is set.
    /// </summary>
    private void HandleFishlets(float dtime, bool shootan)
    {
        if (fishlets.Count == 0) return;
        float dfishposx = Game1.RoundFloat(this.gHitbox().width / 1.25f); dfishposx = IMG.width;
        for (int f = fishlets.Count - 1; f >= 0; f--)
        {
            if (fishlets[f].HP == 0) //time's up
            {
                fishlets.RemoveAt(f);
                if (fishlets.Count == 0) game.SetAchievement(28);
            }
            else fishlets[f].Update(dtime, scale, pos, shootan, dfishposx, CID);
        }
    }

    /// <summary>
    /// Ghost movement in multiplayer; in single player the ghost is simply hidden. It follows the
    /// same swap, attraction, roll, stick, bounce and tether rules as a live ship, but without the
    /// hat speed bonus, the SLOW ailment or shooting. Anything it passes over is slowed by 0.02.
    /// </summary>
    private void UpdateDead(float dtime)
    {
        if (game.data.players.Count == 1)
        {
            this.isVisible = false; //just stop it.
            return;
        }
        base.Update(dtime);
        IMG.Update(dtime);
        UpdateEffects(dtime);
        if (bunceticker > 0) bunceticker = Mathf.Max(0f, bunceticker - dtime);

        if (swapticker > 0f && GetUpgrade(Upgrade.UP.BAITSWITCH))
        {
            swapticker = Mathf.Max(0f, swapticker - dtime);
            if (swapticker == 0f)
            {
                Vector2 p1 = this.Position;
                for (int c = 0; c < game.data.PlayerCount; c++) //let's shift positions
                {
                    wavestage.AddImage(new ImageEffect(game, 12, game.data.players[c].Position, Vector2.zero, 1f), true);
                    if (c == game.data.PlayerCount - 1) game.data.players[c].Position = p1; //player 1 thing
                    else game.data.players[c].Position = game.data.players[c + 1].Position;
                }
                swapticker = (float)game.rand.NextDouble() * 2.5f + 1.5f;
                game.sfx.Play("poof");
            }
        }
        else if (GetUpgrade(Upgrade.UP.ATTRACTIVE))
            this.pos += Game1.GetAngle(game.data.GetPlayerByID(game.data.GetNextPID(CID)).Position, pos) * 60f * dtime;
        else if (GetUpgrade(Upgrade.UP.REPULSIVE))
            this.pos -= Game1.GetAngle(game.data.GetPlayerByID(game.data.GetNextPID(CID)).Position, pos) * 60f * dtime;

        if (GetUpgrade(Upgrade.UP.BOUNCY) && game.control.KeyDown("Shoot", CID) && flips == 0)
        {
            if (game.control.KeyHeld("Right", CID)) this.SetFlips(1);
            else this.SetFlips(-1);
        }

        float dspeed = speed * (GetUpgrade(Upgrade.UP.SLOWFISH) ? 0.7f : 1);
        if (GetUpgrade(Upgrade.UP.FAST)) dspeed += 2.0f;
        if (GetUpgrade(Upgrade.UP.DOUBLETIME)) dspeed *= 0.9f;
        // Stick input overrides velocity only while knockback is small, so a strong bounce is not
        // cancelled by the stick.
        if (Math.Abs(bunce.x) < 2)
        {
            if (GetUpgrade(Upgrade.UP.FRICTIONLESS) && Mathf.Abs(game.control.XAxis(CID)) < 0.3f)
                velocity.x -= 2.5f * velocity.x * dtime;
            else velocity.x = dspeed * game.control.XAxis(CID) * Reverse;
        }
        if (GetUpgrade(Upgrade.UP.BOUNCY))
        {
            // Bouncy turf pulls velocity.y down by 12 per second while vertical knockback is below
            // 3.
            if (bunce.y < 3) velocity.y -= 12 * dtime;
        }
        else if (Math.Abs(bunce.y) < 2)
        {
            if (GetUpgrade(Upgrade.UP.FRICTIONLESS) && Mathf.Abs(game.control.YAxis(CID)) < 0.3f)
                velocity.y -= 2.5f * velocity.y * dtime;
            else velocity.y = dspeed * game.control.YAxis(CID) * Reverse;
        }
        pos += (velocity + force) * dtime * 60;
        if (GetUpgrade(Upgrade.UP.TETHER))
            Tether(game.data.GetPlayerByID(game.data.GetNextPID(CID)));
        if (bunce != Vector2.zero)
        {
            pos += bunce * 60 * dtime;
            Vector2 oldbunce = new Vector2(bunce.x, bunce.y);
            // At 60 fps this removes 8.5% per frame; example: bunce.x 18 becomes 16.47. Each
            // component is zeroed if it flips sign, which a large dtime can cause, or drops below
            // 0.3.
            bunce -= 5.1f * bunce * dtime; //friction
            if (bunce.x * oldbunce.x < 0) { bunce.x = 0; } //crossing the boundary
            else if (Math.Abs(bunce.x) < 0.3f) { bunce.x = 0; } //below a threshold value
            if (bunce.y * oldbunce.y < 0) { bunce.y = 0; } //crossing the boundary
            else if (Math.Abs(bunce.y) < 0.3f) { bunce.y = 0; } //below a threshold value
        }
        Bind();

        if (game.control.KeyDown("Special", CID) && game.data.PlayerCount > 1)
            markerticker = 2.5f;
        foreach (Player p in game.data.players)
        {
            if (p.CanCollide() && gHitbox().CheckIntersect(p.gHitbox()))
                p.AilMe(AILMENT.SLOW, 0.02f); //slow others down when it passes over them.
        }
        foreach (Ship h in wavestage.ships)
        {
            if (h.CanCollide() && gHitbox().CheckIntersect(h.gHitbox()))
                h.AilMe(AILMENT.SLOW, 0.02f); //same
        }
        DrawLogic();
    }
    /// <summary>
    /// Order matters. The shoot hint, ghost hand-off, cheats and timers run first, then the respawn
    /// grace check, position swaps, speed, movement and decay, then clamping, fishlets and firing,
    /// player-to-player bumps, ailments, hat and effects, and DrawLogic last so visuals see the
    /// final state.
    /// </summary>
    public override void Update(float dtime)
    {
        if (shootinfoticker > 0f)
        {
            // A mash-triggered 3 s hint also drops back to 1.5 on release.
            if (game.control.KeyHeld("Shoot", CID))
            {
                shootinfoticker = Math.Max(0f, shootinfoticker - dtime);
                if (shootinfoticker == 0f)
                {
                    shootinfobtn.isVisible = false;
                    shootinfo.isVisible = false;
                }
            }
            //an optional measure, should shooting stop too soon, it'll take a while to clear at least.
            else if (shootinfoticker != 1.5f) shootinfoticker = 1.5f;
        }
        if (ghostmode)
        {
            UpdateDead(dtime);
            return;
        }

        // Cycles the weapon 1 to 5, with 5 wrapping back to 1.
        if (Game1.Cheats && game.control.KeyDown("Special", CID))
            weapontype = (weapontype % 5) + 1;
		if (Game1.Cheats && game.control.KeyDown("Back", CID))
        {
            if (hat == null)
                ApplyHat(41); //turn RLK
            else
                ApplyHat(((int)hat.Hattribute + 1) % Player.HATS);
        }
        if (Game1.Cheats && Input.GetKeyDown(KeyCode.I))
        {
            wavestage.AddPoints(1000, PID);
        }
        if (flash > 0f) flash = Mathf.Max(0f, flash - dtime);
        UpdateShotgunEater(dtime);

        Vector2 oldpos = this.Position;
        if (bunceticker > 0f) bunceticker = Mathf.Max(0f, bunceticker - dtime);
        if (superticker > 0f)
        {
            superticker = Mathf.Max(0f, superticker - dtime);
            if (superticker == 0f)
            {
                wavestage.MaskExplode(pos + new Vector2(8, 10), CID);
                RemoveHat(false);
            }
        }
        if (deathticker > 0f)
        {
            // Once the ship is fully past the left edge, any move or shoot input ends the grace
            // period early. Otherwise it keeps coasting through Intro and skips the rest of the
            // frame.
            if (x > (-Game1.WIDTH + IMG.width) / 2 &&
                (game.control.KeyHeld("Shoot", CID) || game.control.KeyHeld("Left", CID) ||
                 game.control.KeyHeld("Right", CID) || game.control.KeyHeld("Up", CID) ||
                 game.control.KeyHeld("Down", CID)))
                deathticker = 0f;
            else
            {
                deathticker = Mathf.Max(0f, deathticker - dtime);
                Intro(dtime);
                return; //nothing else to do
            }
        }
        if (swapticker > 0f && GetUpgrade(Upgrade.UP.BAITSWITCH))
        {
            swapticker = Mathf.Max(0f, swapticker - dtime);
            if (swapticker == 0f)
            {
                // Each player takes the next player's position, and the last takes this player's
                // position saved beforehand. Example: with this ship first of three at a, b and c,
                // they move to b, c and a.
                Vector2 p1 = this.Position;
                for(int c = 0; c < game.data.PlayerCount; c++) //let's shift positions
                {
                    wavestage.AddImage(new ImageEffect(game, 12, game.data.players[c].Position, Vector2.zero, 1f), true);
                    if (c == game.data.PlayerCount - 1) game.data.players[c].Position = p1; //player 1 thing
                    else game.data.players[c].Position = game.data.players[c + 1].Position;
                }
                swapticker = (float)game.rand.NextDouble() * 2.5f + 1.5f;
                game.sfx.Play("poof");
            }
        }
        else if (GetUpgrade(Upgrade.UP.ATTRACTIVE))
            this.pos += Game1.GetAngle(game.data.GetPlayerByID(game.data.GetNextPID(CID)).Position, pos) * 60f * dtime;
        else if (GetUpgrade(Upgrade.UP.REPULSIVE))
            this.pos -= Game1.GetAngle(game.data.GetPlayerByID(game.data.GetNextPID(CID)).Position, pos) * 60f * dtime;
        
        //roll, only when some buttons aren't being held
        if (GetUpgrade(Upgrade.UP.BOUNCY) && game.control.KeyDown("Shoot", CID) && flips == 0)
        {
            if (game.control.KeyHeld("Right", CID)) this.SetFlips(1);
            else this.SetFlips(-1);
        }

        // Example: base 3.5 with SLOW 0.2 and a cape gives 3.5 x 0.8 x 1.2 = 3.36. Bunny or scout
        // hats add 2 before the multipliers, and FAST adds 2 after the SLOWFISH and SLOW factors.
        float dspeed = (speed + (HasHat(Hat.Hattr.BUNNY) || HasHat(Hat.Hattr.SCOUT) ? 2 : 0)) *
                       (GetUpgrade(Upgrade.UP.SLOWFISH) ? 0.7f : 1) * (1 - ailments[(int)AILMENT.SLOW]);
        if (GetUpgrade(Upgrade.UP.FAST)) dspeed += 2.0f;
        if (cape.isVisible) dspeed *= 1.2f;
        if (GetUpgrade(Upgrade.UP.DOUBLETIME)) dspeed *= 0.9f;
        // In single player nothing more is processed once hp has reached zero.
        if (hp <= 0f)
        {
            if (game.data.PlayerCount == 1)
                return;
        }
        if (Math.Abs(bunce.x) < 2 && ailments[(int)AILMENT.JAM] == 0f)
        {
            if (GetUpgrade(Upgrade.UP.FRICTIONLESS) && Mathf.Abs(game.control.XAxis(CID)) < 0.3f)
                velocity.x -= 2.5f * velocity.x * dtime;
            else velocity.x = dspeed * game.control.XAxis(CID) * Reverse;
        }

        if (GetUpgrade(Upgrade.UP.BOUNCY))
        {
            if (bunce.y < 3) velocity.y -= 12 * dtime;
        }
        else if (Math.Abs(bunce.y) < 2)
        {
            if (GetUpgrade(Upgrade.UP.FRICTIONLESS) && Mathf.Abs(game.control.YAxis(CID)) < 0.3f)
                velocity.y -= 2.5f * velocity.y * dtime;
            else velocity.y = dspeed * game.control.YAxis(CID) * Reverse;
        }

        pos += (velocity + force) * dtime * 60;
        // Recoil loses 4 x dtime of itself each frame. It is zeroed below 0.3, or when dtime is
        // 0.25 or more, where that factor would reach or pass a full reversal.
        if (force != Vector2.zero)
        {
            if (force.magnitude < 0.3f)
                force = Vector2.zero;
            else if (dtime < 0.25f)
                force -= force * 4f * dtime;
            else
                force = Vector2.zero;
        }
        if (bunce != Vector2.zero)
        {
            pos += bunce * 60 * dtime;
            Vector2 oldbunce = new Vector2(bunce.x, bunce.y);
            bunce -= 5.1f * bunce * dtime; //friction
            if (bunce.x * oldbunce.x < 0) { bunce.x = 0; } //crossing the boundary
            else if (Math.Abs(bunce.x) < 0.3f) { bunce.x = 0; } //below a threshold value
            if (bunce.y * oldbunce.y < 0) { bunce.y = 0; } //crossing the boundary
            else if (Math.Abs(bunce.y) < 0.3f) { bunce.y = 0; } //below a threshold value
        }

        // Sinking and floating drift only happen while there is no vertical velocity.
        if ((HasHat(Hat.Hattr.FATCAT) || GetUpgrade(Upgrade.UP.SINKING)) && velocity.y == 0f)
            y -= 0.75f * dtime * 60;
        else if ((HasHat(Hat.Hattr.BALLOON) || GetUpgrade(Upgrade.UP.FLOATING)) && velocity.y == 0f)
            y += 0.75f * dtime * 60;

        if (GetUpgrade(Upgrade.UP.TETHER))
            Tether(game.data.GetPlayerByID(game.data.GetNextPID(CID)));

        Bind();
        HandleFishlets(dtime, game.control.KeyHeld("Shoot", CID) && !GetUpgrade(Upgrade.UP.BOUNCY) && ailments[(int)AILMENT.JAM] == 0f);

        // RAPIDFIRE drains the cooldown twice as fast.
        if (cooldown > 0f && GetUpgrade(Upgrade.UP.RAPIDFIRE)) cooldown = Mathf.Max(0f, cooldown - 2 * dtime);
        else if (cooldown > 0f) cooldown = Mathf.Max(0f, cooldown - dtime);
        //shoot if the player's pushing shoot and cooldown is 0
        if (GetUpgrade(Upgrade.UP.CHARGE))
        {
            if (chargeexpend > 0f)
            {
                chargeexpend = Mathf.Max(0f, chargeexpend - dtime);
                if (chargeexpend == 0) chargelevel = 0;
                // During a burst the cooldown drains twice as fast for the laser and 1.5 times for
                // other weapons. chargelevel drops to 0 when the window closes.
                if (cooldown > 0 && weapontype == 3) cooldown = Mathf.Max(0f, cooldown - 2 * dtime);
                else if (cooldown > 0) cooldown = Mathf.Max(0f, cooldown - 1.5f * dtime);
                else if (weapontype == 1) //double tap
                {
                    Shoot(pos + new Vector2(0, 8), true);
                    Shoot(pos + new Vector2(0, -8), false);
                    force.x -= 1.5f;
                    cooldown *= 1.25f;
                }
                else if (weapontype == 3)
                {
                    Shoot(pos, true);
                    force.x -= 1.5f;
                }
                else if (weapontype == 2 || weapontype == 4)
                {
                    Shoot(pos, true);
                    bunce.x -= 6 + 8 * chargelevel;
                    chargelevel = 0;
                    chargeexpend = 0f;
                }
                else if (weapontype == 5)
                {
                    Shoot(pos + new Vector2(16 * 1 + 12, 0), true);
                    Shoot(pos + new Vector2(16 * 1 + 12 / 2, 8), false);
                    Shoot(pos + new Vector2(16 * 1 + 12 / 2, -8), false);
                    cooldown *= 2; force.x -= 4.5f;
                }
            }
            else
            {
                // chargeticker == 0 marks the idle state; a cooldown still running blocks a new
                // charge.
                if ((game.control.KeyDown("Shoot", CID) || game.control.KeyHeld("Shoot", CID)) && chargeticker == 0f && cooldown == 0f) //charge up!
                {
                    chargeticker = dtime;
                    if (game.control.KeyDown("Shoot", CID))
                        Shoot(pos, true);
                    game.sfx.PlayNamedSound("chargeshot", "chargeshot" + CID);
                }
                else if ((game.control.KeyUp("Shoot", CID) && chargeticker > 0f) || chargeticker >= 4f) //unleash!
                {
                    // A short press while the cooldown is still running fires nothing, but the
                    // charge is still cleared below.
                    if (chargeticker <= 0.75f && cooldown == 0f)
                    {
                        Shoot(pos, true);
                        chargelevel = 0;
                        chargeexpend = 0f;
                    }
                    else if ((chargeticker > 0.75f) && (chargeticker <= 1.75f))
                    {
                        chargelevel = 1;
                        if (weapontype == 5) chargeexpend = 0.8f;
                        else if (weapontype == 1) chargeexpend = 0.4f;
                        else chargeexpend = 0.5f;
                    }
                    else if (chargeticker > 1.75f)
                    {
                        chargelevel = 2;
                        if (weapontype == 5) chargeexpend = 1.5f;
                        else if (weapontype == 3 || weapontype == 1) chargeexpend = 1.2f;
                        else chargeexpend = 1.5f; //shotgun, cannon
                    }
                    game.sfx.KillSpecificSound("chargeshot" + CID);
                    chargeticker = 0f;
                    foreach (AniManager m in chargecircleorbits)
                        m.RemoveFromContainer();
                    chargecircleorbits.Clear();
                }
                else if (game.control.KeyHeld("Shoot", CID) && cooldown == 0f)
                {
                    chargeticker += dtime;
                    if (chargeticker > 0.25f && Game1.Passed(dtime, chargeticker % 0.2f, 0.1f, true))
                    {
                        AniManager _AM = new AniManager("effects-chargecircle", 5);
                        _AM.AddBasicPose(5, 0.12f);
                        _AM.SetMode(AniManager.MODE.ONCE);
                        //game.rand.Next(4, 28) * 10 will be in the divisions of 360, calculate.
                        float _degrees = (lastdeg + game.rand.Next(4, 28) * 10) % 360;
                        lastdeg = (int)_degrees;
                        double radian = Math.PI * 2;
                        // degrees x 2pi / 360 converts the angle to radians.
                        _AM.x = 64 * (float)Math.Cos(_degrees * radian / 360);
                        _AM.y = -64 * (float)Math.Sin(_degrees * radian / 360);
                        chargecircleorbits.Add(_AM);
                        AddChild(chargecircleorbits[chargecircleorbits.Count - 1]);
                    }
                }
            }
        }
        else if (game.control.KeyHeld("Shoot", CID) && cooldown == 0f) //standard mode
        {
            Shoot(pos, true);
            if (GetUpgrade(Upgrade.UP.ARMS))
            {
                Shoot(pos + new Vector2(-8, -20 * scale), true);
                Shoot(pos + new Vector2(-8, 20 * scale), false);
                cooldown *= 1.5f;
            }
        }

        if (game.control.KeyDown("Special", CID) && game.data.PlayerCount > 1 && this.hat == null)
            markerticker = 2.5f;
        // Overlapping a living player pushes both apart with force 8, or 12 when RUBBERY; only the
        // other player's bounce plays the sound. A player with no lives left slows the other
        // instead.
        for (int j = game.data.PlayerCount - 1; j >= 0; j--)
        {
            if (game.data.players[j].PID != CID && game.data.players[j].Lives > 0)
            {
                if (gHitbox().CheckIntersect(game.data.players[j].gHitbox()))
                {
                    if (lives > 0)
                    {
                        Bunce(game.data.players[j].Position, pos,
                            GetUpgrade(Upgrade.UP.RUBBERY) ? 12 : 8, false);
                        game.data.players[j].Bunce(pos, game.data.players[j].Position,
                            GetUpgrade(Upgrade.UP.RUBBERY) ? 12 : 8, true);
                    }
                    else game.data.players[j].AilMe(AILMENT.SLOW, 0.02f);
                }
            }
        }

        StepAilments(dtime);
        IMG.Update(dtime);
        if (cape.isVisible) cape.Update(dtime);

        // Hat input is allowed only when alive, out of respawn grace, not on bouncy turf and not
        // jammed.
        UpdateHat(dtime, (lives > 0 && deathticker == 0f && !GetUpgrade(Upgrade.UP.BOUNCY) && ailments[(int)AILMENT.JAM] == 0f), pos - oldpos);
        UpdateEffects(dtime);

        // Twelve Shoot presses, each within 0.25 s of the previous one, bring the shoot hint back
        // for 3 s. Charge and bouncy modes never count.
        if(game.control.KeyDown("Shoot", CID) && !GetUpgrade(Upgrade.UP.BOUNCY) && !GetUpgrade(Upgrade.UP.CHARGE))
        {
            mashticker = 0.25f;
            mashcounter++;
            if (mashcounter >= 12)
            {
                shootinfoticker = 3f;
                shootinfobtn.isVisible = true;
                shootinfo.isVisible = true;
                mashcounter = 0;
                mashticker = 0f;
            }
        }
        else if (mashticker > 0f)
        {
            mashticker = Mathf.Max(0f, mashticker - dtime);
            if (mashticker == 0) mashcounter = 0;
        }

        DrawLogic();
        //ailments are all final in effect at this point
    }
    /// <summary>
    /// Rebuilt every frame from state. It shows the cape, the lives bubble and its number, the dead
    /// or costume skin, blinking, the marker and the special-button bubble, then copies the body
    /// tint to the arms, hat and fishlets.
    /// </summary>
    protected override void DrawLogic()
    {
        if (hascape && lives > 0 && !cape.isVisible)
            cape.isVisible = true;
        lbubble.isVisible = livesticker > 0f;
        // The number is hidden while the shoot hint is up, though the bubble itself follows
        // livesticker alone.
        lbubblenumber.isVisible = (livesticker > 0f && !ShootInfoDisplayed);
        if (ghostmode)
        {
            if (IMG.element.name.Contains("ships-player"))
                IMG.SetSprite("ships-deadplayer", 8);
            if (cape.isVisible) cape.isVisible = false;
            if (armtex.isVisible) armtex.isVisible = false;
        }
        else
        {
            if (IMG.element.name.Contains("ships-deadplayer"))
                ApplyCostume();
        }
        if (livesticker > 0f && lives > 0)
            lbubblenumber.CurrentFrame = lives - 1;
        if ((GetUpgrade(Upgrade.UP.CLOAKED) || HasHat(Hat.Hattr.CLOAK)))
            isVisible = false;
        else if (game.data.PlayerCount == 1 && ghostmode)
            isVisible = false;
        else if (flash == 0f)
            isVisible = true;
        else
        {
            // Blinking cycles a counter 0 to 3 and shows the ship on 0 and 1, so it is visible for
            // two frames and hidden for two.
            flashcounter = (flashcounter + 1) % 4;
            isVisible = flashcounter < 2;
        }
        pmarker.isVisible = markerticker > 0f;
        pmarkernum.isVisible = pmarker.isVisible;

        if (mbubbletimer > 0f && !maskbubble.isVisible && !ShootInfoDisplayed && !lbubble.isVisible)
        {
            maskbubble.isVisible = true;
            maskbubblebtn.isVisible = true;
        }
        else if (mbubbletimer <= 0f && maskbubble.isVisible)
        {
            maskbubble.isVisible = false;
            maskbubblebtn.isVisible = false;
        }
        //keep in mind that -flash- doesn't have an effect on GetDrawColor
        float flashval = flash; flash = 0f;
        IMG.color = GetDrawColor();
        flash = flashval;
        armtex.color = IMG.color;

        if (hat != null && hat.color != IMG.color)
            hat.color = IMG.color;
        foreach (Fishlet f in fishlets)
        {
            if (f.color != IMG.color)
                f.color = IMG.color;
        }
        // The center glow appears after 0.75 s of charging and grows to 1.5x after 1.75 s, the
        // same thresholds that choose levels 1 and 2.
        if (chargecirclecenter.isVisible == true && chargeticker <= 0.75f) chargecirclecenter.isVisible = false;
        else if (chargecirclecenter.isVisible == false && chargeticker >= 0.75f) chargecirclecenter.isVisible = true;
        if (chargeticker < 1.75f && chargecirclecenter.scale != 1f) chargecirclecenter.scale = 1f;
        else if (chargeticker >= 1.75f && chargecirclecenter.scale != 1.5f) chargecirclecenter.scale = 1.5f;
    }
}
