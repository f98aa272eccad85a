using System.Collections.Generic;

namespace Utility
{
   public static class SetEX
   {
      public static void AddRange<T>(this ISet<T> set, IEnumerable<T> items)
      {
         foreach (var item in items) set.Add(item);
      }
   }
}
