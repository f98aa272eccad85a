/*
 * Runtime wrapper over a turret's asset. Init builds read-only lists of the effectors and event
 * actions taken with isValid: true. GetData answers field queries: for a query with no component
 * type, a fixed set of result keys map straight to raw asset fields, so base stats such as damage,
 * range and interval come from the asset. Any other key, or any query that has a component, goes
 * to the base implementation. The extension properties expose the turret's spawn point, aiming and
 * subtype data.
 */
using System.Collections.ObjectModel;
using UnityEngine;
using Utility;
using Utility.DataSystem;

namespace DataSystem
{
    public class Building_TurretSetting : Setting<Building_TurretSettingObject>
    {
        public enum RangeTypes
        {
            Circle,
            SemiCircle,
            Ray,
            Cross
        }

        public enum AttackTypes
        {
            Projectile,
            InstantDamage,
            InstantAOE,
            None
        }

        public enum TargetingTypes
        {
            First,
            Last,
            LowestHP,
            HighestHP,
            Cloest,
            Furthest,
            LowestAcidBurn,
            HighestAcidBurn,
            Slowest,
            Fastest,
            Random
        }

        public enum TurretTypes
        {
            BaseTurret,
            SynthesisTurret,
            Others,
            Universal,
            Beacon
        }


        #region implementation

        protected override void Init()
        {
            Effectors = SettingObject.effectors.TakeSettings(isValid: true).ToReadOnly();

            EventActions = SettingObject.eventActions.TakeSettings(isValid: true).ToReadOnly();
        }

        public ReadOnlyCollection<EffectorSetting> Effectors { get; private set; }

        public ReadOnlyCollection<EventActionSetting> EventActions { get; private set; }

        protected override DataValue GetData(Utility.DataSystem.IDataFieldContext context, FieldQuery fieldQuery, out bool isInterested)
        {
            // Assigned before the switch because a matched key returns at once; for an unmatched
            // query, the base call sets isInterested again.
            isInterested = true;

            if (fieldQuery.Setting.ComponentType == Utility.DataSystem.FieldComponents.None)
            {
                // Keys are compared by exact, case-sensitive string, so "attackdamage" falls
                // through to the base lookup. Each matched field is returned as a DataValue
                // directly from the asset.
                switch (fieldQuery.Setting.ResultKey)
                {
                    case "AttackDamage": return SettingObject.attackDamage;
                    case "AttackRange": return SettingObject.attackRange;
                    case "EffectRange": return SettingObject.effectRange;
                    case "AttackInterval": return SettingObject.attackInterval;
                    case "AttackCount": return SettingObject.attackCount;
                    case "AttackMaxTargets": return SettingObject.attackMaxTargets;
                    case "CanTargetGroundUnit": return SettingObject.canTargetGroundUnit;
                    case "CanTargetAerialUnit": return SettingObject.canTargetAerialUnit;
                    case "AttackLockOnTarget": return SettingObject.attackLockOnTarget;
                    case "AttackTargetingType": return SettingObject.attackTargetingType;
                    case "SecondaryAttackTargetingType": return SettingObject.secondaryAttackTargetingType;
                    case "AttackRangeType": return SettingObject.attackRangeType;
                    case "EffectRangeType": return SettingObject.effectRangeType;
                    case "AttackType": return SettingObject.attackType;
                }
            }

            return base.GetData(context, fieldQuery, out isInterested);
        }

        #endregion implementation

        #region Extension

        public Vector3 AttackSpawnPoint => SettingObject.attackSpawnPoint;
        /// <summary>
        /// Counts only BaseTurret and SynthesisTurret; Others, Universal and Beacon give false
        /// here, although BuildingSetting.IsTurret is true for all of them.
        /// </summary>
        public bool IsTurret => SettingObject.turretType == TurretTypes.BaseTurret || SettingObject.turretType == TurretTypes.SynthesisTurret;
        public bool IsBaseTurret => SettingObject.turretType == TurretTypes.BaseTurret;
        public TurretTypes TurretType => SettingObject.turretType;
        public bool LookAtTarget => SettingObject.lookAtTarget;
        public float LookAtEaseStep => SettingObject.lookAtEaseStep;
        public string RootFireTransformPath => SettingObject.rootFireTransformPath;
        public bool EnableCache => SettingObject.enableCache;

        #endregion Extension
    }
}
