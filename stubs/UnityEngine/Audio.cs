// Plain stand-in for the Unity engine's API (audio and resources), written from the game's callers.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length;
    }

    public static class Resources
    {
        // The audio files are missing art: an "audio/" path gives a silent clip named by its path, as
        // long as a track (three minutes) for music in bgm/, vrc6/ and boogm/, 2 seconds otherwise.
        public static Object Load(string path)
        {
            if (path.StartsWith("audio/"))
            {
                bool music = path.StartsWith("audio/bgm/") || path.StartsWith("audio/vrc6/") || path.StartsWith("audio/boogm/");
                return new AudioClip { name = path, length = music ? 180f : 2f };
            }
            return null;
        }

        public static void UnloadAsset(Object assetToUnload)
        {
        }
    }

    // Plays on the host's clock (AdvanceAll); nothing is heard.
    public class AudioSource : Component
    {
        public AudioClip clip { get; set; }
        public bool isPlaying { get; private set; }
        public bool loop { get; set; }
        public float pan { get; set; }
        public float panLevel { get; set; }
        public float pitch { get; set; } = 1f;
        public float volume { get; set; } = 1f;
        public float time { get; set; }

        public void Play()
        {
            if (clip != null)
            {
                isPlaying = true;
            }
        }

        public void Pause()
        {
            isPlaying = false;
        }

        public void Stop()
        {
            isPlaying = false;
            time = 0f;
        }

        // Called by the host once a frame: every playing source on a live GameObject moves on by dtime.
        public static void AdvanceAll(float dtime)
        {
            foreach (AudioSource source in GetPlaying())
            {
                source.time += dtime;
                if (source.time >= source.clip.length)
                {
                    if (source.loop)
                    {
                        source.time %= source.clip.length;
                    }
                    else
                    {
                        source.Stop();
                    }
                }
            }
        }

        // The sources now playing on live GameObjects.
        public static AudioSource[] GetPlaying()
        {
            List<AudioSource> playing = new List<AudioSource>();
            foreach (GameObject gameObject in GameObject.live)
            {
                foreach (Component component in gameObject.components)
                {
                    AudioSource source = component as AudioSource;
                    if (source != null && source.isPlaying)
                    {
                        playing.Add(source);
                    }
                }
            }
            return playing.ToArray();
        }
    }

    public class AudioListener : Component
    {
    }

    public class AudioLowPassFilter : Component
    {
        public float cutoffFrequency { get; set; }
    }

    public class AudioHighPassFilter : Component
    {
        public float cutoffFrequency { get; set; }
    }
}
