// Stands in for Steamworks.NET and its SteamManager sample: there is no Steam client here, so Initialized stays false unless a test sets it.
using System.Collections.Generic;

public class SteamManager : UnityEngine.MonoBehaviour
{
    public static bool Initialized { get; set; }
}

namespace Steamworks
{
    public struct CSteamID
    {
        public ulong m_SteamID;
        public CSteamID(ulong id) { m_SteamID = id; }
        public override string ToString() => m_SteamID.ToString();
    }

    public static class SteamUser
    {
        public static ulong SteamId { get; set; }
        public static CSteamID GetSteamID() => new CSteamID(SteamId);
    }

    public static class SteamUtils
    {
        public static string UILanguage { get; set; } = "english";
        public static string GetSteamUILanguage() => UILanguage;
    }

    public static class SteamUserStats
    {
        static readonly HashSet<string> achieved = new HashSet<string>();

        public static bool RequestCurrentStats() => SteamManager.Initialized;
        public static bool StoreStats() => SteamManager.Initialized;

        public static bool GetAchievement(string pchName, out bool pbAchieved)
        {
            pbAchieved = achieved.Contains(pchName);
            return SteamManager.Initialized;
        }

        /// <summary>
        /// An unlock goes only into this process-wide set and succeeds whenever Initialized is set,
        /// even for a name that the Steam API would reject as an unknown achievement.
        /// </summary>
        public static bool SetAchievement(string pchName) => SteamManager.Initialized && (achieved.Add(pchName) || true);
        public static bool ClearAchievement(string pchName) => SteamManager.Initialized && (achieved.Remove(pchName) || true);
    }
}
