/*
 * SystemTimer measures time from Time.realtimeSinceStartup, which Host advances by 1/60 s a frame,
 * and can be paused; IntervalTimer adds up its per-call deltas and returns how many whole periods
 * have passed, carrying the remainder into later calls.
 */
using UnityEngine;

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
        // Pause and Unpause ignore repeats, so setting the same value twice changes nothing.
        set { if (value) Pause();
               else Unpause(); }
    }
    
    private double systemTime
    {
        get { return Time.realtimeSinceStartup; } 
    }    
    
    public float elapsedTime
    {
        // elapsedTime freezes while paused; after Unpause it includes the paused span, because
        // only mLastTime is shifted.
        get { if (paused) return (float)(mPauseTime - mStartTime);
              return (float)(systemTime - mStartTime); }
    }
    
    /// <summary>
    /// Returns the seconds since the last Update or Start, and 0 while paused.
    /// </summary>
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
        
        // Moving mLastTime forward by the pause leaves it out: last at 10 s, paused 11 to 15,
        // mLastTime becomes 14, so an Update at 15.5 returns 1.5.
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
        
        // With period 0.5 and 1.3 s accumulated, this returns 2 and keeps 0.3 for the next call.
        int intervals = (int)(mElapsed / mPeriod);
        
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
