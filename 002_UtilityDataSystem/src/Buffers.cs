/*
 * Each buffer type keeps its own static pool, one per closed generic type, so BufferList<int> and
 * BufferList<string> never share instances. Private constructors leave the pool's factory lambda
 * as the only place a buffer is built. Callers are meant to spawn in a using block so Dispose
 * runs. After Dispose the buffer belongs to the pool again and must not be touched.
 */
using System;
using System.Collections.Generic;
using Utility.PoolSystem;

namespace Utility
{
   // Pooled temporary collections: Spawn takes one from the pool, Dispose clears it and returns it.

   public class BufferSet<T> : HashSet<T>, IDisposable
   {
      /// <summary>
      /// The lambda can call the private constructor because it is written inside the class.
      /// </summary>
      private static readonly SimplePool<BufferSet<T>> Pool = new SimplePool<BufferSet<T>>(() => new BufferSet<T>());
      private BufferSet() { }
      public static BufferSet<T> Spawn() => Pool.Spawn();
      /// <summary>
      /// UnionWith drops duplicate items, while the BufferList overload's AddRange keeps duplicates
      /// and their order.
      /// </summary>
      public static BufferSet<T> Spawn(IEnumerable<T> items)
      {
         var buffer = Pool.Spawn();
         buffer.UnionWith(items);
         return buffer;
      }
      /// <summary>
      /// Returns the buffer itself, typed as HashSet&lt;T&gt;, not a copy.
      /// </summary>
      public HashSet<T> Value => this;
      public void Dispose()
      {
         // Clearing before Despawn keeps one use's items out of the next Spawn.
         Clear();
         Pool.Despawn(this);
      }
   }

   public class BufferList<T> : List<T>, IDisposable
   {
      private static readonly SimplePool<BufferList<T>> Pool = new SimplePool<BufferList<T>>(() => new BufferList<T>());
      private BufferList() { }
      public static BufferList<T> Spawn() => Pool.Spawn();
      public static BufferList<T> Spawn(IEnumerable<T> items)
      {
         var buffer = Pool.Spawn();
         buffer.AddRange(items);
         return buffer;
      }
      public void Dispose()
      {
         Clear();
         Pool.Despawn(this);
      }
   }

   public class BufferDict<K, V> : Dictionary<K, V>, IDisposable
   {
      private static readonly SimplePool<BufferDict<K, V>> Pool = new SimplePool<BufferDict<K, V>>(() => new BufferDict<K, V>());
      private BufferDict() { }
      public static BufferDict<K, V> Spawn() => Pool.Spawn();
      public void Dispose()
      {
         Clear();
         Pool.Despawn(this);
      }
   }

   public class BufferQueue<T> : Queue<T>, IDisposable
   {
      private static readonly SimplePool<BufferQueue<T>> Pool = new SimplePool<BufferQueue<T>>(() => new BufferQueue<T>());
      private BufferQueue() { }
      public static BufferQueue<T> Spawn() => Pool.Spawn();
      public void Dispose()
      {
         Clear();
         Pool.Despawn(this);
      }
   }

   public class BufferStack<T> : Stack<T>, IDisposable
   {
      private static readonly SimplePool<BufferStack<T>> Pool = new SimplePool<BufferStack<T>>(() => new BufferStack<T>());
      private BufferStack() { }
      public static BufferStack<T> Spawn() => Pool.Spawn();
      public void Dispose()
      {
         Clear();
         Pool.Despawn(this);
      }
   }
}
