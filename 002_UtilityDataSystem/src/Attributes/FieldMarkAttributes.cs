using System;

namespace Utility.DataSystem.Attributes
{
   // Marks read by FieldCenter when it builds the field, event and action settings. Flags are game
   // enums (a C# attribute cannot name them), so they are taken as object and kept as int.

   /// <summary>Registers a field enum; prefix is put before each member's display name.</summary>
   [AttributeUsage(AttributeTargets.Enum)]
   public class FieldEnumAttribute : Attribute { public string prefix; }

   [AttributeUsage(AttributeTargets.Enum)]
   public class EventEnumAttribute : Attribute { public string prefix; }

   [AttributeUsage(AttributeTargets.Enum)]
   public class ActionEnumAttribute : Attribute { public string prefix; }

   [AttributeUsage(AttributeTargets.Field)]
   public class EventAttribute : Attribute
   {
      public EventAttribute(string showName) { ShowName = showName; }
      public string ShowName { get; }
   }

   [AttributeUsage(AttributeTargets.Field)]
   public class ActionAttribute : Attribute
   {
      public ActionAttribute(string showName, int paramCount = 0) { ShowName = showName; ParamCount = paramCount; }
      public string ShowName { get; }
      public int ParamCount { get; }
   }

   /// <summary>One parameter of a field or action; index is its position.</summary>
   [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
   public class ParamAttribute : Attribute
   {
      public ParamAttribute(int index, string showName, Type type = null, object defaultValue = null)
      {
         Index = index;
         ShowName = showName;
         Type = type;
         DefaultValue = defaultValue;
      }
      public int Index { get; }
      public string ShowName { get; }
      public Type Type { get; }
      public object DefaultValue { get; }
   }

   /// <summary>The contexts a field, event or action belongs to (enum level, member overrides).</summary>
   [AttributeUsage(AttributeTargets.Enum | AttributeTargets.Field)]
   public class ContextFlagsAttribute : Attribute
   {
      public ContextFlagsAttribute(object flags) { Flags = Convert.ToInt32(flags); }
      public int Flags { get; }
   }

   /// <summary>The contexts from which a handler may subscribe to an event (member narrows enum).</summary>
   [AttributeUsage(AttributeTargets.Enum | AttributeTargets.Field)]
   public class AllowedContextFlagsAttribute : Attribute
   {
      public AllowedContextFlagsAttribute(object flags) { Flags = Convert.ToInt32(flags); }
      public int Flags { get; }
   }

   /// <summary>Resolved on the current context only.</summary>
   [AttributeUsage(AttributeTargets.Enum | AttributeTargets.Field)]
   public class IsContextLocalAttribute : Attribute
   {
      public IsContextLocalAttribute(bool value = true) { Value = value; }
      public bool Value { get; }
   }

   /// <summary>With false the value is never cached.</summary>
   [AttributeUsage(AttributeTargets.Field)]
   public class AllowCacheAttribute : Attribute
   {
      public AllowCacheAttribute(bool value = true) { Value = value; }
      public bool Value { get; }
   }

   /// <summary>A number composed of the components asked for (see FieldComponents).</summary>
   [AttributeUsage(AttributeTargets.Field)]
   public class ComplexNumberAttribute : Attribute { }

   /// <summary>Written by the game at runtime, not set by designers (a mark for the editor; FieldCenter does not read it).</summary>
   [AttributeUsage(AttributeTargets.Field)]
   public class NotEditableAttribute : Attribute { }

   /// <summary>A bool whose later answers (effectors) replace earlier ones instead of or-ing with them.</summary>
   [AttributeUsage(AttributeTargets.Field)]
   public class OverrideableAttribute : Attribute { }

   [AttributeUsage(AttributeTargets.Field)]
   public class CompositionAttribute : Attribute
   {
      public CompositionAttribute(FieldComposition composition) { Composition = composition; }
      public FieldComposition Composition { get; }
   }

   /// <summary>Turns on the debug trace of an event, action or field (see FieldCenter.EnableDebug).</summary>
   [AttributeUsage(AttributeTargets.Field)]
   public class DebugAttribute : Attribute
   {
      public DebugAttribute(int mode = 1) { Mode = mode; }
      public int Mode { get; }
   }
}
