/*
 * Draws a sprite that bobs up and down while sliding left. Float keeps y at a base height minus an
 * offset that swings a little past ±Amplitude. Update waits 1.5 s, then moves x left 1200 per
 * second, or only the rest of ToTravel when that is positive, until Done.
 */
using UnityEngine;
using System;

public class WaveImage : FSprite
{
	private int dir;
	private float offset;
	private float speed;
	private float velocity;

	private static float maxspeed = 3.0f;
	
	private float idled;
	
	public float Spacing;
	public float Amplitude;

	public float ToTravel;
	

	public bool Done
	{ get { return this.x < -Game1.WIDTH - this.width/2; } }
	
	
	public WaveImage(string name, float spacing, float phase, int height, float rate): base(name)
	{
		this.Amplitude = height;
		
		this.Spacing = spacing;
		
		this.speed = rate;
		this.dir = -1;
        this.offset = 0.0f;
        this.velocity = -maxspeed;

        this.idled = 0.0f;
        this.ToTravel = 0.0f;
        
        // Runs the bob ahead by phase seconds before the first frame.
        Float(phase);
	}

    void Float(float dtime)
    {
        // Splits long steps into 1/60 s ones, so 0.04 s runs two full steps and then the 0.0067 s
        // left.
        for (float t = 1.0f / 60.0f; dtime > t; dtime-=t)
            Float(t);

        y += offset;

        if (dir == -1 && velocity >= -maxspeed)
            velocity = Math.Max(-maxspeed, velocity - speed * 60 * dtime);
        else if (dir == 1 && velocity <= maxspeed)
            velocity = Math.Min(maxspeed, velocity + speed * 60 * dtime);

        offset += velocity * 60.0f * dtime;
        // Flips direction once the offset passes Amplitude on the side it is moving to; velocity
        // then turns at speed per 1/60 s step, so the swing overshoots.
        if (dir * offset > Amplitude)
            dir *= -1;

        y -= offset; 
    }
	
	public void Update(float dtime)
	{
        float slide;

        // Waits 1.5 s before sliding, unless ToTravel is already positive.
        if (idled >= 1.5f || ToTravel > 0.0f)
            slide = dtime * 1200;
        else
        {
            slide = 0.0f;
            idled += dtime;
        } 

        // A positive ToTravel caps the slide so it stops after exactly that distance. Otherwise it
        // moves 1200 per second, e.g. 24 in a 0.02 s frame.
        if (ToTravel > 0.0f)
            slide = Math.Min(slide, ToTravel);

        this.x -= slide;
        this.ToTravel -= slide;

        Float(dtime);
	}

}
