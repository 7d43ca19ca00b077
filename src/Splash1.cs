using System;
using System.Xml.Serialization;
#if UNITY_4_3 || UNITY_4_5 || UNITY_4_7 || UNITY_5
using UnityEngine;
#else
using Vector2 = UnityEngine.Vector2;
using Vector4 = UnityEngine.Vector4;
using UnityEngine.iOS;
using Color = UnityEngine.Color;
using Mathf = UnityEngine.Mathf;
#endif

public class Splash1 : GameState
{
	private Game1 game;
	
	private AniManager logo;
	private FSprite bg;
	private float ticker;
	
	private int state;
	// 0 - fade in
	// 1 - wait for animation
	// 2 - fade out
	// 3 - 0.5s wait
	// 4 - swap logo for copyright
	// 5 - fade in
	// 6 - wait, then fade out
	// 7 - delay, then finish
	
	int prevframe;
	
	bool skipped;
	
	public Splash1(Game1 g)
	{
		game=g;
		
		game.bg.isVisible=false;
		
		bg = new FSprite("scene-ndbg");
		AddChild(bg);
		logo = new AniManager("scene-ndlogo", 4);
		logo.AddPose("0,1,0,1,0,3,2,3,3",
					new float[] { 3, 0.06f, 0.3f, 0.08f, 0.1f, 0.5f, 0.15f, 1.5f, 99});
		logo.SetPose(0);
		alpha=0;
		
		logo.SetMode(AniManager.MODE.ONCE);
		
		logo.y=-5;
		
		AddChild(logo);
		
		ticker=0;
		state=0;
	}
	
	public override Game1.StateType Type { get { return Game1.StateType.SPLASH1; } }
	public override bool Done { get { return false; } }
	
	public override void Update(float dtime)
	{
		
		if(state<2)
		{
			if(game.control.KeyDown("Pause") || game.control.KeyDown("Shoot"))
			{
				state=2;
				game.sfx.StopSound();
				skipped=true;
			}
		}
		if(state>4)
		{
			if(game.control.KeyDown("Pause") || game.control.KeyDown("Shoot"))
			{
				state=6;
				ticker=0;
				skipped=true;
			}
		}
		
		if(state<5)
		{
			prevframe = logo.CurrentFrame;
			logo.Update(dtime);
		}
		if(state==0)
		{
			if(alpha<1)
			{
				// 1s
				alpha=Math.Min(1,alpha+dtime);
			}
			else
			{
				state++;
			}
		}
		else if(state==1)
		{
			if(logo.AnimationFinished)
			{
				state++;
			}
			else if(logo.CurrentFrame%2==0 && prevframe%2==1) // kill sound
			{
				game.sfx.StopSound();
			}
			else if(logo.CurrentFrame%2==1 && prevframe%2==0) // play sound
			{
				game.sfx.Play("neonlight");
			}
		}
		else if(state==2)
		{
			if(alpha>0)
			{
				alpha=Math.Max(0,alpha-dtime);
			}
			else
			{
				// 0.5s
				ticker=0.5f;
				state++;
			}
		}
		else if(state==3)
		{
			ticker-=dtime;
			if(ticker<=0)
			{
				state++;
			}
		}
		else if(state==4) // unload ndlogo, load copycredits bg
		{
			if(skipped)
			{
				game.ChangeGameState(Game1.StateType.SPLASH2,false,false);
			}
			else
			{
				state++;
				ticker = 0.25f;
				
				logo.RemoveFromContainer();
				bg.RemoveFromContainer();
				bg = new FSprite("scene-copycredits");
				AddChild(bg);
			}
		}
		else if(state==5)
		{
			if(ticker>0)
			{
				ticker=Mathf.Max(0,ticker-dtime);
			}
			else if(alpha<1)
			{
				// 1s
				alpha=Math.Min(1,alpha+dtime);
			}
			else
			{
				state++;
				ticker=4;
			}
		}
		else if(state==6)
		{
			if(ticker>0)
			{
				ticker=Mathf.Max(0,ticker-dtime);
			}
			else if(alpha>0)
			{
				alpha=Math.Max(0,alpha-dtime);
			}
			else
			{
				state++;
				ticker=1;
			}
		}
		else if(state==7)
		{
			if(ticker>0)
			{
				ticker=Mathf.Max(0,ticker-dtime);
			}
			else
			{
				game.ChangeGameState(Game1.StateType.SPLASH2,false,false);
			}
		}
	}

}
