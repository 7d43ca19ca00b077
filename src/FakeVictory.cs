/*
 * Plays a victory scene that turns into a second scene, then moves to the shop state. Update steps
 * through states 0 to 5: fade in, wait for Shoot, cross-fade to bg2, pause, fade in bg3 with new
 * music, then hold. Pressing Pause at any point goes straight to the shop.
 */
using System;
using System.Linq;
using UnityEngine;

public class FakeVictory : GameState
{
	private Game1 game;
	private AniManager bg1;
	private AniManager Victory;
	private int state;
	private FSprite bg2, bg3;
	private float delay;
	private bool first;

	#region Properties

	public override Game1.StateType Type { get { return Game1.StateType.HALFWAY; } }
	/// <summary>
	/// State 6 is reached by the normal end of the sequence or by a Pause skip. No branch runs in
	/// state 6.
	/// </summary>
	public override bool Done { get { return state == 6; } }

	#endregion

	public FakeVictory(Game1 g)
	{
		game = g;
		state = 0;
		Victory = new AniManager("scene-victorytxt", 7);
		Victory.AddBasicPose(7, 0.15f);

		bg1 = new AniManager("scene-victory", 3);
		bg1.AddBasicPose(3, 0.2f);
		AddChild(bg1);

		Victory.x = -89;
		Victory.y = 85;
		AddChild(Victory);

		// bg2 and bg3 start transparent and are not added yet. Adding them later puts them above
		// the layers already shown.
		bg2 = new FSprite("scene-victoryfake1");
		bg2.alpha = 0;

		bg3 = new FSprite("scene-victoryfake2");
		bg3.alpha = 0;

		// The whole state container starts transparent, and state 0 fades it in.
		alpha = 0;
		
		game.sfx.PlayBGM("victory", true);
		first = true;
	}

	public override void Update(float dtime)
	{
		// The first call after construction does nothing.
		if (first) { first = false; return; }

		// The rest of Update still runs this frame, but state 6 matches no branch.
		if (game.KeyPressedByPlayers("Pause"))
		{
			state = 6;
			game.ChangeGameState(Game1.StateType.SHOP, true, false);
		}

		if (state == 0)
		{
			Victory.Update(dtime);
			bg1.Update(dtime);
			// Fades in at 1 per second, so the scene is fully visible after about one second.
			alpha = Mathf.Min(1, alpha + dtime);
			if (alpha == 1) { state++; }
		}
		else if (state == 1)
		{
			Victory.Update(dtime);
			bg1.Update(dtime);
			if (game.KeyPressedByPlayers("Shoot"))
			{
				AddChild(bg2);
				state++;
				game.sfx.FadeoutBGM(0.50f);
			}
		}
		else if (state == 2)
		{
			Victory.Update(dtime);
			bg1.Update(dtime);
			// At 0.40 per second, bg2 covers the scene in about 2.5 s, while the music fades out
			// over 0.5 s.
			bg2.alpha = System.Math.Min(1, bg2.alpha + 0.40f * dtime);
			if (bg2.alpha == 1)
			{
				// The animated layers are hidden under bg2 by this point, so they can be removed.
				RemoveChild(Victory);
				RemoveChild(bg1);
				delay = 0.75f;
				state++;
			}
		}
		else if (state == 3)
		{
			// A 0.75 s pause before the next music starts and bg3 begins to fade in.
			delay = Mathf.Max(0, delay - dtime);
			if (delay == 0)
			{
				state++;
				game.sfx.PlayBGM("evilcredits", false);
				AddChild(bg3);
			}
		}
		else if (state == 4)
		{
			// At 0.33 per second, bg3 takes about 3 s to become fully opaque.
			bg3.alpha = System.Math.Min(1, bg3.alpha + 0.33f * dtime);
			if (bg3.alpha == 1)
			{
				delay = 3.50f;
				state++;
			}
		}
		else if (state == 5)
		{
			// After a 3.5 s hold, the game moves to the shop state.
			delay = Mathf.Max(0, delay - dtime);
			if (delay == 0)
			{
				state++;
				game.ChangeGameState(Game1.StateType.SHOP, true, false);
			}
		}
	}
}
