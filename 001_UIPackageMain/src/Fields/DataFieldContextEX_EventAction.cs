/*
 * Extension methods let callers raise events and perform actions on any IDataFieldContext using
 * the typed enums instead of raw strings. Each overload converts the enum value to its name with
 * ToString and forwards that name to the context's string-based InvokeEvent or PerformAction. The
 * enum member names therefore act as the event and action keys that settings and context overrides
 * match against. An example is Equipment.FieldContext, which switches on keys such as
 * "Equipment_GainUseTimes". Renaming an enum member changes the key it sends.
 */
using Exceptionx;
using InputSystem;
using MapSystem;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using Unity.VisualScripting;
using UnityEngine;
using Utility;
using Utility.DataSystem;

namespace Fields
{
    public static class DataFieldContextEX_EventAction
    {
        /// <summary>
        /// Events_Game.Game_OnUnlockAchievement is sent as the string "Game_OnUnlockAchievement".
        /// </summary>
        public static void InvokeEvent(this IDataFieldContext context, Events_Game fieldEvent)
        {
            context.InvokeEvent(fieldEvent.ToString());
        }
        public static void InvokeEvent(this IDataFieldContext context, Events_Equipment fieldEvent)
        {
            context.InvokeEvent(fieldEvent.ToString());
        }
        public static void InvokeEvent(this IDataFieldContext context, Events_Monster fieldEvent)
        {
            context.InvokeEvent(fieldEvent.ToString());
        }
        public static void InvokeEvent(this IDataFieldContext context, Events_Status fieldEvent)
        {
            context.InvokeEvent(fieldEvent.ToString());
        }
        public static void InvokeEvent(this IDataFieldContext context, Events_SystemPlugin fieldEvent)
        {
            context.InvokeEvent(fieldEvent.ToString());
        }
        public static void InvokeEvent(this IDataFieldContext context, Events_Turret fieldEvent)
        {
            context.InvokeEvent(fieldEvent.ToString());
        }
        public static void InvokeEvent(this IDataFieldContext context, Events_UI fieldEvent)
        {
            context.InvokeEvent(fieldEvent.ToString());
        }
        public static void InvokeEvent(this IDataFieldContext context, Events_BattlePreparation fieldEvent)
        {
            context.InvokeEvent(fieldEvent.ToString());
        }

        /// <summary>
        /// The parameters are passed through unchanged. Handlers such as the equipment actions read
        /// their amount from index 0.
        /// </summary>
        public static void PerformAction(this IDataFieldContext context, Actions_Game action, IList<DataValue> parameters)
        {
            context.PerformAction(action.ToString(), parameters: parameters);
        }
        public static void PerformAction(this IDataFieldContext context, Actions_Equipment action, IList<DataValue> parameters)
        {
            context.PerformAction(action.ToString(), parameters: parameters);
        }
        public static void PerformAction(this IDataFieldContext context, Actions_Monster action, IList<DataValue> parameters)
        {
            context.PerformAction(action.ToString(), parameters: parameters);
        }
        public static void PerformAction(this IDataFieldContext context, Actions_Turret action, IList<DataValue> parameters)
        {
            context.PerformAction(action.ToString(), parameters: parameters);
        }
        public static void PerformAction(this IDataFieldContext context, Actions_UI action, IList<DataValue> parameters)
        {
            context.PerformAction(action.ToString(), parameters: parameters);
        }
    }
}
