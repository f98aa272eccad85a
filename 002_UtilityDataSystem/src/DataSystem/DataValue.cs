/*
 * A tagged value whose decimal slot serves numbers and bools and whose object slot serves strings
 * and enums, with dataValueType telling which is live. Constructors and implicit conversions
 * choose the kind. Equals and the number readers branch on dataValueType. The JSON converter gives
 * each kind its own token form.
 */
using System;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Utility.DataSystem
{
   /// <summary>
   /// Null comes first, so default(DataValue) has kind Null.
   /// </summary>
   public enum DataValueType
   {
      Null,
      Number,
      Bool,
      String,
      Enum,
   }

   /// <summary>
   /// A field value: a number (decimal), a bool, a string, an enum or null. default is null.
   /// The AsX readers cross-convert (a bool reads as 1/0, a number above 0 reads as true, an enum
   /// reads as its int) and return their argument when the value is null or cannot be read so.
   /// Arithmetic treats null as 0, so an unset counter incremented once is 1.
   /// </summary>
   [JsonConverter(typeof(DataValueJsonConverter))]
   public struct DataValue : IEquatable<DataValue>
   {
      /// <summary>
      /// Public so DataValueJsonConverter can switch on it.
      /// </summary>
      public DataValueType dataValueType;
      private decimal number;   // Number, and Bool as 1/0
      private object obj;       // String or Enum

      /// <summary>NaN, infinities and numbers beyond decimal (mXparser's failures) give null.</summary>
      public DataValue(double value) : this(double.IsNaN(value) || System.Math.Abs(value) >= 7.9e28 ? (decimal?)null : (decimal)value) { }
      /// <summary>
      /// Same guard as the double constructor: 7.9e28 sits just under decimal's range, so the cast
      /// cannot overflow, and infinity also fails the bound. For example, 1e30f gives null and 2.5f
      /// gives Number 2.5.
      /// </summary>
      public DataValue(float value) : this(float.IsNaN(value) || System.Math.Abs(value) >= 7.9e28f ? (decimal?)null : (decimal)value) { }
      /// <summary>
      /// A null input stores 0 in number, so all null values compare and hash alike.
      /// </summary>
      private DataValue(decimal? value)
      {
         dataValueType = value.HasValue ? DataValueType.Number : DataValueType.Null;
         number = value ?? 0;
         obj = null;
      }
      public DataValue(decimal value)
      {
         dataValueType = DataValueType.Number;
         number = value;
         obj = null;
      }
      public DataValue(bool value)
      {
         dataValueType = DataValueType.Bool;
         number = value ? 1 : 0;
         obj = null;
      }
      public DataValue(string value)
      {
         // A null string makes kind Null, not String.
         dataValueType = value == null ? DataValueType.Null : DataValueType.String;
         number = 0;
         obj = value;
      }
      public DataValue(Enum value)
      {
         dataValueType = value == null ? DataValueType.Null : DataValueType.Enum;
         number = 0;
         obj = value;
      }

      public bool IsNull => dataValueType == DataValueType.Null;
      public bool IsNumber => dataValueType == DataValueType.Number;
      public bool IsBool => dataValueType == DataValueType.Bool;
      public bool IsString => dataValueType == DataValueType.String;
      public bool IsEnum => dataValueType == DataValueType.Enum;

      /// <summary>
      /// Enums read as their integer; strings parse with Float style in the invariant culture, so
      /// "1.5" and "1e3" read in any locale, while "abc" fails.
      /// </summary>
      private bool TryNumber(out decimal value)
      {
         switch (dataValueType)
         {
            case DataValueType.Number:
            case DataValueType.Bool:
               value = number;
               return true;
            case DataValueType.Enum:
               value = Convert.ToInt64(obj);
               return true;
            case DataValueType.String:
               return decimal.TryParse((string)obj, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
            default:
               value = 0;
               return false;
         }
      }
      public decimal AsNumber(decimal defaultValue = 0) => TryNumber(out var v) ? v : defaultValue;
      /// <summary>
      /// The cast truncates toward zero: 2.9 gives 2 and -2.9 gives -2.
      /// </summary>
      public int AsInt(int defaultValue = 0) => TryNumber(out var v) ? (int)v : defaultValue;
      public float AsFloat(float defaultValue = 0) => TryNumber(out var v) ? (float)v : defaultValue;
      public bool AsBool(bool defaultValue = false)
      {
         // Strings go through bool.TryParse alone, so "true" reads as true but "1" gives
         // defaultValue; other kinds test above 0, so -1 is false and 0.5 is true.
         if (IsString) return bool.TryParse((string)obj, out var b) ? b : defaultValue;
         return TryNumber(out var v) ? v > 0 : defaultValue;
      }
      public string AsString(string defaultValue = null)
      {
         // Null gives defaultValue rather than the "" that ToString returns.
         return IsNull ? defaultValue : ToString();
      }
      /// <summary>The enum held, or null for any other kind.</summary>
      public Enum AsEnum()
      {
         return obj as Enum;
      }
      /// <summary>An enum of type T, or a number or name read as one; otherwise defaultValue.</summary>
      public T AsEnum<T>(T defaultValue) where T : struct, Enum
      {
         return AsNEnum<T>() ?? defaultValue;
      }
      public T? AsNEnum<T>() where T : struct, Enum
      {
         // An enum of another type and a number are both converted through their integer, and
         // Enum.ToObject accepts undefined values. Enum.TryParse takes names and numeric strings.
         // A bool gives null.
         switch (dataValueType)
         {
            case DataValueType.Enum:
               if (obj is T t) return t;
               return (T)Enum.ToObject(typeof(T), Convert.ToInt64(obj));
            case DataValueType.Number:
               return (T)Enum.ToObject(typeof(T), (long)number);
            case DataValueType.String:
               return Enum.TryParse<T>((string)obj, out var e) ? e : (T?)null;
            default:
               return null;
         }
      }

      public override string ToString()
      {
         switch (dataValueType)
         {
            case DataValueType.Number:
               // G29 drops the trailing zeros that decimal arithmetic keeps (1.50 + 1 = 2.50).
               return number.ToString("G29", CultureInfo.InvariantCulture);
            case DataValueType.Bool:
               // These match bool.ToString, so AsBool on a string made from a bool reads it back.
               return number > 0 ? "True" : "False";
            case DataValueType.String:
            case DataValueType.Enum:
               return obj.ToString();
            default:
               return "";
         }
      }
      public string ToString(string format)
      {
         // The format is used only for numbers, and with the current culture, unlike ToString().
         return IsNumber ? number.ToString(format) : ToString();
      }

      public bool Equals(DataValue other)
      {
         // Kinds must match, so Number 1 and Bool true differ though both store 1; numbers compare
         // by value, so 2.50 equals 2.5.
         if (dataValueType != other.dataValueType) return false;
         return IsNumber || IsBool ? number == other.number : Equals(obj, other.obj);
      }
      public override bool Equals(object o) => o is DataValue other && Equals(other);
      public override int GetHashCode() => HashCode.Combine(dataValueType, number, obj);

      /// <summary>
      /// Each side goes through AsNumber, so null and unreadable strings count as 0 and the result
      /// is always a Number. For example, "2" + true = 3.
      /// </summary>
      public static DataValue operator +(DataValue a, DataValue b) => new DataValue(a.AsNumber() + b.AsNumber());
      public static DataValue operator -(DataValue a, DataValue b) => new DataValue(a.AsNumber() - b.AsNumber());
      public static DataValue operator ++(DataValue a) => new DataValue(a.AsNumber() + 1);

      public static implicit operator DataValue(bool value) => new DataValue(value);
      /// <summary>
      /// An int converts to decimal exactly, while float and double go through the guarded
      /// constructors, so NaN becomes null.
      /// </summary>
      public static implicit operator DataValue(int value) => new DataValue((decimal)value);
      public static implicit operator DataValue(float value) => new DataValue(value);
      public static implicit operator DataValue(double value) => new DataValue(value);
      public static implicit operator DataValue(decimal value) => new DataValue(value);
      public static implicit operator DataValue(string value) => new DataValue(value);
      public static implicit operator DataValue(Enum value) => new DataValue(value);
      /// <summary>
      /// Lets a DataValue stand in an if; null reads as false.
      /// </summary>
      public static implicit operator bool(DataValue value) => value.AsBool();
   }

   /// <summary>
   /// JSON form of a DataValue: null, a number, a bool, a string, or {"enum": type, "value": name}.
   /// </summary>
   public class DataValueJsonConverter : JsonConverter<DataValue>
   {
      public override void WriteJson(JsonWriter writer, DataValue value, JsonSerializer serializer)
      {
         switch (value.dataValueType)
         {
            // The number is written as a decimal and the bool as a JSON bool, so ReadJson gives
            // back the same kind.
            case DataValueType.Number: writer.WriteValue(value.AsNumber()); break;
            case DataValueType.Bool: writer.WriteValue(value.AsBool()); break;
            case DataValueType.String: writer.WriteValue(value.AsString()); break;
            case DataValueType.Enum:
               var e = value.AsEnum();
               // The assembly-qualified type name lets Type.GetType find the enum type again on
               // read.
               new JObject { ["enum"] = e.GetType().AssemblyQualifiedName, ["value"] = e.ToString() }.WriteTo(writer);
               break;
            default: writer.WriteNull(); break;
         }
      }
      public override DataValue ReadJson(JsonReader reader, Type objectType, DataValue existingValue, bool hasExistingValue, JsonSerializer serializer)
      {
         var token = JToken.Load(reader);
         switch (token.Type)
         {
            case JTokenType.Integer:
            // Integer and Float tokens both become Number.
            case JTokenType.Float: return new DataValue(token.Value<decimal>());
            case JTokenType.Boolean: return new DataValue(token.Value<bool>());
            case JTokenType.String: return new DataValue(token.Value<string>());
            case JTokenType.Object:
               var type = Type.GetType((string)token["enum"]);
               // An enum type that cannot be resolved gives null; a JSON null or any other token
               // also gives default.
               return type == null ? default : new DataValue((Enum)Enum.Parse(type, (string)token["value"]));
            default: return default;
         }
      }
   }
}
