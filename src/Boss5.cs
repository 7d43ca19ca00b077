/*
 * A serpent boss whose head slithers up and down toward randomly chosen heights while a chain of
 * trailing body segments follows it. The segments kill players on contact and absorb bullets.
 * Update runs a state machine: 0 enters, 10 picks the next attack, 20–21 fire fireballs, 30–33
 * charge and fire a laser, 99 retreats, and 777–780 play the death sequence until 781 marks it
 * done. UpdateCredits is a separate, simpler path. Both end each frame with UpdateBody and then
 * DrawLogic. Segments keep world positions and are redrawn relative to the head, because they are
 * children of the boss.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;

//
// Reserpent
//
public class Boss5 : BossShip
{
	/// <summary>
	/// Both timers are reused. shotdelay counts down to the next attack or death step. shooting
	/// holds the shooting pose and is also the fireball timer in state 21.
	/// </summary>
	private float shotdelay, shooting;
	/// <summary>
	/// targetpos is the y the head slithers toward. headticker counts down between ghost-head
	/// shots.
	/// </summary>
	private float targetpos, headticker;
	private int consecutive, headshots;
	private bool GoUp, Recalculate, flashing, drawlaser;
	/// <summary>
	/// body[0] chases the head and every later segment chases the one before it.
	/// </summary>
	private List<BodyPart> body;
	private AniManager lasercharge, laserbeam;
	private FSprite laserpixels;
	
	/// <summary>
	/// Bounds for the random heights picked by NewHeight.
	/// </summary>
	private static int YTOP = 80, YBOTTOM = -100;
	
	public Boss5(Game1 g, Wave ws, float inithp) : base(g, inithp)
	{
		wavestage = ws;
		score = 0;
		bossscore = 2500;
		// hpm is the reference full HP that state 21 uses for its HP fraction.
		hpm = GetHPM(g.data.PlayerCount);
		hp = inithp;

		IMG = new AniManager("boss-reserp", 12);
			IMG.AddBasicPose(6, .08f);
			IMG.AddBasicPose(6,11, .08f); // shooooting
		AddChild(IMG);
		
		// Starts off the right edge by half the sprite width.
		pos = new Vector2(Game1.HWIDTH + IMG.width/2, Game1.HHEIGHT-130);
		targetpos = Game1.HHEIGHT-170;
		state = 0;
		velocity = new Vector2(-3f, -3f);
		shotdelay = .083f;
		shooting = 0;
		confetti = 32;
		
		consecutive = 0;
		GoUp = false;
		Recalculate = false;
		flashing = false;
		body = new List<BodyPart>();
			// Segments are spaced 20 apart and fade from .92 to .44 alpha in .08 steps.
			AddPart(pos+new Vector2(60,0), "boss-reserpbody0", .92f);
			AddPart(pos+new Vector2(80,0), "boss-reserpbody1", .84f);
			AddPart(pos+new Vector2(100,0), "boss-reserpbody1", .76f);
			AddPart(pos+new Vector2(120,0), "boss-reserpbody0", .68f);
			AddPart(pos+new Vector2(140,0), "boss-reserpbody1", .60f);
			AddPart(pos+new Vector2(160,0), "boss-reserpbody1", .52f);
			AddPart(pos+new Vector2(180,0), "boss-reserpbody1", .44f);
				
		// lasercharge
		lasercharge = new AniManager("bullets-serplasercharge", 15);
			lasercharge.AddBasicPose(0, 8, .065f);
			lasercharge.AddPose("8,9,10,11,12,13,14,14", new float []{.065f,.065f,.065f,.065f,.065f,.065f,.065f,.01f});
			lasercharge.isVisible = false;
			lasercharge.SetMode(AniManager.MODE.ONCE);
			// Child coordinates are relative to the boss, so this places the charge just left of
			// the head.
			lasercharge.x = -IMG.width/2 - lasercharge.width/2 + 20;
			lasercharge.y = -8;
		AddChild(lasercharge);
		
		laserbeam = new AniManager("bullets-serpentbeam", 4);
			laserbeam.AddPose("3,0,1,2,1", new float []{.13f,.065f,.065f,.065f,.065f});
			laserbeam.isVisible = false;
			// Stretched to 600 wide and offset so the beam extends left from the mouth.
			laserbeam.width = 600;
			laserbeam.x = -IMG.width/2 - 310;
			laserbeam.y = -11;
			laserbeam.SetMode(AniManager.MODE.ONCE);
		AddChild(laserbeam);
		
		laserpixels = new FSprite("bullets-serpentlaserpix");
			laserpixels.x = -IMG.width/2 - 200;
			laserpixels.y = laserbeam.y;
			laserpixels.isVisible = false;
		AddChild(laserpixels);
			
		// The first of five ghost heads comes .3s after the attack states begin.
		headticker = .3f;
		headshots = 5;
			
		game.achievements.ResetTrippy();
	}

	/// <summary>
	/// 100 * 1.6^(players-1): 100 for one player, 160 for two, 256 for three.
	/// </summary>
	public static float GetHPM(int PlayerCount)
	{ return 100f*(float)Math.Pow(1.6f, PlayerCount-1); }
	
	/// <summary>
	/// Keeps the same HP fraction when a player joins. For example, 80 HP with one player becomes
	/// 80/100*160 = 128.
	/// </summary>
	public static float BoostHP(int PlayerCount, float currenthp)
	{ return currenthp/GetHPM(PlayerCount) * GetHPM(PlayerCount+1); }
	
	public override bool IsDone()
	{ return state == 781; }
	
	public override void Collision(Ship s) {
		// No ramming once retreating (99) or dying (777+).
		if (state > 80) { return; }
		if (!CanCollide() || !s.CanCollide() || s.IsDone()) { return; }
		if (!gHitbox().CheckIntersect(s.gHitbox())) { return; }
		
		s.Destroy();
	}
	
	public override void Collision(Bullet b) {
		if (hp <= 0) { return; } // battling weird dying issues
		
		base.Collision(b);
		// While flash is positive the body does not absorb the bullet. Otherwise every segment
		// overlapping it calls Strikes(false) on it.
		if (flash > 0) { return; }
		
		Rect brect = b.gHitbox();
		foreach (BodyPart bod in body)
		{ if (bod.Hitbox.CheckIntersect(brect)) { b.Strikes(false); } }
	}
	
	public override void Destroy() {
		// Repeat calls must not restart the death sequence.
		if (state >= 777) { return; }
		lasercharge.isVisible = false;
		laserbeam.isVisible = false;
		laserpixels.isVisible = false;
		hp = 0;
		state = 777;
	}
	
	public override void Flee() {
		state = 99;
		lasercharge.isVisible = false;
		laserbeam.isVisible = false;
		laserpixels.isVisible = false;
	}

	public override void Damage(float dmg, int pid) {
		// Because hp is checked first, BossDefeated fires only on the hit that drops hp to zero or
		// below.
		if (state > 80 || hp <= 0) { return; }
		
		base.Damage(dmg, true, pid);
		if (hp <= 0) { bossstage.BossDefeated(bossscore, pid, pos-new Vector2(IMG.width/2,0)); }
	}
	
	private void AddPart(Vector2 newpos, string path, float newalpha) {
		body.Add(new BodyPart(game, wavestage, newpos, path, newalpha));
		this.AddChild(body[body.Count-1]);
		// Each new segment goes behind all existing children, so the head and earlier segments
		// draw on top.
		body[body.Count-1].MoveToBack();
	}
	
	private void SetFrame() {
		// Pose 1 is the shooting animation. Passing the current frame and ticker switches poses
		// without restarting the animation.
		if ((state == 99 || shooting > 0) && IMG.CurrentPose != 1) { IMG.SetPose(1, IMG.CurrentFrame, IMG.CurrentTicker, 1); }
		else if (shooting == 0 && IMG.CurrentPose != 0) { IMG.SetPose(0, IMG.CurrentFrame, IMG.CurrentTicker, 1); }
	}
	
	/// <summary>
	/// Alternates between picking a height above and below the head, and moves targetpos at most 50
	/// per call.
	/// </summary>
	private void NewHeight() {
		int maxdist = 50;
		int newheight;
		
		if (GoUp) {
			if (y > YTOP) { newheight = YTOP; } // something boared me
			else { newheight = game.rand.Next(Game1.RoundFloat(Mathf.Min(YTOP-1, y+30)), YTOP); }
			
			// Example: GoUp with y=20 and targetpos=10. The pick lies in [50,80), say 70. Since
			// 70-10=60 > 50, targetpos becomes 60.
			if (newheight-targetpos > maxdist) { targetpos += maxdist; }
			else { targetpos = newheight; }
		}
		else {
			if (y < YBOTTOM) { newheight = YBOTTOM; } // something boared me
			else { newheight = game.rand.Next(YBOTTOM, Game1.RoundFloat(Mathf.Max(y-30, YBOTTOM+1))); }
			
			if (targetpos-newheight > maxdist) { targetpos -= maxdist; }
			else { targetpos = newheight; }
		}
		
		GoUp = !GoUp;
		Recalculate = false;
	}
	
	/// <summary>
	/// Accelerates velocity.y toward targetpos at 7.8 per second, capped at ±3. With
	/// RecalculateOnPass, overshooting sets Recalculate, and a new height is chosen once velocity
	/// has nearly reversed.
	/// </summary>
	private void Slither(float dtime, bool RecalculateOnPass) {
		// Arriving exactly (rounded y) and slowly picks a new height and skips movement this
		// frame.
		if (Game1.RoundFloat(y) == targetpos && Math.Abs(velocity.y) < 1 && RecalculateOnPass) { NewHeight(); return; }
		else if (Math.Abs(velocity.y) < .2f && Recalculate) { NewHeight(); }
		
		int dir;
		if (targetpos-y < 0) { dir = -1; }
		else { dir = 1; }
		
		if (dir == 1) {
			// going upish
			velocity.y = Math.Min(3.0f, velocity.y + 7.8f*dtime);
		}
		else
		{
			// going downish
			velocity.y = Math.Max(-3.0f, velocity.y - 7.8f*dtime);
		}
		
		// Velocity is in units per 60fps frame, so it is scaled by 60*dtime.
		y += velocity.y*(60.0f*dtime);
		if ((targetpos-y)*dir < 0 && RecalculateOnPass) { Recalculate = true; }
	}
	
	private void UpdateBody(float dtime) {
		// Walks backward so RemoveAt does not skip the next segment.
		for (int i = body.Count-1; i >= 0; i--) {
			if (i == 0) { // top part
				// The first segment's anchor is offset slightly from the head position.
				body[0].Update(dtime, pos+new Vector2(1.5f,3.5f));
				body[0].SetDrawPos(pos);
			}
			else // bottom part
			{
				body[i].Update(dtime, body[i-1].Position);
				body[i].SetDrawPos(pos);
			}

			// Contact kills only during states below 80, and only while no player has the CREDITS
			// upgrade.
			if (state < 80) {
				foreach(Player p in game.data.players) {
					if (p.gHitbox().CheckIntersect(body[i].Hitbox) && p.CanCollide()) {
						if (!game.data.players.Any(pc => pc.GetUpgrade(Upgrade.UP.CREDITS))) {
							p.Destroy();
						}
					}
				}
			}
			if (body[i].IsDone) { RemoveChild(body[i]); body.RemoveAt(i); }
		}
	}
	
	/// <summary>
	/// The credits version: state 0 slides left until HWIDTH-200, state 1 waits 2s, and state 2
	/// enters the shooting pose and slides right. Nothing moves while delay is counting down.
	/// </summary>
	public override void UpdateCredits(float dtime) {
		StepAilments(dtime);
		
		IMG.Update(dtime);
		if (flash > 0) { flash = Mathf.Max(0, flash - dtime); }
		if (delay > 0) { delay = Mathf.Max(0, delay - dtime); return; }
		
		Slither(dtime, true);
		
		if (state == 0) { // Moving in
			// ailments[1] scales speed, and at 1 the boss stands still.
			x -= ((4.0f*60.0f)*dtime) * (1-ailments[1]);
			if (x <= Game1.HWIDTH-200) { state++; shotdelay = (60f*2f)*(1f/60f); }
		}
		else if (state == 1) {
			shotdelay = Mathf.Max(0, shotdelay-dtime);
			if (shotdelay == 0) {
				shooting = 1.0f;
				state++;
			}
		}
		else if (state == 2) {
			x += ((4.0f*60.0f)*dtime) * (1-ailments[1]);
		}
		
		UpdateBody(dtime);
		DrawLogic();
	}
	
	public override void Update(float dtime)
	{
		IMG.Update(dtime);
		if (flash > 0)
		{
			flash = Mathf.Max(0, flash - dtime);
		}
		if (laserpixels.alpha > 0)
		{
			laserpixels.alpha = Mathf.Max(0f, laserpixels.alpha - 8.0f * dtime);
			if (laserpixels.alpha == 0)
			{
				laserpixels.isVisible = false;
			}
		}
		
		// Ghost heads fire only in the attack states 1–98, 1.6s apart, until headshots runs out.
		if (state > 0 && state < 99)
		{
			headticker = Mathf.Max(0, headticker - dtime);
			if (headticker == 0 && headshots > 0) {
				headshots--;
				headticker = 1.6f;
				
				wavestage.AddBullet(new BulletGhostHead(game, Position+new Vector2(0,15), game.PickPlayer()));
			}
		}

		switch (state)
		{
			case 0: // moving in
				Slither(dtime, false);
				x += velocity.x*(60.0f*dtime);
				if (x < Game1.HWIDTH-180)
				{
					// Each frame shrinks the leftward speed by the fraction 3*dtime. Below .25 the
					// boss stops and starts attacking.
					velocity.x = Mathf.Min(0, velocity.x - 3*dtime*velocity.x);
					if (velocity.x > -.25f) { velocity = Vector2.zero; state = 10; }
				}
			break;
			
			case 10: // random, start with projectiles
				Slither(dtime, true);
				
				if (shooting > 0) { shooting = Mathf.Max(0, shooting-dtime); }
				if (shotdelay > 0) { shotdelay = Mathf.Max(0, shotdelay-dtime); }
				
				if (shotdelay == 0) {
					// One in five chance of the laser, otherwise fireballs.
					if (game.rand.Next(5) == 4) { state = 30; }
					else
					{ state = 20; }
				}
			break;
			
			case 20: // projectile fireballs set-up
				Slither(dtime, true);
				// The volley fires when Game1.Passed reports the .1667 mark as shooting counts
				// down from .35.
				shooting = .35f;
				state++;
			break;
			
			case 21: // projectile fireballs
				Slither(dtime, true);
				if (shooting > 0) { shooting = Mathf.Max(0, shooting-dtime); }
				if (Game1.Passed(dtime, shooting, .1667f, false)) {
					int sign = (game.rand.Next(2) == 1 ? 1 : -1);
					Bullet b = new BulletGhostFlame(game, 14, pos+new Vector2(-36,0), 4*sign);
					b.Velocity = new Vector2(-6.5f, (float)(game.rand.NextDouble()*3.0-1.5));
					float switcheroo = b.Velocity.y;
					wavestage.AddBullet(b);
					game.sfx.Play("serpentfireball");
					
					// At 25% HP or less a mirrored twin flame always follows. At 50% or less the
					// twin comes one time in three.
					float hpp = hp/hpm;
					if (hpp <= 0.25f || (hpp <= .5f && game.rand.Next(3) == 1)) {
						// Pushes the twin's y speed to at least 1.2 away from zero so the pair
						// spreads. Example: 0.4 becomes 1.2, the twin gets -1.2, and the first
						// flame keeps 0.4.
						if (switcheroo < 0 && switcheroo > -1.2f) { switcheroo = -1.2f; }
						else if (switcheroo >= 0 && switcheroo < 1.2f) { switcheroo = 1.2f; }
						b = new BulletGhostFlame(game, 14, pos+new Vector2(-36,0), -4*sign);
						b.Velocity = new Vector2(-6.5f, -switcheroo);
						wavestage.AddBullet(b);
						game.sfx.Play("serpentfireball");
					}
					
					consecutive++;
					// Every fifth volley is followed by a 2s pause. Other volleys are followed by
					// 1.2s.
					if (consecutive >= 5) { shotdelay = (60f*2f)*(1f/60f); consecutive = 0; }
					else { shotdelay = (1.2f*60.0f)*(1f/60f); }
					state = 10;
				}
			break;
			
			case 30: // lazur set-up
				consecutive = 0;
				Slither(dtime, true);
				shooting = 1.5f;
				lasercharge.SetPose(0);
				
				int ind = body.Count-1;
				for (int i = body.Count-1; i >= 0; i--) {
					// The tail flashes first. With seven segments, body[0] waits 6*.11667 ≈ .7s.
					body[i].FlashMe((ind-i) * .11667f);
				}
				state++;
			break;
			
			case 31: // lazur gettin ready
				Slither(dtime, true);
				shooting = Mathf.Max(0, shooting-dtime);
				// The charge appears about .167s into the 1.5s wind-up.
				if (shooting < 1.333f) {
					if (!lasercharge.isVisible) {
						lasercharge.isVisible = true;
						lasercharge.SetPose(0);
					}
					lasercharge.Update(dtime);
					if (lasercharge.AnimationFinished) {
						// Pose 0 restarts, and state 32 plays it through again before the beam.
						state++;
						lasercharge.SetPose(0);
						game.sfx.Play("serpentlaser");
					}
				}
			break;
			
			case 32: // beam, charged
				Slither(dtime, true);
				lasercharge.Update(dtime);
				if (lasercharge.AnimationFinished) {
					lasercharge.SetPose(1);
					laserbeam.SetPose(0);
					laserbeam.isVisible = true;
					state++;
				}
			break;
			
			case 33: // beam happenin
				Slither(dtime, true);
				laserbeam.y = lasercharge.y-3;
				lasercharge.Update(dtime);
				laserbeam.Update(dtime);
				
				// The deadly band is 4 units tall around the beam's world y.
				float lasertop = y + laserbeam.y + 2;
				float laserbot = y + laserbeam.y - 2;
				
				foreach (Player p in game.data.players) {
					Rect hitsbox = p.gHitbox();
					// Kills players left of the head whose hitbox overlaps the band, except while
					// the beam's CurrentFrame is 3.
					if (laserbeam.CurrentFrame != 3 && p.x < x && hitsbox.yMin < lasertop && hitsbox.yMax > laserbot) { p.Destroy(); }
				}
				
				if (lasercharge.AnimationFinished) {
					lasercharge.isVisible = false;
					laserbeam.isVisible = false;
					// Update fades laserpixels at 8 per second, so they vanish in about .125s.
					laserpixels.alpha = 1;
					laserpixels.isVisible = true;
					// Shorter .85s recovery after the laser than after fireballs.
					shotdelay = .85f;
					shooting = .25f;
					state = 10;
				}
			break;
			
			case 99: // retreat
				// Keeps the shooting pose while retreating.
				if (shooting == 0) { shooting = 1.0f; }
				if (drawlaser) {
					drawlaser = false;
				}
				
				if (velocity.x < 6.0f) {
					velocity.x += 6.0f*dtime;
				}
				
				x += velocity.x*(60.0f*dtime);
			break;
			
			// Sets velocity.y so the head reaches HHEIGHT-90 in 120 frames at 60fps, while
			// drifting slowly right.
			case 777: if (shooting == 0) { shooting = 1; } velocity.y = (Game1.HHEIGHT-90-y)/120f; velocity.x = .25f; shotdelay = (60f*2f)*(1f/60f); state++; break;
			case 778: // vertical flyhome
				pos += velocity*(60.0f*dtime);
				
				shotdelay = Mathf.Max(shotdelay-dtime, 0.00f);
				// The shooting pose is dropped roughly .5s into the 2s wait.
				if (Game1.Passed(dtime, shotdelay, 30f*(1f/60f), false)) {
					shooting = 0;
				}
				if (shotdelay == 0) {
					// Adds seven faint segments, each 26 right of the current tail, extending the
					// chain before it bursts.
					AddPart(body[body.Count-1].Position+new Vector2(26,0), "boss-reserpbody0", .36f);
					AddPart(body[body.Count-1].Position+new Vector2(26,0), "boss-reserpbody1", .36f);
					AddPart(body[body.Count-1].Position+new Vector2(26,0), "boss-reserpbody1", .36f);
					AddPart(body[body.Count-1].Position+new Vector2(26,0), "boss-reserpbody1", .36f);
					AddPart(body[body.Count-1].Position+new Vector2(26,0), "boss-reserpbody0", .36f);
					AddPart(body[body.Count-1].Position+new Vector2(26,0), "boss-reserpbody1", .36f);
					AddPart(body[body.Count-1].Position+new Vector2(26,0), "boss-reserpbody1", .36f);
					velocity = Game1.GetAngle(Vector2.zero, pos) * 8.0f;
					shotdelay = .5833f;
					shooting = 1.0f;
					state++;
					game.sfx.Play("serpentdying");
				}
			break;
			
			case 779: // explode the gangs, all here
				pos += velocity*(60.0f*dtime);
				shotdelay = Mathf.Max(shotdelay-dtime, 0.00f);
				if (shotdelay == 0) {
					Ship.CreateConfetti(game, wavestage, pos, confetti);
					
					game.sfx.Play("serpentdead");
					for (int i = 0; i < body.Count; i++) {
						// The third segment from the end plays the final explosion sound. Others
						// play a sound only at even indices. Pop delays grow .05 per index, and
						// launch velocity runs from (-4.5, 2.5) at i=0 to (-3, 4) at i=6.
						if (i == body.Count-3) { body[i].Explode(new Vector2(-3+(6-i)*-.25f, 4+(i-6)*.25f), .667f+i*.05f, false, true); }
						else { body[i].Explode(new Vector2(-3+(6-i)*-.25f, 4+(i-6)*.25f), .667f+i*.05f, (i%2 == 0), false); }
					}
					// The head falls for 2.5s before the death is reported complete.
					shotdelay = 2.5f;
					state++;
				}
			break;
			
			case 780:
				pos += velocity*(60.0f*dtime);
				velocity.y -= 4.8f*dtime;
				// Toggling every frame makes the head blink, since DrawLogic hides it while
				// flashing.
				flashing = !flashing;
				
				shotdelay = Mathf.Max(shotdelay-dtime, 0.00f);
				if (shotdelay == 0) { bossstage.BossDeathComplete();
					state++; }
			break;
		}
		
		UpdateBody(dtime);
		DrawLogic();
	}
	
	override protected void DrawLogic()
	{
		SetFrame();
		isVisible = !flashing;
		base.DrawLogic();
		
		// Segments turn black while the background flashes and white otherwise.
		if (game.bg.Flashing) { foreach (BodyPart b in body) { b.color = Color.black; } }
		else { foreach (BodyPart b in body) { b.color = Color.white; } }
		
	}
	
	//
	// private class BodyPart
	private class BodyPart : FContainer
	{
		/// <summary>
		/// A single segment that keeps its own world position, eases toward a target while
		/// following, and on Explode flies and falls until its delay runs out, then bursts into
		/// confetti.
		/// </summary>
		private Game1 game;
		
		// sprite bits
		private FSprite img, imgw;
		
		// variables
		private Vector2 pos, velocity;
		private int state, flashdir;
		private float bombdelay, flashdelay, flash;
		private bool done, playsound, finalsound;
		
		private Wave wstage;
		
		/// <summary>
		/// Horizontal gap to the target is kept between MINX and CAPX. Vertical gap is capped at
		/// CAPY.
		/// </summary>
		private static int CAPY = 18, CAPX = 36, MINX = 26;

		//
		// Constructor
		public BodyPart(Game1 g, Wave ws, UnityEngine.Vector2 initPos, string texture, float basealpha)
		{
			game = g;
			
			img = new FSprite(texture);
			AddChild(img);
			// The white overlay sprite, named texture+"w", has its alpha driven by flash.
			imgw = new FSprite(texture+"w");
			imgw.alpha = 0;
			AddChild(imgw);
			
			pos = initPos;
			state = 0;
			bombdelay = 0;
			done = false;
			flash = 0;
			flashdir = 0;
			
			wstage = ws;
			alpha = basealpha;
			
		}
		
		public Color color {
			get { return img.color; }
			set { img.color = value; }
		}
		
		//
		// public methods
		public void FlashMe(float fdelay) {
			flashdir = 1;
			flashdelay = fdelay;
		}
		
		/// <summary>
		/// After flashdelay runs out, flash ramps to 1 at 4.5 per second (about .22s), ramps back
		/// to 0, and then stops.
		/// </summary>
		public void StepFlash(float dtime) {
			if (flashdir == 0) { return; }
			if (flashdelay > 0) { flashdelay = Mathf.Max(0, flashdelay - dtime); return; }
			
			
			if (flashdir == 1) {
				// FLASH!
				flash = System.Math.Min(1, flash + 4.5f*dtime);
				if (flash == 1) { flashdir = -1; }
			}
			else if (flashdir == -1)
			{
				flash = System.Math.Max(0, flash - 4.5f*dtime);
				if (flash == 0) { flashdir = 0; }
			}
		}
		
		//
		// public variables
		public Vector2 Position { get { return pos; } }
		/// <summary>
		/// A 28x28 box centered on the segment.
		/// </summary>
		public Rect Hitbox { get { return new Rect(pos.x-14, pos.y-14, 28, 28); } }
		public bool IsDone { get { return done; } }
		
		public void Explode(Vector2 newvel, float popdelay, bool PlaySound, bool BigExplosion)
		{
			state = 1;
			velocity = newvel;
			bombdelay = popdelay;
			playsound = PlaySound;
			finalsound = BigExplosion;
		}
		
		public void Update(float dtime, Vector2 target)
		{
			// force 60fps
			while (dtime > Game1.TIMESTAMP)
			{
				dtime -= Game1.TIMESTAMP2;
				Update(Game1.TIMESTAMP2, target);
			}
			
			if (imgw.alpha != flash) { imgw.alpha = flash; }
			// The overlay alpha still syncs after the segment is done.
			if (done) { return; }
			StepFlash(dtime);
			
			if (state == 0) { // following the serpent
				Vector2 distance = target - pos;
				if (System.Math.Abs(distance.x) < .01f && System.Math.Abs(distance.y) < .01f) { return; }
				// Closes 12*dtime of the gap. At dtime 1/60 a gap of 20 closes by 4.
				pos += distance*12f*dtime;
				
				if (System.Math.Abs(target.x - pos.x) > CAPX) { pos.x = (distance.x > 0 ? target.x-CAPX : target.x+CAPX); }
				else if (System.Math.Abs(target.x - pos.x) < MINX && target.x != x) { pos.x = (target.x-pos.x > 0 ? target.x-MINX : target.x+MINX); }
				if (System.Math.Abs(target.y - pos.y) > CAPY) { pos.y = (distance.y > 0 ? target.y-CAPY : target.y+CAPY); }
			} else if (state == 1) { // exploding
				pos += velocity*(60.0f*dtime);
				velocity.y -= 9.6f*dtime;
				bombdelay = Mathf.Max(bombdelay-dtime, 0.00f);
				if (bombdelay == 0) {
					Ship.CreateConfetti(game, wstage, pos, 24);
					done = true;
					if (finalsound) { game.sfx.Play("serpentexplosion-final"); }
					else if (playsound) { game.sfx.Play("serpentexplosion"+game.rand.Next(8)); }
				}
			}
		}
		
		public void SetDrawPos(Vector2 serpentpos)
		{
			// Converts the world position to coordinates relative to the head, since the segment
			// is its child.
			x = pos.x - serpentpos.x;
			y = pos.y - serpentpos.y;
		}
	}
}
