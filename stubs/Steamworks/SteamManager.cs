// A plain stand-in for the Steam client's SteamManager (the Steamworks.NET example singleton),
// written from the game's callers (src/SteamScript.cs). Nothing else here talks to Steam.
using UnityEngine;
using Steamworks;

/// <summary>
/// Made on the first read of Initialized, which starts the stand-in client. Its Update pumps the
/// client's callbacks every frame, since SteamScript only pumps them once stats are valid.
/// </summary>
public class SteamManager : MonoBehaviour
{
    private static SteamManager s_instance;

    public static bool Initialized
    {
        get
        {
            if (s_instance == null)
                s_instance = new GameObject("SteamManager").AddComponent<SteamManager>();
            return true;
        }
    }

    private void Update()
    {
        SteamAPI.RunCallbacks();
    }
}
