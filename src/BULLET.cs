/*
 * Models every projectile, from both player and enemies, as a sprite container. The constructor
 * picks its look, speed, cooldown, damage and lifetime from a numeric bullet id. Each frame,
 * Update moves the bullet by its velocity, scaled to 60 frames per second, and runs behavior
 * specific to its id. The bullet ends when its timer runs out or when it leaves the screen.
 * gHitbox, CanHit and Strikes are the hit-handling hooks. Strikes may wear damage down, knock a
 * cannonball into a fall, queue spike bullets or mark the bullet done. SetStage must supply a Wave
 * before Update or Strikes run for ids that add effects or queue bullets, because those paths use
 * wavestage directly.
 */
using UnityEngine;
using System;

public class Bullet : FContainer
{
    protected Game1 game;
	public AniManager IMG;
	protected Vector2 velocity;
	/// <summary>
	/// dmg stays at 1 unless an id branch sets it. speed is only used by SetDirection and by the
	/// velocities built here.
	/// </summary>
	protected float dmg, speed;
	protected Wave wavestage;
	public int BID, PID;
	/// <summary>
	/// Ids that do not set cooldown leave it at 0.
	/// </summary>
	public float cooldown;
	/// <summary>
	/// A timer of zero or below means no timeout, so the bullet ends only by going out of bounds.
	/// ticker counts down to the next trail effect for ids 11, 16 and 17.
	/// </summary>
	float timer, ticker;
	public bool done, invincible, falling, ispkmn, flicker;
	/// <summary>
	/// deflected is set once by Deflect and never cleared.
	/// </summary>
	bool pbullet, deflected;

    public Bullet(Game1 g, int id, Vector2 position)
    {
		ispkmn = false;
		PID = -1;
        game = g;
		dmg = 1;
		BID = id;
		timer = -1;
		invincible = false;
		pbullet = false;

		if(BID == 1 || BID == 18) { //Player bullets
			IMG = new AniManager("bullets-pbullet" + (BID == 18 ? "up" : ""));
			IMG.AddPose("0", "1");
			speed = 18;
			// Id 18 gets a random vertical spread: NextDouble is in [0,1), so the result is in
			// [-1.7,1.7). For example, 0.5 gives 0, and 0.9 gives 1.36.
			velocity = new Vector2(speed, BID == 18 ? ((float)game.rand.NextDouble() * 3.4f - 1.7f) : 0);
			// Halving the spread only matters for id 18, because id 1 already has a vertical
			// velocity of 0.
			if (game.data.AnyPlayer(Upgrade.UP.SLOWBULLETS))
				velocity.y *= 0.5f;
			cooldown = (BID == 1 ? 0.135f : 0.085f);
			pbullet = true;
		}
		else
			if(id == 2) { //Enemy bullet
				IMG = new AniManager("bullets-pelican", 4);
				IMG.AddBasicPose(4, 0.2f);
				speed = 4;
				cooldown = 1.85f;
			}
			else
				if(id == 3) { //Enemy bullet
					IMG = new AniManager("bullets-shark", 3);
					IMG.AddPose("0,1,2,1", new float[]{0.15f, 0.15f, 0.15f, 0.15f});
					speed = 6;
					cooldown = 0.75f;
				}
				else
					if(id == 4) { //Player bullet
						IMG = new AniManager("bullets-plaser", 3);
						IMG.AddPose("0,1,2,1", new float[]{0.15f, 0.15f, 0.15f, 0.15f});
						speed = 24;
						cooldown = 0.07f;
						// Low damage per hit, which Strikes then wears down further so the laser
						// can keep piercing.
						dmg = 0.118f;
						velocity = new Vector2(speed, 0);
						pbullet = true;
					}
					else
						if(id == 5 || id == 20) { //Player bullet
							IMG = new AniManager("bullets-pcannon" + (id == 20 ? "up" : ""));
							IMG.AddPose("0", "1");
							speed = 10;
							cooldown = 0.585f;
							dmg = 3.25f;
							// The upward component of 3 becomes an arc: Update subtracts 0.3 per
							// 60 fps frame, so the shot peaks after about 10 frames.
							velocity = new Vector2(speed, 3);
							pbullet = true;
						}
						else
							if(id == 6 || id == 21) { //Player bullet
								IMG = new AniManager("bullets-pmucus" + (id == 21 ? "up" : ""));
								IMG.AddPose("0", "1");
								speed = 12;
								cooldown = (id == 21 ? 0.18f : 0.2f);
								dmg = 1.65f;
								velocity = new Vector2(speed, 0);
								pbullet = true;
							}
							else
								if(id == 7) { //Player bullet
									IMG = new AniManager("bullets-pbullet");
									IMG.AddPose("0", "1");
									// Id 7 is invisible and lives 0.35 s. Its damage starts at 1
									// and Update lowers it by 4 per second down to 0.25, which it
									// reaches after about 0.19 s.
									IMG.isVisible = false;
									speed = 16;
									velocity = new Vector2(speed, 0);
									cooldown = 0.625f;
									timer = 0.35f;
									pbullet = true;
								}
								else
									if(id == 8) { //Enemy bullet
										IMG = new AniManager("bullets-serp", 5);
										IMG.AddBasicPose(5, 0.03f);
										speed = 6;
									}
									else
										if(id == 9 || id == 30) { //Enemy bullet
											IMG = new AniManager("bullets-" + (id == 30 ? "re" : "") + "krakenink", 4);
											IMG.AddBasicPose(4, 0.13f);
											speed = 3;
											invincible = true;
										}
										else
											if(id == 10 || id == 31) { //Enemy bullet
												IMG = new AniManager("bullets-" + (id == 31 ? "re" : "") + "kraken", 4);
												IMG.AddBasicPose(4, 0.13f);
												speed = 5;
											}
											else
												if(id == 11) { //Enemy bullet
													IMG = new AniManager("bullets-kittysub", 2);
													IMG.AddBasicPose(2, 0.2f);
													cooldown = 1.17f;
													// Next(8,14) excludes 14, so the first trail puff
													// comes after 8 to 13 frames, about 0.13 to 0.22 s.
													ticker = game.rand.Next(8, 14)/60.0f;
												}
												else
													if(id == 12) { //Player bullet
														IMG = new AniManager("bullets-fishlet");
														IMG.AddPose("0", "1");
														dmg = 0.2f;
														speed = 24;
														velocity = new Vector2(speed, 0);
														cooldown = 0.2f;
														pbullet = true;
													}
													else
														if(id == 13) { //Enemy bullet
															IMG = new AniManager("bullets-resubfart", 6);
															IMG.AddBasicPose(2, 0.13f);
															IMG.AddBasicPose(2, 5, 0.13f);
															// Plays the first pose once. Update then switches to
															// pose 1 in loop mode, and during the last 0.25 s of
															// the 0.87 s timer it fades alpha down to 0.
															IMG.SetMode(AniManager.MODE.ONCE);
															ticker = game.rand.Next(8, 14) / 60.0f;
															timer = 0.87f;
															invincible = true;
														}
														else
															if(id == 14) { //Enemy bullet
																IMG = new AniManager("bullets-reserp", 6);
																IMG.AddBasicPose(6, 0.1f);
																speed = 5;
																invincible = true;
															}
															else
																if(id == 15) { //Enemy bullet
																	IMG = new AniManager("bullets-reserphead", 10);
																	IMG.AddBasicPose(10, 0.1f);
																	invincible = true;
																}
																else
																	if(id == 16 || id == 17) { //Enemy bullet
																		IMG = new AniManager("bullets-merphy" + (id == 17 ? "dap3-" : "3-"), 3);
																		IMG.AddPose("0,1,2,1", new float[]{0.12f, 0.12f, 0.12f, 0.12f});
																		speed = 8;
																		// Update drops a trail effect every 0.085 s, using
																		// effect id BID - 1.
																		ticker = 0.085f;
																	}
																	else
																		if(id == 19) { //Player bullet
																			IMG = new AniManager("bullets-plaserup", 4);
																			IMG.AddBasicPose(4, 0.175f);
																			speed = 24;
																			cooldown = 0.07f;
																			dmg = 0.145f;
																			velocity = new Vector2(speed, 0);
																			pbullet = true;
																		}
																		else
																			if(id > 21 && id < 30) { //Player bullet
																				IMG = new AniManager("bullets-spike" + (id % 2 == 0 ? "0" : "1"));
																				IMG.AddPose("0", "1");
																				if(id > 27)
																					IMG.rotation = 270;
																				else
																					if(id > 25)
																						IMG.rotation = 180;
																					else
																						if(id > 23)
																							IMG.rotation = 90;
																				// Even ids move along one axis at 7, and odd ids
																				// move diagonally at 5 per axis. Traced: 22 gives
																				// (0,7), 24 gives (7,0), 26 gives (0,-7), 28 gives
																				// (-7,0), 23 gives (5,5), 25 gives (5,-5), 27 gives
																				// (-5,-5) and 29 gives (-5,5). These match the spawn
																				// offsets used in Strikes.
																				float xvel = ((id % 2 == 1 ? (id > 26 ? -5 : 5) : (id == 24 || id == 28 ? (id == 28 ? -7 : 7) : 0)));
																				float yvel = ((id % 2 == 1 ? (id == 23 || id == 29 ? 5 : -5) : (id == 22 || id == 26 ? (id == 22 ? 7 : -7) : 0)));
																				velocity = new Vector2(xvel, yvel);
																				dmg = 0.5f;
																				pbullet = true;
																			}
																			else
																				if(id == 32) { //Player bullet
																					IMG = new AniManager("bullets-peb");
																					IMG.AddBasicPose(1, 1);
																					speed = 9;
																					dmg = 1.5f;
																					velocity = new Vector2(speed, 0);
																					pbullet = true;
																				}
																				else
																					if(id == 33 || id == 34) { //Blackhole
																						// The black hole does not move and deals 0.05 per
																						// hit. Strikes returns early for ids 33 and 34, so
																						// the hole survives every hit. With the Epilepsy
																						// setting on, it plays the shorter loop that leaves
																						// out frame 5.
																						IMG = (id == 33 ? new AniManager("effects-blackhole0-",6) : new AniManager("effects-blackhole1-",6));
																						if(game.Epilepsy)
																							IMG.AddPose("0,1,2,3,4", new float[]{0.06f, 0.06f, 0.06f, 0.06f, 0.06f});
																						else
																							IMG.AddPose(
																									"0,1,2,3,4,0,1,2,3,4,5",
																									new float[]{0.06f, 0.06f, 0.06f, 0.06f,
																										0.06f, 0.06f, 0.06f, 0.06f, 0.06f,
																										0.06f, 0.06f}
																								);
																						speed = 0;
																						dmg = 0.05f;
																						velocity = Vector2.zero;
																						pbullet = true;
																					}
		pos = position;
        done = false;
		falling = false;
        AddChild(IMG);
    }

	public bool Invincible {
		get {return invincible;}
	}

	public float Timer {
		get {return timer;}
		set {timer = value;}
	}

	/// <summary>
	/// Builds a new Vector2 on every get, so a change has to assign a whole vector, as Update does
	/// with pos +=.
	/// </summary>
	protected Vector2 pos {
		get {return new Vector2(x, y);}
		set {x = value.x; y = value.y;}
	}

	public bool PlayerBullet {
		get {return pbullet;}
	}

	/// <summary>
	/// Swaps in the alternate sprite for player bullet ids 1, 4, 5, 6, 18, 19, 20 and 21. Any other
	/// id only sets ispkmn, which Strikes reads when choosing the id-20 cannonball sprite.
	/// </summary>
	public void MakeBall(int bulletID) {
		ispkmn = true;
		if(bulletID == 1)
			IMG.SetSprite("bullets-pbulletpk", 0);
		else
			if(bulletID == 4)
				IMG.SetSprite("bullets-plaserpk", 3);
			else
				if(bulletID == 5)
					IMG.SetSprite("bullets-pcannonpk", 0);
				else
					if(bulletID == 6)
						IMG.SetSprite("bullets-pmucuspk", 0);
					else
						if(bulletID == 18)
							IMG.SetSprite("bullets-pbulletuppk", 0);
						else
							if(bulletID == 19)
								IMG.SetSprite("bullets-plaseruppk", 4);
							else
								if(bulletID == 20)
									IMG.SetSprite("bullets-pcannonuppk", 0);
								else
									if(bulletID == 21)
										IMG.SetSprite("bullets-pmucusuppk", 0);

	}

	/// <summary>
	/// Only the first call has any effect. It sends the bullet away from source at speed 10: source
	/// (0,0) and pos (3,4) give a velocity of (6,8). BID -1 turns off all id-specific logic, and
	/// CanHit becomes false. Unity's normalized returns zero for a near-zero vector, so a bullet
	/// sitting on source stays in place.
	/// </summary>
	public void Deflect(Vector2 source, bool tally) {
		if(!deflected) {
			BID = -1;
			velocity = (pos - source).normalized * 10;
			deflected = true;
			if(tally)
				game.achievements.TallyBulletPoof();
		}
	}

	/// <summary>
	/// Lasers lose damage on each hit down to a floor and return without finishing. Id 4 drops from
	/// 0.118 to 0.022 in 26 hits, and id 19 drops from 0.145 to 0.06 in 34.
	/// </summary>
	public void Strikes(bool targetdestroyed) {
		if(BID == 4) {
			dmg = Math.Max(0.022f, dmg - 0.0038f);
			return;
		}
		if(BID == 19) {
			dmg = Math.Max(0.06f, dmg - 0.0025f);
			return;
		}
		// A cannonball that destroys its target keeps flying. Otherwise it begins to fall, and id
		// 20 first bursts into the eight spikes.
		if(BID == 5 || BID == 20) {
			if(targetdestroyed)
				game.achievements.TallyBowling();
			else {
				if(BID == 20) {
					game.sfx.Play("cannonballexplode");
					IMG.SetSprite("bullets-pcannon" + (ispkmn ? "pk" : ""), 0);
					Bullet b = new Bullet(game, 22, pos + new Vector2(0,22));
					b.PID = PID;
					wavestage.AddBulletQueue(b);
					b = new Bullet(game, 23, pos + new Vector2(14,16));
					b.PID = PID;
					wavestage.AddBulletQueue(b);
					b = new Bullet(game, 24, pos + new Vector2(22,2));
					b.PID = PID;
					wavestage.AddBulletQueue(b);
					b = new Bullet(game, 25, pos + new Vector2(14,-14));
					b.PID = PID;
					wavestage.AddBulletQueue(b);
					b = new Bullet(game, 26, pos + new Vector2(0,-20));
					b.PID = PID;
					wavestage.AddBulletQueue(b);
					b = new Bullet(game, 27, pos + new Vector2(-14,-12));
					b.PID = PID;
					wavestage.AddBulletQueue(b);
					b = new Bullet(game, 28, pos + new Vector2(-18,0));
					b.PID = PID;
					wavestage.AddBulletQueue(b);
					b = new Bullet(game, 29, pos + new Vector2(-14,14));
					b.PID = PID;
					wavestage.AddBulletQueue(b);
				}
				// The fall lasts the 0.75 s timer with a small backward, upward kick. CanHit is
				// false throughout, and Update toggles visibility every frame.
				falling = true;
				flicker = false;
				timer = 0.75f;
				velocity = new Vector2(-1.5f, 2.5f);
			}
		}
		else
			if(BID == 13 || BID == 33 || BID == 34)
				return;
			else
				done = true;
		if(BID == 6 || BID == 21) {
			if(targetdestroyed)
				game.achievements.TallySnot();
		}
		// The pebble leaves five effects: one at its center and four at the diagonal corners 10
		// units away.
		if(BID == 32) {
			wavestage.AddImage(new ImageEffect(game, 27, pos, Vector2.zero, 1));
			wavestage.AddImage(new ImageEffect(game, 27, pos + new Vector2(-10, 10), Vector2.zero, 1));
			wavestage.AddImage(new ImageEffect(game, 27, pos + new Vector2(10, 10), Vector2.zero, 1));
			wavestage.AddImage(new ImageEffect(game, 27, pos + new Vector2(-10, -10), Vector2.zero, 1));
			wavestage.AddImage(new ImageEffect(game, 27, pos + new Vector2(10, -10), Vector2.zero, 1));
		}
	}

	public float Damage {
		get {return dmg;}
		// The setter multiplies instead of assigning: setting Damage = 2 doubles the current
		// damage.
		set {dmg *= value;}
	}

    public void SetStage(Wave s)
    {
        wavestage = s;
    }

    public virtual bool IsDone()
    {
        return done;
    }

	public bool CanHit {
		get {return falling == false && done == false && deflected == false;}
	}

	public Vector2 Velocity {
        get {return velocity;}
		set {velocity = value;}
    }

	public Vector2 Position {
		get {return pos;}
		set {pos = value;}
	}

    /// <summary>
    /// shotangle is scaled by speed, not normalized here. For example, (-1,0) on id 3 gives (-6,0).
    /// </summary>
    public void SetDirection(Vector2 shotangle)
    {
        velocity = shotangle * speed;
    }

    /// <summary>
    /// The rectangle is centered on pos and sized from the scaled sprite. Id 8 uses a fixed 36x28
    /// box shifted by (4,2), and id 10 trims 4 units from each side.
    /// </summary>
    public Rect gHitbox()
    {
		if(BID == 8)
			return new Rect(pos.x + 4 - scale * IMG.width / 2, pos.y + 2 - scale * IMG.height / 2, scale * 36, scale * 28);
		if(BID == 10)
			return new Rect(pos.x + 4 - (scale * IMG.width / 2), pos.y + 4 - (scale * IMG.height / 2), scale * IMG.width - 8, scale * IMG.height - 8);
		return new Rect(pos.x - scale * IMG.width / 2, pos.y - scale * IMG.height / 2, scale * IMG.width, scale * IMG.height);
		
    }

    /// <summary>
    /// The screen is centered on the origin. The left and bottom tests use the sprite's far edge,
    /// while the right and top tests use the center, each with a 100-unit margin.
    /// </summary>
    public bool OOB()
    {
        return pos.x + IMG.width / 2 < -Game1.WIDTH / 2 - 100
               || pos.x - 100 > Game1.WIDTH / 2
               || pos.y + IMG.height / 2 < -Game1.HEIGHT / 2 - 100
               || pos.y - 100 > Game1.HEIGHT / 2;
    }

    public virtual void Update(float dtime)
    {
        if (done)
            return;

        // Velocity is in units per 60 fps frame. At speed 18 with dtime = 1/30, the bullet moves
        // 36 units.
        pos += (velocity * dtime * 60);
        IMG.Update(dtime);

		// A deflected bullet only spins at 900 degrees per second and finishes once it is out of
		// bounds. Its timer and id logic no longer run.
		if(deflected) {
			IMG.rotation = (IMG.rotation + 900 * dtime) % 360;
			done = OOB();
			return;
		}

		// The pebble spins at 600 degrees per second and leaves an effect each time its rotation
		// wraps past 360 or Game1.Passed reports a crossing of 60, 120, 180, 240 or 300.
		if(BID == 32) {
			IMG.rotation += 600 * dtime;
			bool OVERFLOW = false;
			if(IMG.rotation > 360) {
				IMG.rotation -= 360;
				OVERFLOW = true;
			}
			if(OVERFLOW || 
		 		Game1.Passed(dtime * 600, IMG.rotation, 60, true) ||
					Game1.Passed(dtime * 600, IMG.rotation, 120, true) ||
					Game1.Passed(dtime * 600, IMG.rotation, 180, true) ||
					Game1.Passed(dtime * 600, IMG.rotation, 240, true) ||
					Game1.Passed(dtime * 600, IMG.rotation, 300, true))
				wavestage.AddImage(new ImageEffect(game, 27, pos, Vector2.zero, 1));
		}

		if(BID == 13) {
			if(IMG.AnimationFinished && IMG.CurrentPose == 0) {
				IMG.SetPose(1);
				IMG.SetMode(AniManager.MODE.LOOP);
			}
			if(timer < 0.25f)
				IMG.alpha = timer / 0.25f;
		}
		
		if(BID == 16 || BID == 17) {
			ticker -= dtime;
			if(ticker <= 0) {
				ticker = 0.085f;
				wavestage.AddImage(new ImageEffect(game, BID - 1, pos, Vector2.zero, 1));
			}
		}

		// A bullet with a running timer ends only by timeout, not by leaving the screen. Strikes
		// marks id 6 done on a hit, and Update returns early once done, so ResetSnot runs only
		// when the shot expires or leaves without hitting.
		if(timer > 0f) {
			timer = Mathf.Max(0, timer - dtime);
			if(timer <= 0f) {
				done = true;
				if(BID == 6)
					game.achievements.ResetSnot();
			}
		}
		else
			if (OOB()) {
				done = true;
				if(BID == 6)
					game.achievements.ResetSnot();
			}
		// Cannon gravity: subtracting 0.3 per 60 fps frame produces the arc.
		if(BID == 5 || BID == 20) {
			velocity.y -= 0.3f * dtime * 60;
			if(falling)
				IMG.isVisible = !IMG.isVisible;
		}
		else if(BID == 7)
			dmg = Mathf.Max(dmg - 4 * dtime, 0.25f);
		else if(BID == 11) {
			if(velocity.y != 0) {
				if(velocity.y != 0)
					velocity.y -= 2.7f * velocity.y * dtime;
				velocity.x -= 0.9f * dtime;
				if(Math.Abs(velocity.y) < 0.25f)
					velocity.y = 0;
			}
			if(ticker > 0)
				ticker -= dtime;
			else {
				ticker = 0.085f;
				wavestage.AddImage(new ImageEffect(game, 8, pos, new Vector2(velocity.x / 4, -1), 1));
			}
		}
		
		DrawLogic();
    }

	/// <summary>
	/// Tints the bullet black while the background flashes and white otherwise.
	/// </summary>
	void DrawLogic() {

		if(game.bg.Flashing)
			IMG.color = Color.black;
		else
			IMG.color = Color.white;
		
	}

}
