/*
 * Holds the authored data for a system plugin: rarity, the difficulty window it may appear in, two
 * timed effect slots, unlock options and a per-level weight table. SystemPluginSetting.Init sorts
 * the weight table by level number and turns the effector and event-action lists into read-only
 * runtime collections. GetWeight then walks the sorted table to find the weight for a given level.
 * The remaining properties forward the asset's fields unchanged, except that AllowedMaxDifficulty
 * converts the serializable NullableInt to int? with a cast.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using Utility;
using Utility.DataSystem;
using Utility.Serializable;

namespace DataSystem
{
    /// ############################################################
    /// <summary>
    /// 系统外挂配置；
    /// ############################################################
    /// </summary>
    public class SystemPluginSettingObject
        :
        SettingScriptableObject<SystemPluginSetting>
    {
        public SystemPluginSetting.Rarities rarity;

        public int requiredMinDifficulty = 0;
        /// <summary>
        /// Uses the serializable NullableInt wrapper because Unity does not serialize int? fields;
        /// AllowedMaxDifficulty exposes it as int? through an explicit cast.
        /// </summary>
        public NullableInt allowedMaxDifficulty = null;

        /// <summary>
        /// There are two independent effect slots, _1 and _2, each with its own time type, delay,
        /// duration and level-number range; nothing here ties the second slot to the first.
        /// </summary>
        public SystemPluginSetting.EffectTimeTypes effectTimeType_1;

        public int effectDelay_1 = 0;
        public int effectDuration_1;

        public Vector2Int effectLevelNumberRange_1 = new Vector2Int(0, 0);

        public SystemPluginSetting.EffectTimeTypes effectTimeType_2;

        public int effectDelay_2 = 0;
        public int effectDuration_2;

        public Vector2Int effectLevelNumberRange_2 = new Vector2Int(0, 0);




        /// <summary>
        /// Exposed as UnlockWeight and separate from the per-level weightList that GetWeight reads.
        /// </summary>
        public float unlockWeight = 1.0f;

        /// <summary>
        /// Serializable so that Unity can store the pairs inside weightList.
        /// </summary>
        [System.Serializable]
        public struct LevelNumberWeightPair
        {
            public int levelNumber;
            public float weight;
        }
        /// <summary>
        /// May be authored in any order. Init sorts it in place by levelNumber, which changes the
        /// asset's own list, and GetWeight depends on that order.
        /// </summary>
        public List<LevelNumberWeightPair> weightList = new List<LevelNumberWeightPair>();








        /// <summary>
        /// Same rule as the other settings: false at the first invalid effector or event action,
        /// and true when both lists are empty.
        /// </summary>
        public override bool IsValid
        {
            get
            {
                foreach (var s in this.effectors)
                {
                    if (s.IsValid == false)
                        return false;
                }
                foreach (var s in this.eventActions)
                {
                    if (s.IsValid == false)
                        return false;
                }
                return true;
            }
        }


        //生效时，联合的效果器；
        public List<EffectorSettingObject> effectors = new List<EffectorSettingObject>();
        public List<EventActionSettingObject> eventActions = new List<EventActionSettingObject>();

        public bool startLocked;
        public bool inIllustration_VisibleWhenUnlock;

        public bool enableCache = true;
    }
    /// ############################################################
    /// <summary>
    /// 系统外挂配置；
    /// ############################################################
    /// </summary>
    public class SystemPluginSetting
        :
        Setting<SystemPluginSettingObject>
    {
        public enum Rarities
        {
            Common,
            Rare,
        }
        public enum EffectTimeTypes
        {
            /// <summary>
            /// 生效为瞬时效果；
            /// 通过此方式，则无视所有的时间选项，而设定为 0s 效果；
            /// 在战局开局时触发对应的效果器；
            /// ------------------------------------------------------------
            /// 瞬时效果会和 CountDown 效果连用，
            /// 当 CountDown 效果的非瞬时时间段结束时，
            /// 瞬时时间会再次触发；
            /// ------------------------------------------------------------
            /// </summary>
            Instant,
            /// <summary>
            /// 会持续数秒的时间；
            /// ------------------------------------------------------------
            /// 并且，此模块的冷却时间也会受所附着的关卡装置的影响：
            /// 安置一次关卡装置后：
            /// 它所附着的“系统插件模块”的持续时间会增加 固定秒数，
            /// 具体秒数由装置的等级决定，
            /// 这个秒数可以使用小数；
            /// 效果结束后，圆圈外观会闪一下；
            /// 激活后，所对应的效果会在战局开始时生效，
            /// 并在战局结束时统一解除；
            /// ------------------------------------------------------------
            /// 当与 Instant 一起结合时，
            /// 瞬时效果最开始触发一次，
            /// 并且当 CountDown 结束时，瞬时效果会再次触发；
            /// ------------------------------------------------------------
            /// </summary>
            CountDown,
            /// <summary>
            /// 一个范围内的关卡；
            /// 在关卡开始时进行检测；
            /// ------------------------------------------------------------
            /// 将影响关卡等级已经在战局中的地图体现：
            /// 访问到这个关卡时，会展示它的效果；
            /// 并且进入关卡后，一整局游戏进行中，
            /// 都会持续生效；
            /// 即使使用传送回卷轴离开，在进入下一个关卡之前一段的情况下，
            /// 此时同样也会继续生效；
            /// ------------------------------------------------------------
            /// 激活后，所对应的效果会在战局开始时生效，
            /// 并在所有游戏结束时统一解除；
            /// ------------------------------------------------------------
            /// </summary>
            LevelRange,
            /// <summary>
            /// 会持续整场关卡的效果；
            /// ------------------------------------------------------------
            /// 激活后，所对应的效果会在战局开始时生效，
            /// 并在战局结束时统一解除；
            /// ------------------------------------------------------------
            /// </summary>
            Infinite,
            /// <summary>
            /// Not a setting: the time-type page the plugin views show once the effect is over.
            /// </summary>
            Invalid,
        }


        /// ############################################################
        protected override void Init()
        {
            //将权重列表按关卡编号排序；
            this.SettingObject.weightList.Sort((a, b) => a.levelNumber.CompareTo(b.levelNumber));

            // Runs after the sort above. List.Sort is not stable, so pairs with the same
            // levelNumber may end up in any order, and GetWeight then uses whichever of them comes
            // last.
            Effectors =
                this.SettingObject.
                effectors.
                TakeSettings().
                ToReadOnly();
            EventActions =
                this.SettingObject.
                eventActions.
                TakeSettings().
                ToReadOnly();
        }

        public SystemPluginSetting.Rarities Rarity => this.SettingObject.rarity;

        //循环随机最低难度等级限制；
        public int RequiredMinDifficulty => this.SettingObject.requiredMinDifficulty;
        //循环随机最高难度限制；
        public int? AllowedMaxDifficulty => (int?)this.SettingObject.allowedMaxDifficulty;


        public ReadOnlyCollection<EffectorSetting> Effectors { get; private set; }
        public ReadOnlyCollection<EventActionSetting> EventActions { get; private set; }








        /// <summary>
        /// The slot properties forward the asset fields unchanged; delay, duration and range are
        /// not checked here.
        /// </summary>
        public SystemPluginSetting.EffectTimeTypes EffectTimeType_1 => this.SettingObject.effectTimeType_1;

        public int EffectDelay_1 => this.SettingObject.effectDelay_1;
        public int EffectDuration_1 => this.SettingObject.effectDuration_1;

        public Vector2Int EffectLevelNumberRange_1 => this.SettingObject.effectLevelNumberRange_1;



        public SystemPluginSetting.EffectTimeTypes EffectTimeType_2 => this.SettingObject.effectTimeType_2;

        public int EffectDelay_2 => this.SettingObject.effectDelay_2;
        public int EffectDuration_2 => this.SettingObject.effectDuration_2;

        public Vector2Int EffectLevelNumberRange_2 => this.SettingObject.effectLevelNumberRange_2;












        public bool StartLocked => this.SettingObject.startLocked;


        /// <summary>
        /// A single flat weight, unlike GetWeight, which varies with the level number.
        /// </summary>
        public float UnlockWeight => this.SettingObject.unlockWeight;
        public bool InIllustrationVisibleWhenUnlock => this.SettingObject.inIllustration_VisibleWhenUnlock;

        public bool EnableCache => this.SettingObject.enableCache;

        /// ############################################################
        public float GetWeight(int levelNumber)
        {
            //默认权重为1；
            float result = 1.0f;

            // Example with the sorted pairs (1, 0.5), (5, 2), (10, 0). Level 0 stops at the first
            // pair and returns the default 1. Level 7 passes 1 and 5 and returns 2. Level 10
            // passes all three and returns 0, because a threshold equal to the level counts as
            // reached. An empty list returns 1.
            foreach (var pair in SettingObject.weightList)
            {
                //如果比当前权重的门槛还小，就终止循环；
                if (levelNumber < pair.levelNumber) break;
                //否则，将权重调整到当前权重；
                result = pair.weight;
            }

            return result;
        }
        /// ############################################################
    }
}
