using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Utility.PoolSystem
{
   /// <summary>Added by PoolManager to every instance it creates.</summary>
   public class UnityPoolItem : MonoBehaviour
   {
      internal GameObject prefab;
      internal bool despawning;
      /// <summary>Counts the spawns of this instance; a UPRef holds the one it was made for.</summary>
      internal int Generation { get; set; }
      internal bool IsSpawned { get; set; }

      public UPRef PooledRef => new UPRef(this, Generation);

      public void Despawn() => PoolManager.Despawn(this);
   }

   /// <summary>Pools of prefab instances, one per prefab.</summary>
   public static class PoolManager
   {
      private static readonly Dictionary<GameObject, Stack<UnityPoolItem>> Free = new Dictionary<GameObject, Stack<UnityPoolItem>>();

      /// <summary>
      /// Takes a despawned instance of prefab, or clones a new one (then IPoolCallbackFull.OnCreate
      /// runs once). onSpawn runs next, before the object is activated and its IPoolCallbacks get
      /// OnSpawn.
      /// </summary>
      public static UPRef Spawn(GameObject prefab, Action<UnityPoolItem> onSpawn = null)
      {
         var free = Free.GetOrNew(prefab);
         UnityPoolItem item = null;
         // Instances destroyed while despawned are dropped.
         while (item == null && free.Count > 0) item = free.Pop();
         if (item == null)
         {
            var instance = Object.Instantiate(prefab);
            item = instance.GetOrAddComponent<UnityPoolItem>();
            item.prefab = prefab;
            foreach (var callback in instance.GetComponents<IPoolCallbackFull>()) callback.OnCreate();
         }
         item.Generation++;
         item.IsSpawned = true;
         onSpawn?.Invoke(item);
         item.gameObject.SetActive(true);
         foreach (var callback in item.GetComponents<IPoolCallback>()) callback.OnSpawn();
         return item.PooledRef;
      }

      /// <summary>
      /// Calls OnDespawn (the object's refs are still valid meanwhile), then ends the spawn,
      /// deactivates and unparents the object and keeps it for reuse.
      /// </summary>
      internal static void Despawn(UnityPoolItem item)
      {
         if (!item.IsSpawned || item.despawning) return;
         item.despawning = true;
         try
         {
            foreach (var callback in item.GetComponents<IPoolCallback>()) callback.OnDespawn();
         }
         finally
         {
            item.despawning = false;
         }
         item.IsSpawned = false;
         item.gameObject.SetActive(false);
         item.transform.SetParent(null);
         Free.GetOrNew(item.prefab).Push(item);
      }
   }

   /// <summary>Despawns pooled objects after a delay of frame time.</summary>
   public class TimedObjectsManager : SingletonBehaviour<TimedObjectsManager>
   {
      private readonly List<(UPRef target, float time)> _pending = new List<(UPRef, float)>();
      private float _clock;

      public void TimedDespawn(UPRef target, float delay)
      {
         _pending.Add((target, _clock + delay));
      }

      private void Update()
      {
         _clock += Time.deltaTime;
         var due = _pending.FindAll(p => p.time <= _clock);
         _pending.RemoveAll(p => p.time <= _clock);
         foreach (var p in due) p.target.Despawn();
      }
   }
}
