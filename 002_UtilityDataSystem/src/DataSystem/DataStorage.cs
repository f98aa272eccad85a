using System.Collections.Generic;
using Newtonsoft.Json;

namespace Utility.DataSystem
{
   /// <summary>
   /// Values stored by query key (FieldComponentsEX.GetKey, mostly base keys). As a field source
   /// it answers a query whose key is stored. An unset key reads as null.
   /// </summary>
   [JsonObject(MemberSerialization.OptIn)]
   public class DataStorage : IFieldSource
   {
      [JsonProperty] private Dictionary<string, DataValue> data = new();

      public DataValue this[string key]
      {
         get => data.TryGetValue(key, out var value) ? value : default;
         set => data[key] = value;
      }

      public void Clear() => data.Clear();

      public string Name => "DataStorage";

      public DataValue GetData(IDataFieldContext context, FieldQuery fieldQuery, out bool isInterested)
      {
         isInterested = data.TryGetValue(fieldQuery.Setting.Key, out var value);
         return value;
      }
   }
}
