/*
 * Bullet that bobs vertically. Its y speed accelerates by dir, and dir flips once the accumulated
 * offset passes 1 unit on dir's side, before normal movement.
 */
using UnityEngine;

public class BulletGhostFlame : Bullet
{
	float offset, yvel;
	int dir;
	
	public BulletGhostFlame(Game1 g, int id, Vector2 position, float amplitude) : base(g, id, position)
	{
		offset = 0;
		dir = (amplitude > 0 ? -1 : 1);
		yvel = amplitude;
	}

    public override void Update(float dtime)
    {
        y += yvel * 60 * dtime;
		offset += yvel * 60 * dtime;
		yvel += 0.22f * dir * 60 * dtime;
		if(offset * dir > 1)
			dir *= -1;
		
		base.Update(dtime);
    }
}
