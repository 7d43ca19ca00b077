// A plain stand-in for the Steam client behind Steamworks.NET's static API classes, written from the
// game's callers (src/SteamScript.cs). One local user; awards and leaderboards are kept in
// SteamStats.txt and the cloud files in a folder, both under Application.dataPath.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Steamworks
{
    public static class SteamAPI
    {
        private static List<Action> s_pending = new List<Action>();
        private static ulong s_lastCall;

        /// <summary>
        /// Delivers the results queued before this call. Results queued by the handlers wait for the
        /// next call.
        /// </summary>
        public static void RunCallbacks()
        {
            List<Action> ready = s_pending;
            s_pending = new List<Action>();
            foreach (Action deliver in ready)
                deliver();
        }

        internal static SteamAPICall_t QueueCallResult<T>(T result)
        {
            SteamAPICall_t hAPICall = new SteamAPICall_t(++s_lastCall);
            s_pending.Add(() => CallResult<T>.Dispatch(hAPICall, result));
            return hAPICall;
        }

        internal static void QueueCallback<T>(T result)
        {
            s_pending.Add(() => Callback<T>.Dispatch(result));
        }
    }

    public static class SteamUtils
    {
        // Steamworks' example app id, standing in for the game's own.
        private const uint AppId = 480;

        public static AppId_t GetAppID()
        {
            return new AppId_t(AppId);
        }
    }

    public static class SteamUser
    {
        /// <summary>
        /// A fixed id, where the real SteamUser.GetSteamID gives the logged-on user's.
        /// </summary>
        internal static readonly CSteamID LocalUser = new CSteamID(76561197960265729);

        public static CSteamID GetSteamID()
        {
            return LocalUser;
        }
    }

    public static class SteamFriends
    {
        /// <summary>
        /// Gives the operating system's user name for the local user and an empty string for anyone
        /// else, where Steam gives persona names.
        /// </summary>
        public static string GetFriendPersonaName(CSteamID steamIDFriend)
        {
            if (steamIDFriend.m_SteamID == SteamUser.LocalUser.m_SteamID)
                return Environment.UserName;
            return "";
        }
    }

    public static class SteamRemoteStorage
    {
        private static string CloudPath(string pchFile)
        {
            return Path.Combine(Application.dataPath, "SteamCloud", pchFile);
        }

        /// <summary>
        /// Returns the number of bytes read, at most cubDataToRead; 0 when there is no such file.
        /// </summary>
        public static int FileRead(string pchFile, byte[] pvData, int cubDataToRead)
        {
            string path = CloudPath(pchFile);
            if (!File.Exists(path))
                return 0;
            byte[] contents = File.ReadAllBytes(path);
            int count = Math.Min(contents.Length, cubDataToRead);
            Array.Copy(contents, pvData, count);
            return count;
        }

        /// <summary>
        /// Always gives true; a failing write throws here, where Steam's FileWrite returns false.
        /// </summary>
        public static bool FileWrite(string pchFile, byte[] pvData, int cubData)
        {
            string path = CloudPath(pchFile);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (FileStream file = File.Create(path))
                file.Write(pvData, 0, cubData);
            return true;
        }
    }

    public static class SteamUserStats
    {
        private static readonly HashSet<string> s_achievements = new HashSet<string>();
        private static readonly List<string> s_achievementsToStore = new List<string>();

        // Each board holds the users' scores in upload order; ranks are worked out when downloaded.
        private static readonly Dictionary<string, SteamLeaderboard_t> s_boardsByName = new Dictionary<string, SteamLeaderboard_t>();
        private static readonly Dictionary<ulong, List<LeaderboardEntry_t>> s_boards = new Dictionary<ulong, List<LeaderboardEntry_t>>();
        private static readonly Dictionary<ulong, LeaderboardEntry_t[]> s_downloads = new Dictionary<ulong, LeaderboardEntry_t[]>();
        private static ulong s_lastDownload;
        private static bool s_loaded;

        private static string StatsPath
        {
            get { return Path.Combine(Application.dataPath, "SteamStats.txt"); }
        }

        private static ulong GameID
        {
            get { return (ulong)new CGameID(SteamUtils.GetAppID()); }
        }

        /// <summary>
        /// Always succeeds with an OK result and makes no request, where the real call can fail or
        /// report an error.
        /// </summary>
        public static bool RequestCurrentStats()
        {
            UserStatsReceived_t result = new UserStatsReceived_t();
            result.m_nGameID = GameID;
            result.m_eResult = EResult.k_EResultOK;
            SteamAPI.QueueCallback(result);
            return true;
        }

        /// <summary>
        /// Writes the award to disk at once and returns true for any name, where Steam refuses
        /// names the app does not define and holds awards until StoreStats.
        /// </summary>
        public static bool SetAchievement(string pchName)
        {
            Load();
            s_achievements.Add(pchName);
            Save();
            if (!s_achievementsToStore.Contains(pchName))
                s_achievementsToStore.Add(pchName);
            return true;
        }

        /// <summary>
        /// Returns true with false achieved for an unknown name, where Steam returns false.
        /// </summary>
        public static bool GetAchievement(string pchName, out bool pbAchieved)
        {
            Load();
            pbAchieved = s_achievements.Contains(pchName);
            return true;
        }

        /// <summary>
        /// Queues one UserAchievementStored_t for each award set since the last call and nothing
        /// more; Steam also reports a UserStatsStored_t.
        /// </summary>
        public static bool StoreStats()
        {
            foreach (string name in s_achievementsToStore)
            {
                UserAchievementStored_t result = new UserAchievementStored_t();
                result.m_nGameID = GameID;
                result.m_rgchAchievementName = name;
                SteamAPI.QueueCallback(result);
            }
            s_achievementsToStore.Clear();
            return true;
        }

        /// <summary>
        /// The stand-in holds no display text: an award's name is its API name, with no description,
        /// and none is hidden.
        /// </summary>
        public static string GetAchievementDisplayAttribute(string pchName, string pchKey)
        {
            if (pchKey == "name")
                return pchName;
            if (pchKey == "hidden")
                return "0";
            return "";
        }

        /// <summary>
        /// Creates a board for any unknown name and reports it found, where Steam's FindLeaderboard
        /// reports a missing board as not found.
        /// </summary>
        public static SteamAPICall_t FindLeaderboard(string pchLeaderboardName)
        {
            Load();
            LeaderboardFindResult_t result = new LeaderboardFindResult_t();
            result.m_hSteamLeaderboard = Board(pchLeaderboardName);
            result.m_bLeaderboardFound = 1;
            return SteamAPI.QueueCallResult(result);
        }

        /// <summary>
        /// Replaces the user's score (the game asks for ForceUpdate). A board that was never found
        /// gives the invalid call, and no result.
        /// </summary>
        public static SteamAPICall_t UploadLeaderboardScore(SteamLeaderboard_t hSteamLeaderboard, ELeaderboardUploadScoreMethod eLeaderboardUploadScoreMethod, int nScore, int[] pScoreDetails, int cScoreDetailsCount)
        {
            // The upload method and the details are ignored, so every upload replaces the user's
            // score, even with a lower one.
            List<LeaderboardEntry_t> scores;
            if (!s_boards.TryGetValue(hSteamLeaderboard.m_SteamLeaderboard, out scores))
                return new SteamAPICall_t();
            CSteamID user = SteamUser.GetSteamID();
            int index = scores.FindIndex(e => e.m_steamIDUser.m_SteamID == user.m_SteamID);
            bool changed = index < 0 || scores[index].m_nScore != nScore;
            LeaderboardEntry_t entry = new LeaderboardEntry_t();
            entry.m_steamIDUser = user;
            entry.m_nScore = nScore;
            if (index < 0)
                scores.Add(entry);
            else
                scores[index] = entry;
            Save();
            LeaderboardScoreUploaded_t result = new LeaderboardScoreUploaded_t();
            result.m_bSuccess = 1;
            result.m_nScore = nScore;
            result.m_bScoreChanged = (byte)(changed ? 1 : 0);
            return SteamAPI.QueueCallResult(result);
        }

        /// <summary>
        /// Global gives ranks nRangeStart to nRangeEnd (1-based, inclusive); Friends gives the local
        /// user's entry, the only friend there is. The game makes no other kind of request.
        /// </summary>
        public static SteamAPICall_t DownloadLeaderboardEntries(SteamLeaderboard_t hSteamLeaderboard, ELeaderboardDataRequest eLeaderboardDataRequest, int nRangeStart, int nRangeEnd)
        {
            if (!s_boards.ContainsKey(hSteamLeaderboard.m_SteamLeaderboard))
                return new SteamAPICall_t();
            IEnumerable<LeaderboardEntry_t> ranked = Ranked(hSteamLeaderboard);
            if (eLeaderboardDataRequest == ELeaderboardDataRequest.k_ELeaderboardDataRequestFriends)
                ranked = ranked.Where(e => e.m_steamIDUser.m_SteamID == SteamUser.GetSteamID().m_SteamID);
            else
                ranked = ranked.Where(e => e.m_nGlobalRank >= nRangeStart && e.m_nGlobalRank <= nRangeEnd);
            return QueueDownload(ranked.ToArray());
        }

        public static SteamAPICall_t DownloadLeaderboardEntriesForUsers(SteamLeaderboard_t hSteamLeaderboard, CSteamID[] prgUsers, int cUsers)
        {
            if (!s_boards.ContainsKey(hSteamLeaderboard.m_SteamLeaderboard))
                return new SteamAPICall_t();
            HashSet<ulong> users = new HashSet<ulong>(prgUsers.Take(cUsers).Select(u => u.m_SteamID));
            return QueueDownload(Ranked(hSteamLeaderboard).Where(e => users.Contains(e.m_steamIDUser.m_SteamID)).ToArray());
        }

        /// <summary>
        /// Reads entry index of a download; false past the end. No entry holds details.
        /// </summary>
        public static bool GetDownloadedLeaderboardEntry(SteamLeaderboardEntries_t hSteamLeaderboardEntries, int index, out LeaderboardEntry_t pLeaderboardEntry, int[] pDetails, int cDetailsMax)
        {
            pLeaderboardEntry = new LeaderboardEntry_t();
            LeaderboardEntry_t[] entries;
            if (!s_downloads.TryGetValue(hSteamLeaderboardEntries.m_SteamLeaderboardEntries, out entries) || index < 0 || index >= entries.Length)
                return false;
            pLeaderboardEntry = entries[index];
            return true;
        }

        private static SteamLeaderboard_t Board(string name)
        {
            SteamLeaderboard_t board;
            if (!s_boardsByName.TryGetValue(name, out board))
            {
                board = new SteamLeaderboard_t((ulong)s_boardsByName.Count + 1);
                s_boardsByName[name] = board;
                s_boards[board.m_SteamLeaderboard] = new List<LeaderboardEntry_t>();
            }
            return board;
        }

        // The file has one line an award achieved ("achievement<TAB>name") and one a score of the
        // local user ("score<TAB>board name<TAB>score").
        private static void Load()
        {
            if (s_loaded)
                return;
            s_loaded = true;
            if (!File.Exists(StatsPath))
                return;
            foreach (string[] fields in File.ReadAllLines(StatsPath).Select(line => line.Split('\t')))
            {
                if (fields[0] == "achievement")
                {
                    s_achievements.Add(fields[1]);
                }
                else if (fields[0] == "score")
                {
                    LeaderboardEntry_t entry = new LeaderboardEntry_t();
                    entry.m_steamIDUser = SteamUser.GetSteamID();
                    entry.m_nScore = int.Parse(fields[2]);
                    s_boards[Board(fields[1]).m_SteamLeaderboard].Add(entry);
                }
            }
        }

        private static void Save()
        {
            List<string> lines = s_achievements.Select(name => "achievement\t" + name).ToList();
            foreach (KeyValuePair<string, SteamLeaderboard_t> board in s_boardsByName)
                lines.AddRange(s_boards[board.Value.m_SteamLeaderboard].Select(e => "score\t" + board.Key + "\t" + e.m_nScore));
            File.WriteAllLines(StatsPath, lines);
        }

        // Highest score first; equal scores keep upload order.
        private static IEnumerable<LeaderboardEntry_t> Ranked(SteamLeaderboard_t board)
        {
            return s_boards[board.m_SteamLeaderboard].OrderByDescending(e => e.m_nScore).Select((e, i) =>
            {
                e.m_nGlobalRank = i + 1;
                return e;
            });
        }

        private static SteamAPICall_t QueueDownload(LeaderboardEntry_t[] entries)
        {
            SteamLeaderboardEntries_t handle = new SteamLeaderboardEntries_t(++s_lastDownload);
            s_downloads[handle.m_SteamLeaderboardEntries] = entries;
            LeaderboardScoresDownloaded_t result = new LeaderboardScoresDownloaded_t();
            result.m_hSteamLeaderboardEntries = handle;
            return SteamAPI.QueueCallResult(result);
        }
    }
}
