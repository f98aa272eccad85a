using System.Collections.Generic;

namespace Utility
{
   public static class SetEX
   {
      /// <summary>A null items adds nothing (listener lists are passed as owner?.Setting?.EventActions).</summary>
      public static void AddRange<T>(this ISet<T> set, IEnumerable<T> items)
      {
         if (items == null) return;
         foreach (var item in items) set.Add(item);
      }
   }
}
