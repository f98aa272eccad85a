using System;
using System.Collections.Generic;

namespace Utility.DataSystem
{
   using PoolSystem;

   /// <summary>
   /// Pooled, ordered set of the contexts taking part in a query, event or action. Null entries
   /// are ignored and a context is kept once. Adding an owner adds its context together with that
   /// context's sub-contexts; adding owners adds their sub-contexts only when recursive.
   /// </summary>
   public class FieldContexts : IDisposable, IPoolCallback
   {
      private static SimplePool<FieldContexts> Pool { get; } = new(() => new FieldContexts());
      public static FieldContexts New() => Pool.Spawn();
      public void Dispose() => Pool.Despawn(this);

      /// <summary>refresh: the context's own value is recomputed rather than read from its cache.</summary>
      internal readonly struct Entry
      {
         public Entry(DataFieldContext context, bool refresh) { Context = context; Refresh = refresh; }
         public DataFieldContext Context { get; }
         public bool Refresh { get; }
      }

      internal readonly List<Entry> entries = new();
      private FieldContexts() { }
      void IPoolCallback.OnSpawn() => entries.Clear();
      void IPoolCallback.OnDespawn() => entries.Clear();

      public void Add(IDataFieldContext context, bool refreshContextValue = false)
      {
         Add(context, refreshContextValue, false);
      }
      public void Add(IDataFieldContextOwner owner, bool refreshContextValue = false)
      {
         Add(owner?.Context, refreshContextValue, true);
      }
      public void Add(IEnumerable<IDataFieldContextOwner> owners, bool recursive = false)
      {
         if (owners == null) return;
         foreach (var owner in owners) Add(owner?.Context, false, recursive);
      }
      public void Remove(Predicate<IDataFieldContext> match)
      {
         entries.RemoveAll(entry => match(entry.Context));
      }

      internal void Add(IDataFieldContext context, bool refresh, bool withSubContexts)
      {
         if (!(context is DataFieldContext dataFieldContext)) return;
         var i = entries.FindIndex(entry => entry.Context == dataFieldContext);
         if (i >= 0)
         {
            if (refresh) entries[i] = new Entry(dataFieldContext, true);
            return;
         }
         entries.Add(new Entry(dataFieldContext, refresh));
         if (withSubContexts) dataFieldContext.CollectSubContexts(this);
      }
   }

   /// <summary>Pooled list of field sources; null entries are ignored.</summary>
   public class FieldSources : IDisposable, IPoolCallback
   {
      private static SimplePool<FieldSources> Pool { get; } = new(() => new FieldSources());
      public static FieldSources New() => Pool.Spawn();
      public void Dispose() => Pool.Despawn(this);

      internal readonly List<IFieldSource> sources = new();
      private FieldSources() { }
      void IPoolCallback.OnSpawn() => sources.Clear();
      void IPoolCallback.OnDespawn() => sources.Clear();

      public void Add(IFieldSource source)
      {
         if (source != null) sources.Add(source);
      }
      public void Add(IEnumerable<IFieldSource> sources)
      {
         if (sources == null) return;
         foreach (var source in sources) Add(source);
      }
   }
}
