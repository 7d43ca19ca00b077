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

public class Splash0 : GameState
{
	private Game1 game;
	
	private FSprite logo;
	private float ticker;
	
	private int state;
	// 0 - fade in
	// 1 - wait 3s
	// 2 - fade out
	// 3 - 0.5s wait
	// 4 - finish
	
	public Splash0(Game1 g)
	{
		game=g;
		
		game.bg.isVisible=false;
		
		logo = new FSprite("scene-choicelogo");
		alpha=0;
		AddChild(logo);
		
		ticker=0;
		state=0;
	}
	
	public override Game1.StateType Type { get { return Game1.StateType.SPLASH0; } }
	public override bool Done { get { return false; } }
	
	public override void Update(float dtime)
	{
		if(state<2)
		{
			if(game.control.KeyDown("Pause") || game.control.KeyDown("Shoot"))
			{
				state=2;
			}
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
				ticker=3;
				
				game.sfx.Play("CPTone");
			}
		}
		else if(state==1)
		{
			ticker=Mathf.Max(0,ticker-dtime);
			if(ticker==0)
			{
				state++;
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
		else if(state==4)
		{
			game.ChangeGameState(Game1.StateType.SPLASH1,false,false);
			state++;
		}
	}
}
