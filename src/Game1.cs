/*
 * Runs the whole game as one Unity behaviour. Start sets up Futile, loads either the seasonal or
 * the normal atlases, and builds four stages. It then creates the profile, sound, save data and
 * Steam objects and opens the first splash state. Screens are GameState objects kept in a list
 * used as a stack: ChangeGameState builds one by type and either replaces the list or pushes onto
 * it, and it can route the change through Transition, which calls TransitionClosed to finish it.
 * Each frame Update advances sound, the background, then the transition or only the top state,
 * then the achievement overlay and input.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine;

public class Game1 : MonoBehaviour
{
    //Easier to build public statics, shmobody uses this stuff anyway. =P
    public static string VERSION = "112";
    /// <summary>
    /// ShowBuild forces the fullscreen path in ResetWindowSize, blocks achievements, and swaps the
    /// title screen for TitlePromo without saving.
    /// </summary>
    public static bool ShowBuild;
    /// <summary>
    /// Enables the two hold-key checks in Update; holding Special for three seconds sets this back
    /// to false.
    /// </summary>
    public static bool Cheats;
    public static bool CheapBG;
    /// <summary>
    /// Set once in Start when today's day of year falls in the seasonal window; it selects the
    /// spooky atlases.
    /// </summary>
    public static bool Spooky;

    /// <summary>
    /// Logical screen size in stage units. HWIDTH and HHEIGHT are the halves because Start centres
    /// the origin, so the visible area runs from -320 to 320 and from -180 to 180.
    /// </summary>
    public static int WIDTH = 640;
    public static int HWIDTH = 320;
    public static int HEIGHT = 360;
    public static int HHEIGHT = 180;

    public enum PLATFORM
    {
        PC,
        PS4,
        VITA
    }
    public static PLATFORM Build = PLATFORM.PC;

    /// <summary>
    /// About one sixtieth of a second, one frame at 60 per second.
    /// </summary>
    public static float TIMESTAMP = 0.016667f;
    public static float TIMESTAMP2 = 0.0166f; //Discrepancy between time between evaluations.

    /// <summary>
    /// Lets Update skip exactly its first call after Start.
    /// </summary>
    private bool initializing = true;

    public enum StateType
    {
        NONE = -1,
        SPLASH0, SPLASH1, SPLASH2, TITLE, WAVE, SHOP, BOSS, BREAK, GAMEOVER, HOWTOPLAY,
        LOBBY, CAPE, HALFWAY, EXTRAS, OPTIONS, GUPPYCLEAR, BREND1, BREND2, CONFIG, CREDITS,
        RESULTS, LEADERBOARDS
    }

    /// <summary>
    /// Used as a stack: the last entry is the top state, the only one Update advances and the one
    /// TopState reports.
    /// </summary>
    private List<GameState> gamestates;
    /// <summary>
    /// Target of a change that is waiting on the transition; NONE until the first transitioned
    /// change.
    /// </summary>
    private StateType pendingstate;
    private FStage _stage;
    private FStage _doors;
    private FStage _overlay;
    private FStage _letterbox;
    private bool pendingstack;

    public System.Random rand;
    public RWSound sfx;
    public Background bg;
    private Shop shop;
    
    public Profile profile;
    public AchievementEngine achievements;
    public ControlManager control;
    public Transition transition;
    public GameData data;

    /// <summary>
    /// Being a struct, a copy of a profile copies its numbers but shares the two arrays; Game1
    /// edits its own profile field in place.
    /// </summary>
    [Serializable, XmlInclude(typeof(Profile))]
    public struct Profile
    {
        /*
         * True = hat was earned
         */
        public bool[] HatInfo;

        /// <summary>
        /// Indexed by achievement ID and sized AchievementEngine.COUNT in InitializeData.
        /// </summary>
        public bool[] Achievements;
        public bool Cape;
        public bool Epilepsy;
        public bool UseVRC;
        public bool ShootInfo;

        public float Version;
        public float RecordMS;
        public float TotalScore;
        public float TotalWaves;
        public float TotalKills;
        public float TotalBossKills;
        public float TotalDeaths;

        /// <summary>
        /// 4 selects the fullscreen path in ResetWindowSize; any other value is the window
        /// multiplier on 640x360.
        /// </summary>
        public int Scale;
        /// <summary>
        /// Highest boss ID unlocked; only UnlockBoss raises it, and the cheat reset sets it to -1.
        /// </summary>
        public int BossUnlocked;
        /// <summary>
        /// HighScore holds normal runs and HighScore2 holds Heartless runs, as RecordData writes
        /// them.
        /// </summary>
        public int HighScore;
        public int HighScore2;
        /// <summary>
        /// Stored as Round minus one by RecordData.
        /// </summary>
        public int HighWave;
    }

    /// <summary>
    /// False when InitializeData threw; Update then does nothing for the rest of the session.
    /// </summary>
    private bool initsuccess;
    /// <summary>
    /// Ratio of the 640-unit width to the screen width at startup, multiplied into every stage
    /// scale; at 1280 pixels wide it is 0.5.
    /// </summary>
    private float BaseScale;
    /// <summary>
    /// Seconds a cheat key combination has been held; zeroed on any frame when neither combination
    /// is held.
    /// </summary>
    private float cleardata;
    private RenderTexture rendertex;

    private void Start()
    {
        BaseScale = (float)WIDTH / Screen.width;
        
        Screen.showCursor = false;

        FutileParams fp = new FutileParams(true, true, true, true);
        fp.AddResolutionLevel(640.0f, 1.0f, 0.5f, "");
        fp.origin = new Vector2(0.5f, 0.5f);
        fp.shouldLerpToNearestResolutionLevel = true;

        Futile.instance.Init(fp);

        try
        {
            // The window starts on day 297 of the year, or day 298 in a leap year, and runs 15
            // days inclusive. An exception from the date code leaves Spooky false.
            DateTime dt = DateTime.Now;
            int days = 297; //3 extra for spooktober
            
            if (DateTime.IsLeapYear(dt.Year))
                days++;

            if (dt.DayOfYear >= days && dt.DayOfYear <= days + 14)
                Spooky = true;
        }
        catch(Exception)
        {
            Debug.LogError("Accessing calendar failed.");
        }

        if (Spooky) Futile.atlasManager.LoadAtlas("Atlases/spooky-bg");
        else Futile.atlasManager.LoadAtlas("Atlases/bg");

        if(Build == PLATFORM.PC)
        {
            if (Spooky) Futile.atlasManager.LoadAtlas("Atlases/spooky-commonpc");
            else Futile.atlasManager.LoadAtlas("Atlases/commonpc");
        }
        else if (Build == PLATFORM.PS4) Futile.atlasManager.LoadAtlas("Atlases/commonps4");
        else if (Build == PLATFORM.VITA) Futile.atlasManager.LoadAtlas("Atlases/commonvita");

        if (Spooky) Futile.atlasManager.LoadAtlas("Atlases/spooky-scenes");
        else Futile.atlasManager.LoadAtlas("Atlases/scenes");
        Futile.atlasManager.LoadFont("font", "font", "Atlases/font", 0f, 0f);

        // The default stage holds the background and the game states. Doors holds the transition,
        // overlay holds achievement popups and letterbox holds the black bars. Doors and overlay
        // start hidden and are shown only while their content is active.
        _stage = Futile.stage;

        _doors = new FStage("doors");
        _doors.isVisible = false;
        Futile.AddStage(_doors);

        _overlay = new FStage("overlay");
        _overlay.isVisible = false;
        Futile.AddStage(_overlay);

        _letterbox = new FStage("letterbox");
        Futile.AddStage(_letterbox);

        try
        {
            // Any exception here leaves initsuccess false and writes the message and stack trace
            // to ErrorLog.txt; no state is opened in that case.
            InitializeData();
            initsuccess = true;
            ChangeGameState(StateType.SPLASH0, false, false);
        }
        catch (Exception ex)
        {
            initsuccess = false;
            LogHandler("Initialization failed.", ex.Message + "\n---\n" + ex.StackTrace);
        }
    }

    void LogHandler(string errortitle, string msg) //Fuck it, there's no return here no matter what.
    {
        // File.CreateText overwrites the file, so only the latest failure is kept.
        string filePath = Path.Combine(Application.dataPath, "ErrorLog.txt");

        StreamWriter writer = File.CreateText(filePath);
        writer.WriteLine(msg);
        writer.Close();
        Debug.LogError(errortitle + " Error dumped to: " + filePath);
    }

    /// <summary>
    /// Finds the difference between two angles.
    /// </summary>
    /// <param name="a">Angle 1.</param>
    /// <param name="b">Angle 2.</param>
    /// <returns>Cosine of the difference, from -1 to 1.</returns>
    public static float AngleDifference(float a, float b)
    {
        // Equals the cosine of a minus b, in radians. For a = 0 and b = pi/2 it returns 0; for
        // equal angles it returns 1, and for opposite angles -1.
        return (Mathf.Cos(a) * Mathf.Cos(b)) + (Mathf.Sin(a) * Mathf.Sin(b));
    }

    private void InitializeData()
    {
        // The profile and its arrays are created with defaults before savedata.ReadData runs, so
        // each field keeps its default unless the read changes it.
        savedata = new DataManager(this);
        rand = new System.Random();
        control = new ControlManager();

        profile = new Profile();
        profile.Version = 1.10f;
        profile.HatInfo = new bool[Player.HATS];
        profile.Achievements = new bool[AchievementEngine.COUNT];

        achievements = new AchievementEngine(this);

        sfx = new RWSound(this);
        savedata.ReadData();

        // Runs after the read, so a stored true for achievement 14 is discarded on every launch.
        profile.Achievements[14] = false;

        gamestates = new List<GameState>();
        pendingstate = StateType.NONE;
        pendingstack = false;

        bg = new Background(this);
        _stage.AddChild(bg);
        // Starts the background with no boss, the same -1 that TransitionClosed passes for
        // non-boss states.
        bg.New(1, false, -1);

        shop = new Shop(this);
        transition = new Transition(this);

        // Reads profile.Scale, so it must come after the save read.
        ResetWindowSize();

        steam = new SteamScript(this);
        steam.AttemptRead();
    }

    /// <summary>
    /// Implements non-fullscreen recognition of window size.. I mean, fullscreen resolutions
    /// </summary>
    public void ResetWindowSize()
    {
        _letterbox.RemoveAllChildren();
        // Fullscreen path: keeps the current screen size and fits the 640x360 area inside it with
        // one uniform scale.
        if (profile.Scale == 4 || ShowBuild)
        {
            int screenw = Screen.width;
            int screenh = Screen.height;
            Screen.SetResolution(screenw, screenh, true);

            // The smaller ratio wins, so the whole area fits. On 1920x1200, 1920/640 is 3 and
            // 1200/360 is about 3.33, so the scale is 3.
            float scale = Mathf.Min((float)screenw / WIDTH, (float)screenh / HEIGHT);
            _stage.scale = scale * BaseScale;
            _doors.scale = scale * BaseScale;
            _overlay.scale = scale * BaseScale;
            _letterbox.scale = scale * BaseScale;

            // Width-limited screens get bars above and below, other screens get bars left and
            // right. In the 1920x1200 case each bar is (1200 - 360*3)/2 = 60 high.
            if((float)screenw/WIDTH < (float)screenh/HEIGHT)
            {
                FSprite s = new FSprite("effects-white");
                s.color = Color.black;
                s.width = WIDTH;
                s.height = (screenh - HEIGHT * scale) / 2;
                s.y = HHEIGHT + s.height / 2; //Moves up on its height.
                _letterbox.AddChild(s);

                FSprite s2 = new FSprite("effects-white");
                s2.color = Color.black;
                s2.width = WIDTH;
                s2.height = (screenh - HEIGHT * scale) / 2;
                // Mirror of the top bar, placed just below the bottom edge.
                s2.y = -HHEIGHT - s2.height / 2;
                _letterbox.AddChild(s2);
            }
            else
            {
                // On 1920x1080 both ratios are 3, so this branch runs with widths of (1920 -
                // 640*3)/2 = 0 and the bars have no size.
                FSprite s = new FSprite("effects-white");
                s.color = Color.black;
                s.height = HEIGHT;
                s.width = (screenw - WIDTH * scale) / 2;
                s.x = HWIDTH + s.width / 2;
                _letterbox.AddChild(s);

                FSprite s2 = new FSprite("effects-white");
                s2.color = Color.black;
                s2.height = HEIGHT;
                s2.width = (screenw - WIDTH * scale) / 2;
                s2.x = -HWIDTH - s2.width / 2;
                _letterbox.AddChild(s2);
            }
        }
        else
        {
            int boxSize = 0;

            // Windowed: the window is exactly Scale times the logical size, so Scale 2 gives
            // 1280x720 and the area fills it.
            Screen.SetResolution(WIDTH * profile.Scale, HEIGHT * profile.Scale + boxSize, false);
            _stage.scale = profile.Scale * BaseScale;
            _doors.scale = profile.Scale * BaseScale;
            _overlay.scale = profile.Scale * BaseScale;

            if(boxSize > 0)
            {
                FSprite s = new FSprite("effects-white");
                s.color = Color.black;
                s.width = WIDTH;
                s.height = boxSize / 2;
                s.y = HHEIGHT + boxSize / 4;
                _letterbox.AddChild(s);

                FSprite s2 = new FSprite("effects-white");
                s2.color = Color.black;
                s2.width = WIDTH;
                s2.height = boxSize / 2;
                s2.y = -HHEIGHT - boxSize / 4;
                _letterbox.AddChild(s2);
            }
            _letterbox.scale = profile.Scale * BaseScale;
        }
    }

    /// <summary>
    /// Counts earned hats plus the cape, the same total SetHatFound uses for its thresholds.
    /// </summary>
    public int HatCount
    {
        get
        {
            int result = 0;
            // Reads indices HATS - 1 down to 0, so HatInfo must hold at least HATS entries. The
            // cape counts as one more.
            for (int i = Player.HATS - 1; i >= 0; i--)
            {
                if (profile.HatInfo[i]) result++;
            }
            if (profile.Cape) result++;

            return result;
        }
    }

    /// <summary>
    /// Counts earned achievements; it reads COUNT entries, so the array must be at least that long.
    /// </summary>
    public int AwardCount
    {
        get
        {
            int result = 0;
            for (int i = AchievementEngine.COUNT - 1; i >= 0; i--)
            {
                if (profile.Achievements[i]) result++;
            }

            return result;
        }
    }

    public void UnlockBoss(int bossid)
    {
        // Only an ID higher than the stored one counts; equal or lower IDs do nothing and play no
        // sound.
        if(bossid > profile.BossUnlocked)
        {
            profile.BossUnlocked = bossid;
            achievements.BossUnlocked();
            sfx.Play("awardmentget");
        }
    }

    /// <summary>
    /// Called when the transition has closed. Resets the background, with the next boss's ID when
    /// BOSS is pending, then performs the stored change without another transition.
    /// </summary>
    public void TransitionClosed()
    {
        if(data != null && pendingstate == StateType.BOSS) bg.New(1, false, data.NextBoss);
        else bg.New(1, false, -1);
        ChangeGameState(pendingstate, pendingstack, false);
    }

    /// <summary>
    /// Tells whether a timer crossed the threshold during this frame. Counting down (the default),
    /// value is before adding dtime: with 0.99, dtime 0.016 and threshold 1 it returns true.
    /// Counting up, value already includes dtime: 1.005, dtime 0.016 and threshold 1 also returns
    /// true.
    /// </summary>
    public static bool Passed(float dtime, float value, float threshold, bool countingup = false)
    {
        if(countingup) return value >= threshold && value - dtime < threshold;
        return value + dtime >= threshold && value < threshold;
    }

    public void AddKill(bool IsBoss)
    {
        // Kills are not counted while recording is off. The achievement is requested once
        // TotalKills exceeds 1000, which is the 1001st counted kill.
        if (data.PreventRecordkeeping) return;
        if (IsBoss) profile.TotalBossKills++;
        profile.TotalKills++;

        if (profile.TotalKills > 1000) SetAchievement(30);
    }

    public void AddDeath()
    {
        if(!data.PreventRecordkeeping) profile.TotalDeaths++;
    }

    public void SetAchievement(int cheeveID)
    {
        // Blocked when recording is off, in ShowBuild, or on Easy, except achievement 24 during a
        // boss rush, which is let through.
        if (data.PreventRecordkeeping || ShowBuild || data.Easy) 
        { 
            if (data.IsBossRush && cheeveID == 24) { }
            else return; 
        }

        int steamid;
        // Maps local IDs to Steam IDs; for example local 30 becomes Steam 2. IDs not listed get -1
        // and are kept only locally.
        switch (cheeveID)
        {
            case 24:
                steamid = 0;
                break;
            case 23:
                steamid = 1;
                break;
            case 12:
                steamid = 11;
                break;
            case 30:
                steamid = 2;
                break;
            case 16:
                steamid = 3;
                break;
            case 26:
                steamid = 4;
                break;
            case 21:
                steamid = 5;
                break;
            case 18:
                steamid = 6;
                break;
            case 29:
                steamid = 7;
                break;
            case 7:
                steamid = 8;
                break;
            case 10:
                steamid = 9;
                break;
            case 14:
                steamid = 10;
                break;
            default:
                steamid = -1;
                break;
        }

        // The Steam unlock is requested before the local check, so it is sent even if the
        // achievement is already earned locally. The sound and popup happen only the first time.
        if (steamid >= 0) steam.UnlockAchievement(steamid);

        if (profile.Achievements[cheeveID]) return;
        profile.Achievements[cheeveID] = true;
        sfx.Play("awardmentget");
        achievements.EarnedAchievement(cheeveID);
    }

    public bool GetAchievement(int cheeveID)
    {
        return profile.Achievements[cheeveID];
    }

    public bool Epilepsy
    {
        get
        {
            return profile.Epilepsy;
        }
    }

    public void RecordData()
    {
        // Skipped when recording is off. Rounds are stored as Round minus one, so a run ending on
        // Round 8 adds 7 waves and can set HighWave to 7.
        if (data.PreventRecordkeeping) return;
        if(profile.HighScore < data.Score && !data.Heartless) profile.HighScore = data.Score;
        else if (profile.HighScore2 < data.Score && data.Heartless) profile.HighScore2 = data.Score;
        profile.TotalScore += data.Score;
        if(profile.HighWave < data.Round-1) profile.HighWave = data.Round-1;
        profile.TotalWaves += data.Round - 1;
    }

    /// <summary>
    /// Pick a random player from GameData's players.
    /// </summary>
    public Player PickPlayer()
    {
        // rand.Next gives 0 to PlayerCount - 1, so PlayerCount must not exceed the length of the
        // players list.
        return data.players[rand.Next(data.PlayerCount)];
    }

    /// <summary>
    /// Calculates the differences and returns it in a normalized vector.
    /// </summary>
    /// <param name="target">What we're shooting for.</param>
    /// <param name="origin">Our origin.</param>
    /// <returns>Normalized vector of difference to target.</returns>
    public static Vector2 GetAngle(Vector2 target, Vector2 origin)
    {
        // Returns the unit direction from origin to target, or zero when they coincide. Target (3,
        // 4) from (0, 0) gives (0.6, 0.8).
        float dist = Vector2.Distance(target, origin);
        if (dist == 0) return Vector2.zero;
        return new Vector2((target.x - origin.x) / dist, (target.y - origin.y) / dist);
    }

    public bool PartyTime
    {
        get
        {
            // False before any game exists; otherwise true when any player has PartyVision or
            // wears the FOAMDOME hat. Update polls this every frame.
            if (data == null) return false;
            if (data.players.Any(pc => pc.PartyVision)) return true;
            if (data.players.Any(pc => pc.HasHat(Hat.Hattr.FOAMDOME))) return true;
            return false;
        }
    }

    public static int RoundFloat(float f)
    {
        return Mathf.RoundToInt(f);
    }

    public bool KeyPressedByPlayers(string keyname)
    {
        // True if any player pressed the key this frame on their own control ID; needs data to be
        // set.
        foreach (Player pc in data.players)
        {
            if (control.KeyDown(keyname, pc.ControlID)) return true;
        }
        return false;
    }

    public bool KeyHeldByPlayers(string keyname)
    {
        foreach (Player pc in data.players)
        {
            if (control.KeyHeld(keyname, pc.ControlID)) return true;
        }
        return false;
    }

    public void NewGame(int difficulty, int gametype, List<Player> p)
    {
        // Gametype 2 starts the boss mode; any other value starts a normal run. The first state
        // goes through the transition, so it is built only when TransitionClosed runs.
        bool boss = false;
        if (gametype == 2) boss = true;
        data = new GameData(this, difficulty, boss, p);

        if (data.IsBossRound(data.Round)) this.ChangeGameState(StateType.BOSS, false, true);
        else this.ChangeGameState(StateType.WAVE, false, true);

        //Set Steam leaderboard.

        if (boss) steam.FindLeaderboard(SteamScript.BOARDMODE.BOSS);
        else if (data.Heartless) steam.FindLeaderboard(SteamScript.BOARDMODE.HEARTLESS);
        else steam.FindLeaderboard(SteamScript.BOARDMODE.NORMAL);
    }

    public void NextWave()
    {
        // Advances Round, and advances VictoryLap too once it is non-negative.
        data.Round++;

        if (data.VictoryLap >= 0) data.VictoryLap++;

        // All states are removed and the next one opens at once, without a transition.
        RemoveAllStates();
        if (data.IsBossRound(data.Round)) ChangeGameState(StateType.BOSS, false, false);
        else ChangeGameState(StateType.WAVE, false, false);
    }

    /// <summary>
    /// Clears all sprites and effect stuffs. Saves performance.
    /// </summary>
    public void ClearWaveGraphics()
    {
        // Only states typed WAVE are cleared, and the cast expects each of them to be a Wave.
        for(int i = 0; i < gamestates.Count; i++)
        {
            if(gamestates[i].Type == StateType.WAVE)
            {
                Wave w = gamestates[i] as Wave;
                w.ClearAllContainers();
                gamestates[i] = w;
            }
        }
    }

    public void SetHatFound(int hatID)
    {
        if (data.PreventRecordkeeping) return;
        // An ID equal to HATS means the cape; any other ID outside 0 to HATS - 1 is ignored.
        if (hatID == Player.HATS) profile.Cape = true;
        else if (hatID >= 0 && hatID < Player.HATS) profile.HatInfo[hatID] = true;
        else return;

        int count = 0;
        for(int i = 0; i < Player.HATS; i++)
        {
            if (profile.HatInfo[i]) count++;
        }
        if (profile.Cape) count++;

        // Achievement 1 is requested on every find. Achievements 2 to 5 need more than 4, 9, 14
        // and 24 items, so the fifth item unlocks 2. Achievement 20 needs every hat plus the cape.
        SetAchievement(1);
        if (count > 4) SetAchievement(2);
        if (count > 9) SetAchievement(3);
        if (count > 14) SetAchievement(4);
        if (count > 24) SetAchievement(5);
        if (count == Player.HATS + 1) SetAchievement(20);
    }

    /// <summary>
    /// Will empty gamestates!
    /// </summary>
    private void RemoveAllStates()
    {
        while (gamestates.Count > 0) RemoveTopGameState();
    }

    /// <summary>
    /// Simply removes the top gamestate from the list.
    /// </summary>
    public void RemoveTopGameState()
    {
        // No-op on an empty list; otherwise the top state is detached from the main stage before
        // it is dropped.
        if (gamestates.Count == 0) return;
        _stage.RemoveChild(gamestates[gamestates.Count-1]);
        gamestates.RemoveAt(gamestates.Count - 1);
    }

    public Wave GetWaveStage()
    {
        // Returns the first WAVE-typed state in the list, or null if there is none.
        for(int i = 0; i < gamestates.Count; i++)
        {
            if(gamestates[i].Type == StateType.WAVE) return gamestates[i] as Wave;
        }

        return null;
    }

    /// <summary>
    /// Removes all of a certain type from the list and depths.
    /// </summary>
    /// <param name="ctype">The type to look for.</param>
    public void ClearStageType(StateType ctype)
    {
        // Walks backwards so that RemoveAt does not shift entries not yet visited. Matching states
        // are taken off whatever container holds them.
        for(int i = gamestates.Count - 1; i >= 0; i--)
        {
            if(gamestates[i].Type == ctype)
            {
                gamestates[i].RemoveFromContainer();
                gamestates.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Created in InitializeData; the three save methods below forward to it.
    /// </summary>
    DataManager savedata;
    public void SaveData()
    {
        savedata.WriteData();
    }

    public string GetSaveData()
    {
        return savedata.GetSaveData();
    }

    public void UpdateSaveData(string str)
    {
        savedata.UpdateSaveData(str);
    }

    /// <summary>
    /// If there are gamestates, returns the top one. Else, returns NONE.
    /// </summary>
    public StateType TopState
    {
        get
        {
            // NONE on an empty list; otherwise the type of the top state.
            if (gamestates.Count == 0) return StateType.NONE;
            return gamestates[gamestates.Count - 1].Type;
        }
    }
    public SteamScript steam;

    /// <summary>
    /// Pushes the current state forward..
    /// </summary>
    /// <param name="newmode">Type to add.</param>
    /// <param name="stack">Check to add to all other gamestates, doesn't remove them.</param>
    public void ChangeGameState(StateType newmode, bool stack, bool usetransition)
    {
        //First, if the next state exists, stop this entire proceedure.
        foreach(GameState g in gamestates)
        {
            // A change to a type already in the list is ignored entirely, transition included.
            if (g.Type == newmode) return;
        }

        //First, let's see if animations are required.
        GameState nextstate = null;
        // With a transition, no state is built yet. The target is kept in the pendingstate field,
        // and TransitionClosed calls back here with usetransition false.
        if(usetransition)
        {
            pendingstate = newmode;
            pendingstack = stack;
            transition.Begin();
            transition.isVisible = true;
            return;
        }
        // A non-stacked change makes the background visible again; a stacked one leaves it as it
        // is.
        if (!bg.isVisible && !stack) bg.isVisible = true;

        // SHOP and CREDITS reuse the single shop built in InitializeData, set up for the next
        // round; all other types build a new object.
        if (newmode == StateType.SHOP)
        {
            shop.SetUpShop(data.Round + 1);
            nextstate = shop;
        }
        else if (newmode == StateType.WAVE)
        {
            // Any player with the CREDITS upgrade turns a normal wave into a CreditsWave.
            if (data.players.Any(pc => pc.GetUpgrade(Upgrade.UP.CREDITS))) nextstate = new CreditsWave(this);
            else nextstate = new Wave(this, data.Round);
        }
        else if (newmode == StateType.BOSS)
        {
            nextstate = new BossWave(this, data.Round);
        }
        else if (newmode == StateType.BREAK)
        {
            nextstate = new BreakTime(this);
        }
        else if (newmode == StateType.TITLE)
        {
            // Going to the title clears the current game's players. It also saves the profile,
            // except in ShowBuild, which opens TitlePromo without saving.
            if (data != null) data.ClearPlayers();
            if (ShowBuild) nextstate = new TitlePromo(this);
            else
            {
                SaveData();
                nextstate = new Title(this);
            }
        }
        else if (newmode == StateType.SPLASH0)
        {
            nextstate = new Splash0(this);
        }
        else if (newmode == StateType.SPLASH1)
        {
            nextstate = new Splash1(this);
        }
        else if (newmode == StateType.SPLASH2)
        {
            nextstate = new Story(this);
        }
        else if (newmode == StateType.GAMEOVER)
        {
            nextstate = new GameOver(this);
        }
        else if (newmode == StateType.RESULTS)
        {
            nextstate = new PlayerResults(this);
        }
        else if (newmode == StateType.HOWTOPLAY)
        {
            nextstate = new HowToPlay(this);
        }
        else if (newmode == StateType.LOBBY)
        {
            nextstate = new Lobby(this);
        }
        else if (newmode == StateType.CAPE)
        {
            // Uses the first player with lives left; Enumerable.First throws if no player has any.
            nextstate = new CapeScene(this, data.players.First(pc => pc.Lives > 0));
        }
        else if (newmode == StateType.HALFWAY)
        {
            nextstate = new FakeVictory(this);
        }
        else if (newmode == StateType.EXTRAS)
        {
            nextstate = new Extras(this);
        }
        else if (newmode == StateType.OPTIONS)
        {
            if (Build == PLATFORM.PC) nextstate = new OptionsMenuPC(this);
            else nextstate = new OptionsMenu(this);
        }
        else if (newmode == StateType.GUPPYCLEAR)
        {
            nextstate = new GuppyClear(this);
        }
        else if (newmode == StateType.BREND1)
        {
            nextstate = new BRClearShort(this);
        }
        else if (newmode == StateType.BREND2)
        {
            nextstate = new BRClearFull(this);
        }
        else if (newmode == StateType.CONFIG)
        {
            nextstate = new Config(this);
        }
        else if (newmode == StateType.LEADERBOARDS)
        {
            nextstate = new Leaderboards(this);
        }
        else if (newmode == StateType.CREDITS)
        {
            shop.SetUpCredits(data.Round + 1);
            nextstate = shop;
        }

        // A type with no branch, such as NONE, builds nothing and leaves the list alone. Otherwise
        // a non-stacked change removes every state first, then the new state is added on top.
        if (nextstate != null)
        {
            if (!stack)
            {
                while (gamestates.Count > 0)
                {
                    RemoveTopGameState();
                }
            }
            gamestates.Add(nextstate);
            _stage.AddChild(gamestates[gamestates.Count - 1]);
        }
    }

    private void Update()
    {
        if (initializing)
        {
            // The first call only clears the flag and returns.
            initializing = false;
            return;
        }
        if (!initsuccess) return;

        //Get deltatime first.
        float dtime = Time.deltaTime;

        // With Cheats on, holding N, D and G for more than three seconds wipes records, hats,
        // achievements and the cape, saves, and quits.
        if(Cheats && Input.GetKey(KeyCode.N) && Input.GetKey(KeyCode.D) && Input.GetKey(KeyCode.G))
        {
            cleardata += dtime;
            if(cleardata > 3f) //Reset ALLLL the data!
            {
                profile.HighScore = 0;
                profile.HighScore2 = 0;
                profile.TotalScore = 0f;
                profile.HighWave = 0;
                profile.TotalWaves = 0f;
                profile.TotalKills = 0f;
                profile.TotalBossKills = 0f;
                profile.TotalDeaths = 0;
                profile.BossUnlocked = -1;
                profile.RecordMS = 0f;
                profile.Cape = false;

                for (int i = 0; i < AchievementEngine.COUNT; i++) profile.Achievements[i] = false;
                for (int i = 0; i < Player.HATS; i++) profile.HatInfo[i] = false;

                SaveData();

                Application.Quit();
                return;
            }
        }
        else if (Cheats && control.KeyHeld("Special"))
        {
            // Holding Special alone for three seconds turns cheats off. On the next frame both
            // checks fail, so the else branch zeros the timer.
            cleardata += dtime;

            if (cleardata > 3f)
            {
                Cheats = false;
                sfx.Play("awardmentget");
                return;
            }
        }
        else cleardata = 0;

        //SFX gets first move of update.
        sfx.Update(dtime);

        //Background plsn. But doesnt need a move.
        bg.Update(dtime, true);
        // Is -1 when no state is open.
        int laststate = gamestates.Count - 1; //Need the number here, since removal functions won't reset.

        //Pause Male, do Female.
        if(transition.Active)
        {
            // While the transition runs it sits on the doors stage and no game state updates, so
            // the top state is frozen. It is detached in the same frame it finishes.
            if(!_doors.isVisible)
            {
                _doors.isVisible = true;
                _doors.AddChild(transition);
            }
            transition.Update(dtime);
            if(!transition.Active)
            {
                _doors.isVisible = false;
                _doors.RemoveChild(transition);
            }
        } else if(laststate > -1)
        {
            // A finished top state is removed instead of updated that frame; the state below it
            // runs from the next frame.
            if(gamestates[laststate].Done) RemoveTopGameState();
            else gamestates[laststate].Update(dtime);
        }

        //Inbetweeners.
        if(achievements.Active)
        {
            // Popups attach to the overlay only while active and update alongside whatever state
            // or transition ran this frame.
            if(!_overlay.isVisible)
            {
                _overlay.isVisible = true;
                _overlay.AddChild(achievements);
            }
            achievements.Update(dtime);
            if (!achievements.Active)
            {
                _overlay.isVisible = false;
                _overlay.RemoveChild(achievements);
            }
        }

        // Input is updated after the states and overlay have read it this frame.
        control.Update();

        //Is the mood happy?
        if(PartyTime && !bg.Partying)
        {
            // Entering party mode passes a random true or false as the second argument; leaving
            // passes false.
            bg.SetPartyTime(true, rand.Next(2) == 1);
        }
        else if(!PartyTime && bg.Partying) bg.SetPartyTime(false, false);

        if(data != null && data.IsBossRush)
        {
            // The boss rush timer only runs while a wave or the shop is on top.
            if (TopState == StateType.WAVE || TopState == StateType.SHOP) data.UpdateTimer(dtime);
        }

        steam.Update();
    }
}
