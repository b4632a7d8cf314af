/*
 * Returns an identifier for the current user: the Steam ID as text when Steam is initialized,
 * otherwise the fixed fallback kDefaultUserID.
 */
using Steamworks;
using UnityEngine;

namespace Belvatia.Platform
{
    public class PlatformUtil : MonoBehaviour
    {
        static string kDefaultUserID = "_defuser";

        public static string GetUserID()
        {
            var answer = kDefaultUserID;
            if (SteamManager.Initialized)
            {
                answer = SteamUser.GetSteamID().ToString();
            }
            return answer;
        }
    }
}
