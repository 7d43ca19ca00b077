/*
 * Base class for an on-screen enemy ship. It keeps hit points, score, confetti count and six
 * ailment slots indexed by AILMENT. Update or UpdateCredits runs each frame to count down the hit
 * flash, the spawn delay and the ailments, and DrawLogic turns that state into a tint. Damage and
 * Collision lower hp and call Destroy, which bursts confetti into the Wave given by SetStage. IMG
 * is read by the hitbox, collision and draw code, so it must be set before any of those run.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Ship : FContainer
{
  protected Game1 game;
  protected AniManager IMG;
  protected Vector2 velocity;
  protected Vector2 suckit;
  protected float hp, hpm;
  protected float delay;
  protected float flash;
  
  protected int state;
  protected int score, confetti;
  protected int flashcounter = 0;
  
  protected Wave wavestage;
  /// <summary>
  /// Strength or timer per ailment, indexed by the AILMENT value; ailmentflags marks an ailment
  /// applied since the last StepAilments.
  /// </summary>
  protected List<float> ailments;
  protected List<bool> ailmentflags;
  protected bool destroyed;
  
  // for special guys
  protected FSprite scouter;
  protected FWipeSprite scouterbar;

    public Ship(Game1 g)
    {
    game = g;
    
    // Six slots, one per distinct AILMENT value 0 to 5, so the enum casts used as indexes stay in
    // range.
    ailments = new List<float>();
    ailments.Add(0);
    ailments.Add(0);
    ailments.Add(0);
    ailments.Add(0);
    ailments.Add(0);
    ailments.Add(0);
    
    ailmentflags = new List<bool>();
    ailmentflags.Add(false);
    ailmentflags.Add(false);
    ailmentflags.Add(false);
    ailmentflags.Add(false);
    ailmentflags.Add(false);
    ailmentflags.Add(false);
    
    score = 10;
    confetti = 8;
    
    destroyed = false;
    }
  
  public float HP {
    get { return hp;}
    set { hp = value;}
  }
    
  public float HPM {
    get { return hpm;}
  }
    
  protected virtual Vector2 pos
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
  
  protected void ConfigureScouterBar()
    {
    // The bar is placed relative to scouter, so scouter must exist first; without it no bar is
    // made.
    if(scouter == null)
      {
      return;
      }

    scouterbar = new FWipeSprite("effects-white");
    scouterbar.width = 42;
    scouterbar.height = 6;
    scouterbar.color = new Color(0.2f, 0.75f, 0.2f);

    scouterbar.x = scouter.x + 17;
    scouterbar.y = scouter.y + 8;

    SetScouterBar();

    AddChild(scouterbar);
    }
  
  private void SetScouterBar()
    {
    if(scouterbar == null)
      {
        return;
      }

    // Wipe fraction is hp over hpm, so a ship at half health shows a half-filled bar.
    scouterbar.wipeLeftAmount = hp / hpm;

    // The scouter and its bar are shown only while some player wears the SCOUTER hat.
    scouter.isVisible = game.data.players.Any((pc) => pc.HasHat(Hat.Hattr.SCOUTER));
    scouterbar.isVisible = scouter.isVisible;
    }
  
  public virtual void SetStage(Wave s)
    {
    wavestage = s;
    }  
  
  public virtual void SetLevel(int level)
    {
    // Level is capped at 30. The score multiplier is 0.95 + 0.1 * level, so level 10 gives 1.95
    // and a base score of 10 becomes 19 after truncation. hpm copies hp, so hp must be set before
    // this call.
    level = System.Math.Min(30, level);
    float v = 0.95f + .1f * level;
    score = (int) (score * v);
    hpm = hp;
    }  
  
  public void SetDelay(float amount)
    {
    delay = amount;
    }
  
  public void CutConfetti(float amt)
    {
    // For example, 8 confetti cut by 0.5 rounds to 4.
    confetti = Mathf.RoundToInt(confetti * amt);
    }
  
  public virtual void AilMe(AILMENT AIL, float amt)
    {
    if(!ailmentflags[(int) AIL])
      {
      // Moves the value a fraction amt of the way toward 0.9: SLOW 0.35 from 0 gives 0.315, and a
      // second hit gives about 0.52. The flag allows only one application per frame.
      ailments[(int) AIL] += (0.9f - ailments[(int) AIL]) * amt;
      ailmentflags[(int) AIL] = true;

      if(AIL == AILMENT.LOVE)
        {
        // Mirrors the sprite horizontally for a charmed ship.
        scaleX = -1;
        }
      }
    }  
  
  public virtual void SuckIt(Vector2 dest)
    {
    suckit = dest;
    ailmentflags[(int) AILMENT.VORTEX] = true;
    }  
  
  protected void StepAilments(float dtime)
    {
    // DARK, SLOW and TRIPPY skip decay on a frame when they were just applied. Otherwise they fade
    // by 0.3 per second (TRIPPY 0.24), so SLOW 0.315 clears in about 1.05 s.
    for(int i = 0; i < 3; i++)
      {
      if(ailmentflags[i])
        {
        ailmentflags[i] = false;
        continue;
        }

      if(ailments[i] > 0)
        {
        ailments[i] = System.Math.Max(0, ailments[i] - ((i == (int) AILMENT.TRIPPY) ? 0.24f : 0.3f) * dtime);
        continue;
        }
      }

    // love emitter
    if(ailments[(int) AILMENT.LOVE] > 0)
      {
      // LOVE counts down in seconds and is reset to 0.2 on reaching zero. Once set it stays
      // positive and emits an effect every 0.2 s.
      ailments[(int) AILMENT.LOVE] = Mathf.Max(0, ailments[(int) AILMENT.LOVE] - dtime);

      if(ailments[(int) AILMENT.LOVE] == 0)
        {
        ailments[(int) AILMENT.LOVE] = 0.2f;
        wavestage.AddImage(new ImageEffect(game, 24, pos + (scouter != null ? new Vector2(scouter.x, scouter.y) : Vector2.zero), new Vector2(0, 1.5f), 0.98f, -1), true);
        }
      }

    // STUN follows the same skip-on-apply rule and decays by 1 per second.
    if(ailmentflags[(int) AILMENT.STUN])
      {
      ailmentflags[(int) AILMENT.STUN] = false;
      return;
      }

    if(ailments[(int) AILMENT.STUN] > 0)
      {
      ailments[(int) AILMENT.STUN] = System.Math.Max(0, ailments[(int) AILMENT.STUN] - dtime);
      }
    }
  
  // Static functions
  public static void CreateConfetti(Game1 gm, Wave ws, Vector2 targetpos, int quantity)
    {
    for(int i = 0; i < quantity; i++)
      {
      // Each piece gets a velocity component in -5 to 5. The last value is 0.333 + n * 0.0167,
      // with n from 10 to 29, which is about 0.5 to 0.82.
      ws.AddConfetti(targetpos, new Vector2((float)gm.rand.NextDouble() * 2 - 1, (float)gm.rand.NextDouble() * 2 - 1) * 5, 0.93f, 0.333f + gm.rand.Next(10, 30) * 0.0167f);
      }
    }

  public virtual void Destroy()
    {
    Destroy(true);
    }
  
  public void Destroy(bool removechildren)
    {
    // The destroyed flag makes repeat calls do nothing. hp is zeroed even while delay is pending,
    // but then no confetti spawns and children are kept.
    if(destroyed)
      {
      return;
      }

    destroyed = true;

    hp = 0;

    if(delay > 0)
      {
      return;
      }

    int confetticount;

    // Confetti doubles if any player has PartyVision or the CLOWN hat.
    if(game.data.players.Any((pc) => pc.PartyVision) || game.data.players.Any((pc) => pc.HasHat(Hat.Hattr.CLOWN)))
      {
      confetticount = confetti * 2;
      }
    else
      {
      confetticount = confetti;
      }

    CreateConfetti(game, wavestage, pos, confetticount);

    if(removechildren)
      {
      RemoveAllChildren();
      }
    }
  
  public virtual bool IsDone()
    {
    // Done when dead or when fully past the left edge, more than WIDTH/2 + 50 + image width left
    // of centre.
    return hp <= 0 || (x < -Game1.WIDTH / 2 - 50 - IMG.width);
    }
  
  public virtual void Damage(float dmg, int pid)
    {
    Damage(dmg, false, pid);
    }
  
  public virtual void Damage(float dmg, bool isboss, int pid)
    {
    // Hits are ignored on a dead ship, a ship being pulled by a vortex, or one still right of the
    // visible area.
    if(hp <= 0 || ailmentflags[(int) AILMENT.VORTEX])
      {
      return;
      }

    if(x >= Game1.WIDTH / 2 + IMG.width / 2f - 1)
      {
      return;
      }

    hp = Mathf.Max(0, hp - dmg);
    // Starts a 0.05 s red flash that GetDrawColor reads.
    flash = 0.05f;

    if(hp <= 0)
      {
      Destroy();

      if(score > 0)
        {
        wavestage.AddPoints(score, pid);
        }

      // A boss counts as a kill even when it gives no points.
      if(score > 0 || isboss)
        {
        game.AddKill(isboss);
        }

      game.sfx.Play("enemydeath" + game.rand.Next(1, 4));
      }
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

  public virtual Rect gHitbox()
    {
    // The hitbox is the image rectangle inset by 2 px on each side.
    return new Rect(Game1.RoundFloat(x - IMG.width / 2f + 2), Game1.RoundFloat(y - IMG.height / 2f + 2), IMG.width - 4, IMG.height - 4);
    }

  public void SetYPosition(int val)
    {
    y = val;
    }
  
  // Inheritables
  public virtual bool CanCollide()
    {
    // Collidable only while alive and with its left edge inside the screen.
    return (x - IMG.width / 2f) < Game1.WIDTH / 2 && hp > 0;
    }
  
  public virtual void Collision(Bullet b)
    {
    if(!CanCollide())
      {
      return;
      }

    if(!b.CanHit)
      {
      return;
      }

    if(!gHitbox().CheckIntersect(b.gHitbox()))
      {
      return;
      }
    
    Damage(b.Damage, b.PID);
    // hp == 0 is exact here because Damage clamps hp at zero.
    b.Strikes(hp == 0);

    // hooks
    if(b.BID == 21)
      {
      AilMe(AILMENT.SLOW, 0.21f);
      }
    else if(b.BID == 32)
      {
      AilMe(AILMENT.SLOW, 0.35f);
      }

    // Bullets 33 and 34 start a vortex pull toward the bullet's position.
    if(b.BID == 33 || b.BID == 34)
      {
      SuckIt(b.Position);
      }
    }
  
  public virtual bool Collides(Ship s)
    {
    return CanCollide() && s.CanCollide() && gHitbox().CheckIntersect(s.gHitbox());
    }

  public virtual bool Collides(Rect shb)
    {
    return CanCollide() && gHitbox().CheckIntersect(shb);
    }
  
  public virtual void Collision(Ship s)
    {
    // A charmed ship never collides with other ships.
    if(!CanCollide() || !s.CanCollide() || s.IsDone() || ailments[(int) AILMENT.LOVE] > 0)
      {
      return;
      }

    if(!gHitbox().CheckIntersect(s.gHitbox()))
      {
      return;
      }

    if(s is Player)
      {
      var player = (Player) s;

      // The MAKEUP hat charms the enemy and costs the hat, so neither side is destroyed.
      if(player.HasHat(Hat.Hattr.MAKEUP))
        {
        AilMe(AILMENT.LOVE, 0.05f);
        player.RemoveHat(false);
        game.sfx.Play("smooch");

        if(this is Enemy3)
          {
          game.SetAchievement(29);
          }

        return;
        }
      }
    
    Destroy();
    s.Destroy();
    }
  
  public virtual void UpdateCredits(float dtime)
    {
    StepAilments(dtime);
    IMG.Update(dtime);

    if(flash > 0)
      {
      flash -= dtime;
      if(flash < 0)
        {
        flash = 0;
        }
      }
    
    if(delay > 0)
      {
      delay -= dtime;
      if(delay < 0)
        {
        delay = 0;
        }
      }
    else
      {
      // Once the delay has run out, the ship drifts left at 240 px per second. Unlike Update, this
      // method calls DrawLogic itself.
      x -= 240 * dtime;
      }

    DrawLogic();
    }
  
  public virtual void Update(float dtime)
    {
    if(flash > 0)
      {
      flash = System.Math.Max(0, flash - dtime);
      }
    
    if(delay > 0)
      {
      delay = System.Math.Max(0, delay - dtime);
      }
      
    StepAilments(dtime);

    if(ailmentflags[(int) AILMENT.VORTEX])
      {
      // Under a vortex the ship shrinks by 1 per second and eases toward suckit at twice the
      // remaining distance per second, getting SLOW each frame. At scale 0 it is destroyed.
      scale = Mathf.Max(0, scale - dtime);

      pos += (suckit - pos) * 2 * dtime;
      AilMe(AILMENT.SLOW, 0.1f);

      if(scale == 0)
        {
        Destroy(true);
        game.sfx.Play("enemydeath" + game.rand.Next(1, 4));
        }
      }      
    }

  protected Color GetDrawColor()
    {
    // Checks run in priority order: a background flash, then vortex, hit flash, love, slow and
    // dark, so only the first match tints the ship.
    if(game.bg.Flashing)
      {
      return Color.black;
      }

    if(ailmentflags[(int) AILMENT.VORTEX])
      {
      return Color.white;
      }

    if(flash > 0)
      {
      return Color.red;
      }

    if(ailments[(int) AILMENT.LOVE] > 0)
      {
      return new Color(1, 0.4f, 0.8f);
      }

    if(ailments[(int) AILMENT.SLOW] > 0)
      {
      // SLOW tints green; 0.3 gives (0.7, 1, 0.7).
      return new Color(1 - ailments[(int) AILMENT.SLOW], 1, 1 - ailments[(int) AILMENT.SLOW]);
      }

    if(ailments[(int) AILMENT.DARK] > 0)
      {
      return new Color(1 - ailments[(int) AILMENT.DARK], 1 - ailments[(int) AILMENT.DARK], 1 - ailments[(int) AILMENT.DARK]);
      }

    return Color.white;
    }

  protected virtual void DrawLogic()
    {
    SetScouterBar();

    var dc = GetDrawColor();

    // The color is assigned only when it changes.
    if(IMG.color != dc)
      {
      IMG.color = dc;
      }
    }

  public enum AILMENT
    {
    DARK = 0,
    SLOW = 1,
    TRIPPY = 2,
    LOVE = 3,
    STUN = 4,
    VORTEX = 5,
    /// <summary>
    /// INK, SNARE and JAM share the values of DARK, SLOW and STUN, so they address the same slots.
    /// </summary>
    INK = DARK,
    SNARE = SLOW,
    JAM = STUN
    }
}
