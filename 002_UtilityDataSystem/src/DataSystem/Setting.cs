using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Utility.DataSystem
{
   /// <summary>
   /// Runtime view of a setting object. The object creates it once (GetSetting), sets
   /// SettingObject and then calls Init.
   /// </summary>
   public abstract class Setting
   {
      public abstract string SettingName { get; }
      internal abstract void SetSettingObject(object settingObject);

      /// <summary>setting, first made from settingObject (and Init) when it is still null.</summary>
      internal static TSetting Of<TSetting>(ref TSetting setting, object settingObject) where TSetting : Setting, new()
      {
         if (setting == null)
         {
            setting = new TSetting();
            setting.SetSettingObject(settingObject);
         }
         return setting;
      }
   }

   public abstract class Setting<TObj> : Setting, IFieldSource where TObj : class
   {
      public TObj SettingObject { get; private set; }

      /// <summary>The asset name for a ScriptableObject setting, else the object's type name.</summary>
      public override string SettingName => SettingObject is UnityEngine.Object o ? o.name : typeof(TObj).Name;

      internal override void SetSettingObject(object settingObject)
      {
         SettingObject = (TObj)settingObject;
         Init();
      }

      /// <summary>Runs once, right after SettingObject is set.</summary>
      protected virtual void Init() { }

      /// <summary>The base answers nothing.</summary>
      protected virtual DataValue GetData(IDataFieldContext context, FieldQuery fieldQuery, out bool isInterested)
      {
         isInterested = false;
         return default;
      }

      string IFieldSource.Name => SettingName;
      DataValue IFieldSource.GetData(IDataFieldContext context, FieldQuery fieldQuery, out bool isInterested)
      {
         return GetData(context, fieldQuery, out isInterested);
      }
   }

   /// <summary>What SettingObject and SettingScriptableObject share, for TakeSettings.</summary>
   public interface ISettingObject<out TSetting> where TSetting : Setting
   {
      bool IsValid { get; }
      void OnCreate();
      TSetting GetSetting(bool isValid);
   }

   public interface ISettingObjectShowname
   {
      string Showname { get; }
   }

   /// <summary>
   /// Plain serialized setting data (list elements inside assets, or made in code).
   /// </summary>
   [Serializable]
   public class SettingObject<TSetting> : ISettingObject<TSetting> where TSetting : Setting, new()
   {
      [NonSerialized] private TSetting setting;

      public virtual bool IsValid => true;
      /// <summary>Sets defaults on a newly created object (not on a loaded one).</summary>
      public virtual void OnCreate() { }

      public TSetting GetSetting() => GetSetting(false);
      /// <summary>The setting, created on first call; null when isValid is asked and IsValid is false.</summary>
      public TSetting GetSetting(bool isValid) => isValid && !IsValid ? null : Setting.Of(ref setting, this);
   }

   /// <summary>A setting asset. SettingCenter finds every one under Resources, by asset name.</summary>
   public abstract class SettingScriptableObject : ScriptableObject
   {
      public virtual bool IsValid => true;
      public virtual void OnCreate() { }
      internal abstract Type SettingType { get; }
      internal abstract Setting GetSettingUntyped();
   }

   public class SettingScriptableObject<TSetting> : SettingScriptableObject, ISettingObject<TSetting> where TSetting : Setting, new()
   {
      [NonSerialized] private TSetting setting;

      internal override Type SettingType => typeof(TSetting);
      internal override Setting GetSettingUntyped() => GetSetting(false);

      public TSetting GetSetting() => GetSetting(false);
      public TSetting GetSetting(bool isValid) => isValid && !IsValid ? null : Setting.Of(ref setting, this);
   }

   public static class SettingObjectUtility
   {
      /// <summary>
      /// The settings of a list of setting objects, in order.
      /// isValid: an item whose IsValid is false gives null.
      /// fromWhiteList: an asset item that SettingCenter does not know (not among the loaded setting
      /// assets) gives null.
      /// createInstanceWhenItemSettingNull: a null item is replaced by a new object of the list's
      /// element type (OnCreate runs on it); otherwise it gives null.
      /// ignoreNullItem: null results are dropped; otherwise they keep their place.
      /// </summary>
      public static IEnumerable<TSetting> TakeSettings<TSetting>(this IEnumerable<ISettingObject<TSetting>> objs,
         bool isValid = true, bool fromWhiteList = true,
         bool ignoreNullItem = true, bool createInstanceWhenItemSettingNull = true) where TSetting : Setting
      {
         var result = new List<TSetting>();
         if (objs == null) return result;
         foreach (var item in objs)
         {
            var obj = item ?? (createInstanceWhenItemSettingNull ? CreateItem<TSetting>(objs) : null);
            TSetting setting = null;
            if (obj != null && (!isValid || obj.IsValid)
               && !(fromWhiteList && obj is SettingScriptableObject asset && !SettingCenter.Contains(asset)))
            {
               setting = obj.GetSetting(false);
            }
            if (setting != null || !ignoreNullItem) result.Add(setting);
         }
         return result;
      }

      private static ISettingObject<TSetting> CreateItem<TSetting>(IEnumerable list) where TSetting : Setting
      {
         var type = list.GetType().GetInterfaces().Append(list.GetType())
            .Where(t => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(IEnumerable<>))
            .Select(t => t.GetGenericArguments()[0]).FirstOrDefault();
         if (type == null || type.IsAbstract || type.IsInterface) return null;
         var obj = (typeof(ScriptableObject).IsAssignableFrom(type) ? ScriptableObject.CreateInstance(type) : Activator.CreateInstance(type))
            as ISettingObject<TSetting>;
         obj?.OnCreate();
         return obj;
      }
   }
}
