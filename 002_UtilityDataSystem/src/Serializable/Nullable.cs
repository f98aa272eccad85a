using System;

namespace Utility.Serializable
{
   // Nullable numbers that the engine can serialize: a value and whether it is set. default, or
   // an assigned null, has no value.

   [Serializable]
   public struct NullableFloat
   {
      public bool hasValue;
      public float value;

      public bool HasValue => hasValue;
      public float Value => value;

      public static implicit operator NullableFloat(float? v) => new NullableFloat { hasValue = v.HasValue, value = v ?? 0 };
   }

   [Serializable]
   public struct NullableInt
   {
      public bool hasValue;
      public int value;

      public static implicit operator NullableInt(int? v) => new NullableInt { hasValue = v.HasValue, value = v ?? 0 };
      public static explicit operator int?(NullableInt v) => v.hasValue ? v.value : (int?)null;
   }
}
