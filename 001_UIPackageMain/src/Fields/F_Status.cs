/*
 * Declares status-effect data fields under the 状态/ prefix: an uncached lifetime and value, plus
 * flags marking whether the status applies to a monster, turret or the game.
 */
using Utility.DataSystem.Attributes;

namespace Fields
{
    [FieldEnum(prefix = "状态/")]
    [ContextFlags(ContextFlags.Status)]
    [IsContextLocal]
    public enum F_Status
    {
        [Number("生命时间")]
        [AllowCache(false)]
        Status_LifeTime,
        [Number("数值")]
        [AllowCache(false)]
        Status_Value,
        [Bool("是怪物状态")]
        Status_IsMonsterStatus,
        [Bool("是塔状态")]
        Status_IsTurretStatus,
        [Bool("是游戏状态")]
        Status_IsGameStatus,
    }
}
