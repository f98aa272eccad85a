using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Utility.DataStructure
{
   /// <summary>
   /// Values filed in one set per key, the key being computed from the value when it is added.
   /// Remove uses the key the value was filed under, so it works even if keyOf would now give
   /// another key (or could not be computed any more).
   /// </summary>
   public class SetDictionary<K, V>
   {
      private readonly Func<V, K> _keyOf;
      private readonly Dictionary<V, K> _keys = new Dictionary<V, K>();
      private readonly Dictionary<K, HashSet<V>> _sets = new Dictionary<K, HashSet<V>>();
      private readonly Dictionary<K, ReadOnlySet<V>> _views = new Dictionary<K, ReadOnlySet<V>>();

      public SetDictionary(Func<V, K> keyOf)
      {
         _keyOf = keyOf;
      }

      public bool Add(V value)
      {
         if (_keys.ContainsKey(value)) return false;
         var key = _keyOf(value);
         _keys.Add(value, key);
         GetView(key, true);
         return _sets[key].Add(value);
      }

      public bool Remove(V value)
      {
         return _keys.Remove(value, out var key) && _sets[key].Remove(value);
      }

      /// <summary>A live read-only view of this dictionary.</summary>
      public ReadOnlySetDictionary<K, V> ToReadOnly() => new ReadOnlySetDictionary<K, V>(this);

      internal ReadOnlySet<V> GetView(K key, bool createIfMissing)
      {
         if (!_views.TryGetValue(key, out var view) && createIfMissing)
         {
            var set = new HashSet<V>();
            _sets.Add(key, set);
            _views.Add(key, view = new ReadOnlySet<V>(set));
         }
         return view;
      }
   }

   public class ReadOnlySetDictionary<K, V>
   {
      private readonly SetDictionary<K, V> _source;

      internal ReadOnlySetDictionary(SetDictionary<K, V> source)
      {
         _source = source;
      }

      /// <summary>The live set of the values under key, the same object on every call; null when missing and not created.</summary>
      public ReadOnlySet<V> GetReadonlySet(K key, bool createIfMissing) => _source.GetView(key, createIfMissing);

      public int GetCount(K key) => _source.GetView(key, false)?.Count ?? 0;
   }
}
