using System.Collections.Generic;

namespace Utility.DataStructure
{
   /// <summary>Entries kept in ascending key order; entries with equal keys keep their insertion order.</summary>
   public class SortedLinkedList<K, V>
   {
      private readonly LinkedList<KeyValuePair<K, V>> _list = new LinkedList<KeyValuePair<K, V>>();
      private readonly IComparer<K> _comparer = Comparer<K>.Default;

      public int Count => _list.Count;

      public void Add(K key, V value)
      {
         var entry = new KeyValuePair<K, V>(key, value);
         var node = _list.Last;
         while (node != null && _comparer.Compare(node.Value.Key, key) > 0) node = node.Previous;
         if (node == null) _list.AddFirst(entry);
         else _list.AddAfter(node, entry);
      }

      /// <summary>Removes and returns the entry with the smallest key.</summary>
      public KeyValuePair<K, V> Pop()
      {
         var first = _list.First.Value;
         _list.RemoveFirst();
         return first;
      }

      public void Clear() => _list.Clear();
   }
}
