/*
 * Runs a grid-placed turret building through a battle. Each Update_TryAttack call collects
 * monsters inside its attack range, which beacon turrets' effect ranges can extend. It then ranks
 * and picks targets and queues Attack entries whose sub-attacks spawn effects and either deal
 * damage directly or launch projectiles, and a cooldown starts after each successful attack.
 * Almost every number (range, damage, interval, target limits) is read through the nested
 * FieldContext, and the turret sets Context.target and Context.isCrit around those reads so
 * formulas can depend on the current victim. The turret also keeps equipment, possibly the
 * game-wide shared list, and a status storage, and notifies both of attacks, hits, damage and
 * kills.
 */
using DataSystem;
using JetBrains.Annotations;
using MonsterSystem;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using Utility;
using Utility.DataSystem;
using Utility.Extensions;
using Utility.Math;
using Utility.PoolSystem;
using Utility.Random;
using Utility.Serializable;
using Utility.TaskSystem;
using CombatSystem;

namespace BuildingSystem {
	public class Building_Turret :
	Building,
	IDataFieldContextOwner {
		/// <summary>
		/// One shared random source drives crit rolls and Random targeting values.
		/// </summary>
		private static SystemRandom Random => SystemRandom.Inst;
		/// <summary>
		/// Per-battle counters (attacks, kills, damage count and sum), incremented by OnAttack,
		/// OnKill and OnDealDamage. They are cleared on entering and leaving a battle, and
		/// registered as a field source so formulas can read them.
		/// </summary>
		public DataStorage DS_Battle { get; } = new DataStorage();


		private Building_TurretSetting _turretSetting;
		/// <summary>
		/// Cached on first access from Setting.TurretSetting, so a later change of Setting is not
		/// picked up by this property.
		/// </summary>
		public Building_TurretSetting TurretSetting => _turretSetting ??= Setting.TurretSetting;
		public IEnumerable<EffectorSetting> Effectors => TurretSetting.Effectors;
		public StatusSystem.StatusStorage StatusStorage { get; private set; }


		/// <summary>
		/// Appends the saved equipment to whichever list equipments currently resolves to (the
		/// shared list when ShareEquipment is on) and claims each item for this turret. It then
		/// replaces StatusStorage with the saved instance instead of merging into it.
		/// </summary>
		public void LoadData( SaveData data ) {
			equipments.AddRange( data.equipments );
			foreach ( var v in equipments ) v.Turret = this;

			StatusStorage = data.statusStorage;
		}

		public Transform Root_FireTransform => GetTransform( TurretSetting.RootFireTransformPath );
		/// <summary>
		/// Uses the fire transform's world position when GetTransform finds one; otherwise it falls
		/// back to the building position plus the setting's AttackSpawnPoint offset.
		/// </summary>
		public Vector3 AttackSpawnPoint => Root_FireTransform?.position ?? ( transform.position + TurretSetting.AttackSpawnPoint );
		/// <summary>
		/// Fire effects anchor either to the fire transform or to the root transform, depending on
		/// the VFX setting, which defaults to the fire transform when no VFX setting exists.
		/// </summary>
		private Transform AttackSpawnTransform => Is_FireEffect_SpawnPoint_IsRootFire ? Root_FireTransform : RootTransform;


		public bool LookAtTarget => TurretSetting.LookAtTarget;
		public float LookAtEaseStep => TurretSetting.LookAtEaseStep;



		/// <summary>
		/// While under construction the range is always shown; otherwise it is shown only when the
		/// turret is selected or hovered and the terrain reports this building visible. A missing
		/// terrain or terrain data yields false.
		/// </summary>
		public bool ShowRange {
			get {
				if ( IsUnderConstruction ) return true;
				if ( Selected || IsMouseHovered ) {
					return Terrain?.Data?.IsVisible( UPRef ) == true;
				}
				return false;
			}
		}
		/// <summary>
		/// Recomputed from fields on every access, so modifiers take effect immediately. Missing
		/// values default to a Circle of radius 0, and CannotAttackRange is passed as the inner
		/// radius the table leaves out.
		/// </summary>
		public RangeTable AttackRangeTable {
			get {
				var rangeType = Fields.F_Turret.AttackRangeType.GetValue( Context ).AsEnum( TurretSettings.RangeTypes.Circle );
				var attackRange = Fields.F_Turret.AttackRange_Final.GetValue( Context ).AsInt( 0 );
				var attackRange_Inner = Fields.F_Turret.CannotAttackRange.GetValue( Context ).AsInt( 0 );
				return RangeTableData.GetRangeSet( rangeType, attackRange, attackRange_Inner );
			}
		}
		/// <summary>
		/// Same as AttackRangeTable but with no inner exclusion; beacons use this table to extend
		/// other turrets' reach.
		/// </summary>
		public RangeTable EffectRangeTable {
			get {
				var rangeType = Fields.F_Turret.EffectRangeType.GetValue( Context ).AsEnum( TurretSettings.RangeTypes.Circle );
				var effectRange = Fields.F_Turret.EffectRange.GetValue( Context ).AsInt( 0 );
				return RangeTableData.GetRangeSet( rangeType, effectRange );
			}
		}

		/// <summary>
		/// Context is created here, so nothing that reads fields (ranges, equipment slots,
		/// ShareEquipment) may run before Awake.
		/// </summary>
		protected override void Awake() {
			base.Awake();
			Context = new FieldContext( this );
		}
		public FieldContext Context { get; private set; }
		IDataFieldContext IDataFieldContextOwner.Context => Context;
		/// <summary>方向和目标的位置: -1向后, 0侧方, 1向前</summary>
		public int GetTargetLocationAgainstMoveDirState( Monster target ) {
			if ( target == null ) return 0;
			var targetMonsterCoordDelta = target.Coord - Coord;
			var angleBetween = Vector2.Angle( target.MoveDirection, targetMonsterCoordDelta );
			if ( angleBetween < 90 ) return 1;
			if ( angleBetween > 90 ) return -1;
			return 0;
		}
		/// <summary>怪物的朝向和建筑的方向关系: -1背对, 0侧方, 1同向</summary>
		public int GetOrientationAgainstTargetMoveDirState( Monster target ) {
			// Converts the monster's move direction to a Rotation4 and compares it with the
			// building orientation. Equal gives 1, opposite (orientation plus Backward) gives -1,
			// and any other case, including a null target, gives 0.
			if ( target == null ) return 0;
			var monsterMoveDirection = new Rotation4( target.MoveDirection );
			if ( Orientation == monsterMoveDirection ) return 1;
			if ( Orientation + Rotation4.Backward == monsterMoveDirection ) return -1;

			return 0;
		}

		//INFO: 塔
		public int GetSurroundingPassageCount( int radius ) {
			var count = 0;
			var terrain = Terrain;
			if ( terrain == null ) return 0;

			var neighbourRange = RangeTableData.GetRangeSet( TurretSettings.RangeTypes.Circle, radius );
			foreach ( var offset in neighbourRange ) {
				if ( offset == Vector2Int.zero ) continue;
				var checkingCoord = offset + Coord;
				count += terrain.IsGround( checkingCoord ) ? 1 : 0;
			}
			return count;
		}

		/// <summary>
		/// Counts neighbouring buildings within the circle that are Building_Turret instances whose
		/// setting has IsTurret set; the turret's own tile is skipped.
		/// </summary>
		public int GetSurroundingTurretCount( int radius ) {
			var count = 0;
			var terrain = Terrain;
			if ( terrain == null ) return 0;

			var neighbourRange = RangeTableData.GetRangeSet( TurretSettings.RangeTypes.Circle, radius );
			foreach ( var offset in neighbourRange ) {
				if ( offset == Vector2Int.zero ) continue;
				var checkingCoord = offset + Coord;
				var building = terrain.Data.GetBuilding( checkingCoord ).Component;
				var turret = building as Building_Turret;
				if ( turret && turret.TurretSetting.IsTurret ) count++;
			}
			return count;
		}

		/// <summary>
		/// Over every turret in the battle that shares this turret's Setting instance, returns the
		/// largest GetSurroundingTurretCount for the radius. A reference whose component is not a
		/// turret counts as 0.
		/// </summary>
		public int GetSurroundingTurretMaxCount( int radius ) {
			return Main.Game.Battle.Buildings_Turret
				.Where( refTurret => refTurret.Component?.Setting == Setting )
				.Max( refTurret => ( refTurret.Component as Building_Turret )?.GetSurroundingTurretCount( radius ) ?? 0 );
		}

		public int GetTargetRange( Monster target ) {
			if ( target == null ) return 0;
			// Distance is measured by RangeTableData's own metric on the grid offset, not in world
			// units.
			return RangeTableData.GetRangeDistance( target.Coord - Coord );
		}

		[PublicAPI]
		public bool IsOtherTurret => TurretSetting?.TurretType == TurretSettings.TurretTypes.Others;

		/// <summary>
		/// Turrets of type Others get no slots; for all others the slot count comes from the
		/// EquimentSlot field.
		/// </summary>
		public int EquipmentSlotCount => IsOtherTurret ? 0 : Fields.F_Turret.EquimentSlot.GetValue( Context ).AsInt( 0 );
		public bool ShareEquipment => Fields.F_Turret.Turret_ShareEquipment.GetValue( Context ).AsBool();
		/// <summary>
		/// Each equipment operation goes through this switch. With ShareEquipment on, every such
		/// turret reads and mutates the same game-wide list.
		/// </summary>
		private List<EquipmentSystem.Equipment> equipments => ShareEquipment ? Main.Game.Data.SharedEquipments : _equipments;
		private List<EquipmentSystem.Equipment> _equipments = new List<EquipmentSystem.Equipment>();
		private ReadOnlyCollection<EquipmentSystem.Equipment> ro_equipments;
		/// <summary>
		/// The wrapper is built once, over whichever list equipments returns at that first access,
		/// and keeps viewing that list afterwards.
		/// </summary>
		public ReadOnlyCollection<EquipmentSystem.Equipment> Equipments => ro_equipments ??= new ReadOnlyCollection<EquipmentSystem.Equipment>( equipments );

		/// <summary>
		/// Removes only equipment owned by this turret or any item when the list is shared. It
		/// calls OnUnequip, optionally returns the item to the inventory and fires the
		/// equipment-change event. Returns false for null or foreign equipment and changes nothing
		/// then.
		/// </summary>
		private bool _RemoveEquipment( EquipmentSystem.Equipment equipment, bool returnToInv, bool ignoreEvent = false ) {
			if ( equipment != null ) {
				if ( equipment.Turret == this || ShareEquipment ) {
					equipments.Remove( equipment );
					equipment.OnUnequip( this, ignoreEvent );
					if ( returnToInv ) Main.Game.Inventory.Add( equipment );

					Fields.Events_Turret.Turret_OnChange_Equipment.InvokeEvent( Context );
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// An item qualifies only if no turret holds it, a slot is free, it still has uses (or
		/// unlimited use) and its setting does not forbid equipping. For example, with 2 slots and
		/// 2 items already equipped the answer is false.
		/// </summary>
		public bool CanAddEquipment( EquipmentSystem.Equipment equipment ) {
			if ( equipment.Turret != null ) return false;
			var slotCount = EquipmentSlotCount;
			if ( equipments.Count >= slotCount ) return false;
			if ( !equipment.IsUnlimitedUse && equipment.UseTimes <= 0 ) return false;
			if ( equipment.Setting.CannotEquip ) return false;
			return true;
		}
		/// <summary>
		/// Performs none of the checks in CanAddEquipment, so callers are expected to run that
		/// first; the list may otherwise exceed the slot count until RemoveExtraEquipment trims it.
		/// </summary>
		public void AddEquipment( EquipmentSystem.Equipment equipment, bool ignoreEvent = false ) {
			equipments.Add( equipment );
			equipment.OnEquip( this, ignoreEvent );
			Fields.Events_Turret.Turret_OnChange_Equipment.InvokeEvent( Context );
		}
		public void RemoveEquipment( EquipmentSystem.Equipment equipment, bool returnToInv = true, bool removeExtraEquipment = true, bool ignoreEvent = false ) {
			// Trimming runs only after a successful removal, so a failed removal leaves any excess
			// in place.
			if ( _RemoveEquipment( equipment, returnToInv, ignoreEvent ) && removeExtraEquipment ) {
				RemoveExtraEquipment();
			}
		}
		/// <summary>
		/// Goes through the full overload with removeExtraEquipment left at true. If GetEquipment
		/// yields null for an index, _RemoveEquipment returns false and nothing happens.
		/// </summary>
		public void RemoveEquipment( int index, bool returnToInv = true ) {
			var equipment = GetEquipment( index );
			RemoveEquipment( equipment, returnToInv );
		}
		/// <summary>
		/// Removes the last item when the list exceeds the slot count. Because that removal calls
		/// RemoveExtraEquipment again, it repeats until the excess is gone or a removal fails. For
		/// example, 4 items and 2 slots removes index 3, then index 2, then stops.
		/// </summary>
		public void RemoveExtraEquipment( bool returnToInv = true ) {
			if ( equipments.Count > EquipmentSlotCount ) RemoveEquipment( equipments.Count - 1, returnToInv );
		}
		/// <summary>移除所有装备, 会打乱list</summary>
		public void RemoveAllEquipments( bool returnToInv = true ) {
			// Iterating from the end keeps indexes valid while items are removed. Items that
			// _RemoveEquipment refuses (owned by another turret on an unshared list) stay in the
			// list.
			for ( var i = equipments.Count - 1; i >= 0; i-- ) {
				_RemoveEquipment( equipments[i], returnToInv );
			}
		}


		public EquipmentSystem.Equipment GetEquipment( int index ) => equipments.TryGet( index );

		/// <summary>强制塔重新设置装备的归属</summary>
		public void ResetEquipmentOwner() {
			// With a shared list this claims every shared item for whichever turret calls it;
			// GetSubContexts calls it before exposing equipment to field evaluation.
			foreach ( var equipment in equipments ) equipment.Turret = this;
		}


		/// <summary>
		/// Starts each battle from a clean state: no pending attacks or cooldown, zeroed battle
		/// counters and per-target hit counts. Only then is each equipment told the battle started.
		/// </summary>
		public override void OnEnterBattle( Game game ) {
			base.OnEnterBattle( game );
			Reset_Attack();
			DS_Battle.Clear();
			PerTargetDataDict.Clear();
			foreach ( var equipment in equipments ) {
				equipment.OnBattleStart();
			}
		}
		/// <summary>
		/// Unlike entering, leaving also clears statuses. PerTargetDataDict is left as is until the
		/// next OnEnterBattle clears it.
		/// </summary>
		public override void OnExitBattle( Game game ) {
			base.OnExitBattle( game );
			Reset_Attack();
			DS_Battle.Clear();
			StatusStorage.Clear();
			foreach ( var equipment in equipments ) {
				equipment.OnBattleEnd();
			}
		}

		/// <summary>
		/// Hit counts per monster reference, written by OnHit and read by the
		/// Turret_Target_HitCount field.
		/// </summary>
		public Dictionary<UPRef<Monster>, PerTargetData> PerTargetDataDict { get; private set; } = new Dictionary<UPRef<Monster>, PerTargetData>();

		public override void Update() {
			base.Update();
			// Cached field values are dropped at the start of each frame so this frame's reads see
			// current modifiers and equipment.
			Context.ClearCache_Values();

			TryDrawRange();

			foreach ( var e in Equipments ) {
				e.Update();
			}
			// Trimming happens after the loop rather than inside it, so the equipment list is not
			// modified while Equipments is being enumerated.
			RemoveExtraEquipment();


			// Statuses tick only during a battle, using battle delta time.
			if ( Game.Battle.InBattle ) {
				StatusStorage.Update( Game.Battle.Time_Delta );
			}
		}
		protected override void OnSpawn() {
			base.OnSpawn();
			// The status storage is created on the first spawn and then reused and cleared on
			// later spawns from the pool.
			Context.Clear();
			( StatusStorage ??= new StatusSystem.StatusStorage( this ) ).Clear();
		}
		protected override void OnDespawn() {
			base.OnDespawn();
			// The shared list belongs to the game, not to this turret, so it is kept on despawn.
			if ( !ShareEquipment ) equipments.Clear();
			StatusStorage.Clear();
		}




		/// <summary>
		/// Distinct from the parameterless equipment Update called in Update: this overload
		/// advances equipment by battle delta time at frame start.
		/// </summary>
		public override void OnFrameStart( Game game ) {
			base.OnFrameStart( game );
			foreach ( var equipment in equipments ) {
				equipment.Update( game.Battle.Time_Delta );
			}
		}

		public override void OnConstructionStart( Game game ) {
			base.OnConstructionStart( game );
		}

		#region 攻击
		/// <summary>
		/// Runs once per successful TryAttack, however many targets were engaged. It counts the
		/// attack, notifies equipment, fires the attack event, then plays animation and sound.
		/// </summary>
		private void OnAttack() {
			DS_Battle[Fields.F_Turret.Turret_AttackCount_Battle.GetBaseKey()]++;

			foreach ( var equipment in Equipments ) {
				equipment.OnAttack();
			}
			Fields.Events_Turret.Turret_OnAttack.InvokeEvent( Context );


			PlayAnimClip( Setting.AnimClip_Attack );
			Audio_PlayOnAttack();
		}

		public void OnKill( Monster victim ) {
			DS_Battle[Fields.F_Turret.Turret_KillCount_Battle.GetBaseKey()]++;
			// Context.target is set only for the duration of the equipment hooks and the kill
			// event, so field formulas evaluated there see the victim.
			Context.target = victim;
			foreach ( var equipment in Equipments ) {
				equipment.OnKill( victim );
			}
			Fields.Events_Turret.Turret_OnKill.InvokeEvent( Context );
			Context.target = null;
		}
		private void OnHit( Monster victim ) {
			Context.target = victim;
			// PerTargetData is a struct, so the incremented copy must be written back into the
			// dictionary; without the assignment on the following lines the count would be lost. A
			// first hit starts from a new value, giving a count of 1.
			if ( !PerTargetDataDict.TryGetValue( victim.UPRef, out var perTargetData ) ) {
				perTargetData = new PerTargetData();
			}
			perTargetData.hitCount++;
			PerTargetDataDict[victim.UPRef] = perTargetData;

			foreach ( var equipment in equipments ) {
				equipment.OnHit( victim );
			}
			Fields.Events_Turret.Turret_OnHit.InvokeEvent( Context );
			Context.target = null;
		}
		/// <summary>
		/// Called only from DealDamage when the victim's health damage is positive. It adds one to
		/// the damage count and the amount to the damage sum.
		/// </summary>
		private void OnDealDamage( Monster victim, decimal damage ) {
			DS_Battle[Fields.F_Turret.Turret_DamageCount_Battle.GetBaseKey()]++;
			DS_Battle[Fields.F_Turret.Turret_DamageSum_Battle.GetBaseKey()] += damage;
			Context.target = victim;
			foreach ( var equipment in Equipments ) {
				equipment.OnDealDamage( victim, damage );
			}
			Fields.Events_Turret.Turret_OnDamage.InvokeEvent( Context );
			Context.target = null;
		}

		/// <summary>
		/// Rebuilt by each TryAttack through FindMonstersInRange; TargetsCountInRange and target
		/// validation read it.
		/// </summary>
		private HashSet<Monster> targetsInRange = new HashSet<Monster>();
		public int TargetsCountInRange => targetsInRange.Count;
		public bool IsAttacking => attacks.Count > 0;
		/// <summary>
		/// True when battle time has reached t_coolingDone, the time at which Update_TryAttack
		/// allows the next attack.
		/// </summary>
		public bool IsCooling => Game.Battle.Time >= t_coolingDone;

		private float t_coolingDone;
		/// <summary>
		/// Pending multi-hit attacks, one per engaged target. Attack is a struct, so updates must
		/// be written back into the list.
		/// </summary>
		private List<Attack> attacks = new List<Attack>();
		/// <summary>
		/// Currently chosen targets in priority order; index 0 is the one the model turns toward.
		/// </summary>
		private List<UPRef<Monster>> targets = new List<UPRef<Monster>>();

		private void Reset_Attack() {
			t_coolingDone = 0;
			attacks.Clear();
			targetsInRange.Clear();
			targets.Clear();
		}

		/// <summary>
		/// Reads all damage fields with Context.target set to the victim, so formulas may vary per
		/// target. For example, base damage 10, crit multiplier 2 and a crit gives 20; acid 4 with
		/// Turret_AcidCanCrit off stays 4. The hit VFX scale is carried along for Spawn_Hit_Effect.
		/// </summary>
		private Damage GetDamage( Monster target ) {
			Context.target = target;
			var baseDamage = Fields.F_Turret.AttackDamage.GetValue( Context ).AsNumber();
			var critChance = Fields.F_Turret.CritChance.GetValue( Context ).AsFloat();
			var critDamageMulti = Fields.F_Turret.CritDamageMulti.GetValue( Context ).AsNumber();
			var baseAcidDamage = Fields.F_Turret.AcidDamage.GetValue( Context ).AsNumber();
			var damage = new Damage() {
				source = this,
				isCrit = Random.GetBool( critChance ),
			};
			damage.damage = baseDamage * ( damage.isCrit ? critDamageMulti : 1 );
			var acidCanCrit = Fields.F_Turret.Turret_AcidCanCrit.GetValue( Context ).AsBool();
			damage.acidDamage = baseAcidDamage * ( acidCanCrit && damage.isCrit ? critDamageMulti : 1 );
			damage.hitVFXScaleMultiplier = Fields.F_Turret.Turret_HitVFXScaleMultiplier.GetValue( Context ).AsNumber();

			Context.target = null;
			return damage;
		}
		/// <summary>
		/// The cooldown is set only when an attack actually started, so an idle turret retries on
		/// every call. For example, a successful attack at time 5 with interval 1.5 blocks new
		/// attacks until 6.5. Aiming and pending sub-attacks still advance during cooldown.
		/// </summary>
		public void Update_TryAttack( Game game ) {
			var time = game.Battle.Time;
			if ( time >= t_coolingDone && TryAttack( game ) ) {
				var interval = Fields.F_Turret.AttackInterval_Final.GetValue( Context ).AsFloat();
				t_coolingDone = time + interval;
			}
			LookAtTargets();
			UpdateAttacks( game );
		}

		/// <summary>
		/// Advances every pending Attack by at most one sub-attack per call, once its
		/// nextAttackTime is reached. For example, attackCount 3 and sub-interval 0.2 started at 10
		/// fire near 10, 10.2 and 10.4, and the entry is removed on the first call after the count
		/// reaches 0. The loop runs backwards so RemoveAt does not shift entries still to be
		/// visited.
		/// </summary>
		private void UpdateAttacks( Game game ) {
			var subInterval = Fields.F_Turret.AttackSubInterval.GetValue( Context ).AsFloat();
			var attackType = Fields.F_Turret.AttackType.GetValue( Context ).AsNEnum<TurretSettings.AttackTypes>();
			for ( int i = attacks.Count - 1; i >= 0; i-- ) {
				var atk = attacks[i];
				if ( atk.IsDone ) {
					attacks.RemoveAt( i );
					continue;
				}
				var time = game.Battle.Time;
				// Works on the local copy atk and returns it so the caller can store the
				// decremented count and new time back into the list.
				Attack DoSubAttack() {
					Spawn_Fire_Effect();

					var dmg = GetDamage( atk.target.TargetMonster );
					// Both instant types hurt the target immediately, while Projectile hands the
					// precomputed damage to a spawned projectile. With no attack type set, no
					// damage is dealt, but effects still spawn and the count still decrements.
					if ( attackType != null ) { switch ( attackType ) {
						case TurretSettings.AttackTypes.Projectile: {
								Spawn_Projectile_Effect( game, atk, dmg );
								break;
							}
						case TurretSettings.AttackTypes.InstantAOE:
						case TurretSettings.AttackTypes.InstantDamage: {
								DealDamage( dmg, atk.target.TargetMonster );
								break;
							}
					} }
					Spawn_AOE_Effect( atk );
					Spawn_Directional_Effect( atk );
					atk.attackCount--;
					atk.nextAttackTime = time + subInterval;
					return atk;
				}
				do {//to allow for async display
					if ( time >= atk.nextAttackTime ) {
						// The assignment writes the modified struct back; without it the
						// sub-attack would repeat forever.
						attacks[i] = DoSubAttack();
					}
				} while ( false );
			}
		}
		/// <summary> Returns true if a successful attack happened. </summary>
		private bool TryAttack( Game game ) {
			// Range membership and target choice are refreshed only here, that is, only when the
			// cooldown allows an attack.
			FindMonstersInRange( game, targetsInRange );
			UpdateTargets();
			// Each new Attack gets this many sub-hits, which UpdateAttacks spends one per
			// sub-interval.
			var attackCount = Fields.F_Turret.AttackCount.GetValue( Context ).AsInt();
			var time = game.Battle.Time;
			bool attackSuccess = false;
			var attackType = Fields.F_Turret.AttackType.GetValue( Context ).AsNEnum<TurretSettings.AttackTypes>();
			if ( attackType != null ) { switch ( attackType ) {
				case TurretSettings.AttackTypes.InstantDamage: {
						foreach ( var refMonster in targets ) {
							// Targets whose component is gone are skipped; attackSuccess is true
							// only if at least one Attack was queued.
							var monster = refMonster.Component;
							if ( monster != null ) {
								// The hit position offset is re-rolled before each new attack so
								// hit effects for this volley use a fresh point on the monster.
								Refresh_Hit_DamageNumber_PosOffset( monster );
								attackSuccess = true;
								var att = new Attack() {
									target = new CombatSystem.AttackTarget( monster.UPRef ),
									attackCount = attackCount,
									nextAttackTime = time,
								};
								attacks.Add( att );
							}
						}
						break;
					}

				case TurretSettings.AttackTypes.InstantAOE: {
						foreach ( var refMonster in targets ) {
							var monster = refMonster.Component;
							if ( monster != null ) {
								Refresh_Hit_DamageNumber_PosOffset( monster );
								attackSuccess = true;
								var att = new Attack() {
									target = new CombatSystem.AttackTarget( monster.UPRef ),
									attackCount = attackCount,
									nextAttackTime = time,
									//only the first enemy will trigger the AOE effect
									spawn_AOE_Effect = targets.IndexOf( refMonster ) == 0
								};
								attacks.Add( att );
							}
						}
						break;
					}

				case TurretSettings.AttackTypes.Projectile: {
						foreach ( var refMonster in targets ) {
							var monster = refMonster.Component;
							if ( monster != null ) {
								Refresh_Hit_DamageNumber_PosOffset( monster );
								attackSuccess = true;
								var att = new Attack() {
									target = new CombatSystem.AttackTarget( monster.UPRef ),
									attackCount = attackCount,
									nextAttackTime = time,
								};
								attacks.Add( att );
							}
						}
						break;
					}
			} }

			if ( attackSuccess ) {
				OnAttack();
			}
			return attackSuccess;
		}
		/// <summary>
		/// The for(;;) loop runs once and uses break as an early exit, such as for a destroyed
		/// victim. firstHand marks the original hit; splash and linked copies are dealt with
		/// firstHand false, so they neither trigger hit effects or OnHit nor spread further.
		/// </summary>
		public void DealDamage( Damage dmg, Monster victim, bool firstHand = true ) {
			for ( ; ; ) {
				if ( !victim ) break;

				if ( firstHand ) {
					// isCrit is raised only around the hit hooks and around RecieveDamage, so
					// fields read there can tell a crit from a normal hit.
					Context.isCrit = dmg.isCrit;
					Spawn_Hit_Effect( victim, dmg.hitVFXScaleMultiplier );
					OnHit( victim );
					victim.OnBeingHit( this );
					Context.isCrit = false;
				}


				Context.isCrit = dmg.isCrit;
				var healthDamage = victim.RecieveDamage( dmg );
				// Only positive health damage counts as dealt damage, so damage fully absorbed by
				// the victim fires no damage event.
				if ( healthDamage.damage > 0 ) OnDealDamage( victim, healthDamage.damage );
				Context.isCrit = false;

				if ( firstHand ) {//暂时不考虑连锁攻击
					// The do/while(false) lets either disabling condition skip splash via break
					// while still reaching the link-damage step after it.
					do {
						var cannotSplash = Fields.F_Turret.Turret_CannotSplash.GetValue( Context ).AsBool();
						if ( cannotSplash ) break;

						var splashRadius = Fields.F_Turret.Turret_SplashRadius.GetValue( Context ).AsInt();
						if ( splashRadius <= 0 ) break;

						var splashDamageMulti = Fields.F_Turret.Turret_SplashDamageMulti.GetValue( Context ).AsNumber();
						var splashRange = RangeTableData.GetRangeSet( TurretSettings.RangeTypes.Circle, splashRadius );
						// Damage is a struct, so scaling the copy leaves dmg intact for the link
						// step. For example, damage 100, acid 10 and multiplier 0.5 deal 50 and 5
						// to every other living monster whose offset from the victim lies inside
						// the splash circle.
						var _dmg = dmg;
						_dmg.damage *= splashDamageMulti;
						_dmg.acidDamage *= splashDamageMulti;

						foreach ( var refMonster in Game.Battle.Monsters_Living ) {
							var monster = refMonster.Component;
							if ( monster == victim ) continue;
							var delta = monster.Coord - victim.Coord;
							if ( splashRange.Contains( delta ) ) {
								DealDamage( _dmg, monster, false );
							}
						}
					} while ( false );


					// The link factor is read from the victim's own context. A positive factor
					// passes a scaled copy of the original damage to every other living monster
					// flagged as damage-linked, independent of distance; such a monster may also
					// have taken splash.
					var linkFactor = Fields.F_Monster.Monster_DamageLinkFactor.GetValue( victim.Context ).AsNumber();
					if ( linkFactor > 0 ) {
						var _dmg = dmg;
						_dmg.damage *= linkFactor;
						_dmg.acidDamage *= linkFactor;

						foreach ( var refMonster in Game.Battle.Monsters_Living ) {
							var monster = refMonster.Component;
							if ( monster == victim ) continue;
							if ( Fields.F_Monster.Monster_DamageLinked.GetValue( monster.Context ).AsBool() ) {
								DealDamage( _dmg, monster, false );
							}
						}
					}
				}
				break;
			}
		}

		/// <summary>
		/// Collects beacon buildings from the terrain whose coordinates fall inside rangeTable,
		/// placed at this turret's coordinate and orientation. Each newly found beacon is then
		/// searched through its own EffectRangeTable, so beacon chains are followed. The Contains
		/// check stops two beacons in each other's range from recursing forever.
		/// </summary>
		private void FindBeaconsInRange( RangeTable rangeTable, List<UPRef<Building>> list, bool recursive = true ) {
			if ( Terrain == null ) return;

			foreach ( var refBuilding in Terrain.Data.TurretRefs_Beacon ) {
				var beacon = refBuilding.Component as Building_Turret;
				var isBeacon = beacon &&
					rangeTable.Contains( beacon.Coord, Orientation, Coord );
				if ( isBeacon && !list.Contains( refBuilding ) ) {
					list.Add( refBuilding );
					if ( recursive ) beacon.FindBeaconsInRange( beacon.EffectRangeTable, list );
				}
			}
		}
		private void FindMonstersInRange( Game game, HashSet<Monster> targetsInRangeHashSet ) {
			// The pooled buffer is returned when the using block ends, so beacon references must
			// not be kept past it.
			using ( var beacons = Utility.BufferList<UPRef<Building>>.Spawn() ) {
				this.FindBeaconsInRange( AttackRangeTable, beacons );
				FindMonstersInRange( game, targetsInRange, AttackRangeTable, beacons );
			}
		}
		/// <summary>
		/// Clears the given set, then adds each living monster of a targetable kind (aerial or
		/// ground per fields). A monster is added if its position, converted to this turret's local
		/// grid frame, lies in rangeTable, or else lies in any listed beacon's effect range in that
		/// beacon's frame. With beacons null, only the direct range counts.
		/// </summary>
		private void FindMonstersInRange( Game game, HashSet<Monster> targetsInRangeHashSet, RangeTable rangeTable, IEnumerable<UPRef<Building>> beacons = null ) {
			targetsInRangeHashSet.Clear();

			var canTargetAerialUnit = Fields.F_Turret.CanTargetAerialUnit.GetValue( Context ).AsBool();
			var canTargetGroundUnit = Fields.F_Turret.CanTargetGroundUnit.GetValue( Context ).AsBool();
			foreach ( var refMonster in game.Battle.Monsters_Living ) {
				var monster = refMonster.Component;
				if ( monster ) {
					if ( monster.IsAerialUnit && canTargetAerialUnit || monster.IsGroundUnit && canTargetGroundUnit ) {
						var localCoord = monster.Coord.WorldToLocalCoord( Coord, Orientation );

						if ( rangeTable.Contains( localCoord ) ) {
							targetsInRangeHashSet.Add( monster );
						}
						else if ( beacons != null ) {
							foreach ( var beacon in beacons ) {
								var beaconTurret = beacon.Component as Building_Turret;
								if ( beaconTurret != null ) {
									var localCoordOfBeacon = monster.Coord.WorldToLocalCoord( beaconTurret.Coord, beaconTurret.Orientation );

									if ( beaconTurret.EffectRangeTable.Contains( localCoordOfBeacon ) ) {
										targetsInRangeHashSet.Add( monster );
										break;
									}
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Straight-line world distance in 3D, used by the Cloest and Furthest targeting types.
		/// </summary>
		private float DistanceToMonster( Monster monster ) => ( this.transform.position - monster.transform.position ).magnitude;
		/// <summary>移除无效目标并增量移除不再靶向的目标</summary>
		private void ClearInvalidTargets() {
			for ( int i = targets.Count - 1; i >= 0; i-- ) {
				var target = targets[i].Component;
				if ( target == null || !target.Alive || !targetsInRange.Contains( target ) ) {
					targets.RemoveAt( i );
				}
			}
		}
		/// <summary>
		/// Smaller values rank first because UpdateTargets sorts ascending, so the "highest"
		/// variants negate their measure. For example, under First a monster with 3 units of path
		/// left beats one with 8. Unknown types give 0 and leave the order to the secondary value.
		/// </summary>
		private decimal GetTargetingValue( Monster monster, TurretSettings.TargetingTypes targetingType ) {
			return targetingType switch {
				TurretSettings.TargetingTypes.First => (decimal)monster.PathPos.DistanceRemain,
				TurretSettings.TargetingTypes.Last => -(decimal)monster.PathPos.DistanceRemain,
				TurretSettings.TargetingTypes.LowestHP => monster.HP,
				TurretSettings.TargetingTypes.HighestHP => -monster.HP,
				TurretSettings.TargetingTypes.Cloest => (decimal)DistanceToMonster( monster ),
				TurretSettings.TargetingTypes.Furthest => -(decimal)DistanceToMonster( monster ),
				TurretSettings.TargetingTypes.LowestAcidBurn => monster.AcidBurn,
				TurretSettings.TargetingTypes.HighestAcidBurn => -monster.AcidBurn,
				TurretSettings.TargetingTypes.Slowest => (decimal)monster.Speed,
				TurretSettings.TargetingTypes.Fastest => -(decimal)monster.Speed,
				TurretSettings.TargetingTypes.Random => (decimal)Random.GetFloat(),
				_ => 0.0m
			};
		}
		/// <summary>
		/// Both rankings are computed together so ties in the primary fall back to the secondary.
		/// </summary>
		private (decimal primary, decimal secondary) GetTargetingValue( Monster monster, TurretSettings.TargetingTypes targetingType, TurretSettings.TargetingTypes secondaryTargetingType ) {
			return (
				GetTargetingValue( monster, targetingType ),
				GetTargetingValue( monster, secondaryTargetingType )
			);
		}
		/// <summary>
		/// Rebuilds the target list. With lock-on, surviving targets are kept and only free slots
		/// are refilled; without it the list starts empty each time. Turret_CanAttackAllTargets
		/// lifts the cap to int.MaxValue, and subtracting a non-negative count from that cannot
		/// overflow.
		/// </summary>
		private void UpdateTargets() {
			if ( targetsInRange.Count <= 0 ) {
				targets.Clear();
				return;
			}

			var locked = Fields.F_Turret.AttackLockOnTarget.GetValue( Context ).AsBool();

			var maxTargetCount = Fields.F_Turret.Turret_CanAttackAllTargets.GetValue( Context ).AsBool() ? int.MaxValue : Fields.F_Turret.AttackMaxTargets.GetValue( Context ).AsInt();

			var targetingType = Fields.F_Turret.AttackTargetingType.GetValue( Context ).AsEnum( TurretSettings.TargetingTypes.First );
			var secTargetingType = Fields.F_Turret.SecondaryAttackTargetingType.GetValue( Context ).AsEnum( TurretSettings.TargetingTypes.First );

			if ( locked ) {
				ClearInvalidTargets();
			}
			else {
				targets.Clear();
			}


			var numToFind = maxTargetCount - targets.Count;
			if ( numToFind > 0 ) {
				// If every remaining candidate fits, no sorting is needed; already locked monsters
				// are skipped so none appears twice.
				if ( numToFind >= targetsInRange.Count ) {
					//other that what the list is locked, add all rest of targets.

					foreach ( var monster in targetsInRange ) {
						if ( !targets.Exists( t => t.Component == monster ) ) targets.Add( monster.UPRef );
					}
				}
				else {
					using ( var sortedTargets = Utility.BufferList<Monster>.Spawn( targetsInRange ) )
					using ( var targetingValues = Utility.BufferDict<Monster, (decimal primary, decimal secondary)>.Spawn() ) {
						// Each monster's values are computed once before sorting, so Random
						// targeting gives the comparator a fixed value per monster instead of a
						// new roll for each comparison.
						foreach ( var m in sortedTargets ) targetingValues[m] = GetTargetingValue( m, targetingType, secTargetingType );
						sortedTargets.Sort( ( a, b ) => {
							var targetingA = targetingValues[a];
							var targetingB = targetingValues[b];

							var c0 = targetingA.primary.CompareTo( targetingB.primary );
							return c0 == 0 ? targetingA.secondary.CompareTo( targetingB.secondary ) : c0;
						} );

						// For example, with 5 monsters in range, no locked targets and a maximum
						// of 2, the two with the lowest (primary, secondary) values are added.
						var min = Mathf.Min( sortedTargets.Count, numToFind );
						for ( var i = 0; i < min; i++ ) {
							targets.Add( sortedTargets[i].UPRef );
						}
					}
				}
			}
		}

		/// <summary>
		/// Turns the model toward targets[0] around the vertical axis only, moving a LookAtEaseStep
		/// fraction of the way per call through Slerp. It also drags the latest directional and
		/// fire effects along with the muzzle and target. Returns true when aiming is disabled,
		/// there is no valid target or the model is within 10 degrees of the target; otherwise
		/// false.
		/// </summary>
		private bool LookAtTargets() {
			if ( !this.ModelTransform ) return false;
			targets.TryGet( 0, out var primaryTarget );
			if ( primaryTarget.IsValid && LookAtTarget ) {
				var lookAtDirWithTilt = ( primaryTarget.GameObject.transform.position - this.ModelTransform.position ).ProjectOnPlane( Vector3.up ).normalized;

				// The check matters when the target sits directly above or below, where the
				// projected direction is zero and LookRotation has no direction to use.
				if ( lookAtDirWithTilt != Vector3.zero ) {
					var quaternion = Quaternion.LookRotation( lookAtDirWithTilt, Vector3.up );
					this.ModelTransform.rotation = Quaternion.Slerp( this.ModelTransform.rotation, quaternion, LookAtEaseStep );
				}

				if ( Directional_Effect_UPRef != (Null)null ) {//尽量只有一个方向特效, 但不一定
					if ( Directional_Effect_UPRef.IsValid ) {
						// The directional effect is stretched to the current muzzle-to-target
						// distance through GetScaleFactor, so the beam keeps reaching a moving
						// target.
						Directional_Effect_UPRef.GameObject.transform.localScale = GetScaleFactor( Vector3.Distance( AttackSpawnPoint, primaryTarget.GameObject.transform.position ) );
						Directional_Effect_UPRef.GameObject.transform.position = AttackSpawnPoint;
						Directional_Effect_UPRef.GameObject.transform.Translate( DirectionalEffect_SpawnPosOffset, RootTransform );
						Directional_Effect_UPRef.GameObject.transform.LookAt( primaryTarget.Component.HitPos, Vector3.up );
					}
				}
				if ( Fire_Effect_UPRef != (Null)null ) {//尽量只有一个视觉特效, 但不一定
					if ( Fire_Effect_UPRef.IsValid ) {
						// A fire effect parented to the spawn transform already follows it; only
						// an unparented one must be repositioned here.
						if ( !Is_FireEffect_SetSpawnPointAsParent ) {//让开火特效跟着枪口走
							Fire_Effect_UPRef.GameObject.transform.position = AttackSpawnPoint;
							Fire_Effect_UPRef.GameObject.transform.Translate( FireEffect_SpawnPosOffset, AttackSpawnTransform );
							Fire_Effect_UPRef.GameObject.transform.LookAt( primaryTarget.Component.HitPos, Vector3.up );
						}
					}
				}

				if ( Vector3.Angle( this.ModelTransform.forward, lookAtDirWithTilt ) <= 10f ) {
					return true;
				}
				return false;
			}
			return true;
		}

		/// <summary>
		/// A turret with IsTurret set draws its attack range in blue and forces every beacon
		/// reachable through it to draw too. Any other building (such as a beacon) draws its effect
		/// range in orange. forceShow lets those beacons draw even when they are not selected or
		/// hovered.
		/// </summary>
		private void TryDrawRange( bool forceShow = false ) {
			if ( ShowRange || forceShow ) {
				if ( TurretSetting.IsTurret ) {
					RangeIndicatorManager.DrawRange_Blue( AttackRangeTable, transform.position, Orientation );
					using ( var beacons = Utility.BufferList<UPRef<Building>>.Spawn() ) {
						FindBeaconsInRange( AttackRangeTable, beacons );
						foreach ( var refBeacon in beacons ) {
							if ( refBeacon.Component is Building_Turret beacon ) {
								beacon.TryDrawRange( true );
							}
						}
					}
					return;
				}
				RangeIndicatorManager.DrawRange_Orange( EffectRangeTable, transform.position, Orientation );
			}
		}
		#endregion

		#region 画面特效

		/// <summary>
		/// The effect level is read from a field, so modifiers can change it at runtime.
		/// </summary>
		protected override int EffectLevel => Fields.F_Turret.EffectLevel.GetValue( Context ).AsInt();
		private GameObject Fire_Effect => VfxSetting?.Fire_Effect;
		private GameObject Projectile_Effect => VfxSetting?.Projectile_Effect;
		private GameObject Hit_Effect => VfxSetting?.Hit_Effect;
		private GameObject AOE_Effect => VfxSetting?.AOE_Effect;
		private GameObject Directional_Effect => VfxSetting?.Directional_Effect;
		NullableFloat standardLengthX => VfxSetting.StandardLengthX;
		NullableFloat standardLengthY => VfxSetting.StandardLengthY;
		NullableFloat standardLengthZ => VfxSetting.StandardLengthZ;
		/// <summary>
		/// Each spawn delay falls back to 0 when there is no VFX setting, so the effect task then
		/// completes without waiting.
		/// </summary>
		private float projectile_SpawnDelay => VfxSetting?.Projectile_SpawnDelay ?? 0;
		private float FireEffect_SpawnDelay => VfxSetting?.FireEffect_SpawnDelay ?? 0;
		private float DirectionalEffect_SpawnDelay => VfxSetting?.DirectionalEffect_SpawnDelay ?? 0;
		private float AoeEffect_SpawnDelay => VfxSetting?.AoeEffect_SpawnDelay ?? 0;



		private Vector3 FireEffect_SpawnPosOffset => VfxSetting?.Fire_Effect_SpawnPosOffset ?? Vector3.zero;
		private Vector3 DirectionalEffect_SpawnPosOffset => VfxSetting?.DirectionalEffect_SpawnPosOffset ?? Vector3.zero;



		private Utility.PoolSystem.UPRef Fire_Effect_UPRef { get; set; }
		private bool Is_FireEffect_SpawnPoint_IsRootFire => VfxSetting?.Is_FireEffect_SpawnPoint_IsRootFire ?? true;
		private bool Is_FireEffect_SetSpawnPointAsParent => VfxSetting?.Is_FireEffect_SetSpawnPointAsParent ?? true;
		/// <summary>
		/// After the configured delay, spawns a pooled fire effect, either parented to the spawn
		/// transform with its local transform reset or only placed at its position. The offset is
		/// applied in the spawn transform's local space. Only the most recent instance is kept in
		/// Fire_Effect_UPRef for LookAtTargets to steer, and each instance despawns after
		/// EffectDespawnDelay.
		/// </summary>
		private void Spawn_Fire_Effect() {
			if ( Fire_Effect == null ) return;
			TaskManager.Add( UnityTasks.WaitSeconds( FireEffect_SpawnDelay ) ).E_OnDone.AddListener( taskContext => {
				Fire_Effect_UPRef = PoolManager.Spawn( Fire_Effect, poolItem => {
					if ( Is_FireEffect_SetSpawnPointAsParent ) {
						poolItem.gameObject.transform.SetParent( AttackSpawnTransform, false );
						poolItem.gameObject.transform.Reset();
					}
					else {
						poolItem.gameObject.transform.position = AttackSpawnTransform.position;
					}
					poolItem.gameObject.transform.Translate( FireEffect_SpawnPosOffset, AttackSpawnTransform );
				} );
				TimedObjectsManager.Inst.TimedDespawn( Fire_Effect_UPRef, EffectDespawnDelay );
			} );
		}

		//INFO: projectile
		private void Spawn_Projectile_Effect( Game game, Attack attack, Damage dmg ) {
			if ( Projectile_Effect == null ) return;
			// The lambda captures copies of the Attack and Damage structs as they were when the
			// sub-attack fired, so later changes to the pending attack do not affect this
			// projectile.
			TaskManager.Add( UnityTasks.WaitSeconds( projectile_SpawnDelay ) ).E_OnDone.AddListener( taskContext => {
				game.Battle.SpawnProjectile( Projectile_Effect, this, attack.target, dmg, VfxSetting );
			} );
		}
		private bool Is_HitEffect_SpawnPoint_IsRandom => VfxSetting?.Is_HitEffect_SpawnPoint_IsRandom ?? true;
		private bool Is_HitEffect_AlongAttackDirection => VfxSetting?.Is_HitEffect_AlongAttackDirection ?? false;
		private bool Is_HitEffect_SetMonsterAsParent => VfxSetting?.Is_HitEffect_SetMonsterAsParent ?? true;

		/// <summary>
		/// Spawned immediately, without delay, at the victim's hit position or its transform
		/// position, optionally parented to the victim so it moves with it. The scale is uniform;
		/// for example, a multiplier of 1.5 gives (1.5, 1.5, 1.5).
		/// </summary>
		private void Spawn_Hit_Effect( Monster victim, decimal hitVFXScaleMultiplier ) {
			if ( Hit_Effect == null ) return;
			var refPoolItem = PoolManager.Spawn( Hit_Effect, a => {
				var gameObject = a.gameObject;
				var transform = gameObject.transform;
				var spawnPos = Is_HitEffect_SpawnPoint_IsRandom ? victim.HitPos : victim.transform.position;
				if ( Is_HitEffect_SetMonsterAsParent ) {
					transform.SetParent( victim.transform );
					transform.position = spawnPos;
				}
				else {
					gameObject.transform.position = spawnPos;
				}
				if ( Is_HitEffect_AlongAttackDirection ) {
					// The direction is projected onto the horizontal plane and normalized, as in
					// LookAtTargets, so hit effects lean only in yaw.
					var lookAtDirWithTilt = ( victim.transform.position - this.ModelTransform.position ).ProjectOnPlane( Vector3.up ).normalized;
					if ( lookAtDirWithTilt != Vector3.zero ) {
						var quaternion = Quaternion.LookRotation( lookAtDirWithTilt, Vector3.up );
						transform.rotation = quaternion;
					}
				}
				transform.localScale = (float)hitVFXScaleMultiplier * Vector3.one;
			} );

			TimedObjectsManager.Inst.TimedDespawn( refPoolItem, EffectDespawnDelay );
		}
		//INFO: AOE
		private void Spawn_AOE_Effect( Attack attack ) {
			if ( AOE_Effect == null ) return;
			if ( attack.spawn_AOE_Effect == false ) return;

			TaskManager.Add( UnityTasks.WaitSeconds( AoeEffect_SpawnDelay ) ).E_OnDone.AddListener( taskContext => {
				// The range is read when the delay ends, not when the attack fired, and is passed
				// to GetScaleFactor as the distance the effect should cover.
				var range = Fields.F_Turret.AttackRange_Final.GetValue( Context ).AsInt();
				var refPoolItem = PoolManager.Spawn( AOE_Effect, a => {
					a.gameObject.transform.position = RootTransform.position;
					a.gameObject.transform.localScale = GetScaleFactor( range );
				} );
				TimedObjectsManager.Inst.TimedDespawn( refPoolItem, EffectDespawnDelay );
			} );
		}

		//INFO: direction
		private Utility.PoolSystem.UPRef Directional_Effect_UPRef { get; set; }
		private void Spawn_Directional_Effect( Attack attack ) {
			if ( Directional_Effect == null ) return;
			TaskManager.Add( UnityTasks.WaitSeconds( DirectionalEffect_SpawnDelay ) ).E_OnDone.AddListener( _ => {
				// The target is checked after the delay because it may have died meanwhile; scale
				// and facing apply only when a monster is still attached.
				if ( attack.target.IsValid ) {
					Directional_Effect_UPRef = PoolManager.Spawn( Directional_Effect, poolItem_Effect => {
						var effect = poolItem_Effect.gameObject;
						effect.transform.position = AttackSpawnPoint;
						effect.transform.Translate( DirectionalEffect_SpawnPosOffset, RootTransform );
						if ( attack.target.TargetMonster != null ) {
							effect.transform.localScale = GetScaleFactor( Vector3.Distance( AttackSpawnPoint, attack.target.Position ) );
							effect.transform.LookAt( attack.target.Position, Vector3.up );
						}
					} );
					TimedObjectsManager.Inst.TimedDespawn( Directional_Effect_UPRef, EffectDespawnDelay );
				}
			} );
		}

		/// <summary>
		/// Each axis is scaled by distance divided by that axis's standard length when it is set
		/// and larger than 0.01 in magnitude; otherwise that axis stays 1. For example, distance 6
		/// with X standard 2 and Y unset gives x = 3 and y = 1.
		/// </summary>
		private Vector3 GetScaleFactor( float distance ) {
			float x = standardLengthX.HasValue && Math.Abs( standardLengthX.Value ) > 0.01f ? distance / standardLengthX.Value : 1;
			float y = standardLengthY.HasValue && Math.Abs( standardLengthY.Value ) > 0.01f ? distance / standardLengthY.Value : 1;
			float z = standardLengthZ.HasValue && Math.Abs( standardLengthZ.Value ) > 0.01f ? distance / standardLengthZ.Value : 1;
			return new Vector3( x, y, z );
		}

		/// <summary>
		/// A null monster is ignored; otherwise the monster picks a new hit offset used by later
		/// hit effects and damage numbers.
		/// </summary>
		private void Refresh_Hit_DamageNumber_PosOffset( Monster monster ) {
			if ( monster != null ) {
				monster.Refresh_HitPosOffset();
			}
		}
		#endregion

		#region 声音
		private void Audio_PlayOnAttack() {
			// A missing audio setting passes null to PlayAudio.
			PlayAudio( Setting.AudioSetting?.ClipSetting_Fire );
		}
		#endregion

		/// <summary>
		/// One queued multi-hit attack on a single target. As a value type it is copied on every
		/// read, so changes must be stored back into the attacks list.
		/// </summary>
		private struct Attack {
			public int attackCount;
			public float nextAttackTime;
			public CombatSystem.AttackTarget target;
			public bool spawn_AOE_Effect;
			/// <summary>
			/// Done once no sub-hits remain; a non-positive starting count makes it done on
			/// creation.
			/// </summary>
			public bool IsDone => attackCount <= 0;
		}
		/// <summary>
		/// Connects the turret to the data-field system: it exposes turret facts as field data and
		/// performs turret actions. target and isCrit are set only temporarily by the turret
		/// methods, so their values are meaningful only inside those calls.
		/// </summary>
		public class FieldContext : DataFieldContext {
			private Game game;
			private Building_Turret turret;
			public Monster target;
			public bool isCrit;
			public FieldContext( Building_Turret turret ) {
				this.game = Main.Game;
				this.turret = turret;
			}
			/// <summary>
			/// Caching follows the turret setting's flag, and Update clears cached values every
			/// frame either way.
			/// </summary>
			public override bool EnableValueCaching => turret.Setting.TurretSetting.EnableCache;
			public override string Name => "Turret: " + turret.Setting.SettingName;
			#region context
			protected override void CollectContexts( int contextFlag, FieldContexts contexts ) {
				base.CollectContexts( contextFlag, contexts );
				contexts.Add( game, true );
				// The current target may be null; it is added so target-dependent formulas can
				// find it during damage, hit, kill and effect-range calls.
				contexts.Add( target, true );

			}


			protected override void GetSubContexts( FieldContexts contexts ) {
				// Owners are reassigned first so that shared equipment consults this turret while
				// this context is being evaluated.
				this.turret.ResetEquipmentOwner();
				contexts.Add( this.turret?.equipments, true );
				contexts.Add( this.turret?.StatusStorage?.Statuses, true );
			}

			/// <summary>
			/// A Turret_ShareEquipment query is resolved with this context alone, so no equipment
			/// or status sub-context contributes to it; all other queries use the base collection.
			/// </summary>
			protected override void CollectContexts( FieldQuery query, FieldContexts contexts ) {
				if ( query.Setting.ResultKey == Fields.F_Turret.Turret_ShareEquipment.ToString() ) {
					contexts.Add( this );
				}
				else {
					base.CollectContexts( query, contexts );
				}
			}
			#endregion

			#region data
			/// <summary>
			/// isInterested starts true, and each listed key returns a value computed from turret
			/// state; unlisted keys go to the base class. Parameter-based keys use parameters[0] as
			/// a setting name. An unknown equipment setting returns false rather than a count.
			/// </summary>
			protected override DataValue GetData( FieldQuery fieldQuery, out bool isInterested ) {
				var parameters = fieldQuery.Parameters;
				isInterested = true;
				switch ( fieldQuery.Setting.ResultKey ) {
					case "Turret_TargetsCountInRange": return turret.TargetsCountInRange;
					case "Turret_SurroundingPassageCount_1": return turret.GetSurroundingPassageCount( 1 );
					case "Turret_SurroundingPassageCount_2": return turret.GetSurroundingPassageCount( 2 );
					case "Turret_SurroundingTurretCount_1": return turret.GetSurroundingTurretCount( 1 );
					case "Turret_SurroundingTurretCount_2": return turret.GetSurroundingTurretCount( 2 );
					case "Turret_SurroundingTurretMaxCount_1": return turret.GetSurroundingTurretMaxCount( 1 );
					case "Turret_SurroundingTurretMaxCount_2": return turret.GetSurroundingTurretMaxCount( 2 );
					case "Turret_TargetRange": return turret.GetTargetRange( target );
					case "Turret_EquipmentCount": return turret.Equipments.Count;
					case "Turret_IsBaseTurret": return turret.Setting.TurretSetting.TurretType == TurretSettings.TurretTypes.BaseTurret;
					case "Turret_IsSyntheticTurret": return turret.Setting.TurretSetting.TurretType == TurretSettings.TurretTypes.SynthesisTurret;
					// Outside a battle this is always false; inside, it compares the turret with
					// the first entry of the damage ranking, if the ranking exists.
					case "Turret_IsDPSRankOne": return this.game.Battle.InBattle ? turret == this.game.Data.BattleData.TurretDamageRankList?.FirstOrDefault().Item1.Component : false;
					case "Turret_HasUpgrade": return turret.HasUpgrade;
					case "Turret_IsCooling": return turret.IsCooling;
					case "Turret_SplashArea": return RangeTableData.GetRangeSet( TurretSettings.RangeTypes.Circle, Fields.F_Turret.Turret_SplashRadius.GetValue( this ).AsInt() ).TileCount;
					case "Turret_TargetEquipmentCount": {
							var equipmentSetting = SettingCenter.GetSetting<EquipmentSetting>( parameters[0].AsString() );
							if ( equipmentSetting != null ) return this.turret.equipments.Count( e => e.Setting == equipmentSetting );
							return false;
						}
					case "Turret_Target_TargetLocationAgainstTargetMoveDir": return turret.GetTargetLocationAgainstMoveDirState( target );
					case "Turret_Target_BuildingOrientationAgainstTargetMoveDir": return turret.GetOrientationAgainstTargetMoveDirState( target );
					case "Turret_Target_HitCount": return target != null ? ( turret.PerTargetDataDict.TryGetValue( target.UPRef, out var perTargetData ) ? perTargetData.hitCount : 0 ) : 0;
					case "Turret_IsCalculatingDamage": return target != null;
					case "Turret_DamageIsCrit": return isCrit;
					case "Turret_HasStatus": {
							var statusSetting = SettingCenter.GetSetting<StatusSetting>( parameters[0].AsString() );
							if ( statusSetting != null ) {
								return turret.StatusStorage.Contains( statusSetting );
							}
							return false;
						}
					// The final interval is the raw interval passed to MathEX.Clamp with the min
					// and max fields. When no max is set, the raw value itself stands in as max,
					// so the upper bound never cuts it.
					case "AttackInterval_Final": {
							var newInterval = Fields.F_Turret.AttackInterval.GetValue( this );
							var min = Fields.F_Turret.AttackInterval_Min.GetValue( this );
							var max = Fields.F_Turret.AttackInterval_Max.GetValue( this );
							if ( max.IsNull ) max = newInterval;
							return Utility.Math.MathEX.Clamp( newInterval.AsNumber(), min.AsNumber(), max.AsNumber(), Utility.Math.MathEX.ClampType.Both );
						}
					case "AttackRange_Final": {
							var newRange = Fields.F_Turret.AttackRange.GetValue( this );
							var min = Fields.F_Turret.AttackRange_Min.GetValue( this );
							var max = Fields.F_Turret.AttackRange_Max.GetValue( this );
							if ( max.IsNull ) max = newRange;
							return Utility.Math.MathEX.Clamp( newRange.AsNumber(), min.AsNumber(), max.AsNumber(), Utility.Math.MathEX.ClampType.Both );
						}
				}
				return base.GetData( fieldQuery, out isInterested );
			}
			/// <summary>
			/// Field values come from the turret setting, its effectors and the per-battle
			/// counters, on top of whatever the base class adds.
			/// </summary>
			protected override void CollectFieldSources( FieldSources sources ) {
				base.CollectFieldSources( sources );
				sources.Add( turret.TurretSetting );
				sources.Add( turret.Effectors );
				sources.Add( turret.DS_Battle );
			}
			#endregion

			#region event
			protected override void CollectEventListeners( FieldEventListeners listeners ) {
				base.CollectEventListeners( listeners );
				// Event actions attached to the turret setting listen for turret events such as
				// attack, hit, damage and kill.
				listeners.Add( turret.TurretSetting.EventActions );
			}
			/// <summary>
			/// Dispatches turret actions by key, with parameters read by position. Status actions
			/// look up a StatusSetting by name and pass this turret as the source. Any key not
			/// listed here goes to the base class.
			/// </summary>
			protected override void PerformAction( FieldAction fieldAction, out bool isInterested ) {
				isInterested = true;
				var parameters = fieldAction.Parameters;
				switch ( fieldAction.Setting.Key ) {
					case "Turret_Upgrade": {
							game.Construction.TryUpgradeBuilding( turret.UPRef );
							break;
						}
					case "Turret_ResetAttackInterval": {
							// Sets the next allowed attack time to now plus the given seconds,
							// which can shorten or lengthen the current cooldown.
							turret.t_coolingDone = game.Battle.Time + parameters[0].AsFloat();
							break;
						}
					case "Turret_AddStatus": {
							var statusSetting = SettingCenter.GetSetting<StatusSetting>( parameters[0].AsString() );
							var duration = parameters[1].AsFloat();
							var power = parameters[2].AsNumber();
							turret.StatusStorage.Add( statusSetting, duration, power, turret );
							break;
						}
					case "Turret_RemoveStatus": {
							var statusSetting = SettingCenter.GetSetting<StatusSetting>( parameters[0].AsString() );
							turret.StatusStorage.Remove( statusSetting );
							break;
						}

					case "Turret_ApplyStatusToMonsterInRange": {
							var radius = parameters[0].AsInt();
							var statusSetting = SettingCenter.GetSetting<StatusSetting>( parameters[1].AsString() );
							var duration = parameters[2].AsFloat();
							var power = parameters[3].AsNumber();
							// The circle is placed in the turret's local frame and beacons are
							// ignored, so only monsters within the radius of this turret are
							// affected.
							var range = RangeTableData.GetRangeSet( TurretSettings.RangeTypes.Circle, radius );
							using ( var monsters = Utility.BufferSet<Monster>.Spawn() ) {
								turret.FindMonstersInRange( game, monsters, range, null );

								foreach ( var monster in monsters ) {
									monster.StatusStorage.Add( statusSetting, duration, power, turret );
								}
							}
							break;
						}

					case "Turret_ApplyStatusToMonsterInAttackRange": {
							var statusSetting = SettingCenter.GetSetting<StatusSetting>( parameters[0].AsString() );
							var duration = parameters[1].AsFloat();
							var power = parameters[2].AsNumber();
							using ( var monsters = Utility.BufferSet<Monster>.Spawn() ) {
								turret.FindMonstersInRange( game, monsters, turret.AttackRangeTable, null );

								foreach ( var monster in monsters ) {
									monster.StatusStorage.Add( statusSetting, duration, power, turret );
								}
							}
							break;
						}

					case "Turret_ApplyStatusToTurretsInRange": {
							var radius = parameters[0].AsInt();
							var statusSetting = SettingCenter.GetSetting<StatusSetting>( parameters[1].AsString() );
							var duration = parameters[2].AsFloat();
							var power = parameters[3].AsNumber();
							// The acting turret is skipped, so a turret never applies these range
							// statuses to itself.
							foreach ( var building in game.Terrain.Data.GetTurretsInRange( turret.Coord, radius ) ) {
								if ( building == turret ) continue;
								building.StatusStorage.Add( statusSetting, duration, power, turret );
							}
							break;
						}
					case "Turret_ApplyStatusToTurretsInAttackRange": {
							var statusSetting = SettingCenter.GetSetting<StatusSetting>( parameters[0].AsString() );
							var duration = parameters[1].AsFloat();
							var power = parameters[2].AsNumber();
							foreach ( var building in game.Terrain.Data.GetTurretsInRange( turret.Coord, turret.Orientation, turret.AttackRangeTable ) ) {
								if ( building == turret ) continue;
								building.StatusStorage.Add( statusSetting, duration, power, turret );
							}
							break;
						}
					case "Turret_ApplyStatusToTurretsInAttackRange_Telescope": {
							var statusSetting = SettingCenter.GetSetting<StatusSetting>( parameters[0].AsString() );
							var duration = parameters[1].AsFloat();
							var power = parameters[2].AsNumber();
							using ( var beaconTurrets = Utility.BufferList<UPRef<Building>>.Spawn() )
							using ( var tBuildings = Utility.BufferSet<Building_Turret>.Spawn() ) {
								// The set removes duplicates between the direct attack range and
								// each beacon's effect range, so a turret seen by several of them
								// receives the status once.
								Utility.SetEX.AddRange( tBuildings, game.Terrain.Data.GetTurretsInRange( turret.Coord, turret.Orientation, turret.AttackRangeTable ) );
								turret.FindBeaconsInRange( turret.AttackRangeTable, beaconTurrets );

								foreach ( var beacon in beaconTurrets ) {
									var building = beacon.Component as Building_Turret;
									if ( building != null ) {
										Utility.SetEX.AddRange( tBuildings, game.Terrain.Data.GetTurretsInRange( building.Coord, building.Orientation, building.EffectRangeTable ) );
									}
								}

								foreach ( var building in tBuildings ) {
									if ( building == turret ) continue;
									building.StatusStorage.Add( statusSetting, duration, power, turret );
								}
							}
							break;
						}

					case "Turret_ApplyStatusToClosestTurretsInEffectRange": {
							var statusSetting = SettingCenter.GetSetting<StatusSetting>( parameters[0].AsString() );
							var duration = parameters[1].AsFloat();
							var power = parameters[2].AsNumber();
							// Picks the nearest other turret in the effect range by grid distance;
							// with no candidate the action does nothing.
							var target = game.Terrain.Data.GetTurretsInRange( turret.Coord, turret.Orientation, turret.EffectRangeTable ).Where( t => t != turret ).OrderBy( t => ( t.Coord - turret.Coord ).magnitude ).FirstOrDefault();
							if ( target == null ) break;
							target.StatusStorage.Add( statusSetting, duration, power, turret );
							break;
						}
					case "Turret_ApplyStatusToTurretsInEffectRange": {
							var statusSetting = SettingCenter.GetSetting<StatusSetting>( parameters[0].AsString() );
							var duration = parameters[1].AsFloat();
							var power = parameters[2].AsNumber();
							foreach ( var building in game.Terrain.Data.GetTurretsInRange( turret.Coord, turret.Orientation, turret.EffectRangeTable ) ) {
								if ( building == turret ) continue;
								building.StatusStorage.Add( statusSetting, duration, power, turret );
							}
							break;
						}
					case "Turret_ApplyStatusToMonstersInEffectRange": {
							var statusSetting = SettingCenter.GetSetting<StatusSetting>( parameters[0].AsString() );
							var duration = parameters[1].AsFloat();
							var power = parameters[2].AsNumber();
							using ( var monsters = Utility.BufferSet<Monster>.Spawn() ) {
								turret.FindMonstersInRange( game, monsters, turret.EffectRangeTable, null );

								foreach ( var monster in monsters ) {
									monster.StatusStorage.Add( statusSetting, duration, power, turret );
								}
							}
							break;
						}
					case "Turret_EffectRangeMonster": {
							using ( var monsters = Utility.BufferSet<Monster>.Spawn() ) {
								turret.FindMonstersInRange( game, monsters, turret.EffectRangeTable, null );

								foreach ( var monster in monsters ) {
									// Fires the effect-range event once per monster, with target
									// set only during that event so the listeners' formulas refer
									// to it.
									this.target = monster;
									Fields.Events_Turret.Turret_OnEffectRangeMonster.InvokeEvent( this );
									this.target = null;
								}
							}
							break;
						}
					default: {
							base.PerformAction( fieldAction, out isInterested );
							break;
						}
				}
			}
			protected override void CollectActionPerformers( FieldActionPerformers performers ) {
				base.CollectActionPerformers( performers );
			}
			#endregion
		}
		/// <summary>
		/// Per-monster hit data kept in PerTargetDataDict. As a struct it must be written back
		/// after each change.
		/// </summary>
		public struct PerTargetData {
			public int hitCount;
		}
	}
}
