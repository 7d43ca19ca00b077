using System;
using System.Collections.Generic;
using UnityEngine;

// Used to animate the cigar in the titlescreen (including animation for the glowing cigar tip, and the smoke particles)
public class CigarSmoke : FContainer
{
	/// <summary>
	/// startsmoke pre-runs that many 60 fps steps, so a trail is already there on the first frame.
	/// </summary>
	public CigarSmoke (Game1 g, int ashposX, int ashposY, int startsmoke) {
		game = g;
		smokecontainer = new FContainer();
		this.AddChild(smokecontainer);
		cigarglow = new FSprite("effects-cigarglow");
		cigarglow.alpha = 0f;
		this.AddChild(cigarglow);

		smokepuff = new AniManager("effects-smokepuff", 4);
		// The last frame is held for 99 s, so the puff stays on it until hidden.
		smokepuff.AddPose("0,1,2,3,3", new float[] {0.4f, 0.4f, 0.4f, 0.4f, 99f});
		smokepuff.SetMode(AniManager.MODE.ONCE);
		smokepuff.isVisible = false;
		this.AddChild(smokepuff);

		smoketrail = new List<Smoke>();
		smokedir = -1;
		smokevel = -smokemax;
		smokedelayf = 0f;

		this.x = ashposX;
		this.y = ashposY;
		this.smokewallL = -12f;
		this.smokewallR = 12f;
		this.cigartickerf = 0f;
		for (int i = 0; i < startsmoke; i++) {
			UpdateSmoke(1f/60f);
		}
	}

	private AniManager smokepuff;
	private List<Smoke> smoketrail;
	private static float smokemax = 1f;
	private static float smokeacc = 0.3f;
	private float smokevel;
	private float smokepos;
	private float smokewallL;
	private float smokewallR;

	private float cigartickerf;
	private float smokedelayf;

	private FSprite cigarglow;
	private FContainer smokecontainer;
	private int smokedir;

	private Game1 game;

	public void UpdateSmoke(float dtime)
	{
		for (int i = smoketrail.Count - 1; i >= 0; i--) {
			smoketrail[i].Update(dtime);
			if (smoketrail[i].IsDone) {
				smokecontainer.RemoveChild(smoketrail[i]);
				smoketrail.RemoveAt(i);
			}
		}

		if (smokedelayf > 0f) {
			smokedelayf -= dtime;
			// During the pause after a turn, the velocity decays by 5% per call, so the smoke
			// eases to a stop instead of reversing at once.
			smokevel *= 0.95f;
			smokepos += smokevel;
		} else {
			// Updating velocity
			if (smokedir == -1) {
				smokevel = Math.Max(-smokemax, smokevel - smokeacc * dtime);
			} else if (smokedir == 1) {
				smokevel = Math.Min(smokemax, smokevel + smokeacc * dtime);
			}

			smokepos += smokevel;

			// The direction flips only when the smoke is past a wall and still heading outward. It
			// then coasts for about 10 frames at 60 fps.
			if ((smokepos < smokewallL && smokedir == -1) || (smokepos > smokewallR && smokedir == 1)) {
				smokedir *= -1;
				smokedelayf = 0.166667f;
			}
		}

		// One particle is added on every call, and its spread grows with the current sideways
		// speed.
		smoketrail.Add(new Smoke(game, 2f, 2f, 1f, 1f, smokepos, 2.75f, Mathf.Abs(smokevel) * 0.7f));
		smokecontainer.AddChild(smoketrail[smoketrail.Count-1]);
	}

	public void Update(float dtime)
	{
		// Order of execution for cigar animation
		// Glow rises for .75s, fades out from 2s and disappears at 2.75s. In a cycle that lasts 5s.
		cigartickerf = (cigartickerf + dtime) % 5f;

		// Control glow animation
		if (cigartickerf < 0.75f) {
			cigarglow.alpha = cigartickerf / 0.75f;
		} else if (cigartickerf < 2f) {
			cigarglow.alpha = 1f;
		} else if (cigartickerf < 2.75f) {
			// Fades linearly to zero. At 2.375 s the alpha is 0.5.
			cigarglow.alpha = (2.75f - cigartickerf) / 0.75f;
		} else {
			cigarglow.alpha = 0f;
		}

		this.UpdateSmoke(dtime);
		smokepuff.Update(dtime);

		// Puff of smoke moves 1px right and 2px up each 16.7ms
		smokepuff.x += 60 * dtime;
		smokepuff.y += 120 * dtime;

		if (smokepuff.AnimationFinished) {
			smokepuff.isVisible = false;
		}

		// Puff animation starts at 2s
		if (cigartickerf >= 2f && cigartickerf - dtime < 2f) {
			smokepuff.SetPose(0);
			smokepuff.x = -14f;
			smokepuff.y = 0f;
			smokepuff.isVisible = true;
		}

		if (smokepuff.AnimationFinished) {
			smokepuff.isVisible = false;
		}
	}
}
