/*
 * Describes one field under one component mask and converts values into that field's type.
 * FieldCenter builds a FieldSettingObject template per enum member and clones it with
 * WithComponents for each mask. The resulting FieldSetting computes its InitValue and read-only
 * parameter list once, in Init. Layers expands the mask into single-component settings fetched
 * back through FieldCenter, and ToDataValue and Clamp turn incoming values into this field's type
 * and range.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Utility.DataSystem
{
   /// <summary>One field query: the field setting of the key asked, and its parameters.</summary>
   public readonly struct FieldQuery
   {
      public FieldQuery(FieldSetting setting, IList<DataValue> parameters = null)
      {
         Setting = setting;
         Parameters = parameters;
      }
      public FieldSetting Setting { get; }
      public IList<DataValue> Parameters { get; }
      /// <summary>
      /// A null parameter list and an empty one both give false.
      /// </summary>
      public bool HasParam => (Parameters?.Count ?? default) > 0;
   }

   /// <summary>
   /// A field as its attributes describe it, for one component mask. FieldCenter makes one per
   /// query key.
   /// </summary>
   public class FieldSettingObject : SettingObject<FieldSetting>
   {
      public string key;
      public string resultKey;
      public FieldComponents componentType;
      public string showName;
      public Type type;
      public object initValue;
      public double min = double.NaN;
      public double max = double.NaN;
      public int contextFlags;
      public bool isContextLocal;
      public bool allowCache = true;
      public bool isComplexNumber;
      public FieldComposition composition;
      public bool isOverrideable;
      public List<FieldParamSetting> paramSettings = new();
      public int debugMode;

      public FieldSettingObject WithComponents(FieldComponents components)
      {
         // MemberwiseClone is shallow, so the clone shares the paramSettings list and the other
         // reference fields with the template.
         var obj = (FieldSettingObject)MemberwiseClone();
         obj.componentType = components;
         // Recomputed so the clone's Key matches the key FieldCenter caches it under.
         obj.key = FieldComponentsEX.GetKey(components, resultKey);
         return obj;
      }
   }

   public class FieldSetting : Setting<FieldSettingObject>
   {
      /// <summary>
      /// Sets the order of Layers; for a complex number with mask Base|Ex it yields None,
      /// Setting_Value, Base and Ex.
      /// </summary>
      private static readonly FieldComponents[] layerOrder =
      {
         FieldComponents.None, FieldComponents.Setting_Value, FieldComponents.Base, FieldComponents.Ex,
         FieldComponents.Local, FieldComponents.Global, FieldComponents.Cache, FieldComponents.UI,
      };
      /// <summary>
      /// Built on the first read of Layers and kept afterwards.
      /// </summary>
      private FieldSetting[] layers;

      protected override void Init()
      {
         ParamSettings = SettingObject.paramSettings.ToReadOnly();
         var init = SettingObject.initValue;
         // Only value types get a made-up default: a bool field gives false and decimal gives 0,
         // while a string field stays null.
         if (init == null && SettingObject.composition.HasFlag(FieldComposition.DefaultValue) && SettingObject.type.IsValueType)
         {
            init = Activator.CreateInstance(SettingObject.type);
         }
         // The start value is converted and clamped: 150 with Max 100 becomes 100.
         InitValue = Clamp(ToDataValue(init));
      }

      public string Key => SettingObject.key;
      public string ResultKey => SettingObject.resultKey;
      public FieldComponents ComponentType => SettingObject.componentType;
      public bool IsBase => ComponentType == FieldComponents.Base;
      public string ShowName => SettingObject.showName;
      /// <summary>decimal, bool, string or the enum type.</summary>
      public Type Type => SettingObject.type;
      public DataValue InitValue { get; private set; }
      public double Min => SettingObject.min;
      public double Max => SettingObject.max;
      public int ContextFlags => SettingObject.contextFlags;
      public bool IsContextLocal => SettingObject.isContextLocal;
      public bool AllowCache => SettingObject.allowCache;
      public bool IsComplexNumber => SettingObject.isComplexNumber;
      public bool IsOverrideable => SettingObject.isOverrideable;
      public ReadOnlyCollection<FieldParamSetting> ParamSettings { get; private set; }
      public int DebugMode => SettingObject.debugMode;

      /// <summary>
      /// The single-component settings sources are asked with: for a complex number None,
      /// Setting_Value and the components of the mask; for any other field all of them.
      /// </summary>
      public FieldSetting[] Layers => layers ??= layerOrder
         .Where(c => !IsComplexNumber || c == FieldComponents.None || c == FieldComponents.Setting_Value || ComponentType.HasFlag(c))
         .Select(c => FieldCenter.GetFieldSetting(c, ResultKey)).ToArray();

      /// <summary>A value of any kind as a value of this field's type.</summary>
      public DataValue ToDataValue(object value)
      {
         switch (value)
         {
            case null: return default;
            // A null DataValue is kept as it is rather than converted.
            case DataValue v: return v.IsNull ? v : AsFieldType(v);
            case Enum e: return AsFieldType(e);
            case string s: return AsFieldType(s);
            case bool b: return AsFieldType(b);
            // Other objects go through Convert.ToDecimal, which throws for values it cannot
            // convert.
            default: return AsFieldType(Convert.ToDecimal(value));
         }
      }

      private DataValue AsFieldType(DataValue v)
      {
         if (Type == typeof(decimal)) return v.AsNumber();
         if (Type == typeof(bool)) return v.AsBool();
         if (Type == typeof(string)) return v.AsString();
         // A value that is already an enum is returned unchanged, even if it belongs to another
         // enum type.
         if (Type == null || !Type.IsEnum || v.IsEnum) return v;
         // Parsed by member name; an unknown name gives the default, null value.
         if (v.IsString) return Enum.TryParse(Type, v.AsString(), out var e) ? new DataValue((Enum)e) : default;
         // Other values are cast by their integer value; Enum.ToObject accepts numbers that no
         // member has.
         return (Enum)Enum.ToObject(Type, v.AsInt());
      }

      /// <summary>A number held within Min and Max.</summary>
      public DataValue Clamp(DataValue v)
      {
         // Non-numbers pass through untouched.
         if (!v.IsNumber) return v;
         var n = v.AsNumber();
         // NaN means no bound: with Min 0 and Max 100, -5 becomes 0 and 120 becomes 100.
         if (!double.IsNaN(Min) && n < (decimal)Min) n = (decimal)Min;
         if (!double.IsNaN(Max) && n > (decimal)Max) n = (decimal)Max;
         return n;
      }
   }
}
