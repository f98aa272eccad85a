/*
 * Declares two enums whose members carry no code of their own. All of their metadata sits in
 * attributes: one Number, Bool or Enum attribute per member, plus optional markers such as
 * ComplexNumber, Overrideable, NotEditable, AllowCache, IsContextLocal and Param. F_Turret groups
 * the turret values and F_UI the UI values, each with its own FieldEnum prefix and ContextFlags
 * value. Members take implicit integers from 0 in declaration order, so inserting or reordering
 * one changes the value of every member after it.
 */
using System;
using DataSystem;
using Utility;
using Utility.AttributeExtension;
using Utility.DataSystem;
using Utility.DataSystem.Attributes;

namespace Fields
{
	[FieldEnum(prefix = "塔/")]
	[ContextFlags(ContextFlags.Turret)]
	public enum F_Turret
	{
		/// <summary>
		/// Many members here set Min = 0. Members without Min, such as AttackInterval_Final, set no
		/// lower bound in their attribute.
		/// </summary>
		[Number("攻击力", 0, Min = 0)]
		[ComplexNumber]
		AttackDamage,

		[Number("暴击率", 0, Min = 0)]
		[ComplexNumber]
		CritChance,

		[Number("暴伤系数", 0, Min = 0)]
		[ComplexNumber]
		CritDamageMulti,	

		[Number("攻击间隔", 0, Min = 0)]
		[ComplexNumber]
		AttackInterval,
		
		/// <summary>
		/// AttackInterval and AttackRange each come as four members: the base value plus _Min, _Max
		/// and _Final variants, all marked ComplexNumber.
		/// </summary>
		[Number("攻击间隔-最小值", 0, Min = 0)]
		[ComplexNumber]
		AttackInterval_Min,
		
		/// <summary>
		/// The _Max variants set InitValue = null instead of a Min, unlike the base and _Min
		/// members, which set Min = 0.
		/// </summary>
		[Number("攻击间隔-最大值", 0, InitValue = null)]
		[ComplexNumber]
		AttackInterval_Max,
		
		[Number("攻击间隔-最终值", 0)]
		[ComplexNumber]
		AttackInterval_Final,

		/// <summary>
		/// Multiplier members such as this one and AdditionalAttackMultiplier start at InitValue =
		/// 1 rather than 0.
		/// </summary>
		[Number("攻速变慢系数", 0, InitValue = 1)]
		AttackSpeedSlowerMultiplier,

		[Number("攻击次数", 0, Min = 0)]
		[ComplexNumber]
		AttackCount,

		/// <summary>
		/// AttackRange and EffectRange are the only members in this file with a Max, bounded from
		/// -1 to 20.
		/// </summary>
		[Number("攻击范围", 0, Min = -1, Max = 20)]
		[ComplexNumber]
		AttackRange,

		[Number("攻击范围-最小值", 0, Min = 0)]
		[ComplexNumber]
		AttackRange_Min,

		[Number("攻击范围-最大值", 0, InitValue = null)]
		[ComplexNumber]
		AttackRange_Max,

		[Number("攻击范围-最终值", 0)]
		[ComplexNumber]
		AttackRange_Final,

		/// <summary>
		/// CannotAttackRange starts at -1, the same value as the lower bound of AttackRange.
		/// </summary>
		[Number("禁止攻击范围", 0, InitValue = -1)]
		CannotAttackRange,

		[Number("效果范围", 0, Min = -1, Max = 20)]
		[ComplexNumber]
		EffectRange,

		[Number("最大目标数", 0, Min = 0)]
		[ComplexNumber]
		AttackMaxTargets,

		[Bool("可以攻击全体", 0)]
		[Overrideable]
		Turret_CanAttackAllTargets,
		
		[Number("火力集中等级", 0, Min = 0)]
		[ComplexNumber]
		Turret_AttackConcentration,

		[Number("酸蚀伤害", 0, Min = 0)]
		[ComplexNumber]
		AcidDamage,

		[Number("装备槽", 0, Min = 0)]
		[ComplexNumber]
		EquimentSlot,
		
		[Number("溅射伤害系数", 0, Min = 0)]
		Turret_SplashDamageMulti,
		
		[Number("溅射范围", 0, Min = 0)]
		Turret_SplashRadius,
		
		/// <summary>
		/// The Enum members take their value type from nested enums of Building_TurretSetting, and
		/// all of them share the same Composition flags.
		/// </summary>
		[Enum("索敌类型", typeof(Building_TurretSetting.TargetingTypes), 0)]
		[Composition(FieldComposition.DefaultValue | FieldComposition.IsInInspector)]
		AttackTargetingType,

		[Enum("次要索敌类型", typeof(Building_TurretSetting.TargetingTypes), 0)]
		[Composition(FieldComposition.DefaultValue | FieldComposition.IsInInspector)]
		SecondaryAttackTargetingType,
		
		[Enum("攻击范围类型", typeof(Building_TurretSetting.RangeTypes), 0)]
		[Composition(FieldComposition.DefaultValue | FieldComposition.IsInInspector)]
		AttackRangeType,
		
		[Enum("效果范围类型", typeof(Building_TurretSetting.RangeTypes), 0)]
		[Composition(FieldComposition.DefaultValue | FieldComposition.IsInInspector)]
		EffectRangeType,

		[Enum("攻击类型", typeof(Building_TurretSetting.AttackTypes), 0)]
		[Composition(FieldComposition.DefaultValue | FieldComposition.IsInInspector)]
		AttackType,

		[Bool("可攻击地面", 0)]
		[Overrideable]
		CanTargetGroundUnit,

		[Bool("可攻击空中", 0)]
		[Overrideable]
		CanTargetAerialUnit,

		[Bool("锁定目标", 0)]
		[Overrideable]
		AttackLockOnTarget,
		
		[Number("额外攻击力系数", 0, InitValue = 1)]
		AdditionalAttackMultiplier,
		
		[Number("装备效果系数", 0, InitValue = 1)]
		EquipmentOmniMulti,
		
		[Number("地图物件效果系数", 0, InitValue = 1)]
		Turret_MapObjectEffectMulti,
		
		[Bool("被地图效果影响", 0)]
		[Overrideable]
		Turret_IsAffectedByMapObject,
		
		[Number("攻击子间隔", 0)]
		AttackSubInterval,
		
		[Bool("攻击力锁定最大值", 0)]
		AttackDamageLockOnMaximumLevel,

		[Number("特效等级", 0)]
		EffectLevel,
		
		[Number("特效-命中效果大小", 0, InitValue = 1)]
		Turret_OnHitVFXSize,
		
		[Bool("强酸可以暴击", 0)]
		[Overrideable]
		Turret_AcidCanCrit,
		
		[Bool("禁止溅射", 0)]
		Turret_CannotSplash,

		/// <summary>
		/// The four _Battle members are marked NotEditable, unlike the other members.
		/// </summary>
		[Number("攻击次数-战斗", 0)]
		[NotEditable]
		Turret_AttackCount_Battle,

		[Number("伤害次数-战斗", 0)]
		[NotEditable]
		Turret_DamageCount_Battle,

		[Number("击杀次数-战斗", 0)]
		[NotEditable]
		Turret_KillCount_Battle,

		[Number("伤害总量-战斗", 0)]
		[NotEditable]
		Turret_DamageSum_Battle,

		[Number("攻击范围内目标数量", 0)]
		Turret_TargetsCountInRange,

		/// <summary>
		/// The surrounding passage and turret counts and Turret_HasUpgrade are the members marked
		/// AllowCache(false).
		/// </summary>
		[Number("周围通道数量-1", 0)]
		[AllowCache(false)]
		Turret_SurroundingPassageCount_1,

		[Number("周围通道数量-2", 0)]
		[AllowCache(false)]
		Turret_SurroundingPassageCount_2,

		[Number("周围塔数量-1", 0)]
		[AllowCache(false)]
		Turret_SurroundingTurretCount_1,
		
		[Number("周围塔数量-2", 0)]
		[AllowCache(false)]
		Turret_SurroundingTurretCount_2,
		
		[Number("周围塔数量最大值-1", 0)]
		[AllowCache(false)]
		Turret_SurroundingTurretMaxCount_1,
		
		[Number("周围塔数量最大值-2", 0)]
		[AllowCache(false)]
		Turret_SurroundingTurretMaxCount_2,
		
		[Number("目标所处范围", 0)]
		Turret_TargetRange,

		[Number("装备数量", 0)]
		Turret_EquipmentCount,

		[Bool("是基础塔", 0)]
		Turret_IsBaseTurret,

		[Bool("是合成塔", 0)]
		Turret_IsSyntheticTurret,

		[Bool("是DPS第一", 0)]
		Turret_IsDPSRankOne,
		
		[Bool("有升级目标", 0)]
		[AllowCache(false)]
		Turret_HasUpgrade,

		[Bool("正在冷却", 0)]
		Turret_IsCooling,

		[Bool("伤害暴击了", 0)]
		Turret_DamageIsCrit,
		
		[Number("溅射面积", 0)]
		Turret_SplashArea,
		
		[Bool("共享装备", 0)]
		Turret_ShareEquipment,
		
		/// <summary>
		/// The second attribute argument is 1 only where a Param attribute follows, here and on
		/// Turret_HasStatus, matching one parameter at index 0.
		/// </summary>
		[Number("指定装备数量", 1)]
		[Param(0, "装备名", typeof(EquipmentSetting), null)]
		Turret_TargetEquipmentCount,

		/// <summary>
		/// The Turret_Target_ members, Turret_IsCalculatingDamage and Turret_HasStatus carry
		/// IsContextLocal.
		/// </summary>
		[Number("目标/目标方位相对移动方向", 0)]
		[IsContextLocal]
		Turret_Target_TargetLocationAgainstTargetMoveDir,
		
		[Number("目标/建筑朝向相对移动方向", 0)]
		[IsContextLocal]
		Turret_Target_BuildingOrientationAgainstTargetMoveDir,

		[Number("目标/命中次数", 0)]
		[IsContextLocal]
		Turret_Target_HitCount,

		[Bool("正在计算伤害", 0)]
		[IsContextLocal]
		Turret_IsCalculatingDamage,

		[Bool("拥有状态", 1)]
		[IsContextLocal]
		[Param(0, "状态设定", typeof(StatusSetting), null)]
		Turret_HasStatus,
		
		[Number("命中特效缩放系数", 0, InitValue = 1)]
		Turret_HitVFXScaleMultiplier,
	}
	
	/// <summary>
	/// F_UI members carry only a Number or Bool attribute, with Min = 0 on every Number member.
	/// </summary>
	[FieldEnum(prefix = "UI/")]
	[ContextFlags(ContextFlags.UI)]
	public enum F_UI
	{
		[Number("距离上次关闭游戏的时间", 0, Min = 0)]
		UI_TimeSinceLastCloseApplication,
		
		[Number("距离上一句话出现的时间", 0, Min = 0)]
		UI_TimeSinceLastShowDialogueEntry,
		
		[Number("玩家未进行建设操作时间", 0, Min = 0)]
		UI_AFKTime,
		
		[Number("玩家获得装备的数量", 0, Min = 0)]
		UI_EquipmentGainCount,

		[Number("怪物击杀总数", 0, Min = 0)]
		UI_MonsterKillTotalCount,

		[Bool("上一关是否成功", 0)]
		UI_IsLastBattleSucceed,

		[Number("距离进入游戏的时间", 0, Min = 0)]
		UI_TimeSinceEnterGame,
		
		[Number("上一句话的文本", 0, Min = 0)]
		UI_LastShowDialogueEntry,
		
		[Number("剩余抽卡次数", 0, Min = 0)]
		UI_RemainDrawCardCount,

		[Bool("手卡是否有平台卡片", 0)]
		UI_HasPlatformCardInHand,

		[Bool("手卡是否有核心卡片", 0)]
		UI_HasCoreCardInHand,

		[Bool("手卡是否有出怪口卡片", 0)]
		UI_HasSpawnerCardInHand,

		[Bool("手卡是否有塔卡片", 0)]
		UI_HasTurretCardInHand,

		[Bool("鼠标是否悬停在掉落等级", 0)]
		UI_HasMouseRollOverDropLevel,

		[Bool("是否启用教学", 0)]
		UI_EnableTeach,

		[Bool("正在拿取补给", 0)]
		UI_SupplyIsUnderTaking,
	}
}
