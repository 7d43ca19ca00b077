/*
 * Title screen state: it shows a fish with cigar smoke, a colour-cycling promo logo with its
 * prompt and a bobbing title logo, and starts the title music. Each Update cycles the logo colour,
 * bobs the title, advances the smoke, and moves to the lobby when Shoot is pressed.
 */
using System;
using UnityEngine;

public class TitlePromo : GameState
{
	private Game1 game;
	
	private FSprite fishy;
	private FSprite title;
	private FSprite promologo;
	private FSprite promoprompt;
	
	private CigarSmoke cigar;
	
	private float offset;
	private float offsetvel;
	private float promoticker;
	
	private int offsetdir;
	
	public TitlePromo (Game1 g)
	{
		game = g;
		
		fishy = new FSprite("scene-storyfish6");
		fishy.x = 190f;
		fishy.y = -12f;
		AddChild(fishy);
		
		cigar = new CigarSmoke(game, 260, -34, 135);
		AddChild(cigar);
		
		promologo = new FSprite("title-show");
		promologo.x = -110f;
		promologo.y = -30f;
		AddChild(promologo);
		
		promoprompt = new FSprite("title-pressa");
		promoprompt.x = -110f;
		promoprompt.y = -120f;
		AddChild(promoprompt);
		
		// A random start in 0..6 begins the colour cycle at a random hue, and StepPromo(0) paints
		// that colour before the first frame.
		promoticker = (float)game.rand.NextDouble() * 6f;
		StepPromo(0f);
		
		title = new FSprite("title-logo");
		title.y = 90f;
		title.x = -80f;
		AddChild(title);
		
		offsetvel = 0f;
		offset = 0f;
		offsetdir = 1;
		
		game.sfx.PlayBGMWithIntro("Titletheme");
	}
	
	public override Game1.StateType Type { get { return Game1.StateType.TITLE; } }
	public override bool Done { get { return false; } }
	
	/// <summary>
	/// The speed is added to offset on each call without dtime scaling, and offset is clamped to
	/// 0..30; the speed flips direction once it reaches 0.65 in the current direction.
	/// </summary>
	private void StepFloat(float dtime)
	{
		offsetvel = Math.Min(0.65f, offsetvel + 1.3f * offsetdir * dtime);
		
		if (offsetvel * offsetdir >= 0.65f)
		{
			offsetdir *= -1;
		}
		
		offset += offsetvel;
		
		offset = Math.Max(0f, Math.Min(offset, 30f));
	}
	
	private void StepPromo(float dtime)
	{
		promoticker += dtime * 0.5f;
		
		if (promoticker > 6f)
		{
			promoticker -= 6f;
		}
		
		// Six one-unit segments each ramp one channel, giving red, yellow, green, cyan, blue,
		// magenta, then red again. At 2.5 the colour is (0, 1, 0.5), and at 0.5 per second one
		// full cycle takes 12 seconds.
		float frac = promoticker % 1f;
		
		if (promoticker < 1f)
		{
			promologo.color = new Color(1f, frac, 0f);
		}
		else if (promoticker < 2f)
		{
			promologo.color = new Color(1f - frac, 1f, 0f);
		}
		else if (promoticker < 3f)
		{
			promologo.color = new Color(0f, 1f, frac);
		}
		else if (promoticker < 4f)
		{
			promologo.color = new Color(0f, 1f - frac, 1f);
		}
		else if (promoticker < 5f)
		{
			promologo.color = new Color(frac, 0f, 1f);
		}
		else
		{
			promologo.color = new Color(1f, 0f, 1f - frac);
		}
	}
	
	public override void Update(float dtime)
	{
		StepPromo(dtime);
		
		// Removing last frame's offset before adding the new one keeps the title bobbing around a
		// fixed base y.
		title.y -= offset;
		StepFloat(dtime);
		title.y += offset;
		
		if (!isVisible)
		{
			isVisible = true;
		}	
		cigar.Update(dtime);
		
		if (game.control.KeyDown("Shoot"))
		{
			game.ChangeGameState(Game1.StateType.LOBBY, false, true);
		}
		else if (Input.GetKeyDown(KeyCode.Alpha5)) 
		{
			Application.Quit();
		}
	}
}
