/*
 * Torpedo enemy that runs along its launch direction, brakes, then picks a player and heads for
 * them. State 0 slows the vertical speed until it is below 0.5, chooses a heading and target
 * angle, and moves to state 1, where the sprite turns toward that angle while the speed grows.
 * Bubbles trail it, but type 2 drops them only in state 1.
 */
using System;
using UnityEngine;

public class Torpedo : Ship
{
	private int id;
	private float bubbleticker;
	private float targetrotation;
	private float speedmodifier;
	
	public Torpedo (Game1 g, int dir, Vector2 position, int type, float accel) : base (g)
	{
		id = type;
		
		if (id == 1)
		{
			IMG = new AniManager("bullets-sub", 2);
		}
		else if (id == 2)
		{
			IMG = new AniManager("bullets-resub", 2);
		}
		
		IMG.AddBasicPose(2, 0.067f);
		AddChild(IMG);
		
		hp = 3f;
		
		if (dir == 1)
		{
			velocity = new Vector2(0f, 3f);
			IMG.rotation = 360f;
		}
		else
		{
			velocity = new Vector2(0f, -3f);
			IMG.rotation = 180f;
		}
		
		state = 0;
		score = 0;
		confetti = 8;
		
		pos = position;
		
		bubbleticker = 0.1f;
		
		speedmodifier = accel;
	}
	
	private void CreateBubble()
	{
		if (id == 1)
		{
			wavestage.AddImage(new ImageEffect(game, 8, pos, new Vector2(velocity.x / 4f, -1f), 1f), false);
		}
		else if (id == 2)
		{
			wavestage.AddBullet(new Bullet(game, 13, pos));
		}
	}
	
	public override void Update(float dtime)
	{
		base.Update(dtime);
		
		IMG.Update(dtime);
		if (id != 2 || state == 1)
		{
			bubbleticker = Mathf.Max(0f, bubbleticker - dtime);
		}
		
		if (bubbleticker == 0f)
		{
			CreateBubble();
			// Refilling to 0.09 s gives about eleven spawns a second.
			bubbleticker = 0.09f;
		}
		
		if (delay > 0f)
		{
			return;
		}
		
		if (state == 0)
		{
			// Speed shrinks by 2.4 times itself per second, so from 3 it falls below 0.5 after
			// roughly 0.75 s.
			velocity.y -= 2.4f * velocity.y * dtime;
			
			pos += velocity * 60f * dtime;
			
			if (Math.Abs(velocity.y) < 0.5f)
			{
				Player p = game.PickPlayer();
				Vector2 aim = Game1.GetAngle(p.Position, pos);
				
				// A positive aim.x gives a straight vertical run toward the player's side.
				// Otherwise it goes left if the player is invisible, or else along aim at speed
				// 1.5 with one of five sprite angles, a marker and a sound.
				if (aim.x > 0)
				{
					if (aim.y > 0)
					{
						velocity = new Vector2(0f, 1f);
						targetrotation = 0f;
					}				
					else
					{
						velocity = new Vector2(0f, -1f);
						targetrotation = 180f;
					}
				}
				else
				{
					if (p.Invisible)
					{
						velocity = new Vector2(-1f, 0f);
						targetrotation = 270f;
					}
					else
					{
						velocity = aim.normalized * 1.5f;
						
						if (aim.x >= -0.25f && aim.y < 0)
						{
							targetrotation = 180f;
						}
						else if (aim.x >= -0.94f && aim.y < 0)
						{
							targetrotation = 225f;
						}
						else if (aim.x >= -0.25f && aim.y > 0)
						{
							targetrotation = 360f;
						}
						else if (aim.x >= -0.94f && aim.y > 0)
						{
							targetrotation = 315f;
						}
						else
						{
							targetrotation = 270f;
						}
					
						wavestage.AddImage(new ImageEffect(game, 21, p.Position, Vector2.zero, 1f), true);
						
						game.sfx.Play("targetnoise");
					}
				}
				state++;
			}
		}
		else if (state == 1)
		{
			// Turns at 720 degrees per second, clamped onto the target. Angles compare as plain
			// numbers, so going from 180 to 270 turns +90 in 0.125 s.
			if (IMG.rotation != targetrotation)
			{
				if (IMG.rotation > targetrotation)
				{
					IMG.rotation = Math.Max(targetrotation, IMG.rotation - 720f * dtime);
				}
				else
				{
					IMG.rotation = Math.Min(targetrotation, IMG.rotation + 720f * dtime);
				}
				
				if (IMG.rotation == targetrotation)
				{
					game.sfx.Play("torpedo" + (game.rand.Next(3)+1));
				}
			}
			
			// Growth in proportion to the current speed makes the acceleration exponential, faster
			// for type 1 and scaled by speedmodifier.
			velocity += velocity * dtime * (id == 1 ? 3f : 2.1f) * speedmodifier;
			pos += velocity * 60f * dtime;
		}
	}
}
