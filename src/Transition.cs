/*
 * Door wipe between game states: Begin starts the cycle, and each Update slides the two halves
 * together, holds, calls game.TransitionClosed, then slides them apart. Active stays true until
 * the doors are fully open again.
 */
using System;
using UnityEngine;


public class Transition : FContainer
{
	private Game1 game;
	private FSprite top;
	private FSprite bottom;
	
	private int state; // 0: closing 1:wait 2: opening 3: off
	
	private float ticker;
	
	public Transition (Game1 g) : base ()
	{
		game = g;
		top = new FSprite("effects-doortop");
		bottom = new FSprite("effects-doorbottom");
		AddChild(top);
		AddChild(bottom);
		
		state = 3;
		
		ResetPositions();
	}
	
	private static float ROOF = 270f;
	private static float FLOOR = 90f;
	private static float SPEED = 1000f;
	
	public void Begin()
	{
		state = 0;
		ticker = 0f;
	}
	
	private void ResetPositions()
	{
		top.y = ROOF;
		bottom.y = -ROOF;
	}
	
	public bool Active
	{
		get
		{
			return(state != 3);
		}
	}
	
	public void Update(float dtime)
	{
		if (state == 0)
		{
			// At 1000 units per second the 180-unit slide from 270 to 90 takes 0.18 s, and the
			// stop is detected when the clamp lands exactly on FLOOR.
			top.y = Math.Max (FLOOR, top.y - SPEED * dtime);
			bottom.y = Math.Min (-FLOOR, bottom.y + SPEED * dtime);
			if (top.y == FLOOR)
			{
				state++;
				ticker = 0.75f;
				game.sfx.Play ("doors");
				game.sfx.StopBGM();
			}
		}
		else if (state == 1)
		{
			ticker-= dtime;
			
			if (ticker <= 0f)
			{
				state++;
				game.TransitionClosed();
			}
		}
		else if (state == 2)
		{
			top.y = Math.Min(ROOF, top.y + SPEED * dtime);
			bottom.y = Math.Max(-ROOF, bottom.y - SPEED * dtime);
			
			if (top.y == ROOF)
			{
				state ++;
			}
		}
	}
}
