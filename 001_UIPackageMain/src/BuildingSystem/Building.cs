/*
 * Runs a pooled building placed on a terrain tile group, and several building types (core, gold
 * spawner) extend it. The pool calls OnCreate once per instance to cache components, shader IDs,
 * the animation player and the model transform, then OnSpawn and OnDespawn on each reuse. The
 * static Spawn methods build an instance from a setting or from SaveData; SetTileGroup then
 * attaches it, and until then it counts as under construction and acts as a placement preview
 * through the IBuildable methods. World Coord and Orientation combine local values with the tile
 * group's. Each frame Update drives the head bar, the animation, the self-sustain effect cooldown
 * and the hover outline.
 */
using StatusSystem;
using System.Collections.Generic;
using System.Linq;
using TerrainSystem;
using DataSystem;
using UnityEngine.Playables;
using Utility;
using Utility.Math;
using Utility.DataSystem;
using static Fields.DataFieldContextEX_Field;
using Utility.PoolSystem;
using UISystem;
using EquipmentSystem;
using UnityEngine;
using ItemSystem;
using DamageSystem;
using System;

namespace BuildingSystem {
    public class Building : MonoBehaviour, IPoolCallbackFull, IBuildable {
        protected Game Game => Main.Game;
        protected GameSetting GameSetting => Main.GameSetting;

        // 组件
        public Renderer Renderer { get; private set; }
        public AudioSource AudioSource { get; private set; }


        // Selected
        public bool Selected => Game.Construction.SelectedBuilding == UPRef;


        // IsUnderConstruction
        public bool IsUnderConstruction => gameObject.activeInHierarchy && !TileGroupRef;


        // IsMouseHovered
        public bool IsMouseHovered => Game.MouseCoord == Coord;


        // Setting
        [SerializeField]
        private BuildingSettingObject settingObject;
        /// <summary>
        /// Read from the serialized settings object on every access, so SetSetting must run before
        /// any member that reads Setting, including OnCreate.
        /// </summary>
        public BuildingSetting Setting => settingObject.GetSetting();


        // GroundPassability
        public TilePassability GetGroundPassability() => Setting.GroundPassability.Rotate(Orientation);


        // AirPassability
        public TilePassability GetAirPassability() => Setting.AirPassability.Rotate(Orientation);


        // CanBeRemove
        public BuildingSetting.RemoveTypes RemoveType => Setting.RemoveType;
        public bool CanDelete => Setting.CanDelete;
        /// <summary>
        /// NewAdded buildings stay removable only while the terrain lists them as newly added; any
        /// unlisted enum value counts as not removable.
        /// </summary>
        public bool CanRemove => RemoveType switch {
            BuildingSetting.RemoveTypes.Always => true,
            BuildingSetting.RemoveTypes.NewAdded => Game.Terrain.Data.NewAddedBuildable.Contains(this),
            BuildingSetting.RemoveTypes.Cannot => false,
            _ => false,
        };


        // CanUpgradeToTileGroup
        public bool UpgradeTargetIsTileGroup => Setting.UpgradeTargetIsTileGroup;

        public bool HasUpgrade => Setting.UpgradeTarget != null;

        // UpgradeCost
        public int UpgradeCost => Setting.UpgradeCost;


        // CanUpgrade
        public BuildingSetting UpgradeTarget => Setting.UpgradeTarget;
        public TileGroupSetting UpgradeTargetTileGroup => Setting.UpgradeTargetTileGroup;
        /// <summary>
        /// An upgrade target is required first; then either the setting allows upgrades at all
        /// times, or the game context flag, read across the Base, Local and Global components with
        /// false as the default, must be true.
        /// </summary>
        public bool CanUpgrade =>
            HasUpgrade &&
            (Setting.CanAlwaysUpgrade || Game.Context.GetValue(Fields.F_Game.Game_CanUpgradeTurret, FieldComponents.Base | FieldComponents.Local | FieldComponents.Global, false).AsBool(false));


        // CraftSetting
        public bool HasCraftRecipe => Setting != null && Game.Data.BuildingSetting_BuildingCraftSettingList_Dict.ContainsKey(Setting);

        // UPRef
        public UPRef<Building> UPRef { get; private set; }


        // 所在 TileGroup
        public UPRef<TileGroup> TileGroupRef { get; private set; }


        // 坐标
        public UPRef<Tile> TileRef => TileGroupRef.Component?.GetTile(LocalCoord) ?? null;
        public TerrainObject Terrain => TileGroupRef.Component?.TerrainObject;


        /// 局部坐标
        public Vector2Int LocalCoord { get; private set; }

        // 世界坐标
        public Vector2Int Coord => TileGroupRef.Component?.LocalToWorldCoord(LocalCoord) ?? LocalCoord;



        /// 局部坐标
        private Rotation4 _orientation;
        /// <summary>
        /// The setter also turns the transform about Y by the rotation's angle, so assign through
        /// this property to keep the two in step.
        /// </summary>
        public Rotation4 LocalOrientation {
            get => _orientation;
            set {
                _orientation = value;
                transform.localEulerAngles = new Vector3(0, value.Angle, 0);
            }
        }

        // 世界坐标
        public Rotation4 Orientation => LocalOrientation + (TileGroupRef.Component?.Orientation ?? default(Rotation4));




        public static void SetSetting(Building obj, BuildingSettingObject setting) => obj.settingObject = setting;

        /// <summary>
        /// A new or reused instance gets its pool reference, and its orientation (and with it the
        /// transform rotation) is reset to the default.
        /// </summary>
        public static UPRef<Building> Spawn(BuildingSetting setting) {
            var spawned = PoolManager.Spawn(setting.Prefab, null).GetComponent<Building>();

            var born = spawned.Component;
            born.UPRef = spawned;
            born.LocalOrientation = default;

            return spawned;
        }

        /// <summary>
        /// Returns null when the saved setting name resolves to no setting; coord and isNewAdded
        /// are not applied here, so the caller still has to place the building, and turrets restore
        /// their own data through LoadData.
        /// </summary>
        public static UPRef<Building> Spawn(SaveData data) {
            var setting = SettingCenter.GetSetting<BuildingSetting>(data.settingName);
            if (setting == null) return null;

            var spawned = PoolManager.Spawn(setting.Prefab, null).GetComponent<Building>();
            var born = spawned.Component;
            born.LocalOrientation = data.rotation;
            born.UPRef = spawned;

            if (born is Building_Turret turret) turret.LoadData(data);
            return spawned;
        }

        /// <summary>
        /// Stores world coordinates and world orientation rather than the local values relative to
        /// the tile group.
        /// </summary>
        public class SaveData {
            public Vector2Int coord;
            public Rotation4 rotation;
            public string settingName;
            public bool isNewAdded;
            public List<Equipment> equipments;
            public StatusStorage statusStorage;
            public SaveData() {
            }
            public SaveData(Building building) {
                coord = building.Coord;
                rotation = building.Orientation;
                settingName = building.Setting.SettingName;
                isNewAdded = Main.Terrain.Data.NewAddedBuildable.Contains(building);

                if (building is Building_Turret turret) {
                    equipments = turret.Equipments.ToList();
                    // A turret that shares equipment is saved with an empty list.
                    if (turret.ShareEquipment) equipments.Clear();
                    statusStorage = turret.StatusStorage;
                }
            }
        }

        /// <summary>
        /// Does nothing when the reference has no component; otherwise parents the building under
        /// the group's buildings transform and raises it to the surface height, e.g. localCoord
        /// (2,5) with surface height 1.5 gives localPosition (2, 1.5, 5). With no group component,
        /// the parent becomes null and the height 0.
        /// </summary>
        public static void SetTileGroup(UPRef<Building> buildingRef, UPRef<TileGroup> tileGroupRef, Vector2Int localCoord) {
            Building building = buildingRef.Component;
            if (building != null) {
                building.TileGroupRef = tileGroupRef;
                building.LocalCoord = localCoord;
                building.transform.SetParent(tileGroupRef.Component?.Transform_Buildings);
                building.transform.localPosition = new Vector3(localCoord.x, tileGroupRef.Component?.GetSurfaceHeight(localCoord) ?? 0, localCoord.y);
            }
        }

        void IPoolCallback.OnSpawn() => OnSpawn();
        protected virtual void OnSpawn() {
            OnSpawn_Graphic();
            OnSpawn_Transform();
        }
        void IPoolCallback.OnDespawn() => OnDespawn();
        /// <summary>
        /// Child pool items go back to their pools first; the check skips this object because
        /// GetComponentsInChildren also returns components on the object itself.
        /// </summary>
        protected virtual void OnDespawn() {
            // 销毁所有子物体
            foreach (var item in GetComponentsInChildren<UnityPoolItem>())
                if (item.gameObject != gameObject) item.Despawn();

            OnDespawn_Graphic();
            OnDespawn_Transform();
            OnDeSpawn_Effect();
        }




        void IPoolCallbackFull.OnCreate() => OnCreate();
        /// <summary>
        /// The components and the property block must be cached before the hover code uses them;
        /// OnCreate_Graphic and OnCreate_Transform read Setting, so the settings object must
        /// already be assigned.
        /// </summary>
        protected virtual void OnCreate() {
            AudioSource = gameObject.GetOrAddComponent<AudioSource>();
            Renderer = GetComponentInChildren<Renderer>();
            ID_Outline_Color = Shader.PropertyToID("_Outline_Color");
            ID_Outline_Width = Shader.PropertyToID("_Outline_Width");
            block = new MaterialPropertyBlock();

            OnCreate_Graphic();
            OnCreate_Animation();
            OnCreate_Transform();
        }
        void IPoolCallbackFull.OnDestroy() {
        }
        protected virtual void OnDestroy() {
            OnDestroy_Animation();
        }

        protected virtual void Awake() {
        }

        protected virtual void Start() {
        }

        /// <summary>
        /// Returns the preview to the pool and hides the red cross placement tip.
        /// </summary>
        void IBuildable.Despawn() {
            UPRef.Despawn();
            ConstructionTipManager.Inst.HideRedCrossTip();
        }

        /// <summary>
        /// A null coord hides the preview; otherwise it is shown on the terrain surface at that
        /// cell and the tip follows it.
        /// </summary>
        void IBuildable.UpdatePosition(TerrainObject terrain, Vector2Int? coord) {
            if (coord != null) {
                gameObject.SetActive(true);
                transform.position = terrain.GetSurfacePosition((Vector2Int)coord);
                ConstructionTipManager.Inst.UpdateRedCrossTip(coord);
            }
            else {
                gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Each step adds one Right turn, so rotation 2 turns the preview twice.
        /// </summary>
        void IBuildable.Rotate(int rotation) {
            LocalOrientation += Rotation4.Right * rotation;
        }

        /// <summary>
        /// Placement needs a coord and a setting that allows placing; the place effect plays only
        /// when the terrain accepts the building.
        /// </summary>
        bool IBuildable.TryPlace(TerrainObject terrain, Vector2Int? coord) {
            if (coord != null && Setting.CanPlace) {
                ConstructionTipManager.Inst.ShowRedCrossTip(terrain, coord, UPRef);
                var res = terrain.Data.TryAddBuilding((Vector2Int)coord, UPRef, true, true, true);
                if (res) {
                    SpawnVFXPlace();
                }
                return res;
            }
            return false;
        }

        /// <summary>
        /// Previewing only needs a coord inside the map, with no placement rules checked.
        /// </summary>
        bool IBuildable.CanViewPlace(TerrainObject terrain, Vector2Int? coord) {
            return coord != null && terrain.Data.IsInMap((Vector2Int)coord);
        }



        #region 开放虚函数
        public virtual void OnEnterBattle(Game game) {
            OnEnterBattle_Effect();
        }

        public virtual void OnExitBattle(Game game) {
            OnExitBattle_Effect();
            OnExitBattle_Transform();
        }
        public virtual void OnFrameStart(Game game) {
        }
        public virtual void OnConstructionStart(Game game) {
        }
        #endregion
        /// <summary>
        /// The outline changes only on frames where the hover state differs from the last frame,
        /// not every frame; the stored state starts false.
        /// </summary>
        public virtual void Update() {
            OnUpdate_Graphic();
            OnUpdate_Animation();
            OnUpdate_Effect();
            if (IsMouseHovered != IsMouseHovered_LastFrame) {
                if (IsMouseHovered) RollOver(this);
                else RollOut(this);
                IsMouseHovered_LastFrame = IsMouseHovered;
            }
        }

        /// <summary>
        /// 播放音效
        /// </summary>
        /// <param name="audioClipSetting"></param>
        public void PlayAudio(BuildingAudioSetting.AudioClipSetting? audioClipSetting) {
            // A null setting is replaced by a newly built one, and sound plays only if a clip is
            // set; the volume is the clip scale times the SFX volume, e.g. 0.5 × 0.8 = 0.4.
            var audioClipSetting1 = audioClipSetting ?? new BuildingAudioSetting.AudioClipSetting();

            var clip = audioClipSetting1.clip;
            if (clip) AudioSource.PlayOneShot(clip, audioClipSetting1.volumeScale * SaveCenter.MetaData.volume_sfx);
        }


        #region 鼠标浮动效果
        /// <summary>
        /// Outline values that RollOver and RollOut write into the renderer's property block.
        /// </summary>
        public Color normal_Color = Color.black;
        public Color highlight_Color = Color.black;
        public float normal_Width = 0.02f;
        public float highlight_Width = 0.11f;

        private int ID_Outline_Color = Shader.PropertyToID("_Outline_Color");
        private int ID_Outline_Width = Shader.PropertyToID("_Outline_Width");

        /// <summary>
        /// One block is reused, and reading the renderer's current block first keeps any other
        /// overridden properties when the block is written back.
        /// </summary>
        private MaterialPropertyBlock block;
        private void RollOver(Building building) {
            if (building.Renderer) {
                building.Renderer.GetPropertyBlock(block);
                block.SetColor(ID_Outline_Color, highlight_Color);
                block.SetFloat(ID_Outline_Width, highlight_Width);
                building.Renderer.SetPropertyBlock(block);
            }
        }
        private void RollOut(Building building) {
            if (building.Renderer) {
                building.Renderer.GetPropertyBlock(block);
                block.SetColor(ID_Outline_Color, normal_Color);
                block.SetFloat(ID_Outline_Width, normal_Width);
                building.Renderer.SetPropertyBlock(block);
            }
        }

        #endregion

        #region Graphic 相关

        private void OnCreate_Graphic() {
            // Only base and synthesis turrets count, and this flag limits which turrets show a
            // head bar in OnUpdate_Graphic.
            isTurret = Setting.BuildingType == BuildingSetting.BuildingTypes.Turret && (Setting.TurretSetting.TurretType == Building_TurretSetting.TurretTypes.BaseTurret || Setting.TurretSetting.TurretType == Building_TurretSetting.TurretTypes.SynthesisTurret);
        }


        private void OnSpawn_Graphic() {
            BuildingHeadBar.title = Setting?.SettingName;
            BuildingHeadBar.icon = UIManager.URL_Prefix + UIManager.PackageName_Main + "/" + Setting?.SettingName;
            // The building type picks the controller page, clamped to the valid range, e.g. type
            // value 5 with 3 pages selects page 2; a null setting picks page 0.
            BuildingHeadBar.m_Controller_BuildingType.selectedIndex = Setting == null ? 0 : Mathf.Clamp((int)Setting.BuildingType, 0, BuildingHeadBar.m_Controller_BuildingType.pageCount - 1);
        }
        private void OnDespawn_Graphic() {
            BuildingHeadBar.visible = false;
        }

        /// <summary>
        /// Turrets show the bar only when the UI toggle is on and isTurret holds; the core shows
        /// one item per remaining life, never fewer than zero, and the shield image while shields
        /// remain; other types keep their current visibility.
        /// </summary>
        private void OnUpdate_Graphic() {
            if (BuildingHeadBar == null) return;
            switch (Setting.BuildingType) {
                case BuildingSetting.BuildingTypes.Turret:
                    BuildingHeadBar.visible = SingletonBehaviour<UIManager>.Inst.toggleBuildingInfoThumbnail && isTurret;
                    break;
                case BuildingSetting.BuildingTypes.Core:
                    BuildingHeadBar.m_GList_CoreLife.numItems = Mathf.Max(Main.Game.Data.Life, 0);
                    BuildingHeadBar.visible = true;
                    BuildingHeadBar.m_Image_Shield.visible = Main.Game.Data.ShieldCount > 0;
                    break;
            }
            BuildingHeadBar.Update(this);
            BuildingHeadBar.scale = Vector2.one * CalScaleByHeight();
        }

        private static float miniScale = 0.1f;

        private static float maxScale = 10f;

        /// <summary>
        /// The scale is 6 divided by the camera height, clamped to 0.1–10, e.g. height 12 gives 0.5
        /// and height 0.3 gives 20, clamped to 10; a height within ±0.1 gives 1, and a negative
        /// height clamps to 0.1.
        /// </summary>
        private static float CalScaleByHeight() {
            float number = Math.Abs(Main.GameCamera.height) <= 0.1f ? 1 : 6f / Main.GameCamera.height;
            if (float.IsNaN(number)) number = 1;
            return Mathf.Clamp(number, miniScale, maxScale);
        }

        #endregion

        #region Effect 相关

        private void OnEnterBattle_Effect() {
            Spawn_SelfSustain_Effect();
        }
        private void OnExitBattle_Effect() {
            DeSpawn_SelfSustain_Effect();
        }

        private void OnDeSpawn_Effect() {
            DeSpawn_SelfSustain_Effect();
        }

        /// <summary>
        /// The countdown only runs while the timer is positive and uses battle time; the frame it
        /// reaches zero or less, the self-sustain effect is asked to come back.
        /// </summary>
        private void OnUpdate_Effect() {
            if (cooldownTimer > 0f) {
                cooldownTimer -= Game.Battle.Time_Delta;
                if (cooldownTimer <= 0f) {
                    Active_SelfSustain_Effect();
                }
            }
        }

        #endregion

        #region Animation 相关


        /// <summary>
        /// Playing the attack clip hides the self-sustain effect and starts its cooldown.
        /// </summary>
        protected void PlayAnimClip(AnimationClip clip) {
            if (clip == Setting.AnimClip_Attack) {
                InActive_SelfSustain_Effect();
            }
            animPlayer?.PlayClip(clip);
        }

        private void OnCreate_Animation() {
            animPlayer = new CharacterAnimPlayer(GetComponentInChildren<Animator>());
        }
        private void OnUpdate_Animation() {
            animPlayer?.Update(Time.deltaTime);
            // When the clip has finished, or there is no player, the idle clip is requested; with
            // no player the request does nothing.
            if (animPlayer?.IsDone ?? true) PlayAnimClip(Setting.AnimClip_Idle);
        }
        private void OnDestroy_Animation() {
            animPlayer?.Dispose();
        }

        #endregion

        #region Transform 相关

        private readonly Dictionary<string, Transform> transformDict = new Dictionary<string, Transform>();

        /// <summary>
        /// Caches the Animator child named after the model asset under the key "Model"; the stored
        /// value can be null when no such child exists.
        /// </summary>
        private void OnCreate_Transform() {
            if (Setting.Model != null) {
                transformDict.Add("Model", transform.FindChildWithTypeAndName<Animator>(Setting.Model?.name)?.transform);
            }
        }
        /// <summary>
        /// Results are cached per path, nulls included, so each missing path is searched only once
        /// and a child added later under that path is not found.
        /// </summary>
        public Transform GetTransform(string path) {
            if (!transformDict.ContainsKey(path))
                transformDict[path] = transform.FindDeepChild(path);
            return transformDict[path];
        }

        public Transform ModelTransform => GetTransform("Model") ?? transform;
        public Transform RootTransform => GetTransform("Root") ?? transform;

        /// <summary>
        /// Realigns the model with the root, as also happens on despawn and on leaving battle.
        /// </summary>
        private void OnSpawn_Transform() {
            ModelTransform.rotation = transform.rotation;
        }
        private void OnDespawn_Transform() {
            ModelTransform.rotation = transform.rotation;
        }
        private void OnExitBattle_Transform() {
            ModelTransform.rotation = transform.rotation;
        }
        /// <summary>
        /// Rotation is allowed only for rotatable, placed buildings outside battle; the pathfinder
        /// is rebuilt only when a passability is not the same in every direction, since only then
        /// does turning change paths.
        /// </summary>
        public void TryRotate() {
            if (Setting.CanRotate && !IsUnderConstruction && !Main.Game.Battle.InBattle) {
                LocalOrientation += Rotation4.Right;
                if (!Setting.GroundPassability.IsIsotropic() || !Setting.AirPassability.IsIsotropic()) {
                    Terrain.Data.UpdatePathfinder();
                }
            }
        }

        #endregion

        #region Effect

        public virtual float EffectDespawnDelay => 5;
        protected virtual int EffectLevel => 0;

        /// <summary>
        /// Picks the VFX entry for EffectLevel, clamped into the list's range.
        /// </summary>
        protected BuildingVFXSetting VfxSetting => Setting?.GeneralVFXSetting?.VFXSettings?.TryGet(EffectLevel, ListEX.ClampOption.ClampMinMax);

        private GameObject SelfSustainEffect => VfxSetting?.SelfSustainEffect;

        private GameObject Upgrade_Effect => VfxSetting?.Upgrade_Effect;

        private GameObject Craft_Effect => VfxSetting?.Craft_Effect;

        UPRef SelfSustain_Effect_UPRef { get; set; }

        /// <summary>
        /// The effect is parented with its local transform reset, and every particle system in it
        /// is started.
        /// </summary>
        void Spawn_SelfSustain_Effect() {
            if (SelfSustainEffect != null) {
                SelfSustain_Effect_UPRef = PoolManager.Spawn(SelfSustainEffect, poolItem => {
                    poolItem.gameObject.transform.SetParent(transform, false);
                    poolItem.gameObject.transform.Reset();
                });
                foreach (var effect in SelfSustain_Effect_UPRef.GameObject.GetComponentsInChildren<ParticleSystem>()) {
                    effect?.Play(true);
                }
            }
        }

        /// <summary>
        /// Particles are cleared at once, but the object returns to the pool only after
        /// EffectDespawnDelay seconds.
        /// </summary>
        void DeSpawn_SelfSustain_Effect() {
            if (SelfSustain_Effect_UPRef.IsValid) {
                foreach (var effect in SelfSustain_Effect_UPRef.GameObject.GetComponentsInChildren<ParticleSystem>()) {
                    effect?.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                }
                TimedObjectsManager.Inst.TimedDespawn(SelfSustain_Effect_UPRef, EffectDespawnDelay);
            }
        }

        public void SpawnUpgrade_Effect() {
            if (Upgrade_Effect != null) {
                var spawned = PoolManager.Spawn(Upgrade_Effect, poolItem => poolItem.gameObject.transform.position = RootTransform.position);
                TimedObjectsManager.Inst.TimedDespawn(spawned, EffectDespawnDelay);
            }
        }

        private PlayableDirector _playableDirector_Craft;
        private PlayableDirector PlayableDirector_Craft => _playableDirector_Craft ??= GetComponentInChildren<PlayableDirector>();

        /// <summary>
        /// Returns the duration of the building's own director when it has one, otherwise
        /// EffectDespawnDelay; the spawned effect's director is a separate object.
        /// </summary>
        public float SpawnCraft_Effect() {
            if (Craft_Effect != null) {
                var spawned = PoolManager.Spawn(Craft_Effect, poolItem => {
                    poolItem.gameObject.transform.position = transform.position;
                    poolItem.gameObject.transform.rotation = transform.rotation;
                });
                spawned.GameObject.GetComponentInChildren<PlayableDirector>().Play();
                TimedObjectsManager.Inst.TimedDespawn(spawned, EffectDespawnDelay);
            }
            if (PlayableDirector_Craft != null) return (float)PlayableDirector_Craft.duration;
            else return EffectDespawnDelay;
        }

        /// <summary>
        /// Needs a valid pool reference; the effect is placed at the building and removed after the
        /// configured place duration.
        /// </summary>
        public void SpawnVFXPlace() {
            if (!UPRef.IsValid) return;
            var VFX_Place = VfxSetting?.VFX_Place;
            if (VFX_Place) {
                var spawned = PoolManager.Spawn(VFX_Place, poolItem => {
                    var localTransform = poolItem.gameObject.transform;
                    var worldTransform = transform;

                    localTransform.position = worldTransform.position;
                    localTransform.rotation = worldTransform.rotation;
                });
                TimedObjectsManager.Inst.TimedDespawn(spawned, VfxSetting.duration_vfx_Place);
            }
        }
        public void SpawnVFXRemove() {
            var VFX_Remove = VfxSetting?.VFX_Remove;
            if (VFX_Remove) {
                var spawned = PoolManager.Spawn(VFX_Remove, poolItem => {
                    var localTransform = poolItem.gameObject.transform;
                    var worldTransform = transform;

                    localTransform.position = worldTransform.position;
                    localTransform.rotation = worldTransform.rotation;
                });
                TimedObjectsManager.Inst.TimedDespawn(spawned, VfxSetting.duration_vfx_Remove);
            }
        }

        /// <summary>
        /// Zero or below means no cooldown is running.
        /// </summary>
        private float cooldownTimer = 0;

        private bool SelfSustainEnableOnlyInIdle => VfxSetting?.SelfSustainCoolDownEnable ?? false;
        private float SelfSustain_CoolDown => VfxSetting?.SelfSustain_CoolDown ?? 0.2f;

        /// <summary>
        /// Restores the effect only during battle, for settings that enable idle-only self-sustain,
        /// and while the stored effect reference is still valid.
        /// </summary>
        private void Active_SelfSustain_Effect() {
            if (SelfSustain_Effect_UPRef.IsValid && SelfSustainEnableOnlyInIdle && Main.Game.Battle.InBattle) {
                Spawn_SelfSustain_Effect();
            }
        }
        /// <summary>
        /// Under the same conditions, hides the effect and starts a cooldown (0.2 s when no VFX
        /// setting exists) that OnUpdate_Effect counts down before Active_SelfSustain_Effect runs.
        /// </summary>
        private void InActive_SelfSustain_Effect() {
            if (SelfSustain_Effect_UPRef.IsValid && SelfSustainEnableOnlyInIdle && Game.Battle.InBattle) {
                DeSpawn_SelfSustain_Effect();
                cooldownTimer = SelfSustain_CoolDown;
            }
        }
        #endregion


        /// <summary>
        /// Created on first access and kept for the life of the instance.
        /// </summary>
        private UIPackage_Main.UI_Label_BuildingHeadBar BuildingHeadBar => buildingHeadBar ??= UIPackage_Main.UI_Label_BuildingHeadBar.CreateInstance();
        private UIPackage_Main.UI_Label_BuildingHeadBar buildingHeadBar;
        private CharacterAnimPlayer animPlayer;

        private bool isTurret;

        private bool IsMouseHovered_LastFrame;
    }
}
