using UnityEngine;
using System;

#region File "WaveImage.cs"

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

	public float Traveled;
	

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
        this.Traveled = 0.0f;
        
        // Pre-advances the bob by phase seconds so images created together move out of step.
        Float(phase);
	}

    /// <summary>
    /// Advances the bob by dtime seconds. Longer steps are split into 1/60 s pieces so acceleration
    /// and the turn at Amplitude behave the same at any frame rate; 0.04 s runs two 1/60 steps,
    /// then about 0.0067 s.
    /// </summary>
    void Float(float dtime)
    {
        for (float t = 1.0f / 60.0f; dtime > t; dtime-=t)
            Float(t);

        // Remove the previous offset before applying the new one, so y stays relative to the rest
        // position.
        y += offset;

        if (dir == -1 && velocity >= -maxspeed)
            velocity = Math.Max(-maxspeed, velocity - speed * 60 * dtime);
        else if (dir == 1 && velocity <= maxspeed)
            velocity = Math.Min(maxspeed, velocity + speed * 60 * dtime);

        offset += velocity * 60.0f * dtime;
        // Turns only once offset passes Amplitude on the side it is heading toward.
        if (dir * offset > Amplitude)
            dir *= -1;

        y -= offset; 
    }
	
	public void Update(float dtime)
	{
        float time;

        // Waits 1.5 s before sliding, unless Traveled is already positive.
        if (idled >= 1.5f || Traveled > 0.0f)
            time = dtime * 1200;
        else
        {
            time = 0.0f;
            idled += dtime;
        } 

        // A positive Traveled caps the slide so it stops after exactly that distance. Otherwise it
        // moves 1200 per second, e.g. 24 in a 0.02 s frame.
        if (Traveled > 0.0f)
            time = Math.Min(time, Traveled);

        this.x -= time;
        this.Traveled -= time;

        Float(dtime);
	}

}
#endregion 

#region File "IntervalTimer.cs"

public class SystemTimer
{
    private double mStartTime;
    private double mLastTime;
    private double mPauseTime;
    
    private bool mPaused;
    
    public SystemTimer()
    {
        Start();
    }
    
    public bool paused
    {
        get { return mPaused; }
        set { if (value) Pause();
               else Unpause(); }
    }
    
    private double systemTime
    {
        get { return Time.realtimeSinceStartup; } 
    }    
    
    public float elapsedTime
    {
        // While paused, the reading stays at the moment of pausing.
        get { if (paused) return (float)(mPauseTime - mStartTime);
              return (float)(systemTime - mStartTime); }
    }
    
    public float Update()
    {
        if (paused)
            return 0.0f;
        
        double systemNow = systemTime;
        double elapsed = systemNow - mLastTime;
        mLastTime = systemNow;
        return (float)elapsed;
    }
    
    public void Start()
    {
        mStartTime = systemTime;
        mLastTime = mStartTime;
    }
    
    public void Pause()
    {
        if (mPaused) return;
        
        mPauseTime = systemTime;
        mPaused = true;
    }
    
    public void Unpause()
    {
        if (!mPaused) return;
        
        // Push mLastTime forward by the paused span so the next Update does not count it.
        mLastTime = mLastTime + (systemTime - mPauseTime); 
        mPaused = false;
    }
}


public class IntervalTimer
{
    private SystemTimer mTimer;
    
    private float mElapsed;
    private float mPeriod;
    
    public IntervalTimer(float period)
    {
        mTimer = new SystemTimer();
        mElapsed = 0.0f;
        mPeriod = period;
    }
    
    public float period
    {
        get { return mPeriod; }
    }
    
    public bool paused
    {
        get { return mTimer.paused; }
        set { mTimer.paused = value; }
    }
    
    public int Update()
    {
        mElapsed = mElapsed + mTimer.Update();
        
        int intervals = (int)(mElapsed / mPeriod);
        
        // Carry the remainder: with period 0.5, 1.2 s elapsed returns 2 and keeps 0.2.
        mElapsed = mElapsed - intervals*mPeriod;
        
        return intervals;
    }

    public void Pause()
    {
        mTimer.Pause();
    }

    public void Unpause()
    {
        mTimer.Unpause();
    }
    
}
#endregion 

#region File  "FLabel.cs" 
public enum FLabelAlignment {
    Center,
    Left,
    Right,
    Custom
}
#endregion 

#region File "FLetterQuad.cs"

public struct FLetterQuadLine
{
    public Rect bounds;
    public int letterCount;
    public FLetterQuad[] quads;
}
#endregion 

#region "FTypes.cs"

public interface FMultiTouchableInterface
{
    void HandleMultiTouch(FTouch[] touches);
}


public interface FRenderableLayerInterface
{
    void Update(int depth);
}


public interface FSingleTouchableInterface
{
    bool HandleSingleTouchBegan(FTouch touch);
    void HandleSingleTouchMoved(FTouch touch);
    void HandleSingleTouchEnded(FTouch touch);
    void HandleSingleTouchCanceled(FTouch touch);

    int touchPriority { get; }
}


public struct FStageTransform
{
    public Vector3 position;
    public Quaternion rotation;
    public Vector3 localScale;
}


public struct FTouch
{
    public int fingerId;
    public Vector2 position;
    public Vector2 deltaPosition;
    public float deltaTime;
    public int tapCount;
    public TouchPhase phase;
}
#endregion // "FTypes.cs"
