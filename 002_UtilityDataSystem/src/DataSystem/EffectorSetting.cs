using System;
using System.Collections.Generic;
using System.Linq;
using org.mariuszgromada.math.mxparser;

namespace Utility.DataSystem
{
   /// <summary>
   /// Serialized rule: when eventName fires, the variables (field keys) are read into the mXparser
   /// arguments a, b, c, d, f, … ('e' is skipped), and if every condition is above 0 the actions
   /// run with their parameters. EventActionSetting (002) runs it.
   /// </summary>
   [Serializable]
   public class EventActionSettingObject : SettingObject<EventActionSetting>
   {
      /// <summary>A parameter: an mXparser expression over the bound arguments, or a literal string.</summary>
      [Serializable]
      public class Param
      {
         public bool isExpression;
         public string str;
      }

      /// <summary>The parameters given to the variable at the same index.</summary>
      [Serializable]
      public class VariableParam
      {
         public Param[] parameters;
      }

      [Serializable]
      public class ActionEntry
      {
         public string actionName;
         public Param[] parameters;
      }

      public string eventName;
      public List<string> variables = new();
      public List<VariableParam> variableParams = new();
      public List<string> conditions = new();
      public List<ActionEntry> actions = new();

      /// <summary>Valid when the event and every action are known.</summary>
      public override bool IsValid => FieldCenter.ContainsEvent(eventName)
         && actions.All(a => a != null && FieldCenter.ContainsAction(a.actionName));
   }

   /// <summary>
   /// Serialized rule that contributes to one field: fieldName and component name the target, the
   /// variables and conditions work as in EventActionSettingObject, and value (an expression, or a
   /// literal string) is the contribution when every condition passes.
   /// </summary>
   [Serializable]
   public class EffectorSettingObject : SettingObject<EffectorSetting>
   {
      public string fieldName;
      /// <summary>None: part of the field itself, read whatever components are asked.</summary>
      public FieldComponents component;
      public List<string> variables = new();
      public List<EventActionSettingObject.VariableParam> variableParams = new();
      public List<string> conditions = new();
      public EventActionSettingObject.Param value = new();

      /// <summary>Valid when the field is known and there is a value.</summary>
      public override bool IsValid => FieldCenter.ContainsField(fieldName) && !string.IsNullOrEmpty(value?.str);
   }

   /// <summary>
   /// A field source answering the query of its field and component, in the context it belongs to,
   /// when its conditions pass. Variables are read with that context's cached values.
   /// </summary>
   public class EffectorSetting : Setting<EffectorSettingObject>
   {
      private class Variable
      {
         public Argument argument;
         public string key;
         public object[] parameters;
      }

      private readonly List<Variable> variables = new();
      private readonly List<Expression> conditions = new();
      private object value;

      protected override void Init()
      {
         var arguments = new List<Argument>();
         var letter = 'a';
         for (var i = 0; i < SettingObject.variables.Count; i++)
         {
            var key = SettingObject.variables[i];
            if (FieldCenter.ContainsField(key))
            {
               // Parameters may use the letters of earlier variables only.
               var parameters = SettingObject.variableParams?.TryGet(i)?.parameters?
                  .Select(p => Compile(p, arguments)).ToArray();
               var argument = new Argument(letter.ToString(), 0);
               arguments.Add(argument);
               variables.Add(new Variable { argument = argument, key = key, parameters = parameters });
            }
            letter++;
            if (letter == 'e') letter++;
         }
         conditions.AddRange(SettingObject.conditions.Where(c => !string.IsNullOrEmpty(c))
            .Select(c => new Expression(c, arguments.ToArray())));
         value = Compile(SettingObject.value, arguments);
      }

      private static object Compile(EventActionSettingObject.Param param, List<Argument> arguments)
      {
         if (param == null) return null;
         return param.isExpression ? new Expression(param.str, arguments.ToArray()) : (object)param.str;
      }

      private static DataValue Evaluate(object compiled)
      {
         switch (compiled)
         {
            case Expression expression: return new DataValue(expression.calculate());
            case string str: return new DataValue(str);
            default: return default;
         }
      }

      protected override DataValue GetData(IDataFieldContext context, FieldQuery fieldQuery, out bool isInterested)
      {
         isInterested = false;
         if (fieldQuery.Setting.ResultKey != SettingObject.fieldName || fieldQuery.Setting.ComponentType != SettingObject.component)
         {
            return default;
         }
         var debug = FieldCenter.GetDebugMsg(fieldQuery);
         foreach (var variable in variables)
         {
            var parameters = variable.parameters?.Select(Evaluate).ToArray();
            var v = context.GetValue(variable.key, false, parameters);
            // Other kinds leave the argument as it was.
            if (v.IsNumber || v.IsBool || v.IsEnum) variable.argument.setArgumentValue((double)v.AsNumber());
            debug?.EffectorVariable(variable.key, v);
         }
         for (var i = 0; i < conditions.Count; i++)
         {
            var passed = conditions[i].calculate() > 0;
            debug?.EffectorCondition(i, passed);
            if (!passed) return default;
         }
         isInterested = true;
         return Evaluate(value);
      }
   }
}
