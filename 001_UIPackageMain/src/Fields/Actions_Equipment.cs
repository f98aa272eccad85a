/*
 * Declares the equipment actions under the 装备/ prefix. They carry the equipment context flag and,
 * unlike the game, monster and turret action enums, are marked context-local.
 */
using System;
using Utility.DataSystem.Attributes;

namespace Fields
{
    [ActionEnum(prefix = "装备/")]
    [ContextFlags(ContextFlags.Equipment)]
    [IsContextLocal]
    public enum Actions_Equipment
    {
        [Action("设置储存值", 1)]
        Equipment_SetStoredValue,
        [Action("增加储存值", 1)]
        Equipment_GainStoredValue,
        [Action("增加生命时长", 1)]
        Equipment_GainLifeTime,
        [Action("增加使用次数", 1)]
        Equipment_GainUseTimes,

        /// <summary>
        /// Actions from here on pass 0 with their label; the value-changing ones above pass 1.
        /// </summary>
        [Action("随机装备在一个普通塔", 0)]
        Equipment_RandomlyEquippedOnABaseTurret,

        [Action("卸下装备", 0)]
        Equipment_UnEquip,

        [Action("销毁装备", 0)]
        Equipment_DestroyEquip
    }
}
