/*
 * Runs a boss fight as an integer state machine. Update moves the body in, orbits it, and picks
 * among tentacle swings, a bubble spray and a bullet stream, then plays a timed death sequence.
 * UpdateCredits runs a short slide-in, pause and exit path. Each frame steps the eye, the face and
 * the tentacle list before the state logic, then DrawLogic recolours the sprites and re-anchors
 * the tentacles. Tentacles keep world positions and are drawn relative to the head through
 * SetDrawPos. The shake offset is taken off at the start of Update and put back at the end, so
 * movement always works on the unshaken position.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class Boss3 : BossShip
{
	/// <summary>
	/// Either 1 or -1; Orbit flips it when the vertical speed passes orbitmax in the current
	/// direction.
	/// </summary>
	private int orbitdir;
	/// <summary>
	/// 1 plays face pose 0 in a loop; 2 and 3 both switch the face to pose 1 and then animate it.
	/// </summary>
	private int facestate;
	/// <summary>
	/// 0, 1 and 2 select eye poses 2, 1 and 0 in StepEye.
	/// </summary>
	private int eyestate;
	private int shotcounter;
	/// <summary>
	/// Runs from 0 to 1 and darkens the eye tint in DrawLogic.
	/// </summary>
	private float eyeblack;
	private float shotdelay;
	private float eyedelay;
	private float shaketicker;
	/// <summary>
	/// True only on the StepFace call where the face first reaches frame 2, so attacks fire once
	/// per arrival on that frame.
	/// </summary>
	private bool faceframeflip;
	/// <summary>
	/// Set after a tentacle swing so the next attack pick cannot be another swing.
	/// </summary>
	private bool justswung;
	private AniManager eye;
	private List<Tentacle> tentacles;
	private Vector2 shakeoffset;
	private FSprite black;
	/// <summary>
	/// Orbit constants are in units per frame at 60 fps and are scaled by 60 * dtime.
	/// </summary>
	private static float orbitmax = 0.8f;
	private static float orbitx = 0.15f;
	private static float orbity = 0.025f;

	public Boss3(Game1 g, float inithp) : base(g, inithp)
	{
		hpm = GetHPM(game.data.PlayerCount);
		score = 0;
		bossscore = 1000;
		
		IMG = new AniManager("boss-kraken",4);
		IMG.AddBasicPose(2, 0.3f);
		IMG.AddBasicPose(2, 3, 0.18f);
		AddChild(IMG);
		
		// Starts off screen to the right, with the left edge at half the screen width.
		pos = new Vector2(Game1.HWIDTH + IMG.width/2.0f, 0.0f);
		
		eye = new AniManager("boss-krakeneye", 4);
		eye.AddBasicPose(4, 0.25f);
		// Pose 1 plays frames 2 to 0, and pose 2 plays 0 up to 3 and back; in ONCE mode, StepEye
		// replays pose 2 on a random timer.
		eye.AddPose("2,1,0", new float[]{0.113f, 0.113f, 0.113f});
		eye.AddPose("0,1,2,3,2,1,0", new float[]{0.113f, 0.113f, 0.113f, 0.113f, 0.113f, 0.113f, 0.113f});
		eye.SetPose(2);
		eye.x = 22;
		eye.y = 36;
		eye.SetMode(AniManager.MODE.ONCE);
		
		state = 0;
		velocity = Vector2.zero;
		shotdelay = 0.0167f;
		confetti = 128;
		orbitdir = 1;
		shotcounter = 0;
		// Random value in [0.75, 2.0) seconds.
		eyedelay = (float)game.rand.NextDouble() * 1.25f + 0.75f;
		facestate = 1;
		
		tentacles = new List<Tentacle>();
		tentacles.Add(new Tentacle(game, 1));
		tentacles.Add(new Tentacle(game, 2));
		tentacles[0].SetDrawPos(pos);
		tentacles[1].SetDrawPos(pos);
		AddChild(tentacles[0]);
		AddChild(tentacles[1]);
		
		delay = 0.25f;
		shakeoffset = Vector2.zero;
		
		eyestate = 0;
		
		black = new FSprite("effects-white");
		black.color = Color.black;
		black.alpha = 0.0f;
		black.width = Game1.WIDTH;
		black.height = Game1.HEIGHT;
		eyeblack = 0.0f;
		faceframeflip = false;
		
		// This order draws the black overlay over the earlier children and the eye over the
		// overlay, so the eye stays visible while the screen fades out.
		AddChild(IMG);
		AddChild(black);
		AddChild(eye);
		
		justswung = false;
	}
	
	public static float GetHPM(int PlayerCount)
	{
		// Grows by a factor of 1.6 per extra player: 1 player gives 120, 2 give 192 and 3 give
		// 307.2.
		return 120.0f * (float)Math.Pow(1.6f, PlayerCount - 1);
	}
	
	public static float BoostHP(int PlayerCount, float currenthp)
	{
		// Keeps the remaining fraction of health when a player joins: 60 hp with 1 player is half
		// of 120, so it becomes 96 of 192.
		return currenthp / GetHPM(PlayerCount) * GetHPM(PlayerCount + 1);
	}

	public override bool IsDone ()
	{
		// Reached when state 781 finishes its delay.
		return state == 782;
	}
	public override void Flee ()
	{
		// State 99 accelerates the boss to the right, and the fixed tentacles follow it.
		state = 99;
	}

	public override void Collision (Ship s)
	{
		// In the flee state (99) and the death states (777 and up), nothing can hit the boss.
		if(state > 90)
			return;
		if(!CanCollide() || !s.CanCollide())
			return;
		if(s.IsDone())
			return;
		if(!gHitbox().CheckIntersect(s.gHitbox()))
			return;
		s.Destroy();
	}

	public override void Collision (Bullet b)
	{
		if(state > 90)
			return;
		if(!CanCollide())
			return;
		if(b.done)
			return;
		
		if(gHitbox().CheckIntersect(b.gHitbox()))
		{
			// Strikes is told whether this hit brought the health to zero.
			Damage(b.Damage, b.PID);
			b.Strikes((hp==0.0f));
		}
		else if (gHitbox().CheckIntersect(b.gHitbox()))
			b.Strikes(false);
	}

	public override void Damage (float dmg, int pid)
	{
		// Returning once hp is zero keeps BossDefeated from being reported twice.
		if(state > 90 || hp <= 0.0f)
			return;
		base.Damage (dmg, true, pid);
		if(hp <= 0.0f)
			bossstage.BossDefeated(bossscore, pid, pos - new Vector2(IMG.width / 2.0f, 0.0f));
	}

	public override void Destroy ()
	{
		// Only the first call starts the death sequence, so later calls cannot restart it.
		if(state < 777)
		{
			hp = 0.0f;
			state = 777;
		}
	}
	
	private void Orbit(float dtime)
	{
		// Vertical speed builds by 0.025 per 60 fps frame in orbitdir's direction; at 60 fps it
		// passes 0.8 after about 33 frames and then reverses, which gives a bobbing path while x
		// drifts with the same sign.
		velocity.y += orbity * orbitdir * 60.0f * dtime;
		velocity.x = orbitx * orbitdir * 60.0f * dtime;
		pos += velocity * 60.0f * dtime;
		if(orbitdir == 1 && velocity.y > orbitmax)
			orbitdir = -1;
		else if (orbitdir == -1 && velocity.y < -orbitmax)
			orbitdir = 1;
		
		// Stops the orbit from carrying the body further left than its resting position.
		x = Mathf.Max(x, Game1.HWIDTH - IMG.width / 2.0f);
	}
	
	private void Shake(float dtime)
	{
		if(shaketicker > 0.0f)
			shaketicker = Mathf.Max(0.0f, shaketicker - dtime);
		else
		{
			// New random offset of 0 to 6 in x and -4 to 4 in y, replaced every 0.0667 s.
			shakeoffset = new Vector2(game.rand.Next(7), game.rand.Next(9) - 4.0f);
			shaketicker = 0.0667f;
		}
	}
	
	private void StepEye(float dtime)
	{
		eye.Update(dtime);
		if(eyestate == 0 && eye.CurrentPose != 2)
			eye.SetPose(2);
		else if (eyestate == 1 && eye.CurrentPose != 1)
			eye.SetPose(1);
		else if (eyestate == 2 && eye.CurrentPose != 0)
			eye.SetPose(0);
		
		if(eyestate == 0)
		{
			// Only the idle eye blinks: once the timer runs out, pose 2 is restarted and a new
			// 0.75 to 2 s wait is drawn.
			if(eyedelay > 0.0f)
				eyedelay = Mathf.Max(0.0f, eyedelay - dtime);
			else
			{
				eyedelay = (float)game.rand.NextDouble() * 1.25f + 0.75f;
				eye.SetPose(2);
			}
		}
	}
	
	private void StepFace(float dtime)
	{
		// Holds whether the face was on a frame other than 2 before this step; the closing line
		// combines it with "now on frame 2" to detect an arrival.
		faceframeflip = !(IMG.CurrentFrame == 2);
		if(facestate == 1)
		{
			// The face advances first, so any pose other than 0 is snapped back to 0 right after.
			IMG.Update(dtime);
			if(IMG.CurrentPose != 0)
				IMG.SetPose(0);
		}
		else if(facestate == 2)
		{
			// On the first call this only switches the pose; later calls animate pose 1.
			if(IMG.CurrentPose == 0)
				IMG.SetPose(1);
			else
				IMG.Update(dtime);
		}
		else if (facestate == 3)
		{
			if(IMG.CurrentPose == 0)
				IMG.SetPose(1);
			else
				IMG.Update(dtime);
		}
		faceframeflip = faceframeflip && (IMG.CurrentFrame == 2);
	}
	
	private void StepTentacles(float dtime, bool cankill, float flee)
	{
		// Walks backward so RemoveAt does not shift entries that have not been visited yet.
		for(int a = tentacles.Count-1; a >= 0; a--)
		{
			tentacles[a].Update(dtime, cankill, flee);
			if(tentacles[a].IsDone)
			{
				RemoveChild(tentacles[a]);
				tentacles.RemoveAt(a);
			}
		}
	}
			
	public override void UpdateCredits (float dtime)
	{
		// Tentacles here never kill players, and only state -2 passes its speed on so the fixed
		// tentacles leave with the body.
		base.Update(dtime);
		IMG.Update(dtime);
		
		if(delay > 0.0f)
			return;			
		float xvel = state == -2 ? velocity.x : 0.0f;
		StepTentacles(dtime, false, xvel);
		StepEye(dtime);
		StepFace(dtime);
		
		switch(state)
		{
		case 0:
			if(velocity.x == 0.0f)
				velocity.x = -4.0f;
			// The speed starts at -4 and rises by 6 per second, so the slide-in ends after about
			// 0.625 s, or sooner if the body reaches its resting x.
			velocity.x += 6.0f * dtime;
			x += velocity.x * 60.0f * dtime;
			
			if(velocity.x >= -0.25f || x < Game1.HWIDTH - IMG.width/2.0f + 4.0f)
			{
				state--;
				velocity = Vector2.zero;
				shotdelay = 1.5f;
			}
			
			break;
		case -1:
			shotdelay = Mathf.Max(0.0f, shotdelay - dtime);
			if(shotdelay == 0.0f)
				state--;
			break;
		case -2:
			velocity.x += 12.0f * dtime;
			x += velocity.x * 60.0f * dtime;
			break;
		}
	
		DrawLogic();
	}

	public override void Update (float dtime)
	{
		// Removing the shake before the state logic keeps Orbit and the clamps working on the real
		// position.
		pos -= shakeoffset;
		StepEye(dtime);
		StepFace(dtime);		
		// Tentacles can kill in states below 90, which includes every attack state; in state 99
		// they move with the body's x speed.
		StepTentacles(dtime, state<90, (state == 99) ? velocity.x : 0.0f);
		if(flash > 0.0f)
			flash = Mathf.Max(0.0f, flash - dtime);
		
		switch(state)
		{
		case 0:
			if(delay > 0.0f)
				delay = Mathf.Max(0.0f, delay - dtime);
			else
			{
				// Splits dtime into steps of at most 1/60 s, each closing 2.4 * step of the gap to
				// the target; a 0.05 s frame gives three steps of 4% each.
				for(float a = dtime; a > 0.0f; a-= 0.01667f)
					x += 2.4f * Mathf.Min(0.01667f, a) * ((Game1.HWIDTH - IMG.width/2.0f + 2.0f) - x);
				// The target sits 2 units past the threshold, so the entry ends about 3 units
				// short of the target.
				if(x < Game1.HWIDTH - IMG.width / 2.0f + 5.0f)
					state++;
			}
			break;
		case 1:
			Orbit(dtime);
			if(delay > 0.0f)
				delay = Mathf.Max(0.0f, delay - dtime);
			else
			{	
				int attack;
				// After a swing, Next(2,5) gives 2, 3 or 4, which means stream or spray; otherwise
				// 0 gives the top swing, 1 the bottom swing, 2 the stream, and 3 or 4 the spray,
				// so the spray is twice as likely.
				if(justswung)
					attack = game.rand.Next(2,5);
				else
					attack = game.rand.Next(5);
				justswung = false;
				if(attack == 0)
					state = 10;
				else if (attack == 1)
					state = 20;
				else if (attack == 2)
					state = 40;
				else
					state = 30;
			}
			break;
		case 10:
			// Type 3 is the top swing; it plays its warning first and removes itself when done.
			tentacles.Add(new Tentacle(game, 3));
			tentacles[tentacles.Count-1].SetDrawPos(pos);
			AddChild(tentacles[tentacles.Count-1]);
			delay = 1.5f;
			state = 1;
			justswung = true;
			break;
		case 20:
			tentacles.Add(new Tentacle(game, 4));
			tentacles[tentacles.Count-1].SetDrawPos(pos);
			AddChild(tentacles[tentacles.Count-1]);
			delay = 1.5f;
			state = 1;
			justswung = true;
			break;
		case 30:
			if(facestate != 3)
				facestate = 3;
			// Waits until StepFace has switched the face to pose 1 before counting volleys.
			if(IMG.CurrentPose == 1)
			{
				state++;
				shotcounter = 3;
			}
			Orbit(dtime);
			break;
		case 31:
			// Fires on each arrival at frame 2: a fan of three bubbles at y speeds 0.5, 0 and
			// -0.5. After three volleys it always goes on to the stream with a 1 s wait.
			if(IMG.CurrentFrame == 2 && faceframeflip)
			{
				Bullet b = new Bullet(game, 9, pos+new Vector2(10-IMG.width/2.0f, IMG.height/2.0f-130));
				b.Velocity = new Vector2(-3.0f, 0.5f);
				wavestage.AddBulletQueue(b);
				b = new Bullet(game, 9, pos+new Vector2(10-IMG.width/2.0f, IMG.height/2.0f-142));
				b.Velocity = new Vector2(-3.5f, 0.0f);
				wavestage.AddBulletQueue(b);
				b = new Bullet(game, 9, pos+new Vector2(10-IMG.width/2.0f, IMG.height/2.0f-154));
				b.Velocity = new Vector2(-3.0f, -0.5f);
				wavestage.AddBulletQueue(b);
				shotcounter--;
				game.sfx.Play("bubble" + (1 + game.rand.Next(4)));
				if(shotcounter < 1)
				{
					state = 40;
					IMG.CurrentFrame = 1;
					facestate = 1;
					shotdelay = 1.0f;
				}
			}
			Orbit(dtime);
			break;
		case 40:
			if(shotdelay > 0.0f)
				shotdelay = Mathf.Max(0.0f, shotdelay - dtime);
			else
			{
				// Gives 12, 15, 18 or 21 shots.
				shotcounter = 3 * game.rand.Next(4,8);
				facestate = 2;
				state++;
			}
			Orbit(dtime);
			break;
		case 41:
			Orbit(dtime);
			// The stream waits until the face animation reaches frame 2.
			if(IMG.CurrentFrame == 2)
				state++;
			break;
		case 42:
			if(shotdelay > 0.0f)
				shotdelay = Mathf.Max(0.0f, shotdelay - dtime);
			else
			{
				Bullet b = new Bullet(game, 10, pos+new Vector2(12-IMG.width/2.0f, IMG.height/2.0f-130));
				// The y value lies in [-0.3, 0.3); the x part -1 + |yv| shrinks as the spread
				// grows, for example yv = 0.3 gives (-0.7, 0.3).
				float yv = (float)game.rand.NextDouble()*0.6f-0.3f;
				b.SetDirection(new Vector2(-1.0f+Math.Abs(yv), yv));
				wavestage.AddBullet(b);
				game.sfx.Play("krakenbullets");
				// About 7.5 shots per second.
				shotdelay = 0.13333f;
				shotcounter--;
				if(shotcounter < 1)
				{
					delay = 0.75f;
					state = 1;
					facestate = 1;
				}
			}
			Orbit(dtime);
			break;
		case 99:
			velocity.x += 12.0f * dtime;
			x += velocity.x * 60.0f * dtime;
			break;
		case 777:
			// One-frame setup for the death sequence: lightning, the moaning face and eye poses,
			// and 12 last bubbles at 0.1667 s spacing.
			game.bg.SetLightning(true);
			Shake(dtime);
			Orbit(dtime);
			facestate = 2;
			shotdelay = 0.1667f;
			shotcounter = 12;
			eyestate = 1;
			state++;
			game.sfx.Play("krakenmoan");
			break;
		case 778:
			Orbit(dtime);
			Shake(dtime);
			if(shotdelay > 0.0f)
				shotdelay = Mathf.Max(0.0f, shotdelay - dtime);
			else
			{
				Bullet b = new Bullet(game, 9, pos+new Vector2(10-IMG.width/2.0f, IMG.height/2.0f-142));
				float yv = (float)game.rand.NextDouble() * 0.6f - 0.3f;
				b.SetDirection(new Vector2(-1.0f+Math.Abs(yv), yv));
				wavestage.AddBulletQueue(b);
				shotdelay = 0.1667f;
				shotcounter--;
				if(shotcounter < 1)
					state++;
			}
			break;
		case 779:
			Shake(dtime);
			// The overlay fades in at 0.5 per second, which takes 2 s from clear.
			if(black.alpha < 1.0f)
				black.alpha = Math.Min(1.0f, black.alpha + 0.5f * dtime);
			else
			{
				// Once the screen is black, the tentacles and bullets are removed and the eye
				// plays pose 0.
				foreach(Tentacle t in tentacles)
					t.RemoveFromContainer();
				tentacles.Clear();
				wavestage.ClearBullets(false);
				eyestate = 2;
				delay = 0.33f;
				state++;
				velocity.y = 0.0f;
			}
			break;
		case 780:
			// The body sinks, with its speed building by 1 per second down to -1.
			if(velocity.y > -1.0f)
				velocity.y -= dtime;
			y += velocity.y * 60.0f * dtime;
			// Waits for eye frame 3, then 0.33 s, then fades the eye out at 0.334 per second,
			// about 3 s in all.
			if(eye.CurrentFrame == 3)
			{
				if(delay > 0.0f)
					delay = Mathf.Max(0.0f, delay - dtime);
				else if (eyeblack < 1.0f)
					eyeblack = Mathf.Min(1.0f, eyeblack + 0.334f * dtime);
				else
				{
					delay = 1.0f;
					state++;
					game.bg.SetLightning(false);
				}
			}
			break;
		case 781:
			if(velocity.y > -1.0f)
				velocity.y -= dtime;
			y += velocity.y * 60.0f * dtime;
			// After 1 s the state reaches 782, and IsDone reports true.
			if(delay > 0.0f)
				delay = Mathf.Max(0.0f, delay - dtime);
			else
				state++;
			break;
		}
		pos += shakeoffset;
		DrawLogic();
	}
	
	protected override void DrawLogic()
	{
		// While the background flashes, the body and tentacles turn into black silhouettes; the
		// eye keeps its colour.
		if(game.bg.Flashing)
		{
			IMG.color = Color.black;
			foreach(Tentacle t in tentacles)
				t.color = Color.black;
		}
		else
		{
			foreach(Tentacle t in tentacles)
				t.color = Color.white;
			// Checking the current colour means the tint is only written when flash starts or
			// ends.
			if(flash > 0.0f && IMG.color != Color.red)
			{
				IMG.color = Color.red;
				eye.color = Color.red;
			}
			else if (flash <= 0.0f && IMG.color != Color.white)
			{
				IMG.color = Color.white;
				eye.color = Color.white;
			}
		}
		if(black.alpha > 0.0f)
		{
			// The overlay is a child of the boss, so it is offset by the boss position to stay
			// fixed on screen.
			black.x = -x;
			black.y = -y;
		}
		if(eyeblack > 0.0f)
			eye.color = Color.white * (1.0f - eyeblack);
		// Tentacles follow the head until the final sinking phase.
		if(state < 781)
		{
			foreach(Tentacle t in tentacles)
				t.SetDrawPos(pos);
		}
	}
	
	/// <summary>
	/// Types 1 and 2 are fixed arms that slide in and push players; types 3 and 4 are one-shot
	/// swings that first play a half-transparent warning and then a real swing that destroys
	/// players.
	/// </summary>
	private class Tentacle : FContainer
	{
		private int type;
		private float delay;
		private AniManager IMG;
		private Vector2 pos;
		private Game1 game;
		private bool prediction;
		private bool soundplayed;
		
		public Tentacle(Game1 g, int tentacletype)
		{
			game = g;
			type = tentacletype;
			soundplayed = false;
			if(type == 1)
			{
				IMG = new AniManager("boss-krakententtop", 8);
				IMG.AddBasicPose(8, 0.1167f);
				// Starts off screen right, and Update slides it left to x = 22.
				pos = new Vector2(Game1.HWIDTH + IMG.width/2.0f, Game1.HHEIGHT - IMG.height/2.0f);
			}
			else if (type == 2)
			{
				IMG = new AniManager("boss-krakententbot", 7);
				IMG.AddBasicPose(7, 0.1167f);
				pos = new Vector2(Game1.HWIDTH + IMG.width/2.0f, -Game1.HHEIGHT + IMG.height/2.0f);
			}
			else if (type == 3)
			{
				IMG = new AniManager("boss-krakenswingtop", 8);
				IMG.AddBasicPose(8, 0.09f);
				Player target = game.PickPlayer();
				// An invisible target gets one of 11 random columns 40 apart instead of its own x.
				if(target.Invisible)
					pos = new Vector2(-Game1.HWIDTH + IMG.width/2.0f + 30 + game.rand.Next(11)*40, Game1.HHEIGHT - IMG.height / 2.0f);
				else
					pos = new Vector2(target.Position.x+40.0f, Game1.HHEIGHT - IMG.height/2.0f);
				prediction = true;
				IMG.alpha = 0.5f;
				IMG.SetMode(AniManager.MODE.ONCE);
			}
			else
			{
				IMG = new AniManager("boss-krakenswingbot", 8);
				IMG.AddBasicPose(8, 0.09f);
				Player target = game.PickPlayer();
				if(target.Invisible)
					pos = new Vector2(-Game1.HWIDTH + IMG.width/2.0f + 30 + game.rand.Next(11)*40, - Game1.HHEIGHT + IMG.height / 2.0f);
				else
					pos = new Vector2(target.Position.x+40.0f, -Game1.HHEIGHT + IMG.height/2.0f);
				prediction = true;
				IMG.alpha = 0.5f;
				IMG.SetMode(AniManager.MODE.ONCE);
			}
			AddChild(IMG);
		}
		
		public bool IsDone
		{
			// Fixed arms never finish; a swing finishes when its real animation has ended.
			get { return type < 3 ? false : IMG.AnimationFinished && !prediction; }
		}
		
		public Color color
		{
			get { return IMG.color; }
			set { IMG.color = value; }
		}
			
		public List<Rect> GetHitBoxes()
		{
			List<Rect> l = new List<Rect>();
			if(type == 1)//tentacle top
			{
				// Boxes are in world coordinates, offset from pos to match the sprite art.
				l.Add(new Rect(pos.x-309, pos.y+62-26.0f, 536, 26));
				l.Add(new Rect(pos.x-309+536, pos.y+62-124, 82, 124));
			}
			else if (type == 2)//tentacle bot
			{
				l.Add(new Rect(pos.x-310, pos.y+61-122, 560, 38));
				l.Add(new Rect(pos.x-310+560, pos.y+61-122, 60, 122));
			}
			else
			{
				// Each swing frame has its own boxes; frame 0 and any frame not listed has none.
				if(IMG.CurrentFrame == 1)
					l.Add(new Rect(pos.x-272+304, pos.y+122-58, 240, 58));
				else if (IMG.CurrentFrame == 2)
					l.Add(new Rect(pos.x-230+270, pos.y+122-90, 232, 90));
				else if (IMG.CurrentFrame == 3)
					l.Add(new Rect(pos.x-206+254, pos.y+122-120, 222, 120));
				else if (IMG.CurrentFrame == 4)
				{
					l.Add(new Rect(pos.x-174+156, pos.y+122-58, 62, 58));
					l.Add(new Rect(pos.x-174+174, pos.y+122-122, 92, 64));
					l.Add(new Rect(pos.x-174+220, pos.y+122-142, 72, 20));
				}
				else if (IMG.CurrentFrame == 5)
					l.Add(new Rect(pos.x-134+88, pos.y+122-244, 120, 244));
				else if (IMG.CurrentFrame == 6)
					l.Add(new Rect(pos.x-206, pos.y+122-154, 130, 154));
				else if (IMG.CurrentFrame == 7)
					l.Add(new Rect(pos.x-272, pos.y+122-68, 110, 68));
				// Type 4 reflects each box across pos.y: the new centre is 2 * pos.y - centre,
				// which mirrors the top swing's boxes for the bottom swing.
				if(type != 3)
					for(int a = 0; a < l.Count; a++)
						l[a] = new Rect(l[a].x, l[a].y + (pos.y - l[a].center.y)*2, l[a].width, l[a].height);
			}
			return l;
		}
		
		public void Update(float dtime, bool cankill, float xvel)
		{
			// Hides the tentacle during the pause between the warning and the real swing.
			isVisible = delay == 0;
			if(delay > 0.0f)
			{
				delay = Math.Max(0.0f, delay - dtime);
				return;
			}
			IMG.Update(dtime);
			
			if(prediction)
			{
				// Together with the update above, the warning plays at 1.5 times speed and cannot
				// kill.
				IMG.Update(dtime*0.5f);
				cankill = false;
				if(IMG.AnimationFinished)
				{
					// Restarts the animation at full opacity after a 0.55 s hidden pause.
					prediction = false;
					delay = 0.55f;
					IMG.alpha = 1.0f;
					IMG.SetPose(0);
				}
			}
			
			if(type < 3)
			{
				if(xvel > 0.0f)
					pos.x += xvel * 60.0f * dtime;
				else if(pos.x > 22.0f)
				{
					// Moves at min(10, 4% of x) per 60 fps frame, for example 10 at x = 500 and 4
					// at x = 100, and is clamped at 22.
					pos.x -= Math.Min(10.0f, pos.x * 0.04f) * 60.0f * dtime;
					if(pos.x < 22.0f)
						pos.x = 22.0f;
				}
			}
			else
			{
				// The swing sound plays once, when the real swing reaches frame 4.
				if(!prediction && !soundplayed && IMG.CurrentFrame >= 4)
				{
					game.sfx.Play("tentacleswing");
					soundplayed = true;
				}
				if(xvel > 0.0f)
					pos.x += xvel * 60.0f * dtime;
			}
			if(cankill)
			{
				List<Rect> hitboxes = GetHitBoxes();
				List<Rect> playerhitboxes = new List<Rect>();
				// Player boxes are gathered in player order, so index a maps back to
				// game.data.players[a].
				foreach(Player pl in game.data.players)
					playerhitboxes.Add(pl.gHitbox());
				foreach(Rect r in hitboxes)
				{
					for(int a = 0; a < playerhitboxes.Count; a++)
					{
						if(r.CheckIntersect(playerhitboxes[a]) || r.Contains(playerhitboxes[a].center))
						{
							// Swings destroy the player; the fixed arms call Bunce with -1 for the
							// top arm and 1 for the bottom arm.
							if(type > 2)
								game.data.players[a].Destroy();
							else
								game.data.players[a].Bunce(type == 1 ? -1 : 1);
							// Each box affects at most one player, but another box can still hit
							// another player.
							break;
						}
					}
				}
			}
		}
		
		public void SetDrawPos(Vector2 headpos)
		{
			// Converts the world position into an offset from the boss head, which is this
			// container's parent.
			x = pos.x - headpos.x;
			y = pos.y - headpos.y;
		}
	}
}
