/*
 * Serializable data for one building's visual effects. It holds effect prefabs for self-sustain,
 * fire, hit, AOE, directional, upgrade, craft, core hurt and death, placement and removal. These
 * come with spawn delays, position offsets and parenting flags, plus the parameters for projectile
 * travel. The object only stores these values for the BuildingVFXSetting wrapper to expose.
 */
using Fields;
using UnityEngine;
using Utility;
using Utility.DataSystem;

namespace DataSystem
{
    [System.Serializable]
    public class BuildingVFXSettingObject : SettingObject<BuildingVFXSetting>
    {
        public GameObject selfSustain_Effect;
        public bool selfSustain_CoolDownEnable;
        public float selfSustain_CoolDown = 0.2f;

        public GameObject fire_Effect;
        public float fireEffect_SpawnDelay;
        public bool is_FireEffect_SpawnPoint_IsRootFire = true;

        public bool Is_FireEffect_SetSpawnPointAsParent = true;

        public Vector3 fire_Effect_SpawnPosOffset = Vector3.zero;

        public GameObject hit_Effect;
        public bool is_HitEffect_AlongAttackDirection;
        public bool is_HitEffect_SpawnPoint_IsRandom = true;

        public bool is_HitEffect_SetMonsterAsParent = true;

        public GameObject aoe_Effect;
        public float aoeEffect_SpawnDelay;

        public GameObject directional_Effect;
        public float directionalEffect_SpawnDelay;

        public Vector3 directionalEffect_SpawnPosOffset = Vector3.zero;

        public GameObject upgrade_Effect;

        public GameObject craft_Effect;

        public GameObject core_Hurt;

        public GameObject core_Die;

        public GameObject projectile_Effect;

        public BuildingVFXSetting.ProjectModes projectMode;
        public BuildingVFXSetting.ProjectileSpeedTypes projectileSpeedType;
        public BuildingVFXSetting.ProjectileDepartureAngleTypes projectileDepartureAngleType;
        public float projectile_MaxRotateAngleY = 5;

        public float projectile_Speed = 10;

        /// <summary>
        /// A flat curve over 0 to 20 with value 10 at every point, the same value as the default
        /// projectile_Speed.
        /// </summary>
        public AnimationCurve projectile_Distance_Speed_Curve = AnimationCurve.Constant(0, 20, 10);
        /// <summary>
        /// A flat curve over 0 to 20 with value 1 at every point.
        /// </summary>
        public AnimationCurve projectile_Speed_Size_Curve = AnimationCurve.Constant(0, 20, 1);

        public Vector3 projectileDepartureAngle = Vector3.zero;

        public Vector3 projectileDepartureAngle_From = Vector3.zero;

        public Vector3 projectileDepartureAngle_To = Vector3.zero;

        public float projectile_SpawnDelay;

        public GameObject vfx_Place;
        public GameObject vfx_Remove;
        public float duration_vfx_Place = 2;
        public float duration_vfx_Remove = 2;

        /// <summary>
        /// The three standard lengths start as null instead of 0, so a length that was never set
        /// can be told apart from a zero length.
        /// </summary>
        public Utility.Serializable.NullableFloat standardLengthX = null;
        public Utility.Serializable.NullableFloat standardLengthY = null;
        public Utility.Serializable.NullableFloat standardLengthZ = null;
    }
}
