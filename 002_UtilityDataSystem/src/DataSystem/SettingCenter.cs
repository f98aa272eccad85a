using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Utility.DataSystem
{
   /// <summary>
   /// Every setting asset under Resources, found on first use and keyed by asset name. Settings
   /// are created (and Init) when first asked for.
   /// </summary>
   public static class SettingCenter
   {
      private static List<SettingScriptableObject> objects;
      private static Dictionary<string, List<SettingScriptableObject>> objectsByName;

      private static void Load()
      {
         if (objects != null) return;
         objects = Resources.LoadAll<SettingScriptableObject>("").ToList();
         objectsByName = objects.GroupBy(o => o.name).ToDictionary(g => g.Key, g => g.ToList());
      }

      /// <summary>The setting of type T whose asset is named settingName, or null.</summary>
      public static T GetSetting<T>(string settingName) where T : Setting
      {
         if (settingName == null) return null;
         Load();
         if (!objectsByName.TryGetValue(settingName, out var list)) return null;
         var obj = list.FirstOrDefault(o => typeof(T).IsAssignableFrom(o.SettingType));
         return (T)obj?.GetSettingUntyped();
      }

      public static IEnumerable<T> GetSettings<T>() where T : Setting
      {
         Load();
         return objects.Where(o => typeof(T).IsAssignableFrom(o.SettingType))
            .Select(o => (T)o.GetSettingUntyped()).ToList();
      }

      public static IEnumerable<T> GetSettings<T>(Func<T, bool> predicate) where T : Setting
      {
         return GetSettings<T>().Where(predicate).ToList();
      }

      public static bool Contains(SettingScriptableObject obj)
      {
         Load();
         return obj != null && objectsByName.TryGetValue(obj.name, out var list) && list.Contains(obj);
      }

      /// <summary>Forgets the assets found, so the next call looks again (for tests).</summary>
      public static void ClearCache()
      {
         objects = null;
         objectsByName = null;
      }
   }
}
