/*
 * Id-15 ghost head that keeps accelerating leftward. While more than 5 units right of the target
 * player, it sets its y speed to a sixtieth of the height gap and tilts 45 degrees at steep
 * speeds.
 */
using System;
using UnityEngine;

public class BulletGhostHead : Bullet
{
	const float SLANT = 1.25f;
	Player pc;
	public BulletGhostHead(Game1 g, Vector2 position, Player target) : base(g, 15, position)
	{
		pc = target;
		velocity = new Vector2(-3.5f, 0);
	}
	
    public override void Update(float dtime)
    {
		float dy = pc.Position.y - pos.y;
		if(pc.Position.x + 5 > pos.x)
			dy = 0;
		else
			velocity.y = dy / 60;
		if(velocity.y <= -SLANT)
			rotation = -45;
		else
			if(velocity.y >= SLANT)
				rotation = 45;
			else
				if(Math.Abs(velocity.y) < SLANT)
					rotation = 0;
		
		velocity.x -= 2 * dtime;
		
		base.Update(dtime);
    }
}
