/*
 * A floating dressing-room prop that bobs up and down while idle, kept between y 10 and 60. A
 * collision swaps its frame and plays a scale pulse: 0.9, up to 1.15, down to 1 with the first
 * frame restored, down to 0.9, then back to 1, before bobbing resumes.
 */
using System;
using UnityEngine;

public class ChangeRoom : Ship {
	
	private float stateticker;
	private float floatvelocity;
	private int floatdir;
	
	public ChangeRoom(Game1 g) : base(g) {
		IMG = new AniManager("lobby-dressing", 2);
		IMG.AddBasicPose(2, 1);
		AddChild(IMG);
		state = 0;
		floatvelocity = 0;
		floatdir = 1;
	}
	
	public override Rect gHitbox() {
		return new Rect(x - 5, y - 10, 10, 30);
	}
	
	public override void Collision(Ship s) {
		
		state = 1;
		game.sfx.Play("closetswitch");
		
	}
	
	public override void Update(float dtime) {
		
		
		if(state == 0) {
			
			// Speed changes by a fixed 0.013 per update, not scaled by dtime, and reverses
			// direction once it reaches 0.6 either way.
			floatvelocity = Math.Min(0.6f, floatvelocity + floatdir * 0.013f);
			if(floatvelocity * floatdir >= 0.6f) {floatdir *= -1;}
			
			y += floatvelocity;
			y = Mathf.Max(10, Mathf.Min(60, y));
			return;
		}
		
		if(state == 1) {
			IMG.CurrentFrame = 1;
			state++;
			scale = 0.9f;
			return;
		}
		
		if(state == 2) {
			scale = Mathf.Min(1.15f, scale + dtime * 1.75f);
			if(scale == 1.15f) {state++;}
			return;
		}
		
		if(state == 3) {
			scale = Mathf.Max(1f, scale - 1.5f * dtime);
			if(scale == 1f) {
				state++;
				IMG.CurrentFrame = 0;
			}
			return;
		}
		
		if(state == 4) {
			scale = Mathf.Max(0.9f, scale - dtime);
			if(scale == 0.9f) {state++;}
			return;
		}
		
		if(state == 5) {
			scale = Mathf.Min(1f, scale + dtime);
			if(scale == 1f) {state = 0;}
		}
		
	}
	
}
