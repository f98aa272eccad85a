/*
 * Spawns the gold spawner's monster once per battle, and only for elite levels.
 */
using DataSystem;
using MonsterSystem;
using UnityEngine;
namespace BuildingSystem {
    public class Building_GoldSpawner : Building_Spawner {
        private MonsterSetting MonsterSetting => Setting.MonsterSetting;

        public override void OnEnterBattle(Game game) {
            base.OnEnterBattle(game);
            SpawnIsDone = false;
        }

        /// <summary>
        /// Once a monster setting exists, the spawn counts as done whatever the level category is,
        /// so standard, boss and placeholder levels spawn nothing; with no monster setting, the
        /// check repeats on every call.
        /// </summary>
        public override void UpdateSpawn(Game game) {
            if (SpawnIsDone) return;

            if (MonsterSetting != null) {
                switch (LevelSetting.Category) {
                    case LevelSetting.Categorys.Elite:
                        game.Battle.SpawnMonster(MonsterSetting, Coord);
                        break;
                    case LevelSetting.Categorys.Boss:
                        break;
                    case LevelSetting.Categorys.Standard:
                        break;
                    case LevelSetting.Categorys.BossPlaceholder:
                        break;
                }
                SpawnIsDone = true;
            }
        }
    }
}
