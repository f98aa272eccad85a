using System;
using System.Collections.Generic;

namespace Utility.DataSystem
{
   /// <summary>
   /// String-key access to a context, looked up in FieldCenter; an unknown key is logged and does
   /// nothing (GetValue gives null). The Enum-receiver forms use the member name as key.
   /// </summary>
   public static class DataFieldContextEX
   {
      public static DataValue GetValue(this IDataFieldContext context, string key, bool refreshValue = false, IList<DataValue> appendParameters = null)
      {
         var setting = FieldCenter.GetFieldSetting(key);
         if (setting == null)
         {
            UnityEngine.Debug.LogWarning($"Unknown field: {key}");
            return default;
         }
         return context.GetValue(new FieldQuery(setting, appendParameters), refreshValue);
      }

      public static void InvokeEvent(this IDataFieldContext context, string eventKey)
      {
         var setting = FieldCenter.GetEventSetting(eventKey);
         if (setting == null)
         {
            UnityEngine.Debug.LogWarning($"Unknown event: {eventKey}");
            return;
         }
         setting.InvokeEvent(context);
      }

      public static void PerformAction(this IDataFieldContext context, string actionKey, IList<DataValue> parameters)
      {
         var setting = FieldCenter.GetActionSetting(actionKey);
         if (setting == null)
         {
            UnityEngine.Debug.LogWarning($"Unknown action: {actionKey}");
            return;
         }
         setting.PerformAction(context, parameters);
      }

      /// <summary>The field's Base|Ex value, as the typed GetValue of the game reads by default.</summary>
      public static DataValue GetValue(this Enum fieldKey, IDataFieldContext context)
      {
         return context.GetValue(FieldComponentsEX.GetKey(FieldComponents.Base | FieldComponents.Ex, fieldKey.ToString()));
      }

      public static void InvokeEvent(this Enum eventKey, IDataFieldContext context)
      {
         context.InvokeEvent(eventKey.ToString());
      }

      public static string GetBaseKey(this Enum fieldKey)
      {
         return FieldComponentsEX.GetKey(FieldComponents.Base, fieldKey.ToString());
      }
   }
}
