/*
 * Boss base: stores the starting hp and the BossWave to notify, and makes SuckIt a no-op.
 */
using UnityEngine;

public class BossShip : Ship
{
	protected BossWave bossstage;
	protected int bossscore;

	public BossShip(Game1 g, float inithp) : base(g)
	{
		hp = inithp;
	}

	public void SetBossStage(BossWave bs)
    {
		bossstage = bs;
    }

	public override void SuckIt(Vector2 dest) { }
	public virtual void Flee() { }
}
