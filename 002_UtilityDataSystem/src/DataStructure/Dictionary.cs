using System.Collections.Generic;

namespace Utility.DataStructure
{
   /// <summary>
   /// A dictionary with a pair of keys, as a dictionary of dictionaries, so Newtonsoft writes it
   /// as nested JSON objects.
   /// </summary>
   public class Dictionary<K1, K2, V> : Dictionary<K1, Dictionary<K2, V>>
   {
      public bool ContainsKey(K1 key1, K2 key2) => TryGetValue(key1, out var inner) && inner.ContainsKey(key2);

      public void Add(K1 key1, K2 key2, V value) => this.GetOrNew(key1).Add(key2, value);

      public V this[K1 key1, K2 key2]
      {
         get => this[key1][key2];
         set => this.GetOrNew(key1)[key2] = value;
      }
   }
}
