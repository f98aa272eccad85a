using System.Collections.Generic;

namespace Utility.DataSystem
{
   /// <summary>
   /// A rule context. A query collects the taking part contexts (CollectContexts), asks each for
   /// its own value (its GetData, then every field source it collects, once per component layer,
   /// see FieldSetting.Layers) and combines the answers: numbers add up, bools or together
   /// (an [Overrideable] bool and any other kind take the last answer). With no answer the value is
   /// the field's InitValue. Numbers are clamped to the field's Min and Max.
   /// Results are cached until ClearCache_Values unless the field has [AllowCache(false)],
   /// EnableValueCaching is off, the query has parameters, or refreshValue is asked.
   /// </summary>
   public abstract class DataFieldContext : IDataFieldContext
   {
      private readonly Dictionary<string, DataValue> values = new();
      /// <summary>This context's own part of each value; null where it answered nothing.</summary>
      private readonly Dictionary<string, DataValue> contextValues = new();
      private FieldSources sources;

      public virtual string Name => GetType().Name;
      public virtual bool EnableValueCaching => true;

      #region contexts
      /// <summary>The base adds this context and its sub-contexts.</summary>
      protected virtual void CollectContexts(int contextFlag, FieldContexts contexts)
      {
         contexts.Add(this, false, true);
      }
      /// <summary>A context-local field is resolved on this context alone.</summary>
      protected virtual void CollectContexts(FieldQuery query, FieldContexts contexts)
      {
         if (query.Setting.IsContextLocal) contexts.Add(this);
         else CollectContexts(query.Setting.ContextFlags, contexts);
      }
      protected virtual void CollectContexts(FieldEvent e, FieldContexts contexts)
      {
         if (e.Setting.IsContextLocal) contexts.Add(this);
         else CollectContexts(e.Setting.ContextFlags, contexts);
      }
      protected virtual void CollectContexts(FieldAction a, FieldContexts contexts)
      {
         if (a.Setting.IsContextLocal) contexts.Add(this);
         else CollectContexts(a.Setting.ContextFlags, contexts);
      }
      protected virtual void GetSubContexts(FieldContexts contexts) { }
      internal void CollectSubContexts(FieldContexts contexts) => GetSubContexts(contexts);
      #endregion

      #region data
      protected virtual DataValue GetData(FieldQuery fieldQuery, out bool isInterested)
      {
         isInterested = false;
         return default;
      }
      protected virtual void CollectFieldSources(FieldSources sources) { }

      private bool IsCacheable(FieldQuery query) => query.Setting.AllowCache && EnableValueCaching && !query.HasParam;

      public DataValue GetValue(FieldQuery fieldQuery, bool refreshValue)
      {
         var setting = fieldQuery.Setting;
         var cacheable = IsCacheable(fieldQuery);
         if (cacheable && !refreshValue && values.TryGetValue(setting.Key, out var cached)) return cached;

         var composer = new Composer(setting);
         using (var contexts = FieldContexts.New())
         {
            CollectContexts(fieldQuery, contexts);
            for (var i = 0; i < contexts.entries.Count; i++)
            {
               var entry = contexts.entries[i];
               composer.Add(entry.Context.GetContextValue(fieldQuery, refreshValue || entry.Refresh));
            }
         }
         var result = composer.Result;
         if (cacheable) values[setting.Key] = result;
         return result;
      }

      private DataValue GetContextValue(FieldQuery fieldQuery, bool refresh)
      {
         var setting = fieldQuery.Setting;
         var cacheable = IsCacheable(fieldQuery);
         if (cacheable && !refresh && contextValues.TryGetValue(setting.Key, out var cached)) return cached;

         var composer = new Composer(setting);
         var data = GetData(fieldQuery, out var isInterested);
         if (isInterested) composer.Add(data);
         if (sources == null)
         {
            sources = FieldSources.New();
            CollectFieldSources(sources);
         }
         var layers = setting.Layers;
         foreach (var source in sources.sources)
         {
            foreach (var layer in layers)
            {
               data = source.GetData(this, new FieldQuery(layer, fieldQuery.Parameters), out isInterested);
               if (isInterested) composer.Add(data);
            }
         }
         var value = composer.Answered ? composer.Value : default;
         if (cacheable) contextValues[setting.Key] = value;
         return value;
      }

      /// <summary>Folds the answers to one query.</summary>
      private struct Composer
      {
         private readonly FieldSetting setting;
         public bool Answered { get; private set; }
         public DataValue Value { get; private set; }
         public Composer(FieldSetting setting) { this.setting = setting; Answered = false; Value = default; }

         public void Add(DataValue v)
         {
            if (v.IsNull) return;
            v = setting.ToDataValue(v);
            if (Answered && v.IsNumber) Value += v;
            else if (Answered && v.IsBool && !setting.IsOverrideable) Value = Value.AsBool() || v.AsBool();
            else Value = v;
            Answered = true;
         }

         public DataValue Result => Answered ? setting.Clamp(Value) : setting.InitValue;
      }
      #endregion

      #region event
      protected virtual void OnEvent(FieldEvent e, out bool isInterested)
      {
         isInterested = false;
      }
      protected virtual void CollectEventListeners(FieldEventListeners listeners) { }

      /// <summary>
      /// Each collected context handles the event (OnEvent) and then its listeners get it, with
      /// that context. Every set is made for this dispatch, so listeners may fire events and
      /// actions in turn.
      /// </summary>
      public void OnEvent(FieldEvent e)
      {
         using (var contexts = FieldContexts.New())
         {
            CollectContexts(e, contexts);
            for (var i = 0; i < contexts.entries.Count; i++)
            {
               var context = contexts.entries[i].Context;
               context.OnEvent(e, out _);
               using (var listeners = FieldEventListeners.New())
               {
                  context.CollectEventListeners(listeners);
                  if (!listeners.IsEmpty) listeners.OnEvent(context, e);
               }
            }
         }
      }
      #endregion

      #region action
      protected virtual void PerformAction(FieldAction fieldAction, out bool isInterested)
      {
         isInterested = false;
      }
      protected virtual void CollectActionPerformers(FieldActionPerformers performers) { }

      /// <summary>Each collected context performs the action, then its performers do.</summary>
      public void OnAction(FieldAction fieldAction)
      {
         using (var contexts = FieldContexts.New())
         {
            CollectContexts(fieldAction, contexts);
            for (var i = 0; i < contexts.entries.Count; i++)
            {
               var context = contexts.entries[i].Context;
               context.PerformAction(fieldAction, out _);
               using (var performers = FieldActionPerformers.New())
               {
                  context.CollectActionPerformers(performers);
                  if (!performers.IsEmpty) performers.PerformAction(context, fieldAction);
               }
            }
         }
      }
      #endregion

      public void ClearCache_Values()
      {
         values.Clear();
         contextValues.Clear();
      }
      public void ClearCache_FieldSources()
      {
         sources?.Dispose();
         sources = null;
      }
      public void Clear()
      {
         ClearCache_Values();
         ClearCache_FieldSources();
      }
   }
}
