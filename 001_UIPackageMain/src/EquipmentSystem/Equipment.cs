/*
 * Models one equipment item built from an EquipmentSetting. Its life time, use times, counters and
 * a free stored value live in a DataStorage and are read through a nested FieldContext. The
 * constructor seeds life time and use times from the setting's initial fields. The turret and game
 * then drive OnEquip, OnUnequip, the combat hooks and Update(float), which adjust the storage or
 * raise equipment events. The FieldContext answers timeout and stored-value queries and links the
 * game, the turret and the turret's target as further contexts. It also performs equipment
 * actions, including moving itself to a random base turret or destroying itself. Destory detaches
 * the equipment from its turret, or removes it from the game inventory when it is not equipped.
 */
using Fields;
using MapSystem;
using Newtonsoft.Json;
using System.Linq;
using UnityEngine;
using Utility;
using Utility.DataSystem;
using Utility.PoolSystem;
using Utility.Random;

namespace EquipmentSystem
{
    [JsonObject(MemberSerialization = MemberSerialization.OptIn, IsReference = true)]
    public class Equipment : IDataFieldContextOwner
    {
        [JsonProperty]
        public DataSystem.EquipmentSetting Setting { get; private set; }
        /// <summary>
        /// The setting name is parsed as an integer: "12" gives 12, and any non-numeric name gives
        /// -1.
        /// </summary>
        public int SettingId => int.TryParse(Setting.SettingName, out var result) ? result : -1;
        public BuildingSystem.Building_Turret Turret { get; set; }
        [JsonProperty]
        public bool IsTimeout { get; private set; }

        // ===============================
        public FieldContext Context { get; private set; }
        /// <summary>
        /// The interface sees the same FieldContext instance as the public Context property.
        /// </summary>
        IDataFieldContext IDataFieldContextOwner.Context => Context;
        // ===============================
        [JsonProperty]
        public DataStorage DS { get; private set; }
        /// <summary>
        /// Read through Context, so the result comes from the collected field sources and may be a
        /// cached value until ClearCache_Values is called.
        /// </summary>
        public bool IsUnlimitedUse
        {
            get => Context.GetValue(Fields.F_Equipment.Equipment_IsUnlimitedUse).AsBool();
        }
        public int UseTimes
        {
            get => Context.GetValue(Fields.F_Equipment.Equipment_UseTimes).AsInt();
        }
        // ===============================
        [JsonProperty]
        public decimal StoredValue { get; private set; } // 自由存储的数值
        // ===============================

        public class FieldContext : DataFieldContext
        {
            /// <summary>
            /// Captured once in the constructor, so this context keeps referring to the Game that
            /// was current when the equipment was created.
            /// </summary>
            Game game;
            Equipment equipment;
            public FieldContext(Equipment equipment)
            {
                this.equipment = equipment;
                game = Main.Game;
            }
            /// <summary>
            /// Caching follows the setting's EnableCache flag, and is off when the equipment or its
            /// setting is null.
            /// </summary>
            public override bool EnableValueCaching => equipment?.Setting?.EnableCache ?? false;
            public override string Name => "Equipment: " + equipment.Setting.SettingName;
            /// <summary>
            /// Beyond the base contexts, lookups can reach the game, the current turret and that
            /// turret's target. These change as the equipment is moved, which is why OnUnequip
            /// clears the cache.
            /// </summary>
            protected override void CollectContexts(int contextFlag, FieldContexts contexts)
            {
                base.CollectContexts(contextFlag, contexts);
                contexts.Add(game, refreshContextValue: true);
                contexts.Add(equipment.Turret, refreshContextValue: true);
                contexts.Add(equipment.Turret?.Context.target, refreshContextValue: true);
            }
            protected override void CollectContexts(FieldEvent e, FieldContexts contexts)
            {
                // With the Equipment context flag alone, events and actions resolve only against this equipment's
                // own context.
                if (e.Setting.ContextFlags == (int)ContextFlags.Equipment)
                {
                    contexts.Add(this, true);
                    return;
                }

                base.CollectContexts(e, contexts);
            }
            protected override void CollectContexts(FieldAction a, FieldContexts contexts)
            {
                if (a.Setting.ContextFlags == (int)ContextFlags.Equipment)
                {
                    contexts.Add(this, true);
                    return;
                }

                base.CollectContexts(a, contexts);
            }

            /// <summary>
            /// Only the timeout flag and the stored value are answered here. Every other key is
            /// handed to the base, which sets isInterested itself.
            /// </summary>
            protected override DataValue GetData(FieldQuery fieldQuery, out bool isInterested)
            {
                isInterested = true;
                switch (fieldQuery.Setting.ResultKey)
                {
                    case "Equipment_IsTimeout":
                        return equipment.IsTimeout;
                    case "Equipment_StoredValue":
                        return equipment.StoredValue;
                }

                return base.GetData(fieldQuery, out isInterested);
            }
            /// <summary>
            /// Field values are gathered from the setting, this equipment's DataStorage and the
            /// setting's effectors. Base keys written into DS therefore show up in
            /// Context.GetValue.
            /// </summary>
            protected override void CollectFieldSources(FieldSources sources)
            {
                base.CollectFieldSources(sources);
                sources.Add((IFieldSource)equipment?.Setting);
                sources.Add((IFieldSource)equipment?.DS);
                sources.Add(equipment?.Setting?.Effectors);
            }
            /// <summary>
            /// The setting's event actions listen for events raised on this context, such as
            /// Equipment_OnEquip.
            /// </summary>
            protected override void CollectEventListeners(FieldEventListeners listeners)
            {
                base.CollectEventListeners(listeners);
                listeners.Add(equipment?.Setting?.EventActions);
            }
            /// <summary>
            /// Each action reads its amount from parameters[0]. For example, with use times at 3,
            /// Equipment_GainUseTimes with 2 leaves the base value at 5. Unknown keys fall through
            /// to the base, which decides isInterested.
            /// </summary>
            protected override void PerformAction(FieldAction fieldAction, out bool isInterested)
            {
                isInterested = true;
                var parameters = fieldAction.Parameters;
                switch (fieldAction.Setting.Key)
                {
                    case "Equipment_SetStoredValue":
                        {
                            equipment.StoredValue = parameters[0].AsNumber();
                        }
                        break;
                    case "Equipment_GainStoredValue":
                        {
                            equipment.StoredValue += parameters[0].AsNumber();
                        }
                        break;
                    case "Equipment_GainLifeTime":
                        {
                            equipment.DS[F_Equipment.Equipment_LifeTime.GetBaseKey()] += parameters[0];
                        }
                        break;
                    case "Equipment_GainUseTimes":
                        {
                            equipment.DS[F_Equipment.Equipment_UseTimes.GetBaseKey()] += parameters[0];
                        }
                        break;
                    case "Equipment_RandomlyEquippedOnABaseTurret":
                        {
                            // The equipment is detached first. If no eligible turret exists, it
                            // stays detached and no new turret is chosen.
                            if (equipment.Turret != null)
                                equipment.Turret.RemoveEquipment(equipment);
                            var turrets = game.Terrain.Data.BuildingRefs_Turret
                                .Select(bRef => new { bRef, turret = bRef.Component as BuildingSystem.Building_Turret })
                                .Where(a => a.turret != null && a.turret.TurretSetting.TurretType == DataSystem.Building_TurretSetting.TurretTypes.BaseTurret && a.turret.HasUpgrade && !game.Construction.craftBuffer_OnTerrain.Contains(a.turret))
                                .Select(a => a.turret);
                            // The pooled list is returned when the using block ends. Clearing it
                            // first keeps leftovers from an earlier user out of the random pick.
                            using (var bufferList_turrents = BufferList<BuildingSystem.Building_Turret>.Spawn())
                            {
                                bufferList_turrents.Clear();
                                bufferList_turrents.AddRange(turrets);
                                if (bufferList_turrents.Count > 0)
                                {
                                    var targetTurret = SystemRandom.Inst.GetElement(bufferList_turrents);
                                    if (equipment != null)
                                    {
                                        game.Inventory.Remove(equipment);
                                        // The equipment leaves the inventory before it is added,
                                        // and the false argument is passed to AddEquipment.
                                        targetTurret.AddEquipment(equipment, false);
                                    }
                                    else
                                        UnityEngine.Debug.LogWarning($"equipment: {equipment}");
                                }
                            }
                        }
                        break;
                    case "Equipment_UnEquip":
                        {
                            equipment?.Turret?.RemoveEquipment(equipment);
                        }
                        break;
                    case "Equipment_DestroyEquip":
                        {
                            // Destory picks turret removal or inventory removal depending on
                            // whether the equipment is equipped.
                            equipment.Destory(); // 自毁
                        }
                        break;
                    default:
                        base.PerformAction(fieldAction, out isInterested);
                        break;
                }
            }
            /// <summary>
            /// Adds no performers of its own beyond the base.
            /// </summary>
            protected override void CollectActionPerformers(FieldActionPerformers performers)
            {
                base.CollectActionPerformers(performers);
            }
        }

        /// <summary>
        /// Setting must be assigned before the FieldContext is built, because the context reads it
        /// for its name and caching. DS must exist before the seeding lines write to it.
        /// </summary>
        public Equipment(DataSystem.EquipmentSetting setting)
        {
            Setting = setting;
            Context = new FieldContext(this);
            DS = new();

            // Initial life time and use times are resolved through the context, so setting values
            // and effectors apply. They are stored as base values that later actions and updates
            // adjust.
            DS[F_Equipment.Equipment_LifeTime.GetBaseKey()] = Context.GetValue(F_Equipment.Equipment_InitLifeTime);
            DS[F_Equipment.Equipment_UseTimes.GetBaseKey()] = Context.GetValue(F_Equipment.Equipment_InitUseTimes);
        }

        /// <summary>
        /// Drops cached field values so the next read recomputes against the current turret and
        /// storage.
        /// </summary>
        public void Update()
        {
            Context.ClearCache_Values();
        }

        /// <summary>
        /// Unless events are ignored, equipping costs one use before the OnEquip event runs. A
        /// limited item whose use times reach 0 is destroyed right after that event, for example
        /// going from 1 to 0. With ignoreEvent set, only Turret is assigned.
        /// </summary>
        public void OnEquip(BuildingSystem.Building_Turret turret, bool ignoreEvent = false)
        {
            Turret = turret;

            if (ignoreEvent == false)
            {
                DS[F_Equipment.Equipment_UseTimes.GetKey(FieldComponents.Base)] -= 1;
                Context.InvokeEvent(Events_Equipment.Equipment_OnEquip);

                if (!IsUnlimitedUse && UseTimes <= 0)
                {
                    Destory();
                }
            }
        }

        public void OnUnequip(BuildingSystem.Building_Turret turret, bool ignoreEvent = false)
        {
            // The cache is cleared before Turret is cleared, because cached values may have come
            // from the old turret's context.
            Context.ClearCache_Values();
            Turret = null;

            if (ignoreEvent == false)
            {
                Context.InvokeEvent(Events_Equipment.Equipment_OnUnEquip);
            }
        }

        /// <summary>
        /// Kill, damage and attack totals accumulate in DS base keys, so the field system can read
        /// them like any other field.
        /// </summary>
        public void OnKill(MonsterSystem.Monster victim)
        {
            DS[F_Equipment.Equipment_KillCount_Total.GetBaseKey()] += 1;
        }

        public void OnDealDamage(MonsterSystem.Monster victim, decimal damage)
        {
            DS[F_Equipment.Equipment_DamageCount_Total.GetBaseKey()] += 1;
            // The damage count goes up by one per call, while the damage sum adds the full amount.
            DS[F_Equipment.Equipment_DamageSum_Total.GetBaseKey()] += damage;
        }

        public void OnAttack()
        {
            DS[F_Equipment.Equipment_AttackCount_Total.GetBaseKey()] += 1;
        }

        public void OnHit(MonsterSystem.Monster victim)
        {

        }

        /// <summary>
        /// IsTimeout is recomputed only at battle start and end. Life time running out mid-battle
        /// does not change it until the next call.
        /// </summary>
        public void OnBattleStart()
        {
            UpdateTimeoutState();
        }

        public void OnBattleEnd()
        {
            UpdateTimeoutState();
        }

        public void OnGain()
        {
            Context.InvokeEvent(Events_Equipment.Equipment_OnGain);
        }

        /// <summary>
        /// Counts life time down by the elapsed time. The value can go below zero, and nothing here
        /// clamps it.
        /// </summary>
        public void Update(float dt)
        {
            DS[F_Equipment.Equipment_LifeTime.GetBaseKey()] -= dt;
        }

        /// <summary>
        /// An equipped item is removed through its turret with explicit flags. An unequipped one is
        /// taken out of the game inventory.
        /// </summary>
        public void Destory()
        {
            if (Turret != null)
            {
                Turret.RemoveEquipment(this, false, true);
            }
            else
            {
                Main.Game.Inventory.Remove(this);
            }
        }

        private void UpdateTimeoutState()
        {
            var isInfinite = Context.GetValue(F_Equipment.Equipment_IsPermanent).AsBool();
            var life = Context.GetValue(F_Equipment.Equipment_LifeTime).AsFloat();
            // Permanent equipment never times out. Otherwise a life time of 0.5 gives false and 0
            // or less gives true.
            IsTimeout = !isInfinite && (life <= 0);
        }
    }
}
