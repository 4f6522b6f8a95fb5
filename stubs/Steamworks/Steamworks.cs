// Stand-in for Steam (Steamworks.NET and its SteamManager script): Steam, a sign-in service, is not
// rebuilt. The manager counts as initialized while one is in the scene, and the persona name is the
// name of the user running the program. Not Steam's code; written from the game's calls.
using UnityEngine;

public class SteamManager : MonoBehaviour
{
    static SteamManager instance;

    public static bool Initialized
    {
        get { return instance; }
    }

    void Awake()
    {
        instance = this;
    }
}

namespace Steamworks
{
    public static class SteamFriends
    {
        public static string GetPersonaName()
        {
            return System.Environment.UserName;
        }
    }
}
