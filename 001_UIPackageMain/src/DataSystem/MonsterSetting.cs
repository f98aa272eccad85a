/*
 * Defines a monster type's authored stats and exposes them at runtime. MonsterSettingObject stores
 * the values as a Unity asset and mirrors its decimal max HP through a string field, because
 * Unity's serializer does not store decimal. MonsterSetting wraps the asset and turns its effector
 * and event-action lists into read-only runtime collections in Init. GetData answers data-field
 * queries for combat stats by key and hands every other query to the base class. Display options
 * such as graphic name, HP bar type and visibility flags are plain pass-through properties.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using UnityEngine;
using Utility;
using Utility.DataSystem;

namespace DataSystem
{
    /// ############################################################
    /// <summary>
    /// 敌人配置；
    /// </summary>
    public class MonsterSettingObject
        :
        SettingScriptableObject<MonsterSetting>,
        ISerializationCallbackReceiver
    {
        public string graphicName;

        /// <summary>
        /// String copy of hp_max that Unity actually serializes; it is written in OnBeforeSerialize
        /// and parsed back in OnAfterDeserialize.
        /// </summary>
        [SerializeField] private string str_hp_max;
        /// <summary>
        /// Unity does not store this field itself; the initializer value 100 is what remains when
        /// the string is missing or unparsable.
        /// </summary>
        public decimal hp_max = 100;

        public float speed = 1;
        public float damageAbsorption = 1;
        public float acidAbsorption = 1;
        public float acidDamageAbsorption = 1;
        public int damage = 1;

        public MonsterSetting.MonsterBodySizes monsterBodySize;
        public float pathAltitude = 0f;

        public MonsterSetting.MonsterHPBarTypes monsterHpBarType;
        public float height = 0.5f;
        public int hpBarTotalCount = 5;

        /// <summary>
        /// The two flags are independent and GetData reports them separately; nothing here stops
        /// both from being true, or both false.
        /// </summary>
        public bool isGroundUnit = true;
        public bool isAerialUnit = false;

        public TerrainSystem.TerrainObject.PathfinderTypes pathfinderType;

        public bool headHPBar_visible = true;
        public bool monsterGComponent_Visible = true;
        public bool inIllustration_Visible = true;


        /// <summary>
        /// Valid only when every nested effector and event-action object is valid. Empty lists
        /// count as valid, because Any returns false on an empty sequence.
        /// </summary>
        public override bool IsValid
        {
            get
            {
                if (effectorSettings.Any(s => !s.IsValid)) return false;
                if (eventActionSettings.Any(s => !s.IsValid)) return false;

                return true;
            }
        }


        public List<EffectorSettingObject> effectorSettings = new List<EffectorSettingObject>();
        public List<EventActionSettingObject> eventActionSettings = new List<EventActionSettingObject>();


        void ISerializationCallbackReceiver.OnBeforeSerialize()
        {
            // Formatted with the invariant culture, and read back with the same culture in
            // OnAfterDeserialize.
            this.str_hp_max = this.hp_max.ToString(CultureInfo.InvariantCulture);
        }

        void ISerializationCallbackReceiver.OnAfterDeserialize()
        {
            // An empty or unparsable string keeps the current hp_max, so an asset saved before
            // this field existed loads with the default max HP.
            this.hp_max = decimal.TryParse(this.str_hp_max, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal num) ? num : this.hp_max;
        }
    }

    /// ############################################################
    /// <summary>
    /// 敌人配置；
    /// </summary>
    public class MonsterSetting
        :
        Setting<MonsterSettingObject>
    {
        /// ############################################################
        /// <summary>
        /// 体型大小列表；
        /// ############################################################
        /// </summary>
        public enum MonsterBodySizes
        {
            S, M, L, XL, XXL
        }
        public enum MonsterHPBarTypes
        {
            None,
            Normal,
            Slime,

            Zealot,
            DEF,

            Hands8,

            Hero,
            Higher,

            Sphere,
        }

        /// ############################################################
        protected override void Init()
        {
            // Effectors and EventActions stay null until Init runs.
            Effectors =
                this.SettingObject.
                effectorSettings.
                TakeSettings().
                ToReadOnly();
            EventActions =
                this.SettingObject.
                eventActionSettings.
                TakeSettings().
                ToReadOnly();
        }

        /// <summary>
        /// GraphicName, Height and the other display properties are not reachable through GetData;
        /// callers read them directly.
        /// </summary>
        public string GraphicName => SettingObject.graphicName;
        public float Height => SettingObject.height;
        public float PathAltitude => SettingObject.pathAltitude;
        public MonsterBodySizes MonsterBodySize => SettingObject.monsterBodySize;
        public MonsterHPBarTypes MonsterHpBarType => SettingObject.monsterHpBarType;
        public TerrainSystem.TerrainObject.PathfinderTypes PathfinderType => SettingObject.pathfinderType;
        public bool HeadHPBar_visible => SettingObject.headHPBar_visible;
        public bool MonsterGComponent_Visible => SettingObject.monsterGComponent_Visible;

        public bool InIllustration_Visible => SettingObject.inIllustration_Visible;

        public ReadOnlyCollection<EffectorSetting> Effectors { get; private set; }
        public ReadOnlyCollection<EventActionSetting> EventActions { get; private set; }

        /// <summary>
        /// Only Setting_Value queries are matched here, and only by exact ResultKey string. Each
        /// returned number or bool becomes a DataValue through an implicit conversion. isInterested
        /// is set to true first, but for an unmatched key the base call overwrites it through its
        /// own out parameter.
        /// </summary>
        protected override DataValue GetData(IDataFieldContext context, FieldQuery fieldQuery, out bool isInterested)
        {
            isInterested = true;

            if (fieldQuery.Setting.ComponentType == FieldComponents.Setting_Value)
            {
                switch (fieldQuery.Setting.ResultKey)
                {
                    case "Monster_MaxHP":
                        // Returns the decimal restored in OnAfterDeserialize, not the string copy.
                        return SettingObject.hp_max;

                    case "Monster_Speed":
                        return SettingObject.speed;

                    case "Monster_DamageAbsorption":
                        return SettingObject.damageAbsorption;

                    case "Monster_AcidAbsorption":
                        return SettingObject.acidAbsorption;

                    case "Monster_AcidDamageAbsorption":
                        return SettingObject.acidDamageAbsorption;

                    case "Monster_Damage":
                        return SettingObject.damage;

                    case "Monster_IsGroundUnit":
                        return SettingObject.isGroundUnit;
                    case "Monster_IsAerialUnit":
                        return SettingObject.isAerialUnit;



                    case "Monster_HPBarTotalCount":
                        return SettingObject.hpBarTotalCount;
                    

                    // An unknown key breaks out of the switch and falls through to the base
                    // lookup; no default value is returned here.
                    default:
                        break;
                }
            }

            return base.GetData(context, fieldQuery, out isInterested);
        }
    }
}
