using MonsterSystem;
using UnityEngine;
using Utility.PoolSystem;

namespace CombatSystem
{
    /// <summary>
    /// The monster an attack aims at. It keeps where the monster was when aimed at, so effects
    /// that come after a delay still have somewhere to go when the monster is gone.
    /// </summary>
    public struct AttackTarget
    {
        private readonly UPRef<Monster> monsterRef;
        private readonly Vector3 aimedPosition;

        public AttackTarget(UPRef<Monster> monsterRef)
        {
            this.monsterRef = monsterRef;
            aimedPosition = monsterRef.Component?.transform.position ?? Vector3.zero;
        }

        /// <summary>Null once the monster is dead or despawned.</summary>
        public Monster TargetMonster
        {
            get
            {
                var monster = monsterRef.Component;
                return monster != null && monster.Alive ? monster : null;
            }
        }

        public bool IsValid => TargetMonster != null;

        /// <summary>The monster's position while it lives, else where it was when aimed at.</summary>
        public Vector3 Position => TargetMonster?.transform.position ?? aimedPosition;
    }
}
