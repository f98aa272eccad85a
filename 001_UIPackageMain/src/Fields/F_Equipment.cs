/*
 * Declares the data fields an equipment item exposes, one enum member per field, each tagged with
 * its kind, a label under the 装备/ prefix and, for counts and times, a floor of zero.
 */
using Utility.DataSystem.Attributes;

namespace Fields
{
    [FieldEnum(prefix = "装备/")]
    [ContextFlags(ContextFlags.Equipment)]
    [IsContextLocal]
    public enum F_Equipment
    {
        [Bool("是永久的")]
        Equipment_IsPermanent,
        [Number("初始生命时长", Min = 0)]
        Equipment_InitLifeTime,
        [Number("生命时间", Min = 0)]
        Equipment_LifeTime,
        [Bool("是无限使用的")]
        Equipment_IsUnlimitedUse,
        [Number("初始使用次数", Min = 0)]
        Equipment_InitUseTimes,
        [Number("使用次数", Min = 0)]
        Equipment_UseTimes,
        /// <summary>
        /// The four hit, damage and kill tallies carry NotEditable, which none of the fields above
        /// do.
        /// </summary>
        [Number("攻击次数-全局")]
        [NotEditable]
        Equipment_AttackCount_Total,
        [Number("伤害次数-战斗")]
        [NotEditable]
        Equipment_DamageCount_Total,
        [Number("击杀次数-全局")]
        [NotEditable]
        Equipment_KillCount_Total,
        [Number("伤害总量-全局")]
        [NotEditable]
        Equipment_DamageSum_Total,
        [Bool("时间耗尽")]
        [AllowCache(false)]
        Equipment_IsTimeout,
        [Number("储存值")]
        [AllowCache(false)]
        Equipment_StoredValue,
    }
}
