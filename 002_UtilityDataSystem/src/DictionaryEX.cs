using System;
using System.Collections.Generic;
using System.Linq;

namespace Utility
{
   public static class DictionaryEX
   {
      /// <summary>The value for key, or default when the key is missing.</summary>
      public static V TryGetValue<K, V>(this IReadOnlyDictionary<K, V> dict, K key)
      {
         return dict.TryGetValue(key, out var value) ? value : default;
      }

      /// <summary>The value for key; a missing key is first stored with a new V.</summary>
      public static V GetOrNew<K, V>(this IDictionary<K, V> dict, K key) where V : new()
      {
         return dict.GetOrNew(key, _ => new V());
      }

      public static V GetOrNew<K, V>(this IDictionary<K, V> dict, K key, Func<V> create)
      {
         return dict.GetOrNew(key, _ => create());
      }

      public static V GetOrNew<K, V>(this IDictionary<K, V> dict, K key, Func<K, V> create)
      {
         if (!dict.TryGetValue(key, out var value))
         {
            value = create(key);
            dict[key] = value;
         }
         return value;
      }

      /// <summary>Removes every entry the predicate holds for; returns how many.</summary>
      public static int RemoveAll<K, V>(this Dictionary<K, V> dict, Func<K, V, bool> predicate)
      {
         var keys = dict.Where(pair => predicate(pair.Key, pair.Value)).Select(pair => pair.Key).ToList();
         foreach (var key in keys) dict.Remove(key);
         return keys.Count;
      }
   }
}
