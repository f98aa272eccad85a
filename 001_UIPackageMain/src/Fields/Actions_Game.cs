/*
 * Lists the game-level actions under the 游戏/ prefix and the game context flag. They cover gaining
 * currency, equipment, plugins, buildings, tile groups and platforms, changing statuses, and
 * picking equipment. Param attributes name each argument by index and give either a setting type
 * or null. Members have no explicit values, so each takes its position as its value, and inserting
 * one shifts every later value.
 */
using System;
using DataSystem;
using Fields;
using Utility.DataSystem.Attributes;

namespace Fields
{
    [ActionEnum(prefix = "游戏/")]
    [ContextFlags(ContextFlags.Game)]
    public enum Actions_Game
    {
        [Action("获得货币",1)]
        Game_GainCurrency,
        [Action("获得奖励金",1)]
        Game_GainCurrencyLevelReward,

        /// <summary>
        /// Labels such as 获得装备/直接, /掉落池, /随机 and /表达式 share a first segment and name the direct,
        /// drop-pool, random and expression variants.
        /// </summary>
        [Action("获得装备/直接",1)]
        [Param(0,"装备",typeof(EquipmentSetting))]
        Game_GainEquipment_Directly,

        [Action("获得装备/掉落池",1)]
        [Param(0,"数量",null)]
        Game_GainEquipment_FromPool,

        [Action("获得装备/随机",1)]
        [Param(0,"数量",null)]
        Game_GainEquipment_Random,

        /// <summary>
        /// According to its label, the expression is a list of entries joined by '|'. Each entry is
        /// a name and a count joined by '_', as in Name0_Count1|Name0_Count1.
        /// </summary>
        [Action("获得装备/表达式：Name0_Count1|Name0_Count1",1)]
        [Param(0,"表达式",typeof(string))]
        Game_GainEquipment_Expression,

        [Action("获得插件/直接",1)]
        [Param(0,"插件",typeof(SystemPluginSetting))]
        Game_GainSystemPlugin_Directly,

        [Action("获得插件/掉落池",1)]
        [Param(0,"数量",null)]
        Game_GainSystemPlugin_FromPool,

        [Action("获得插件/表达式：Name0_Count1|Name0_Count1",1)]
        [Param(0,"表达式",typeof(string))]
        Game_GainSystemPlugin_Expression,

        [Action("获得建筑/直接",1)]
        [Param(0,"建筑",typeof(BuildingSetting))]
        Game_GainBuilding,

        /// <summary>
        /// Takes two indexed parameters, the building setting at 0 and a count at 1, whereas
        /// Game_GainBuilding has only the setting.
        /// </summary>
        [Action("获得建筑/数量",2)]
        [Param(0,"建筑",typeof(BuildingSetting))]
        [Param(1,"数量",null)]
        Game_GainBuildingSeveral,

        [Action("获得建筑/表达式：Name0_Count1|Name0_Count1",1)]
        [Param(0,"设置名_数量",typeof(string))]
        Game_GainBuildingWithTypeAndCount,

        [Action("获得地块组",1)]
        [Param(0,"地块组",typeof(TileGroupSetting))]
        Game_GainTileGroup,

        [Action("获得地块组-数量", 2)]
        [Param(0, "地块组", typeof(TileGroupSetting))]
        [Param(1, "数量", null)]
        Game_GainTileGroupWithCount,

        [Action("获得平台",1)]
        [Param(0,"数量",null)]
        Game_GainPlatform,

        /// <summary>
        /// Index 1 is a string of platform names to exclude, separated by '|' according to its
        /// label, as in I_Platform|L_Platform.
        /// </summary>
        [Action("获得平台-排除，格式：I_Platform|L_Platform",2)]
        [Param(0, "数量", null)]
        [Param(1, "排除", typeof(string))]
        Game_GainPlatformWithExclusion,

        [Action("插入关卡",1)]
        [Param(0,"关卡设定",typeof(LevelSetting))]
        Game_InsertLevel,

        [Action("获得补给次数",1)]
        Game_GainSupplyCount,

        [Action("获得补给等级",1)]
        Game_GainSupplyLevel,

        /// <summary>
        /// The parameters run status setting, duration, then value, the same order used by
        /// Monster_AddStatus and Turret_AddStatus.
        /// </summary>
        [Action("附加状态", 3)]
        [Param(0, "状态", typeof(StatusSetting))]
        [Param(1, "持续时间", null)]
        [Param(2, "数值", null)]
        Game_AddStatus,

        [Action("移除状态", 1)]
        [Param(0, "状态", typeof(StatusSetting))]
        Game_RemoveStatus,

        /// <summary>
        /// Both selection actions take a title key string and the maximum number of items to pick.
        /// </summary>
        [Action("复制选择的装备", 2)]
        [Param(0, "标题key", typeof(string))]
        [Param(1, "最多选几个", null)]
        Game_DuplicateSelectedEquip,

        [Action("移除选择的装备", 2)]
        [Param(0, "标题key", typeof(string))]
        [Param(1, "最多选几个", null)]
        Game_RemoveSelectedEquip,

        [Action("获得战利品等级", 1)]
        [Param(0, "数值", null)]
        Game_GainLootLevel,

        [Action("获得建筑-基于补给等级", 1)]
        [Param(0, "等级", null)]
        Game_GainBuilding_BySupplyLevel,

        [Action("升级所有基础塔", 0)]
        Game_UpgradeAllBasicTurrets,

        [Action("获得系统插件刷新机会", 1)]
        Game_GainSystemPluginRefreshChance,

        [Action("获得护盾次数", 1)]
        Game_GainShieldCount,

        [Action("选择无法抽到的卡类别", 1)]
        [Param(0,"标题key",typeof(string))]
        Game_ChooseCannotDrawnCard,

        [Action("获得生命值", 1)]
        Game_GainLife,

        [Action("解锁成就", 1)]
        [Param(0, "成就设定", typeof(AchievementSetting))]
        Game_UnlockAchievement,

        [Action("获得进度点", 1)]
        Game_GainProgressPoint,

        [Action("延续存档", 1)]
        [Param(0,"难度对应的进度点",null)]
        Game_ContinueSaveData,

        /// <summary>
        /// Index 0 is the tile group setting, and indexes 1 and 2 are its x and y coordinates.
        /// </summary>
        [Action("放置地块组", 3)]
        [Param(0,"地块组设定",typeof(TileGroupSetting))]
        [Param(1,"x坐标",null)]
        [Param(2,"y坐标",null)]
        Game_PlaceTileGroup,
    }
}
