/*
 * Runs one combat round as a game state, driven by the clock timeelapsed, which starts negative.
 * The constructor builds stacked display containers, tunes the spawn interval and lays out the
 * round-number banner. Update plays the intro while the clock is negative and calls SetupWave as
 * it crosses zero. Until timecompleted, UpdateMain spawns waves through GenerateWave and resolves
 * ship, player and bullet collisions; after that, Outro clears the field and switches to the shop.
 * Bullets, images, confetti and smoke each sit in a list and in a container, and are added to and
 * removed from both together. Confetti is pooled: Update tops up the bin each frame and
 * AddConfetti draws from it.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class Wave : GameState {
	protected Game1 game;

	/// <summary>
	/// Round clock in seconds; negative during the intro, zero when play starts.
	/// </summary>
	protected float timeelapsed;
	/// <summary>
	/// Clock time at which play ends; CheckDeath moves it to two seconds after the last life is
	/// lost.
	/// </summary>
	protected float timecompleted;
	/// <summary>
	/// Seconds between spawned waves, fixed in the constructor.
	/// </summary>
	protected float waveinterval;
	/// <summary>
	/// Countdown to the next spawn in UpdateMain; starting at 1 delays the first wave by one second
	/// of play.
	/// </summary>
	protected float waveticker;

	protected float deathtimer;


	/// <summary>
	/// Cap on pooled plus active confetti; GenerateConfetti stops adding once the total reaches it.
	/// </summary>
	private static int CONFETTIMAX = 255;

	/// <summary>
	/// Sum of the banner images' spacings, used to centre the bonus text and to set how far the
	/// images travel.
	/// </summary>
	protected float waveimgwidth;
	/// <summary>
	/// Cooldown after a pause; while it is above zero, the pause key is ignored.
	/// </summary>
	protected float pauseticker;
	/// <summary>
	/// Round number; the constructor treats -1 and -2 as setup-only values.
	/// </summary>
	protected int RID;

	/// <summary>
	/// The last two generated wave types, used by GenerateWave to avoid repeats.
	/// </summary>
	protected int prevwave1 = 0;
	protected int prevwave2 = 0;

	//the order of adding is important, as each is drawn over the one before

	//back of the container is far from camera
	protected FContainer fcuiback, fcimages, fcimagesfront, fcenemies, fcplayers, fcbullets, fcoverlay, fcui, fcscore;

	/// <summary>
	/// Banner images sliding across the overlay; Update removes each one when it reports Done.
	/// </summary>
	protected List<WaveImage> waveimg;

	public List<Ship> ships;
	public List<Player> players;
	/// <summary>
	/// tmpbullets holds bullets queued by AddBulletQueue until UpdateMain or HandleBullets moves
	/// them into bullets.
	/// </summary>
	protected List<Bullet> bullets, tmpbullets;

	/// <summary>
	/// confetti is active pieces; confettibin is idle pooled pieces waiting for AddConfetti.
	/// </summary>
	public List<ImageEffect> images, confetti, confettibin;
	protected AniManager scorearm;

	protected FLabel scoretext;
	protected TextBox bonustext;

	/// <summary>
	/// died is set by CheckDeath and sends the round to game over; done stops Update entirely.
	/// </summary>
	protected bool died, done, waveclear;

	public override Game1.StateType Type { get { return Game1.StateType.WAVE; } }

	public override bool Done { get { return done; } }

	protected bool disableoverlay;
	protected bool musicpaused;

	protected FSprite darkness, eyewear, inkytron;

	/// <summary>
	/// The base round has no boss, so this returns null.
	/// </summary>
	public virtual Ship GetBoss {get{return null;}}

	protected List<Smoke> smoke;
	/// <summary>
	/// Floating "+N" labels made by AddPoints and faded by UpdateScoreEffects.
	/// </summary>
	protected List<FLabel> scoregain = new List<FLabel>();

	public Wave(Game1 g, int rid) {
		// With -2 nothing is set up, not even game. With -1, containers, players and lists exist,
		// but timing, banner and score UI are skipped.
		if (rid == -2)
			return;

		game = g;
		RID = rid;

		// Clears the tally that DestroyBullets adds to for each popped bullet.
		game.achievements.ResetBulletPoof();

		// Players come from game data and carry over between rounds; each is moved onto this stage
		// and hidden here.
		players = game.data.players;

		//adding backwards, because last one added is drawn on top
		fcuiback = new FContainer();
		fcimages = new FContainer();
		fcenemies = new FContainer();
		fcplayers = new FContainer();
		fcbullets = new FContainer();
		fcimagesfront = new FContainer();
		fcoverlay = new FContainer();
		fcui = new FContainer();
		fcscore = new FContainer();

		foreach (Player pl in players) {
			pl.SetStage(this);
			pl.ResetPosition();
			fcplayers.AddChild(pl);
			pl.isVisible = false;
		}
		// Added back to front, so later containers draw over earlier ones; fcscore is attached
		// further down, or not at all in boss rush.
		AddChild(fcuiback);
		AddChild(fcimages);
		AddChild(fcenemies);
		AddChild(fcplayers);
		AddChild(fcbullets);
		AddChild(fcimagesfront);
		AddChild(fcoverlay);
		AddChild(fcui);

		// Full-screen black sheet whose alpha SetInkLevel sets to the highest player ink level.
		inkytron = new FSprite("effects-white");
		inkytron.color = Color.black;
		inkytron.alpha = 0;
		inkytron.width = Game1.WIDTH;
		inkytron.height = Game1.HEIGHT;
		fcoverlay.AddChild(inkytron);

		disableoverlay = false;
		musicpaused = false;

		ships = new List<Ship>();
		bullets = new List<Bullet>();
		tmpbullets = new List<Bullet>();
		images = new List<ImageEffect>();
		confetti = new List<ImageEffect>();
		confettibin = new List<ImageEffect>();
		waveimg = new List<WaveImage>();
		smoke = new List<Smoke>();

		if (rid == -1)
			return;

		waveimgwidth = 0;
		ConfigureWaveImages(game.data.VictoryLap);

		// Update does nothing but images while the clock is below -2.5, so round 1 shows its
		// banner at once and later rounds wait 0.75 s.
		timeelapsed = RID == 1 ? -2.5f : -3.25f;
		// Play lasts 9.6 s, or 14.4 s with AWKWARD.
		timecompleted = 9.6f;
		if (game.data.AnyPlayer(Upgrade.UP.AWKWARD))
			timecompleted *= 1.5f;
		// Picks the base interval; the highest-priority upgrade wins, MOREFOES2 before MOREFOES1
		// before LESSFOES.
		if (game.data.AnyPlayer(Upgrade.UP.MOREFOES2))
			waveinterval = 1.25f;
		else if (game.data.AnyPlayer(Upgrade.UP.MOREFOES1))
			waveinterval = 1.5f;
		else if (game.data.AnyPlayer(Upgrade.UP.LESSFOES))
			waveinterval = 3.5f;
		else
			waveinterval = 2;
		// Hats nudge the interval: MICKEY takes 0.25 s off, otherwise FEDORA adds 1 s.
		if (players.Any(pc => pc.HasHat(Hat.Hattr.MICKEY)))
			waveinterval -= 0.25f;
		else if (players.Any(pc => pc.HasHat(Hat.Hattr.FEDORA)))
			waveinterval += 1;

		// toboss grows as NextBoss falls and is 0 when NextBoss is -1; it shrinks the per-step
		// interval cut below.
		int toboss;
		if (game.data.NextBoss == -1) {
			toboss = 0;
		} else {
			toboss = 6 - game.data.NextBoss;
		}
		// Integer division gives one cut per full 15 rounds up to round 60; the step is 0.025 on
		// easy, else 0.05 - 0.005 * toboss. Example: RID 47, NextBoss 4 gives toboss 2, step 0.04,
		// 47 / 15 = 3, so the interval drops by 0.12.
		waveinterval -= Mathf.Min(60, RID) / 15 * (game.data.Easy ? 0.025f : 0.05f - 0.005f * toboss);
		// Past round 60 a further cut comes every 8 rounds; RID 77 adds 17 / 8 = 2 steps.
		if (RID > 60)
			waveinterval -= (RID - 60) / 8 * (game.data.Easy ? 0.025f : 0.05f - 0.005f * toboss);

		// Floors the interval: BOUNCY pins it at 2; otherwise the minimum is 0.5, raised by 0.1
		// per toboss step, e.g. NextBoss 4 gives 0.7.
		if (game.data.AnyPlayer(Upgrade.UP.BOUNCY))
			waveinterval = 2;
		else if (game.data.NextBoss == -1)
			waveinterval = Mathf.Max(0.5f, waveinterval);
		else
			waveinterval = Mathf.Max(0.50f + 0.10f * (6 - game.data.NextBoss), waveinterval);
		
		// Applied after the floor, so extra players can push it lower: two players multiply by
		// 0.82, four by 0.46.
		if (game.data.PlayerCount > 1)
			waveinterval *= 1 - ((game.data.PlayerCount - 1) * 0.18f);

		waveticker = 1;

		// Score arm sits centred at the top; fcscore starts shifted right by its width and Update
		// slides it to 0 during the intro.
		scorearm = new AniManager("ui-scorearm", 2);
		scorearm.AddBasicPose(2, 0.18f);
		scorearm.x = (Game1.WIDTH - scorearm.width) / 2;
		scorearm.y = -Game1.HEIGHT / 2 + scorearm.height / 2;
		scorearm.SetMode(AniManager.MODE.ONCE);

		fcscore.x = scorearm.width;
		if (!game.data.IsBossRush)
			fcuiback.AddChild(fcscore);
		fcscore.AddChild(scorearm);

		scoretext = new FLabel("font", game.data.Score.ToString());
		scoretext.x = scorearm.x + 16;
		scoretext.y = -Game1.HEIGHT / 2 + 18;
		fcscore.AddChild(scoretext);

		// The CAMERA upgrade turns the whole stage upside down.
		if (players.Any(pc => pc.GetUpgrade(Upgrade.UP.CAMERA)))
			rotation = 180;

		// Dimming overlay; UpdateEffects decides its visibility and Update sets its alpha while
		// the background is cursed.
		darkness = new FSprite("effects-white");
		darkness.color = Color.black * 0.75f;
		darkness.width = Game1.WIDTH;
		darkness.height = Game1.HEIGHT;

		UpdateEffects();

		// BOUNCY adds one image behind enemies and one in front, and moves the score into fcui so
		// it draws above the front images.
		if (players.Any(pc => pc.GetUpgrade(Upgrade.UP.BOUNCY))) {
			images.Add(new ImageEffect(game, 13, new Vector2(0, Game1.HEIGHT), Vector2.zero, 1));
			fcimages.AddChild(images[images.Count - 1]);
			images.Add(new ImageEffect(game, 14, new Vector2(0, Game1.HEIGHT), Vector2.zero, 1));
			fcimagesfront.AddChild(images[images.Count - 1]);

			fcscore.RemoveFromContainer();
			fcui.AddChild(fcscore);
		}
		// Chooses the confetti image for this round; GenerateConfetti colours type 6 white and the
		// others at random.
		if (game.data.players.Any(pc => pc.HasHat(Hat.Hattr.WIZARD)))
			fettiID = 2;
		else if (game.data.players.Any(pc => pc.HasHat(Hat.Hattr.DORAG)))
			fettiID = 6;
		else
			fettiID = 1;
	}

	/// <summary>
	/// Empties the display containers but not the ships, bullets or image lists; fcuiback and
	/// fcoverlay are left as they are.
	/// </summary>
	public void ClearAllContainers() {
		fcimages.RemoveAllChildren();
		fcenemies.RemoveAllChildren();
		fcplayers.RemoveAllChildren();
		fcbullets.RemoveAllChildren();
		fcimagesfront.RemoveAllChildren();
		fcscore.isVisible = false;
		fcui.RemoveAllChildren();
	}

	/// <summary>
	/// Builds the banner from either the letter images or one victory image, followed by the digits
	/// of the victory lap or round number, capped at 999.
	/// </summary>
	protected virtual void ConfigureWaveImages(int vlap) {
		if (vlap < 1) {
			waveimg.Add(new WaveImage("ui-waveletters0", 90, 0.3f, 12, 0.3f));
			waveimg.Add(new WaveImage("ui-waveletters1", 68, 0.25f, 12, 0.3f));
			waveimg.Add(new WaveImage("ui-waveletters2", 64, 0.2f, 12, 0.3f));
			waveimg.Add(new WaveImage("ui-waveletters3", 72, 0.15f, 12, 0.3f));
		} else {
			waveimg.Add(new WaveImage("ui-wavevictory", 398, 0.3f, 12, 0.3f));
		}
		int shownround;
		if (vlap > 0) {
			shownround = vlap;
		} else
			shownround = RID;
		shownround = Mathf.Min(shownround, 999);
		// Higher digits are added only when needed, so there are no leading zeros; a 1 gets
		// spacing 54, other digits 96. Round 12 gives 294 for the letters plus 54 and 96, so 444
		// in all.
		if (shownround > 99)
			waveimg.Add(new WaveImage("ui-wavenum" + shownround % 1000 / 100,
				shownround % 1000 / 100 == 1 ? 54 : 96, 0.3f - waveimg.Count * 0.05f, 12, 0.3f));
		if (shownround > 9)
			waveimg.Add(new WaveImage("ui-wavenum" + shownround % 100 / 10,
				shownround % 100 / 10 == 1 ? 54 : 96, 0.3f - waveimg.Count * 0.05f, 12, 0.3f));
		waveimg.Add(new WaveImage("ui-wavenum" + shownround % 10,
			shownround % 10 == 1 ? 54 : 96, 0.3f - waveimg.Count * 0.05f, 12, 0.3f));
		//put images in place
		//first offset by half of the full width
		float curpos = Game1.WIDTH / 2 + 16;
		//for each bit, add half the images width (and the half from the previous image
		foreach (WaveImage wi in waveimg) {
			curpos += wi.Spacing / 2;
			wi.x = curpos;
			curpos += wi.Spacing / 2;
			//all the spacings added together will provide the full width
			waveimgwidth += wi.Spacing;
		}
		//configure the helper image
		bonustext = new TextBox('c', (Game1.WIDTH + waveimgwidth) / 2, -140, 400, 80, game.data.waveupgrade, "font");

		// Every image gets the same distance: half the screen plus half the banner width.
		float traveldist = Game1.HWIDTH + waveimgwidth / 2;
		foreach (WaveImage wi in waveimg) {
			wi.ToTravel = traveldist;
			fcoverlay.AddChild(wi);
		}
		fcoverlay.AddChild(bonustext);
	}

	/// <summary>
	/// Registers a bullet on this stage and draws it in fcbullets, above enemies and players.
	/// </summary>
	public void AddBullet(Bullet b) {
		b.SetStage(this);
		bullets.Add(b);
		fcbullets.AddChild(b);
	}
	/// <summary>
	/// This overload places the bullet in fcimages, behind enemies and players.
	/// </summary>
	public void AddBullet(Bullet b, bool atback) {
		b.SetStage(this);
		bullets.Add(b);
		fcimages.AddChild(b);
	}

	public void AddShip(Ship s) {
		s.SetStage(this);
		fcenemies.AddChild(s);
		ships.Add(s);
	}

	/// <summary>
	/// Use this instead of AddBullet while the bullet list is being iterated; the bullet joins on
	/// the next merge.
	/// </summary>
	public void AddBulletQueue(Bullet b) {
		tmpbullets.Add(b);
	}

	/// <summary>
	/// Takes the largest InkLevel among players, or 0 if there are none.
	/// </summary>
	public void SetInkLevel() {
		inkytron.alpha = 0;
		foreach (Player p in players) {
			if (inkytron.alpha < p.InkLevel)
				inkytron.alpha = p.InkLevel;
		}
	}

	/// <summary>
	/// Merges queued bullets, updates all of them, drops finished ones, then tests collisions. The
	/// loops run backwards so RemoveAt keeps later indices valid.
	/// </summary>
	public void HandleBullets(float dtime) {
		for (int i = tmpbullets.Count - 1; i >= 0; i--) {
			bullets.Add(tmpbullets[i]);
			fcbullets.AddChild(bullets[bullets.Count - 1]);
			tmpbullets.RemoveAt(i);
		}
		for (int i = bullets.Count - 1; i >= 0; i--) {
			bullets[i].Update(dtime);
			if (bullets[i].IsDone()) {
				bullets[i].RemoveFromContainer();
				bullets.RemoveAt(i);
			}
		}
		BulletCollisions();
	}

	/// <summary>
	/// Player bullets are tested against every ship only while CanHit; all others are tested
	/// against every player. Collision handlers must not add to bullets directly, since a List
	/// foreach throws when the list changes.
	/// </summary>
	public virtual void BulletCollisions() {
		foreach (Bullet b in bullets) {
			if (b.PlayerBullet) {
				foreach (Ship s in ships) {
					if (b.CanHit)
						s.Collision(b);
				}
			} else {
				foreach (Player pc in players) {
					pc.Collision(b);
				}
			}
		}
	}

	//handles the bullet popping of the masks
	public void DestroyBullets(Rect hb) {
		// Only marks bullets done; HandleBullets removes them next pass. Invincible and player
		// bullets are spared, and each popped bullet is tallied.
		for (int i = bullets.Count - 1; i >= 0; i--) {
			if (!bullets[i].Invincible && !bullets[i].PlayerBullet && hb.CheckIntersect(bullets[i].gHitbox())) {
				bullets[i].done = true;
				game.achievements.TallyBulletPoof();
			}
		}
	}

	/// <summary>
	/// Every enemy bullet touching the rect is deflected away from the rect's centre; tally is
	/// passed through to Deflect.
	/// </summary>
	public void DeflectBullets(Rect hb, bool tally) {
		Vector2 deflectpos = hb.center;
		for (int i = bullets.Count - 1; i >= 0; i--) {
			if (!bullets[i].PlayerBullet && hb.CheckIntersect(bullets[i].gHitbox()))
				bullets[i].Deflect(deflectpos, tally);
		}
	}

	public void UpdateImages(float dtime) {
		for (int i = images.Count - 1; i >= 0; i--) {
			//update the images
			images[i].Update(dtime);
			//and remove them if they're done
			if (images[i].IsDone()) {
				images[i].RemoveFromContainer();
				images.RemoveAt(i);
			}
		}

		// Finished confetti goes back to the bin instead of being discarded, so the pool is
		// reused.
		for (int i = confetti.Count - 1; i >= 0; i--) {
			//update the images
			confetti[i].Update(dtime);
			//and remove them if they're done
			if (confetti[i].IsDone()) {
				confetti[i].RemoveFromContainer();
				ImageEffect fe = confetti[i];
				confetti.RemoveAt(i);
				confettibin.Add(fe);
			}
		}

		for (int i = smoke.Count - 1; i >= 0; i--) {
			//update the images
			smoke[i].Update(dtime);
			//and remove them if they're done
			if (smoke[i].IsDone) {
				smoke[i].RemoveFromContainer();
				smoke.RemoveAt(i);
			}
		}
	}

	public void AddImage(ImageEffect img, bool infront = false) {
		images.Add(img);
		if (infront)
			fcimagesfront.AddChild(img);
		else
			fcimages.AddChild(img);
	}

	/// <summary>
	/// Confetti image type; 0 when the constructor stopped early, which GenerateConfetti turns into
	/// 1.
	/// </summary>
	int fettiID;

	/// <summary>
	/// Runs once per Update, so the pool grows by one piece per frame until pool plus active
	/// reaches CONFETTIMAX.
	/// </summary>
	protected void GenerateConfetti() {
		if (fettiID == 0)
			fettiID = 1;
		if (confettibin.Count + confetti.Count >= CONFETTIMAX)
			return;
		confettibin.Add(new ImageEffect(game, fettiID, Vector2.zero, Vector2.zero, 0.6f));
		if (fettiID == 6)
			confettibin[confettibin.Count - 1].SetColor(Color.white);
		else
			confettibin[confettibin.Count - 1].SetColor(
				Wave.ConfettiColor(game.rand.Next(10))
			);
	}

	/// <summary>
	/// Maps v to a colour. The spooky theme cycles five colours by v % 5, and a negative v there
	/// falls to black; otherwise 0 to 9 each have a colour and anything else is red.
	/// </summary>
	public static Color ConfettiColor(int v) {
		if (Game1.Spooky) {
			switch (v % 5) {
				case 0:
					return Color.black;
				case 1:
					return new Color(1f, 0.6f, 0.1f);
				case 2:
					return new Color(0.75f, 0, 1);
				case 3:
					return Color.green;
				case 4:
					return Color.white;
				default:
					return Color.black;
			}
		}

		switch (v) {
			case 0:
				return Color.white;
			case 1:
				return Color.yellow;
			case 2:
				return new Color(1, 106 / 255f, 0);
			case 3:
				return Color.green;
			case 4:
				return Color.blue;
			case 5:
				return Color.cyan;
			case 6:
				return new Color(0.75f, 0, 1);
			case 7:
				return new Color(1, 0.5f, 0.87f);
			case 8:
				return new Color(0, 0.6f, 0.1f);
			case 9:
				return new Color(1f, 0f, 0.5f);
			default:
				return Color.red;
		}
	}

	public void AddConfetti(Vector2 pos, Vector2 vel, float fric) {
		AddConfetti(pos, vel, fric, 0);
	}

	/// <summary>
	/// Does nothing when the bin is empty, so visible confetti is limited to what has been pooled
	/// so far.
	/// </summary>
	public void AddConfetti(Vector2 pos, Vector2 vel, float fric, float life) {
		if (confettibin.Count == 0)
			return;
		ImageEffect fe = confettibin[0];
		confettibin.RemoveAt(0);
		fe.Position = pos;
		fe.Velocity = vel;
		fe.SetFriction(fric);
		fe.SetLife(life);
		confetti.Add(fe);
		fcimages.AddChild(fe);
	}

	public void AddSmoke(Smoke sm) {
		smoke.Add(sm);
		fcimages.AddChild(sm);
	}

	/// <summary>
	/// No points in boss rush, with no players, or for a negative pid.
	/// </summary>
	public void AddPoints(int val, int pid) {
		if (game.data.IsBossRush || game.data.PlayerCount == 0 || pid < 0)
			return;

		// Integer division: on easy, 10 points become 2.
		if (game.data.Easy)
			val /= 4;
		else if (game.data.Heartless)
			val = Game1.RoundFloat(val * 1.5f);

		Player pl;
		try {
			// First throws when no player has this pid; that is caught, logged and the points are
			// dropped.
			pl = players.First(pc => pc.PID == pid);
		} catch (System.Exception) {
			Debug.LogError("No player matching PID [" + pid + "] when adding points!");
			return;
		}
		// ROBIN uses integer maths, so 100 becomes 66; CROWN gives 1.5 times.
		if (pl.HasHat(Hat.Hattr.ROBIN))
			val = val * 2 / 3;
		else if (pl.HasHat(Hat.Hattr.CROWN))
			val = Game1.RoundFloat(val * 1.5f);

		// The extra-life step depends on the score before this gain: 2500 below 10000, 5000 below
		// 50000, then 10000.
		int loopScore;
		if (game.data.Score >= 50000) {
			loopScore = 10000;
		} else if (game.data.Score >= 10000) {
			loopScore = 5000;
		} else
			loopScore = 2500;

		// A drop in the remainder means a multiple was crossed. Example: 4900 + 200 with step 2500
		// gives 5100 % 2500 = 100 < 2400, so every player gets a life.
		if (!game.data.Heartless && (game.data.Score + val) % loopScore < (game.data.Score) % loopScore) {
			foreach (Player p in players) {
				p.ExtraLife();
			}
		}

		game.data.Score += val;

		// Fires only on the gain that crosses above 9000.
		if (game.data.Score > 9000 && game.data.Score - val <= 9000) {
			game.SetAchievement(16);
		}

		//in a horrible situation where a player gets points lost by someone else
		//to count down to under 0
		if (val > 0) {
			pl.Score += val;
			scoretext.text = game.data.Score.ToString();
			if (scorearm != null)
				scorearm.SetPose(0);
			FLabel nlab = new FLabel("font", "+" + val);
			nlab.x = scoretext.x;
			nlab.y = scoretext.y + 20;
			if (game.data.PlayerCount > 1)
				nlab.color = pl.CostumeColor;
			fcscore.AddChild(nlab);
			scoregain.Add(nlab);
		}
	}

	/// <summary>
	/// Each label's y grows by 30 a second; once it is more than 40 from scoretext its alpha falls
	/// 2 a second, and it is removed at 0. Starting 20 away, fading begins after about 0.67 s and
	/// lasts 0.5 s.
	/// </summary>
	protected void UpdateScoreEffects(float dtime) {
		for (int i = scoregain.Count - 1; i >= 0; i--) {
			scoregain[i].y += 30 * dtime;
			if (scoregain[i].y - scoretext.y > 40) {
				float nalf = scoregain[i].alpha - 2 * dtime;
				scoregain[i].alpha = Mathf.Max(0, nalf);
				if (scoregain[i].alpha == 0) {
					scoregain[i].RemoveFromContainer();
					scoregain.RemoveAt(i);
				}
			}
		}
	}

	/// <summary>
	/// Any player with lives left keeps the round going; otherwise the round ends two seconds later
	/// and Update sends it to game over.
	/// </summary>
	public virtual void CheckDeath() {
		//make sure no player is still alive, and zero lives
		if (players.Any(pc => pc.Lives > 0))
			return;

		died = true;
		timecompleted = timeelapsed + 2;
		game.sfx.StopBGM();
	}

	public void ClearBullets(bool KeepPlayerBullets) {
		for (int i = bullets.Count - 1; i >= 0; i--) {
			if (KeepPlayerBullets && bullets[i].PlayerBullet)
				continue;
			bullets[i].RemoveFromContainer();
			bullets.RemoveAt(i);
		}
		// Queued bullets are discarded too, so none appear after the clear.
		for (int i = tmpbullets.Count - 1; i >= 0; i--) {
			tmpbullets[i].RemoveFromContainer();
			tmpbullets.RemoveAt(i);
		}
		tmpbullets.Clear();
	}

	/// <summary>
	/// Spawns one group of ships. The type is picked by mode and level, then the count grows with
	/// lbonus and Heartless, and ships are staggered by type-specific delays.
	/// </summary>
	public void GenerateWave(int level, int ypos, bool allowall) {
		int ecount = 1;
		int lbonus;
		int wmax = 7;

		// lbonus is 1 with BOUNCY. Past level 24, unless NextBoss is 1 or 2, it is RoundFloat of
		// 0.9 * sqrt(level - 24); level 40 gives 3.6 before rounding.
		if (players.Any(pc => pc.GetUpgrade(Upgrade.UP.BOUNCY)))
			lbonus = 1;
		else if (level > 24 && (game.data.NextBoss == -1 || game.data.NextBoss > 2))
			lbonus = Game1.RoundFloat(Mathf.Sqrt(level - 24) * 0.9f);
		else
			lbonus = 0;

		int wtype;
		// BUTTS forces type 1, and this branch and trial mode leave the repeat history untouched.
		if (game.data.AnyPlayer(Upgrade.UP.BUTTS)) {
			wtype = 1;
		} else if (allowall) {
			// Any of the 7 types except the previous one.
			do {
				wtype = game.rand.Next(wmax) + 1;
			} while (wtype == prevwave1);
			prevwave2 = prevwave1;
			prevwave1 = wtype;
		} else if (game.data.IsTrialMode) {
			// Next(1, 4) gives 1 to 3, and 2 is swapped for 4, so trial mode only uses types 1, 3
			// and 4.
			wtype = game.rand.Next(1, 4);
			if (wtype == 2)
				wtype = 4;
		} else {
			int maxtype;
			// Only types 1..maxtype can appear; e.g. level 12 allows 1 to 4.
			if (level < 7) {
				maxtype = 2;
			} else if (level < 10) {
				maxtype = 3;
			} else if (level < 15) {
				maxtype = 4;
			} else if (level < 20) {
				maxtype = 5;
			} else if (level < 25) {
				maxtype = 6;
			} else
				maxtype = wmax;
			//small chance to generate a shark wave early
			if (level < 15 && game.rand.NextDouble() <= 0.05) {
				wtype = game.rand.Next(maxtype, wmax + 1);
				lbonus = 0;
			} else {
				//do not generate the same wave twice in a row
				do {
					//always generate a different wave when available
					do {
						wtype = game.rand.Next(maxtype) + 1;
					} while (wtype == prevwave1 && maxtype >= wmax - 1);
					//do not stuff up if waveinterval gets reduced heavily
				} while (wtype == prevwave1 && wtype == prevwave2 && wtype < wmax - 1);
			}
			// Runs for both branches, so the early shark pick also counts as history.
			prevwave2 = prevwave1;
			prevwave1 = wtype;
		}
		//figure out what one to generate
		switch (wtype) {
			case 1:
				// Each ship in a type 1 group moves in one of two directions; near the top or
				// bottom edge the row is pulled 90 units in and the direction forced.
				int dir = game.rand.Next(2);//direction
				if (ypos < 90 - Game1.HHEIGHT) {
					ypos = 90 - Game1.HHEIGHT;
					dir = 1;
				} else if (ypos > Game1.HHEIGHT - 90) {
					ypos = Game1.HHEIGHT - 90;
					dir = 0;
				}
				ecount = 3 + lbonus;
				if (game.data.Heartless)
					ecount++;
				float dmod;
				// From round 5, dmod is random between 0.15 and 0.30; it uses RID, not level.
				if (RID >= 5) {
					dmod = (float)(game.rand.NextDouble() * 0.15f + 0.15f);
				} else
					dmod = 0.2f;
				for (int i = 0; i < ecount; i++) {
					ships.Add(new Enemy1(game, dir, dmod));
					ships[ships.Count - 1].SetYPosition(ypos);
					ships[ships.Count - 1].SetDelay(0.25f * i);
					ships[ships.Count - 1].SetStage(this);
					ships[ships.Count - 1].SetLevel(level);
					fcenemies.AddChild(ships[ships.Count - 1]);
				}
				break;
			case 3:
				ecount = 1 + lbonus;
				if (game.data.Heartless)
					ecount++;
				for (int i = 0; i < ecount; i++) {
					ships.Add(new Enemy2(game));
					ships[ships.Count - 1].SetYPosition(ypos);
					ships[ships.Count - 1].SetDelay(0.667f * i);
					ships[ships.Count - 1].SetStage(this);
					ships[ships.Count - 1].SetLevel(level);
					fcenemies.AddChild(ships[ships.Count - 1]);
				}
				break;
			case 2:
				ecount = 1 + lbonus;
				if (game.data.Heartless)
					ecount++;
				for (int i = 0; i < ecount; i++) {
					// One in three iterations spawns a single ship at ypos. Otherwise ypos is
					// clamped to 104..256 from the top and a pair is placed 72 above and below it.
					// The clamp also carries into later iterations.
					int edir = game.rand.Next(3);
					if (edir == 1) {
						float eoff = (float)game.rand.NextDouble() * 0.75f;
						ships.Add(new Enemy3(game, 0, eoff));
						ships[ships.Count - 1].SetYPosition(ypos);
						ships[ships.Count - 1].SetDelay(0.8f * i);
						ships[ships.Count - 1].SetStage(this);
						ships[ships.Count - 1].SetLevel(level);
						fcenemies.AddChild(ships[ships.Count - 1]);
					} else {
						if (ypos < (104 - Game1.HEIGHT / 2))
							ypos = 104 - Game1.HEIGHT / 2;
						else if (ypos > (256 - Game1.HEIGHT / 2))
							ypos = 256 - Game1.HEIGHT / 2;
						float eoff = (float)game.rand.NextDouble() * 0.75f;
						ships.Add(new Enemy3(game, -1, eoff));
						ships[ships.Count - 1].SetYPosition(ypos - 72);
						ships[ships.Count - 1].SetDelay(0.8f * i);
						ships[ships.Count - 1].SetStage(this);
						ships[ships.Count - 1].SetLevel(level);
						fcenemies.AddChild(ships[ships.Count - 1]);
						ships.Add(new Enemy3(game, 1, eoff));
						ships[ships.Count - 1].SetYPosition(ypos + 72);
						ships[ships.Count - 1].SetDelay(0.8f * i);
						ships[ships.Count - 1].SetStage(this);
						ships[ships.Count - 1].SetLevel(level);
						fcenemies.AddChild(ships[ships.Count - 1]);
					}
				}
				break;
			case 4:
				ecount = 2 + lbonus;
				if (game.data.Heartless)
					ecount++;
				// One direction is shared by the whole group: x in (-2, -1], y in [2, 3), with y
				// flipped half the time.
				Vector2 edir2 = new Vector2((float)-game.rand.NextDouble() - 1, (float)game.rand.NextDouble() + 2);
				if (game.rand.Next(2) == 1)
					edir2.y *= -1;
				for (int i = 0; i < ecount; i++) {
					ships.Add(new Enemy4(game, edir2));
					ships[ships.Count - 1].SetYPosition(ypos);
					ships[ships.Count - 1].SetDelay(0.75f * i);
					ships[ships.Count - 1].SetStage(this);
					ships[ships.Count - 1].SetLevel(level);
					fcenemies.AddChild(ships[ships.Count - 1]);
				}
				break;
			case 7:
				// Integer half bonus, so lbonus 3 adds only 1; each ship gets its own value of
				// 10/60 to 39/60 and ships are spaced one second apart.
				ecount = 1 + lbonus / 2;
				if (game.data.Heartless)
					ecount++;
				for (int i = 0; i < ecount; i++) {
					ships.Add(new Enemy5(game, game.rand.Next(10, 40) / 60f));
					ships[ships.Count - 1].SetYPosition(ypos);
					ships[ships.Count - 1].SetDelay(i);
					ships[ships.Count - 1].SetStage(this);
					ships[ships.Count - 1].SetLevel(level);
					fcenemies.AddChild(ships[ships.Count - 1]);
				}
				break;
			case 6:
				ecount = 2 + lbonus;
				if (game.data.Heartless)
					ecount++;
				// The row is capped at 0, and the ships then start 130 below it.
				if (ypos > 0)
					ypos = 0;
				for (int i = 0; i < ecount; i++) {
					ships.Add(new Enemy6(game));
					ships[ships.Count - 1].SetYPosition(ypos - 130);
					ships[ships.Count - 1].SetDelay(1.83f * i);
					ships[ships.Count - 1].SetStage(this);
					ships[ships.Count - 1].SetLevel(level);
					fcenemies.AddChild(ships[ships.Count - 1]);
				}
				break;
			case 5:
				ecount = 2 + lbonus;
				if (game.data.Heartless)
					ecount++;
				// This type never gets SetYPosition, so ypos is ignored.
				for (int i = 0; i < ecount; i++) {
					ships.Add(new Enemy7(game));
					ships[ships.Count - 1].SetDelay(0.67f * i);
					ships[ships.Count - 1].SetStage(this);
					ships[ships.Count - 1].SetLevel(level);
					fcenemies.AddChild(ships[ships.Count - 1]);
				}
				break;
			default:
				break;
		}
	}

	/// <summary>
	/// Chooses the round's music by priority: GUILE hat, shades at night (also an achievement),
	/// BUTTS, BOUNCY, party time, then a random song. The GROUCHO hat switches most of them to the
	/// warped version.
	/// </summary>
	protected virtual void SetupWave() {
		if (players.Any(pc => pc.HasHat(Hat.Hattr.GUILE))) {
			if (game.data.AnyPlayer(Upgrade.UP.DOUBLETIME))
				game.sfx.PlayBGM("guilethemedouble", false);
			else
				game.sfx.PlayBGM("guiletheme", false);
		} else if (players.Any(pc => pc.HasHat(Hat.Hattr.SHADES)) &&
						players.Any(pc => pc.Night)) {
			game.sfx.PlayBGM("Sunglassestheme", false);
			game.SetAchievement(21);
		} else if (game.data.AnyPlayer(Upgrade.UP.BUTTS)) {
			if (players.Any(pc => pc.HasHat(Hat.Hattr.GROUCHO)))
				game.sfx.PlayWarpedBGM("buttstheme", false);
			else
				game.sfx.PlayBGM("buttstheme", false);
		} else if (game.data.AnyPlayer(Upgrade.UP.BOUNCY)) {
			if (players.Any(pc => pc.HasHat(Hat.Hattr.GROUCHO)))
				game.sfx.PlayWarpedBGM("bouncytheme", false);
			else
				game.sfx.PlayBGM("bouncytheme", false);
		} else if (game.PartyTime) {
			if (game.data.AnyPlayer(Upgrade.UP.DOUBLETIME))
				game.sfx.PlayBGM("partytimedouble", false);
			else if (players.Any(pc => pc.HasHat(Hat.Hattr.GROUCHO)))
				game.sfx.PlayWarpedBGM("partytime", false);
			else
				game.sfx.PlayBGM("partytime", false);
		} else 
			game.sfx.PlayRandomSong(game.data.AnyPlayer(Upgrade.UP.DOUBLETIME), players.Any(pc => pc.HasHat(Hat.Hattr.GROUCHO)));
		if (game.data.AnyPlayer(Upgrade.UP.BOUNCY))
			game.achievements.Bouncing = 0;
		timeelapsed = 0.01f; //allow for overflow on the audio
	}

	//function needs to be passed player data so it will know when they're damaged
	public virtual void MaskExplode(Vector2 boompos, int pid) {
		// Enemy bullets are only marked done, and the next spawn is pushed back 1.25 s.
		AddImage(new ImageEffect(game, 20, Vector2.zero, Vector2.zero, 1), true);
		AddImage(new ImageEffect(game, 7, boompos, Vector2.zero, 1), true);
		foreach (Ship s in ships) {
			s.Damage(15, pid);
			// Ships still above 0 HP after the 15 damage are destroyed outright, so the blast
			// clears the field.
			if (s.HP > 0)
				s.Destroy();
		}
		for (int i = bullets.Count - 1; i >= 0; i--) {
			if (!bullets[i].PlayerBullet)
				bullets[i].done = true;
		}
		waveticker += 1.25f;
	}

	protected virtual void Outro(float dtime) {
		//destroy from the left

		if (ships.Count > 0) {
			// On the VITA build, each destroyed ship's confetti is cut to 0.5, or 0.35 with a
			// CLOWN hat or party time.
			if (Game1.Build == Game1.PLATFORM.VITA) {
				ships[0].CutConfetti(
					(players.Any(pc => pc.HasHat(Hat.Hattr.CLOWN)) || game.PartyTime) ? 0.35f : 0.5f
				);
			}
			ships[0].Destroy();
			ships[0].RemoveFromContainer();
			ships.RemoveAt(0);
		}
		scorearm.Update(dtime);
		foreach (Player pl in players) {
			pl.Outro(dtime);
		}
		// Ends when every living player's hitbox has fully left the right edge, or 5 s after play
		// ended in any case.
		if ((!died && players.All(pc => pc.x - pc.gHitbox().width > Game1.WIDTH / 2)) || timeelapsed - timecompleted > 5) {
			done = true;
			game.ChangeGameState(Game1.StateType.SHOP, true, false);
		}
		HandleBullets(dtime);
	}

	public void UpdateEffects() {
		// Re-adding moves darkness to the end of fcoverlay, so it draws over the ink sheet and
		// banner. It shows when cursed or with JASON, but never with BUTTS.
		darkness.RemoveFromContainer();
		fcoverlay.AddChild(darkness);
		darkness.isVisible = 
			!players.Any(pc => pc.GetUpgrade(Upgrade.UP.BUTTS)) && 
			(game.bg.Cursed || players.Any(pc => pc.HasHat(Hat.Hattr.JASON)));

		// The eyewear sprite is rebuilt on each call; EYEPATCH wins over SHADES, and with neither
		// the old sprite is removed.
		if (players.Any(pc => pc.HasHat(Hat.Hattr.EYEPATCH))) {
			if (eyewear != null)
				eyewear.RemoveFromContainer();
			eyewear = new FSprite("effects-eyepatch");
			eyewear.x = Game1.HWIDTH - eyewear.width / 2;
			eyewear.y = 0;
			fcoverlay.AddChild(eyewear);
		} else if (players.Any(pc => pc.HasHat(Hat.Hattr.SHADES))) {
			if (eyewear != null)
				eyewear.RemoveFromContainer();
			eyewear = new FSprite("effects-sunglasses");
			eyewear.x = 0;
			eyewear.y = 0;
			fcoverlay.AddChild(eyewear);
		} else if (eyewear != null)
			eyewear.RemoveFromContainer();
		SetInkLevel();
	}

	/// <summary>
	/// Skipped after death. Reads players[0], so it needs at least one player. The round 10 check
	/// passes only if no kills were made since StartingKills was recorded.
	/// </summary>
	protected void CheckAwardments() {
		if (died)
			return;
		if (game.data.Heartless && game.data.Round == 1) {
			if (!players.Any(p => p.Lives == 0))
				game.SetAchievement(0);
		}
		if (game.data.Round == 10 && game.data.StartingKills == game.profile.TotalKills) {
			game.SetAchievement(7);
		}
		if (players[0].GetUpgrade(Upgrade.UP.INVERTED)) {
			if (players.Any(pc => pc.HP > 0) && !players[0].GetUpgrade(Upgrade.UP.CAMERA))
				game.achievements.TallyInversion();
		}
		for (int i = players.Count - 1; i >= 0; i--) {
			if (players[i].GetUpgrade(Upgrade.UP.HUGE) && !players[i].HaveIShot && players[i].HP > 0) { 
				game.SetAchievement(17);
				break;
			}
		}
		if (players.Any(pc => pc.HasHat(Hat.Hattr.FOAMDOME)))
			game.achievements.TallyFoamDome();
		else
			game.achievements.ResetFoamDome();
		// Fewer than 6 bounces counted this round earn the achievement, and the counter restarts
		// each round.
		if (players[0].GetUpgrade(Upgrade.UP.BOUNCY)) {
			if (game.achievements.Bouncing < 6)
				game.SetAchievement(26);
			game.achievements.Bouncing = 0;
		}
	}

	public override void Update(float dtime) {
		if (Done)
			return;

		GenerateConfetti();

		UpdateScoreEffects(dtime);
		if (musicpaused) {
			game.sfx.UnpauseBGM();
		}
		// Pausing is allowed only when the cooldown is 0; it pauses music, switches to the break
		// state and returns before any update.
		if (game.KeyPressedByPlayers("Pause") || game.steam.Overlay) {
			if (pauseticker == 0) {
				musicpaused = true;
				//pause all the things
				game.sfx.PauseBGM();
				game.ChangeGameState(Game1.StateType.BREAK, true, false);
				pauseticker = 1.5f;
				return;
			}
		}
		// DOUBLETIME doubles every timer below, including the pause cooldown, so 1.5 s passes in
		// 0.75 s.
		if (game.data.AnyPlayer(Upgrade.UP.DOUBLETIME))
			dtime *= 2;
		if (pauseticker > 0)
			pauseticker = Mathf.Max(0, pauseticker - dtime);

		timeelapsed += dtime;
		// With cheats on, Left Shift jumps the clock to just before the end of play.
		if (Game1.Cheats && Input.GetKeyDown(KeyCode.LeftShift)) {
			timeelapsed = timecompleted - 0.02f;
		}

		UpdateImages(dtime);
		SetInkLevel();

		if (timeelapsed < -2.5f)
			return;
		// Runs backwards so RemoveAt is safe. The bonus text moves by the first image's step, and
		// is removed when the image at the last index finishes.
		for (int i = waveimg.Count - 1; i >= 0; i--) {
			float val = 0;
			if (i == 0)
				val = waveimg[0].x;
			waveimg[i].Update(dtime);
			if (i == 0) {
				val -= waveimg[0].x;
				bonustext.x -= val;
			}
			if (waveimg[i].Done) {
				if (i == waveimg.Count - 1)
					bonustext.RemoveFromContainer();
				fcoverlay.RemoveChild(waveimg[i]);
				waveimg.RemoveAt(i);
			}
		}
		//1st
		if (Game1.Passed(dtime, timeelapsed, -2.49f, true))
			game.sfx.Play("waveappear1");
		//2nd
		else if (Game1.Passed(dtime, timeelapsed, -0.57f, true))
			game.sfx.Play("waveappear3");

		//3rd
		if (Game1.Passed(dtime, timeelapsed, 0, true))
			SetupWave();
		//on the way in
		else if (timeelapsed < 0) {
			foreach (Player pl in players) {
				pl.Intro(dtime);
			}
			// Slides the score panel in at 300 units a second until it reaches 0.
			if (fcscore.x > 0)
				fcscore.x = Mathf.Max(fcscore.x - 300 * dtime, 0);
			scorearm.Update(dtime);
		} else if (Game1.Passed(dtime, timeelapsed, timecompleted, true)) {
			//using passed to make it punctual
			if (died) {
				game.ChangeGameState(Game1.StateType.GAMEOVER, false, true);
			} else {
				// The sort sets the left-to-right destruction order used by Outro.
				ships = ships.OrderBy(sh => sh.Position.x).ToList();
				//destroy all the enemy bullets (if any)
				foreach (Bullet b in bullets) {
					if (!b.PlayerBullet)
						b.done = true;
				}
				//move the players off the screen
				foreach (Player pl in players) {
					pl.EndRound();
				}
				scorearm.SetMode(AniManager.MODE.LOOP);
			}
			game.bg.EndRound();
			CheckAwardments();
		} else if (timeelapsed > timecompleted) {
			Outro(dtime);
		} else {
			UpdateMain(dtime);
		}
		// With the epilepsy option, darkness stays fully opaque; otherwise it lightens as
		// FlashVolume rises.
		if (game.bg.Cursed) {
			if (game.Epilepsy)
				darkness.alpha = 1;
			else
				darkness.alpha = 1 - game.bg.FlashVolume;
		}
		if (eyewear != null) {
			//allow shades to move around
			if (players.Any(pc => pc.HasHat(Hat.Hattr.SHADES))) {
				// Shades follow the first player whose ShadesOffset is nonzero, or sit at 0 when
				// none is.
				foreach (Player pl in players) {
					if (pl.ShadesOffset != 0) {
						eyewear.y = pl.ShadesOffset;
						break;
					} else
						eyewear.y = 0;
				}
			} else if (!players.Any(pc => pc.HasHat(Hat.Hattr.EYEPATCH)))
				eyewear.isVisible = false;
		}
	}

	protected void AddPlayerCheck () {
		// Adds a player when the last controller to press Shoot holds it but no current player
		// pressed it. Costume is the lowest of 0 to 5 not in use; when all six are taken, the
		// default is kept.
		if (!died && game.control.KeyDown("Shoot") && !game.KeyPressedByPlayers("Shoot")) {
			Player pp = new Player(game, game.control.LastPlayerPressed);
			for (int i = 0; i < 6; i++) {
				if (!players.Any(pl => pl.Costume == i)) {
					pp.Costume = i;
					break;
				}
			}
			pp.SetStage(this);
			pp.ResetDeath();
			fcplayers.AddChild(pp);
			game.data.AddPlayer(pp);
		}
	}

	public virtual void UpdateMain(float dtime) {
		if (!scorearm.AnimationFinished)
			scorearm.Update(dtime);
		AddPlayerCheck();
		waveticker -= dtime;
		if (waveticker <= 0) {
			// The interval is added rather than assigned, so overshoot carries over: -0.01 plus
			// 1.5 gives 1.49.
			waveticker += waveinterval;
			// Rows start 70 below the top edge and step 44, giving six possible rows.
			GenerateWave(RID, -Game1.HEIGHT / 2 + 70 + 44 * game.rand.Next(6), false);
		}
		foreach (Player p in players) {
			p.Update(dtime);
		}
		for (int i = ships.Count - 1; i >= 0; i--) {
			ships[i].Update(dtime);
			// With BOUNCY, the player handles the contact instead of the ship.
			if (!died) { //do not collect for person who died (wait until wave is finished)
				foreach (Player p in players) {
					p.FishletCollision(ships[i]);
					//do not attack the player if they have bouncy
					if (p.GetUpgrade(Upgrade.UP.BOUNCY)) {
						p.Collision(ships[i]);
					} else
						ships[i].Collision(p);
				}
			}
			if (ships[i].IsDone()) {
				ships[i].RemoveFromContainer();
				ships.RemoveAt(i);
			}
		}
		//add temporary bullets to the bullets array
		for (int i = tmpbullets.Count - 1; i >= 0; i--) {
			AddBullet(tmpbullets[i]);
		}
		tmpbullets.Clear();

		HandleBullets(dtime);
	}
}
