/*
 * Describes a status effect held by a monster, a turret or the game, and how a repeated
 * application merges with one already present. StatusSettingObject holds the authored data.
 * StatusSetting.Init parses the semicolon-separated tag string into a read-only set and turns the
 * effector and event-action lists into read-only runtime collections. The merge modes, status type
 * and cache flag are forwarded unchanged, and validity depends only on the nested effector and
 * event-action objects.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Utility;
using Utility.DataSystem;
using Utility.DataStructure;

namespace DataSystem
{
    /// ############################################################
    /// <summary>
    /// 状态配置；
    /// 状态仅由 生物的状态栏 和 设施的状态栏 使用；
    /// 而整体系统的状态，被统一定义为 游戏配置状态；
    /// ############################################################
    /// </summary>
    public class StatusSettingObject
        :
        SettingScriptableObject<StatusSetting>
    {
        /// ############################################################
        /// <summary>
        /// 状态类型
        /// ############################################################
        /// </summary>
        public StatusSetting.StatusTypes statusType;

        /// ############################################################
        public string tags = "";
        /// <summary>
        /// The merge flag and the three merge modes are only stored and exposed here; the code that
        /// reads them decides how they combine.
        /// </summary>
        public bool CanMerge;
        public StatusSetting.ValueMergeTypes valueMergeType;
        public StatusSetting.DurationMergeTypes durationMergeType;
        public StatusSetting.SourceMergeTypes sourceMergeType;


        /// <summary>
        /// Returns false at the first invalid effector, then checks the event actions in the same
        /// way; with both lists empty the status is valid.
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


        //效果器配置；
        public List<EffectorSettingObject> effectors = new List<EffectorSettingObject>();

        //状态自身附带的事件动作配置；
        public List<EventActionSettingObject> eventActions = new List<EventActionSettingObject>();

        //是否缓存；
        public bool enableCache = true;
    }
    /// ############################################################
    /// <summary>
    /// 状态配置；
    /// ############################################################
    /// </summary>
    public class StatusSetting
        :
        Setting<StatusSettingObject>
    {
        /// ############################################################
        protected override void Init()
        {
            //解析标记组；
            Tags =
                this.SettingObject.
                tags.
                Split(';').
                Where(str => !string.IsNullOrWhiteSpace(str)).//移除所有无意义的空字符串；
                ToReadOnlySet();

            // Effectors and EventActions stay null until Init assigns them.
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

        public StatusSetting.StatusTypes StatusType => this.SettingObject.statusType;
        /// <summary>
        /// Built from the tags string in Init. For example, "Fire;;Burn; " gives "Fire" and "Burn".
        /// Entries are not trimmed, so "Fire; Burn" keeps " Burn" with its leading space, and a
        /// null tags string would make Split throw.
        /// </summary>
        public ReadOnlySet<string> Tags { get; private set; }

        public bool CanMerge => this.SettingObject.CanMerge;
        public StatusSetting.ValueMergeTypes ValueMergeType => this.SettingObject.valueMergeType;
        public StatusSetting.DurationMergeTypes DurationMergeType => this.SettingObject.durationMergeType;
        public StatusSetting.SourceMergeTypes SourceMergeType => this.SettingObject.sourceMergeType;

        public ReadOnlyCollection<EffectorSetting> Effectors { get; private set; }
        public ReadOnlyCollection<EventActionSetting> EventActions { get; private set; }
        public bool EnableCache => this.SettingObject.enableCache;


        /// <summary>
        /// Chosen per asset through statusType and returned unchanged by StatusType.
        /// </summary>
        public enum StatusTypes
        {
            Monster, Turret, Game
        }

        /// <summary>
        /// 数值叠加方式；
        /// 决定效果器的字段数值配置如何叠加到已有状态上；
        /// </summary>
        public enum ValueMergeTypes
        {
            Ignore,
            Override,
            Add,
        }
        /// <summary>
        /// 持续时间叠加方式；
        /// 决定持续时间如何叠加到已有状态上；
        /// </summary>
        public enum DurationMergeTypes
        {
            /// <summary>
            /// 忽略接收到的持续时间；
            /// 整个状态的持续时间由状态的设定直接决定；
            /// </summary>
            Ignore,
            /// <summary>
            /// 接收到的持续时间会覆盖已有的持续时间；
            /// </summary>
            Override,
            /// <summary>
            /// 接收到的持续时间会增加到已有的持续时间；
            /// </summary>
            Add,
        }
        /// <summary>
        /// 来源叠加方式；
        /// 决定来源记录方式；
        /// </summary>
        public enum SourceMergeTypes
        {
            /// <summary>
            /// 忽略来源记录；
            /// </summary>
            Ignore,
            /// <summary>
            /// 覆盖来源记录；
            /// </summary>
            Override,
            /// <summary>
            /// 仅合并相同来源的记录；
            /// 否则，忽略接收到的来源记录；
            /// </summary>
            OnlyMergeSameSource,
            /// <summary>
            /// 记录每次添加的来源；
            /// </summary>
            RecordEverySource
        }
    }
}
