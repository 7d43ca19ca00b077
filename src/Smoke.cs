#if UNITY_4_3 || UNITY_4_5 || UNITY_4_7 || UNITY_5
using UnityEngine;
#else
using Vector2 = UnityEngine.Vector2;
using Vector4 = UnityEngine.Vector4;
using UnityEngine.iOS;
using Color = UnityEngine.Color;
#endif
using System;

public class Smoke : FSprite
{
	private float duration;
		
	private float targetX;
	private float xvel;
	
	private Vector2 wpos;
	
	public Smoke(float x1, float y1):base("effects-smoke")
	{
		wpos.x=x1;
		wpos.y=y1;
		
		color=new Color(0.45f,0.45f,0.45f);
		alpha*=0.6f;
		scale = 1.0f;
		targetX=wpos.x;
		xvel=0;
		
		x=x1;
		y=y1;
	}
		
	public Smoke(Game1 g, float x1, float y1, float SizeX, float SizeY, float target, float Duration, float xvelocity):base("effects-smoke")
	{
		wpos.x = x1;
		wpos.y = y1;
		x = x1;
		y = y1;
		
		color=new Color(0.45f,0.45f,0.45f);
		alpha*=0.6f;
	
		scaleX = SizeX;
		scaleY = SizeY;
		
		targetX=target;
		duration=Duration;
		xvel=xvelocity;
	}
	public bool IsDone
	{
		get
		{
			return y>(Game1.HHEIGHT + 2) || alpha<0.008f;
		}
	}
	
	public float Duration
	{
		set
		{
			duration=value;
		}
	}
		
	public void EndMe()
	{
		color *= 0.0f;
	}
		
	public void Update(float dtime)
	{
		wpos.y+=60*dtime;
		
		if(wpos.x<targetX)
		{
			wpos.x=Math.Min(targetX,wpos.x+xvel*dtime*60);
		}
		else if(wpos.x>targetX)
		{
			wpos.x=Math.Max(targetX,wpos.x-xvel*dtime*60);
		}
		
		
		duration-=dtime;
		if(duration<=0)
		{
			alpha*=0.9f;
		}
		
		x=wpos.x;y=wpos.y;
	}
		
	public void SetDrawPos(Vector2 parentpos)
	{
		x = wpos.x - parentpos.x;
		y = wpos.y - parentpos.y;
	}
}
