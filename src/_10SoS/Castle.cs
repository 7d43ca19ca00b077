/*
 * Ship that ignores damage and destruction, never finishes and always collides. Its hitbox is a
 * 20-unit strip spanning the screen width just below the bottom edge.
 */
using UnityEngine;

namespace _10SoS
{
    public class Castle : Ship
    {
        public Castle(Game1 g) : base(g)
        {
            pos = Vector2.zero;
			hp = 99999;
        }

        public override void Destroy(){}

        public override bool CanCollide()
        {
            return true;
        }

        public override void Damage(float dmg, bool isboss, int pid)
        {
        }

        public override bool IsDone() {
			return false;
		}

        public override Rect gHitbox()
        {
            return new Rect(-Game1.HWIDTH, -Game1.HHEIGHT - 20f, Game1.WIDTH, 20);
        }

        public override void Update(float dtime)
        {
        }
    }
}
