using System;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// Animated sprite. Frames are atlas elements named spritename + frame number (frame count 0 means
/// the single element spritename). A pose is a list of frames, each shown for its own time in
/// seconds; poses are numbered in the order they are added and the first one added is current.
/// </summary>
public class AniManager : FSprite
{
    public enum MODE { LOOP, ONCE, THEREANDBACK }

    private string spritename;
    private int framecount;

    private List<int[]> poseframes = new List<int[]>();
    private List<float[]> posetimes = new List<float[]>();

    private MODE mode = MODE.LOOP;
    private int pose;
    private int position;
    private int direction = 1;
    private int frame;
    private float ticker;
    private bool finished;

    public AniManager(string name) : this(name, 0)
    {
    }

    public AniManager(string name, int frames) : base(frames > 0 ? name + "0" : name)
    {
        spritename = name;
        framecount = frames;
    }

    /// <summary>
    /// The frame number being shown, not its position in the pose. Setting it shows that frame at
    /// once and, if the current pose has it, carries on playing from its entry.
    /// </summary>
    public int CurrentFrame
    {
        get
        {
            return frame;
        }
        set
        {
            if (poseframes.Count > 0)
            {
                int index = Array.IndexOf(poseframes[pose], value);
                if (index >= 0)
                {
                    position = index;
                    ticker = 0f;
                }
            }
            ShowFrame(value);
        }
    }

    public int CurrentPose
    {
        get
        {
            return pose;
        }
    }

    /// <summary>
    /// Seconds spent in the current entry of the pose.
    /// </summary>
    public float CurrentTicker
    {
        get
        {
            return ticker;
        }
    }

    /// <summary>
    /// True in ONCE mode once the last entry is reached; that entry stays shown. SetPose clears it.
    /// </summary>
    public bool AnimationFinished
    {
        get
        {
            return finished;
        }
    }

    /// <summary>
    /// Frames 0 to frames - 1, each shown for time seconds.
    /// </summary>
    public void AddBasicPose(int frames, float time)
    {
        AddBasicPose(0, frames - 1, time);
    }

    /// <summary>
    /// Frames startFrame to endFrame inclusive, each shown for time seconds.
    /// </summary>
    public void AddBasicPose(int startFrame, int endFrame, float time)
    {
        int[] list = new int[endFrame - startFrame + 1];
        float[] times = new float[list.Length];
        for (int i = 0; i < list.Length; i++)
        {
            list[i] = startFrame + i;
            times[i] = time;
        }
        AddPoseEntries(list, times);
    }

    /// <summary>
    /// frames is a comma list such as "0,1,2,1", with one time in seconds per entry.
    /// </summary>
    public void AddPose(string frames, params float[] times)
    {
        string[] parts = frames.Split(',');
        int[] list = new int[parts.Length];
        for (int i = 0; i < parts.Length; i++)
        {
            list[i] = int.Parse(parts[i].Trim(), CultureInfo.InvariantCulture);
        }
        AddPoseEntries(list, times);
    }

    /// <summary>
    /// Both frames and times are comma lists, for example AddPose("0,0", "1,1").
    /// </summary>
    public void AddPose(string frames, string times)
    {
        string[] parts = times.Split(',');
        float[] list = new float[parts.Length];
        for (int i = 0; i < parts.Length; i++)
        {
            list[i] = float.Parse(parts[i].Trim(), CultureInfo.InvariantCulture);
        }
        AddPose(frames, list);
    }

    private void AddPoseEntries(int[] frames, float[] times)
    {
        poseframes.Add(frames);
        posetimes.Add(times);
        // The first pose added becomes current and shows its first entry.
        if (poseframes.Count == 1)
        {
            SetPose(0);
        }
    }

    /// <summary>
    /// Starts pose from its first entry, even if it is already the current pose.
    /// </summary>
    public void SetPose(int pose)
    {
        this.pose = pose;
        position = 0;
        ticker = 0f;
        direction = 1;
        finished = false;
        ShowFrame(poseframes[pose][0]);
    }

    /// <summary>
    /// Switches pose without restarting: frame is the frame the old pose shows, and the new pose
    /// continues from the same position with ticker seconds already spent in that entry.
    /// </summary>
    public void SetPose(int pose, int frame, float ticker, int direction)
    {
        int index = position;
        if (this.frame != frame)
        {
            index = Math.Max(0, Array.IndexOf(poseframes[this.pose], frame));
        }
        this.pose = pose;
        position = index % poseframes[pose].Length;
        this.ticker = ticker;
        this.direction = direction;
        finished = false;
        ShowFrame(poseframes[pose][position]);
    }

    public void SetMode(MODE mode)
    {
        this.mode = mode;
    }

    /// <summary>
    /// Changes the element names and keeps the poses and where playback is.
    /// </summary>
    public void SetSprite(string name, int frames)
    {
        spritename = name;
        framecount = frames;
        ShowFrame(frame);
    }

    /// <summary>
    /// Advances the current pose by dtime seconds.
    /// </summary>
    public void Update(float dtime)
    {
        if (poseframes.Count == 0)
        {
            return;
        }

        int[] frames = poseframes[pose];
        float[] times = posetimes[pose];
        ticker += dtime;
        while (ticker >= times[position])
        {
            if (mode == MODE.ONCE && position == frames.Length - 1)
            {
                // The last entry is held.
                ticker = times[position];
                break;
            }

            ticker -= times[position];
            if (mode == MODE.THEREANDBACK && frames.Length > 1)
            {
                // Plays 0, 1, ..., last, ..., 1, 0, 1, ... without repeating the end entries.
                if (position + direction < 0 || position + direction >= frames.Length)
                {
                    direction = -direction;
                }
                position += direction;
            }
            else
            {
                position = (position + 1) % frames.Length;
            }
        }

        if (mode == MODE.ONCE && position == frames.Length - 1)
        {
            finished = true;
        }

        if (frames[position] != frame)
        {
            ShowFrame(frames[position]);
        }
    }

    private void ShowFrame(int newframe)
    {
        frame = newframe;
        SetElementByName(framecount > 0 ? spritename + newframe : spritename);
    }
}
