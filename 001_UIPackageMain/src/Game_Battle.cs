using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using BuildingSystem;
using CombatSystem;
using DataSystem;
using EquipmentSystem;
using Fields;
using MonsterSystem;
using Newtonsoft.Json;
using TerrainSystem;
using UnityEngine;
using Utility.DataSystem;
using Utility.PoolSystem;

/// <summary>
/// The battle flow: the battle clock, spawning, monsters walking to the core, turrets attacking,
/// projectiles, and the end of the level once every spawner is done and no monster is left.
/// </summary>
public class Game_Battle
{
    /// <summary>
    /// What a battle leaves behind for the attack-info panels; saved with the run.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class SaveData
    {
        /// <summary>Turrets by damage dealt this battle, the highest first.</summary>
        public List<(UPRef<Building>, decimal)> TurretDamageRankList { get; } = new List<(UPRef<Building>, decimal)>();

        /// <summary>Health damage of the turrets; acid damage is counted apart.</summary>
        [JsonProperty]
        public decimal TotalDamage;

        [JsonProperty]
        public decimal TotalAcidDamage;

        /// <summary>The length of the last battle.</summary>
        [JsonProperty]
        public float BattleTimeRecord;

        /// <summary>The rank list by the turrets' coordinates, as saved.</summary>
        [JsonProperty]
        private List<RankRecord> rankRecords = new List<RankRecord>();

        [Serializable]
        private class RankRecord
        {
            public Vector2Int coord;
            public decimal damage;
        }

        public void Clear()
        {
            TurretDamageRankList.Clear();
            TotalDamage = 0;
            TotalAcidDamage = 0;
            BattleTimeRecord = 0;
        }

        [OnSerializing]
        private void OnSerializingMethod(StreamingContext context)
        {
            rankRecords = TurretDamageRankList
                .Where(rank => rank.Item1.IsValid)
                .Select(rank => new RankRecord { coord = rank.Item1.Component.Coord, damage = rank.Item2 })
                .ToList();
        }

        /// <summary>
        /// Finds the saved turrets again on the loaded terrain; those no longer there are left out.
        /// </summary>
        public void LoadRecord(TerrainData terrainData)
        {
            TurretDamageRankList.Clear();
            foreach (var record in rankRecords)
            {
                var buildingRef = terrainData.GetBuilding(record.coord);
                if (buildingRef.IsValid) TurretDamageRankList.Add((buildingRef, record.damage));
            }
        }
    }

    /// <summary>
    /// A shot on its way. It flies at the speed its VFX setting gives for the distance left,
    /// towards where the target was (DirectAiming) or is (Tracking), turning from its departure
    /// angle by at most ProjectileMaxRotateAngleY a frame.
    /// </summary>
    private class Projectile
    {
        public UPRef item;
        public Building_Turret source;
        public AttackTarget target;
        public Damage damage;
        public BuildingVFXSetting vfx;
        public Vector3 position;
        public Vector3 direction;
        public Vector3 aimedPosition;
    }

    private readonly List<UPRef<Monster>> monsters = new List<UPRef<Monster>>();
    private readonly List<Projectile> projectiles = new List<Projectile>();
    private UPRef<Monster> lootCarrier;
    private EquipmentSetting lootSetting;
    private int dropperIndex = -1;
    private int spawnCount;
    private bool levelEnded;

    public Game_Battle()
    {
        Monsters = monsters.AsReadOnly();
    }

    private Game Game => Main.Game;
    private SaveData BattleData => Game.Data.BattleData;

    public bool InBattle { get; private set; }

    /// <summary>Battle time, in game seconds since the battle started.</summary>
    public float Time { get; private set; }

    /// <summary>This frame's battle time step, already scaled by the game speed.</summary>
    public float Time_Delta { get; private set; }

    /// <summary>A monster reached the core this battle.</summary>
    public bool Damaged { get; private set; }

    public bool LootObtained { get; private set; }

    public TerrainObject Terrain => Main.Terrain;

    /// <summary>The monsters of the battle in spawn order, dead ones until they are despawned.</summary>
    public ReadOnlyCollection<UPRef<Monster>> Monsters { get; }

    public IEnumerable<UPRef<Monster>> Monsters_Living => monsters.Where(m => m.Component != null && m.Component.Alive);

    public IEnumerable<UPRef<Building>> Buildings_Turret => Terrain.Data.BuildingRefs_Turret;

    public IEnumerable<UPRef<Building>> Buildings_Spawner => Terrain.Data.BuildingRefs_Spawner;

    private IEnumerable<UPRef<Building>> Buildings => Enum.GetValues(typeof(BuildingSetting.BuildingTypes))
        .Cast<BuildingSetting.BuildingTypes>()
        .SelectMany(type => Terrain.Data.BuildingRefs_ByType.GetReadonlySet(type, true));

    /// <summary>A new run: nothing of an earlier run's battle is left.</summary>
    public void OnGameStart()
    {
        InBattle = false;
        Clear();
        if (!Game.IsLoaded) BattleData.Clear();
    }

    public void Start()
    {
        Clear();
        InBattle = true;
        Time = 0;
        Time_Delta = 0;
        Damaged = false;
        LootObtained = false;
        BattleData.Clear();

        foreach (var buildingRef in Buildings.ToList())
        {
            buildingRef.Component?.OnEnterBattle(Game);
        }
        lootSetting = Game.PrepareLoot(out dropperIndex);
        DataFieldContextEX_EventAction.InvokeEvent(Game.Context, Events_Game.Game_OnBattleStart);
    }

    public void Update()
    {
        if (!InBattle) return;
        var game = Game;
        Time_Delta = Main.WorldDeltaTime;
        var lastTime = Time;
        Time += Time_Delta;

        foreach (var monsterRef in monsters.ToList())
        {
            monsterRef.Component?.OnFrameStart(game);
        }
        foreach (var buildingRef in Buildings.ToList())
        {
            buildingRef.Component?.OnFrameStart(game);
        }
        InvokeClockEvents(lastTime, Time);

        foreach (var spawnerRef in Buildings_Spawner.ToList())
        {
            (spawnerRef.Component as Building_Spawner)?.UpdateSpawn(game);
        }
        foreach (var monsterRef in monsters.ToList())
        {
            monsterRef.Component?.Update_Move(game);
        }
        foreach (var turretRef in Buildings_Turret.ToList())
        {
            (turretRef.Component as Building_Turret)?.Update_TryAttack(game);
        }
        UpdateProjectiles();
        UpdateMonsters(game);
        UpdateDamageRank();

        if (!levelEnded && monsters.Count == 0
            && Buildings_Spawner.All(s => !(s.Component is Building_Spawner spawner) || spawner.SpawnIsDone))
        {
            // The level's end is signalled and takes effect later, so this frame may come again.
            levelEnded = true;
            game.EndLevel(!Damaged);
        }
    }

    public void End()
    {
        InBattle = false;
        BattleData.BattleTimeRecord = Time;
        foreach (var buildingRef in Buildings.ToList())
        {
            buildingRef.Component?.OnExitBattle(Game);
        }
        foreach (var monsterRef in monsters.ToList())
        {
            var monster = monsterRef.Component;
            if (monster == null) continue;
            monster.OnExitBattle();
            monsterRef.Despawn();
        }
        Clear();
        DataFieldContextEX_EventAction.InvokeEvent(Game.Context, Events_Game.Game_OnBattleEnd);
    }

    private void Clear()
    {
        monsters.Clear();
        foreach (var projectile in projectiles) projectile.item.Despawn();
        projectiles.Clear();
        lootCarrier = default;
        lootSetting = null;
        dropperIndex = -1;
        spawnCount = 0;
        levelEnded = false;
    }

    /// <summary>Fires the per-0.1 s and per-second events for each tick passed in this frame.</summary>
    private void InvokeClockEvents(float from, float to)
    {
        for (var tick = Mathf.FloorToInt(from * 10) + 1; tick <= Mathf.FloorToInt(to * 10); tick++)
        {
            DataFieldContextEX_EventAction.InvokeEvent(Game.Context, Events_Game.Game_Battle_OnOneTenthSecond);
            if (tick % 10 == 0)
            {
                DataFieldContextEX_EventAction.InvokeEvent(Game.Context, Events_Game.Game_Battle_OnSecond);
            }
        }
    }

    /// <summary>
    /// Spawns a monster into the battle. The monster whose spawn number was drawn for the loot
    /// carries it.
    /// </summary>
    public UPRef<Monster> SpawnMonster(MonsterSetting setting, Vector2Int coord, Monster.SpawnParam spawnParam = default)
    {
        var monsterRef = Monster.Spawn(this, setting, coord, spawnParam);
        var monster = monsterRef.Component;
        if (monster == null) return monsterRef;
        if (lootSetting != null && spawnCount == dropperIndex) lootCarrier = monsterRef;
        spawnCount++;
        monsters.Add(monsterRef);
        monster.OnEnterBattle();
        if (StatisticsManager.Get_StatisticsPerMonster(setting.SettingName, out var statistics))
        {
            statistics.count_spawned++;
            StatisticsManager.Set_StatisticsPerMonster(setting.SettingName, statistics);
        }
        return monsterRef;
    }

    private void UpdateMonsters(Game game)
    {
        foreach (var monsterRef in monsters.ToList())
        {
            var monster = monsterRef.Component;
            if (monster == null)
            {
                monsters.Remove(monsterRef);
                continue;
            }
            monster.Update_CheckAlive(game, out var justKilled);
            if (justKilled && monsterRef == lootCarrier) GainLoot();
            if (monster.Update_CheckPathEnd(game))
            {
                // A shield takes the hit in place of the core.
                if (game.Data.ShieldCount > 0)
                {
                    game.Data.ShieldCount--;
                }
                else
                {
                    game.ReceiveDamage(monster.Damage);
                    Damaged = true;
                }
            }
            if (monster.Update_CheckDespawn(game))
            {
                monsters.Remove(monsterRef);
                continue;
            }
            monster.Update_Graphic(game);
        }
    }

    /// <summary>
    /// Game_EquipmentGainMode 0 gives the loot at once; 1 lets the player choose among several.
    /// </summary>
    private void GainLoot()
    {
        LootObtained = true;
        if (Game.Context.GetValue(F_Game.Game_EquipmentGainMode).AsInt() == 1)
        {
            UISystem.CMD_ChooseLootEquipment.Execute();
            return;
        }
        Game.Inventory.Add(new Equipment(lootSetting), true);
        Game.Data.RemoveEquipmentFromDropPool(lootSetting);
        Main.GameLog.RecordGainLoot(lootSetting);
    }

    /// <summary>
    /// Sends a projectile from the turret's attack point; on arrival the turret deals the damage
    /// to the target, if it still lives.
    /// </summary>
    public void SpawnProjectile(GameObject prefab, Building_Turret source, AttackTarget target, Damage dmg, BuildingVFXSetting vfx)
    {
        if (!InBattle || prefab == null || source == null) return;
        var start = source.AttackSpawnPoint;
        var aimed = target.Position;
        var direction = (aimed - start).normalized;
        if (direction == Vector3.zero) direction = source.transform.forward;
        var departure = vfx.ProjectileDepartureAngleType == BuildingVFXSetting.ProjectileDepartureAngleTypes.RandomBetweenTwoConstants
            ? Vector3.Lerp(vfx.ProjectileDepartureAngle_From, vfx.ProjectileDepartureAngle_To, UnityEngine.Random.value)
            : vfx.ProjectileDepartureAngle;
        direction = Quaternion.LookRotation(direction, Vector3.up) * Quaternion.Euler(departure) * Vector3.forward;
        var projectile = new Projectile
        {
            source = source,
            target = target,
            damage = dmg,
            vfx = vfx,
            position = start,
            direction = direction,
            aimedPosition = aimed,
        };
        projectile.item = PoolManager.Spawn(prefab, item =>
        {
            item.transform.position = start;
            item.transform.rotation = Quaternion.LookRotation(direction, Vector3.up);
        });
        projectiles.Add(projectile);
    }

    private void UpdateProjectiles()
    {
        foreach (var projectile in projectiles.ToList())
        {
            var vfx = projectile.vfx;
            var tracking = vfx.ProjectMode == BuildingVFXSetting.ProjectModes.Tracking;
            var destination = tracking ? projectile.target.Position : projectile.aimedPosition;
            var toDestination = destination - projectile.position;
            var distance = toDestination.magnitude;
            var speed = vfx.GetProjectile_Speed(distance);
            var step = speed * Time_Delta;
            if (distance <= step)
            {
                projectiles.Remove(projectile);
                projectile.item.Despawn();
                if (projectile.source) projectile.source.DealDamage(projectile.damage, projectile.target.TargetMonster);
                continue;
            }
            var desired = toDestination / distance;
            var angle = Vector3.Angle(projectile.direction, desired);
            // A shot that has passed its destination turns straight back.
            var maxTurn = angle < 90 ? vfx.ProjectileMaxRotateAngleY : 180f;
            projectile.direction = angle <= maxTurn
                ? desired
                : Quaternion.Slerp(Quaternion.identity, Quaternion.FromToRotation(projectile.direction, desired), maxTurn / angle) * projectile.direction;
            projectile.position += projectile.direction * step;
            var transform = projectile.item.GameObject?.transform;
            if (transform != null)
            {
                transform.position = projectile.position;
                transform.rotation = Quaternion.LookRotation(projectile.direction, Vector3.up);
                transform.localScale = vfx.GetProjectile_Size(speed) * Vector3.one;
            }
        }
    }

    /// <summary>Ranks the turrets by the damage they dealt this battle.</summary>
    private void UpdateDamageRank()
    {
        var key = F_Turret.Turret_DamageSum_Battle.GetBaseKey();
        var list = BattleData.TurretDamageRankList;
        list.Clear();
        list.AddRange(Buildings_Turret
            .Where(turretRef => turretRef.Component is Building_Turret)
            .Select(turretRef => (turretRef, (turretRef.Component as Building_Turret).DS_Battle[key].AsNumber()))
            .OrderByDescending(rank => rank.Item2));
        BattleData.TotalDamage = list.Sum(rank => rank.Item2);
    }
}
