using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Utility
{
   public static class ListEX
   {
      /// <summary>
      /// What TryGet does with an index out of range. None: no value. Throw: throws. Max: past the
      /// end takes the last item. Default, ClampMinMax and Both: clamped into range.
      /// </summary>
      public enum ClampOption { None, Default, Throw, Max, ClampMinMax, Both }

      /// <summary>The item at index, or default when out of range.</summary>
      public static T TryGet<T>(this IEnumerable<T> source, int index)
      {
         return source.ElementAtOrDefault(index);
      }

      public static T TryGet<T>(this IList<T> list, int index)
      {
         return list.TryGet(index, out var value) ? value : default;
      }

      public static T TryGet<T>(this IList<T> list, int index, ClampOption option)
      {
         return list.TryGet(index, out var value, option) ? value : default;
      }

      /// <summary>False (and default) when the index, after applying option, is out of range.</summary>
      public static bool TryGet<T>(this IList<T> list, int index, out T value, ClampOption option = ClampOption.None)
      {
         int count = list.Count;
         switch (option)
         {
            case ClampOption.Throw:
               if (index < 0 || index >= count) throw new ArgumentOutOfRangeException(nameof(index), index, $"count {count}");
               break;
            case ClampOption.Max:
               if (index >= count) index = count - 1;
               break;
            case ClampOption.Default:
            case ClampOption.ClampMinMax:
            case ClampOption.Both:
               if (index >= count) index = count - 1;
               if (index < 0) index = 0;
               break;
         }
         if (index < 0 || index >= count)
         {
            value = default;
            return false;
         }
         value = list[index];
         return true;
      }

      /// <summary>A list or array is wrapped (a live view); any other sequence is copied first.</summary>
      public static ReadOnlyCollection<T> ToReadOnly<T>(this IEnumerable<T> source)
      {
         return new ReadOnlyCollection<T>(source as IList<T> ?? source.ToList());
      }

      public static ReadOnlyDictionary<K, V> ToReadOnly<K, V>(this Dictionary<K, V> dict)
      {
         return new ReadOnlyDictionary<K, V>(dict);
      }

      public static ReadOnlySet<T> ToReadOnlySet<T>(this IEnumerable<T> source)
      {
         return new ReadOnlySet<T>(source as ISet<T> ?? new HashSet<T>(source));
      }

      public static ReadOnlyDictionary<K, ReadOnlyCollection<V>> ToReadOnlyDictionary<K, V>(this IEnumerable<IGrouping<K, V>> groups)
      {
         return new ReadOnlyDictionary<K, ReadOnlyCollection<V>>(groups.ToDictionary(g => g.Key, g => g.ToList().ToReadOnly()));
      }

      public static ReadOnlyDictionary<K, V> ToReadOnlyDictionary<T, K, V>(this IEnumerable<T> source, Func<T, K> keySelector, Func<T, V> valueSelector)
      {
         return new ReadOnlyDictionary<K, V>(source.ToDictionary(keySelector, valueSelector));
      }

      public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
      {
         foreach (var item in source) action(item);
      }
   }
}
