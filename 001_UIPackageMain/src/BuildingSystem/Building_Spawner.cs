using DataSystem;
using Fields;
using MonsterSystem;
using TerrainSystem;
using UnityEngine;

namespace BuildingSystem {
    /// <summary>
    /// Sends the level's monsters along its path to the core, one every MonsterSpawnInterval of
    /// battle time. Which monster and how many depend on the spawner's rank among the connected
    /// spawners (0 = the nearest to the core).
    /// </summary>
    public class Building_Spawner : Building {
        protected LevelSetting LevelSetting => Game.Data.LevelSetting;

        /// <summary>True once this battle's monsters are all out.</summary>
        public bool SpawnIsDone { get; protected set; }

        private int spawnIndex;
        private int spawnerCount;
        private int spawnedCount;
        private int spawnCount;
        private float nextSpawnTime;

        /// <summary>The way to the core; null when the spawner is not connected.</summary>
        public Path GetPath() => Terrain?.GetPath(TerrainObject.PathfinderTypes.Standard, Coord);

        /// <summary>-1 when there is no path.</summary>
        public float GetPathLength() => GetPath()?.TotalLength ?? -1f;

        /// <summary>Turns the model towards the path's first step.</summary>
        public void LookAtPath() {
            var path = GetPath();
            if (path == null || path.nodes.Count < 2) return;
            var step = path.nodes[1].coord - path.nodes[0].coord;
            ModelTransform.rotation = Quaternion.LookRotation(new Vector3(step.x, 0, step.y), Vector3.up);
        }

        public override void OnEnterBattle(Game game) {
            base.OnEnterBattle(game);
            spawnIndex = Terrain.Data.GetSpawnerIndex(UPRef);
            spawnerCount = Terrain.Data.GetValidSpawnerCount();
            var multi = game.Context.GetValue(F_Game.Game_MonsterCountMulti).AsFloat(1);
            spawnCount = Mathf.RoundToInt(LevelSetting.GetMonsterCount(spawnIndex, spawnerCount) * multi);
            spawnedCount = 0;
            nextSpawnTime = 0;
            SpawnIsDone = spawnCount <= 0 || LevelSetting.GetMonster(spawnIndex, spawnerCount) == null;
        }

        public virtual void UpdateSpawn(Game game) {
            if (SpawnIsDone || game.Battle.Time < nextSpawnTime) return;
            var setting = LevelSetting.GetMonster(spawnIndex, spawnerCount);
            game.Battle.SpawnMonster(setting, Coord, new Monster.SpawnParam { fromLastSpawner = spawnIndex == spawnerCount - 1 });
            spawnedCount++;
            nextSpawnTime = game.Battle.Time + LevelSetting.MonsterSpawnInterval;
            SpawnIsDone = spawnedCount >= spawnCount;
        }
    }
}
