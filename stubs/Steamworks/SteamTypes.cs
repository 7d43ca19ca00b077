// A plain stand-in for the Steamworks.NET binding of the Steam client: its handles, enums, result
// structs and callback registration, written from the game's callers (src/SteamScript.cs).
using System.Collections.Generic;

namespace Steamworks
{
    public struct SteamAPICall_t
    {
        public ulong m_SteamAPICall;
        public SteamAPICall_t(ulong value) { m_SteamAPICall = value; }
        public override string ToString() { return m_SteamAPICall.ToString(); }
    }

    public struct SteamLeaderboard_t
    {
        public ulong m_SteamLeaderboard;
        public SteamLeaderboard_t(ulong value) { m_SteamLeaderboard = value; }
        public override string ToString() { return m_SteamLeaderboard.ToString(); }
    }

    public struct SteamLeaderboardEntries_t
    {
        public ulong m_SteamLeaderboardEntries;
        public SteamLeaderboardEntries_t(ulong value) { m_SteamLeaderboardEntries = value; }
    }

    public struct CSteamID
    {
        public ulong m_SteamID;
        public CSteamID(ulong value) { m_SteamID = value; }
    }

    public struct AppId_t
    {
        public uint m_AppId;
        public AppId_t(uint value) { m_AppId = value; }
    }

    public struct CGameID
    {
        public ulong m_GameID;
        public CGameID(AppId_t nAppID) { m_GameID = nAppID.m_AppId; }
        public static explicit operator ulong(CGameID that) { return that.m_GameID; }
    }

    public enum EResult
    {
        k_EResultOK = 1
    }

    public enum ELeaderboardDataRequest
    {
        k_ELeaderboardDataRequestGlobal = 0,
        k_ELeaderboardDataRequestFriends = 2
    }

    public enum ELeaderboardUploadScoreMethod
    {
        k_ELeaderboardUploadScoreMethodForceUpdate = 2
    }

    public struct GameOverlayActivated_t
    {
        public byte m_bActive;
    }

    public struct UserStatsReceived_t
    {
        public ulong m_nGameID;
        public EResult m_eResult;
    }

    public struct UserAchievementStored_t
    {
        public ulong m_nGameID;
        public string m_rgchAchievementName;
        public uint m_nCurProgress;
        public uint m_nMaxProgress;
    }

    public struct LeaderboardFindResult_t
    {
        public SteamLeaderboard_t m_hSteamLeaderboard;
        public byte m_bLeaderboardFound;
    }

    public struct LeaderboardScoresDownloaded_t
    {
        /// <summary>
        /// Carries no board or entry count, unlike the real struct, so readers stop when
        /// GetDownloadedLeaderboardEntry returns false.
        /// </summary>
        public SteamLeaderboardEntries_t m_hSteamLeaderboardEntries;
    }

    public struct LeaderboardScoreUploaded_t
    {
        public const int k_iCallback = 1106;
        /// <summary>
        /// Only these fields are kept; the real struct also carries the board and the new and
        /// previous global ranks.
        /// </summary>
        public byte m_bSuccess;
        public int m_nScore;
        public byte m_bScoreChanged;
    }

    public struct LeaderboardUGCSet_t
    {
        public const int k_iCallback = 1111;
        public SteamLeaderboard_t m_hSteamLeaderboard;
        public EResult m_eResult;
    }

    public struct LeaderboardEntry_t
    {
        public CSteamID m_steamIDUser;
        public int m_nGlobalRank;
        public int m_nScore;
    }

    /// <summary>
    /// A handler for every broadcast result of type T, for as long as the program runs.
    /// </summary>
    public class Callback<T>
    {
        public delegate void DispatchDelegate(T param);

        private static readonly List<Callback<T>> s_callbacks = new List<Callback<T>>();
        private DispatchDelegate m_Func;

        public static Callback<T> Create(DispatchDelegate func)
        {
            Callback<T> callback = new Callback<T>();
            callback.m_Func = func;
            s_callbacks.Add(callback);
            return callback;
        }

        internal static void Dispatch(T param)
        {
            foreach (Callback<T> callback in s_callbacks.ToArray())
                callback.m_Func(param);
        }
    }

    /// <summary>
    /// A handler for the result of one API call at a time: the call last given to Set.
    /// </summary>
    public class CallResult<T>
    {
        public delegate void APIDispatchDelegate(T param, bool bIOFailure);

        private static readonly List<CallResult<T>> s_callResults = new List<CallResult<T>>();
        private APIDispatchDelegate m_Func;
        private SteamAPICall_t m_hAPICall;

        public static CallResult<T> Create(APIDispatchDelegate func = null)
        {
            CallResult<T> callResult = new CallResult<T>();
            callResult.m_Func = func;
            s_callResults.Add(callResult);
            return callResult;
        }

        public void Set(SteamAPICall_t hAPICall, APIDispatchDelegate func = null)
        {
            if (func != null)
                m_Func = func;
            m_hAPICall = hAPICall;
        }

        internal static void Dispatch(SteamAPICall_t hAPICall, T param)
        {
            foreach (CallResult<T> callResult in s_callResults.ToArray())
            {
                if (callResult.m_hAPICall.m_SteamAPICall != hAPICall.m_SteamAPICall)
                    continue;
                callResult.m_hAPICall = new SteamAPICall_t();
                // bIOFailure is always false here, where Steamworks.NET passes true when the call
                // failed.
                if (callResult.m_Func != null)
                    callResult.m_Func(param, false);
            }
        }
    }
}
