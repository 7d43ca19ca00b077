/// <summary>
/// A multi-segment serpent boss runs on an integer state machine in Update. The states are entrance
/// (0), idle wait (10), fireball volley (20–21), laser charge and beam (30–33), flee (99), and a
/// death sequence (777–780) that ends by calling BossDeathComplete and reaching 781. Each frame,
/// Slither steers the head vertically toward targetpos, and NewHeight re-picks that target
/// alternately above and below. After the state step, UpdateBody makes every segment chase the one
/// ahead of it, kills touching players and prunes exploded segments; DrawLogic then sets the head
/// frame and segment tint. UpdateCredits is a separate, shorter path for the credits sequence.
/// </summary>
public class Boss2 : BossShip
{
	/// <summary>
	/// Countdown reused per state: time before the next attack in state 10, and the phase timers of
	/// the death sequence.
	/// </summary>
	private float shotdelay;
	/// <summary>
	/// Countdown that also drives SetFrame: while above zero the head shows frame 1. State 31
	/// reuses it as the laser charge timer.
	/// </summary>
	private float shooting;
	/// <summary>
	/// Vertical bounds for the targets NewHeight picks, compared directly with the head's y.
	/// </summary>
	private static int YTOP = 80; // hardcoded to 'just fit'
	private static int YBOTTOM = -100;
	/// <summary>
	/// Height the head steers toward in Slither.
	/// </summary>
	private float targetpos;
	/// <summary>
	/// Fireball volleys since the last long pause or laser; reaching 5 lengthens the next delay.
	/// </summary>
	private int consecutive;
	/// <summary>
	/// Side NewHeight aims for next; it flips on each call, so targets alternate up and down.
	/// </summary>
	private bool GoUp;
	/// <summary>
	/// Set by Slither when the head overshoots targetpos; NewHeight then runs once vertical speed
	/// drops below 0.2.
	/// </summary>
	private bool Recalculate;
	/// <summary>
	/// Toggled every frame in state 780 so DrawLogic hides the head on alternate frames.
	/// </summary>
	private bool flashing;
	
	/// <summary>
	/// Ordered head to tail: index 0 follows the head and each later part follows the one before
	/// it.
	/// </summary>
	private System.Collections.Generic.List<BodyPart> body;
	
	private bool drawlaser;
	private AniManager lasercharge;
	private AniManager laserbeam;
	private FSprite laserpixels;
	
	// Constructor
	public Boss2(Game1 g, Wave ws, float inithp) : base(g, inithp)
	{
		wavestage = ws;
		score = 0;
		bossscore = 1000;
		// Full HP for this player count; state 21 divides hp by it to pick the double-fireball
		// chance.
		hpm = GetHPM(g.data.PlayerCount);
		hp = inithp;
		
		IMG = new AniManager("boss-serp", 2);
		IMG.AddBasicPose(2, 2.0f);
		AddChild(IMG);
		
		// Starts off the right edge by half the head's width, then slides in during state 0.
		pos = new UnityEngine.Vector2(Game1.HWIDTH + IMG.width / 2, Game1.HHEIGHT - 130);
		targetpos = Game1.HHEIGHT - 170; // starts at same height normally
		
		state = 0;
		velocity = new UnityEngine.Vector2(-3, -3);
		shotdelay = 0.083f;
		shooting = 0;
		confetti = 32;
		
		consecutive = 0;
		GoUp = false;
		Recalculate = false;
		flashing = false;
		
		body = new System.Collections.Generic.List<BodyPart>();
		
		// Seven segments 20 apart; UpdateBody then spreads them out to the MINX/CAPX gap.
		AddPart(pos + new UnityEngine.Vector2(60, 0),"boss-serpbody0");
		AddPart(pos + new UnityEngine.Vector2(80, 0),"boss-serpbody1");
		AddPart(pos + new UnityEngine.Vector2(100, 0),"boss-serpbody1");
		AddPart(pos + new UnityEngine.Vector2(120, 0),"boss-serpbody0");
		AddPart(pos + new UnityEngine.Vector2(140, 0),"boss-serpbody1");
		AddPart(pos + new UnityEngine.Vector2(160, 0),"boss-serpbody1");
		AddPart(pos + new UnityEngine.Vector2(180, 0),"boss-serpbody1");
		
		lasercharge = new AniManager("bullets-serplasercharge", 15);
		lasercharge.AddBasicPose(0, 8, 0.065f);
		// The second pose holds the last frames for 7 × 0.065 + 0.01 = 0.465 s, and state 33 keeps
		// the beam lethal until this pose finishes.
		lasercharge.AddPose("8,9,10,11,12,13,14,14", new float[]{0.065f, 0.065f, 0.065f, 0.065f, 0.065f, 0.065f, 0.065f, 6/600f});
		lasercharge.isVisible = false;
		lasercharge.SetMode(AniManager.MODE.ONCE);
		lasercharge.x = -(IMG.width / 2) - (lasercharge.width / 2) + 20;
		lasercharge.y = -8;
		AddChild(lasercharge);
		
		laserbeam = new AniManager("bullets-serpentbeam", 4);
		// Frame 3 plays first for 0.13 s. State 33 skips kills on frame 3, so the beam harms only
		// after this wind-up.
		laserbeam.AddPose("3,0,1,2,1", new float[]{0.13f, 0.065f, 0.065f, 0.065f, 0.065f});
		laserbeam.isVisible = false;
		laserbeam.width = 600;
		// With width 600, centring the beam 310 left of the head's left edge makes it span from 10
		// to 610 units left of that edge.
		laserbeam.x = -(IMG.width / 2) - 310;
		laserbeam.y = -11;
		laserbeam.SetMode(AniManager.MODE.ONCE);
		AddChild(laserbeam);
		
		laserpixels = new FSprite("bullets-serpentlaserpix");
		// Afterimage shown when the beam ends and faded out in Update.
		laserpixels.x = -(IMG.width / 2) - 200;
		laserpixels.y = laserbeam.y;
		laserpixels.isVisible = false;
		AddChild(laserpixels);
	}
	
	public static float GetHPM(int PlayerCount)
	{
		// Grows by 1.6× per extra player: 1 player 55, 2 players 88, 3 players 140.8.
		return 55f * (float)System.Math.Pow(1.6f, PlayerCount - 1);
	}
	
	public static float BoostHP(int PlayerCount, float currenthp)
	{
		// Keeps the same HP fraction when a player joins: 27.5 of 55 (half) becomes 44 of 88.
		return (currenthp / GetHPM(PlayerCount)) * GetHPM(PlayerCount + 1);
	}
	
	public override bool IsDone()
	{
		return state == 781;
	}
	
	
	public override void Collision(Ship s)
	{
		// Above 80 are the flee and death states, in which the head no longer destroys ships.
		if(state > 80) // standard colliding architecture
		{
			return;
		}
		
		if(!CanCollide() || !s.CanCollide() || s.IsDone())
		{
			return;
		}
		if(!(gHitbox().CheckIntersect(s.gHitbox())))
		{
			return;
		}
		// Contact destroys only the ship; the boss takes no damage here.
		s.Destroy();
	}
	
	/// <summary>
	/// Head hits go through base.Collision. A bullet touching a body segment only gets
	/// Strikes(false) and never reaches Damage here, so the body blocks shots without hurting the
	/// boss.
	/// </summary>
	public override void Collision(Bullet b)
	{
		if(hp <= 0)
		{
			return;
		}
		base.Collision(b);
		if(flash > 0)
		{
			return;
		}
		
		UnityEngine.Rect brect = b.gHitbox();
		
		foreach(BodyPart bit in body)
		{
			if(bit.Hitbox.CheckIntersect(brect))
			{
				b.Strikes(false); // if this isn't done, it'll just keep going >_<
			}
		}
	}
	
	
	public override void Destroy()
	{
		if(state >= 777) // already dying
		{
			return;
		}
		
		// Hides laser sprites so a death mid-attack leaves no beam on screen.
		lasercharge.isVisible = false;
		laserbeam.isVisible = false;
		laserpixels.isVisible = false;
		
		hp = 0;
		// 777 starts the death sequence in Update.
		state = 777;
	}
	
	public override void Flee()
	{
		// In state 99 Update accelerates the boss off to the right.
		state = 99;
		lasercharge.isVisible = false;
		laserbeam.isVisible = false;
		laserpixels.isVisible = false;
	}
	
	public override void Damage(float dmg, int pid)
	{
		// Ignored once fleeing, dying or at zero HP, so BossDefeated is reported only once.
		if(state > 80 || hp <= 0)
		{
			return;
		}
		
		base.Damage(dmg, true, pid);
		
		if (hp <= 0) 
		{
			// Call the boss death function
			// It needs the position of the boss, except we want the exploding position.
			// Which for now we'll estimate as the middle of the boss.
			bossstage.BossDefeated(bossscore, pid, pos - new UnityEngine.Vector2(IMG.width / 2, 0));
		}
	}
	
	//// --- Helpers ---
	private void AddPart(UnityEngine.Vector2 newpos, string path)
	{
		body.Add(new BodyPart(game, wavestage, newpos, path));
		AddChild(body[body.Count - 1]);
		// Segments draw behind the head; each newly added part goes behind those added earlier.
		body[body.Count - 1].MoveToBack();
	}

	private void SetFrame()
	{
		// Frame 1 while shooting or fleeing, frame 0 once shooting is exactly zero; otherwise the
		// frame is left as is.
		if((state == 99 || shooting > 0) && IMG.CurrentFrame != 1)
		{
			IMG.CurrentFrame = 1;
		}
		else if(shooting == 0 && IMG.CurrentFrame != 0)
		{
			IMG.CurrentFrame = 0;
		}
	}
	
	/// <summary>
	/// Picks a random height on the GoUp side, beyond the current y by at least 30, and limits the
	/// move to 40 from the old target. Example: targetpos -50, going up, roll 60: 60 - (-50) = 110
	/// &gt; 40, so targetpos becomes -10.
	/// </summary>
	private void NewHeight()
	{
		int newpos;
		int maxdist = 40;
		if(GoUp) 
		{
			if(y > YTOP)
			{
				newpos = YTOP;
			}
			else
			{
				// Min with YTOP - 1 keeps the lower bound below YTOP so the random range is never
				// empty; Max below does the same for YBOTTOM.
				newpos = game.rand.Next(Game1.RoundFloat(UnityEngine.Mathf.Min(YTOP - 1, y + 30)), YTOP);
			}
			if(newpos - targetpos > maxdist)
			{
				targetpos = targetpos + maxdist;
			}
			else
			{
				targetpos = newpos;
			}
		}
		else
		{
			if(y < YBOTTOM)
			{
				newpos = YBOTTOM;
			}
			else
			{
				newpos = game.rand.Next(YBOTTOM, Game1.RoundFloat(UnityEngine.Mathf.Max(y - 30, YBOTTOM + 1)));
			}
			if(targetpos - newpos > maxdist)
			{
				targetpos = targetpos - maxdist;
			}
			else
			{
				targetpos = newpos;
			}
		}
		// Flips the side and clears Recalculate, so one overshoot triggers one new target.
		GoUp = !GoUp;
		Recalculate = false;
	}
	
	/// <summary>
	/// Accelerates y toward targetpos by 7.8 per second, capped at 2.75 per 1/60 s. At dtime 1/60
	/// speed changes by 0.13 per frame, so reaching the cap from rest takes about 21 frames.
	/// </summary>
	private void Slither(float dtime, bool RecalculateOnPass)
	{
		// Exact arrival at near-zero speed picks a new height at once, without moving this frame.
		if(Game1.RoundFloat(y) == targetpos && System.Math.Abs(velocity.y) < 1 && RecalculateOnPass)
		{
			NewHeight();
			return;
		}
		// After an overshoot the head keeps decelerating and only retargets once almost stopped,
		// so it swings past each target.
		if(System.Math.Abs(velocity.y) < 0.2f && Recalculate)
		{
			NewHeight();
		}
		
		int dir;
		if(targetpos - y < 0)
		{
			dir = -1;
		}
		else
		{
			dir = 1;
		}
		
		if(dir == 1)
		{
			velocity.y = System.Math.Min(2.75f, velocity.y + (7.8f / 60) * 60 * dtime);
		}
		else
		{
			velocity.y = System.Math.Max(-2.75f, velocity.y - (7.8f / 60) * 60 * dtime);
		}
		// Velocities are per 1/60 s frame, hence the × 60 × dtime used throughout.
		y += velocity.y * 60f * dtime;
		
		// When RecalculateOnPass is false, as in the entrance, an overshoot just turns back toward
		// the same target.
		if((targetpos - y) * dir < 0 && RecalculateOnPass) // if not - just pass it instead
		{
			Recalculate = true;
		}
		return;
	}
	
	private void UpdateBody(float dtime)
	{
		// Runs tail first so RemoveAt cannot skip entries. It also means body[i] follows body[i -
		// 1]'s position from before that part moves this frame.
		for(int i = body.Count - 1; i >= 0; i--)
		{
			if(i == 0)
			{
				// The first segment anchors at (8, -7) from the head.
				body[0].Update(dtime, pos + new UnityEngine.Vector2(8, -7));
				body[0].SetDrawPos(pos);
			}
			else
			{
				body[i].Update(dtime, body[i - 1].Position);
				body[i].SetDrawPos(pos);
			}
			if(state < 80)
			{
				foreach(Player p in game.data.players)
				{
					if(p.gHitbox().CheckIntersect(body[i].Hitbox) && p.CanCollide())
					{
						// If any player has the CREDITS upgrade, contact destroys nobody.
						if(!(System.Linq.Enumerable.Any(game.data.players, delegate(Player pc) { return pc.GetUpgrade(Upgrade.UP.CREDITS); })))
						{
							p.Destroy(); // in the credits they thankfully just deflect off and do nothing else
						}
					}
				}
			}
			if(body[i].IsDone) // gone - delete it and remove reference
			{
				RemoveChild(body[i]);
				body.RemoveAt(i);
			}
		}
	}
	
	/// <summary>
	/// Updates in Credits mode. Unlike other bosses, the Serpent is runnable during Credits - much like its original was.
	/// </summary>
	public override void UpdateCredits(float dtime)
	{
		// Unlike Update, this path steps ailments, honours delay and always retargets on pass.
		// Shooting is set to 1 and never counted down, so the mouth stays open while rolling out.
		StepAilments(dtime);
		if(flash > 0)
		{
			flash = UnityEngine.Mathf.Max(0, flash - dtime);
		}
		
		if(delay > 0)
		{
			delay = UnityEngine.Mathf.Max(0, delay - dtime);
			return;
		}
		
		Slither(dtime, true);
		
		if(state == 0) // entrance - for credits, barrelroll off and follow players as they go up.
		{
			// The SNARE ailment scales speed down; at 1 the boss stops.
			x -= 240 * dtime * (1 - ailments[(int)AILMENT.SNARE]);
			if(x <= Game1.HWIDTH - 200)
			{
				state++;
				shotdelay = 2;
			}
		} 
		else if(state == 1)
		{
			shotdelay = UnityEngine.Mathf.Max(0, shotdelay - dtime);
			if(shotdelay == 0)
			{
				shooting = 1;
				state++;
			}
		}
		else if(state == 2) // roll out.
		{
			x += 240 * dtime * (1 - ailments[(int)AILMENT.SNARE]);
		}
		
		UpdateBody(dtime);
		DrawLogic();
	}
	
	public override void Update(float dtime)
	{
		if(flash > 0)
		{
			flash = UnityEngine.Mathf.Max(0, flash - dtime);
		}
		// From alpha 1 the afterimage fades out in 1/8 s.
		if(laserpixels.alpha > 0)
		{
			laserpixels.alpha = UnityEngine.Mathf.Max(0f, laserpixels.alpha - 8 * dtime);
			if(laserpixels.alpha == 0)
			{
				laserpixels.isVisible = false;
			}
		}
		if(state == 0) // entrance
		{
			Slither(dtime, false);
			x += velocity.x * 60f * dtime;
			if(x < Game1.HWIDTH - 180) // start moving forward.
			{
				// Past HWIDTH - 180, x speed shrinks by 3 × dtime of itself each frame; Min with 0
				// stops it from turning rightward. Below 0.25 it stops and goes idle.
				velocity.x = UnityEngine.Mathf.Min(0, velocity.x - 3 * dtime * velocity.x);
				if(velocity.x > -0.25f)
				{
					velocity = UnityEngine.Vector2.zero;
					state = 10;
				}
			}
		}
		else if(state == 10) 
		{
			Slither(dtime, true);
			
			if(shooting > 0)
			{
				shooting = UnityEngine.Mathf.Max(0, shooting - dtime);
			}
			if(shotdelay > 0) 
			{
				shotdelay = UnityEngine.Mathf.Max(0, shotdelay - dtime);
			}
			
			if(shotdelay == 0)
			{
				if(game.rand.Next(5) == 4)
				{
					state = 30;
				}
				else
				{
					state = 20;
				}
			}
		}
		else if(state == 20) // first shot
		{
			Slither(dtime, true);
			// Opens the mouth for 0.35 s; the fireball leaves when Game1.Passed is true for the
			// 0.1667 mark.
			shooting = 21/60f;
			state++;
		}
		else if(state == 21) // waiting to release fireball
		{
			Slither(dtime, true);
			if(shooting > 0)
			{
				shooting = UnityEngine.Mathf.Max(0, shooting - dtime);
			}
			
			if(Game1.Passed(dtime, shooting, 0.1667f, false))
			{
				float yv;
				Bullet b = new Bullet(game, 8, pos + new UnityEngine.Vector2(-36, 0));
				// Vertical speed is spread about ±1.5.
				b.Velocity = new UnityEngine.Vector2(-5.5f, (float)(game.rand.NextDouble() * 3 - 1.5));
				yv = b.Velocity.y;
				wavestage.AddBullet(b);
				
				game.sfx.Play("serpentfireball");
				
				float hpp = hp / hpm;
				 
				// Below 25% HP always, and below 50% on one roll in three, a mirrored second
				// fireball follows. Its speed is at least 1.2: if the first has yv 0.4, the second
				// gets -1.2 while the first keeps 0.4.
				if(hpp <= 0.25f || (hpp <= 0.5f && game.rand.Next(3) == 1))
				{
					if(yv < 0 && yv > -1.2f)
					{
						yv = -1.2f;
					}
					else if(yv >= 0 && yv < 1.2f)
					{
						yv = 1.2f;
					}
					
					b = new Bullet(game, 8, pos + new UnityEngine.Vector2(-36, 0));
					b.Velocity = new UnityEngine.Vector2(-5.5f, -yv);
					wavestage.AddBullet(b);
					
					game.sfx.Play("serpentfireball");
				}
				
				consecutive++;
				// After five volleys the pause is 1.75 s, otherwise 0.8 s.
				if(consecutive >= 5)
				{
					shotdelay = 105/60f;
					consecutive = 0;
				}
				else
				{
					shotdelay = 48/60f;
				}
				state = 10;
			}
		}
		
		else if(state == 30){ // Laser beam?
			consecutive = 0;
			
			Slither(dtime, true);
			
			shooting = 90/60f;
			lasercharge.SetPose(0);
			int c = body.Count - 1;
			// The flash ripples from the tail forward: the tail at 0 s, and with seven parts the
			// front segment at 0.7 s.
			for(int i = body.Count - 1; i >= 0; i--)
			{
				body[i].FlashMe((c - i) * 0.11667f);
			}
			state++;
		}
		
		else if(state == 31){ // charging up.
			Slither(dtime, true);
			
			shooting = UnityEngine.Mathf.Max(0, shooting - dtime);
			// Shooting starts at 1.5, so the charge animation begins after about 0.167 s.
			if(shooting < 1.333f)
			{
				if(!lasercharge.isVisible)
				{
					lasercharge.isVisible = true;
					lasercharge.SetPose(0);
				}
				lasercharge.Update(dtime);
				if(lasercharge.AnimationFinished)
				{
					state++;
					lasercharge.SetPose(0);
					
					game.sfx.Play("serpentlaser");
				}
			}
		}
		else if(state == 32){ // .125 second pause before firing begins.
		
			Slither(dtime, true);
			lasercharge.Update(dtime);
			if(lasercharge.AnimationFinished)
			{
				lasercharge.SetPose(1);
				laserbeam.SetPose(0);
				laserbeam.isVisible = true;
				state++;
			}
		}
		else if(state == 33){
			Slither(dtime, true);
			laserbeam.y = lasercharge.y - 3;
			
			lasercharge.Update(dtime);
			laserbeam.Update(dtime);
			
			// The kill band is 4 units tall, centred on the beam's y.
			float beamtop = y + laserbeam.y + 2, beambottom = y + laserbeam.y - 2; // detestable check method, it won't hit the players at the very top
			// but thankfully there's no upgrade so that's not a problem.
			
			foreach(Player p in game.data.players)
			{
				UnityEngine.Rect prect = p.gHitbox();
				// Only players left of the head and inside the band die, and not while the beam
				// shows wind-up frame 3.
				if(laserbeam.CurrentFrame != 3 && p.x < x && prect.yMin < beamtop && prect.yMax > beambottom)
				{
					p.Destroy();
				}
			}
			
			if(lasercharge.AnimationFinished)
			{
				lasercharge.isVisible = false;
				laserbeam.isVisible = false;
				
				laserpixels.alpha = 1;
				laserpixels.isVisible = true;
				state = 10;
				
				// Waits 0.6 s before the next attack roll; shooting keeps the mouth open 0.25 s.
				shotdelay = 36/60f;
				shooting = 15/60f;
			}
		}
		
		else if(state == 99){
			if(shooting == 0)
			{
				shooting = 1;
			}
			
			if(drawlaser)
			{
				drawlaser = false;
			}
			
			// Adds 6 per second to x speed until it reaches 6 per frame.
			if(velocity.x < 6)
			{
				velocity.x += 6 * dtime;
			}
			
			x += velocity.x * 60f * dtime;
		}
		
		else if(state == 777)
		{
			// DIE SERPENT DIE
			
			if(shooting == 0)
			{
				shooting = 1;
			}
			
			// At 60 units per second this reaches HHEIGHT - 90 after 120/60 = 2 s, matching the 2
			// s shotdelay.
			velocity.y = (Game1.HHEIGHT - 90 - y) / (240f / 2);
			velocity.x = 1/4f;
			shotdelay = 2;
			state++;
		}
		
		else if(state == 778)
		{
			pos += (velocity * 60) * dtime;
			
			shotdelay = UnityEngine.Mathf.Max(0, shotdelay - dtime);
			// The mouth closes when Game1.Passed is true for the 30/60 mark.
			if(Game1.Passed(dtime, shotdelay, 30/60f, false))
			{
				shooting = 0;
			}
			
			if(shotdelay == 0)
			{
				// Appends seven more segments, each 26 right of the current tail, doubling the
				// body to 14 parts.
				AddPart(body[body.Count - 1].Position + new UnityEngine.Vector2(26, 0), "boss-serpbody0");
				AddPart(body[body.Count - 1].Position + new UnityEngine.Vector2(26, 0), "boss-serpbody1");
				AddPart(body[body.Count - 1].Position + new UnityEngine.Vector2(26, 0), "boss-serpbody1");
				AddPart(body[body.Count - 1].Position + new UnityEngine.Vector2(26, 0), "boss-serpbody1");
				AddPart(body[body.Count - 1].Position + new UnityEngine.Vector2(26, 0), "boss-serpbody0");
				AddPart(body[body.Count - 1].Position + new UnityEngine.Vector2(26, 0), "boss-serpbody1");
				AddPart(body[body.Count - 1].Position + new UnityEngine.Vector2(26, 0), "boss-serpbody1");
				
				velocity = Game1.GetAngle(UnityEngine.Vector2.zero, pos) * 8;
				shotdelay = 0.5833f;
				shooting = 60/60f;
				state++;
				game.sfx.Play("serpentdying");
			}
		}
		
		else if(state == 779)
		{
			pos += (velocity * 60) * dtime;
			
			shotdelay = UnityEngine.Mathf.Max(0, shotdelay - dtime);
			if(shotdelay == 0)
			{
				CreateConfetti(game, wavestage, pos, confetti);
				
				game.sfx.Play("serpentdead");
				for(int i = 0; i < body.Count; i++)
				{
					// The third-from-last part gets the big final sound; the others sound only on
					// even indices.
					if(i == body.Count - 3) // this is the one that goes "BWOOOW" in a weird way
					{
						// Segment i flies at (-4.5 + 0.25i, 2.5 + 0.25i) and pops after 0.667 +
						// 0.05i s: i = 0 gives (-4.5, 2.5) at 0.667 s, and i = 13 gives (-1.25,
						// 5.75) at 1.317 s.
						body[i].Explode(new UnityEngine.Vector2(-3 + (6 - i) * -0.25f, 4 + (i - 6) * 0.25f), 0.667f + i * (3 / 60f), false, true);
					}
					else
					{
						body[i].Explode(new UnityEngine.Vector2(-3 + (6 - i) * -0.25f, 4 + (i - 6) * 0.25f), 0.667f + i * (3 / 60f), i % 2 == 0, false);
					}
				}
				
				// 2.5 s of falling before BossDeathComplete.
				shotdelay = 150/60f;
				state++;
			}
		}
		
		else if(state == 780)
		{
			pos += (velocity * 60) * dtime;
			
			// Gravity of 4.8 per second pulls the head down.
			velocity.y = velocity.y - (72 / 15f) * dtime;
			
			flashing = !flashing;
			
			shotdelay = UnityEngine.Mathf.Max(0, shotdelay - dtime);
			if(shotdelay == 0)
			{
				bossstage.BossDeathComplete();
				state++;
			}
		}
		
		//// -- styles --
		
		UpdateBody(dtime);
		
		DrawLogic();
	}
	
	protected override void DrawLogic()
	{
		SetFrame();
		isVisible = !flashing;
		
		base.DrawLogic();
		
		if(game.bg.Flashing)
		{
			foreach(BodyPart bit in body)
			{
				bit.color = UnityEngine.Color.black;
			}
		}
		else
		{
			foreach(BodyPart bit in body)
			{
				bit.color = UnityEngine.Color.white;
			}
		}
	}
	
	
	/// <summary>
	/// One segment: a sprite plus a same-shaped overlay texture whose alpha follows flash. It keeps
	/// its own world position, separate from the container's local offset.
	/// </summary>
	private class BodyPart : FContainer
	{
		private Game1 game;
		private FSprite img;
		private FSprite imgw;
		private UnityEngine.Vector2 pos;
		private UnityEngine.Vector2 velocity;
		
		private int state;
		private int flashdir;
		
		private float bombdelay;
		private float flashdelay;
		private float flash;
		private bool done;
		private bool playsound;
		private bool finalsound;
		
		private Wave wstage;

		public BodyPart(Game1 g, Wave ws, UnityEngine.Vector2 initpos, string texture) : base()
		{
			game = g;
			
			img = new FSprite(texture);
			AddChild(img);
			imgw = new FSprite(texture + "w");
			imgw.alpha = 0;
			AddChild(imgw);
			
			pos = initpos;
			
			state = 0;
			bombdelay = 0f;
			done = false;
			flash = 0;
			flashdir = 0;
			
			wstage = ws;
		}
		
		/// <summary>
		/// CAPX and CAPY cap the distance a part may trail its target on each axis; MINX is the
		/// least horizontal gap.
		/// </summary>
		private static int CAPY = 18;
		private static int CAPX = 36;
		private static int MINX = 26;
		
		public UnityEngine.Color color
		{
			get{
				return img.color;
			}
			set{
				img.color = value;
			}
		}
		
		public void FlashMe(float fdelay)
		{
			flashdir = 1;
			flashdelay = fdelay;
		}
		
		/// <summary>
		/// After flashdelay, flash rises 0→1 at 4.5 per second and falls back, about 0.44 s in all.
		/// </summary>
		public void StepFlash(float dtime)
		{
			if(flashdir == 0)
			{
				return;
			}
			if(flashdelay > 0)
			{
				flashdelay = UnityEngine.Mathf.Max(0, flashdelay - dtime);
				return;
			} 
			else if(flashdir == 1)
			{
				flash = System.Math.Min(1, flash + (4.5f / 60) * 60 * dtime);
				if(flash == 1)
				{
					flashdir = -1;
				}
			}
			else if(flashdir == -1)
			{
				flash = System.Math.Max(0, flash - (4.5f / 60) * 60 * dtime);
				if(flash == 0)
				{
					flashdir = 0;
				}
			}
		}
		
		public UnityEngine.Vector2 Position
		{
			get {
				return pos;
			}
		}
		
		public UnityEngine.Rect Hitbox
		{
			get {
				// 28×28 square centred on the world position.
				return new UnityEngine.Rect(pos.x - 14, pos.y - 14, 28, 28);
			}
		}
		
		public bool IsDone
		{
			get {
				return done;
			}
		}
		
		public void Explode(UnityEngine.Vector2 newvel, float popdelay, bool PlaySound, bool BigExplosion)
		{
			state = 1;
			velocity = newvel;
			bombdelay = popdelay;
			playsound = PlaySound;
			finalsound = BigExplosion;
		}
		
		public void Update(float dtime, UnityEngine.Vector2 target)
		{
		        // Large dtime is split into TIMESTAMP2 steps through recursive calls, so the chase
		        // and clamps run in small increments.
		        while (dtime > Game1.TIMESTAMP){
		            dtime -= Game1.TIMESTAMP2;
		            Update(Game1.TIMESTAMP2, target);
		        }
		    
			// The overlay alpha is synced even after the part is done.
			if(imgw.alpha != flash)
			{
				imgw.alpha = flash;
			}
			if(done)
			{
				return;
			}
			
			StepFlash(dtime);
			
			if(state == 0)
			{
				UnityEngine.Vector2 diff = target - pos;
				if(System.Math.Abs(diff.x) < 0.01f && System.Math.Abs(diff.y) < 0.01f)
				{
					return; // no update needed
				}
				// Closes 12 × dtime of the gap each step: 20% per frame at 1/60 s.
				pos += (diff * 12f) * dtime;
				
				if(System.Math.Abs(target.x - pos.x) > CAPX)
				{
					pos.x = diff.x > 0 ? target.x - CAPX : target.x + CAPX;
				}
				else if(System.Math.Abs(target.x - pos.x) < MINX && target.x != x)
				{
					// Pushes the part to exactly MINX away, on the side it already lies.
					pos.x = ((target.x - pos.x) > 0 ? target.x - MINX : target.x + MINX);
				}
				
				if(System.Math.Abs(target.y - pos.y) > CAPY)
				{
					pos.y = diff.y > 0 ? target.y - CAPY : target.y + CAPY;
				}
			}
			
			else if(state == 1)
			{
				// Falls on an arc, with gravity of 9.6 per second.
				pos += (velocity * 60) * dtime;
				velocity.y = velocity.y - (9.6f / 60) * 60 * dtime;
				
				bombdelay = UnityEngine.Mathf.Max(0, bombdelay - dtime);
				if(bombdelay == 0)
				{
					Ship.CreateConfetti(game, wstage, pos, 24); //spread out if possible to stop lag'
					done = true;
					if(finalsound)
					{
						game.sfx.Play("serpentexplosion-final");
					}
					else if(playsound)
					{
						// Picks one of eight numbered explosion sounds.
						game.sfx.Play("serpentexplosion" + game.rand.Next(8));
					}
				}
			}
		}
		
		public void SetDrawPos(UnityEngine.Vector2 serpentpos)
		{
			// Converts world position to an offset from the serpent, since parts are children of
			// the boss.
			x = pos.x - serpentpos.x;
			y = pos.y - serpentpos.y;
		}
	}
}
