// Stand-in for the Steam platform layer: no Steam client; the synced achievements are kept in memory
// (readable by the host) and logged.
using System.Collections.Generic;
using UnityEngine;

public static class SteamCenter
{
    // The achievements of the last SyncAchievements call; null before any.
    public static HashSet<string> SyncedAchievements { get; private set; }

    public static void Init()
    {
        Debug.Log("[Steam] init (stand-in, no Steam client)");
    }

    public static void Update() { }

    public static void ClearAchievements()
    {
        SyncedAchievements = new HashSet<string>();
        Debug.Log("[Steam] achievements cleared");
    }

    public static void SyncAchievements(HashSet<string> unlocked, bool store)
    {
        SyncedAchievements = new HashSet<string>(unlocked);
        var list = new List<string>(unlocked);
        list.Sort(System.StringComparer.Ordinal);
        Debug.Log($"[Steam] achievements synced{(store ? " and stored" : "")}: {string.Join(", ", list)}");
    }
}
