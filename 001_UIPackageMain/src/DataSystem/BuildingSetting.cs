/*
 * Holds the full definition of a placeable building: prefab and model, buildable terrain,
 * passability, placement and removal rules, turret data, VFX and audio assets, upgrade data and
 * animation clips. The asset's IsValid rejects a Turret-type building whose embedded turret data
 * is invalid and accepts every other type. Init splits the semicolon-separated tags into a
 * read-only set and builds the turret setting only for Turret-type buildings, so the IsTurret
 * family of checks is false for every other type. Linked assets are resolved through GetSetting on
 * each read, while the matching crafting ingredient is looked up once by this setting's name and
 * cached.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using TerrainSystem;
using UnityEngine;
using Utility;
using Utility.DataSystem;
using Utility.DataSystem.Condition;
using Utility.DataStructure;

namespace DataSystem
{
    public class BuildingSettingObject : SettingScriptableObject<BuildingSetting>
    {
        public GameObject prefab;

        public bool autoPrefab = true;

        public GameObject model;

        public TileSetting.TerrainLayers canBuildOn = TileSetting.TerrainLayers.Platform;

        public TilePassability groundPassability;

        public TilePassability airPassability;

        public bool canPlace = true;

        public bool canRotate = true;

        public BuildingSetting.BuildingTypes buildingType;

        public BuildingSetting.RemoveTypes removeType = BuildingSetting.RemoveTypes.NewAdded;

        public bool canDelete = true;

        public BuildingSetting.RoadDrawTypes roadDrawType;

        /// <summary>
        /// Created inline so the embedded turret data exists for every building; only Turret-type
        /// buildings have it turned into a setting or checked in IsValid.
        /// </summary>
        public Building_TurretSettingObject turretSetting = new Building_TurretSettingObject();

        public BuildingGeneralVFXSettingObject generalVFXSettingObject;

        public BuildingAudioSettingObject audioSettingObject;

        public bool upgradeTargetIsTileGroup;

        public BuildingSettingObject upgradeTarget;

        public TileGroupSettingObject upgradeTargetTileGroup;

        public int upgradeCost;
        public int supplyLevel;
        public bool canAlwaysUpgrade;

        public BuildingSetting.ReplaceModes replaceMode;

        /// <summary>
        /// A semicolon-separated list that Init parses into Tags.
        /// </summary>
        public string tags;

        public int groupId;

        public AnimationClip animClip_Idle;
        public AnimationClip animClip_Attack;

        public bool isGoldSpawner;

        public MonsterSettingObject monster;
        public override bool IsValid
        {
            get
            {
                switch (buildingType)
                {
                    case BuildingSetting.BuildingTypes.Turret:
                        if (!turretSetting.IsValid)
                        {
                            return false;
                        }
                        break;

                    default:
                        break;
                }

                return true;
            }
        }
    }

    public class BuildingSetting : Setting<BuildingSettingObject>, IBuildableSetting
    {
        [Flags]
        public enum BuildingTypes
        {
            Turret,
            Spawner,
            Core,
            Teleporter,
            Others
        }

        public enum ReplaceModes
        {
            Upgrade,
            Switch
        }

        public enum RemoveTypes
        {
            Always,
            Cannot,
            NewAdded
        }

        public enum RoadDrawTypes
        {
            Standard,
            HideRoad,
            SpecialRoad
        }

        private BuildingCraftIngredientSetting _ingredientSetting;

        #region implementation

        protected override void Init()
        {
            base.Init();

            // Empty and whitespace-only pieces are dropped, but the rest are not trimmed: "Fire;
            // Ice;;" yields "Fire" and " Ice".
            Tags = SettingObject.tags
                .Split(';')
                .Where(str => !string.IsNullOrWhiteSpace(str))
                .ToReadOnlySet();

            // Evaluated once in Init, so TurretSetting follows the building type as it was at that
            // time.
            TurretSetting = BuildingType == BuildingTypes.Turret
                ? SettingObject.turretSetting.GetSetting(true)
                : null;

        }

        public GameObject Prefab => SettingObject.prefab;

        public GameObject Model => SettingObject.model;

        public TilePassability GroundPassability => SettingObject.groundPassability;

        public TilePassability AirPassability => SettingObject.airPassability;

        public TileSetting.TerrainLayers CanBuildOn => SettingObject.canBuildOn;

        public bool CanPlace => SettingObject.canPlace;

        public bool CanRotate => SettingObject.canRotate;

        public BuildingSetting.BuildingTypes BuildingType => SettingObject.buildingType;

        public BuildingSetting.RemoveTypes RemoveType => SettingObject.removeType;

        public bool CanDelete => SettingObject.canDelete;

        public BuildingSetting.RoadDrawTypes RoadDrawType => SettingObject.roadDrawType;

        #endregion implementation

        #region extension member

        public Building_TurretSetting TurretSetting { get; private set; }

        /// <summary>
        /// True for any Turret-type building whatever its turret subtype, unlike
        /// Building_TurretSetting.IsTurret, which counts only base and synthesis turrets.
        /// </summary>
        public bool IsTurret => TurretSetting != null;

        public bool IsBaseTurret => TurretSetting != null && TurretSetting.TurretType == Building_TurretSetting.TurretTypes.BaseTurret;

        public bool IsSynthesisTurret => TurretSetting != null && TurretSetting.TurretType == Building_TurretSetting.TurretTypes.SynthesisTurret;

        public bool IsUniversalPart => TurretSetting != null && TurretSetting.TurretType == Building_TurretSetting.TurretTypes.Universal;

        /// <summary>
        /// Resolved from the linked asset on each read and null when no asset is assigned; the same
        /// holds for the audio and upgrade links below.
        /// </summary>
        public TurretGeneralVFXSetting GeneralVFXSetting => SettingObject.generalVFXSettingObject?.GetSetting();

        public BuildingAudioSetting AudioSetting => SettingObject.audioSettingObject?.GetSetting();

        public bool UpgradeTargetIsTileGroup => SettingObject.upgradeTargetIsTileGroup;

        public BuildingSetting UpgradeTarget => SettingObject.upgradeTarget?.GetSetting();

        public TileGroupSetting UpgradeTargetTileGroup => SettingObject.upgradeTargetTileGroup?.GetSetting();

        public int UpgradeCost => SettingObject.upgradeCost;

        public int SupplyLevel => SettingObject.supplyLevel;

        public bool CanAlwaysUpgrade => SettingObject.canAlwaysUpgrade;

        public BuildingSetting.ReplaceModes ReplaceMode => SettingObject.replaceMode;

        public int GroupId => SettingObject.groupId;

        public ReadOnlySet<string> Tags { get; private set; }

        public AnimationClip AnimClip_Idle => SettingObject.animClip_Idle;
        public AnimationClip AnimClip_Attack => SettingObject.animClip_Attack;
        public bool IsGoldSpawner => SettingObject.isGoldSpawner;

        public MonsterSetting MonsterSetting => SettingObject.monster?.GetSetting();

        /// <summary>
        /// Cached after the first lookup by this setting's name; when the lookup returns null,
        /// nothing is cached, so each later read repeats it.
        /// </summary>
        public BuildingCraftIngredientSetting IngredientSetting => this._ingredientSetting ?? (this._ingredientSetting = SettingCenter.GetSetting<BuildingCraftIngredientSetting>(SettingName));

        #endregion extension member
    }
}
