/*
 * Lists the turret actions under the 塔/ prefix and the turret context flag. They cover upgrading,
 * resetting the attack interval, adding and removing statuses, and applying statuses to monsters
 * or other turrets within a given range, the attack range or the effect range.
 */
using System;
using Fields;
using Utility.DataSystem.Attributes;
using DataSystem;

namespace Fields
{
    [ActionEnum(prefix = "塔/")]
    [ContextFlags(ContextFlags.Turret)]
    public enum Actions_Turret
    {
        [Action("升级", 0)]
        Turret_Upgrade,
        [Action("重置攻击冷却时间",1)]
        [Param(0, "冷却时间", null)]
        Turret_ResetAttackInterval,
        [Action("附加状态",3)]
        [Param(0, "状态", typeof(StatusSetting))]
        [Param(1, "持续时间", null)]
        [Param(2, "数值", null)]
        Turret_AddStatus,
        [Action("移除状态", 1)]
        [Param(0, "状态", typeof(StatusSetting))]
        Turret_RemoveStatus,
        /// <summary>
        /// Actions with an explicit range put the range at index 0 and shift status, duration and
        /// value to indexes 1 to 3.
        /// </summary>
        [Action("给范围内怪物附加状态", 4)]
        [Param(0, "范围", null)]
        [Param(1, "状态", typeof(StatusSetting))]
        [Param(2, "持续时间", null)]
        [Param(3, "数值", null)]
        Turret_ApplyStatusToMonsterInRange,
        [Action("给攻击范围内怪物附加状态", 4)]
        [Param(0, "状态", typeof(StatusSetting))]
        [Param(1, "持续时间", null)]
        [Param(2, "数值", null)]
        Turret_ApplyStatusToMonsterInAttackRange,
        [Action("给范围内其它塔附加状态", 4)]
        [Param(0, "范围", null)]
        [Param(1, "状态", typeof(StatusSetting))]
        [Param(2, "持续时间", null)]
        [Param(3, "数值", null)]
        Turret_ApplyStatusToTurretsInRange,
        /// <summary>
        /// Attack-range and effect-range variants take no range parameter, so the status sits at
        /// index 0.
        /// </summary>
        [Action("给攻击范围内其它塔附加状态", 3)]
        [Param(0, "状态", typeof(StatusSetting))]
        [Param(1, "持续时间", null)]
        [Param(2, "数值", null)]
        Turret_ApplyStatusToTurretsInAttackRange,
        /// <summary>
        /// The telescope variant declares the same three parameters as the plain attack-range
        /// action.
        /// </summary>
        [Action("给攻击范围内其它塔附加状态_望远镜", 3)]
        [Param(0, "状态", typeof(StatusSetting))]
        [Param(1, "持续时间", null)]
        [Param(2, "数值", null)]
        Turret_ApplyStatusToTurretsInAttackRange_Telescope,
        /// <summary>
        /// According to its label, this targets only the nearest turret in the effect range, while
        /// the next action covers every other turret there.
        /// </summary>
        [Action("给效果范围内最近的塔附加状态", 3)]
        [Param(0, "状态", typeof(StatusSetting))]
        [Param(1, "持续时间", null)]
        [Param(2, "数值", null)]
        Turret_ApplyStatusToClosestTurretsInEffectRange,
        [Action("给效果范围内其它塔附加状态", 3)]
        [Param(0, "状态", typeof(StatusSetting))]
        [Param(1, "持续时间", null)]
        [Param(2, "数值", null)]
        Turret_ApplyStatusToTurretsInEffectRange,

        [Action("给效果范围内怪物附加状态", 3)]
        [Param(0, "状态", typeof(StatusSetting))]
        [Param(1, "持续时间", null)]
        [Param(2, "数值", null)]
        Turret_ApplyStatusToMonstersInEffectRange,

        /// <summary>
        /// Declares no Param attributes and passes 0 with its label.
        /// </summary>
        [Action("目标行为-范围内怪物",0)]
        Turret_EffectRangeMonster,
    }
}
