/*
 * Runs one boss fight and its aftermath. The constructor picks a boss from the saved next-boss
 * index and builds the health bar, the boss-rush timer and the warning banner. Update drives the
 * live fight: it slides the bar in, animates the banner, and eases the HP bar. When the wave timer
 * ends, it saves the boss HP, makes a surviving boss flee and sets waveclear. Once waveclear is
 * set, BossDefeated (called on a kill) has already awarded points, and every later Update goes to
 * Outro. Outro animates the bar and bonus labels, then picks the next game state.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;

public class BossWave : Wave
{
	private BossShip boss;
	private AniManager warningtext;
	private AniManager[] warningstrips;
	
	private int chosenboss;
	/// <summary>
	/// Displayed HP that eases toward boss.HP in Update; it drives the bar's wipe instead of the
	/// raw HP.
	/// </summary>
	private float hptarget;
	/// <summary>
	/// Vertical speed of the boss bar after a kill, in pixels per 1/60 s; BossDefeated sets it and
	/// Outro decays it.
	/// </summary>
	private float barvelocity;
	
	private FSprite bossbar;
	private FSprite bossflee;
	
	private FSprite bosstimertex;
	private FLabel bosstimer;
	
	private FWipeSprite bosshp;
	
	private bool firstencounter;
	private List<FLabel> bonuspts;
	
	public BossWave(Game1 g, int rid) : base(g, rid)
	{
		// Indexes 0 to 5 map to Boss1 to Boss6, and any other value falls back to Boss1 with slot
		// 0's HP. chosenboss still keeps the raw index, so later checks and SetBossHP use that raw
		// value.
		if(game.data.NextBoss == 0)
			boss = new Boss1(game, game.data.BossHP(0));
		else if(game.data.NextBoss == 1)
			boss = new Boss2(game, this, game.data.BossHP(1));
		else if(game.data.NextBoss == 2)
			boss = new Boss3(game, game.data.BossHP(2));
		else if(game.data.NextBoss == 3)
			boss = new Boss4(game, game.data.BossHP(3));
		else if(game.data.NextBoss == 4)
			boss = new Boss5(game, this, game.data.BossHP(4));
		else if(game.data.NextBoss == 5)
			boss = new Boss6(game, game.data.BossHP(5));
		else boss = new Boss1(game, game.data.BossHP(0));
		boss.SetStage(this);
		boss.SetBossStage(this);
		fcenemies.AddChild(boss);
		
		chosenboss = game.data.NextBoss;
		game.UnlockBoss(chosenboss);
		
		bossbar = new FSprite("ui-bossbar");
		bossbar.y = 240;
		fcuiback.AddChild(bossbar);
		
		bosstimertex = new FSprite("ui-bosstimer");
		bosstimertex.y = bossbar.y - 29;
		// The timer sprite and label exist in every wave but are shown only in boss rush; Update
		// rewrites the label only while it is visible.
		bosstimertex.isVisible = game.data.IsBossRush;
		fcuiback.AddChild(bosstimertex);
		
		bosstimer = new FLabel("font", GameData.FormatToTime(game.data.BossRushTime, true));
		bosstimer.y = bosstimertex.y - 2;
		bosstimer.alignment = FLabelAlignment.Left;
		bosstimer.x = -30;
		bosstimer.isVisible = bosstimertex.isVisible;
		fcuiback.AddChild(bosstimer);
		
		bosshp = new FWipeSprite("ui-bosshealth");
		bosshp.y = bossbar.y + 1;
		bosshp.x = 17;
		// The wipe is the fraction of HP left, e.g. HP 30 of HPM 120 gives 0.25.
		bosshp.wipeLeftAmount = boss.HP/boss.HPM;
		fcuiback.AddChild(bosshp);
		
		waveticker = 999;
		
		// Read once here, so the first-encounter bonus in BossDefeated depends on the state at
		// wave start.
		firstencounter = game.data.EncounterBoss(chosenboss);
		bonuspts = new List<FLabel>();
	}
	
	//Override methods
	#region implemented abstract members of Wave
	
	public override Game1.StateType Type
	{
    	get { return Game1.StateType.WAVE; }
	}
	
	public override Ship GetBoss
	{
		get { return boss; }
	}

	protected override void ConfigureWaveImages(int vlap)
	{
		// The first character of waveupgrade is read unconditionally, so the string must not be
		// empty; a leading letter is upper-cased, e.g. "speed" becomes "Speed".
		string s = game.data.waveupgrade;
		if (Char.IsLetter(game.data.waveupgrade[0]))
		{
			s = s.Remove(0, 1);
			s = s.Insert(0, Char.ToUpper(game.data.waveupgrade[0]).ToString());
		}
		
		warningstrips = new AniManager[2];
		warningstrips[0] = new AniManager("ui-wavewarnstripe", 10);
		warningstrips[0].AddBasicPose(10, 0.067f);
		
		warningstrips[1] = new AniManager("ui-wavewarnstripe", 10);
		warningstrips[1].AddBasicPose(10, 0.067f);
		
		warningtext = new AniManager("ui-wavewarn", 15);
		warningtext.AddBasicPose(15, 0.083f);
		
		// Banner pieces start one screen width to the right; UpdateWarning slides them in and then
		// out, and bonustext follows warningtext's x.
		warningstrips[0].x = Game1.WIDTH;
		warningstrips[0].y = 80;
		warningstrips[1].x = Game1.WIDTH;
		warningstrips[1].y = -100;
		warningtext.x = Game1.WIDTH;
		
		bonustext = new TextBox('c', warningtext.x, warningtext.y - (warningtext.height / 2f) - 44f, 500f, 80f, s, "font");
		fcoverlay.AddChild(bonustext);
		
		fcui.AddChild(warningstrips[0]);
		fcui.AddChild(warningstrips[1]);
		fcui.AddChild(warningtext);
	}

	#endregion
	
	//Public methods
	public void BossDefeated(int bossscore, int pid, Vector2 deadpos)
	{
		int s = bossscore;
		
		float yofs;
		// yofs shifts the bonus images and labels vertically so they stay on screen, e.g. if
		// deadpos.y + 66 exceeds HHEIGHT by 20, yofs is -20.
		if(deadpos.y + 66 > Game1.HHEIGHT)
			yofs = Game1.HHEIGHT - (66 + deadpos.y);
		else if(deadpos.y - 58 < -Game1.HHEIGHT)
			yofs = -Game1.HHEIGHT - (deadpos.y - 58);
		else yofs = 0;
		
		if(firstencounter)
		{
			// First-encounter bonus grows with the boss index, e.g. index 2 gives 500 + 500 =
			// 1000.
			int bon = 500 + (chosenboss*250);
			s += bon;
			AddImage(new ImageEffect(game, 31, deadpos - new Vector2(80, 10 + yofs), Vector2.zero, 1), true);
			FLabel bp = new FLabel("font", "+" + bon);
			bp.x = deadpos.x - 106;
			bp.y = deadpos.y - 44 + yofs;
			bp.alpha = 0;
			// data holds a 0.35 s delay before the label appears; Outro counts it down.
			bp.data = 0.35f;
			bonuspts.Add(bp);
			fcimagesfront.AddChild(bp);
		}
		
		// Granted when less than 0.5 remains before timecompleted, which includes a kill after it
		// has passed; e.g. index 3 gives 400 + 600 = 1000.
		if(timecompleted - timeelapsed < 0.5f)
		{
			int bon = 400 + (chosenboss*200);
			s += bon;
			AddImage(new ImageEffect(game, 32, deadpos - new Vector2(50, -80 + yofs), Vector2.zero, 1), true);
			FLabel bp = new FLabel("font", "+" + bon);
			bp.x = deadpos.x - 50;
			bp.y = deadpos.y + 54 + yofs;
			bp.alpha = 0;
			bp.data = 0.35f;
			bonuspts.Add(bp);
			fcimagesfront.AddChild(bp);
		}
		
		// The bonus sound plays only if at least one bonus was added.
		if(s != bossscore)
			game.sfx.Play("bossbonus");
		
		AddPoints(s, pid);
		
		//Clear all bullets
		foreach(Bullet b in bullets)
			b.done = true;
		
		//Set timer and other stuffs
		barvelocity = 112f/15;
		bosshp.isVisible = false;
		
		// From the next frame Update routes to Outro; the stored HP of 0 marks this boss as
		// beaten.
		waveclear = true;
		game.data.SetBossHP(chosenboss, 0);
		game.sfx.StopBGM();
		
		if(scorearm != null)
			scorearm.SetMode(AniManager.MODE.LOOP);
	}
	
	public void BossDeathComplete()
	{
		done = true;
	}
	
	//Private methods
	void UpdateWarning(float dtime)
	{
		// Once the banner is hidden and removed, this returns immediately on every later call.
		if(!warningtext.isVisible) return;
		
		warningstrips[0].Update(dtime);
		warningstrips[1].Update(dtime);
		warningtext.Update(dtime);
		
		// Phase one slides the banner in at 1200 px/s and clamps it at x 0. Phase two, after
		// -0.57, slides it off to the left and removes it past -WIDTH. At or below -2.5 nothing
		// moves.
		if(timeelapsed > -2.5f && warningtext.x > 0)
		{
			warningstrips[0].x = Mathf.Max(0, warningstrips[0].x - 1200*dtime);
			warningstrips[1].x = warningstrips[0].x;
			warningtext.x = warningstrips[0].x;
			bonustext.x = warningtext.x;
		}
		else if(timeelapsed > -0.57f)
		{
			warningstrips[0].x -= 1200*dtime;
			warningstrips[1].x = warningstrips[0].x;
			warningtext.x = warningstrips[0].x;
			bonustext.x = warningtext.x;
			if(warningstrips[0].x < -Game1.WIDTH)
			{
				warningstrips[0].isVisible = false;
				warningstrips[0].RemoveFromContainer();
				warningstrips[1].isVisible = false;
				warningstrips[1].RemoveFromContainer();
				warningtext.isVisible = false;
				warningtext.RemoveFromContainer();
				bonustext.RemoveFromContainer();
			}
		}
	}

	protected override void SetupWave()
	{
		// Music priority is the GUILE hat, then SHADES with a night player (which also sets an
		// achievement), then party time, then the boss's own track. For example, index 0 gives
		// "bossmusic1". A GROUCHO hat switches to warped playback.
		if(players.Any(pc => pc.HasHat(Hat.Hattr.GUILE)))
		{
			if(game.data.AnyPlayer(Upgrade.UP.DOUBLETIME))
				game.sfx.PlayBGM("guilethemedouble", false);
			else
				game.sfx.PlayBGM("guiletheme", false);
		}
		else if(players.Any(pc => pc.HasHat(Hat.Hattr.SHADES)) && players.Any(pc => pc.Night))
		{
			game.sfx.PlayBGM("Sunglassestheme", false);
			game.SetAchievement(21);
		}
		else if(game.PartyTime)
		{
			if(game.data.AnyPlayer(Upgrade.UP.DOUBLETIME))
				game.sfx.PlayBGM("partytimedouble", false);
			else if(players.Any(pc => pc.HasHat(Hat.Hattr.GROUCHO)))
				game.sfx.PlayWarpedBGM("partytime", false);
			else
				game.sfx.PlayBGM("partytime", false);
		}
		else
		{
			if(players.Any(pc => pc.HasHat(Hat.Hattr.GROUCHO)))
				game.sfx.PlayWarpedBGM("bossmusic"+(chosenboss+1), false);
			else
				game.sfx.PlayBGM("bossmusic"+(chosenboss+1), false);
		}
		
		// Setting the timer just above zero makes Update's "timeelapsed > 0" steps, such as
		// sliding in the score arm, apply from here.
		timeelapsed = 0.01f;
	}
	
	public override void MaskExplode(Vector2 boompos, int pid)
	{
		base.MaskExplode(boompos, pid);
		
		// The mask blast hurts the boss only while it is alive and the wave timer has not run out.
		if(boss.HP > 0 && timeelapsed < timecompleted)
			boss.Damage(15, pid);
	}

	protected override void Outro(float dtime)
	{
		if(musicpaused)
			game.sfx.UnpauseBGM();

		//Update score arm
		UpdateScoreEffects(dtime);

		//Pause the game with Start/Enter
		if(game.KeyPressedByPlayers("Pause") && pauseticker == 0)
		{
			musicpaused = true;
			game.sfx.PauseBGM();
			game.ChangeGameState(Game1.StateType.BREAK, true, false);
			pauseticker = 1.5f;
			
			return;
		}

		// Doubled dtime applies to everything below, including the pause cooldown and the boss.
		if(game.data.AnyPlayer(Upgrade.UP.DOUBLETIME))
			dtime *= 2;

		if(pauseticker > 0)
			pauseticker = Mathf.Max(0, pauseticker - dtime);

		//Game time incrementing
		timeelapsed += dtime;

		//Effects
		UpdateImages(dtime);

		//Ink logic
		SetInkLevel();

		//Timer
		scorearm.Update(dtime);
		
		//Players. Just move them, they can't die in this one
		foreach(Player pc in players)
			pc.Outro(dtime);

		//Bullets
		HandleBullets(dtime);

		//Boss
		boss.Update(dtime);
		
		//Bonus pts
		foreach(FLabel bp in bonuspts)
		{
			// Label lifecycle: count down the 0.35 s delay, then show at alpha 1 with a 0.5 s
			// hold, then fade at 2.5 per second (0.4 s); the loop below removes labels whose alpha
			// and data are both 0.
			if((float) bp.data > 0)
			{
				bp.data = Mathf.Max(0, (float) bp.data - dtime);
				if((float) bp.data == 0 && bp.alpha == 0)
				{
					bp.alpha = 1;
					bp.data = 0.5f;
				}
			}
			else bp.alpha = Mathf.Max(0, bp.alpha - 2.5f*dtime);
		}
		
		// Iterates backwards so RemoveAt does not skip entries.
		for(int i = bonuspts.Count - 1; i >= 0; i--)
		{
			if(bonuspts[i].alpha == 0 && (float) bonuspts[i].data == 0)
			{
				bonuspts[i].RemoveFromContainer();
				bonuspts.RemoveAt(i);
			}
		}
		
		//Move wave score arm
		if(boss.HP == 0)
		{
			barvelocity -= 16*dtime;
			bossbar.y += barvelocity*60*dtime;
			bosshp.y = bossbar.y + 1;
			bosstimertex.y = bossbar.y - 29;
			
			// For indexes 2 and 5 the score arm is left in place.
			if(chosenboss != 2 && chosenboss != 5 && fcscore.x > 0)
				fcscore.x = Mathf.Max(0, fcscore.x - 300*dtime);
				
			if(bosstimer.isVisible)
				bosstimer.y = bosstimertex.y - 2;
			
			if(boss.IsDone())
			{
				done = true;
				
				// Checked in order: index 2 goes to CAPE, or BREND1 in boss rush at or above
				// BossUnlocked. Easy with index 1 goes to GUGUPPYCLEAR's state GUPPYCLEAR. Boss
				// rush with index 5 goes to BREND2; boss rush at or above BossUnlocked goes to
				// BREND1. Index 5 gives an achievement and CREDITS; anything else goes to SHOP. If
				// a player died, the result is GAMEOVER.
				if(!died)
				{
					if(chosenboss == 2)
					{
						boss.RemoveFromContainer();
						if(game.data.IsBossRush && chosenboss >= game.profile.BossUnlocked)
							game.ChangeGameState(Game1.StateType.BREND1, false, true);
						else
							game.ChangeGameState(Game1.StateType.CAPE, true, false);
					}
					else if(game.data.Easy && chosenboss == 1)
					{
						game.ChangeGameState(Game1.StateType.GUPPYCLEAR, false, true);
					}
					else if(game.data.IsBossRush && chosenboss == 5)
						game.ChangeGameState(Game1.StateType.BREND2, false, true);
					else if(game.data.IsBossRush && chosenboss >= game.profile.BossUnlocked)
						game.ChangeGameState(Game1.StateType.BREND1, false, true);
					else if(chosenboss == 5)
					{
						game.SetAchievement(23);
						game.ChangeGameState(Game1.StateType.CREDITS, true, false);
					}
					else
						game.ChangeGameState(Game1.StateType.SHOP, true, false);
				}
				else
					game.ChangeGameState(Game1.StateType.GAMEOVER, false, true);
			}
		}
		else
		{
			// After a flee the bar moves back toward its starting y of 240 at 100 per second,
			// without clamping.
			if(bossbar.y < 240)
			{
				bossbar.y += 100*dtime;
				bosshp.y = bossbar.y + 1;
				bosstimertex.y = bossbar.y - 29;
				
				if(bosstimer.isVisible)
					bosstimer.y = bosstimertex.y - 2;
			}
			
			if(timeelapsed - timecompleted > 2.0f)
			{
				// Starting 2 s after the timer ends, the wave finishes once every player is past
				// half the screen width, or after 5 s regardless.
				if(players.All(pc => pc.x - pc.gHitbox().width > Game1.WIDTH/2) || timeelapsed - timecompleted > 5.0f)
				{
					done = true;
					
					if(!died)
						game.ChangeGameState(Game1.StateType.SHOP, true, false);
					else
						game.ChangeGameState(Game1.StateType.GAMEOVER, true, false);
				}
			}
		}
	}
	
	public override void Update(float dtime)
	{
		if(Done) return;
		
		if(bosstimer.isVisible)
			bosstimer.text = GameData.FormatToTime(game.data.BossRushTime, true);
		
		// After the fight ends only Outro runs, so the code below never sees a cleared wave.
		if(waveclear) {Outro(dtime); return;}

		base.Update(dtime);

		UpdateWarning(dtime);
		
		//Wait a bit
		if(timeelapsed < -2.5f) return;
		
		//Move bar up when wave begins
		if(boss.HP > 0 && (timeelapsed) < 0 && bossbar.y > 135)
		{
			bossbar.y = Math.Max(135, bossbar.y - 100*dtime);
			bosshp.y = bossbar.y + 1;
			bosstimertex.y = bossbar.y - 29;

			if(bosstimer.isVisible)
			{
				bosstimer.text = GameData.FormatToTime(game.data.BossRushTime, true);
				bosstimer.y = bosstimertex.y - 2;
			}
		}
		
		if((timeelapsed) > 0 && fcscore.x < scorearm.width)
			fcscore.x += 300*dtime;

		//End the wave
		if(Game1.Passed(dtime, timeelapsed, timecompleted, true))
		{
			game.data.SetBossHP(chosenboss, boss.HP);
			
			scorearm.SetMode(AniManager.MODE.LOOP);
			
			if(boss.HP > 0)
			{
				boss.Flee();
				
				bossflee = new FSprite("ui-bossflee");
				bossflee.y = bossbar.y;
				fcui.AddChild(bossflee);
				bossflee.MoveToBack();
			}
			
			//Remove all remaining ships
			foreach(Ship s in ships)
				s.Destroy();
			
			waveclear = true;
		}
		
		//Boss hp bar progresses gradually
		if(boss.HP != hptarget)
		{
			if(hptarget - boss.HP < 0.3)
				hptarget = boss.HP;
			else hptarget += (boss.HP - hptarget)*6*dtime;
		}
		
		bosshp.wipeLeftAmount = hptarget/boss.HPM;
	}
	
	/// <summary>
	/// Per-frame fight logic: players, the boss and ships update and collide, player bullets are
	/// tested against the boss, and bullets queued in tmpbullets join the main list.
	/// </summary>
	public override void UpdateMain(float dtime)
	{
		//See if theres anyone who wants to get in
		AddPlayerCheck();
		
		//Update boss
		boss.Update(dtime);
		
		//Update players
		foreach(Player pc in players)
		{
			pc.Update(dtime);
			
			if(!died)
			{
				//Collisions with other objects
				pc.FishletCollision(boss);
				boss.Collision(pc);
			}
		}
		
		//Update ships. Ships collide with players
		for(int i = ships.Count - 1; i >= 0; i--)
		{
			ships[i].Update(dtime);
			
			if(!died)
			{
				foreach(Player p in players)
				{
					//Collisions with other objects
					p.FishletCollision(ships[i]);
					
					// With BOUNCY the player resolves the collision; otherwise the ship does.
					if(p.GetUpgrade(Upgrade.UP.BOUNCY))
						p.Collision(ships[i]);
					else ships[i].Collision(p);
				}
			}
			
			// Iterating backwards keeps RemoveAt from skipping ships.
			if(ships[i].IsDone())
				ships.RemoveAt(i);
		}

		//Only player ones, however
		foreach(Bullet b in bullets)
		{
			// Only player bullets that can still hit are tested against the boss here.
			if(b.PlayerBullet && b.CanHit)
				boss.Collision(b);
		}

		// Queued bullets are added after the foreach over bullets has finished, so that list is
		// not changed while it is being enumerated.
		if(tmpbullets.Count > 0)
		{
			//And add all tmp bullets
			for(int i = tmpbullets.Count - 1; i >= 0; i--)
			{
				AddBullet(tmpbullets[i]);
				tmpbullets.RemoveAt(i);
			}
		}
		
		//Just in case the boss doesn't work properly
		if(boss.HP <= 0 && !waveclear)
			boss.Destroy();

		//Effects
		HandleBullets(dtime);
		UpdateImages(dtime);
	}
}
