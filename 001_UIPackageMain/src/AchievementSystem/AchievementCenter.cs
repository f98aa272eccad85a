/*
 * Keeps the set of unlocked achievement keys in the player's save data and mirrors it to Steam.
 * All reads and writes go through unlockedSet, which is null until save data with player data
 * exists. Until then, queries report zero or false and the mutators return without doing anything.
 * TryUnlock adds a key once, syncs the whole set and raises the game's unlock event.
 * LockedSettings lists the event actions of every achievement setting whose key is not yet in the
 * set.
 */
using Cysharp.Threading.Tasks;
using ExcelToSO;
using ExcelToSO.QueryLanguage;
using Fields;
using InputSystem;
using MapSystem;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.UI;
using Utility;
using Utility.DataSystem;
using Utility.UI;
using Window = Utility.UI.Window;

namespace AchievementSystem
{
    public static class AchievementCenter
    {
        /// <summary>
        /// Re-read on every access, so a save that is loaded or replaced later is picked up without
        /// any reset.
        /// </summary>
        private static HashSet<string> unlockedSet => SaveCenter.Data?.PlayerData?.Achievements_unlocked;
        public static int UnlockedCount => unlockedSet?.Count ?? 0;
        static IEnumerable<EventActionSetting> _lockedSettings;
        public static IEnumerable<EventActionSetting> LockedSettings
        {
            get
            {
                if (_lockedSettings is null)
                {
                    // The LINQ query is deferred, so the IsUnlocked filter runs again on each
                    // enumeration. Achievements unlocked after the first access therefore drop out
                    // even though the query object itself is cached.
                    _lockedSettings = SettingCenter.GetSettings<DataSystem.AchievementSetting>()
                        .Where(a => !IsUnlocked(a.SettingName))
                        .SelectMany(a => a.EventActions, (a, ea) => ea);
                }
                return _lockedSettings;
            }
        }
        public static bool IsUnlocked(String key)
        {
            return unlockedSet?.Contains(key) ?? false;
        }
        public static void TryUnlock(String key)
        {
            if (unlockedSet == null)
                return;

            // Only the first unlock of a key syncs and raises the event, so repeated calls with
            // the same key are harmless.
            if (IsUnlocked(key) == false)
            {
                unlockedSet.Add(key);
                SyncAchievements();
                Debug.Log($"Unlocked Achievement: {key}");
                Main.Game.Context.InvokeEvent(Events_Game.Game_OnUnlockAchievement);
            }
        }

        public static void ResetAchievements()
        {
            if (unlockedSet == null)
                return;

            unlockedSet.Clear();
            SteamCenter.ClearAchievements();
        }

        public static void SyncAchievements()
        {
            if (unlockedSet == null)
                return;

            SteamCenter.SyncAchievements(unlockedSet, true);
        }
    }
}
