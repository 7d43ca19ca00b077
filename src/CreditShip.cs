/*
 * A credits ship showing one letter's image flies right to left in a widening vertical wave and
 * tallies credits when destroyed.
 */
using UnityEngine;

public class CreditShip : Ship {

	float limit;
	int dir;
	
	public CreditShip(Game1 g, char letter, float initdelay, bool quickly) : base(g){
		
		int index;
		
		if (letter == '!')
			index = 26;
		else if (letter > '@' && letter < '[')
			index = letter - 'A';
		else
			index = 27; // question mark (unknown)
		
		IMG = new AniManager("ships-credits" + index, 0);
		IMG.AddBasicPose(1, 1f);
		
		AddChild(IMG);
		
		pos = new Vector2(Game1.HWIDTH + 16, -40);
		hp = 2;
		limit = 1.5f;
		velocity = new Vector2((quickly) ? -9 : -4, -limit);
		
		confetti = 8;
		score = 1;
		
		delay = initdelay;
		dir = -1;
	}
	
	public override bool IsDone()
	{
		return x < -Game1.HWIDTH - 40;
	}
	
	public override void Destroy()
	{
		base.Destroy();
		
		game.achievements.TallyCredits();
	}
	
	public override void Collision(Ship s) {}
	
	public override void UpdateCredits(float dtime)
	{
		base.Update(dtime);
		
		if (delay > 0)
			return;
		
		// Vertical speed changes by 0.15 per 60 Hz frame and the direction reverses once speed
		// passes limit, which grows by 0.15 each time. Example: -1.5 reaches -1.65, dir flips and
		// limit becomes 1.65.
		velocity.y += 0.15f * dir * 60 * dtime;
		if (velocity.y * dir > limit) {
			dir = -dir;
			limit += 0.15f; }
		
		pos += velocity * (1f - ailments[1]) * 60 * dtime;
		
		DrawLogic();
	}
}
