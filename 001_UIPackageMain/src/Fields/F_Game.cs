/*
 * Declares the game-wide data fields as enum members: flags, numbers and two strings labelled
 * under the 游戏/ prefix, several given a starting value through InitValue. Members with a second
 * argument of 1 each take one parameter, declared by Param at index 0, most of them typed to a
 * setting class. Unlike the equipment, status and system-plugin field enums, this one has no
 * IsContextLocal attribute. Members take implicit sequential integer values, so inserting or
 * reordering them changes the number behind every later name.
 */
using Utility.DataSystem.Attributes;

namespace Fields
{
    [FieldEnum(prefix = "游戏/")]
    [ContextFlags(ContextFlags.Game)]
    public enum F_Game
    {
        /// <summary>
        /// Reward and cost amounts are marked ComplexNumber, while plain counters such as the loot
        /// level below are not.
        /// </summary>
        [Number("奖励-平台")]
        [ComplexNumber]
        Game_Reward_Platform,
        [Number("奖励-地面")]
        [ComplexNumber]
        Game_Reward_Ground,
        [Number("奖励-地面-1x1")]
        [ComplexNumber]
        Game_Reward_Ground_1x1,
        [Number("奖励-出怪口")]
        [ComplexNumber]
        Game_Reward_Spawner,
        [Number("奖励-货币")]
        [ComplexNumber]
        Game_Reward_Currency,
        [Number("奖励-战利品等级")]
        Game_Reward_LootLevel,
        [Number("战利品等级")]
        Game_LootLevel,
        /// <summary>
        /// Names the tile-group setting to buy, starting as Ground_1x1; the centre-ground
        /// counterpart at the end starts as Ground_3x3.
        /// </summary>
        [String("要购买的地块组设定名", InitValue = "Ground_1x1")]
        Game_PurchaseTileGroupSettingName,
        [Number("地块购买价格")]
        [ComplexNumber]
        Game_PurchaseGroundCost,
        [Number("速度状态额外数值")]
        Game_ExtraSpeedStatusValue,
        [Number("翻牌次数")]
        Game_Supply_FlipChances,
        /// <summary>
        /// A monster count multiplier that starts at 1, the neutral value for scaling.
        /// </summary>
        [Number("怪物数量系数", InitValue = 1)]
        Game_MonsterCountMulti,
        [Bool("可以升级塔")]
        Game_CanUpgradeTurret,
        [Bool("翻开所有补给牌")]
        Game_RevealAllSupplyCards,
        [Bool("使用高级补给表")]
        Game_UseAdvanceSupplyTable,
        [Bool("允许负债")]
        Game_AllowNegativeMoney,
        /// <summary>
        /// Labelled as a random number in [0,1) and, like the currency field below, flagged
        /// AllowCache(false).
        /// </summary>
        [Number("随机数[0,1)")]
        [AllowCache(false)]
        Game_Random01,
        [Number("战斗时间")]
        Game_BattleTime,
        [Number("关卡数")]
        Game_LevelNumber,
        [Number("货币")]
        [AllowCache(false)]
        Game_Currency,
        [Number("生命")]
        Game_Life,
        [Number("难度")]
        Game_Difficulty,
        [Number("模式")]
        Game_Mode,
        [Number("已购买地块次数")]
        Game_PurchasedGroundCount,
        [Bool("是普通关")]
        Game_IsNormalLevel,
        [Bool("是精英关")]
        Game_IsEliteLevel,
        [Bool("是Boss关")]
        Game_IsBossLevel,
        [Bool("核心受到伤害")]
        Game_CoreDamaged,
        [Bool("本轮有抽牌")]
        HasDrawnCardInCurrentLevel,
        [Number("最后获得的装备ID")]
        Game_LastEquipmentId,
        [Bool("可以开始战斗")]
        Game_CanStartBattle,
        [Bool("不能抽卡")]
        Game_CannotDrawCard,
        [Bool("不能放置地块组")]
        Game_CannotPlaceTileGroup,
        [Number("插件最低选取数量")]
        Game_SystemPluginMinTakeAmount,
        [Number("当前插件数量")]
        Game_CurrentSystemPluginCount,
        [Number("当前补给次数")]
        Game_CurrentSupplyCount,
        [Number("当前补给等级")]
        Game_CurrentSupplyLevel,
        /// <summary>
        /// Integer-coded per its label: 0 activates acid once per tile, 1 once per second.
        /// </summary>
        [Number("强酸的激发方式。0：每格一次；1：每秒一次")]
        Game_AcidActivateMode,
        [Bool("无法抽到A_B_C_D_E_F_G中的一种")]
        Game_CannotDrawnCertainCard,
        [Number("下一关奖励金")]
        [AllowCache(false)]
        Game_NextLevelCurrencyReward,
        [Number("当前关卡怪物最高血量")]
        [AllowCache(false)]
        Game_HighestMonsterMaxHP,
        /// <summary>
        /// Building counts each take one building setting: items owned, owned on the field plus
        /// inventory, and owned on the terrain only.
        /// </summary>
        [Number("拥有物品数量-建筑", 1)]
        [Param(0, "建筑设定", typeof(DataSystem.BuildingSetting))]
        Game_OwnItemCount_Building,
        [Number("拥有建筑数量(场上+背包)", 1)]
        [Param(0, "建筑设定", typeof(DataSystem.BuildingSetting))]
        Game_OwnedCount_Building,
        [Number("拥有建筑数量(场上)", 1)]
        [Param(0, "建筑设定", typeof(DataSystem.BuildingSetting))]
        Game_OwnedCount_Building_OnTerrain,
        [Number("成就数量")]
        Game_AchievementCount,
        [Bool("拥有成就", 1)]
        [Param(0, "成就设定", typeof(DataSystem.AchievementSetting))]
        Game_OwnAchievement,
        [Number("最长路径长度")]
        Game_LongestPathLength,
        [Number("某怪物击杀数量", 1)]
        [Param(0, "怪物设定", typeof(DataSystem.MonsterSetting))]
        Game_TheMonsterKillCount,
        [Number("怪物击杀总数")]
        Game_MonsterKillTotalCount,
        /// <summary>
        /// The four difficulty checks take a difficulty level parameter with no type given, unlike
        /// the setting-typed parameters elsewhere.
        /// </summary>
        [Bool("某难度是否解锁", 1)]
        [Param(0, "难度等级")]
        Game_TheDifficultyHasUnlocked,
        [Bool("某难度是否完成", 1)]
        [Param(0, "难度等级")]
        Game_TheDifficultyHasCompleted,
        [Bool("某难度是否通过第30关", 1)]
        [Param(0, "难度等级")]
        Game_TheDifficultyHasPassedLevel30,
        [Bool("某难度是否通过解锁关", 1)]
        [Param(0, "难度等级")]
        Game_TheDifficultyHasPassedUnlockLevel,
        [Bool("是否解锁所有装备")]
        Game_IsAllEquipmentUnlock,
        [Bool("是否解锁所有插件")]
        Game_IsAllSystemPluginUnlock,
        [Number("某关卡通过次数", 1)]
        [Param(0, "关卡设定", typeof(DataSystem.LevelSetting))]
        Game_TheLevelPassedCount,
        /// <summary>
        /// Number of selectable pre-battle preparation entries, starting at 12 and floored at 0.
        /// </summary>
        [Number("战前准备条目的可选数量", Min = 0, InitValue = 12)]
        Game_Count_CanSelectedBattlePreparationEntry,
        /// <summary>
        /// Integer-coded per its label: 0 grants equipment automatically, 1 lets the player choose;
        /// it starts at 0.
        /// </summary>
        [Number("装备获取模式,0:自动；1:选择", Min = 0, InitValue = 0)]
        Game_EquipmentGainMode,
        [Bool("装备可以重复获取")]
        Game_EquipmentCanGainRepeatedly,
        /// <summary>
        /// By default three pieces of equipment drop, and the minimum and maximum selection counts
        /// are both 1, a window of exactly one pick.
        /// </summary>
        [Number("装备掉落数量", InitValue = 3)]
        Game_EquipmentLootCount,
        [Number("装备最小选取数量", InitValue = 1)]
        Game_EquipmentMinSelectCount,
        [Number("装备最大选取数量", InitValue = 1)]
        Game_EquipmentMaxSelectCount,
        [Bool("允许花钱抽卡")]
        Game_AllowDrawingCardUsingCurrency,
        /// <summary>
        /// Price and count for drawing cards with currency, enabled by the flag above.
        /// </summary>
        [Number("花钱抽卡价格")]
        [ComplexNumber]
        Game_DrawCardCostUsingCurrency,
        [Number("花钱抽卡次数")]
        Game_DrawCardCountUsingCurrency,
        [Number("当前进度点")]
        Game_ProgressPoint,
        [Number("奖励-进度点")]
        Game_Reward_ProgressPoint,
        [Number("中心路面边距", InitValue = 1)]
        Game_CenterGroundMargin,
        [Number("地图难度分")]
        Game_MapDifficultyScore,
        [Bool("启用中心路面")]
        Game_EnableCenterGround,
        [Number("基础塔数量")]
        Game_BaseTurretCount,
        [Number("合成塔数量")]
        Game_SynthesisTurretCount,
        /// <summary>
        /// Highest unlocked difficulty as recorded by old save data.
        /// </summary>
        [Number("已解锁的最高难度-旧存档")]
        Game_DifficultyLevel_highestUnlocked_OldSaveData,
        [String("中心地块组设定名", InitValue = "Ground_3x3")]
        Game_CenterGroundTileGroupSettingName,
    }
}
