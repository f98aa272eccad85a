/*
 * Extension methods turn the typed field enums into string keys for the data field system. They
 * also read values through those keys. Every key is built by FieldComponentsEX.GetKey from a
 * component selection and the enum member's name. GetValue resolves that key on a context without
 * extra parameters, optionally forcing a refresh past any cache. GetKey returns the key itself,
 * and GetBaseKey fixes the component to Base only. Both defaults combine Base and Ex, so plain
 * reads and keys cover the combined value. Writers such as Equipment use the base-only key when
 * they store into a DataStorage. Because the enum name is the key, renaming a member changes which
 * field is addressed.
 */
using Utility;
using Utility.DataSystem;

namespace Fields
{
    public static class DataFieldContextEX_Field
    {
        /// <summary>
        /// By default the key covers both the Base and Ex components. Pass a single component to
        /// read just that part. Setting refreshValue to true asks the context to skip a cached
        /// result.
        /// </summary>
        public static DataValue GetValue(this IDataFieldContext context, F_Game resultKey, FieldComponents componentType = FieldComponents.Base | FieldComponents.Ex, bool refreshValue = false)
        {
            return context.GetValue(FieldComponentsEX.GetKey(componentType, resultKey.ToString()), refreshValue, appendParameters: null);
        }
        public static DataValue GetValue(this IDataFieldContext context, F_Monster resultKey, FieldComponents componentType = FieldComponents.Base | FieldComponents.Ex, bool refreshValue = false)
        {
            return context.GetValue(FieldComponentsEX.GetKey(componentType, resultKey.ToString()), refreshValue, appendParameters: null);
        }
        public static DataValue GetValue(this IDataFieldContext context, F_Equipment resultKey, FieldComponents componentType = FieldComponents.Base | FieldComponents.Ex, bool refreshValue = false)
        {
            return context.GetValue(FieldComponentsEX.GetKey(componentType, resultKey.ToString()), refreshValue, appendParameters: null);
        }
        public static DataValue GetValue(this IDataFieldContext context, F_Status resultKey, FieldComponents componentType = FieldComponents.Base | FieldComponents.Ex, bool refreshValue = false)
        {
            return context.GetValue(FieldComponentsEX.GetKey(componentType, resultKey.ToString()), refreshValue, appendParameters: null);
        }
        public static DataValue GetValue(this IDataFieldContext context, F_SystemPlugin resultKey, FieldComponents componentType = FieldComponents.Base | FieldComponents.Ex, bool refreshValue = false)
        {
            return context.GetValue(FieldComponentsEX.GetKey(componentType, resultKey.ToString()), refreshValue, appendParameters: null);
        }
        public static DataValue GetValue(this IDataFieldContext context, F_Turret resultKey, FieldComponents componentType = FieldComponents.Base | FieldComponents.Ex, bool refreshValue = false)
        {
            return context.GetValue(FieldComponentsEX.GetKey(componentType, resultKey.ToString()), refreshValue, appendParameters: null);
        }
        public static DataValue GetValue(this IDataFieldContext context, F_UI resultKey, FieldComponents componentType = FieldComponents.Base | FieldComponents.Ex, bool refreshValue = false)
        {
            return context.GetValue(FieldComponentsEX.GetKey(componentType, resultKey.ToString()), refreshValue, appendParameters: null);
        }
        public static DataValue GetValue(this IDataFieldContext context, F_BattlePreparation resultKey, FieldComponents componentType = FieldComponents.Base | FieldComponents.Ex, bool refreshValue = false)
        {
            return context.GetValue(FieldComponentsEX.GetKey(componentType, resultKey.ToString()), refreshValue, appendParameters: null);
        }

        /// <summary>
        /// Equipment.OnEquip calls this with FieldComponents.Base, which yields the same key as
        /// GetBaseKey.
        /// </summary>
        public static string GetKey(this F_Game resultKey, FieldComponents componentType = FieldComponents.Base | FieldComponents.Ex)
        {
            return FieldComponentsEX.GetKey(componentType, resultKey.ToString());
        }
        public static string GetKey(this F_Equipment resultKey, FieldComponents componentType = FieldComponents.Base | FieldComponents.Ex)
        {
            return FieldComponentsEX.GetKey(componentType, resultKey.ToString());
        }
        public static string GetKey(this F_Monster resultKey, FieldComponents componentType = FieldComponents.Base | FieldComponents.Ex)
        {
            return FieldComponentsEX.GetKey(componentType, resultKey.ToString());
        }
        public static string GetKey(this F_Status resultKey, FieldComponents componentType = FieldComponents.Base | FieldComponents.Ex)
        {
            return FieldComponentsEX.GetKey(componentType, resultKey.ToString());
        }
        public static string GetKey(this F_SystemPlugin resultKey, FieldComponents componentType = FieldComponents.Base | FieldComponents.Ex)
        {
            return FieldComponentsEX.GetKey(componentType, resultKey.ToString());
        }
        public static string GetKey(this F_Turret resultKey, FieldComponents componentType = FieldComponents.Base | FieldComponents.Ex)
        {
            return FieldComponentsEX.GetKey(componentType, resultKey.ToString());
        }
        public static string GetKey(this F_UI resultKey, FieldComponents componentType = FieldComponents.Base | FieldComponents.Ex)
        {
            return FieldComponentsEX.GetKey(componentType, resultKey.ToString());
        }

        /// <summary>
        /// Base-only keys are the ones Equipment writes into its DataStorage for life time, use
        /// times and counters.
        /// </summary>
        public static string GetBaseKey(this F_Game resultKey)
        {
            return resultKey.GetKey(FieldComponents.Base);
        }
        public static string GetBaseKey(this F_Equipment resultKey)
        {
            return resultKey.GetKey(FieldComponents.Base);
        }
        public static string GetBaseKey(this F_Monster resultKey)
        {
            return resultKey.GetKey(FieldComponents.Base);
        }
        public static string GetBaseKey(this F_Status resultKey)
        {
            return resultKey.GetKey(FieldComponents.Base);
        }
        public static string GetBaseKey(this F_SystemPlugin resultKey)
        {
            return resultKey.GetKey(FieldComponents.Base);
        }
        public static string GetBaseKey(this F_Turret resultKey)
        {
            return resultKey.GetKey(FieldComponents.Base);
        }
        public static string GetBaseKey(this F_UI resultKey)
        {
            return resultKey.GetKey(FieldComponents.Base);
        }
    }
}
