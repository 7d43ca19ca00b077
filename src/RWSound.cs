/*
 * Manages game audio through one reused music SoundObject and a list of short-lived effect
 * SoundObjects. Loaded clips are cached in a static dictionary shared by every instance. Update
 * must run each frame: it clears the per-frame effect list, rewinds intro-style music past its
 * loop point, destroys finished effects and steps the music volume toward a target set by DimMusic
 * or FadeoutBGM. PlayRandomSong picks a track number, filtered by the next boss and recent
 * history, and passes it to PlayBGM or PlayWarpedBGM.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class RWSound
{
    private List<SoundObject> sounds;
    private SoundObject bgm;
    private static GameObject _gameObject;
    public static string resourcePrefix = "audio/";
    /// <summary>
    /// Keys are full paths including resourcePrefix. Clips that failed to load are never stored, so
    /// they are looked up again on each request.
    /// </summary>
    private static Dictionary<string, AudioClip> _soundClips = new Dictionary<string, AudioClip>();
    /// <summary>
    /// Per-effect multipliers applied in Play; any effect not listed uses 1.
    /// </summary>
    private Dictionary<string,float> sfxvolumes;
    private Game1 game;

    /// <summary>
    /// Update moves volume toward targetvolume by rate units per second. duration is how long to
    /// hold once there, and -1 means stop the music on arrival.
    /// </summary>
    private float volume;
    private float targetvolume;
    private float rate;
    private float duration;

    private float bgmvol;
    private float sfxvol;

    /// <summary>
    /// Set by PlayBGMWithIntro. Once playback passes introlength + looplength seconds, Update jumps
    /// back looplength seconds, so the intro is heard only once.
    /// </summary>
    private float introlength;
    private float looplength;

    /// <summary>
    /// Random songs are numbered 1 to Tracks. TrackWindow is how many recent picks PlayRandomSong
    /// refuses to repeat.
    /// </summary>
    private static int Tracks = 18;
    private static int TrackWindow = 3;
    /// <summary>
    /// Tracks PlayRandomSong excludes while NextBoss is 0, 1 to 2, and 3 to 5 respectively.
    /// </summary>
    private List<int> LockedBoss1;
    private List<int> LockedBoss2;
    private List<int> LockedBoss3;
    private List<int> rollingtracks;
    /// <summary>
    /// Effect names already played since the last Update. Play ignores repeats, so an effect
    /// triggered many times in one frame is heard once.
    /// </summary>
    private List<string> framesounds;

    private bool paused;
    private bool mutesfx;
    private bool hasintro;
    private bool warped;

    public RWSound(Game1 g)
    {
        game = g;
        sounds = new List<SoundObject>();
        // Only the first instance creates the listener object. Every instance does the setup below.
        if(_gameObject == null)
        {
            _gameObject = new GameObject("Sound Manager");
            _gameObject.AddComponent<AudioListener>();
        }

        framesounds = new List<string>();
        paused = false;
        bgmvol = 1;
        sfxvol = 1;
        LockedBoss1 = new List<int>();
        LockedBoss2 = new List<int>();
        LockedBoss3 = new List<int>();
        LockedBoss1.Add(2);
        LockedBoss1.Add(6);
        LockedBoss1.Add(7);
        LockedBoss1.Add(8);
        LockedBoss1.Add(9);
        LockedBoss1.Add(10);
        LockedBoss1.Add(11);  
        LockedBoss1.Add(12);
        LockedBoss1.Add(14);
        LockedBoss1.Add(15);
        LockedBoss1.Add(16);
        LockedBoss1.Add(17);
        LockedBoss1.Add(18);
        LockedBoss2.Add(1);
        LockedBoss2.Add(3);
        LockedBoss2.Add(4);
        LockedBoss2.Add(11);
        LockedBoss2.Add(12);
        LockedBoss2.Add(13);
        LockedBoss2.Add(14);   
        LockedBoss2.Add(15);
        LockedBoss2.Add(17);
        LockedBoss3.Add(1);
        LockedBoss3.Add(2);
        LockedBoss3.Add(3);
        LockedBoss3.Add(4);
        LockedBoss3.Add(5);
        LockedBoss3.Add(12);
        LockedBoss3.Add(13);
        LockedBoss3.Add(18);

        PreloadSound("sfx/awardmentget");
        PreloadSound("sfx/bounce");
        PreloadSound("sfx/breaktimeOFF");
        PreloadSound("sfx/breaktimeON");
        PreloadSound("sfx/bubble1");
        PreloadSound("sfx/bubble2");
        PreloadSound("sfx/bubble3");
        PreloadSound("sfx/bubble4");
        PreloadSound("sfx/bubblesteam");
        PreloadSound("sfx/cannonballexplode");
        PreloadSound("sfx/canonball");
        PreloadSound("sfx/chargeshot");
        PreloadSound("sfx/closetswitch");
        PreloadSound("sfx/doors");
        PreloadSound("sfx/eggshot");
        PreloadSound("sfx/enemydeath1");
        PreloadSound("sfx/enemydeath2");
        PreloadSound("sfx/enemydeath3");
        PreloadSound("sfx/enemypop");
        PreloadSound("sfx/error");
        PreloadSound("sfx/extraguy");
        PreloadSound("sfx/fart");
        PreloadSound("sfx/glassbreak");
        PreloadSound("sfx/glasscrack1");
        PreloadSound("sfx/glasscrack2");
        PreloadSound("sfx/glasscrack3");
        PreloadSound("sfx/glasscrack4");
        PreloadSound("sfx/hatlaser");
        PreloadSound("sfx/jellyfishzap");
        PreloadSound("sfx/krakenbullets");
        PreloadSound("sfx/krakenmoan");
        PreloadSound("sfx/lazor");
        PreloadSound("sfx/lazorupgrade");
        PreloadSound("sfx/maskexplosion");
        PreloadSound("sfx/menuback");
        PreloadSound("sfx/menudown");
        PreloadSound("sfx/menumove");
        PreloadSound("sfx/menuselect");
        PreloadSound("sfx/menuup");
        PreloadSound("sfx/meow");
        PreloadSound("sfx/meow0");
        PreloadSound("sfx/meow1");
        PreloadSound("sfx/meow2");
        PreloadSound("sfx/meow3");
        PreloadSound("sfx/meow4");
        PreloadSound("sfx/meow5");
        PreloadSound("sfx/mucus");
        PreloadSound("sfx/mucusupgrade");
        PreloadSound("sfx/neonlight");
        PreloadSound("sfx/playershot");
        PreloadSound("sfx/poof");
        PreloadSound("sfx/serpentdead");
        PreloadSound("sfx/serpentdying");
        PreloadSound("sfx/serpentexplosion0");
        PreloadSound("sfx/serpentexplosion1");
        PreloadSound("sfx/serpentexplosion2");
        PreloadSound("sfx/serpentexplosion3");
        PreloadSound("sfx/serpentexplosion4");
        PreloadSound("sfx/serpentexplosion5");
        PreloadSound("sfx/serpentexplosion6");
        PreloadSound("sfx/serpentexplosion7");
        PreloadSound("sfx/serpentexplosion-final");
        PreloadSound("sfx/serpentfireball");
        PreloadSound("sfx/serpentlaser");
        PreloadSound("sfx/shotgun");
        PreloadSound("sfx/shotgun_cock");
        PreloadSound("sfx/shotgunupgrade");
        PreloadSound("sfx/shrink");
        PreloadSound("sfx/smooch");
        PreloadSound("sfx/splash_cape");
        PreloadSound("sfx/subexplosion");
        PreloadSound("sfx/targetnoise");
        PreloadSound("sfx/tentacleswing");
        PreloadSound("sfx/thunderstrike");
        PreloadSound("sfx/thunderstrike0");
        PreloadSound("sfx/thunderstrike1");
        PreloadSound("sfx/torpedo1");
        PreloadSound("sfx/torpedo2");
        PreloadSound("sfx/torpedo3");
        PreloadSound("sfx/torpedorelease");
        PreloadSound("sfx/tridentthrow");
        PreloadSound("sfx/waveappear1");
        PreloadSound("sfx/waveappear2");
        PreloadSound("sfx/waveappear3");
        PreloadSound("sfx/woahdave");
        PreloadSound("sfx/youjustdied");

        // The music object starts on a silent clip, so the getters and pause logic that read
        // bgm.soundsource have an object to use before any song is played.
        bgm = new SoundObject(this, 1.0f, 0.0f, 1.0f, "bgm/silence", "bgm", new List<float>());
        ResetVolume();

        sfxvolumes = new Dictionary<string, float>();
        sfxvolumes.Add("sfx/lazor", 0.5f);
        sfxvolumes.Add("sfx/lazorupgrade", 0.7f);

        rollingtracks = new List<int>();

        hasintro = false;
        warped = false;
    }

    public void PreloadSound(string resourceName)
    {
        string path = resourcePrefix + resourceName;
        if (_soundClips.ContainsKey(path))
        {
            return;
        }

        // A missing clip is only logged, so a later GetAudioClip for the same path tries
        // Resources.Load again.
        AudioClip sfx = Resources.Load(path) as AudioClip;

        if (sfx == null)
        {
            Debug.Log("Couldn't find sound at: " + path);
        }
        else
        {
            _soundClips[path] = sfx;
        }
    }

    /// <summary>
    /// Takes a path that already includes resourcePrefix, unlike PreloadSound. Returns null when
    /// the clip can't be loaded, and SoundObject assigns that result directly to its source.
    /// </summary>
    public AudioClip GetAudioClip(string fullPath)
    {
        AudioClip sfx;

        if (_soundClips.ContainsKey(fullPath))
        {
            sfx = _soundClips[fullPath];
        }
        else
        {
            sfx = Resources.Load(fullPath) as AudioClip;

            if (sfx == null)
            {
                Debug.Log("Couldn't find sound at: " + fullPath);
                return null;
            }

            _soundClips[fullPath] = sfx;
        }
        
        return sfx;
    }

    public bool MuteSFX
    {
        set
        {
            mutesfx = value;
        }
        get
        {
            return mutesfx;
        }
    }

    public float BGMVolume
    {
        set
        {
            // Clamped to 0..1. The playing music receives this value directly, without the NESVol
            // factor the Play methods apply, until Update or the next Play call sets it again.
            bgmvol = Mathf.Min(1, Mathf.Max(0, value));
            UpdatePlayingBGM(bgmvol);
        }
        get
        {
            return bgmvol;
        }
    }

    private void UpdatePlayingBGM(float newval)
    {
        if(bgm != null)
        {
            bgm.Volume = newval;
        }
    }

    public bool BGMPlaying
    {
        get
        {
            return bgm.soundsource.isPlaying;
        }
    }

    public float SFXVolume
    {
        set
        {
            sfxvol = Mathf.Min(1, Mathf.Max(0, value));
        }
        get
        {
            return sfxvol;
        }
    }

    public void StopBGM()
    {
        ResetVolume();
        StopMusic();
    }

    private void StopMusic()
    {
        if (bgm != null)
        {
            bgm.Stop();
            bgm.Name = String.Empty;
        }
    }

    private bool IsPlaying
    {
        get
        {
            return bgm.soundsource.isPlaying;
        }
    }

    private float NESVol
    {
        get
        {
            // UseVRC selects both the folder and the gain: vrc6 tracks play at full bgmvol and bgm
            // tracks at 70 percent.
            return game.profile.UseVRC ? 1 : 0.7f;
        }
    }

    private string BGMFolder
    {
        get
        {
            return game.profile.UseVRC ? "vrc6/" : "bgm/";
        }
    }

    public void PlayBGM(string snd, bool doesloop = false)
    {
        RemoveFilters();
        hasintro = false;
        paused = false;
        ResetVolume();
        // With Game1.Spooky, party, title and shop tracks load from boogm/ instead of the profile
        // folder. PlayWarpedBGM applies this only to partytime.
        if(Game1.Spooky && (snd.Contains("partytime") || snd == "Titletheme" || snd.Contains("shopmusic")))
        {
            bgm.LoadNewBGM("boogm/" + snd, bgmvol * NESVol, doesloop);
        }
        else
        {
            bgm.LoadNewBGM(BGMFolder + snd, bgmvol * NESVol, doesloop);
        }
        bgm.Play();
    }

    public void PlayWarpedBGM(string snd, bool doesloop)
    {
        RemoveFilters();
        hasintro = false;
        paused = false;
        warped = true;
        ResetVolume();
        if(Game1.Spooky && snd.Contains("partytime"))
        {
            bgm.LoadNewBGM("boogm/" + snd, bgmvol * NESVol, doesloop);
        }
        else
        {
            bgm.LoadNewBGM(BGMFolder + snd, bgmvol * NESVol, doesloop);
        }
        
        // The filters go on the music's own GameObject. They stay there until RemoveFilters runs
        // at the start of a later music call.
        var low = bgm.soundsource.gameObject.AddComponent<AudioLowPassFilter>();
        var high = bgm.soundsource.gameObject.AddComponent<AudioHighPassFilter>();
        // Only frequencies between about 240 Hz and 3800 Hz pass through.
        low.cutoffFrequency = 3800;
        high.cutoffFrequency = 240;
        bgm.Play();
    }

    private void RemoveFilters()
    {
        if(!warped)
        {
            return;
        }
        UnityEngine.Object.Destroy(bgm.soundsource.gameObject.GetComponent<AudioLowPassFilter>());
        UnityEngine.Object.Destroy(bgm.soundsource.gameObject.GetComponent<AudioHighPassFilter>());
    }

    public void PauseBGM()
    {
        // Only a playing track can be paused. Otherwise paused stays false, and UnpauseBGM then
        // does nothing.
        if(!IsPlaying)
        {
            return;
        }

        paused = true;
        bgm.Pause();
    }

    public void StopSound()
    {
        for (int i = sounds.Count - 1; i >= 0; --i)
        {
            sounds[i].DestroyMe();
            sounds.RemoveAt(i);
        }
    }

    public void UnpauseBGM()
    {
        if(!paused)
        {
            return;
        }

        paused = false;
        bgm.Unpause();
    }

    public void SwapBGMMode()
    {
        // LoadNewBGM resets time to 0, so the position is saved first and restored. This switches
        // the title theme between folders without restarting it.
        float time = bgm.soundsource.time;
        bgm.LoadNewBGM(BGMFolder + "Titletheme", bgmvol * NESVol, true);
        bgm.soundsource.time = time;
        bgm.Play();
    }

    public void PlayBGMWithIntro(string snd)
    {
        PlayBGMWithIntro(snd, 1);
    }

    public void PlayBGMWithIntro(string snd, float newvol)
    {
        RemoveFilters();
        hasintro = true;
        // Loop points are in seconds. Titletheme repeats 52.774 s after a 0.816 s intro, and every
        // other track repeats 18.652 s after a 1.416 s intro.
        if(snd == "Titletheme")
        {
            introlength = 0.816f;
            looplength = 52.774f;
        }
        else
        {
            introlength = 1.416f;
            looplength = 18.652f;
        }
        paused = false;
        ResetVolume();
        // The clip also loops on its own if it ends before Update rewinds it, and Update restarts
        // it if it has stopped.
        bgm.LoadNewBGM(BGMFolder + snd, newvol * bgmvol * NESVol, true);
        bgm.Play();
    }

    public void Play(string snd, string name, float newvol)
    {
        // The same effect name is accepted once per frame, because framesounds is cleared at the
        // start of each Update.
        if(mutesfx || framesounds.Contains(snd))
        {
            return;
        }
        else
        {
            framesounds.Add(snd);
        }
        float masterVol = 1;
        if(sfxvolumes.ContainsKey(snd))
        {
            masterVol = sfxvolumes[snd];
        }
        else
        {
            masterVol = 1;
        }
        // Volume above 1 is spread over several sources, each at most 1. A product of 2.5 plays
        // three copies at 1, 1 and 0.5, and a product of 0 plays none.
        for(float vol = sfxvol * newvol * masterVol; vol != 0; vol = Mathf.Max(0, vol - 1))
        {
            // Effects get pan rate 0 and no destinations, so their pan never moves. The name is
            // what KillSpecificSound matches.
            SoundObject newsound = new SoundObject(this, Mathf.Min(1, vol), 0, 0, "sfx/" + snd, name, new List<float>());
            newsound.Play();
            sounds.Add(newsound);
        }
    }

    public void Play(string snd, float newvol)
    {
        Play(snd, snd, newvol);
    }

    public void Play(string snd)
    {
        Play(snd, snd, 1f);
    }

    public void PlayNamedSound(String snd, String name)
    {
        PlayNamedSound(snd, name, 1f);
    }

    public void PlayNamedSound(String snd, String name, float newvol)
    {
        Play(snd, name, newvol);
    }

    /// <summary>
    /// This only sets fade parameters. Update moves volume to newvolume at fadespeed per second,
    /// holds it for fadetime seconds, then fades back to 1. For example, (2, 0.3, 5) reaches 0.3
    /// after 0.35 s and starts rising 5 s later.
    /// </summary>
    public void DimMusic(float fadespeed, float newvolume, float fadetime)
    {
        rate = fadespeed;
        targetvolume = newvolume;
        duration = fadetime;
    }

    public void FadeoutBGM(float fadespeed)
    {
        rate = fadespeed;
        targetvolume = 0;
        // A duration of -1 tells Update to call StopBGM once volume reaches 0.
        duration = -1;
    }

    public void PlayRandomSong(bool doublespeed, bool reverse)
    {
        paused = false;
        int track;
        // Draws until a track passes the boss filter and is not recent. With NextBoss 0 only
        // tracks 1, 3, 4, 5 and 13 pass, and the three-track window still leaves at least two of
        // them.
        while(true)
        {
            track = game.rand.Next(1, Tracks + 1);
            if(game.data.NextBoss == 0 && LockedBoss1.Contains(track))
            {
                continue;
            }
            if(game.data.NextBoss > 0 && game.data.NextBoss < 3 && LockedBoss2.Contains(track))
            {
                continue;
            }
            if(game.data.NextBoss >= 3 && game.data.NextBoss < 6 && LockedBoss3.Contains(track))
            {
                continue;
            }
            // For NextBoss of 6 or more, or below 0, no list applies and only the recent picks are
            // excluded.
            if(!rollingtracks.Contains(track))
            {
                break;
            }
        }
        rollingtracks.Add(track);
        // Keeps only the last TrackWindow picks, dropping the oldest first.
        if(rollingtracks.Count > TrackWindow)
        {
            rollingtracks.RemoveAt(0);
        }
        // StopBGM also resets the fade state, so a dim in progress does not carry over to the new
        // song.
        if (IsPlaying)
        {
            StopBGM();
        }

        if (reverse)
        {
            // File names are "Track" or "trackdouble" followed by the number. reverse only chooses
            // the filtered playback path.
            PlayWarpedBGM((doublespeed ? "trackdouble" : "Track") + track, false);
        }
        else
        {
            PlayBGM((doublespeed ? "trackdouble" : "Track") + track, false);
        }
    }

    public void KillSpecificSound(string sfxname)
    {
        // Searches from the newest effect and stops at the first match, so each call removes only
        // one instance with that name.
        for(int i = sounds.Count - 1; i >= 0; i--)
        {
            if(sounds[i].Name == sfxname)
            {
                sounds[i].Stop();
                sounds[i].DestroyMe();
                sounds.RemoveAt(i);
                break;
            }
        }
    }

    private void ResetVolume()
    {
        volume = 1;
        targetvolume = 1;
        rate = 1;
        duration = 0;
    }

    public void Update(float dtime)
    {
        // While paused nothing advances: finished effects are kept, framesounds is not cleared and
        // the fade is frozen.
        if(paused) //Unity pauses playing audio when paused, not sure why...
        {
            return;
        }
        if(framesounds.Count > 0)
        {
            framesounds.Clear();
        }

        // For Titletheme, once time passes 53.59 s it drops by 52.774 s, landing just after the
        // 0.816 s intro.
        if (hasintro && bgm.soundsource.time > introlength + looplength)
        {
            bgm.soundsource.time -= looplength;
            if (!bgm.soundsource.isPlaying)
            {
                bgm.Play();
            }
        }

        // Walks backward so RemoveAt does not skip the element after a removed one.
        for (int i = this.sounds.Count - 1; i >= 0; --i)
        {
            if (this.sounds[i].Done)
            {
                this.sounds[i].DestroyMe();
                this.sounds.RemoveAt(i);
            }
            else
            {
                this.sounds[i].Update(dtime);
            }
        }

        // Each step is clamped to targetvolume, so volume lands on it exactly and the equality
        // branch can run.
        if(volume > targetvolume)
        {
            volume = Mathf.Max(targetvolume, volume - dtime * rate);
        }
        else if(volume < targetvolume)
        {
            volume = Mathf.Min(targetvolume, volume + dtime * rate);
        }
        else //stuff isn't being changed, so can be doing other things
        {
            // After FadeoutBGM, duration is cleared before StopBGM so the stop runs once. StopBGM
            // resets volume to 1, and control falls through to apply it.
            if(duration == -1)
            {
                duration = 0;
                StopBGM();
            }
            else
            {
                // A DimMusic hold counts down here. When it ends the target returns to 1 and later
                // frames fade back up.
                if(duration > 0)
                {
                    duration -= dtime;
                    if(duration <= 0)
                    {
                        duration = 0;
                        targetvolume = 1;
                    }
                    return;
                }
                // Both returns skip the line below, so while volume is steady the music keeps
                // whatever volume was last assigned.
                return;
            }
        }

        // Reached only while fading or just after a fade-out stop. The result is volume times
        // bgmvol, without NESVol.
        bgm.Volume = volume * BGMVolume;
    }
}
