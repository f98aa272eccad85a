/*
 * Holds the serialized per-turret configuration that is edited as data and read by
 * Building_TurretSetting. The configuration covers attack numbers, targeting and range shapes, how
 * the turret turns to face targets, where shots spawn, and the turret kind. It also lists effector
 * and event action objects, and a flag for enabling value caching. The field initializers are the
 * defaults a new entry starts with. IsValid treats the entry as usable only when each nested
 * effector and each event action reports itself valid.
 */
using System.Collections.Generic;
using UnityEngine;
using Utility.DataSystem;

namespace DataSystem
{
    [System.Serializable]
    public class Building_TurretSettingObject : SettingObject<Building_TurretSetting>
    {
        /// <summary>
        /// The first invalid effector or event action makes the whole entry invalid. Effectors are
        /// checked before event actions, and empty lists pass.
        /// </summary>
        public override bool IsValid
        {
            get
            {
                foreach (var effector in effectors)
                {
                    if (effector.IsValid == false)
                        return false;
                }
                foreach (var eventAction in eventActions)
                {
                    if (eventAction.IsValid == false)
                        return false;
                }
                return true;
            }
        }
        public float attackDamage = 10;
        public int attackRange = -1;
        public int effectRange = -1;
        public float attackInterval = 1f;
        public int attackCount = 1;
        public int attackMaxTargets = 1;
        public bool canTargetGroundUnit = true, canTargetAerialUnit = true;
        public bool lookAtTarget = true;
        /// <summary>
        /// Step size used when easing the turret's facing toward its target, applied while
        /// lookAtTarget is true.
        /// </summary>
        public float lookAtEaseStep = 0.2f;
        /// <summary>
        /// Transform path, relative to the turret, looked up as the firing root. It defaults to
        /// "Root_Fire".
        /// </summary>
        public string rootFireTransformPath = "Root_Fire";
        public Vector3 attackSpawnPoint = Vector3.zero;
        public bool attackLockOnTarget = false;
        /// <summary>
        /// The primary and secondary targeting modes are set independently, and both default to
        /// Cloest.
        /// </summary>
        public Building_TurretSetting.TargetingTypes attackTargetingType = Building_TurretSetting.TargetingTypes.Cloest;
        public Building_TurretSetting.TargetingTypes secondaryAttackTargetingType = Building_TurretSetting.TargetingTypes.Cloest;
        public Building_TurretSetting.RangeTypes attackRangeType = Building_TurretSetting.RangeTypes.Circle;
        public Building_TurretSetting.RangeTypes effectRangeType = Building_TurretSetting.RangeTypes.Circle;
        public Building_TurretSetting.AttackTypes attackType = Building_TurretSetting.AttackTypes.Projectile;
        public Building_TurretSetting.TurretTypes turretType = Building_TurretSetting.TurretTypes.BaseTurret;
        public List<EffectorSettingObject> effectors = new();
        public List<EventActionSettingObject> eventActions = new();
        /// <summary>
        /// Whether field values computed for this turret may be cached.
        /// </summary>
        public bool enableCache = true;
    }
}
