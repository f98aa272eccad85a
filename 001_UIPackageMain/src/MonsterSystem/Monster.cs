/*
 * Runs one pooled enemy unit in a battle. Spawn takes an instance from the pool and fills in its
 * setting, terrain, master link and path, and the pool callbacks then reset HP, acid, statuses and
 * visuals. Per-frame work is split into OnFrameStart, Update_Move, the Update_Check methods and
 * Update_Graphic. Hits come in through RecieveDamage and stacked acid through TryActivateAcid;
 * both lower HP, and Update_CheckAlive later turns HP at or below zero into Kill and a scheduled
 * despawn. The nested FieldContext serves monster values to the data-field system and carries out
 * configured actions and events on the monster.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fields;
using UnityEngine;
using FairyGUI;
using BuildingSystem;
using CombatSystem;
using Utility.PoolSystem;
using Utility;
using Utility.Math;
using DataSystem;
using TerrainSystem;
using UISystem;
using Utility.DataSystem;
using Utility.Random;
using StatusSystem;
using Statistics;

namespace MonsterSystem {
public class Monster : MonoBehaviour, IPoolCallbackFull, IDataFieldContextOwner {
    #region 状态
    /// <summary>
    /// Kill and Update_CheckPathEnd set this to false, and the OnSpawn callback sets it back to
    /// true. Kill returns early when it is already false, so a monster is killed only once per
    /// pooled life.
    /// </summary>
    public bool Alive { get; private set; } = true;
    #endregion
    #region 时间相关
    /// <summary>
    /// Seconds of battle time between a normal Kill and the despawn. Kill adds it to Battle.Time to
    /// get DespawnTime, unless despawnImmediately is set.
    /// </summary>
    const float despawnDelay = 1;
    /// <summary>
    /// 怪物存在时间
    /// </summary>
    public float Time { get; private set; }
    /// <summary>
    /// 怪物移除时间. -1: 未计划移除.
    /// </summary>
    public float DespawnTime { get; private set; } = -1;
    #endregion
    #region 数据相关
    public MonsterSetting Setting { get; private set; }
    public FieldContext Context { get; private set; }
    IDataFieldContext IDataFieldContextOwner.Context => Context;

    /// <summary>
    /// These backing values are used only while HP_UseMaster is false. While a minion shares its
    /// master's HP, reads and writes go to the master instead.
    /// </summary>
    decimal _hp;
    decimal _hp_max;
    decimal _acidburn;

    /// <summary>
    /// While HP_UseMaster is true, both get and set go to the master's HP. Any damage, regain or
    /// SetHP action on such a minion therefore changes the master's pool.
    /// </summary>
    public decimal HP {
        get => HP_UseMaster ? Master.Component.HP : _hp;
        private set {
            if (HP_UseMaster)
                Master.Component.HP = value;
            else
                _hp = value;
        }
    }
    public decimal HP_Max {
        get => HP_UseMaster ? Master.Component.HP_Max : _hp_max;
        private set {
            if (HP_UseMaster)
                Master.Component.HP_Max = value;
            else
                _hp_max = value;
        }
    }
    /// <summary>
    /// A zero maximum gives 0 instead of a division by zero. For example, HP 30 with HP_Max 120
    /// gives 0.25.
    /// </summary>
    public decimal HP_Proportion => HP_Max == 0 ? 0 : HP / HP_Max;
    /// <summary>
    /// Both the spawn flag and a master that evaluates as present are needed. If the master
    /// reference no longer resolves, the minion falls back to its own _hp and _hp_max.
    /// </summary>
    public bool HP_UseMaster => HP_TryUseMaster && Master;
    public bool HP_TryUseMaster { get; private set; }
    /// <summary>
    /// 酸性积累, 向上取整
    /// </summary>
    public decimal AcidBurn {
        get => _acidburn;
        // Every write is rounded up. For example, adding 2.1 to 3 stores 6, because 5.1 rounds up
        // to 6.
        private set => _acidburn = Math.Ceiling(value);
    }
    /// <summary>
    /// These stats are read from the field context on every access. OnFrameStart calls
    /// Context.ClearCache_Values, so any cached values are dropped once per frame.
    /// </summary>
    public float Speed => Context.GetValue(F_Monster.Monster_Speed).AsFloat();
    public int Damage => Context.GetValue(F_Monster.Monster_Damage).AsInt();
    public bool IsGroundUnit => Context.GetValue(F_Monster.Monster_IsGroundUnit).AsBool();
    public bool IsAerialUnit => Context.GetValue(F_Monster.Monster_IsAerialUnit).AsBool();

    /// <summary>
    /// Monster-scoped data context. It answers Monster_ field queries from live monster state, adds
    /// the setting and its Effectors as field sources and the setting's EventActions as listeners,
    /// includes active statuses as sub-contexts, and carries out Actions_Monster actions on the
    /// monster.
    /// </summary>
    public class FieldContext : DataFieldContext {

        Game game;
        Monster monster;

        public FieldContext(Monster monster)
        {
            this.monster = monster;
            // The game is captured when the context is built. The context is built once in Awake,
            // so it keeps that game for the pooled object's whole life.
            this.game = Main.Game;
        }

        public override string Name => $"Monster: {monster.Setting.SettingName}";

        /// <summary>
        /// Scratch value used to pass a number into an event and get it back. The caller writes it,
        /// invokes the event, handlers read it through Monster_EventParam or overwrite it with
        /// Monster_SetEventParam, the caller reads it back, and then resets it to 0.
        /// </summary>
        public decimal EventParam { get; set; } = 0;

        protected override void CollectContexts(int contextFlag, FieldContexts contexts)
        {
            base.CollectContexts(contextFlag, contexts);
            // After adding the game context, the context of every other monster is removed from
            // the collected set. Field lookups for this monster therefore never pick up another
            // monster's values.
            contexts.Add(game, true);
            contexts.Remove(dataFieldContext => dataFieldContext is FieldContext && dataFieldContext != this);
        }

        protected override void GetSubContexts(FieldContexts contexts)
        {
            // Each active status takes part as a sub-context, so status fields feed into this
            // monster's values.
            contexts.Add((IEnumerable<IDataFieldContextOwner>)monster.StatusStorage.Statuses, true);
        }

        protected override DataValue GetData(FieldQuery fieldQuery, out bool isInterested)
        {
            // Every listed key counts as handled. Only the default branch lets the base class
            // decide isInterested.
            isInterested = true;

            switch (fieldQuery.Setting.ResultKey) {
                case nameof(F_Monster.Monster_HPProportion):
                    return monster.HP_Proportion;
                case nameof(F_Monster.Monster_HP):
                    return monster.HP;
                case nameof(F_Monster.Monster_AcidLevel):
                    return monster.AcidBurn;
                case nameof(F_Monster.Monster_BattleTime):
                    return monster.Time;
                case nameof(F_Monster.Monster_MovedDistance):
                    return monster.PathPos.DistanceFromStart;
                case nameof(F_Monster.Monster_RemainingDistance):
                    return monster.PathPos.DistanceRemain;
                case nameof(F_Monster.Monster_Master_Exist):
                    return monster.Master != null;
                case nameof(F_Monster.Monster_Master_HP):
                    // With no master component these queries return 0 instead of a master value.
                    return monster.Master.Component?.HP ?? 0;
                case nameof(F_Monster.Monster_Master_Acid):
                    return monster.Master.Component?.AcidBurn ?? 0;
                case nameof(F_Monster.Monster_Master_Speed):
                    return monster.Master.Component?.Speed ?? 0;
                case nameof(F_Monster.Monster_Master_MinionCount_IndexLessThenSelf):
                    // Counts the master's living minions whose index is lower than this one. For
                    // example, with siblings 0, 1 and 2 and sibling 0 dead, minion 2 gets 1.
                    return monster.Master.Component?.GetMinionCount(m => m.MinionIndex < monster.MinionIndex) ?? 0;
                case nameof(F_Monster.Monster_MinionCount):
                    return monster.GetMinionCount();
                case nameof(F_Monster.Monster_Tile_IsEdge):
                    // Both tile queries use Coord, which is derived from the current world
                    // position, not from the path node.
                    return game.Terrain.IsEdge(monster.Coord);
                case nameof(F_Monster.Monster_Tile_IsPathFork):
                    return monster.IsCoordPathFork(monster.Coord);
                case nameof(F_Monster.Monster_FromLastSpawner):
                    return monster.FromLastSpawner;
                case nameof(F_Monster.Monster_IsTurning):
                    return monster.IsTurning;
                case nameof(F_Monster.Monster_EventParam):
                    return EventParam;
                default:
                    return base.GetData(fieldQuery, out isInterested);
            }
        }

        protected override void CollectFieldSources(FieldSources sources)
        {
            base.CollectFieldSources(sources);
            sources.Add(monster.Setting);
            sources.Add((IEnumerable<IFieldSource>)monster.Setting.Effectors);
        }

        protected override void CollectEventListeners(FieldEventListeners listeners)
        {
            base.CollectEventListeners(listeners);
            listeners.Add((IEnumerable<IFieldEventListener>)monster.Setting.EventActions);
        }

        protected override void OnEvent(FieldEvent e, out bool isInterested)
        {
            isInterested = true;

            switch (e.Setting.Key) {
                // The per-second battle event goes to TryActivateAcid_OnSecond. That method only
                // deals acid when AcidActivateMode is above zero.
                case nameof(Events_Game.Game_Battle_OnSecond):
                    monster.TryActivateAcid_OnSecond();
                    break;
                default:
                    base.OnEvent(e, out isInterested);
                    break;
            }
        }

        protected override void PerformAction(FieldAction fieldAction, out bool isInterested)
        {
            isInterested = true;

            var parameters = fieldAction.Parameters;

            switch (fieldAction.Setting.Key) {
                case nameof(Actions_Monster.Monster_SetMasterPositionHeightOffset):
                    // Only the height of an existing offset is changed. Update_Move applies that y
                    // value as the UI panel's local height, not as a world position.
                    if (monster.MasterPositionOffset != null)
                        monster.MasterPositionOffset = monster.MasterPositionOffset.Value.SetY(parameters[0].AsFloat());
                    break;
                case nameof(Actions_Monster.Monster_SetHP):
                    // The value goes through the HP setter, so on a shared-HP minion it sets the
                    // master's HP. It is not clamped to HP_Max.
                    monster.HP = parameters[0].AsNumber();
                    break;
                case nameof(Actions_Monster.Monster_InvokeAcid):
                    monster.TryActivateAcid();
                    break;
                case nameof(Actions_Monster.Monster_ApplyAcid):
                    // The value is added through the AcidBurn setter, so the result is rounded up.
                    monster.AcidBurn += parameters[0].AsNumber();
                    break;
                case nameof(Actions_Monster.Monster_AddStatus): {
                    // Parameters are the status key, the duration and the potency.
                    var status = SettingCenter.GetSetting<DataSystem.StatusSetting>(parameters[0].AsString());
                    monster.StatusStorage.Add(status, parameters[1].AsFloat(), parameters[2].AsNumber());
                    break;
                }
                case nameof(Actions_Monster.Monster_RemoveStatus): {
                    var status = SettingCenter.GetSetting<DataSystem.StatusSetting>(parameters[0].AsString());
                    monster.StatusStorage.Remove(status);
                    break;
                }
                case nameof(Actions_Monster.Monster_Suicide):
                    // Passing suicide: true means Kill skips the OnKill credit to recent damage
                    // sources.
                    monster.Kill(suicide: true);
                    break;
                case nameof(Actions_Monster.Monster_Move):
                    monster.MoveAlongPath(parameters[0].AsFloat());
                    break;
                // Spawns two monsters of the given setting as minions at the current tile, placed
                // along the master's sub-path by parameters 1 and 2, and then kills this monster.
                // SpawnParam is a struct passed by value, so changing masterPathOffset between the
                // calls only affects the second spawn.
                case nameof(Actions_Monster.Monster_SpawnMonster_Split): {
                    if (SettingCenter.GetSetting<DataSystem.MonsterSetting>(parameters[0].AsString()) is MonsterSetting setting) {
                        var spawnParam = new SpawnParam() {
                            masterRef = monster.UPRef,
                        };
                        // The Kill that follows only schedules a despawn one delay later, so the
                        // master reference is still alive while both minions read its path.
                        spawnParam.masterPathOffset = parameters[1].AsFloat();
                        game.Battle.SpawnMonster(setting, monster.Coord, spawnParam);
                        spawnParam.masterPathOffset = parameters[2].AsFloat();
                        game.Battle.SpawnMonster(setting, monster.Coord, spawnParam);
                        monster.Kill(suicide: true);
                    }
                    break;
                }
                // The body is spawned at the path's start tile with no path offset, so it gets its
                // own terrain path from that tile. It shares the master's HP when parameter 1 is
                // above zero.
                case nameof(Actions_Monster.Monster_SpawnMonster_Body): {
                    if (SettingCenter.GetSetting<DataSystem.MonsterSetting>(parameters[0].AsString()) is MonsterSetting setting) {
                        bool useMasterHP = parameters[1].AsNumber() > 0;
                        var spawnParam = new SpawnParam() {
                            masterRef = monster.UPRef,
                            useMasterHP = useMasterHP,
                        };
                        game.Battle.SpawnMonster(setting, monster.Path.StartCoord, spawnParam);
                    }
                    break;
                }
                // The offset is built as x from parameter 1, y from parameter 3 and z from
                // parameter 2. A non-null masterPosOffset makes Position_UseMaster true, so the
                // body follows the master's position and shares its path.
                case nameof(Actions_Monster.Monster_SpawnMonster_Body_2): {
                    if (SettingCenter.GetSetting<DataSystem.MonsterSetting>(parameters[0].AsString()) is MonsterSetting setting) {
                        var spawnParam = new SpawnParam() {
                            masterRef = monster.UPRef,
                            masterPosOffset = new Vector3(parameters[1].AsFloat(), parameters[3].AsFloat(), parameters[2].AsFloat()),
                        };
                        game.Battle.SpawnMonster(setting, monster.Path.StartCoord, spawnParam);
                    }
                    break;
                }
                // The minion starts at this monster's tile and is moved parameter 1 units along a
                // sub-path split from the master's current position.
                case nameof(Actions_Monster.Monster_SpawnMonster_Minion): {
                    if (SettingCenter.GetSetting<DataSystem.MonsterSetting>(parameters[0].AsString()) is MonsterSetting setting) {
                        var spawnParam = new SpawnParam() {
                            masterRef = monster.UPRef,
                            masterPathOffset = parameters[1].AsFloat(),
                        };
                        game.Battle.SpawnMonster(setting, monster.Coord, spawnParam);
                    }
                    break;
                }
                case nameof(Actions_Monster.Monster_ApplyStatusToNearbyTurrets): {
                    // Parameters are the tile range, the status key, the duration and the potency.
                    // This monster is passed as the status source for every turret found.
                    int range = parameters[0].AsInt();
                    var status = SettingCenter.GetSetting<DataSystem.StatusSetting>(parameters[1].AsString());
                    float duration = parameters[2].AsFloat();
                    decimal potency = parameters[3].AsNumber();
                    foreach (var turret in game.Terrain.Data.GetTurretsInRange(monster.Coord, range))
                        turret.StatusStorage.Add(status, duration, potency, monster);
                    break;
                }
                case nameof(Actions_Monster.Monster_TryMergeOtherMonster):
                    // Every other living monster on the same tile is killed without kill credit,
                    // and OnMergeOtherMonster fires once for each one merged.
                    foreach (var monsterRef in game.Battle.Monsters_Living) {
                        if (monsterRef.Component is Monster other && other != monster && other.Coord == monster.Coord) {
                            other.Kill(suicide: true);
                            this.InvokeEvent(Events_Monster.Monster_OnMergeOtherMonster);
                        }
                    }
                    break;
                case nameof(Actions_Monster.Monster_SetEventParam):
                    EventParam = parameters[0].AsNumber();
                    break;
                case nameof(Actions_Monster.Monster_KillAllMinions):
                    // Only minions that resolve to a living Monster are killed, all without kill
                    // credit.
                    foreach (var _minion in monster.MinionList) {
                        if (_minion.Component is Monster minion && minion.Alive) {
                            minion.Kill(suicide: true);
                        }
                    }
                    break;
                case nameof(Actions_Monster.Monster_KillMinion_ByIndex): {
                    int index = parameters[0].AsInt();
                    // Acts only when the entry at that index resolves to a Monster that is still
                    // alive. Otherwise nothing happens.
                    if (monster.MinionList.TryGet(index, ListEX.ClampOption.None) is { Component: Monster minion } && minion.Alive) {
                        minion.Kill(suicide: true);
                    }
                    break;
                }
                case nameof(Actions_Monster.Monster_SwitchImage):
                    // SwitchImage clamps the index to the controller's page range.
                    monster.SwitchImage(parameters[0].AsInt());
                    break;
                case nameof(Actions_Monster.Monster_SpawnEffect): {
                    // Only the first VFX entry of the named turret VFX setting is used. An unknown
                    // key or an empty list spawns nothing.
                    var setting = SettingCenter.GetSetting<TurretGeneralVFXSetting>(parameters[0].AsString());
                    float durationTime = parameters[1].AsFloat();
                    var vfxSetting = setting?.VFXSettings.FirstOrDefault();
                    if (vfxSetting == null)
                        break;
                    var effectRef = PoolManager.Spawn(vfxSetting.Hit_Effect, item => {
                        var is_SpawnPoint_IsRandom = vfxSetting?.Is_HitEffect_SpawnPoint_IsRandom ?? true;
                        var is_SetMonsterAsParent = vfxSetting?.Is_HitEffect_SetMonsterAsParent ?? true;
                        // A random spawn point uses HitPos, which adds the offset from the last
                        // Refresh_HitPosOffset call to the monster's position.
                        var spawnPoint = is_SpawnPoint_IsRandom ? monster.HitPos : monster.transform.position;
                        if (is_SetMonsterAsParent) {
                            var go = item.gameObject;
                            // An effect parented to the monster is also returned to the pool by
                            // OnDespawn, which despawns every pooled child.
                            go.transform.SetParent(monster.transform);
                            go.transform.position = spawnPoint;
                        } else {
                            item.gameObject.transform.position = spawnPoint;
                        }
                        var gameCamera = Main.Game.GameCamera;      // 挨打特效取摄像机Forward的反方向
                        // The effect faces against the camera's forward direction, the same way
                        // the monster itself is turned in Update_Graphic.
                        var rotation = Quaternion.LookRotation(-gameCamera.transform.forward, Vector3.up);
                        item.gameObject.transform.rotation = rotation;
                    });
                    // The effect is despawned after parameter 1 seconds.
                    SingletonBehaviour<TimedObjectsManager>.Inst.TimedDespawn(effectRef, durationTime);
                    break;
                }
                case nameof(Actions_Monster.Monster_ApplyStatusToMonstersInRange): {
                    int range = parameters[0].AsInt();
                    var status = SettingCenter.GetSetting<DataSystem.StatusSetting>(parameters[1].AsString());
                    float duration = parameters[2].AsFloat();
                    decimal potency = parameters[3].AsNumber();
                    // Builds a circle range table of the given radius. FindMonstersInRange fills
                    // the pooled buffer with the other monsters inside it, and the using block
                    // disposes the buffer afterwards.
                    var rangeTable = RangeTableData.GetRangeSet(Building_TurretSetting.RangeTypes.Circle, range);
                    using (var monstersInRange = BufferSet<Monster>.Spawn()) {
                        monster.FindMonstersInRange(game, monstersInRange, rangeTable);
                        foreach (var _monster in (HashSet<Monster>)monstersInRange) 
                            _monster.StatusStorage.Add(status, duration, potency, monster);
                    }
                    break;
                }
                default:
                    base.PerformAction(fieldAction, out isInterested);
                    break;
            }
        }
    }
    /// <summary>
    /// 将怪物已承受伤害减少到实际伤害
    /// </summary>
    /// <remarks>
    /// 怪物伤害接收阶段. 在伤害计算并通知伤害来源、伤害经倍乘方式类型区分后，输入伤害，处理伤害吸收后传出实际伤害值.
    /// </remarks>
    public Damage RecieveDamage(Damage dmg, bool invokeEvent = true)
    {
        // actualDamage is a field reused across calls, so it is reset before each hit is
        // processed.
        actualDamage = default;
        // Normal damage and acid damage are handled separately. A single hit can carry both.
        if (dmg.damage > 0) {
            decimal absorb;
            {
                absorb = Context.GetValue(F_Monster.Monster_DamageAbsorption).AsNumber();        // 怪物基本防御力减免伤害
            }
            // For example, 10 damage with an absorption of 0.75 gives 7.5, which rounds up to 8.
            decimal damage = Math.Ceiling(dmg.damage * absorb);    // 向上取整
            #region 伤害吸收后事件
            // PreSufferingDamage handlers can rewrite EventParam, and the value read back becomes
            // the damage that is actually applied.
            if (invokeEvent) {
                Context.EventParam = damage;
                Context.InvokeEvent(Events_Monster.Monster_PreSufferingDamage);
                damage = Context.EventParam;
                Context.EventParam = 0;
            }
            #endregion

            actualDamage.damage = damage;
            // HP may drop below zero here. Death is only decided later by Update_CheckAlive.
            HP -= damage;

            if (invokeEvent) {
                // Only hits with events enabled are recorded. The list is cleared in OnFrameStart,
                // so Kill only credits sources that hit during the current frame.
                currentDamages.Add(dmg);
            }
            if (invokeEvent) {
                Context.EventParam = damage;
                Context.InvokeEvent(Events_Monster.Monster_OnSufferingDamage);
                Context.EventParam = 0;
            }
            // The damage number is shown whether or not events were invoked.
            UIManager.ShowDamageNumber(this, damage, dmg.isCrit ? DamageNumberType.Critical : DamageNumberType.Normal);
        }
        if (dmg.acidDamage > 0) {
            decimal absorb;
            {
                absorb = Context.GetValue(F_Monster.Monster_AcidAbsorption).AsNumber();           // 怪物酸性伤害抗性
            }
            // For example, 3 acid damage with an acid absorption of 0.5 gives 1.5, which rounds up
            // to 2 and is added to AcidBurn.
            decimal acidDamage = Math.Ceiling(dmg.acidDamage * absorb);    // 向上取整
            actualDamage.acidDamage = acidDamage;
            AcidBurn += acidDamage;
            if (invokeEvent) {
                currentAcidDamages.Add(dmg);
            }
            // Unlike the damage events, OnGainAcid fires even when invokeEvent is false.
            Context.EventParam = acidDamage;
            Context.InvokeEvent(Events_Monster.Monster_OnGainAcid);
            Context.EventParam = 0;
        }
        return actualDamage;
    }
    /// <summary>
    /// Holds the result of the latest RecieveDamage call and is overwritten on each call.
    /// </summary>
    private Damage actualDamage;
    // 并入至当前伤害的伤害, 投射物击中时, 当作伤害收录列表的来源
    List<Damage> currentDamages = new List<Damage>();
    // 酸性伤害
    List<Damage> currentAcidDamages = new List<Damage>();
    // 怪物受到酸性伤害.
    public void TryActivateAcid()
    {
        // 有酸性积累
        if (AcidBurn > 0) {
            // Each activation deals damage scaled by the whole stack and then removes one stack.
            // For example, AcidBurn 5 with absorption 0.5 deals ceil(2.5) = 3 damage and leaves 4.
            decimal absorb;
            {
                absorb = Context.GetValue(F_Monster.Monster_AcidDamageAbsorption).AsNumber();     // 怪物酸性伤害抵抗力(施加酸伤触发时计算)
            }
            decimal damage = Math.Ceiling(AcidBurn * absorb);   // 酸伤向上取整
            HP -= damage;
            AcidBurn--;
            // When the stack runs out, the recorded acid hits are cleared before the damage number
            // and event for this activation are processed.
            if (AcidBurn <= 0) {     // 酸性归零时, 伤害结算前调用事件
                AcidBurn = 0;
                OnAcidCleared();
            }
            // With zero damage, for example an absorption of 0, a stack is still removed, but no
            // number, statistic or event is produced.
            if (damage > 0) {
                UIManager.ShowDamageNumber(this, damage, DamageNumberType.Acid);
                // Adds to the battle-wide acid damage statistic.
                Main.Game.Data.BattleData.TotalAcidDamage += damage;
                Context.EventParam = damage;
                Context.InvokeEvent(Events_Monster.Monster_OnTakeAcidDamage);
                Context.EventParam = 0;
            }
        }
    }

    private void OnAcidCleared()
    {
        currentAcidDamages.Clear();
    }

    /// <summary>
    /// Adds a flat regain and then a share of the maximum HP, ignores any negative part, and caps
    /// the total at the maximum. For example, HP 50 of 100 with 5 flat and 0.1 of max gives 65.
    /// </summary>
    public void TryRegainHP()
    {
        decimal hp = HP;
        decimal hpMax = HP_Max;

        if (hp < hpMax) {
            decimal regain;
            {
                regain = Context.GetValue(F_Monster.Monster_HP_Regain).AsNumber();    // 怪物每次恢复生命点数
            }
            hp += regain < 0 ? 0 : regain;
            {
                regain = Context.GetValue(F_Monster.Monster_HP_Regain_OfMaxHP).AsNumber();   // 怪物每次恢复生命上限比例
            }
            regain = hpMax * regain;
            hp += regain < 0 ? 0 : regain;

            if (hp > hpMax)
                hp = hpMax;
        }

        // The value is written back even when no regain was applied. On a shared-HP minion it goes
        // to the master's pool.
        HP = hp;
    }
    #endregion

    #region 其他物体操作接口
    /// <summary>
    /// 可自定义父物体
    /// </summary>
    public UPRef<Monster> Master { get; private set; }
    /// <summary>
    /// When this is true, the Path and PathPos properties forward to the master, and Update_Move
    /// pins the monster to the master's position.
    /// </summary>
    public bool Position_UseMaster => Master && MasterPositionOffset != null;
    public Vector3? MasterPositionOffset { get; set; }
    /// <summary>
    /// Spawn clears this list and appends each new minion to its master's list. Entries are never
    /// removed here, so indices follow spawn order and dead minions keep their slots; readers
    /// filter by Alive.
    /// </summary>
    public List<UPRef<Monster>> MinionList = new List<UPRef<Monster>>();
    public int MinionIndex { get; set; } = -1;
    /// <summary>
    /// With no predicate, every living minion is counted.
    /// </summary>
    public int GetMinionCount(Func<Monster, bool> predict = null)
    {
        int count = 0;
        foreach (var minionRef in MinionList) {
            var minion = minionRef.Component;
            if (minion != null && minion.Alive) {
                if (predict?.Invoke(minion) ?? true)
                    count++;
            }
        }
        return count;
    }
    #endregion
    #region 怪物体型相关
    /// <summary>
    /// 怪物体型
    /// </summary>
    public DataSystem.MonsterSetting.MonsterBodySizes MonsterBodySize => Setting.MonsterBodySize;
    /// <summary>
    /// Looks up the body-size prefab by the enum's integer value.
    /// </summary>
    GameObject MonsterBodySize_Obj =>
        InternalResources.Inst.monsterBodySize_List.TryGet((int)MonsterBodySize);
    BoxCollider MonsterBodySize_Collider =>
        MonsterBodySize_Obj?.GetComponent<BoxCollider>();
    /// <summary>
    /// The Vector2.zero fallback converts to a zero Vector3.
    /// </summary>
    Vector3 MonsterBodySize_Collider_Center =>
        MonsterBodySize_Collider?.center ?? Vector2.zero;
    Vector3 MonsterBodySize_Collider_Size =>
        MonsterBodySize_Collider?.size ?? Vector2.zero;
    Vector3 hitPosOffset;
    public Vector3 HitPos => transform.position + hitPosOffset;
    public Vector3 Refresh_HitPosOffset()
    {
        // Picks a random point in a box that is as wide as the collider's x size, uses the
        // collider center's y as its height extent, has zero depth, and is shifted by the collider
        // center. The result is stored for HitPos.
        hitPosOffset = RandomExtension.GetPosition_UniformCuboid(UnityRandom.Inst,
            x: MonsterBodySize_Collider_Size.x,
            y: MonsterBodySize_Collider_Center.y,
            z: 0,
            offset: MonsterBodySize_Collider_Center);

        return hitPosOffset;
    }
    GameObject DamageNumberRange_Obj =>
        MonsterBodySize_Obj.transform.Find("DamageNumberRange").gameObject;
    BoxCollider DamageNumberRange_Collider =>
        DamageNumberRange_Obj?.GetComponent<BoxCollider>();
    Vector3 DamageNumberRange_Collider_Center =>
        DamageNumberRange_Collider?.center ?? Vector2.zero;
    Vector3 DamageNumberRange_Collider_Size =>
        DamageNumberRange_Collider?.size ?? Vector2.zero;
    public Vector3 Refresh_DamageNumberPosOffset()
    {
        // Uses the x and y size of the DamageNumberRange child's collider. The offset is returned
        // but not stored.
        var offset = RandomExtension.GetPosition_UniformCuboid(UnityRandom.Inst,
            x: DamageNumberRange_Collider_Size.x,
            y: DamageNumberRange_Collider_Size.y,
            z: 0,
            offset: DamageNumberRange_Collider_Center);

        return offset;
    }
    GameObject AcidNumberPointObj =>
        MonsterBodySize_Obj.transform.Find("AcidNumberPoint").gameObject;
    public Vector3 AcidNumberPos =>
        (transform.position + AcidNumberPointObj?.transform.position) ?? Vector3.zero;
    GameObject HeadBarPointObj =>
        MonsterBodySize_Obj.transform.Find("HeadBarPoint").gameObject;
    public Vector3 HeadBarPos =>
        (transform.position + transform.up * HeadBarPointObj?.transform.position.y) ?? Vector3.zero;
    #endregion

    #region 自定义组件
    BoxCollider monsterCollider;
    /// <summary>
    /// 仅限自制怪物碰撞体组件
    /// </summary>
    public BoxCollider MonsterCollider {
        get {
            // The BoxCollider is fetched lazily. Every read or write reapplies the body-size
            // center and size.
            monsterCollider = monsterCollider ?? GetComponent<BoxCollider>();
            monsterCollider.center = MonsterBodySize_Collider_Center;
            monsterCollider.size = MonsterBodySize_Collider_Size;
            return monsterCollider;
        }
        set {
            monsterCollider = value;
            monsterCollider.center = MonsterBodySize_Collider_Center;
            monsterCollider.size = MonsterBodySize_Collider_Size;
        }
    }
    #endregion

    #region 寻路相关
    public Path Path {
        get => Position_UseMaster ? Master.Component.Path : _path;
        // While Position_UseMaster is true, writes are ignored and do not reach the master.
        set {
            if (!Position_UseMaster)
                _path = value;
        }
    }
    Path _path;

    public Path.Position PathPos {
        get => Position_UseMaster ? Master.Component.PathPos : _pathpos;
        set {
            // Same rule as Path: while the master drives position, writes are discarded.
            if (!Position_UseMaster)
                _pathpos = value;
        }
    }
    Path.Position _pathpos;
    public TerrainObject.PathfinderTypes PathfinderType => Setting.PathfinderType;
    #endregion

    #region 移动相关
    /// <summary>
    /// Computed from the world position on every access, so it follows whatever moved the transform
    /// last.
    /// </summary>
    public Vector2Int Coord => Terrain.PositionToCoord(transform.position);
    public Vector2 MoveDirection => PathPos.Dir;
    public bool IsTurning { get; private set; }
    /// <summary>
    /// Extra height added in MoveAlongPath on top of the setting's PathAltitude. Spawn places the
    /// monster with PathAltitude only.
    /// </summary>
    static float GlobalPathAltitude => 0.05f;
    #endregion
    public TerrainObject Terrain { get; private set; }
    StatusStorage statusStorage;
    public StatusStorage StatusStorage => statusStorage;
    public bool FromLastSpawner { get; set; }

    #region 酸性伤害激活模式
    /// <summary>
    /// At 0, acid fires each time a path node is passed, in Update_Move and OnMasterPassCenter.
    /// Above 0, it fires on the per-second battle event. Below 0, neither path deals acid.
    /// </summary>
    static int AcidActivateMode =>
        Main.Game.Context.GetValue(F_Game.Game_AcidActivateMode).AsInt();
    #endregion

    #region 对象池相关
    UnityPoolItem poolItem;
    public UPRef<Monster> UPRef { get; private set; }

    /// <summary>
    /// 从对象池生成怪物
    /// </summary>
    public static UPRef<Monster> Spawn(Game_Battle battle, MonsterSetting setting, Vector2Int coord, SpawnParam spawnParam = default)
    {
        // A null setting spawns nothing and returns a default reference.
        if (setting == null)
            return default;

        return PoolManager.Spawn(InternalResources.Prefab_Monster, item => {
            var monster = item.GetComponent<Monster>();
            monster.Setting = setting;
            monster.Terrain = battle.Terrain;
            monster.FromLastSpawner = spawnParam.fromLastSpawner;
            // Clears state left over from the pooled object's previous life.
            monster.MinionList.Clear();
            // The offset is cleared before paths are assigned, so Position_UseMaster is false and
            // the Path and PathPos writes below reach this monster's own fields. The offset from
            // spawnParam is applied afterwards.
            monster.MasterPositionOffset = null;

            var master = spawnParam.masterRef.Component;
            if (master) {
                monster.Master = spawnParam.masterRef;
                // The index is the master's list length before the add, so the first minion gets
                // 0.
                monster.MinionIndex = master.MinionList.Count;
                master.MinionList.Add(item.PooledRef.GetComponent<Monster>());
                if (spawnParam.masterPathOffset != null) {
                    // The sub-path starts from the master's current path position. The minion then
                    // moves by the master's distance past its last node plus the offset; for
                    // example, 0.3 plus 1 gives 1.3.
                    monster.Path = master.Path.SpawnSubPath(master.PathPos);
                    monster.PathPos = monster.Path != null ? monster.Path.NewPosition() : default;
                    monster.MoveAlongPath(master.PathPos.DistanceFromLastCoord + spawnParam.masterPathOffset.Value);
                } else {
                    // A minion with no path offset gets its own terrain path from the spawn tile,
                    // just like a monster with no master.
                    monster.Path = battle.Terrain.GetPath(monster.PathfinderType, coord);
                    monster.PathPos = monster.Path != null ? monster.Path.NewPosition() : default;
                }
            } else {
                monster.Master = default;
                monster.MinionIndex = -1;
                monster.Path = battle.Terrain.GetPath(monster.PathfinderType, coord);
                monster.PathPos = monster.Path != null ? monster.Path.NewPosition() : default;
            }

            monster.MasterPositionOffset = spawnParam.masterPosOffset;
            monster.transform.position = monster.PathPos.Pos + setting.PathAltitude * Vector3.up;
            // HP sharing is stored here. The OnSpawn callback checks HP_UseMaster to decide
            // whether to set up its own HP.
            monster.HP_TryUseMaster = spawnParam.useMasterHP;
            monster.MonsterCollider = item.GetComponent<BoxCollider>();

            string componentName = "Monster_" + setting.SettingName;
            // The UI component is looked up as Monster_ followed by the setting name. If it is
            // missing, a warning is logged and the panel is hidden, but the next line applies the
            // setting's visibility flag in both cases.
            if (UIPackage.GetByName(UIManager.PackageName_Character)?.GetItemByName(componentName) == null) {
                Debug.LogWarning($"ui资源 {componentName}不存在");
                monster.uiPanel.ui.visible = false;
            } else {
                monster.uiPanel.componentName = componentName;
                monster.uiPanel.CreateUI();
                monster.uiPanel.ui.visible = true;
            }
            monster.uiPanel.ui.visible = setting.MonsterGComponent_Visible;
            monster.uiPanel.transform.localPosition = Vector3.zero;
        }).GetComponent<Monster>();
    }

    /// <summary>
    /// 生成回调
    /// </summary>
    void IPoolCallback.OnSpawn()
    {
        // The self reference is taken from the pool item, and the field context is cleared of
        // state from the previous life.
        UPRef = poolItem.PooledRef.GetComponent<Monster>();
        Context.Clear();
        Time = 0;                     // 活动时间清零
        DespawnTime = -1f;            // 移除时间复位
        Alive = true;                 // Alive状态恢复

        // 如果怪物自己应处理生命值
        if (!HP_UseMaster) {
            // Maximum HP is rounded down (120.7 becomes 120), and PreSetMaXHP handlers may adjust
            // it through EventParam. A shared-HP minion skips this block, so the master's pool is
            // left untouched.
            decimal hp = Math.Floor(Context.GetValue(F_Monster.Monster_MaxHP, FieldComponents.All, true).AsNumber());         // 生命点数向下取整
            Context.EventParam = hp;
            Context.InvokeEvent(Events_Monster.Monster_PreSetMaXHP);
            HP_Max = Context.EventParam;
            Context.EventParam = 0;
            HP = HP_Max;
        }


        AcidBurn = 0;                       // 酸性清零
        // Statuses and both recorded damage lists start empty for the new life.
        statusStorage.Clear();
        currentDamages.Clear();
        currentAcidDamages.Clear();
        OnSpawn();
    }

    void OnSpawn()
    {
        GraphicTimeScale = 1;
        // Reactivates the UI panel that OnDie_Graphic turned off and shows image page 0.
        uiPanel.gameObject.SetActive(true);
        SwitchImage(0);

        UI_Label_HP.visible = Setting.HeadHPBar_visible;
    }

    /// <summary>
    /// 取消活动回调
    /// </summary>
    void IPoolCallback.OnDespawn()
    {
        OnDespawn();
    }
    void OnDespawn()
    {
        UI_Label_HP.visible = false;
        // Despawns pooled children, such as effects parented by Monster_SpawnEffect, along with
        // the monster. The monster's own pool item is skipped because GetComponentsInChildren also
        // returns it.
        foreach (var child in GetComponentsInChildren<UnityPoolItem>())
            if (child.gameObject != gameObject)
                child.Despawn();
    }

    /// <summary>
    /// 生成上下文
    /// </summary>
    void IPoolCallbackFull.OnCreate()
    {
        // Runs once per pooled object, so clips and the HP label are built once and reused on
        // every spawn.
        poolItem = GetComponent<UnityPoolItem>();
        OnCreate();
    }

    void OnCreate()
    {
        // Every child of the graphic is kept so GraphicTimeScale can reach all of them. The getter
        // reads only the first child.
        movieClips = Graphic.GetChildren();
        clip_move = Graphic.GetChild(S_Move).asMovieClip;
        clip_die = Graphic.GetChild(S_Die).asMovieClip;

        UI_Label_HP = UIPackage_Main.UI_Label_HP.CreateInstance();
    }
    void IPoolCallbackFull.OnDestroy()
    {
    }

    /// <summary>
    /// 判断坐标是否为路径分叉那一处
    /// </summary>
    public bool IsCoordPathFork(Vector2Int coord)
    {
        // A tile counts as a fork when it is on this path and at least one of its four neighbours
        // is a platform that is not on the path. For example, a path tile with an unused platform
        // to its left returns true.
        if (Path.Contains(coord)) {
            bool IsPlatformButNotInPath(Vector2Int _coord) =>
                Main.Game.Terrain.IsPlatform(_coord) && !Path.Contains(_coord);

            if (IsPlatformButNotInPath(coord + Vector2Int.up))
                return true;
            if (IsPlatformButNotInPath(coord + Vector2Int.down))
                return true;
            if (IsPlatformButNotInPath(coord + Vector2Int.left))
                return true;
            if (IsPlatformButNotInPath(coord + Vector2Int.right))
                return true;
            return false;
        }

        return false;
    }
    #endregion

    #region 生命周期
    /// <summary>
    /// 沿路径移动
    /// </summary>
    void MoveAlongPath(float d_path)
    {
        // The position is copied, moved and written back through the setter. While
        // Position_UseMaster is true that write is discarded.
        var p = PathPos;
        if (!p.IsValid)
            return;
        
        p.Move(d_path);
        PathPos = p;

        // A NaN position skips the transform update, so the monster stays where it was.
        if (!float.IsNaN(p.Pos.x))
            transform.localPosition = p.Pos + (Setting.PathAltitude + GlobalPathAltitude) * Vector3.up;
    }
    void Awake()
    {
        // The context and status storage are created once per instance and reused across pool
        // cycles.
        Context = new FieldContext(this);
        statusStorage = new StatusStorage(this);
    }   
    /// <summary>
    /// 杀死怪物, 并计划退场
    /// </summary>
    public void Kill(bool despawnImmediately = false, bool suicide = false)
    {
        // A second call does nothing, whether the first came from damage, suicide or an action.
        if (!Alive)
            return;

        Alive = false;
        if (!suicide) {
            // Each hit recorded this frame credits its source, so a source that hit twice gets
            // OnKill twice. Suicide skips all credit.
            foreach (var damage in currentDamages)
                damage.source.OnKill(this);
        }
        OnDie();
        // The despawn itself is done later by Update_CheckDespawn once the battle time reaches
        // this value.
        DespawnTime = Main.Game.Battle.Time + (despawnImmediately ? 0 : despawnDelay);
    }
    /// <summary>
    /// 处理伤害结算之后
    /// </summary>
    void OnDie()
    {
        StatisticsManager.RecordOnMonsterDie(Setting?.SettingName);
        OnDie_Graphic();

        Context.InvokeEvent(Events_Monster.Monster_OnDie);

        SingletonBehaviour<UIManager>.Inst.InvokeInstantEvent(Events_UI.UI_OnMonsterBeingKilled);

        #region 吞噬效果参数记录
        Monster master;
        // Alive is already false here, so this monster is left out of the sibling loop. The master
        // and each living sibling receive this MinionIndex through EventParam.
        if ((master = Master.Component) != null && master.Alive) {
            // 对自己的母本设定吞噬参数
            master.Context.EventParam = MinionIndex;
            master.Context.InvokeEvent(Events_Monster.Monster_OnMinionDie);
            master.Context.EventParam = 0;

            var brothers = master.MinionList;
            foreach (var brother_ in brothers) {
                var brother = brother_.Component;
                if (brother != null && brother.Alive) {
                    brother.Context.EventParam = MinionIndex;
                    brother.Context.InvokeEvent(Events_Monster.Monster_OnSiblingMinionDie);
                    brother.Context.EventParam = 0;
                }
            }
        }
        #endregion
    }
    /// <summary>
    /// 处理画面逻辑
    /// </summary>
    void OnDie_Graphic()
    {
        UI_Label_HP.visible = false;
        uiPanel.gameObject.SetActive(false);
    }

    /// <summary>
    /// 进入战局. 访问上下文
    /// </summary>
    public virtual void OnEnterBattle()
    {
        Context.InvokeEvent(Events_Monster.Monster_OnCreate);

        Statistics_PerDifficulty statisticsPerDifficulty;
        // Only for UnLocker levels with a statistics entry for the current mode and difficulty, HP
        // on entry is stored back into that entry.
        if (Main.Game.Data.LevelSetting.Category == LevelSetting.Categorys.UnLocker && StatisticsManager.Get_StatisticsPerDifficultyByModelIndexAndDifficultyLevel(Main.Game.GameModeIndex, Main.Game.DifficultyLevel, out statisticsPerDifficulty)) {
            statisticsPerDifficulty.testHP_Enter = HP;
            StatisticsManager.Set_StatisticsPerDifficultyByModelIndexAndDifficultyLevel(Main.Game.GameModeIndex, Main.Game.DifficultyLevel, statisticsPerDifficulty);
        }
        // Marks this monster type as met.
        StatisticsManager.Set_Monster_hasMet(Setting.SettingName, true);
    }

    /// <summary>
    /// 当退出战局.
    /// </summary>
    public virtual void OnExitBattle()
    {
        Context.InvokeEvent(Events_Monster.Monster_OnExitBattle);

        Statistics_PerDifficulty statisticsPerDifficulty;
        // Same rule as on entry, but it records the HP at exit.
        if (Main.Game.Data.LevelSetting.Category == LevelSetting.Categorys.UnLocker && StatisticsManager.Get_StatisticsPerDifficultyByModelIndexAndDifficultyLevel(Main.Game.GameModeIndex, Main.Game.DifficultyLevel, out statisticsPerDifficulty)) {
            statisticsPerDifficulty.testHP_Exit = HP;
            StatisticsManager.Set_StatisticsPerDifficultyByModelIndexAndDifficultyLevel(Main.Game.GameModeIndex, Main.Game.DifficultyLevel, statisticsPerDifficulty);
        }
    }
    /// <summary>
    /// 当遭受攻击(但跳过了部分特殊情况)
    /// </summary>
    public virtual void OnBeingHit(Building_Turret attacker)
    {
        // The attacker is not passed on to the event.
        Context.InvokeEvent(Events_Monster.Monster_OnBeingHit);
    }
    /// <summary>
    /// 帧开始
    /// </summary>
    public void OnFrameStart(Game game)
    {
        // Clears cached field values and this frame's recorded hits, then advances statuses and
        // the monster's own time by the battle's frame delta.
        Context.ClearCache_Values();
        currentDamages.Clear();
        statusStorage.Update(game.Battle.Time_Delta);
        Time += game.Battle.Time_Delta;
    }
    /// <summary>
    /// 当父物体经过每个点
    /// </summary>
    public void OnMasterPassCenter()
    {
        // 如果自己有父物体存在
        if (Position_UseMaster) {
            // Repeats the master's per-node work for a minion pinned to it. The master's turning
            // flag is copied only while OnPassTile runs.
            if (AcidActivateMode == 0) {
                TryActivateAcid();
            }
            TryRegainHP();
            IsTurning = Master.Component.IsTurning;
            Context.InvokeEvent(Events_Monster.Monster_OnPassTile);
            IsTurning = false;
        }
    }

    /// <summary>
    /// 逻辑帧: 移动
    /// </summary>
    public void Update_Move(Game game)
    {
        if (!Alive)
            return;
        // A finished path stops all movement. Update_CheckPathEnd handles arrival.
        if (PathPos.IsDone)
            return;

        if (Position_UseMaster) {
            var masterComp = Master.Component;
            var masterPos = masterComp.transform.position;
            // The offset is not null because Position_UseMaster requires it. Its horizontal part
            // moves the monster, and its y value lifts only the UI panel.
            var offset = MasterPositionOffset.Value;
            transform.position = masterPos + offset.SetY(0);
            uiPanel.transform.localPosition = new Vector3(0, offset.y, 0);
        } else {
            // Distance per frame is delta times speed; for example, 0.02 s at speed 3 gives 0.06.
            var d_path = game.Battle.Time_Delta * Speed;
            var lastDir = MoveDirection;

            var lastCoord = PathPos.CoordOfLastNode;
            MoveAlongPath(d_path);

            #region 判定经过节点
            var currentCoord = PathPos.CoordOfLastNode;
            // A node crossing is detected by a change in the last node's coordinate. Crossing
            // several nodes in one frame still triggers this block once.
            if (lastCoord != currentCoord) {
                if (AcidActivateMode == 0) {
                    TryActivateAcid();
                }
                TryRegainHP();
                IsTurning = MoveDirection != lastDir;
                Context.InvokeEvent(Events_Monster.Monster_OnPassTile);
                // Every minion reference that resolves is notified. Only those pinned to the
                // master act on it.
                foreach (var minionRef in MinionList)
                    if (minionRef)
                        minionRef.Component.OnMasterPassCenter();
                IsTurning = false;
            }
            #endregion
        }
    }
    /// <summary>
    /// 逻辑帧: 检查怪物生命状态. 如果死亡, 退场.
    /// </summary>
    public bool Update_CheckAlive(Game game, out bool justKilled)
    {
        // Returns true while alive. A monster that dies on this check returns false with
        // justKilled set, and one that was already dead returns false without it.
        justKilled = false;
        #region 检查死亡
        if (Alive) {
            if (HP <= 0) {
                Kill();
                justKilled = true;
                return false;
            }
            return true;
        } else {
            return false;
        }
        #endregion
    }
    /// <summary>
    /// 逻辑帧: 检查怪物是否到达终点. 如果是, 退场.
    /// </summary>
    public bool Update_CheckPathEnd(Game game)
    {
        #region 检查是否到达终点
        // Reaching the core does not call Kill: there is no OnDie, no kill credit and no delay,
        // and the despawn is due at the current time.
        if (Alive) {
            if (PathPos.IsDone) {
                Alive = false;
                DespawnTime = game.Battle.Time;
                Context.InvokeEvent(Events_Monster.Monster_OnArriveCore);
                return true;
            }
        }
        return false;
        #endregion
    }
    /// <summary>
    /// 逻辑帧: 判断约定时间是否已到, 如果是则调用退场函数.
    /// </summary>
    /// <remarks>
    /// 用于检查具备已死亡或者已抵达状态的怪物，是否已经完成了退场表演.
    /// </remarks>
    public bool Update_CheckDespawn(Game game)
    {
        // A DespawnTime of -1 means no despawn is planned.
        if (DespawnTime >= 0 && game.Battle.Time >= DespawnTime) {
            OnExitBattle();
            poolItem.Despawn();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Dead monsters and those that have reached the core take no acid on the per-second tick.
    /// </summary>
    public void TryActivateAcid_OnSecond()
    {
        if (!Alive)
            return;

        if (PathPos.IsDone)
            return;

        if (AcidActivateMode > 0)
            TryActivateAcid();
    }

    void FindMonstersInRange(Game game, HashSet<Monster> targetsInRangeHashSet, RangeTable rangeTable)
    {
        targetsInRangeHashSet.Clear();
        foreach (var targetRef in game.Battle.Monsters_Living) {
            // This monster is excluded, and each other monster is tested by its tile offset from
            // this monster's tile with no rotation.
            if (targetRef.Component is Monster monster && monster) {
                if (monster != this) {
                    var localCoord = CoordUtility.WorldToLocalCoord(monster.Coord, Coord, Utility.Math.Rotation4.Identity);
                    if (rangeTable.Contains(localCoord))
                        targetsInRangeHashSet.Add(monster);
                }
            }
        }
    }
    #endregion

    #region 画面相关
    const string S_Move = "move";
    const string S_Die = "die";
    UIPackage_Main.UI_Label_HP UI_Label_HP { get; set; }
    /// <summary>
    /// Monster UI
    /// </summary>
    [SerializeField] UIPanel uiPanel;
    GObject[] movieClips;
    GMovieClip clip_move;
    GMovieClip clip_die;
    GMovieClip clip_curr;

    public GComponent Graphic => uiPanel.ui;
    /// <summary>
    /// The getter reads the first clip only, and the setter applies the value to every cached clip.
    /// </summary>
    public float GraphicTimeScale {
        get => movieClips[0].asMovieClip.timeScale;
        set {
            foreach (var movieClip in movieClips)
                movieClip.asMovieClip.timeScale = value;
        }
    }

    /// <summary>
    /// Slerp factor per call, so 0.2 closes 20% of the remaining angle each frame.
    /// </summary>
    public float lookAtEaseStep = 0.2f;
    /// <summary>
    /// 逻辑帧: 更新画面
    /// </summary>
    public void Update_Graphic(Game game)
    {
        // 根据游戏摄像机更新朝向
        var gameCamera = game.GameCamera;
        // 摄像机Forward朝向的反方向
        var rotation = Quaternion.LookRotation(-gameCamera.transform.forward, Vector3.up);
        transform.rotation = Quaternion.Slerp(transform.rotation, rotation, lookAtEaseStep);

        // Projects the current position and a point one unit ahead along the move direction to the
        // screen. If the point ahead falls to the left, the sprite is flipped.
        var center2D = gameCamera.WorldToScreen(transform.position);
        var dir3D = new Vector3(MoveDirection.x, 0, MoveDirection.y);
        var newCenter2D = gameCamera.WorldToScreen(transform.position + dir3D);
        
        SetFacing(newCenter2D.x < center2D.x);


        UI_Label_HP.Update(this);

        CheckShowingOutline(game);

        ChangeLayerByDepressionAngle();
    }

    void SetFacing(bool left)
    {
        // 水平翻转
        uiPanel.transform.parent.localScale = new Vector3(left ? -1 : 1, 1, 1);
    }

    void EnterState(GMovieClip clip, bool looping)
    {
    }
    void EnterState_Move()
    {
        EnterState(clip_move, true);
    }
    void EnterState_Die()
    {
        EnterState(clip_die, false);
    }

    private void CheckShowingOutline(Game game)
    {
    }

    private void ChangeLayerByDepressionAngle()
    {
        // The layer is changed only when it differs from the game's current monster layer. The
        // change is applied to all children.
        if (gameObject.layer != Main.Game.CurrentLayerForMonster) {
            GameObjectEX.SetLayer(gameObject, Main.Game.CurrentLayerForMonster, true);
        }
    }
    #endregion

    #region 怪物图片切换相关
    void SwitchImage(int index)
    {
        // Uses the controller named c1 on the panel, if there is one.
        var uc = uiPanel?.ui?
            .GetController("c1");
        if (uc != null) {
            // For example, with 3 pages, index 5 becomes 2 and index -1 becomes 0.
            uc.selectedIndex = Mathf.Clamp(index, 0, uc.pageCount - 1);
        }
    }
    #endregion

    /// <summary>
    /// The default value means no master, no shared HP, no path or position offset, and not from
    /// the last spawner.
    /// </summary>
    public struct SpawnParam {
        public UPRef<Monster> masterRef;
        public bool useMasterHP;
        /// <summary>
        /// When set, the minion starts on a sub-path split from the master at this offset. When
        /// null, it gets its own terrain path.
        /// </summary>
        public float? masterPathOffset;
        /// <summary>
        /// When set, the minion follows the master's position and shares its path.
        /// </summary>
        public Vector3? masterPosOffset;
        public bool fromLastSpawner;
    }
}
}
