using System;
using System.Collections.Generic;

namespace Utility.DataSystem
{
   /// <summary>
   /// The parts a field value is made of. None is the field itself (what a setting answers);
   /// Setting_Value is a setting's raw value; Base is the stored base value (DataStorage, GameData);
   /// Ex, Local and Global are effector contributions; Cache and UI are further value parts.
   /// A query names a mask of them; only a [ComplexNumber] field is limited to the parts asked
   /// for (plus None and Setting_Value), any other field is read whole.
   /// </summary>
   [Flags]
   public enum FieldComponents
   {
      None = 0,
      Base = 1,
      Ex = 2,
      Local = 4,
      Global = 8,
      Cache = 16,
      UI = 32,
      Setting_Value = 64,
      All = Base | Ex | Local | Global | Cache | UI | Setting_Value,
   }

   /// <summary>
   /// Marks on non-number fields. DefaultValue: when nothing answers, the value is the field
   /// type's default unless an InitValue is given. IsInInspector: the value is set in the setting.
   /// </summary>
   [Flags]
   public enum FieldComposition
   {
      None = 0,
      DefaultValue = 1,
      IsInInspector = 2,
   }

   public static class FieldComponentsEX
   {
      private static readonly Dictionary<FieldComponents, string> suffixes = new();

      /// <summary>
      /// The query key of a field and a component mask: "AttackDamage" for None,
      /// "AttackDamage:Base|Ex" otherwise. FieldCenter parses it back.
      /// </summary>
      public static string GetKey(FieldComponents componentType, string resultKey)
      {
         if (componentType == FieldComponents.None) return resultKey;
         if (!suffixes.TryGetValue(componentType, out var suffix))
         {
            suffix = ":" + componentType.ToString().Replace(", ", "|");
            suffixes.Add(componentType, suffix);
         }
         return resultKey + suffix;
      }

      /// <summary>Splits a key made by GetKey; false when the component part does not parse.</summary>
      public static bool TryParseKey(string key, out FieldComponents componentType, out string resultKey)
      {
         var i = key.IndexOf(':');
         componentType = FieldComponents.None;
         resultKey = i < 0 ? key : key.Substring(0, i);
         return i < 0 || Enum.TryParse(key.Substring(i + 1).Replace('|', ','), out componentType);
      }
   }
}
