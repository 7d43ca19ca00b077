/*
 * Simulates one tail segment as a damped point pulled by gravity and the owner's momentum, then
 * held a fixed distance from the previous segment. Owners update the segments in order, then call
 * SetDrawPos.
 */
using UnityEngine;

public class Tail : FContainer
{
    private Vector2 force;
    private Vector2 pos;
    private FSprite img;

    static float DISTANCE = 4f, FRIC = 0.9f, GRAV = 7f, SPRING = 0.1f;

    public Tail(int i, Vector2 initpos)
    {
        img = new FSprite("hats-slugcattail" + i);
        AddChild(img);
        pos = initpos;
    }

    public Color color
    {
        get
        {
            return img.color;
        }
        set
        {
            img.color = value;
        }
    }

    public Vector2 Position
    {
        get
        {
            return pos;
        }
        set
        {
            pos = value;
        }
    }

    public void Update(float dtime, Vector2 anchor, Vector2 momentum)
    {
        force.x -= (1 - FRIC) * 60 * dtime * force.x;
        force.y -= (1 - FRIC) * 60 * dtime * force.y;

        force.y -= GRAV * dtime;
        force += momentum * SPRING;

        Position += force * 60 * dtime;
        if (anchor == Position)
        {
            y -= 4;
        }
        else if ((anchor - Position).magnitude != DISTANCE)
        {
            // The stretch feeds back into force and the point is snapped to 4 units away: anchor
            // (0,0) and position (0,-6) add (0,0.2) to force and reset position to (0,-4).
            float m = (anchor - Position).magnitude - DISTANCE;
            force += (anchor - Position).normalized * m * SPRING;
            Position = anchor - (anchor - Position).normalized * DISTANCE;
        }
    }
    public void SetDrawPos(Vector2 dpos)
    {
        // Converts pos, kept in the owner's space, to coordinates relative to dpos.
        x = pos.x - dpos.x;
        y = pos.y - dpos.y;
    }
}
