/*
 * Bridges the game to Steamworks for achievements, three leaderboards and one cloud save file. The
 * game calls Update each frame; once SteamManager reports Steam is up, Update registers the
 * callbacks and keeps requesting user stats until the request is accepted. Only after
 * OnUserStatsReceived marks the stats valid does Update flush pending achievement stores, run a
 * queued cloud load and pump SteamAPI.RunCallbacks. Leaderboards work as a polled chain:
 * FindLeaderboard stores a board handle through a call result, the two download methods fill one
 * shared entries buffer and raise a flag, and the getters read entries from that buffer. The cloud
 * save moves the game's save string as raw UTF-16 bytes to and from a single remote file.
 */
using UnityEngine;
using System;
using Steamworks;

/// <summary>
/// Wraps the Steam connection. It can be built before Steam is up, because Update (or a
/// FindLeaderboard before it) does the setup lazily once SteamManager reports initialized.
/// </summary>
public class SteamScript
{
    /// <summary>
    /// Local record of one achievement. m_strName is the API name that SetAchievement and
    /// GetAchievement take, and m_bAchieved is refreshed from Steam once stats arrive, keeping an
    /// unlock made before then.
    /// </summary>
    private class Achievement_t
    {
        public int m_eAchievementID;
        public string m_strName;
        public string m_strDisplayName;
        public string m_strDescription;
        public bool m_bAchieved;

        public Achievement_t(int achievementID, string name, string desc)
        {
            m_eAchievementID = achievementID;
            m_strName = name;
            m_strDescription = desc;
            m_bAchieved = false;
        }
    }

    /// <summary>
    /// Each mode maps to a board code used by lb_found and lb_findinglb, as set in FindLeaderboard:
    /// NORMAL is 0, HEARTLESS is 1 and BOSS is 2.
    /// </summary>
    public enum BOARDMODE {NORMAL, HEARTLESS, BOSS};

    /// <summary>
    /// Handle of the most recently found board. Both downloads and PostLeaderboardScore act on it,
    /// so a find for the right board must complete before they are called.
    /// </summary>
    private SteamLeaderboard_t m_SteamLeaderboard = new SteamLeaderboard_t();
    /// <summary>
    /// Shared result buffer for both DownloadLeaderboardEntries and DownloadMyScore; whichever
    /// download completes later replaces the earlier result.
    /// </summary>
    private SteamLeaderboardEntries_t m_SteamLeaderboardEntries = new SteamLeaderboardEntries_t();
    public Game1 game;

    /// <summary>
    /// Set from the app ID in Initialize and compared with m_nGameID, so stat and achievement
    /// callbacks for other games are ignored.
    /// </summary>
    private CGameID m_GameID;

    /// <summary>
    /// m_bRequestedStats stays false until RequestCurrentStats is accepted, so Update retries each
    /// frame. m_bStatsValid gates everything after it in Update. m_bStoreStats marks achievement
    /// changes that StoreStats has not yet accepted.
    /// </summary>
    private bool m_bRequestedStats;
    private bool m_bStatsValid;
    private bool m_bStoreStats;

    private bool initialized;
    /// <summary>
    /// lb_me picks which flag the next completed download raises: lb_medownloaded for
    /// DownloadMyScore, or lb_entriesdownloaded for DownloadLeaderboardEntries.
    /// </summary>
    private bool lb_entriesdownloaded, lb_me, lb_medownloaded;
    /// <summary>
    /// Board codes from BOARDMODE, with -1 meaning none. lb_found is the board whose handle sits in
    /// m_SteamLeaderboard; lb_findinglb is the board a pending find asked for.
    /// </summary>
    private int lb_found, lb_findinglb;

    private bool overlay_open;

    private float m_flGameFeetTraveled;
    private float m_ulTickCountGameStart;
    private double m_flGameDurationSeconds;

    protected Callback<GameOverlayActivated_t> m_GameOverlayActivated;
    protected Callback<UserStatsReceived_t> m_UserStatsReceived;
    protected Callback<UserAchievementStored_t> m_UserAchievementStored;
    private CallResult<LeaderboardFindResult_t> LeaderboardFindResult;
    private CallResult<LeaderboardScoresDownloaded_t> LeaderboardScoresDownloaded;
    private CallResult<LeaderboardScoreUploaded_t> LeaderboardScoreUploaded;

    /// <summary>
    /// UnlockAchievement indexes this array by position, so a position from 0 to 11 selects an
    /// entry, not the first constructor argument; e.g. position 1 is the entry built with 5.
    /// </summary>
    private Achievement_t[] m_Achievements = new Achievement_t[] {
                                                                    new Achievement_t(0, "Invincible Defender", "Complete Boss Rush mode. Talk about deja vu!"),
                                                                    new Achievement_t(5, "True Defender", "Defeat the final terror of the sea. No bigger fish to fry!"),
                                                                    new Achievement_t(6, "The Dead Sea", "Amass a total of 53594 kills...give or take 52594."),
                                                                    new Achievement_t(7, "Confetti Everywhere", "Acquire over 9000 points in a single game. But try not to break anything."),
                                                                    new Achievement_t(8, "Hang Time", "Clear a bouncy castle round by bouncing off the floor fewer than 6 times. You should play Bassketball!"),
                                                                    new Achievement_t(9, "Cool Fish", "What a horrible night to have a sweet pair of sunglasses."),
                                                                    new Achievement_t(10, "Reckless Shopper", "Clear 10 shop rounts within 2 seconds each in a single game. Don't look, just pick!"),
                                                                    new Achievement_t(11, "Tsundere Shark", "With the lipstick equipped, smooch a shark. I'm just after the achievement - it's not like I like you or anything!"),
                                                                    new Achievement_t(12, "Pacifish", "Survive 10 waves with a score of 0. Nothing like a game of Invasion Golf!"),
                                                                    new Achievement_t(13, "Snappy Dresser", "Wear 3 hats in a single game. That's called a Hat Trick!"),
                                                                    new Achievement_t(14, "Rite of Passage", "Acquire the hero's cape. Finally, some clothing!"),
                                                                    new Achievement_t(15, "Party Hard!", "Clear 10 consecutive waves wearing the Foam Dome. Now you're drinkin' like a fish!")
                                                                 };

    public SteamScript(Game1 g)
    {
        game = g;
        initialized = false;
        overlay_open = false;
        attemptread = false;
        // -1 means no board is known yet, so LeaderboardFound stays false until a find completes.
        lb_found = -1;
    }

    /// <summary>
    /// Reports SteamManager's state directly, so it can be true before Initialize has run.
    /// </summary>
    public bool Connected { get {return SteamManager.Initialized;} }

    /// <summary>
    /// Runs once: it returns early if setup is already done or while Steam is down, so both Update
    /// and FindLeaderboard can call it freely. Callbacks created here fire during
    /// SteamAPI.RunCallbacks; each call result fires once for every handle later given to its Set.
    /// </summary>
    private void Initialize()
    {
        if (initialized || !SteamManager.Initialized)
            return;

        initialized = true;
        m_GameID = new CGameID(SteamUtils.GetAppID());

        m_GameOverlayActivated = Callback<GameOverlayActivated_t>.Create(OnGameOverlayActivated);
        m_UserStatsReceived = Callback<UserStatsReceived_t>.Create(OnUserStatsReceived);
        m_UserAchievementStored = Callback<UserAchievementStored_t>.Create(OnAchievementStored);

        LeaderboardFindResult = CallResult<LeaderboardFindResult_t>.Create(OnLeaderboardFindResult);
        LeaderboardScoresDownloaded = CallResult<LeaderboardScoresDownloaded_t>.Create(OnLeaderboardScoresDownloaded);
        LeaderboardScoreUploaded = CallResult<LeaderboardScoreUploaded_t>.Create(OnLeaderboardScoreUploaded);

        m_bRequestedStats = false;
        m_bStatsValid = false;
        lb_me = false; lb_medownloaded = false;
        lb_found = -1; lb_findinglb = -1;
    }

    private void OnGameOverlayActivated(GameOverlayActivated_t pCallback)
    {
        if (pCallback.m_bActive != 0)
            overlay_open = true;
        else
            overlay_open = false;
    }

    public bool Overlay { get { return overlay_open; } }

    /// <summary>
    /// When the board is found, the pending code becomes lb_found and the handle is stored. When it
    /// is not found, lb_found stays at the -1 that FindLeaderboard left, so LeaderboardFound keeps
    /// reporting false.
    /// </summary>
    private void OnLeaderboardFindResult(LeaderboardFindResult_t pCallback, bool bIOFailure)
    {
        if (pCallback.m_bLeaderboardFound == 0)
            return;
        m_SteamLeaderboard = pCallback.m_hSteamLeaderboard;
        lb_found = lb_findinglb;
        lb_findinglb = -1;
    }

    /// <summary>
    /// Says only that some board is known; lb_found holds which one.
    /// </summary>
    public bool LeaderboardFound { get { return lb_found >= 0; } }
    public bool LeaderboardDownloaded { get { return lb_entriesdownloaded; } }
    public bool MyLeaderboardDownloaded { get { return lb_medownloaded; } }

    private void OnLeaderboardScoresDownloaded(LeaderboardScoresDownloaded_t pCallback, bool bIOFailure)
    {
        // On IO failure neither flag is raised, so callers polling LeaderboardDownloaded or
        // MyLeaderboardDownloaded keep seeing false.
        if (bIOFailure)
            return;
        m_SteamLeaderboardEntries = pCallback.m_hSteamLeaderboardEntries;
        // lb_me is read when the download completes, so it reflects whichever download method ran
        // last.
        if (lb_me)
            lb_medownloaded = true;
        else
            lb_entriesdownloaded = true;
    }

    private void OnLeaderboardScoreUploaded(LeaderboardScoreUploaded_t pCallback, bool bIOFailure)
    {
        Debug.Log("[" + LeaderboardScoreUploaded_t.k_iCallback + " - LeaderboardScoreUploaded] - " + pCallback.m_bSuccess + " -- " + pCallback.m_nScore + " -- " + pCallback.m_bScoreChanged);
    }

    private void OnLeaderboardUGCSet(LeaderboardUGCSet_t pCallback, bool bIOFailure)
    {
        Debug.Log("[" + LeaderboardUGCSet_t.k_iCallback + " - LeaderboardUGCSet] - " + pCallback.m_eResult + " -- " + pCallback.m_hSteamLeaderboard);
    }

    /// <summary>
    /// Marks the entry locally first, so repeat calls do nothing, then sets the achievement in
    /// Steam's local stats. The change is sent on only when Update later gets StoreStats to
    /// succeed. An unlock made before stats arrive keeps its local flag, and OnUserStatsReceived
    /// sets it again if Steam reports it locked. An achieveID outside 0 to 11 throws
    /// IndexOutOfRangeException.
    /// </summary>
    public void UnlockAchievement(int achieveID)
    {
        if (m_Achievements[achieveID].m_bAchieved)
            return;

        m_Achievements[achieveID].m_bAchieved = true;

        SteamUserStats.SetAchievement(m_Achievements[achieveID].m_strName);
        m_bStoreStats = true;
    }

    private void OnAchievementStored(UserAchievementStored_t pCallback)
    {
        if ((ulong)m_GameID == pCallback.m_nGameID)
        {
            // An m_nMaxProgress of 0 marks a full unlock; any other value reports progress toward
            // the achievement.
            if (pCallback.m_nMaxProgress == 0)
                Debug.Log("Achievement '" + pCallback.m_rgchAchievementName + "' unlocked!");
            else
                Debug.Log("Achievement '" + pCallback.m_rgchAchievementName + "' progress callback, (" + pCallback.m_nCurProgress + "," + pCallback.m_nMaxProgress + ")");
        }
    }

    /// <summary>
    /// Only a successful result for this game sets m_bStatsValid, which lets Update go on to store
    /// stats and load the cloud save. A failed result is just logged, and because m_bRequestedStats
    /// is already true, Update does not ask again.
    /// </summary>
    private void OnUserStatsReceived(UserStatsReceived_t pCallback)
    {
        if (!SteamManager.Initialized)
            return;

        if ((ulong)m_GameID == pCallback.m_nGameID)
        {
            if (pCallback.m_eResult == EResult.k_EResultOK)
            {
                Debug.Log("Received stats and achievements from Steam\n");

                m_bStatsValid = true;

                foreach (Achievement_t ach in m_Achievements)
                {
                    // Saves the local unlock state before GetAchievement overwrites m_bAchieved
                    // through the out parameter.
                    bool unlocked = ach.m_bAchieved;
                    if (SteamUserStats.GetAchievement(ach.m_strName, out ach.m_bAchieved))
                    {
                        // Sets again an unlock made before the stats arrived; its store is still queued.
                        if (unlocked && !ach.m_bAchieved)
                            ach.m_bAchieved = SteamUserStats.SetAchievement(ach.m_strName);
                        // Replaces the local name and description with Steam's display text.
                        ach.m_strDisplayName = SteamUserStats.GetAchievementDisplayAttribute(ach.m_strName, "name");
                        ach.m_strDescription = SteamUserStats.GetAchievementDisplayAttribute(ach.m_strName, "desc");
                    }
                    else
                    {
                        Debug.LogError("FAIL for Achievement " + ach.m_strName + ". Is it registered?");
                    }
                }
            }
            else
            {
                Debug.Log("RequestStats - failed, " + pCallback.m_eResult);
            }
        }
    }

    /// <summary>
    /// Asking again for the board that is already found does nothing. Any other request clears
    /// lb_found, so LeaderboardFound is false until the callback, records the pending code, and
    /// binds the handle to the find call result. Example: with NORMAL found (lb_found 0), asking
    /// for BOSS sets lb_found to -1 and lb_findinglb to 2, and a successful result then makes
    /// lb_found 2.
    /// </summary>
    public void FindLeaderboard(BOARDMODE board)
    {
        if (!SteamManager.Initialized)
            return;
        // Ensures the call results exist before Set is called on one of them below.
        Initialize();
        if (lb_found == 0 && board == BOARDMODE.NORMAL)
            return;
        else if (lb_found == 1 && board == BOARDMODE.HEARTLESS)
            return;
        else if (lb_found == 2 && board == BOARDMODE.BOSS)
            return;
        lb_found = -1;
        SteamAPICall_t handle;
        if (board == BOARDMODE.HEARTLESS)
        {
            handle = SteamUserStats.FindLeaderboard("Most Heartless Fighting Fish");
            lb_findinglb = 1;
        }
        else if (board == BOARDMODE.BOSS)
        {
            handle = SteamUserStats.FindLeaderboard("Boss Rush");
            lb_findinglb = 2;
        }
        else
        {
            handle = SteamUserStats.FindLeaderboard("Most Fearsome Fighting Fish");
            lb_findinglb = 0;
        }
        LeaderboardFindResult.Set(handle);
    }

    /// <summary>
    /// Lets a caller reset LeaderboardDownloaded after using the entries, without starting a new
    /// download.
    /// </summary>
    public void ClearDownloadFlag()
    {
        lb_entriesdownloaded = false;
    }

    /// <summary>
    /// start and end are passed straight to Steam as the requested range, for both the friends and
    /// the global request. Clearing lb_me means only LeaderboardDownloaded turns true when this
    /// download finishes.
    /// </summary>
    public void DownloadLeaderboardEntries(int start, int end, bool friendsonly)
    {
        lb_me = false;
        lb_entriesdownloaded = false;
        lb_medownloaded = false;
        SteamAPICall_t handle;
        if (friendsonly)
            handle = SteamUserStats.DownloadLeaderboardEntries(m_SteamLeaderboard, ELeaderboardDataRequest.k_ELeaderboardDataRequestFriends, start, end);
        else
            handle = SteamUserStats.DownloadLeaderboardEntries(m_SteamLeaderboard, ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal, start, end);
        // null keeps the handler given at Create.
        LeaderboardScoresDownloaded.Set(handle, null);
    }

    // This is a weird thing to have to do, but we want to download the entry with our data *separately*
    // Otherwise, Steam will always put our user at position 0 in the results, causing chaos!
    public void DownloadMyScore()
    {
        lb_me = true;
        lb_entriesdownloaded = false;
        lb_medownloaded = false;
        SteamAPICall_t handle;
        CSteamID[] me = new CSteamID[1];
        me[0] = SteamUser.GetSteamID();
        // Requests only the current user's entry, which then sits at index 0 of the shared buffer
        // for GetMyLeaderboardScore.
        handle = SteamUserStats.DownloadLeaderboardEntriesForUsers(m_SteamLeaderboard, me, 1);
        LeaderboardScoresDownloaded.Set(handle, null);
    }

    /// <summary>
    /// Meant for use after MyLeaderboardDownloaded turns true; it reads index 0 of whatever the
    /// buffer last received. If the read fails, it returns an empty name with a score and rank of
    /// -1.
    /// </summary>
    public LeaderboardStats GetMyLeaderboardScore()
    {
        LeaderboardEntry_t entry;
        if (SteamUserStats.GetDownloadedLeaderboardEntry(m_SteamLeaderboardEntries, 0, out entry, null, 0 ))
            return new LeaderboardStats(SteamFriends.GetFriendPersonaName(entry.m_steamIDUser), entry.m_nScore, entry.m_nGlobalRank);
        else
            return new LeaderboardStats(String.Empty, -1, -1);
    }

    /// <summary>
    /// id is a 0-based index into the downloaded set, not a global rank; e.g. after a global
    /// download starting at 11, id 0 is the entry at rank 11. An id outside the set falls back to
    /// an empty name with a score and rank of -1.
    /// </summary>
    public LeaderboardStats GetLeaderboardEntry(int id)
    {
        LeaderboardEntry_t entry;
        if (SteamUserStats.GetDownloadedLeaderboardEntry(m_SteamLeaderboardEntries, id, out entry, null, 0 ))
            return new LeaderboardStats(SteamFriends.GetFriendPersonaName(entry.m_steamIDUser), entry.m_nScore, entry.m_nGlobalRank);
        else
            return new LeaderboardStats(String.Empty, -1, -1);
    }

    public void PostLeaderboardScore(int score)
    {
        // ForceUpdate replaces the stored score even when the new one is lower. The score goes to
        // whichever board m_SteamLeaderboard last held.
        SteamAPICall_t handle = SteamUserStats.UploadLeaderboardScore(m_SteamLeaderboard, ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodForceUpdate, score, null, 0);
        LeaderboardScoreUploaded.Set(handle, null);
        Debug.Log("UploadLeaderboardScore(" + m_SteamLeaderboard + ", ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodForceUpdate, " + score + ", null, 0) - " + handle);
    }

    private static String FNAME = "fishstats.dat";
    private bool attemptread;

    /// <summary>
    /// Only queues the read: Update performs it once stats are valid, and LoadCloudSave clears the
    /// flag.
    /// </summary>
    public void AttemptRead()
    {
        attemptread = true;
    }

    /// <summary>
    /// The file holds raw UTF-16 code units, two bytes per char, as DoCloudSave writes them. The
    /// 4000-byte buffer gives 2000 chars; a last odd byte is dropped.
    /// </summary>
    public void LoadCloudSave()
    {
        attemptread = false;
        byte[] data = new Byte[4000];
        int bytesread = SteamRemoteStorage.FileRead(FNAME, data, data.Length);
        Debug.Log("Read complete: " + bytesread + " bytes read");
        // With nothing read, the game's save data is left untouched.
        if (bytesread == 0)
            return;
        // Example: 7 bytes read gives 3 chars, so only the first 6 bytes are copied.
        char[] cdata = new Char[bytesread/2];
        Buffer.BlockCopy(data, 0, cdata, 0, cdata.Length*2);
        game.UpdateSaveData(new String(cdata));
    }

    /// <summary>
    /// Each UTF-16 char is copied as two bytes, so a 10-char save writes 20 bytes. LoadCloudSave
    /// reads back at most 4000 bytes, which holds 2000 chars.
    /// </summary>
    public void DoCloudSave()
    {
        String saveData = game.GetSaveData();
        byte[] data = new Byte[saveData.Length*2];
        Buffer.BlockCopy(saveData.ToCharArray(), 0, data, 0, data.Length);
        if (SteamRemoteStorage.FileWrite(FNAME, data, data.Length))
            Debug.Log("Cloud write successful: " + data.Length + " bytes written.");
        else
            Debug.Log("Cloud write FAILED!");
    }

    /// <summary>
    /// Order matters: setup and the stats request come first, and nothing below runs until
    /// OnUserStatsReceived has marked the stats valid. Queued achievement stores and a queued cloud
    /// read therefore wait for that.
    /// </summary>
    public void Update()
    {
        if (!SteamManager.Initialized)
            return;

        if (!initialized)
            Initialize();

        if (!m_bRequestedStats)
        {
            m_bRequestedStats = SteamUserStats.RequestCurrentStats();
        }

        if (!m_bStatsValid)
            return;

        if (m_bStoreStats)
        {
            // Keeps the flag set until StoreStats accepts, so the store is retried on the next
            // frame.
            m_bStoreStats = !SteamUserStats.StoreStats();
        }

        // If we're set for a cloud load, do that now
        if (attemptread)
            LoadCloudSave();

        // Reached only while stats are valid; dispatches pending Steam callbacks and call results.
        SteamAPI.RunCallbacks();
    }
}
