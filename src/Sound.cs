/*
 * Wraps FSoundManager to play sound effects and background music. The constructor initializes the
 * manager, preloads the effect clips and resets music fade state. Play lets each effect name sound
 * once per frame by recording it in framesounds, which Update clears on each unpaused call.
 * DimMusic and FadeoutBGM set a fade target, rate and duration that Update moves the music volume
 * toward, pushing volume times BGMVolume to the manager. PlayRandomSong picks a track by excluding
 * the previous one and the tracks locked for the range of game.data.NextBoss.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
        
public class Sound
{
	/// <summary>
	/// Per-sound multiplier keyed by the short effect name; names with no entry use 1.
	/// </summary>
	private Dictionary<string,float> sfxvolumes;
	
	private Game1 game;
	private int lastsong;
	/// <summary>
	/// Highest track number; random picks range from 1 to this value inclusive.
	/// </summary>
	private const int Tracks=18;
	
	private float volume;
	private float targetvolume;
	private float rate;
	/// <summary>
	/// Fade mode: -1 stops the music once the fade reaches its target, a positive value holds the
	/// dimmed level that many seconds before fading back to 1, and 0 means no pending action.
	/// </summary>
	private float duration;
	
	private float bgmvol;
	private float sfxvol;
	
	
	/// <summary>
	/// Track numbers excluded from random play while game.data.NextBoss is 0; the next two lists
	/// cover NextBoss 1 to 2 and 3 to 5.
	/// </summary>
	private List<int> LockedBoss1;
	private List<int> LockedBoss2;
	private List<int> LockedBoss3;
	
	/// <summary>
	/// Effect names already played since the last unpaused Update, used to block duplicates within
	/// a frame.
	/// </summary>
	private List<string> framesounds;
	
	
	bool paused;
	bool mutesfx;
	public bool MuteSFX
	{
		set { mutesfx=value; }
		get { return mutesfx; }
	}
	
	
	public Sound(Game1 g)
	{
		game = g;
		
		framesounds = new List<string>();
		
		lastsong = -1;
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
		
		
		// The manager is initialized before any preload call.
		FSoundManager.Init();
		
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
		PreloadSound("sfx/youjustdied");
				
		ResetVolume();
		
		sfxvolumes = new Dictionary<string, float>();
	}
	
	public void PreloadSound(string snd)
	{
		FSoundManager.PreloadSound(snd);
	}
	
	public void Play(string snd, float newvol)
	{
		// A repeated name is dropped until Update clears the list, so only the first request in a
		// frame is heard.
		if(mutesfx || framesounds.Contains(snd))
			return;
			
		framesounds.Add(snd);
		
		float mastervol;
		if(sfxvolumes.ContainsKey(snd))
			mastervol = sfxvolumes[snd];
		else
			mastervol=1;
			
		// Volumes above 1 are played as several overlapping instances: 2.5 plays at 1, then 1,
		// then 0.5.
		float vol = sfxvol*newvol*mastervol;
		while(vol!=0)
		{
			FSoundManager.PlaySound("sfx/"+snd,snd,Mathf.Min(1,vol));
			vol = Mathf.Max(0,vol-1);
		}
	}
	
	public void Play(string snd)
	{
		// sfxvol is passed as newvol and applied again in the product, so with sfxvol 0.5 and no
		// per-sound entry the result is 0.25.
		Play(snd,sfxvol);
	}
	
	public void PlayNamedSound(string snd, string name)
	{
		FSoundManager.PlaySound("sfx/"+snd,name,sfxvol);
	}
	
	public void StopSound()
	{
		FSoundManager.StopSound();
	}
	
	public void KillSpecificSound(string sfxname)
	{
		FSoundManager.KillSpecificSound(sfxname);
	}
	
	private void ResetVolume()
	{
		volume=1;
		targetvolume=1;
		rate=1;
		duration=0;
		
		FSoundManager.BGMVolume=1;
	}
	
	public float BGMVolume
	{
		set
		{
			// Clamped to 0 to 1, so 1.3 becomes 1, and pushed to the manager at once.
			bgmvol=Mathf.Min(1,Mathf.Max(0,value));
			FSoundManager.UpdateBGMVolume(bgmvol);
		}
		get { return bgmvol; }
	}
	public float SFXVolume
	{
		set
		{
			sfxvol=Mathf.Min(1,Mathf.Max(0,value));
		}
		get { return sfxvol; }
	}
	
	public void StopBGM()
	{
		ResetVolume();
		FSoundManager.StopMusic();
	}
	
	public void PlayBGM(string snd, bool loop)
	{
		paused=false;
		ResetVolume();
		FSoundManager.PlayMusic("bgm/"+snd,bgmvol);
		
		// Looping is the default; DontLoop is applied after the track has started.
		if(!loop)
			FSoundManager.DontLoop();
	}
	public void PauseBGM()
	{
		// Pausing is skipped when nothing plays, so paused stays false and UnpauseBGM does
		// nothing.
		if(!MusicPlaying)
			return;
			
		paused=true;
		FSoundManager.PauseMusic();
	}
	
	public void UnpauseBGM()
	{
		if(!paused)
			return;
			
		paused=false;
		
		FSoundManager.UnpauseMusic();
	}
	
	public bool MusicPlaying
	{
		get
		{
			return FSoundManager.IsPlaying();
		}
	}
	
	public void PlayBGMWithIntro(string snd) { PlayBGMWithIntro(snd,1); }
	public void PlayBGMWithIntro(string snd, float newvol)
	{
		paused=false;
		ResetVolume();
		FSoundManager.PlayBGMWithIntro("bgm/"+snd,newvol*bgmvol);
	}
	
	public void DimMusic(float fadespeed, float newvolume, float fadetime)
	{
		rate=fadespeed;
		targetvolume=newvolume;
		duration=fadetime;
	}
	
	public void FadeoutBGM(float fadespeed)
	{
		rate = fadespeed;
		targetvolume = 0;
		// -1 marks this fade as one that ends in StopBGM inside Update.
		duration = -1;
	}
	
	public void PlayRandomSong(bool doublespeed)
	{
		paused=false;
		int track;
		while(true)
		{
			track = game.rand.Next(1, Tracks+1);
			// Retries on locked tracks and on the previous track; NextBoss 6 or above locks
			// nothing.
			if(game.data.NextBoss==0 && LockedBoss1.Contains(track))
				continue;
			if(game.data.NextBoss>0 && game.data.NextBoss < 3 && LockedBoss2.Contains(track))
				continue;
			if(game.data.NextBoss>=3 && game.data.NextBoss < 6 && LockedBoss3.Contains(track))
				continue;
				
			if(track!=lastsong)
				break;
		}
		
		// Stopping first also resets the fade state before the new track starts.
		if(MusicPlaying)
			StopBGM();
			
		// For example, track 7 loads "bgm/Track7", or "bgm/trackdouble7" at double speed.
		PlayBGM((doublespeed?"trackdouble":"Track")+track,false);
		
		lastsong=track;
	}
	
		// for safety
	public void CleanupSounds()
	{
		FSoundManager.CleanupSounds();
	}
	
	public void Update(float dtime)
	{
		// While paused neither fades advance nor framesounds clears, so an effect played during
		// the pause cannot repeat until unpause.
		if(paused)
			return;
		
		// for sound effects
		if(framesounds.Count>0)
		{
			framesounds.Clear();
		}
		
		if(volume > targetvolume)
		{
			// Steps toward the target by rate per second without passing it, e.g. volume 1, target
			// 0.3, rate 2 and dtime 0.1 give 0.8.
			volume = Mathf.Max(targetvolume,volume-dtime*rate);
		}
		else if(volume < targetvolume)
		{
			volume = Mathf.Min(targetvolume,volume+dtime*rate);
		}
		else if(duration==-1) // fade ended, mute and then reset
		{
			// Reset to 0 first so the stop happens once; StopBGM then restores volume to 1 and the
			// manager is set below.
			duration = 0;
			StopBGM();
		}
		else if(duration>0)
		{
			if(duration>0)
			{
				// Counts down the hold at the dimmed level, then sets the target back to 1 so
				// later calls fade up.
				duration-=dtime;
				if(duration<=0)
				{
					duration=0;
					
					targetvolume=1;
				}
			}
			return;
		}
		else
		{
			return;
		}
		
		// Reached only while fading or right after a fadeout stop; the hold and idle branches
		// return without touching the manager.
		FSoundManager.BGMVolume = volume*BGMVolume;
	}
}
