/*
 * Runs a music and background showcase on top of the Wave machinery. The constructor hides the
 * score, takes the players off screen, mutes sound effects and builds a party-time background, a
 * black fade overlay and a list of 25 tracks. Each Update advances the background, runs the
 * overlay fade when Special picks one of seven backgrounds, and steps through tracks on Left/Right
 * or when music stops, fading a track after 120 s. It also spawns a wave every 1.5 s and updates
 * ships and bullets. Back ends the mode and unmutes effects.
 */
using System.Collections.Generic;
using UnityEngine;

public class ChillParty : Wave {
	public ChillParty(Game1 g): base(g, 15) {
		scorearm.isVisible = false;
		scoretext.isVisible = false;

		foreach (Player pl in players) {
			pl.RemoveFromContainer();
		}

		waveinterval = 1.5f;
		cpbg = new Background(game);
		this.AddChild(cpbg);

		bgfade = new FSprite("white");
		bgfade.width = Game1.WIDTH;
		bgfade.height = Game1.HEIGHT;
		bgfade.color = Color.black;
		bgfade.alpha = 0f;
		this.AddChild(bgfade);
		bgfade.MoveToBack();

		// The background is moved back after the overlay, so the black overlay sits above it and
		// can hide the swap.
		cpbg.MoveToBack();
		cpbg.SetPartyTime(true);
		cpbg.Update(0.01f);

		game.sfx.MuteSFX = true;

		// bgstate 0 is idle, 1 is fading to black and 2 is fading back in.
		bgcursor = 0;
		bgstate = 0;

		tracklist = new List<string>();
		tracklist.Add("Titletheme");
		tracklist.Add("Track1");
		tracklist.Add("Track2");
		tracklist.Add("Track3");
		tracklist.Add("partytime");
		tracklist.Add("Track4");
		tracklist.Add("Track5");
		tracklist.Add("Track6");
		tracklist.Add("victory");
		tracklist.Add("Track7");
		tracklist.Add("Track8");
		tracklist.Add("Track9");
		tracklist.Add("buttstheme");
		tracklist.Add("Track10");
		tracklist.Add("Track11");
		tracklist.Add("Track12");
		tracklist.Add("guiletheme");
		tracklist.Add("Track13");
		tracklist.Add("Track14");
		tracklist.Add("Track15");
		tracklist.Add("tutorial");
		tracklist.Add("Track16");
		tracklist.Add("Track17");
		tracklist.Add("Track18");
		tracklist.Add("bouncytheme");

		// Cursor 0 is "Titletheme", which the Back handler relies on.
		trackcursor = 0;
		trackticker = 0f;
		fading = false;
	}

	private Background cpbg;
	private int bgcursor;
	private int trackcursor;
	private int bgstate;
	private FSprite bgfade;
	private List<string> tracklist;
	private float trackticker;
	private bool fading;

	public override Game1.StateType Type { get { return Game1.StateType.WAVE; } }
	public override bool Done { get { return done; } }

	protected override void ConfigureWaveImages(int vlap) {}
	public override void BulletCollisions() {}
	public override void CheckDeath() {}
	protected override void SetupWave() {}

	/// <summary>
	/// 0 restores party time. Any other value turns party time off and regenerates the background,
	/// passing 1000 for 6 and -1 for 1 to 5.
	/// </summary>
	private void NewBG(int bgval)
	{
		if (bgval != 0) {
			cpbg.SetPartyTime(false);
		}

		if (bgval == 0) {
			cpbg.SetPartyTime(true);
			return;
		} else if (bgval == 6) {
			cpbg.New(15, false, 1000);
			return;
		}

		cpbg.New(15, false, -1);
	}

	/// <summary>
	/// Resets the 120 s ticker and the fade flag, then picks the play call from the name under
	/// trackcursor.
	/// </summary>
	private void PlayTrack(int trackno)
	{
		trackticker = 0f;
		fading = false;

		if (tracklist[trackcursor] == "Titletheme" || tracklist[trackcursor] == "tutorial") {
			game.sfx.PlayBGMWithIntro(tracklist[trackcursor]);
		} else if (tracklist[trackcursor] == "victory") {
			game.sfx.PlayBGM(tracklist[trackcursor], true);
		} else {
			game.sfx.PlayBGM(tracklist[trackcursor]);
		}
	}

	public override void Update(float dtime)
	{
		cpbg.Update(dtime);

		if (bgstate == 1) {
			// At 3 per second the overlay turns fully black in about 0.33 s. The background is
			// swapped only then, and the overlay then fades back out.
			bgfade.alpha = Mathf.Min(1f, bgfade.alpha + 3.0f * dtime);
			if (bgfade.alpha == 1f) {
				bgstate++;
				NewBG(bgcursor);
			}
		} else if (bgstate == 2) {
			bgfade.alpha = Mathf.Max(0f, bgfade.alpha - 3.0f * dtime);
			if (bgfade.alpha == 0f) {
				bgstate = 0;
			}
		}

		if (this.Done) {
			return;
		}

		if (game.control.KeyDown("Back")) {
			done = true;
			game.sfx.MuteSFX = false;
			// The title theme is restarted only when another track was chosen or a fade has begun.
			if (trackcursor != 0 || fading) {
				game.sfx.PlayBGMWithIntro("Titletheme");
			}
			return;
		} else if (game.control.KeyDown("Special")) {
			// The cursor wraps, so 6 goes back to 0, which is party time.
			bgcursor = (bgcursor + 1) % 7;
			bgstate = 1;
		}

		trackticker += dtime;
		// Once the 0.5 s fadeout stops the music, the BGMPlaying check below moves on to the next
		// track.
		if (trackticker > 120f) {
			game.sfx.FadeoutBGM(0.5f);
			fading = true;
			trackticker = 0f;
		}

		if (game.control.KeyDown("Left")) {
			// Adding Count-1 keeps the value non-negative: from 0 this gives (0+24)%25 = 24,
			// "bouncytheme".
			trackcursor = (trackcursor + tracklist.Count - 1) % tracklist.Count;
			PlayTrack(trackcursor);
		} else if (game.control.KeyDown("Right") || !game.sfx.BGMPlaying) {
			trackcursor = (trackcursor + 1) % tracklist.Count;
			PlayTrack(trackcursor);
		}

		waveticker -= dtime;
		if (waveticker <= 0f)
		{
			// The spawn heights are six rows 44 apart, the lowest at 80 above -HEIGHT/2.
			this.GenerateWave(RID, (-Game1.HEIGHT / 2) + 80 + 44 * game.rand.Next(6), true);
			// Adding the interval keeps any overshoot, so spawn timing does not drift.
			waveticker += waveinterval;
		}

		UpdateImages(dtime);
		SetInkLevel();
		// Enemy section
		for(int i = ships.Count - 1; i >= 0; --i)
		{
			ships[i].Update(dtime);
			if(ships[i].IsDone())
			{
				ships[i].RemoveFromContainer();
				ships.RemoveAt(i);
			}
		}
		// Append any temporary bullets so the active bullets can be updated properly.
		for(int i = tmpbullets.Count - 1; i >= 0; --i)
			this.AddBullet(tmpbullets[i]);
		tmpbullets.Clear();
		// Bullet section
		this.HandleBullets(dtime);
	}
}
