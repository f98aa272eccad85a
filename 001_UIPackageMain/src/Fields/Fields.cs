/*
 * Declares the entries of the game's data system: one enum of fields, eight enums of events and
 * one enum of UI actions, each member carrying a Chinese display label through an attribute from
 * Utility.DataSystem.Attributes. Each of these enums names a label prefix and one ContextFlags bit
 * through its type attributes, and every event enum also lists a combination of ContextFlags
 * through AllowedContextFlags. Action members state a parameter count and describe each parameter
 * with a Param attribute. Apart from ContextFlags, no member sets an explicit value, so each is
 * numbered from zero in declaration order; inserting or reordering members changes the number of
 * every later member.
 */
using System;
using Utility.DataSystem.Attributes;
using UnityEngine;

namespace Fields
{
/// <summary>
/// The fields share the 战前准备/ prefix and are tagged with the BattlePreparation context bit, which
/// is 256 in ContextFlags below.
/// </summary>
[FieldEnumAttribute(prefix = "战前准备/")]
[ContextFlagsAttribute(ContextFlags.BattlePreparation)]
public enum F_BattlePreparation
{
	/// <summary>
	/// All three fields carry the same trio of attributes: a typed label (two numbers and one
	/// bool), IsContextLocal, and AllowCache set to false.
	/// </summary>
	[NumberAttribute("分子"), IsContextLocal, AllowCache(false)]
	BattlePreparation_Numerator,
	[NumberAttribute("分母"), IsContextLocal, AllowCache(false)]
	BattlePreparation_Denominator,
	[BoolAttribute("条件"), IsContextLocal, AllowCache(false)]
	BattlePreparation_Condition,
}

/// <summary>
/// Each named member is a separate power of two, so any set of them can be combined with the |
/// operator and tested with &amp;. For example, Game|UI is 1|128, which is 129.
/// </summary>
[Flags]
public enum ContextFlags
{
	/// <summary>
	/// Zero has no bits set, so with the &amp; operator it tests false against every flag.
	/// </summary>
	None = 0,
	Game = 1,
	Turret = 2,
	Equipment = 4,
	Monster = 8,
	Status = 16,
	SystemPlugin = 32,
	/// <summary>
	/// The bit for 64 is skipped; no member here uses it.
	/// </summary>
	UI = 128,
	BattlePreparation = 256,
	/// <summary>
	/// ~0 sets all 32 bits of the underlying int, so All contains every declared flag and any bit
	/// that might be added later: All &amp; x equals x for any x.
	/// </summary>
	All = ~0,
}


/// <summary>
/// Event enums pair their own ContextFlags bit with the AllowedContextFlags list that follows it.
/// Here that list is Game|UI, which is 1|128 = 129.
/// </summary>
[EventEnumAttribute(prefix = "战前准备/")]
[ContextFlagsAttribute(ContextFlags.BattlePreparation)]
[AllowedContextFlags(ContextFlags.Game|ContextFlags.UI)]
public enum Events_BattlePreparation
{
	[EventAttribute("条件满足时")]
	BattlePreparation_OnConditionCheckOut,
}

/// <summary>
/// The allowed set is Game|Turret|Equipment|Monster = 1|2|4|8 = 15, the widest list among the event
/// enums in this file.
/// </summary>
[EventEnumAttribute(prefix = "装备/")]
[ContextFlagsAttribute(ContextFlags.Equipment)]
[AllowedContextFlags(ContextFlags.Game|ContextFlags.Turret|ContextFlags.Equipment|ContextFlags.Monster)]
public enum Events_Equipment
{
	[EventAttribute("获得时")]
	Equipment_OnGain,
	[EventAttribute("装备时")]
	Equipment_OnEquip,
	[EventAttribute("卸下时")]
	Equipment_OnUnEquip,
	[EventAttribute("点击时")]
	Equipment_OnClickCard,
}

/// <summary>
/// Allowed contexts are Game|Monster, which is 1|8 = 9.
/// </summary>
[EventEnumAttribute(prefix = "游戏/")]
[ContextFlagsAttribute(ContextFlags.Game)]
[AllowedContextFlags(ContextFlags.Game|ContextFlags.Monster)]
public enum Events_Game
{
	/// <summary>
	/// Only these two events, the per-second and per-tenth-second battle ticks, carry
	/// DebugAttribute.
	/// </summary>
	[EventAttribute("战斗-每秒时"), DebugAttribute]
	Game_Battle_OnSecond,
	[EventAttribute("战斗-每0.1秒时"), DebugAttribute]
	Game_Battle_OnOneTenthSecond,
	[EventAttribute("游戏打开时")]
	Game_OnOpen,
	[EventAttribute("游戏开始时")]
	Game_OnStart,
	[EventAttribute("游戏结束时")]
	Game_OnEnd,
	[EventAttribute("关卡开始时")]
	Game_OnLevelStart,
	[EventAttribute("关卡结束时")]
	Game_OnLevelEnd,
	[EventAttribute("关卡成功时")]
	Game_OnLevelSuccess,
	[EventAttribute("关卡失败时")]
	Game_OnLevelFail,
	[EventAttribute("通过最后一关时")]
	Game_OnPassingLastLevel,
	/// <summary>
	/// Labelled 关卡结束时（还活着）. It forms a pair with Game_OnLevelUnPassing, whose label is the same
	/// level-end event with （已死去） in place of （还活着）.
	/// </summary>
	[EventAttribute("关卡结束时（还活着）")]
	Game_OnLevelPassing,
	[EventAttribute("关卡结束时（已死去）")]
	Game_OnLevelUnPassing,
	[EventAttribute("建造开始时")]
	Game_OnConstructionStart,
	[EventAttribute("建造结束时")]
	Game_OnConstructionEnd,
	[EventAttribute("战斗开始时")]
	Game_OnBattleStart,
	[EventAttribute("战斗结束时")]
	Game_OnBattleEnd,
	[EventAttribute("塔合成时")]
	Game_OnTurretCraft,
	[EventAttribute("获得装备时")]
	Game_OnGainEquipment,
	[EventAttribute("获得系统插件时")]
	Game_OnGainSystemPlugin,
	[EventAttribute("解锁成就时")]
	Game_OnUnlockAchievement,
	[EventAttribute("变化时-货币")]
	Game_OnChange_Currency,
	[EventAttribute("变化时-补给机会")]
	Game_OnChange_SupplyChance,
	[EventAttribute("变化时-补给等级")]
	Game_OnChange_SupplyLevel,
	[EventAttribute("变化时-战利品等级")]
	Game_OnChange_LootLevel,
	[EventAttribute("变化时-基础塔数量")]
	Game_OnChange_BaseTurretCount,
	[EventAttribute("变化时-合成塔数量")]
	Game_OnChange_SynthesisTurretCount,
	[EventAttribute("变化时-路径长度")]
	Game_OnChange_PathLength,
}

/// <summary>
/// Allowed contexts are Game|Monster, the same as Events_Game, for a value of 9.
/// </summary>
[EventEnumAttribute(prefix = "怪物/")]
[ContextFlagsAttribute(ContextFlags.Monster)]
[AllowedContextFlags(ContextFlags.Game|ContextFlags.Monster)]
public enum Events_Monster
{
	[EventAttribute("诞生时")]
	Monster_OnCreate,
	[EventAttribute("经过格子中心时")]
	Monster_OnPassTile,
	[EventAttribute("被击中时")]
	Monster_OnBeingHit,
	[EventAttribute("死亡时")]
	Monster_OnDie,
	/// <summary>
	/// This Pre event is declared just before its On counterpart, as is Monster_PreSetMaXHP. Moving
	/// either member shifts the numbers of all later members.
	/// </summary>
	[EventAttribute("将要受到伤害时")]
	Monster_PreSufferingDamage,
	[EventAttribute("受到伤害时")]
	Monster_OnSufferingDamage,
	[EventAttribute("受到酸蚀时")]
	Monster_OnGainAcid,
	[EventAttribute("受到酸蚀伤害时")]
	Monster_OnTakeAcidDamage,
	[EventAttribute("融合别的怪物时")]
	Monster_OnMergeOtherMonster,
	[EventAttribute("到达核心时")]
	Monster_OnArriveCore,
	[EventAttribute("将要设置最大生命值时")]
	Monster_PreSetMaXHP,
	[EventAttribute("仆从死亡时")]
	Monster_OnMinionDie,
	[EventAttribute("仆从兄弟死亡时")]
	Monster_OnSiblingMinionDie,
	[EventAttribute("退出战斗时")]
	Monster_OnExitBattle,
}

/// <summary>
/// Status events list three allowed contexts: Game|Monster|Status = 1|8|16 = 25.
/// </summary>
[EventEnumAttribute(prefix = "状态/")]
[ContextFlagsAttribute(ContextFlags.Status)]
[AllowedContextFlags(ContextFlags.Game|ContextFlags.Monster|ContextFlags.Status)]
public enum Events_Status
{
	[EventAttribute("开始时")]
	Status_OnStart,
	[EventAttribute("融合时")]
	Status_OnMerge,
	[EventAttribute("移除时")]
	Status_OnRemove,
}

/// <summary>
/// Allowed contexts are Game|SystemPlugin|UI = 1|32|128 = 161.
/// </summary>
[EventEnumAttribute(prefix = "系统插件/")]
[ContextFlagsAttribute(ContextFlags.SystemPlugin)]
[AllowedContextFlags(ContextFlags.Game|ContextFlags.SystemPlugin|ContextFlags.UI)]
public enum Events_SystemPlugin
{
	[EventAttribute("获得时")]
	SystemPlugin_OnGain,
}

/// <summary>
/// At the type level, turret events allow Game|Turret|Monster = 1|2|8 = 11.
/// </summary>
[EventEnumAttribute(prefix = "塔/")]
[ContextFlagsAttribute(ContextFlags.Turret)]
[AllowedContextFlags(ContextFlags.Game|ContextFlags.Turret|ContextFlags.Monster)]
public enum Events_Turret
{
	/// <summary>
	/// This member carries its own AllowedContextFlags of Game|Turret = 3. That set leaves out the
	/// Monster bit that the enum-level list includes.
	/// </summary>
	[EventAttribute("攻击时")]
	[AllowedContextFlags(ContextFlags.Game|ContextFlags.Turret)]
	Turret_OnAttack,
	[EventAttribute("造成伤害时")]
	Turret_OnDamage,
	[EventAttribute("命中时")]
	Turret_OnHit,
	[EventAttribute("击杀时")]
	Turret_OnKill,
	[EventAttribute("参与合成时")]
	Turret_OnCraft,
	[EventAttribute("变化时-装备")]
	Turret_OnChange_Equipment,
	[EventAttribute("目标行为时-范围内怪物")]
	Turret_OnEffectRangeMonster,
}

/// <summary>
/// The UI events fall into two runs: click events for a set of buttons, then rollover events for
/// the same buttons. The rollover run also includes the drop-level panel. The remaining members are
/// construction, placement and card events.
/// </summary>
[EventEnumAttribute(prefix = "UI/")]
[ContextFlagsAttribute(ContextFlags.UI)]
[AllowedContextFlags(ContextFlags.Game|ContextFlags.UI)]
public enum Events_UI
{
	[EventAttribute("点击_速度x1_时")]
	UI_OnClick_Btn_Speed_X1,
	[EventAttribute("点击_速度x2_时")]
	UI_OnClick_Btn_Speed_X2,
	[EventAttribute("点击_速度x4_时")]
	UI_OnClick_Btn_Speed_X4,
	[EventAttribute("点击_选项_时")]
	UI_OnClick_Btn_Option,
	[EventAttribute("点击_抽卡_时")]
	UI_OnClick_Btn_DrawCard,
	[EventAttribute("点击_合成表_时")]
	UI_OnClick_Btn_CraftTable,
	[EventAttribute("点击_go_时")]
	UI_OnClick_Btn_StartBattle,
	[EventAttribute("悬停_速度x1_时")]
	UI_OnRollOver_Btn_Speed_X1,
	[EventAttribute("悬停_速度x2_时")]
	UI_OnRollOver_Btn_Speed_X2,
	[EventAttribute("悬停_速度x4_时")]
	UI_OnRollOver_Btn_Speed_X4,
	[EventAttribute("悬停_选项_时")]
	UI_OnRollOver_Btn_Option,
	[EventAttribute("悬停_抽卡_时")]
	UI_OnRollOver_Btn_DrawCard,
	[EventAttribute("悬停_合成表_时")]
	UI_OnRollOver_Btn_CraftTable,
	[EventAttribute("悬停_go_时")]
	UI_OnRollOver_Btn_StartBattle,
	[EventAttribute("悬停_掉落等级_时")]
	UI_OnRollOver_PanelDropLevel,
	[EventAttribute("玩家建设中每秒时")]
	UI_OnConstructionTick,
	[EventAttribute("玩家放置时")]
	UI_OnPlaceObject,
	[EventAttribute("玩家放置平台时")]
	UI_OnPlacePlatform,
	[EventAttribute("玩家放置地块时")]
	UI_OnPlaceGround,
	[EventAttribute("地面形成通路时")]
	UI_OnConnecting,
	[EventAttribute("地面未形成通路时")]
	UI_OnDisconnecting,
	[EventAttribute("获得地块时")]
	UI_OnGainGround,
	[EventAttribute("玩家抽卡时")]
	UI_OnDrawCard,
	[EventAttribute("核心受伤时")]
	UI_OnCoreHurt,
	[EventAttribute("怪物被击杀时")]
	UI_OnMonsterBeingKilled,
	[EventAttribute("玩家点击平台卡片时")]
	UI_OnClickPlatformCard,
	[EventAttribute("玩家点击3x3地块卡片时")]
	UI_OnClick3x3GroundCard,
	[EventAttribute("玩家点击1x1地块卡片时")]
	UI_OnClick1x1GroundCard,
	[EventAttribute("玩家点击核心卡片时")]
	UI_OnClickCoreCard,
	[EventAttribute("玩家点击出怪口卡片时")]
	UI_OnClickSpawnerCard,
	[EventAttribute("获得塔时")]
	UI_OnGainTurret,
	[EventAttribute("显示/建设视图时")]
	UI_OnShowViewConstruction,
	[EventAttribute("隐藏/建设视图时")]
	UI_OnHideViewConstruction,
}


/// <summary>
/// Unlike the event enums, the action enum has a ContextFlags bit but no AllowedContextFlags
/// attribute.
/// </summary>
[ActionEnumAttribute(prefix = "UI/")]
[ContextFlagsAttribute(ContextFlags.UI)]
public enum Actions_UI
{
	/// <summary>
	/// The second ActionAttribute argument matches the number of Param attributes on the member.
	/// Here it is 1, with a single Param at index 0 typed as string.
	/// </summary>
	[ActionAttribute("显示对话", 1), Param(0, "文本名称", typeof(string))]
	UI_ShowDialog,
	/// <summary>
	/// The count is 2, so Param indices 0 and 1 are both given. Index 1, 持续时间, has no typeof
	/// argument, unlike the string parameter at index 0.
	/// </summary>
	[ActionAttribute("显示对话_2", 2), Param(0, "文本名称", typeof(string)), Param(1, "持续时间")]
	UI_ShowDialog_2,
	[ActionAttribute("显示图片", 2), Param(0, "图片名称", typeof(string)), Param(1, "持续时间")]
	UI_ShowImage,
	/// <summary>
	/// The expression parameter is declared without a type. The string parameter of
	/// UI_Debug_LogString, declared next, is typed as string.
	/// </summary>
	[ActionAttribute("Debug.LogExpression", 1), Param(0, "expression")]
	UI_Debug_LogExpression,
	[ActionAttribute("Debug.LogString", 1), Param(0, "string", typeof(string))]
	UI_Debug_LogString,
	/// <summary>
	/// From here on, ActionAttribute takes only a label, and no Param attributes follow.
	/// </summary>
	[ActionAttribute("刷新手牌")]
	UI_UpdateUIPanelHandfulItem,
	[ActionAttribute("显示/背包面板")]
	UI_ShowUIPanelBackpack,
	[ActionAttribute("隐藏/背包面板")]
	UI_HideUIPanelBackpack,
	[ActionAttribute("显示/插件面板")]
	UI_ShowUIPanelSystemPlugin,
	[ActionAttribute("隐藏/插件面板")]
	UI_HideUIPanelSystemPlugin,
	[ActionAttribute("隐藏/建筑面板")]
	UI_HideUIPanelBuilding,
	[ActionAttribute("显示/战斗统计")]
	UI_ShowAttackInfo,
	[ActionAttribute("隐藏/战斗统计")]
	UI_HideAttackInfo,
	[ActionAttribute("显示/合成表")]
	UI_ShowCraftTable,
	[ActionAttribute("隐藏/合成表")]
	UI_HideCraftTable,
	[ActionAttribute("隐藏/背包、插件按钮和手牌")]
	UI_HideBottom1_2,
	[ActionAttribute("显示/手牌")]
	UI_ShowBottom2,
	[ActionAttribute("显示/背包、插件按钮和手牌")]
	UI_ShowBottom1_2,
	[ActionAttribute("显示/背包、插件按钮")]
	UI_ShowBottom1,
	[ActionAttribute("显示/右下角")]
	UI_ShowRightCorner,
	[ActionAttribute("隐藏/右下角")]
	UI_HideRightCorner,
	[ActionAttribute("显示/下一关按钮")]
	UI_ShowStartBattle,
	[ActionAttribute("显示/抽牌按钮和补给数量")]
	UI_ShowDrawCard_SupplyCount,
	[ActionAttribute("显示/掉落等级")]
	UI_ShowLootLevel,
	[ActionAttribute("显示/补给等级")]
	UI_ShowSupplyLevel,
	[ActionAttribute("可见/移除按钮")]
	UI_Visible_BtnRemove,
	[ActionAttribute("不可见/移除按钮")]
	UI_InVisible_BtnRemove,
	[ActionAttribute("可见/购买地块按钮(新手引导)")]
	UI_Visible_BtnBuyGround,
	[ActionAttribute("不可见/购买地块按钮(新手引导)")]
	UI_InVisible_BtnBuyGround,
	[ActionAttribute("可见/购买地块按钮(系统插件)")]
	UI_Visible_BtnBuyGround_SystemPlugin,
	[ActionAttribute("不可见/购买地块按钮(系统插件)")]
	UI_InVisible_BtnBuyGround_SystemPlugin,
	[ActionAttribute("可见/战斗统计按钮和缩略图")]
	UI_Visible_BtnAttackInfo,
	[ActionAttribute("不可见/战斗统计按钮和缩略图")]
	UI_InVisible_BtnAttackInfo,
	[ActionAttribute("可见/合成表")]
	UI_Visible_CraftTable,
	[ActionAttribute("不可见/合成表")]
	UI_InVisible_CraftTable,
	[ActionAttribute("可见/背包、插件按钮和手牌")]
	UI_Visible_Bottom1_2,
	[ActionAttribute("不可见/背包、插件按钮和手牌")]
	UI_InVisible_Bottom1_2,
	[ActionAttribute("可见/背包、插件按钮")]
	UI_Visible_Bottom1,
	[ActionAttribute("可见/手牌")]
	UI_Visible_Bottom2,
	[ActionAttribute("可见/右下角")]
	UI_Visible_RightCorner,
	[ActionAttribute("不可见/右下角")]
	UI_InVisible_RightCorner,
	[ActionAttribute("可见/下一关按钮")]
	UI_VisibleBtnStartBattle,
	[ActionAttribute("不可见/下一关按钮")]
	UI_InVisibleBtnStartBattle,
	[ActionAttribute("可见/抽牌按钮")]
	UI_VisibleBtn_DrawCard,
	[ActionAttribute("不可见/抽牌按钮")]
	UI_InVisibleBtn_DrawCard,
	[ActionAttribute("可见/补给数量")]
	UI_VisibleButton_SupplyCount,
	[ActionAttribute("不可见/补给数量")]
	UI_InVisibleButton_SupplyCount,
	[ActionAttribute("可见/芯片")]
	UI_VisibleComponent_GainChip,
	[ActionAttribute("不可见/芯片")]
	UI_InVisibleComponent_GainChip,
	[ActionAttribute("可见/掉落等级")]
	UI_VisibleUIPanel_DropLevel,
	[ActionAttribute("不可见/掉落等级")]
	UI_InVisibleUIPanel_DropLevel,
	[ActionAttribute("可见/补给等级")]
	UI_VisibleButton_SupplyLevel,
	[ActionAttribute("不可见/补给等级")]
	UI_InVisibleButton_SupplyLevel,
	[ActionAttribute("可见/升级补给等级花费")]
	UI_VisibleLabel_UpgradeSupplyLevelCost,
	[ActionAttribute("不可见/升级补给等级花费")]
	UI_InVisibleLabel_UpgradeSupplyLevelCost,
	[ActionAttribute("可见/升级补给等级按钮")]
	UI_VisibleBtn_UpgradeSupplyLevel,
	[ActionAttribute("不可见/升级补给等级按钮")]
	UI_InVisible_Btn_UpgradeSupplyLevel,
	[ActionAttribute("可见/怪物信息按钮")]
	UI_Visible_Button_MonsterInfo,
	[ActionAttribute("不可见/怪物信息按钮")]
	UI_InVisible_Button_MonsterInfo,
	[ActionAttribute("可见/背包面板")]
	UI_Visible_UIPanel_Backpack,
	[ActionAttribute("不可见/背包面板")]
	UI_InVisible_UIPanel_Backpack,
	[ActionAttribute("可见/插件面板")]
	UI_Visible_UIPanel_SystemPlugin,
	[ActionAttribute("不可见/插件面板")]
	UI_InVisible_UIPanel_SystemPlugin,
	/// <summary>
	/// The two actions here, 启用 and 禁用, form a separate pair from 可见 and 不可见 for the same button,
	/// UI_VisibleBtnStartBattle and UI_InVisibleBtnStartBattle.
	/// </summary>
	[ActionAttribute("启用/下一关按钮")]
	UI_EnableBtnStartBattle,
	[ActionAttribute("禁用/下一关按钮")]
	UI_DisableBtnStartBattle,
	[ActionAttribute("播放动效/掉落等级提示")]
	UI_PlayTransition_DropLevelTip,
	/// <summary>
	/// Every action from here to the end of the enum is labelled under 快捷键/.
	/// </summary>
	[ActionAttribute("快捷键/居中摄像机")]
	UI_CenterCamera,
	[ActionAttribute("快捷键/向前移动摄像机")]
	UI_MoveCameraForward,
	[ActionAttribute("快捷键/向左移动摄像机")]
	UI_MoveCameraLeft,
	[ActionAttribute("快捷键/向右移动摄像机")]
	UI_MoveCameraRight,
	[ActionAttribute("快捷键/向后移动摄像机")]
	UI_MoveCameraBack,
	[ActionAttribute("快捷键/顺时针旋转摄像机")]
	UI_RotateCameraClockwise,
	[ActionAttribute("快捷键/逆时针旋转摄像机")]
	UI_RotateCameraCounterclockwise,
	[ActionAttribute("快捷键/切换俯角")]
	UI_SwitchCameraDepressAngle,
	[ActionAttribute("快捷键/塔信息缩略图")]
	UI_BuildingInfoThumbnail,
	[ActionAttribute("快捷键/拆除")]
	UI_Remove,
	[ActionAttribute("快捷键/速度1")]
	UI_Speed1,
	[ActionAttribute("快捷键/速度2")]
	UI_Speed2,
	[ActionAttribute("快捷键/速度3")]
	UI_Speed3,
	/// <summary>
	/// There are ten consecutive actions, 放置物体0 to 放置物体9, each differing only in the digit that
	/// ends both its name and its label.
	/// </summary>
	[ActionAttribute("快捷键/放置物体0")]
	UI_PlaceIBuildable0,
	[ActionAttribute("快捷键/放置物体1")]
	UI_PlaceIBuildable1,
	[ActionAttribute("快捷键/放置物体2")]
	UI_PlaceIBuildable2,
	[ActionAttribute("快捷键/放置物体3")]
	UI_PlaceIBuildable3,
	[ActionAttribute("快捷键/放置物体4")]
	UI_PlaceIBuildable4,
	[ActionAttribute("快捷键/放置物体5")]
	UI_PlaceIBuildable5,
	[ActionAttribute("快捷键/放置物体6")]
	UI_PlaceIBuildable6,
	[ActionAttribute("快捷键/放置物体7")]
	UI_PlaceIBuildable7,
	[ActionAttribute("快捷键/放置物体8")]
	UI_PlaceIBuildable8,
	[ActionAttribute("快捷键/放置物体9")]
	UI_PlaceIBuildable9,
	[ActionAttribute("快捷键/退出界面")]
	UI_Esc,
	[ActionAttribute("快捷键/旋转")]
	UI_Rotate,
	[ActionAttribute("快捷键/开关合成表")]
	UI_ToggleCraftTable,
	[ActionAttribute("快捷键/开关装备库")]
	UI_ToggleBackpack,
	[ActionAttribute("快捷键/开关插件库")]
	UI_ToggleSystemPlugin,
	[ActionAttribute("快捷键/开关伤害榜")]
	UI_ToggleAttackInfo,
	[ActionAttribute("快捷键/开关怪物栏")]
	UI_ToggleMonsterInfo,
	[ActionAttribute("快捷键/开关抽取补给")]
	UI_ToggleDrawCard,
	[ActionAttribute("快捷键/开始战斗")]
	UI_StartBattle,
	/// <summary>
	/// This is the last member of Actions_UI, so adding actions after it keeps the numbers of all
	/// existing members unchanged.
	/// </summary>
	[ActionAttribute("快捷键/拆除所有出怪口")]
	UI_RemoveAllSpawner,
}

}
