/*
 * Exposes a building's visual-effect configuration as read-only properties, each reading straight
 * through to the matching field of the serialized setting object, so edits to that object show up
 * on the next read. Most members are plain getters. Only GetProjectile_Speed and
 * GetProjectile_Size compute anything, by evaluating the stored curves. The three nested enums
 * pick how a projectile aims, how its speed is found and how its launch angle is set.
 */
using Cysharp.Threading.Tasks;
using UnityEngine;
using Utility.DataSystem;
using Utility.Serializable;

namespace DataSystem
{
    public class BuildingVFXSetting : Setting<BuildingVFXSettingObject>
    {
        public NullableFloat StandardLengthX { get => SettingObject.standardLengthX; }
        public NullableFloat StandardLengthY { get => SettingObject.standardLengthY; }
        public NullableFloat StandardLengthZ { get => SettingObject.standardLengthZ; }

        /// <summary>
        /// The self-sustain effect, its cooldown flag and its cooldown length are exposed
        /// separately; nothing here enforces that the cooldown is ignored when the flag is false.
        /// </summary>
        public GameObject SelfSustainEffect { get => SettingObject.selfSustain_Effect; }
        public bool SelfSustainCoolDownEnable { get => SettingObject.selfSustain_CoolDownEnable; }
        public float SelfSustain_CoolDown { get => SettingObject.selfSustain_CoolDown; }

        public GameObject AOE_Effect { get => SettingObject.aoe_Effect; }
        public float AoeEffect_SpawnDelay { get => SettingObject.aoeEffect_SpawnDelay; }

        public GameObject Directional_Effect { get => SettingObject.directional_Effect; }
        public float DirectionalEffect_SpawnDelay { get => SettingObject.directionalEffect_SpawnDelay; }
        public Vector3 DirectionalEffect_SpawnPosOffset { get => SettingObject.directionalEffect_SpawnPosOffset; }

        public GameObject Upgrade_Effect { get => SettingObject.upgrade_Effect; }
        public GameObject Craft_Effect { get => SettingObject.craft_Effect; }

        public GameObject Core_Hurt { get => SettingObject.core_Hurt; }
        public GameObject Core_Die { get => SettingObject.core_Die; }

        public GameObject Fire_Effect { get => SettingObject.fire_Effect; }
        public bool Is_FireEffect_SpawnPoint_IsRootFire { get => SettingObject.is_FireEffect_SpawnPoint_IsRootFire; }
        public bool Is_FireEffect_SetSpawnPointAsParent { get => SettingObject.Is_FireEffect_SetSpawnPointAsParent; }

        /// <summary>
        /// Fire, AOE, directional and projectile effects each carry their own spawn delay, so each
        /// effect type can be timed independently.
        /// </summary>
        public float FireEffect_SpawnDelay { get => SettingObject.fireEffect_SpawnDelay; }
        public Vector3 Fire_Effect_SpawnPosOffset { get => SettingObject.fire_Effect_SpawnPosOffset; }

        public GameObject Hit_Effect { get => SettingObject.hit_Effect; }
        public bool Is_HitEffect_SpawnPoint_IsRandom { get => SettingObject.is_HitEffect_SpawnPoint_IsRandom; }
        public bool Is_HitEffect_AlongAttackDirection { get => SettingObject.is_HitEffect_AlongAttackDirection; }
        public bool Is_HitEffect_SetMonsterAsParent { get => SettingObject.is_HitEffect_SetMonsterAsParent; }

        public GameObject Projectile_Effect { get => SettingObject.projectile_Effect; }
        public ProjectModes ProjectMode { get => SettingObject.projectMode; }
        /// <summary>
        /// Enum members have explicit integer values because Unity stores enum fields by their
        /// underlying number; renumbering a member would change what existing assets load as.
        /// </summary>
        public enum ProjectModes
        {
            DirectAiming = 0, // 直瞄模式
            Tracking = 1, // 追踪模式
        }
        public ProjectileSpeedTypes ProjectileSpeedType { get => SettingObject.projectileSpeedType; }
        public enum ProjectileSpeedTypes
        {
            Constant = 0,
            Curve = 1,
        }
        public ProjectileDepartureAngleTypes ProjectileDepartureAngleType { get => SettingObject.projectileDepartureAngleType; }
        public enum ProjectileDepartureAngleTypes
        {
            Constant = 0,
            RandomBetweenTwoConstants = 1,
        }
        /// <summary>
        /// Returns the raw stored value and applies no clamping or unit conversion.
        /// </summary>
        public float ProjectileMaxRotateAngleY { get => SettingObject.projectile_MaxRotateAngleY; } // 最大旋转角（水平）
        /// <summary>
        /// Always returns the fixed speed field, even in Curve mode; use GetProjectile_Speed for
        /// the speed that respects ProjectileSpeedType.
        /// </summary>
        public float Projectile_Speed { get => SettingObject.projectile_Speed; }
        public float Projectile_SpawnDelay { get => SettingObject.projectile_SpawnDelay; }
        public AnimationCurve Projectile_Distance_Speed_Curve { get => SettingObject.projectile_Distance_Speed_Curve; }
        public AnimationCurve Projectile_Speed_Size_Curve { get => SettingObject.projectile_Speed_Size_Curve; }
        public Vector3 ProjectileDepartureAngle { get => SettingObject.projectileDepartureAngle; } // 发射角度
        public Vector3 ProjectileDepartureAngle_From { get => SettingObject.projectileDepartureAngle_From; } // 发射角度From
        public Vector3 ProjectileDepartureAngle_To { get => SettingObject.projectileDepartureAngle_To; } // 发射角度To
        /// <summary>
        /// Picks the speed according to ProjectileSpeedType: Constant returns the fixed speed
        /// field, and Curve samples the distance-to-speed curve at the given distance.
        /// </summary>
        public float GetProjectile_Speed(float distance)
        {
            switch (SettingObject.projectileSpeedType)
            {
                // Default is stacked on the Constant case, so any unnamed value cast into the enum
                // falls back to the fixed speed instead of throwing.
                default:
                case ProjectileSpeedTypes.Constant: return SettingObject.projectile_Speed;
                // AnimationCurve.Evaluate clamps to the end keys when the curve is not set to
                // loop. For example, with keys (0, 10) and (20, 30), a distance of 10 gives 20 and
                // a distance of 50 gives 30.
                case ProjectileSpeedTypes.Curve: return SettingObject.projectile_Distance_Speed_Curve.Evaluate(distance);
            }
        }
        /// <summary>
        /// Takes a speed rather than a distance, so the result of GetProjectile_Speed can be passed
        /// in directly to size the projectile; it ignores ProjectileSpeedType and always reads the
        /// curve.
        /// </summary>
        public float GetProjectile_Size(float speed) => SettingObject.projectile_Speed_Size_Curve.Evaluate(speed);

        /// <summary>
        /// Place and remove effects each come with an explicit duration value.
        /// </summary>
        public GameObject VFX_Place { get => SettingObject.vfx_Place; }
        public float duration_vfx_Place { get => SettingObject.duration_vfx_Place; }
        public GameObject VFX_Remove { get => SettingObject.vfx_Remove; }
        public float duration_vfx_Remove { get => SettingObject.duration_vfx_Remove; }
    }
}
