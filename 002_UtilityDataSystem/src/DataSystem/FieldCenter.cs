/*
 * Resolves string keys to field, event and action settings, building its registry by reflection
 * the first time a lookup needs it. Register scans the loaded assemblies and, for each enum
 * carrying a marker attribute, turns its public static members into setting objects, reading the
 * other attributes from the member first and from the enum type second. Field settings are cached
 * per query key. A key with a component suffix is parsed and resolved through the (components,
 * resultKey) overload, which clones the registered template with that mask. Debug traces depend on
 * both the global switch and the setting's mode, and FieldDebugMsg writes them to the Unity log
 * under their title.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Utility.DataSystem.Attributes;

namespace Utility.DataSystem
{
   /// <summary>
   /// The registry of fields, events and actions: every enum marked [FieldEnum], [EventEnum] or
   /// [ActionEnum] in the loaded assemblies, read on first use. Keys are the member names; a field
   /// key may carry a component mask (FieldComponentsEX.GetKey).
   /// </summary>
   public static class FieldCenter
   {
      /// <summary>
      /// Null until Register runs, so it also marks whether registration has happened; holds one
      /// template per member name, all with component mask None.
      /// </summary>
      private static Dictionary<string, FieldSettingObject> fieldObjects;
      /// <summary>
      /// Filled in the same Register pass as fieldObjects, so it is null exactly when fieldObjects
      /// is.
      /// </summary>
      private static Dictionary<string, FieldEventSetting> events;
      private static Dictionary<string, FieldActionSetting> actions;
      /// <summary>
      /// Caches query key to setting, both under the string as asked and under the GetKey spelling;
      /// unknown keys are never stored, so they are looked up again on every call.
      /// </summary>
      private static readonly Dictionary<string, FieldSetting> fieldSettings = new();

      /// <summary>Debug traces are made only when this is on and the setting's DebugMode is set.</summary>
      public static bool EnableDebug { get; set; }

      /// <summary>
      /// Goes through the component-aware lookup, so "AttackDamage:Base" counts as known, while a
      /// key whose suffix does not parse does not.
      /// </summary>
      public static bool ContainsField(string key) => GetFieldSetting(key) != null;
      public static bool ContainsEvent(string key) => GetEventSetting(key) != null;
      public static bool ContainsAction(string key) => GetActionSetting(key) != null;

      /// <summary>The field setting for a key such as "AttackDamage" or "AttackDamage:Base|Ex", or null.</summary>
      public static FieldSetting GetFieldSetting(string key)
      {
         // TryParseKey calls IndexOf on the key, so a null key must be stopped here.
         if (key == null) return null;
         if (fieldSettings.TryGetValue(key, out var setting)) return setting;
         // "AttackDamage:Base|Ex" splits into Base|Ex and "AttackDamage"; "AttackDamage" alone
         // gives None; a suffix that Enum.TryParse rejects ends the lookup with null.
         if (!FieldComponentsEX.TryParseKey(key, out var components, out var resultKey)) return null;
         setting = GetFieldSetting(components, resultKey);
         // The key as asked may differ from the GetKey spelling: "X:Ex|Base" parses to Base|Ex, is
         // filed as "X:Base|Ex" by the other overload, and both strings then reach the same
         // instance.
         if (setting != null) fieldSettings[key] = setting;
         return setting;
      }

      public static FieldSetting GetFieldSetting(FieldComponents components, string resultKey)
      {
         var key = FieldComponentsEX.GetKey(components, resultKey);
         if (fieldSettings.TryGetValue(key, out var setting)) return setting;
         // Registration is needed only on a cache miss, since cached settings never touch
         // fieldObjects.
         Register();
         if (!fieldObjects.TryGetValue(resultKey, out var obj)) return null;
         // The clone keeps the registered template at mask None, and each mask gets its own
         // FieldSetting.
         setting = obj.WithComponents(components).GetSetting();
         fieldSettings[key] = setting;
         return setting;
      }

      public static FieldEventSetting GetEventSetting(string key)
      {
         // Register must run first, because events stays null until then.
         Register();
         return key != null && events.TryGetValue(key, out var setting) ? setting : null;
      }

      public static FieldActionSetting GetActionSetting(string key)
      {
         Register();
         return key != null && actions.TryGetValue(key, out var setting) ? setting : null;
      }

      public static FieldDebugMsg GetDebugMsg(FieldEvent e) => GetDebugMsg(e.Setting?.DebugMode ?? 0, "Event " + e.Setting?.Key, e.SourceContext);
      public static FieldDebugMsg GetDebugMsg(FieldAction a) => GetDebugMsg(a.Setting?.DebugMode ?? 0, "Action " + a.Setting?.Key, a.SourceContext);
      /// <summary>
      /// Queries pass no context, so their trace title has no "@" part; a missing setting gives
      /// mode 0 and therefore no trace.
      /// </summary>
      public static FieldDebugMsg GetDebugMsg(FieldQuery q) => GetDebugMsg(q.Setting?.DebugMode ?? 0, "Field " + q.Setting?.Key, null);

      private static FieldDebugMsg GetDebugMsg(int debugMode, string title, IDataFieldContext context)
      {
         // The title becomes, for example, "Event " + key + " @" + the context's Name when a
         // context is given.
         return EnableDebug && debugMode != 0 ? new FieldDebugMsg(title + (context != null ? " @" + context.Name : "")) : null;
      }

      #region registry
      private static void Register()
      {
         // Runs once: assemblies loaded after the first lookup are never scanned.
         if (fieldObjects != null) return;
         fieldObjects = new Dictionary<string, FieldSettingObject>();
         events = new Dictionary<string, FieldEventSetting>();
         actions = new Dictionary<string, FieldActionSetting>();
         var self = typeof(FieldCenter).Assembly;
         // Only this assembly and assemblies that reference it by name are searched for enums.
         var enums = AppDomain.CurrentDomain.GetAssemblies()
            .Where(a => a == self || a.GetReferencedAssemblies().Any(n => n.Name == self.GetName().Name))
            .SelectMany(GetTypes).Where(t => t.IsEnum);
         foreach (var type in enums)
         {
            // One enum may carry several markers and is then registered in each registry.
            if (type.GetCustomAttribute<FieldEnumAttribute>() is { } f) RegisterFields(type, f.prefix);
            if (type.GetCustomAttribute<EventEnumAttribute>() is { } e) RegisterEvents(type, e.prefix);
            if (type.GetCustomAttribute<ActionEnumAttribute>() is { } a) RegisterActions(type, a.prefix);
         }
      }

      private static IEnumerable<Type> GetTypes(Assembly assembly)
      {
         // GetTypes throws when some types fail to load; the types that did load are still used,
         // with the null entries dropped.
         try { return assembly.GetTypes(); }
         catch (ReflectionTypeLoadException ex) { return ex.Types.Where(t => t != null); }
      }

      private static int ContextFlags(MemberInfo member, Type enumType)
      {
         // A member's attribute wins over the enum's; with neither, the flags are 0.
         return (member.GetCustomAttribute<ContextFlagsAttribute>() ?? enumType.GetCustomAttribute<ContextFlagsAttribute>())?.Flags ?? 0;
      }

      private static bool IsContextLocal(MemberInfo member, Type enumType)
      {
         return (member.GetCustomAttribute<IsContextLocalAttribute>() ?? enumType.GetCustomAttribute<IsContextLocalAttribute>())?.Value ?? false;
      }

      private static List<FieldParamSetting> ParamSettings(MemberInfo member, int paramCount)
      {
         var attributes = member.GetCustomAttributes<ParamAttribute>().ToList();
         // The list is as long as the larger of ParamCount and the highest Param index + 1:
         // ParamCount 1 with a Param at index 2 gives three slots, the first two left at default.
         var count = attributes.Select(p => p.Index + 1).Append(paramCount).Max();
         var list = Enumerable.Repeat(default(FieldParamSetting), count).ToList();
         foreach (var p in attributes) list[p.Index] = new FieldParamSetting(p.ShowName, p.Type);
         return list;
      }

      private static void RegisterFields(Type type, string prefix)
      {
         foreach (var member in type.GetFields(BindingFlags.Public | BindingFlags.Static))
         {
            var field = member.GetCustomAttribute<FieldAttribute>();
            // Members without [Field] are skipped, and the first enum that registers a name wins;
            // later duplicates are silently ignored.
            if (field == null || fieldObjects.ContainsKey(member.Name)) continue;
            // key and resultKey start equal because the template has mask None; WithComponents
            // rewrites key for other masks.
            fieldObjects.Add(member.Name, new FieldSettingObject
            {
               key = member.Name,
               resultKey = member.Name,
               showName = prefix + field.ShowName,
               type = field.Type,
               initValue = field.InitValue,
               min = (field as NumberAttribute)?.Min ?? double.NaN,
               max = (field as NumberAttribute)?.Max ?? double.NaN,
               contextFlags = ContextFlags(member, type),
               isContextLocal = IsContextLocal(member, type),
               allowCache = member.GetCustomAttribute<AllowCacheAttribute>()?.Value ?? true,
               isComplexNumber = member.IsDefined(typeof(ComplexNumberAttribute)),
               composition = member.GetCustomAttribute<CompositionAttribute>()?.Composition ?? FieldComposition.None,
               isOverrideable = member.IsDefined(typeof(OverrideableAttribute)),
               paramSettings = ParamSettings(member, field.ParamCount),
               debugMode = member.GetCustomAttribute<DebugAttribute>()?.Mode ?? 0,
            });
         }
      }

      private static void RegisterEvents(Type type, string prefix)
      {
         foreach (var member in type.GetFields(BindingFlags.Public | BindingFlags.Static))
         {
            // Unlike fields, every public static member of an event enum becomes an event, [Event]
            // only supplying the show name.
            if (events.ContainsKey(member.Name)) continue;
            events.Add(member.Name, new FieldEventSettingObject
            {
               key = member.Name,
               showName = prefix + (member.GetCustomAttribute<EventAttribute>()?.ShowName ?? member.Name),
               contextFlags = ContextFlags(member, type),
               allowedContextFlags = (member.GetCustomAttribute<AllowedContextFlagsAttribute>()
                  ?? type.GetCustomAttribute<AllowedContextFlagsAttribute>())?.Flags ?? 0,
               debugMode = member.GetCustomAttribute<DebugAttribute>()?.Mode ?? 0,
               isContextLocal = IsContextLocal(member, type),
            }.GetSetting());
         }
      }

      private static void RegisterActions(Type type, string prefix)
      {
         foreach (var member in type.GetFields(BindingFlags.Public | BindingFlags.Static))
         {
            // Every member registers as an action; without [Action] the name is the member name
            // and there are no parameters.
            if (actions.ContainsKey(member.Name)) continue;
            var action = member.GetCustomAttribute<ActionAttribute>();
            actions.Add(member.Name, new FieldActionSettingObject
            {
               key = member.Name,
               showName = prefix + (action?.ShowName ?? member.Name),
               contextFlags = ContextFlags(member, type),
               paramSettings = ParamSettings(member, action?.ParamCount ?? 0),
               debugMode = member.GetCustomAttribute<DebugAttribute>()?.Mode ?? 0,
               isContextLocal = IsContextLocal(member, type),
            }.GetSetting());
         }
      }
      #endregion
   }

   /// <summary>
   /// Debug trace of one event, action or field query, written to the log line by line.
   /// </summary>
   public class FieldDebugMsg
   {
      private readonly string title;
      public FieldDebugMsg(string title) { this.title = title; }

      /// <summary>
      /// Each line goes to the Unity log prefixed by the bracketed title.
      /// </summary>
      private void Log(string msg) => UnityEngine.Debug.Log($"[{title}] {msg}");

      public void StartListener(IFieldEventListener listener) => Log($"listener {listener?.Name} start");
      /// <summary>
      /// A null listener interpolates to an empty name rather than throwing.
      /// </summary>
      public void EndListener(IFieldEventListener listener, bool removed) => Log($"listener {listener?.Name} end{(removed ? ", removed" : "")}");
      public void StartPerformer(IFieldActionPerformer performer) => Log($"performer {performer?.Name} start");
      public void EndPerformer(IFieldActionPerformer performer, bool removed) => Log($"performer {performer?.Name} end{(removed ? ", removed" : "")}");
      public void EffectorVariable(string key, DataValue value) => Log($"variable {key} = {value}");
      public void EffectorCondition(int index, bool passed) => Log($"condition {index} {(passed ? "passed" : "failed")}");
   }
}
