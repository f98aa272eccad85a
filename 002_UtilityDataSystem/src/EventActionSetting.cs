/*
 * Turns a configured event-action rule into mXparser expressions and runs it when a matching field
 * event arrives. Init maps each known field variable to a single-letter Argument and parses
 * conditions and action parameters against those letters. OnEvent refreshes every argument from
 * the context, requires every condition to be positive, then performs each action in order.
 * Alongside it are a pooled set of action performers that can drop uninterested members, the
 * setting that describes an action, and the immutable FieldAction value that carries one call to a
 * context. Init must run before OnEvent, because OnEvent only reads the collections Init fills.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using org.mariuszgromada.math.mxparser;

namespace Utility.DataSystem
{
   using Object = UnityEngine.Object;
   using PoolSystem;
   public class EventActionSetting : Setting<EventActionSettingObject>,
      IFieldEventListener
   {
      public string Name { get; set; } = "EventAction";
      /// <summary>
      /// Clears and rebuilds all three collections from SettingObject, so running it again replaces
      /// the previous contents instead of appending to them.
      /// </summary>
      protected override void Init()
      {
         base.Init();
         argumentDict.Clear();
         // The letter advances for every variable, including ones FieldCenter does not contain, so
         // names follow positions: with four variables where the third is unknown, the arguments
         // are a, b and d. The letter e is skipped, so a fifth variable would get f.
         var letter = 'a';
         for(int i = 0; i < SettingObject.variables.Count; i++)
         {
            var variableName = SettingObject.variables[i];
            // The null-conditional chain leaves parameters null when variableParams is null or
            // TryGet yields nothing, and the variable is then read without parameters.
            var parameters = SettingObject.variableParams?
               .TryGet(i)?.parameters;
            if(FieldCenter.ContainsField(variableName))
            {
               // Every argument starts at 0 and keeps its last assigned value from one event to
               // the next.
               var argument = new Argument(letter.ToString(), 0);
               var info = new Info();
               info.key = variableName;
               if(parameters != null && parameters.Length > 0)
               {
                  info.expressions = new object[parameters.Length];
                  info.paramValues = new DataValue[parameters.Length];
                  for(int j = 0; j < parameters.Length; j++)
                  {
                     // The key array is taken while the dictionary is still being filled, so a
                     // variable's parameter expressions can only name arguments of variables added
                     // before it. Non-expression parameters are kept as raw strings.
                     info.expressions[j] = parameters[j].isExpression ? 
                        new Expression(parameters[j].str,
                           argumentDict.Keys.ToArray()) : 
                        parameters[j].str;
                  }
               }
               argumentDict.Add(argument, info);
            }
            letter++;
            if(letter == 'e') { letter++; }
         }
         var arguments = argumentDict.Keys.ToArray();
         conditions.Clear();
         foreach(var condition in SettingObject.conditions)
         {
            // Null or empty condition strings are dropped, so a rule with no usable conditions
            // performs its actions on every matching event.
            if(string.IsNullOrEmpty(condition)) { continue; }
            conditions.Add(new Expression(condition,
               arguments));
         }

         // Action parameter expressions see every argument, like conditions do and unlike variable
         // parameters.
         actions.Clear();
         foreach(var action in SettingObject.actions)
         {
            var info = new Info();
            info.key = action.actionName;
            var ps = action.parameters;
            if(ps != null && ps.Length > 0)
            {
               info.expressions = new object[ps.Length];
               // This array is allocated once and overwritten in place on every event, so
               // PerformAction receives the same array instance each time.
               info.paramValues = new DataValue[ps.Length];
               for(int i = 0; i < ps.Length; i++)
               {
                  info.expressions[i] = ps[i].isExpression ?
                     new Expression(ps[i].str,
                        argumentDict.Keys.ToArray()) :
                     ps[i].str;
               }
            }
            actions.Add(info);
         }
      }

      private Dictionary<Argument, Info> argumentDict = new();
      private List<Expression> conditions = new();
      private List<Info> actions = new();

      /// <summary>
      /// Pairs a field or action key with its parameters. Each slot in expressions holds either a
      /// parsed Expression or a literal string, and paramValues is the reusable buffer that
      /// receives their evaluated results.
      /// </summary>
      private class Info
      {
         public string key;
         public object[] expressions;
         public DataValue[] paramValues;
      }
      /// <summary>
      /// Sets interested to false only when the event key differs from eventName. A matching event
      /// reports interest even if a condition later stops the actions.
      /// </summary>
      void IFieldEventListener.OnEvent(IDataFieldContext context, 
         FieldEvent e, out bool interested)
      {
         if(e.Setting.Key != SettingObject.eventName)
         {
            interested = false;
            return;
         }
         var debug = FieldCenter.GetDebugMsg(e);

         interested = true;
         foreach(var kvp in argumentDict)
         {
            var expressions = kvp.Value.expressions;
            var paramValues = kvp.Value.paramValues;
            // When a variable has no parameters, paramValues stays null and GetValue receives
            // null.
            if(expressions != null && expressions.Length > 0)
            {
               for(int i = 0; i < expressions.Length; i++)
               {
                  var paramValue = new DataValue();
                  // A slot that is neither an Expression nor a string, such as a literal whose str
                  // is null, becomes a default DataValue.
                  switch(expressions[i])
                  {
                     case Expression exp:
                        paramValue = new DataValue(exp.calculate());
                        break;

                     case string str:
                        paramValue = new DataValue(str);
                        break;
                  }
                  paramValues[i] = paramValue;
               }
            }
            var value = context.GetValue( kvp.Value.key,
               true,paramValues);

            // Booleans become 1 or 0 and enums become their integer value. Any other kind of value
            // leaves the argument at its previous value, which conditions then read.
            if(value.IsNumber)
            {
               kvp.Key.setArgumentValue((double)value.AsNumber());
            }
            else if(value.IsBool)
            {
               kvp.Key.setArgumentValue(Convert.ToDouble(value.AsBool()));
            }
            else if(value.IsEnum)
            {
               kvp.Key.setArgumentValue(Convert.ToInt32(value.AsEnum()));
            }
            debug?.EffectorVariable(kvp.Value.key, value);
         }
         // Conditions are combined with AND: each must evaluate above 0. The first one that does
         // not ends the call before any action runs, so later conditions are neither evaluated nor
         // logged.
         for(int i = 0; i < conditions.Count; i++)
         {
            var flag = conditions[i].calculate() > 0;
            debug?.EffectorCondition(i, flag);
            if(!flag)
            {
               return;
            }
         }
         // Actions run in configured order, and each action's parameters are evaluated just before
         // it is performed. The arguments themselves are not refreshed between actions.
         for(int i = 0; i < actions.Count; i++)
         {
            var key = actions[i].key;
            var paramValues = actions[i].paramValues;
            var expressions = actions[i].expressions;
            if(expressions != null)
            {
               for(int j = 0; j < expressions.Length; j++)
               {
                  var paramValue = new DataValue();
                  switch(expressions[j])
                  {
                     case Expression exp:
                        paramValue = new DataValue(exp.calculate());
                        break;
                     
                     case string str:
                        paramValue = new DataValue(str);
                        break;
                  }
                  paramValues[j] = paramValue;
               }
            }
            context.PerformAction(key,paramValues);
         }
      }
   }

   /// <summary>
   /// Holds either a number or a string. Each constructor resets the whole struct first, so the
   /// unused field is 0 or null.
   /// </summary>
   public struct FieldActionParam
   {
      public decimal value;
      public string str;
      public FieldActionParam(decimal value)
      {
         this = default(FieldActionParam);
         this.value = value;
      }
      public FieldActionParam(string str)
      {
         this = default(FieldActionParam);
         this.str = str;
      }
   }

   /// <summary>
   /// Pooled set of action performers: New takes an instance from a shared pool and Dispose returns
   /// it. The set is emptied on both spawn and despawn, so performers never carry over between
   /// uses.
   /// </summary>
   public class FieldActionPerformers :
      IDisposable, IPoolCallback
   {
      private static SimplePool<FieldActionPerformers> Pool{ get; } = 
         new(() => new FieldActionPerformers());
      public static FieldActionPerformers New()
      {
         return Pool.Spawn();
      }
      public void Dispose()
      {
         Pool.Despawn(this);
      }
      private HashSet<IFieldActionPerformer> set = new();
      private FieldActionPerformers() { }
      public bool IsEmpty => set.Count == 0;
      void IPoolCallback.OnSpawn()
      {
         set.Clear();
      }
      void IPoolCallback.OnDespawn()
      {
         set.Clear();
      }
      public void Add(IFieldActionPerformer performer)
      {
         set.Add(performer);
      }
      public void Add(IEnumerable<IFieldActionPerformer> eerformers)
      {
         SetEX.AddRange(set, eerformers);
      }
      /// <summary>
      /// A single static scratch set shared by every instance, cleared before and after each
      /// filtering pass.
      /// </summary>
      private static HashSet<IFieldActionPerformer> RemoveSet{ get; } = new();
      public void PerformActionAndFilter(IDataFieldContext context, FieldAction fieldAction)
      {
         var debug = FieldCenter.GetDebugMsg(fieldAction);
         RemoveSet.Clear();
         // Removals are collected in RemoveSet because the HashSet cannot be modified while it is
         // being enumerated.
         foreach(var performer in set)
         {
            if(performer == null) { continue; }
            debug?.StartPerformer(performer);
            performer.PerformAction(context, fieldAction, out var interested);
            if (!interested)
            {
               RemoveSet.Add(performer);
            }
            debug?.EndPerformer(performer, !interested);
         }
         // Adding null makes ExceptWith also drop any null entries that were skipped above.
         RemoveSet.Add(null);
         set.ExceptWith(RemoveSet);
         RemoveSet.Clear();
      }
      /// <summary>
      /// Calls every performer without removing any and ignores their interested flag, which is why
      /// the debug log always reports each one as kept.
      /// </summary>
      public void PerformAction(IDataFieldContext context, FieldAction fieldAction)
      {
         var debug = FieldCenter.GetDebugMsg(fieldAction);
         foreach (var performer in set)
         {
            debug?.StartPerformer(performer);
            performer.PerformAction(context, fieldAction, out var interested);
            debug?.EndPerformer(performer, false);
         }
      }
   }

   public struct FieldParamSetting
   {
      public string showName;
      public Type type;
      public FieldParamSetting(string showName, Type type)
      {
         this.showName = showName; this.type = type;
      }
   }
   public class FieldActionSettingObject :
      SettingObject<FieldActionSetting>
   {
      public string key;
      public string showName;
      public int contextFlags;
      public List<FieldParamSetting> paramSettings;
      public int debugMode;
      public bool isContextLocal;
   }
   public class FieldActionSetting : Setting<FieldActionSettingObject>
   {
      protected override void Init()
      {
         // ParamSettings, and therefore ParamCount, stay null until Init has run.
         ParamSettings = SettingObject.paramSettings.ToReadOnly();
      }
      public string Key => SettingObject.key;
      public string ShowName => SettingObject.showName;
      public int ContextFlags => SettingObject.contextFlags;
      public ReadOnlyCollection<FieldParamSetting>
         ParamSettings{ get; private set; }
      public int ParamCount => ParamSettings.Count;
      public int DebugMode => SettingObject.debugMode;
      public bool IsContextLocal => SettingObject.isContextLocal;
      public void PerformAction(IDataFieldContext context, 
         IList<DataValue> parameters)
      {
         // Wraps the action with this setting, the context as source and the default of 0 target
         // entities, then hands it to the context's OnAction.
         context.OnAction(new FieldAction(this, context, parameters));
      }
   }

   /// <summary>
   /// Immutable description of one action call. HasParam is false when Parameters is null or empty,
   /// as it is after the shorter constructor, which passes null.
   /// </summary>
   public readonly struct FieldAction
   {
      public FieldAction(FieldActionSetting setting,
         IDataFieldContext sourceContext, 
         IList<DataValue> parameters,
         int targetEntities = 0)
      {
         this.Setting = setting;
         this.SourceContext = sourceContext;
         this.Parameters = parameters;
         this.TargetEntities = targetEntities;
      }
      public FieldAction(FieldActionSetting setting,
         IDataFieldContext sourceContext, 
         int targetEntities = 0) : this(setting,
         sourceContext, null, targetEntities)
      {
         
      }
      public FieldActionSetting Setting{ get; }
      public IDataFieldContext SourceContext{ get; }
      public int TargetEntities { get; }
      public IList<DataValue> Parameters { get; }
      public bool HasParam => (Parameters?.Count ?? default) > 0;
   }
}
