/*
 * Declares the per-monster data fields under the 怪物/ prefix: health, speed and absorption stats,
 * unit-type and immunity flags, movement and path data, and values read from a master monster. Max
 * health, speed and the absorption rates use ComplexNumber with a floor of zero, while live values
 * such as current health and acid stacks set AllowCache(false).
 */
using Utility.DataSystem.Attributes;

namespace Fields
{
    [FieldEnum(prefix = "怪物/")]
    [ContextFlags(ContextFlags.Monster)]
    public enum F_Monster
    {
        [Number("血量最大值", Min = 0)]
        [ComplexNumber]
        Monster_MaxHP,
        [Number("移动速度", Min = 0)]
        [ComplexNumber]
        Monster_Speed,
        [Number("血量恢复")]
        [ComplexNumber]
        Monster_HP_Regain,
        [Number("血量恢复-基于最大血量")]
        [ComplexNumber]
        Monster_HP_Regain_OfMaxHP,
        [Number("伤害吸收率", Min = 0)]
        [ComplexNumber]
        Monster_DamageAbsorption,
        [Number("酸蚀吸收率", Min = 0)]
        [ComplexNumber]
        Monster_AcidAbsorption,
        [Number("酸激发伤害吸收率", Min = 0)]
        [ComplexNumber]
        Monster_AcidDamageAbsorption,
        [Number("伤害", Min = 0)]
        Monster_Damage,
        [Bool("是空中单位")]
        Monster_IsAerialUnit,
        [Bool("是地面单位")]
        Monster_IsGroundUnit,
        [Bool("免疫眩晕")]
        Monster_ImmuneStun,
        [Bool("免疫减速")]
        Monster_ImmuneSlow,
        [Number("血量比例")]
        [AllowCache(false)]
        Monster_HPProportion,
        [Number("血量")]
        [AllowCache(false)]
        Monster_HP,
        [Number("酸蚀层数")]
        [AllowCache(false)]
        Monster_AcidLevel,
        [Number("战斗时间")]
        Monster_BattleTime,
        [Number("移动距离")]
        Monster_MovedDistance,
        [Number("剩余距离")]
        Monster_RemainingDistance,
        /// <summary>
        /// Fields under the 主怪/ sub-label describe this monster's master, with Monster_Master_Exist
        /// flagging whether one exists.
        /// </summary>
        [Bool("主怪/存在")]
        [AllowCache(false)]
        Monster_Master_Exist,
        [Number("主怪/血量")]
        [AllowCache(false)]
        Monster_Master_HP,
        [Number("主怪/酸蚀")]
        [AllowCache(false)]
        Monster_Master_Acid,
        [Number("主怪/速度")]
        [AllowCache(false)]
        Monster_Master_Speed,
        /// <summary>
        /// Counts only the master's minions whose index is lower than this monster's own.
        /// </summary>
        [Number("主怪/仆从数量-小于自身序号")]
        [AllowCache(false)]
        Monster_Master_MinionCount_IndexLessThenSelf,
        [Number("仆从数量")]
        [AllowCache(false)]
        Monster_MinionCount,
        [Bool("地块/是边缘")]
        Monster_Tile_IsEdge,
        [Bool("地块/是岔路")]
        Monster_Tile_IsPathFork,
        [Bool("来自最后一个出怪口")]
        Monster_FromLastSpawner,
        /// <summary>
        /// Floored at 1, unlike the zero floors on the other stats.
        /// </summary>
        [Number("血条总数量", Min = 1)]
        [ComplexNumber]
        Monster_HPBarTotalCount,
        [Bool("伤害连锁中")]
        Monster_DamageLinked,
        [Number("伤害连锁系数")]
        Monster_DamageLinkFactor,
        /// <summary>
        /// Whether the monster is turning and an event value, both flagged AllowCache(false).
        /// </summary>
        [Bool("在转向")]
        [AllowCache(false)]
        Monster_IsTurning,
        [Number("事件数值")]
        [AllowCache(false)]
        Monster_EventParam,
    }
}
