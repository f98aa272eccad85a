/*
 * Lists the monster actions under the 怪物/ prefix and the monster context flag. They cover health,
 * acid, statuses, spawning split, body and minion monsters, removing minions, switching images and
 * spawning effects. Members take implicit values by position.
 */
using System;
using DataSystem;
using Fields;
using Utility.DataSystem.Attributes;

namespace Fields
{
    [ActionEnum(prefix = "怪物/")]
    [ContextFlags(ContextFlags.Monster)]
    public enum Actions_Monster
    {
        [Action("设置血量", 1)]
        Monster_SetHP,

        [Action("激发酸蚀", 0)]
        Monster_InvokeAcid,

        [Action("附加酸蚀", 1)]
        Monster_ApplyAcid,

        [Action("附加状态",3)]
        [Param(0, "状态", typeof(StatusSetting))]
        [Param(1, "持续时间", null)]
        [Param(2, "数值", null)]
        Monster_AddStatus,

        [Action("移除状态", 1)]
        [Param(0, "状态", typeof(StatusSetting))]
        Monster_RemoveStatus,

        [Action("自杀",0)]
        Monster_Suicide,

        [Action("移动", 1)]
        Monster_Move,

        /// <summary>
        /// The split spawn takes a monster setting plus two initial offsets at indexes 1 and 2.
        /// </summary>
        [Action("生成怪物-分裂", 3)]
        [Param(0, "怪物", typeof(MonsterSetting))]
        [Param(1, "初始位移-0", null)]
        [Param(2, "初始位移-1", null)]
        Monster_SpawnMonster_Split,

        [Action("生成怪物-躯体", 2)]
        [Param(0, "怪物", typeof(MonsterSetting))]
        [Param(1, "使用主体血量", null)]
        Monster_SpawnMonster_Body,

        /// <summary>
        /// The second body variant takes x, y and height at indexes 1 to 3 instead of the
        /// use-main-body-health parameter.
        /// </summary>
        [Action("生成怪物-躯体-2", 4)]
        [Param(0, "怪物", typeof(MonsterSetting))]
        [Param(1, "x", null)]
        [Param(2, "y", null)]
        [Param(3, "高度", null)]
        Monster_SpawnMonster_Body_2,

        [Action("生成怪物-仆从",2)]
        [Param(0,"怪物",typeof(MonsterSetting))]
        [Param(1,"初始位移",null)]
        Monster_SpawnMonster_Minion,

        /// <summary>
        /// The range comes first here, followed by status, duration and value in the order used by
        /// the plain status actions.
        /// </summary>
        [Action("范围内塔附加状态", 4)]
        [Param(0, "范围", null)]
        [Param(1, "状态", typeof(StatusSetting))]
        [Param(2, "持续时间", null)]
        [Param(3, "数值", null)]
        Monster_ApplyStatusToNearbyTurrets,

        [Action("尝试融合其他怪物", 0)]
        Monster_TryMergeOtherMonster,



        [Action("设置事件数值", 1)]
        [Param(0, "数值", null)]
        Monster_SetEventParam,

        [Action("杀死所有仆从", 0)]
        Monster_KillAllMinions,

        [Action("杀死仆从-序号",1)]
        Monster_KillMinion_ByIndex,

        [Action("设置相对高度",1)]
        Monster_SetMasterPositionHeightOffset,

        [Action("切换图片", 1)]
        [Param(0,"索引",null)]
        Monster_SwitchImage,

        /// <summary>
        /// The effect is chosen from turret VFX settings, with a duration at index 1.
        /// </summary>
        [Action("产生特效",2)]
        [Param(0,"Buff特效设定",typeof(TurretGeneralVFXSetting))]
        [Param(1,"持续时间",null)]
        Monster_SpawnEffect,

        /// <summary>
        /// Uses the same four-parameter order as the turret-targeting range action: range, status,
        /// duration, value.
        /// </summary>
        [Action("给范围内其他怪物附加状态", 4)]
        [Param(0, "范围", null)]
        [Param(1,"状态",typeof(StatusSetting))]
        [Param(2,"持续时间",null)]
        [Param(3,"数值",null)]
        Monster_ApplyStatusToMonstersInRange,
    }
}
