/*
 * Lists each declared value of an enum type, typed as that enum.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Utility
{
   public static class EnumEX
   {
      public static IEnumerable<T> GetValues<T>() where T : Enum
      {
         return Enum.GetValues(typeof(T)).Cast<T>();
      }
   }
}
