/*
 * Pause screen that fades in at 1.5 per second. Shoot resumes play by fading it out, and Done
 * turns true only when the fade reaches 0. Holding Back for 2 s ends the run: it adds the score
 * and waves to the profile totals, may set an achievement, returns to the title and restarts the
 * run data. A quitting bar fills while Back is held.
 */
using System;
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

public class BreakTime : GameState
{
	private Game1 game;
	
	private bool done;
	
	private List<AniManager> images;
	private float quitticker;
	private FSprite quitting;
	private FWipeSprite quitbar;
	
	public BreakTime(Game1 g)
	{
		game = g;
		
		done = false;
		quitticker = 0;
		alpha = 0;
		
		images = new List<AniManager>();
		
		AniManager anim = new AniManager("scene-breaktime", 0);
		anim.AddPose("0,0", new float[]{1, 1});
		anim.SetPose(0);
		images.Add(anim);
		AddChild(anim);
		
		anim = new AniManager("scene-breakflicker", 2);
		anim.AddPose("0,1", new float[]{0.1f, 0.1f});
		anim.SetPose(0);
		anim.x = -30;
		anim.y = -31;
		images.Add(anim);
		AddChild(anim);
		
		anim = new AniManager("scene-breakzs", 4);
		anim.AddPose("0,1,2,3", new float[]{0.25f, 0.25f, 0.25f, 0.25f});
		anim.SetPose(0);
		anim.x = 60;
		anim.y = 44;
		images.Add(anim);
		AddChild(anim);
		
		quitting = new FSprite("scene-quitting");
		quitting.alpha = 0;
		AddChild(quitting);
		
		quitbar = new FWipeSprite("scene-quittingbar");
		quitbar.alpha = 0;
		quitbar.x = quitting.x - 26;
		quitbar.y = quitting.y - 24;
		AddChild(quitbar);

		FSprite s = new FSprite("ui-acceptxl");
		s.x = -212;
		s.y = -4;
		AddChild(s);

		s = new FSprite("ui-backxl");
		s.x = 218;
		s.y = -4;
		AddChild(s);
	}
	
	//Override methods
	#region implemented abstract members of GameState
	
	public override Game1.StateType Type
	{
    	get { return Game1.StateType.BREAK; }
	}

	public override bool Done
	{
		// The pause counts as finished only after the fade-out completes.
		get { return done && alpha == 0; }
	}

    public override void Update(float dtime)
    {
		// After a quit is triggered, the screen stops updating.
		if(quitticker >= 2.0f) return;
		
    	if(done)
		{
			if(alpha > 0)
				alpha = Math.Max(0, alpha - dtime*1.5f);
		}
		else if(alpha < 1)
			alpha = Math.Min(1, alpha + dtime*1.5f);

		if(game.KeyPressedByPlayers("Shoot") && !done)
		{
			done = true;
		}
		else if(game.KeyHeldByPlayers("Back"))
		{
			quitticker += dtime;
			
			if(quitticker >= 2f)
			{
				//Add this run to the profile totals
				game.profile.TotalScore += game.data.Score;
				game.profile.TotalWaves += game.data.Round - 1;

				//Achievements
				if(game.data.PlayerCount == 1 && game.data.Score >= 30000)
					game.SetAchievement(27);
				
				// The state change is requested before the run data is restarted.
				game.ChangeGameState(Game1.StateType.TITLE, false, true);
				game.data.Restart();
			}
		}
		else quitticker = 0;

		//Visuals
		if(quitticker > 0)
		{
			quitting.alpha = Mathf.Min(1, quitticker*3f);
			quitbar.alpha = quitting.alpha;
			// The bar fills with hold time, e.g. 1 s gives 0.5, and its alpha reaches full after
			// about 0.33 s.
			quitbar.wipeLeftAmount = quitticker/2f;
		}
		else if(quitting.alpha > 0)
		{
			quitting.alpha = Mathf.Max(0, quitting.alpha - dtime*3f);
			quitbar.alpha = quitting.alpha;
		}

		foreach(AniManager am in images)
			am.Update(dtime);
    }

	#endregion
}
