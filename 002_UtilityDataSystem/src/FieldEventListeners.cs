/*
 * Keeps a pooled set of event listeners and delivers field events to them, optionally dropping
 * each listener that reports no interest. Alongside it are the setting that defines an event and
 * the immutable FieldEvent value that InvokeEvent sends to a context. Listeners answer through the
 * out flag, which OnEventAndFilter uses to prune the set, while OnEvent delivers without pruning.
 */
using System;
using System.Collections.Generic;

namespace Utility.DataSystem
{
   using Object = UnityEngine.Object;
   using PoolSystem;
   public class FieldEventListeners : IDisposable, IPoolCallback
   {
      /// <summary>
      /// New and Dispose take instances from and return them to a shared pool, and the set is
      /// cleared on both spawn and despawn.
      /// </summary>
      private static SimplePool<FieldEventListeners> Pool{ get; } = new(() => new FieldEventListeners());
      public static FieldEventListeners New()
      {
         return Pool.Spawn();
      }
      public void Dispose()
      {
         Pool.Despawn(this);
      }
      private HashSet<IFieldEventListener> set = new();
      private FieldEventListeners() { }
      public bool IsEmpty => set.Count == 0;
      void IPoolCallback.OnSpawn()
      {
         set.Clear();
      }
      void IPoolCallback.OnDespawn()
      {
         set.Clear();
      }
      public void Add(IFieldEventListener listener)
      {
         set.Add(listener);
      }
      public void Add(IEnumerable<IFieldEventListener> listeners)
      {
         SetEX.AddRange(set, listeners);
      }
      /// <summary>
      /// A single static scratch set shared by all instances, emptied before and after each
      /// filtering pass.
      /// </summary>
      private static HashSet<IFieldEventListener> RemoveSet{ get; } = new();
      public void OnEventAndFilter(IDataFieldContext context, FieldEvent e)
      {
         var debug = FieldCenter.GetDebugMsg(e);
         
         RemoveSet.Clear();
         // Listeners to remove are collected first because the set cannot change during
         // enumeration. Null entries are skipped here and removed below through the added null.
         foreach(var listener in set)
         {
            if(listener == null){ continue; }
            debug?.StartListener(listener);
            listener.OnEvent(context, e, out var interested);
            if (!interested)
            {
               RemoveSet.Add(listener);
            }
            debug?.EndListener(listener, !interested);
         }
         RemoveSet.Add(null);
         set.ExceptWith(RemoveSet);
         RemoveSet.Clear();
      }
      /// <summary>
      /// Delivers the event to every non-null listener and keeps them all, ignoring the interested
      /// flag, so the debug log reports none as removed.
      /// </summary>
      public void OnEvent(IDataFieldContext context, FieldEvent e)
      {
         var debug = FieldCenter.GetDebugMsg(e);
         foreach (var listener in set)
         {
            if (listener == null) { continue; }
            debug?.StartListener(listener);
            listener.OnEvent(context, e, out var interested);
            debug?.EndListener(listener, false);
         }
      }
   }
   public class FieldEventSettingObject : SettingObject<FieldEventSetting>
   {
      public string key;
      public string showName;
      public int contextFlags;
      public int allowedContextFlags;
      public int debugMode;
      public bool isContextLocal;
   }
   public class FieldEventSetting : Setting<FieldEventSettingObject>
   {
      public string Key => SettingObject.key;
      public string ShowName => SettingObject.showName;
      public int ContextFlags => SettingObject.contextFlags;
      public int AllowedContextFlags => SettingObject.allowedContextFlags;
      public int DebugMode => SettingObject.debugMode;
      public bool IsContextLocal => SettingObject.isContextLocal;
      public void InvokeEvent(IDataFieldContext context)
      {
         // The event carries no parameters and 0 target entities, so its HasParam is false.
         context.OnEvent(new FieldEvent(this, context));
      }
   }
   /// <summary>
   /// HasParam is false when Parameters is null or empty.
   /// </summary>
   public readonly struct FieldEvent
   {
      public FieldEvent(FieldEventSetting setting,
         IDataFieldContext sourceContext, 
         IList<DataValue> parameters,
         int targetEntities = 0)
      {
         Setting = setting;
         SourceContext = sourceContext;
         Parameters = parameters;
         TargetEntities = targetEntities;
      }
      public FieldEvent(FieldEventSetting setting,
         IDataFieldContext sourceContext,
         int targetEntities = 0) : this(setting,
         sourceContext, null, targetEntities)
      {

      }
      public FieldEventSetting Setting{ get; }
      public IDataFieldContext SourceContext{ get; }
      public int TargetEntities { get; }
      public IList<DataValue> Parameters { get; }
      public bool HasParam => (Parameters?.Count ?? default) > 0;
   }
}
