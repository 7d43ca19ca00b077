/*
 * Runs a boss fight as an integer state machine: Update flies the boss in from the right edge.
 * State 1 then orbits and randomly picks a tentacle swing, thorns with energy waves, or thorns
 * with drill fire. States 777 to 782 play the death sequence, and IsDone reports the end at 782.
 * Each frame, Update strips last frame's shake from pos, advances eye, face, thorns and tentacles,
 * runs the current state, reapplies the shake and calls DrawLogic. Thorn and Tentacle keep world
 * positions, and SetDrawPos converts them into offsets from the boss. UpdateCredits is a separate
 * non-lethal path that flies in, pauses and leaves.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Boss6 : BossShip
{
	/// <summary>
	/// Orbit tuning in per-frame units at 60 Hz: orbitmax is the vertical speed that flips
	/// direction, orbitx the horizontal drift, and orbity the vertical acceleration.
	/// </summary>
	private static float orbitmax = 0.8f;
	private static float orbitx = 0.15f;
	private static float orbity = 0.025f;

	/// <summary>
	/// Either 1 or -1, and it sets the sign of both orbit accelerations.
	/// </summary>
	private int orbitdir;
	/// <summary>
	/// 1 loops face pose 0; 2 and 3 switch the face to pose 1, which StepFace then advances.
	/// </summary>
	private int facestate;
	/// <summary>
	/// 0 idles and replays pose 2 now and then, 1 holds pose 1, and 2 holds pose 0; the death
	/// sequence sets 1 and then 2.
	/// </summary>
	private int eyestate;
	private int shotcounter;

	private AniManager eye;
	/// <summary>
	/// Starts with the two resting arms (types 1 and 2); states 10 and 20 add swings, which
	/// StepTentacles removes once they finish.
	/// </summary>
	List<Tentacle> tentacles;
	List<Thorn> thorns;
	/// <summary>
	/// Random jitter added to pos at the end of Update and removed at its start, so movement and
	/// clamps work on the unshaken position.
	/// </summary>
	Vector2 shakeoffset;
	
	/// <summary>
	/// Ranges 0 to 1 and grows in state 780; DrawLogic scales the eye colour by 1 - eyeblack.
	/// </summary>
	private float eyeblack;
	/// <summary>
	/// Reused timer: the gap between shots, the pause before drill fire, and the pause in the
	/// credits path.
	/// </summary>
	private float shotdelay;
	/// <summary>
	/// Seconds until the next idle eye replay, rolled between 0.75 and 2.0.
	/// </summary>
	private float eyedelay;

	private float shaketicker;

	/// <summary>
	/// True only in the StepFace call where the face enters frame 2, so state 31 fires once per
	/// mouth cycle instead of on every frame that shows frame 2.
	/// </summary>
	private bool faceframeflip;

	/// <summary>
	/// Set after a tentacle swing, so the next pick cannot be another swing.
	/// </summary>
	private bool justswung;

	/// <summary>
	/// Full-screen overlay that fades in during state 779.
	/// </summary>
	private FSprite black;

	/// <summary>
	/// Starts at the right edge in state 0 with a 0.25 s delay. black and eye are added last, so
	/// the overlay covers the face and tentacles while the eye stays visible above it.
	/// </summary>
	public Boss6(Game1 g, float inithp) : base(g, inithp)
	{
		score = 0;
		bossscore = 3000;
		hpm = GetHPM(game.data.PlayerCount);

		IMG = new AniManager("boss-rekraken", 4);
		IMG.AddBasicPose(2, 0.3f);
		IMG.AddBasicPose(2, 3, 0.18f);
		this.AddChild(IMG);

		// Coordinates are centred, so this puts the sprite's left edge on the right screen edge.
		pos = new Vector2(Game1.HWIDTH + IMG.width / 2, 0);

		eye = new AniManager("boss-rekrakeneye", 4);
		eye.AddBasicPose(4, 0.25f);
		// Eye pose 0 is the four-frame loop, pose 1 plays 2,1,0 and pose 2 plays the full 0..3..0
		// blink; with ONCE mode each stops at its end.
		eye.AddPose("2,1,0", 0.113f,0.113f,0.113f);
		eye.AddPose("0,1,2,3,2,1,0", 0.113f, 0.113f, 0.113f, 0.113f, 0.113f, 0.113f, 0.113f);
		eye.SetPose(2);
		eye.x = 22;
		eye.y = 42;
		eye.SetMode(AniManager.MODE.ONCE);

		//start onscreen and fly to a midpoint anchor, then begin orbiting
		state = 0;
		velocity = Vector2.zero;
		shotdelay = 0.0167f;
		confetti = 128;
		orbitdir = 1;

		shotcounter = 0;

		// Random 0.75 to 2.0 seconds before the first idle eye replay.
		eyedelay = ((float)game.rand.NextDouble()) * 1.25f + 0.75f;

		facestate = 1;

		tentacles = new List<Tentacle>();

		tentacles.Add(new Tentacle(game, 1));
		tentacles.Add(new Tentacle(game, 2));

		tentacles[0].SetDrawPos(pos);
		tentacles[1].SetDrawPos(pos);

		this.AddChild(tentacles[0]);
		this.AddChild(tentacles[1]);

		thorns = new List<Thorn>();

		delay = 0.25f;

		shakeoffset = Vector2.zero;

		eyestate = 0;

		black = new FSprite("effects-white");
		black.color = Color.black;
		black.alpha = 0;
		black.width = Game1.WIDTH;
		black.height = Game1.HEIGHT;

		eyeblack = 0;

		faceframeflip = false;

		this.AddChild(IMG);
		this.AddChild(black);
		this.AddChild(eye);
		
		justswung = false;
	}

	/// <summary>
	/// HP grows 1.6 times per extra player: 180 for one player, 288 for two, 460.8 for three.
	/// </summary>
	public static float GetHPM(int PlayerCount)
    {
		return 180f * (float)Math.Pow(1.6f, PlayerCount - 1);
    }

	public static float BoostHP(int PlayerCount, float currenthp)
    {
		// Keeps the HP fraction when a player joins: 90 of 180 HP with one player becomes 90 / 180
		// * 288 = 144.
		return currenthp / GetHPM(PlayerCount) * GetHPM(PlayerCount + 1);
    }

	public override bool IsDone() 
	{
		// 782 is reached only after the last sinking delay in state 781.
		return state == 782;
	}

	public override void Flee()
	{
		// Any state above 90 also makes the boss ignore collisions and damage.
		state = 99; //leave the stage
		foreach (Thorn t in thorns)
        {
			t.RemoveFromContainer();
        }
		thorns.Clear();
	}

	public override void Collision(Ship s) 
	{
		// Fleeing and death states above 90 ignore contact.
		if (state > 90) return;

		if (!CanCollide() || !s.CanCollide() || s.IsDone()) return;

		if (gHitbox().CheckIntersect(s.gHitbox()))
		{
			s.Destroy();
		}
	}

	public override void Collision(Bullet b) 
	{
		if (state > 90) return;

		if (!CanCollide() || b.done) return;

		if (gHitbox().CheckIntersect(b.gHitbox()))
		{
			Damage(b.Damage, b.PID);
			// Tells the bullet whether this hit brought hp to zero.
			b.Strikes(hp == 0);
		}
		else
        {
			if (gHitbox().CheckIntersect(b.gHitbox()))
            {
				b.Strikes(false);
            }
        }
	}
	
	public override void Damage(float dmg, int pid)
	{
		// The hp guard reports BossDefeated only once, on the hit that first takes hp to zero.
		if (state > 90 || hp <= 0) return;

		base.Damage(dmg, true, pid);
		if (hp <= 0)
		{
			// The reported position is the sprite's left edge.
			bossstage.BossDefeated(bossscore, pid, (pos - new Vector2(IMG.width / 2, 0)));
		}
	}

	public override void Destroy()
	{
		// Only the first call starts the death sequence; later calls do nothing.
		if (state < 777) 
		{
			hp = 0;
			state = 777; //tentacles slinking away
			foreach (Thorn t in thorns)
			{
				t.RemoveFromContainer();
			}
			thorns.Clear();
		}
	}

	/// <summary>
	/// Adds orbity to velocity.y each 60 Hz frame and flips orbitdir once velocity.y passes plus or
	/// minus orbitmax, giving a vertical bob; velocity.x is reset each call to a small drift. At 60
	/// fps velocity.y gains 0.025 per frame, so from 0 it passes 0.8 after 33 frames.
	/// </summary>
	private void Orbit(float dtime)
	{
		velocity.y += orbity * orbitdir * 60 * dtime;
		velocity.x = orbitx * orbitdir * 60 * dtime;
		pos += velocity * 60 * dtime;
		if (orbitdir == 1 && velocity.y > orbitmax)
		{
			orbitdir = -1;
		}
		else if (orbitdir == -1 && velocity.y < -orbitmax)
		{
			orbitdir = 1;
		}

		// Clamp so the drift never carries the face left of its anchor.
		x = Mathf.Max(x, Game1.HWIDTH - IMG.width / 2);
	}

	private void Shake(float dtime)
	{
		// Every 0.0667 s picks a new offset, x 0 to 6 and y -4 to 4.
		if (shaketicker > 0) shaketicker = Mathf.Max(0, shaketicker - dtime);
		else
		{
			shakeoffset = new Vector2(game.rand.Next(7), game.rand.Next(9) - 4);
			shaketicker = 0.0667f;
		}
	}

	/// <summary>
	/// Keeps the eye on the pose that matches eyestate. While idle, once eyedelay runs out, it
	/// calls SetPose(2) again and rolls a new delay.
	/// </summary>
	private void StepEye(float dtime)
	{
		eye.Update(dtime);

		if (eyestate == 0 && eye.CurrentPose != 2) eye.SetPose(2);
		else if (eyestate == 1 && eye.CurrentPose != 1) eye.SetPose(1);
		else if (eyestate == 2 && eye.CurrentPose != 0) eye.SetPose(0);

		if (eyestate == 0)
		{
			if (eyedelay > 0)
			{
				eyedelay = Mathf.Max(0, eyedelay - dtime);
			}
			else
			{
				eyedelay = ((float)game.rand.NextDouble()) * 1.25f + 0.75f;
				eye.SetPose(2);
			}
		}
    }

	private void StepFace(float dtime)
	{
		// Read before the update; combined with the check after it, this marks the entry into
		// frame 2.
		faceframeflip = (IMG.CurrentFrame != 2);
		if (facestate == 1)
		{
			IMG.Update(dtime);
			if (IMG.CurrentPose != 0)
			{
				IMG.SetPose(0);
			}
		}
		else if (facestate == 2)
		{
			// Switches to pose 1 on the first frame and only advances it on later frames.
			if (IMG.CurrentPose == 0)
			{
				IMG.SetPose(1);
			}
			else
			{
				IMG.Update(dtime);
			}
		}
		else if (facestate == 3)
		{
			if (IMG.CurrentPose == 0)
			{
				IMG.SetPose(1);
			}
			else
			{
				IMG.Update(dtime);
			}
		}
		faceframeflip = faceframeflip && (IMG.CurrentFrame == 2);
	}

	private void StepTentacles(float dtime, bool cankill, float flee)
	{
		// Iterates backwards so RemoveAt skips no entries; only swing tentacles ever report done.
		for (int i = tentacles.Count - 1; i >= 0; i--)
		{
			tentacles[i].Update(dtime, cankill, flee);
			if (tentacles[i].IsDone)
			{
				RemoveChild(tentacles[i]);
				tentacles.RemoveAt(i);
			}
		}
	}

	public void ThornAttack()
	{
		// Six pairs spaced 64 apart at x = 250, 186 ... -70, one thorn beyond each vertical edge.
		// Each pair starts 0.1667 s later than the one before, so the burst sweeps right to left;
		// MoveToBack draws the thorns behind the boss.
		for (int i = 0; i < 6; i++)
		{
			thorns.Add(new Thorn(game, new Vector2(250 - 64 * i, Game1.HHEIGHT + 95), pos, i * 0.1667f));
			thorns.Add(new Thorn(game, new Vector2(250 - 64 * i, -Game1.HHEIGHT - 95), pos, i * 0.1667f));

			AddChild(thorns[thorns.Count - 2]);
			AddChild(thorns[thorns.Count - 1]);
			thorns[thorns.Count - 2].MoveToBack();
			thorns[thorns.Count - 1].MoveToBack();
		}
	}

	/// <summary>
	/// Credits path: tentacles never kill. The boss flies in, waits 1.5 s in state -1, then speeds
	/// off right in state -2, passing its x velocity so the arms follow.
	/// </summary>
	public override void UpdateCredits(float dtime)
	{
		base.Update(dtime);
		IMG.Update(dtime);

		//skip ticking other shit while delayed
		if (delay > 0)
		{
			return;
		}

		float xvel = (state == -2) ? velocity.x : 0;
		StepTentacles(dtime, false, xvel);
		StepEye(dtime);
		StepFace(dtime);

		//Fly onscreen and start orbiting, otherwise just orbit
		if (state == 0)
		{
			if (velocity.x == 0)
			{
				// Starts at -4 per frame and slows by 6 per second; at 60 fps velocity.x reaches
				// -0.25 after 0.625 s.
				velocity.x = -4;
			}
			velocity.x += 6 * dtime;
			x += velocity.x * 60 * dtime;
			if (velocity.x >= -0.25f || x < Game1.HWIDTH - IMG.width / 2 + 4)
			{
				state--;
				velocity = Vector2.zero;
				shotdelay = 1.5f;
			}
		}
		//Pause for a moment
		else if (state == -1)
        {
			shotdelay = Mathf.Max(0, shotdelay - dtime);
			if (shotdelay == 0)
            {
				state--;
            }
        }
		//Fly away
		else if (state == -2)
        {
			velocity.x += 12 * dtime;
			x += velocity.x * 60 * dtime;
        }

		DrawLogic();
	}

	public override void Update(float dtime)
	{
		// Strip the shake before any movement so states and clamps see the true position.
		pos -= shakeoffset;
		StepEye(dtime);
		StepFace(dtime);
		
		//update thorns
		for(int i = thorns.Count - 1; i >= 0; i--)
        {
			thorns[i].Update(dtime);
			if (thorns[i].Done)
            {
				thorns[i].RemoveFromContainer();
				thorns.RemoveAt(i);
            }
        }

		// Tentacles cannot kill in flee or death states and follow the boss only while fleeing.
		StepTentacles(dtime, (state < 90), (state == 99) ? velocity.x : 0);

		if (flash > 0)
        {
			flash = Mathf.Max(0, flash - dtime);
        }

		//STATE MACHINE
		//Fly onscreen and start orbiting
		if (state == 0)
		{
			if (delay > 0)
			{
				delay = Mathf.Max(0, delay - dtime);
			}
			else
			{
				// Eases x towards a point 2 past the anchor in 1/60 s substeps, each covering up
				// to 4% of the remaining gap, so the approach is the same at any frame rate; state
				// 1 starts once x is within 5 of the anchor.
				float dt = dtime;
				const float speed = 0.04f;
				while(dt > 0)
                {
					x += 60 * speed * Mathf.Min(0.01667f, dt) * (Game1.HWIDTH - IMG.width / 2 + 2 - x);
					dt -= 0.01667f;
                }
				
				if (x < Game1.HWIDTH - IMG.width / 2 + 5)
				{
					state++;
				}
			}
		}
		//tentacles and spikes, then thrust an energy ball
		else if (state == 1)
		{
			Orbit(dtime);
			if (delay > 0)
			{
				delay = Mathf.Max(0, delay - dtime);
			}
			else
			{
				int attack;
				if (justswung)
				{
					// After a swing, Next(2, 5) gives 2 to 4: drill or energy waves only.
					attack = game.rand.Next(2, 5);
				}
				else
				{
					attack = game.rand.Next(5);
				}

				justswung = false;

				if (attack == 0)
				{
					state = 10;
				}
				else if (attack == 1)
				{
					state = 20;
				}
				else if (attack == 2)
				{
					state = 40;
				}
				else
				{
					state = 30;
				}

				// States 30 and 40 both come with a thorn burst, so three of the five picks
				// without a swing spawn thorns.
				if (state > 20)
				{
					ThornAttack();
				}
			}
		}
		//top tentacle swing
		else if (state == 10)
		{
			// The swing starts as a translucent warning; the 1.5 s delay holds off the next pick.
			tentacles.Add(new Tentacle(game, 3));
			tentacles[tentacles.Count - 1].SetDrawPos(pos);
			AddChild(tentacles[tentacles.Count - 1]);
			delay = 1.5f;
			state = 1;
			justswung = true;
		}
		//bot tentacle swing
		else if (state == 20)
		{
			tentacles.Add(new Tentacle(game, 4));
			tentacles[tentacles.Count - 1].SetDrawPos(pos);
			AddChild(tentacles[tentacles.Count - 1]);
			delay = 1.5f;
			state = 1;
			justswung = true;
		}
		//energy ball
		else if (state == 30)
		{
			// Waits for StepFace to put the face on pose 1, then sets up three volleys.
			if (facestate != 3) facestate = 3;
			if (IMG.CurrentPose == 1)
			{
				state++;
				shotcounter = 3;
			}
			Orbit(dtime);
		}
		//FIRE ENERGY WAVES
		else if (state == 31)
		{
			// Fires on each entry into frame 2: three queued bullets 12 units apart, angled at y
			// velocities 0.5, 0 and -0.5.
			if (IMG.CurrentFrame == 2 && faceframeflip)
			{
				Bullet b = new Bullet(game, 30, pos + new Vector2(10 - IMG.width / 2, IMG.height / 2 - 130));
				b.Velocity = new Vector2(-3, 0.5f);
				wavestage.AddBulletQueue(b);
				b = new Bullet(game, 30, pos + new Vector2(10 - IMG.width / 2, IMG.height / 2 - 142));
				b.Velocity = new Vector2(-3.5f, 0f);
				wavestage.AddBulletQueue(b);
				b = new Bullet(game, 30, pos + new Vector2(10 - IMG.width / 2, IMG.height / 2 - 154));
				b.Velocity = new Vector2(-3f, -0.5f);
				wavestage.AddBulletQueue(b);
				shotcounter--;
				game.sfx.Play("bubble" + (game.rand.Next(4) + 1));
				if (shotcounter < 1)
				{
					state = 40;
					// Energy waves always lead into drill fire after a 1 s pause.
					IMG.CurrentFrame = 1;
					facestate = 1;
					shotdelay = 1;
				}
			}
			Orbit(dtime);
		}
		//prep drill fire
		else if (state == 40)
		{
			if (shotdelay > 0)
			{
				shotdelay = Mathf.Max(0, shotdelay - dtime);
			}
			else
			{
				// 12, 15, 18 or 21 drill shots.
				shotcounter = 3 * game.rand.Next(4, 8);
				facestate = 2;
				state++;
			}
			Orbit(dtime);
		}
		else if (state == 41)
		{
			Orbit(dtime);
			// Drill fire waits for the mouth frame.
			if (IMG.CurrentFrame == 2)
			{
				state++;
			}
		}
		//spin drill fire
		else if (state == 42)
		{
			if (shotdelay > 0)
			{
				shotdelay = Mathf.Max(0, shotdelay - dtime);
			}
			else
			{
				Bullet b = new Bullet(game, 31, pos + new Vector2(12 - IMG.width / 2, IMG.height / 2 - 130));
				// ydir is between -0.3 and 0.3, and the x part shrinks as the angle grows; ydir
				// 0.3 gives (-0.7, 0.3). The first shot fires at once because state 40 left
				// shotdelay at 0.
				float ydir = (float)game.rand.NextDouble() * 0.6f - 0.3f;
				b.SetDirection(new Vector2(-1 + Math.Abs(ydir), ydir));
				wavestage.AddBullet(b);
				game.sfx.Play("krakenbullets");
				shotdelay = 0.16f;
				shotcounter--;
				if (shotcounter < 1)
				{
					delay = 0.75f;
					state = 1;
					facestate = 1;
				}
			}
			Orbit(dtime);
        }
		//fleeing - fly off the stage
		else if (state == 99)
		{
			velocity.x += 12 * dtime;
			x += velocity.x * 60 * dtime;
		}
		else if (state == 777)
		{
			// One-frame setup for the death volley: 12 shots 0.1667 s apart, with the face and eye
			// switched.
			game.bg.SetLightning(true);
			Shake(dtime);
			Orbit(dtime);
			facestate = 2;
			shotdelay = 0.1667f;
			shotcounter = 12;
			eyestate = 1;
			state++;
			game.sfx.Play("krakenmoan");
		}
		else if (state == 778)
		{
			Orbit(dtime);
			Shake(dtime);
			
			if (shotdelay > 0)
            {
				shotdelay = Mathf.Max(0, shotdelay - dtime);
            }
			else
            {
				// Aimed like drill fire but uses bullet type 30, queued.
				Bullet b = new Bullet(game, 30, pos + new Vector2(10 - IMG.width / 2, IMG.height / 2 - 142));
				float ydir = (float)game.rand.NextDouble() * 0.6f - 0.3f;
                b.SetDirection(new Vector2(-1 + Math.Abs(ydir), ydir));
				wavestage.AddBulletQueue(b);
				shotdelay = 0.1667f;
				shotcounter--;
				if (shotcounter < 1)
				{
					state++;
				}
			}
		}
		//everybody yeet!
		else if (state == 779)
		{
			Shake(dtime);

			// Fades to black over 2 s. Once opaque, it clears tentacles and bullets and switches
			// the eye to its four-frame loop.
			if (black.alpha < 1)
            {
				black.alpha = Math.Min(1, black.alpha + 0.5f * dtime);
            }
			else
            {
				foreach (Tentacle t in tentacles)
                {
					t.RemoveFromContainer();
                }
				tentacles.Clear();
				wavestage.ClearBullets(false);
				eyestate = 2;
				delay = 0.33f;
				state++;
				velocity.y = 0;
			}
		}
		//fly down
		else if (state == 780)
		{
			// velocity.y drops by 1 per second until it passes -1 per frame.
			if (velocity.y > -1)
			{
				velocity.y -= dtime;
			}

			y += velocity.y * 60 * dtime;

			// The eye fade waits for eye frame 3, then 0.33 s, then takes about 3 s at 0.334 per
			// second.
			if (eye.CurrentFrame == 3)
            {
				if (delay > 0)
				{
					delay = Mathf.Max(0, delay - dtime);
				}
				else
                {
					//pause, then fade the eye out
					if (eyeblack < 1)
					{
						eyeblack = Mathf.Min(1, eyeblack + 0.334f * dtime);
					}
					else
                    {
						delay = 1;
						state++;
						game.bg.SetLightning(false);
					}
                }
			}
		}
		else if (state == 781)
        {
			if (velocity.y > -1)
			{
				velocity.y -= dtime;
			}

			y += velocity.y * 60 * dtime;

			// A final second of sinking; 782 then ends the fight through IsDone.
			if (delay > 0)
			{
				delay = Mathf.Max(0, delay - dtime);
			}
			else
			{
				state++;
			}
		}
		
		pos += shakeoffset;
		DrawLogic();
	}

    protected override void DrawLogic()
    {
		// During a background flash the face and tentacles become black silhouettes; otherwise the
		// face and eye turn red while flash counts down. Colours are only reassigned when they
		// change.
		if (game.bg.Flashing)
        {
			IMG.color = Color.black;
			foreach (Tentacle t in tentacles)
			{
				t.color = Color.black;
			}
		}
		else
        {
			foreach (Tentacle t in tentacles)
			{
				t.color = Color.white;
			}
			if (flash > 0)
            {
				if (IMG.color != Color.red)
				{
					IMG.color = Color.red;
					eye.color = Color.red;
				}
            }
			else
            {
				if (IMG.color != Color.white)
				{
					IMG.color = Color.white;
					eye.color = Color.white;
				}
            }
        }
		
		if (black.alpha > 0)
		{
			// black is a child of the boss, so offsetting it by -x, -y pins it to the screen.
			black.x = -x;
			black.y = -y;
		}

		if (eyeblack > 0)
        {
			// Multiplying the colour scales alpha too, so the eye darkens and fades out together.
			eye.color = Color.white * (1 - eyeblack);
        }

		if (state < 781)
        {
			// Children keep world positions; recomputing their offsets from pos each frame keeps
			// them fixed on screen while the boss moves.
			foreach (Tentacle t in tentacles)
			{
				t.SetDrawPos(pos);
			}
			foreach (Thorn t in thorns)
			{
				t.SetDrawPos(pos);
			}
		}
    }

	/// <summary>
	/// Waits initdelay, creeps 40 in at 240/s, pauses 0.75 s, lunges to 140 at 600/s, pauses 0.1 s,
	/// retracts at 360/s, then hides and reports Done. Every Update, delays included, destroys any
	/// player touching its hitbox.
	/// </summary>
	private class Thorn : FContainer
    {
		Game1 game;
		Vector2 pos;
		int state;
		int direction;
		float delay;

		float distance;

		FSprite tex;

		public Thorn(Game1 g, Vector2 newpos, Vector2 headpos, float initdelay)
        {
			game = g;
			pos = newpos;
			x = pos.x - headpos.x;
			y = pos.y - headpos.y;
			// Direction is set from the thorn's side of the boss, so both rows move towards the
			// middle.
			if (y < 0)
            {
				direction = 1;
            }
			else
            {
				direction = -1;
            }

			distance = 0;
			tex = new FSprite("boss-rekrakenspike" + ((direction == -1) ? "0" : "1"));
			delay = initdelay;

			AddChild(tex);
        }

		public bool Done
        {
			get { return state == 3; }
        }

		public Rect Hitbox
        {
			get { return new Rect(pos.x - tex.width / 2, pos.y - tex.height / 2, 40, 190); }
        }

		public void Update(float dtime)
        {
			if (delay > 0)
            {
				delay = Mathf.Max(0f, delay - dtime);
            }
			else if (state == 0)
            {
				pos.y += 240 * direction * dtime;
				distance += 240 * dtime;
				if (distance >= 40)
                {
					state++;
					delay = 0.75f;
                }
            }
			else if (state == 1)
            {
				pos.y += 600 * dtime * direction;
				distance += 600 * dtime;
				if (distance >= 140)
                {
					state++;
					delay = 0.1f;
                }
            }
			else if (state == 2)
            {
				pos.y -= 360 * direction * dtime;
				distance -= 360 * dtime;
				if (distance <= 0)
                {
					state++;
					this.isVisible = false;
                }
            }

			Rect hitbox = Hitbox;
			foreach(Player p in game.data.players)
            {
				if (p.gHitbox().CheckIntersect(hitbox))
                {
					p.Destroy();
                }
            }
        }

		public void SetDrawPos(Vector2 headpos)
        {
			this.x = pos.x - headpos.x;
			this.y = pos.y - headpos.y;
		}
    }

	/// <summary>
	/// Types 1 and 2 are resting arms that stretch in to x = 22. Types 3 and 4 are swings aimed at
	/// a player: a half-alpha warning at 1.5x speed, a 0.55 s hidden pause, then the real swing,
	/// after which IsDone becomes true.
	/// </summary>
	private class Tentacle : FContainer
	{
		int type;
		float delay;
		AniManager IMG;

		Vector2 pos;
		Game1 game;

		bool prediction;

		bool soundplayed;

		public Tentacle(Game1 g, int tentacletype)
		{
			game = g;
			type = tentacletype;
			soundplayed = false;
			if (type == 1)
			{
				IMG = new AniManager("boss-rekrakententtop", 8);
				IMG.AddBasicPose(8, 0.1167f);
				pos = new Vector2(Game1.HWIDTH + IMG.width / 2, Game1.HHEIGHT - IMG.height / 2);
			}
			else if (type == 2)
            {
				IMG = new AniManager("boss-rekrakententbot", 7);
				IMG.AddBasicPose(7, 0.1167f);
				pos = new Vector2(Game1.HWIDTH + IMG.width / 2, -Game1.HHEIGHT + IMG.height / 2);
			}
			else if (type == 3)
			{
				//top tentacle swing
				IMG = new AniManager("boss-rekrakenswingtop", 8);
				IMG.AddBasicPose(8, 0.09f);
				Player target = game.PickPlayer();
				if (target.Invisible)
				{
					// For an invisible target, picks one of 11 columns 40 apart from the left
					// edge.
					pos = new Vector2(-Game1.HWIDTH + IMG.width / 2 + 30 + game.rand.Next(11) * 40, Game1.HHEIGHT - IMG.height / 2);
				}
				else
				{
					pos = new Vector2(target.Position.x + 40, Game1.HHEIGHT - IMG.height / 2);
				}
				prediction = true;
				IMG.alpha = 0.5f;
				IMG.SetMode(AniManager.MODE.ONCE);
			}
			else
			{
				//bot tentacle swing
				IMG = new AniManager("boss-rekrakenswingbot", 8);
				IMG.AddBasicPose(8, 0.09f);
				Player target = game.PickPlayer();
				if (target.Invisible)
				{
					pos = new Vector2(-Game1.HWIDTH + IMG.width / 2 + 30 + game.rand.Next(11) * 40, -Game1.HHEIGHT + IMG.height / 2);
				}
				else
				{
					pos = new Vector2(target.Position.x + 40, -Game1.HHEIGHT + IMG.height / 2);
				}
				prediction = true;
				IMG.alpha = 0.5f;
				IMG.SetMode(AniManager.MODE.ONCE);
			}
			this.AddChild(IMG);
		}

		public bool IsDone
		{
			get
			{
				// Resting arms never finish.
				if (type < 3) return false;
				return (IMG.AnimationFinished && !prediction);
			}
		}
		
		public Color color
		{
			get { return IMG.color; }
			set { IMG.color = value; }
		}

		public List<Rect> GetHitBoxes()
		{
			List<Rect> boxes = new List<Rect>(); //must be drawn relative to pos!
			if (type == 1)
			{
				// Fixed boxes matched to the art: a thin arm plus a taller block at its tip.
				boxes.Add(new Rect(pos.x - 309, pos.y + 62 - 26, 536, 26));
				boxes.Add(new Rect(pos.x - 309 + 536, pos.y + 62 - 124, 82, 124));
			}
			else if (type == 2)
			{
				boxes.Add(new Rect(pos.x - 310, pos.y + 61 - 122, 560, 38));
				boxes.Add(new Rect(pos.x - 310 + 560, pos.y + 61 - 122, 60, 122));
			}
			else
			{
				// Swing boxes follow the animation frame; other frames, including frame 0, give no
				// box.
				if (IMG.CurrentFrame == 1)
				{
					boxes.Add(new Rect(pos.x - 272 + 304, pos.y + 122 - 58, 240, 58));
				}
				else if (IMG.CurrentFrame == 2)
				{
					boxes.Add(new Rect(pos.x - 230 + 270, pos.y + 122 - 90, 232, 90));
				}
				else if (IMG.CurrentFrame == 3)
				{
					boxes.Add(new Rect(pos.x - 206 + 254, pos.y + 122 - 120, 222, 120));
				}
				else if (IMG.CurrentFrame == 4)
				{
					boxes.Add(new Rect(pos.x - 174 + 156, pos.y + 122 - 58, 62, 58));
					boxes.Add(new Rect(pos.x - 174 + 174, pos.y + 122 - 122, 92, 64));
					boxes.Add(new Rect(pos.x - 174 + 220, pos.y + 122 - 142, 72, 20));
				}
				else if (IMG.CurrentFrame == 5)
				{
					boxes.Add(new Rect(pos.x - 134 + 88, pos.y + 122 - 244, 120, 244));
				}
				else if (IMG.CurrentFrame == 6)
				{
					boxes.Add(new Rect(pos.x - 206, pos.y + 122 - 154, 130, 154));
				}
				else if (IMG.CurrentFrame == 7)
				{
					boxes.Add(new Rect(pos.x - 272, pos.y + 122 - 68, 110, 68));
				}

				//mirror it about the center if it's on the bottom
				if (type != 3)
				{
					for (int i = 0; i < boxes.Count; i++)
					{
						// Reflects each box through pos.y (new centre = 2 * pos.y - old centre),
						// so the top-swing boxes serve type 4.
						boxes[i] = new Rect(boxes[i].x, boxes[i].y + (pos.y - boxes[i].center.y) * 2, boxes[i].width, boxes[i].height);
					}
				}
			}

			return boxes;
		}

		public void Update(float dtime, bool cankill, float xvel)
		{
			// Hidden during the pause after the warning.
			isVisible = (delay == 0);
			if (delay > 0)
			{
				delay = Math.Max(0f, delay - dtime);
				return;
			}
			IMG.Update(dtime);
			if (prediction)
            {
				// The extra half step plays the warning at 1.5x speed, and a warning never kills.
				IMG.Update(dtime * 0.5f);
				cankill = false;
				if (IMG.AnimationFinished)
                {
					prediction = false;
					delay = 0.55f;
					IMG.alpha = 1;
					IMG.SetPose(0);
				}
            }

			if (type < 3)
			{
				//stretch out
				if (xvel > 0)
                {
					pos.x += xvel * 60 * dtime;
                }
				else if (pos.x > 22)
				{
					// Moves left by 4% of x per frame, capped at 10, and stops at 22; from x = 300
					// it moves 10 per frame until x = 250, then slows.
					pos.x -= Math.Min(10f, pos.x * 0.04f) * 60 * dtime;
					if (pos.x < 22)
					{
						pos.x = 22;
					}
				}
			}
			else 
			{
				// Plays the swing sound once, at frame 4 of the real swing.
				if (!prediction && !soundplayed && IMG.CurrentFrame >= 4)
                {
					game.sfx.Play("tentacleswing");
					soundplayed = true;
                }
				//snap forwards
				if (xvel > 0)
				{
					pos.x += xvel * 60 * dtime;
				}
			}

			//hold on to your butts
			if (cankill)
			{
				List<Rect> hitboxes = GetHitBoxes();
				List<Rect> playerhitboxes = new List<Rect>();
				foreach (Player p in game.data.players)
				{
					playerhitboxes.Add(p.gHitbox());
				}

				foreach (Rect r in hitboxes)
				{
					for (int i = 0; i < playerhitboxes.Count; i++)
					{
						// Also catches a player whose centre is inside the box; each box kills at
						// most one player per frame.
						if (r.CheckIntersect(playerhitboxes[i]) || r.Contains(playerhitboxes[i].center))
						{
							game.data.players[i].Destroy();
							break;
						}
					}
				}
			}
		}

		public void SetDrawPos(Vector2 headpos)
		{
			this.x = pos.x - headpos.x;
			this.y = pos.y - headpos.y;
		}
	}
}
