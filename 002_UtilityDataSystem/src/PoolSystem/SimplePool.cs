using System;
using System.Collections.Generic;

namespace Utility.PoolSystem
{
   /// <summary>
   /// Pool of plain objects. Without a factory it creates instances with Activator, which also
   /// reaches private constructors. Spawn and Despawn call IPoolCallback when T implements it.
   /// </summary>
   public class SimplePool<T> where T : class
   {
      private readonly Stack<T> _free = new Stack<T>();
      private readonly Func<T> _factory;

      public SimplePool(Func<T> factory = null)
      {
         _factory = factory ?? (() => (T)Activator.CreateInstance(typeof(T), true));
      }

      public T Spawn()
      {
         var item = _free.Count > 0 ? _free.Pop() : _factory();
         (item as IPoolCallback)?.OnSpawn();
         return item;
      }

      public void Despawn(T item)
      {
         (item as IPoolCallback)?.OnDespawn();
         _free.Push(item);
      }
   }
}
