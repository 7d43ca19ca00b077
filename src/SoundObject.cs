/*
 * Wraps one Unity AudioSource on its own GameObject. RWSound uses it for short effects and,
 * through LoadNewBGM, as its reusable music player. The constructor gets its clip through
 * RWSound's shared cache, while LoadNewBGM loads straight from Resources and unloads the clip it
 * replaces. Update steers the stereo pan through a queue of target positions at a fixed rate.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml.Serialization;
using SDL2;

public class SoundObject
{
    private GameObject _gameObject;
    public AudioSource soundsource;
    private float pan;
    private float rate;
    public List<float> destinations;
    public string fullPath;
    private float volume;
    public string tag;

    public SoundObject(RWSound snd, float vol, float initpos, float panrate, string sfxpath, string name, List<float> dests)
    {
        volume = vol;
        pan = initpos;
        rate = panrate;
        destinations = dests;
        tag = name;
        _gameObject = new GameObject(sfxpath);
        soundsource = _gameObject.AddComponent<AudioSource>();
        fullPath = RWSound.resourcePrefix + sfxpath;
        // A panLevel of 0 makes the source fully 2D, so the pan value alone places it left or
        // right.
        soundsource.panLevel = 0f;
        soundsource.pan = pan;
        soundsource.volume = vol;
        soundsource.name = name;
        soundsource.clip = snd.GetAudioClip(fullPath);
        soundsource.loop = false;
    }

    public void LoadNewBGM(string sfxpath, float vol, bool doesloop)
    {
        // Stopping first and zeroing time makes the new clip start from its beginning. If the load
        // fails, the old clip stays assigned with these new settings.
        Stop();
        
        fullPath = RWSound.resourcePrefix + sfxpath;
        soundsource.panLevel = 0f;
        soundsource.pan = pan;
        soundsource.loop = doesloop;
        volume = vol;
        soundsource.volume = vol;
        soundsource.time = 0f;
        AudioClip sfx = Resources.Load(fullPath) as AudioClip;
        if (sfx == null)
        {
            Debug.Log("Couldn't find sound at: " + fullPath);
        }
        else
        {
            if (soundsource.clip != null)
            {
                // The replaced clip is unloaded before the new one is assigned.
                Resources.UnloadAsset(soundsource.clip);
            }
            soundsource.clip = sfx;
            soundsource.pitch = 1.0f;
        }
    }

    public float Volume
    {
        set
        {
            volume = value;
            soundsource.volume = volume;
        }
        get
        {
            return volume;
        }
    }

    public float Pan
    {
        set
        {
            pan = value;
            soundsource.pan = pan;
        }
        get
        {
            return pan;
        }
    }

    public string Name
    {
        set
        {
            tag = value;
        }
        get
        {
            return tag;
        }
    }

    public bool Done
    {
        get
        {
            // A source that was never started, or is paused, also counts as done, and
            // RWSound.Update then destroys it.
            return soundsource == null || !soundsource.isPlaying;
        }
    }

    public void DestroyMe()
    {
        UnityEngine.Object.Destroy(_gameObject);
    }

    public void Loop()
    {
        soundsource.loop = true;
    }

    public void Play()
    {
        soundsource.Play();
    }

    public void Pause()
    {
        soundsource.Pause();
    }

    public void Unpause()
    {
        Play();
    }

    public void Stop()
    {
        soundsource.Stop();
    }

    public void Update(float dtime)
    {
        // Moves pan toward the first destination at rate per second, then drops that entry and
        // heads for the next. Starting at 0 with rate 1 and [0.5, -0.5], pan reaches 0.5 after 0.5
        // s and -0.5 one second later.
        if(destinations.Count > 0)
        {
            if(destinations[0] > soundsource.pan)
            {
                soundsource.pan = Mathf.Min(destinations[0], soundsource.pan + rate * dtime);
            }
            else if(destinations[0] < soundsource.pan)
            {
                soundsource.pan = Mathf.Max(destinations[0], soundsource.pan - rate * dtime);
            }

            pan = soundsource.pan;
            // Min and Max clamp the last step onto the target, so this exact comparison succeeds.
            if(destinations[0] == soundsource.pan)
            {
                destinations.RemoveAt(0);
            }
        }
    }
}
