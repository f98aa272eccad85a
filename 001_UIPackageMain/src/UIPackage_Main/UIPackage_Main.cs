/*
 * Bindings for components of the "UIPackage_Main" FairyGUI package. In each class,
 * ConstructFromXML first lets the base class build the display tree, then stores children,
 * controllers and transitions by their index, and some classes then call OnCreate for extra setup.
 * UI_Component_Track lays out pooled UI_Component_ProgressPoint markers along a track, scales the
 * track and animates it toward the current unlock progress. UI_CraftRecipe fills four
 * UI_CraftComponent slots and a product slot from a BuildingCraftSetting, or shows a
 * battle-preparation name and fraction, and repeats this from its update hook.
 * UI_Item_AttackInfo_Thumbnail shows one building's share of the battle's total damage as a
 * percentage.
 */
using FairyGUI;
using FairyGUI.Utils;
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BuildingSystem;
using DataSystem;
using Fields;
using SystemPluginSystem;
using UISystem;
using Utility;
using Utility.PoolSystem;

namespace UIPackage_Main
{
    #region UI_ComboBox_Language_popup
	public partial class UI_ComboBox_Language_popup : GComponent
	{
		public const string URL = "ui://oky0ubd1s5207e";

        /// <summary>
        /// Bound to child index 1 in ConstructFromXML.
        /// </summary>
        public GList m_list;

        public static UI_ComboBox_Language_popup CreateInstance()
        {
            // CreateObject looks the item up by package and item name; the cast throws if the
            // object built for that item is not this class.
            return (UI_ComboBox_Language_popup)UIPackage.CreateObject("UIPackage_Main", "ComboBox_Language_popup");
        }

        public UI_ComboBox_Language_popup()
        {
        }

        public override void ConstructFromXML(FairyGUI.Utils.XML xml)
        {
            base.ConstructFromXML(xml);

            // Binding goes by index, so the list must stay the second child in the editor layout,
            // or this cast fails.
            m_list = (GList)GetChildAt(1);
        }

	}
	#endregion // UI_ComboBox_Language_popup

    #region UI_ComboBox_Resolution_popup
	public partial class UI_ComboBox_Resolution_popup : GComponent
	{
		public const string URL = "ui://oky0ubd1ijcs76";

        public GList m_list;

        public static UI_ComboBox_Resolution_popup CreateInstance()
        {
            return (UI_ComboBox_Resolution_popup)UIPackage.CreateObject("UIPackage_Main", "ComboBox_Resolution_popup");
        }

        public UI_ComboBox_Resolution_popup()
        {
        }

        public override void ConstructFromXML(FairyGUI.Utils.XML xml)
        {
            base.ConstructFromXML(xml);

            // Bound by index like the language popup: the list must stay at child index 1.
            m_list = (GList)GetChildAt(1);
        }

	}
	#endregion // UI_ComboBox_Resolution_popup

    #region UI_Component_ExclamationMark
	public partial class UI_Component_ExclamationMark : GComponent
	{
		public const string URL = "ui://oky0ubd1hohb9o4";

        public Controller m_Controller_ExclamationState;
        public Transition m_Transition_Sustain;
        public Transition m_Transition_Show;
        public Transition m_Transition_Hide;

        public static UI_Component_ExclamationMark CreateInstance()
        {
            return (UI_Component_ExclamationMark)UIPackage.CreateObject("UIPackage_Main", "Component_ExclamationMark");
        }

        public UI_Component_ExclamationMark()
        {
        }

        public override void ConstructFromXML(FairyGUI.Utils.XML xml)
        {
            base.ConstructFromXML(xml);

            // The controller and the three transitions are taken in their declared order: index 0
            // is Sustain, 1 is Show and 2 is Hide.
            m_Controller_ExclamationState = GetControllerAt(0);
            m_Transition_Sustain = GetTransitionAt(0);
            m_Transition_Show = GetTransitionAt(1);
            m_Transition_Hide = GetTransitionAt(2);
        }
	}
	#endregion // UI_Component_ExclamationMark

    #region UI_Component_GainChip
	public partial class UI_Component_GainChip : GComponent
	{
		public const string URL = "ui://oky0ubd1snsl9jw";

        public GImage m_Image_Chip;
        public Transition m_t0;

        public static UI_Component_GainChip CreateInstance()
        {
            return (UI_Component_GainChip)UIPackage.CreateObject("UIPackage_Main", "Component_GainChip");
        }

        public UI_Component_GainChip()
        {
        }

        public override void ConstructFromXML(FairyGUI.Utils.XML xml)
        {
            base.ConstructFromXML(xml);

            // Child 6 must be an image. Children 0 to 5 are left unbound.
            m_Image_Chip = (GImage)GetChildAt(6);
            m_t0 = GetTransitionAt(0);
        }
	}
	#endregion // UI_Component_GainChip

    #region UI_Component_ProgressPoint
	public partial class UI_Component_ProgressPoint : GLabel
	{
		public const string URL = "ui://oky0ubd1cfhb9ou";

        public Controller m_Controller_State;

        public static UI_Component_ProgressPoint CreateInstance()
        {
            return (UI_Component_ProgressPoint)UIPackage.CreateObject("UIPackage_Main", "Component_ProgressPoint");
        }

        public UI_Component_ProgressPoint()
        {
        }

        public override void ConstructFromXML(FairyGUI.Utils.XML xml)
        {
            base.ConstructFromXML(xml);

            // Controller 0 switches between the unreached state (0) and the reached state (1).
            // UI_Component_Track.InitProgressPoint sets it.
            m_Controller_State = GetControllerAt(0);
        }
	}
	#endregion // UI_Component_ProgressPoint

    #region UI_Component_RedCrossTip
	public partial class UI_Component_RedCrossTip : GComponent
	{
		public const string URL = "ui://oky0ubd1lwtebl";

        public GImage m_img_RedCross;
        public Transition m_t0;

        public static UI_Component_RedCrossTip CreateInstance()
        {
            return (UI_Component_RedCrossTip)UIPackage.CreateObject("UIPackage_Main", "Component_RedCrossTip");
        }

        public UI_Component_RedCrossTip()
        {
        }

        public override void ConstructFromXML(FairyGUI.Utils.XML xml)
        {
            base.ConstructFromXML(xml);

            // The red-cross image is the first child, and the component's only transition is bound
            // as m_t0.
            m_img_RedCross = (GImage)GetChildAt(0);
            m_t0 = GetTransitionAt(0);
        }
	}
	#endregion // UI_Component_RedCrossTip

    #region UI_Component_RightCorner
	public partial class UI_Component_RightCorner : GComponent
	{
		public const string URL = "ui://oky0ubd1fm2q9l8";

        public GImage m_D;
        public GImage m_5c;
        public GImage m_4c;
        public GImage m_3c;
        public GImage m_2c;
        public GImage m_1c;
        public GImage m_0b;
        public GImage m_0b1;
        public GImage m_1b;
        public GImage m_2b;
        public GImage m_4b;
        public GImage m_5b;
        public GImage m_1a;
        public GImage m_2a;
        public GImage m_3a;
        public GImage m_4a;
        public GImage m_5a;
        public Transition m_Transition_All;
        public Transition m_Transition_StartBattleShow;
        public Transition m_Transition_DrawCardShow;
        public Transition m_Transition_LootLevelShow;
        public Transition m_Transition_SupplyLevelShow;
        public Transition m_Transition_Reset;
        public Transition m_Transition_All_1;

        public static UI_Component_RightCorner CreateInstance()
        {
            return (UI_Component_RightCorner)UIPackage.CreateObject("UIPackage_Main", "Component_RightCorner");
        }

        public UI_Component_RightCorner()
        {
        }

        public override void ConstructFromXML(FairyGUI.Utils.XML xml)
        {
            base.ConstructFromXML(xml);

            // Images are bound from child 2 to child 18 in order. Children 0 and 1 are left
            // unbound.
            m_D = (GImage)GetChildAt(2);
            m_5c = (GImage)GetChildAt(3);
            m_4c = (GImage)GetChildAt(4);
            m_3c = (GImage)GetChildAt(5);
            m_2c = (GImage)GetChildAt(6);
            m_1c = (GImage)GetChildAt(7);
            m_0b = (GImage)GetChildAt(8);
            m_0b1 = (GImage)GetChildAt(9);
            m_1b = (GImage)GetChildAt(10);
            m_2b = (GImage)GetChildAt(11);
            m_4b = (GImage)GetChildAt(12);
            m_5b = (GImage)GetChildAt(13);
            m_1a = (GImage)GetChildAt(14);
            m_2a = (GImage)GetChildAt(15);
            m_3a = (GImage)GetChildAt(16);
            m_4a = (GImage)GetChildAt(17);
            m_5a = (GImage)GetChildAt(18);
            // The seven transitions are bound by index 0 to 6. StopAllTransition relies on every
            // one of these fields being set.
            m_Transition_All = GetTransitionAt(0);
            m_Transition_StartBattleShow = GetTransitionAt(1);
            m_Transition_DrawCardShow = GetTransitionAt(2);
            m_Transition_LootLevelShow = GetTransitionAt(3);
            m_Transition_SupplyLevelShow = GetTransitionAt(4);
            m_Transition_Reset = GetTransitionAt(5);
            m_Transition_All_1 = GetTransitionAt(6);
            // OnCreate runs only after every field above has been bound.
            OnCreate();
        }
        
        private void OnCreate()
        {

        }

        /// <summary>
        /// Stops each of the seven transitions that is playing. Stop(true, false) jumps it to its
        /// end state and skips its completion callback, so stopping does not trigger any follow-up
        /// logic chained to a transition.
        /// </summary>
        public void StopAllTransition()
        {
            // Checking playing first leaves idle transitions alone, so their properties are not
            // forced to an end state.
            if (m_Transition_Reset.playing)
            {
                m_Transition_Reset.Stop(true, false);
            }
            if (m_Transition_All.playing)
            {
                m_Transition_All.Stop(true, false);
            }
            if (m_Transition_All_1.playing)
            {
                m_Transition_All_1.Stop(true, false);
            }
            if (m_Transition_DrawCardShow.playing)
            {
                m_Transition_DrawCardShow.Stop(true, false);
            }
            if (m_Transition_LootLevelShow.playing)
            {
                m_Transition_LootLevelShow.Stop(true, false);
            }
            if (m_Transition_StartBattleShow.playing)
            {
                m_Transition_StartBattleShow.Stop(true, false);
            }
            if (m_Transition_SupplyLevelShow.playing)
            {
                m_Transition_SupplyLevelShow.Stop(true, false);
            }
        }

	}
	#endregion // UI_Component_RightCorner

    #region UI_Component_Track
	public partial class UI_Component_Track : GComponent
	{
		public const string URL = "ui://oky0ubd1klty9w4";

        public Controller m_Controller_State;
        public GTextField m_PlaceHolder;

        /// <summary>
        /// Recycles progress-point objects between calls to InitProgressPoint. It is parented to
        /// this component's container transform.
        /// </summary>
        private GObjectPool _pool;
        /// <summary>
        /// Holds only the children that came from the pool. Removal, rescaling and returning to the
        /// pool iterate this list, so m_PlaceHolder and other authored children are never touched.
        /// </summary>
        private List<GObject> _child_List;

        public static UI_Component_Track CreateInstance()
        {
            return (UI_Component_Track)UIPackage.CreateObject("UIPackage_Main", "Component_Track");
        }

        public UI_Component_Track()
        {
        }

        public override void ConstructFromXML(FairyGUI.Utils.XML xml)
        {
            base.ConstructFromXML(xml);

            m_Controller_State = GetControllerAt(0);
            m_PlaceHolder = (GTextField)GetChildAt(0);
            OnCreate();
        }

        private void OnCreate()
        {
            _child_List = new List<GObject>();
            // Created in OnCreate, which runs after binding, so the container transform exists.
            _pool = new GObjectPool(this.container.cachedTransform);
        }

        /// <summary>
        /// Track width in pixels at scale 1. Point positions are their fraction of ProgressPointMax
        /// times this value; for example, 40 out of 100 gives x = 400.
        /// </summary>
        private int originalTotalLength => 1000;

        /// <summary>
        /// Rebuilds the markers, stretches the track so the span from lastUnlockProgress to its
        /// target fills the original width, then after 1.5 s slides the track from the old progress
        /// to the new one while counting arrow.title up.
        /// </summary>
        public void InitProgressPoint(float lastUnlockProgress, float currentUnlockProgress,
            bool hasUnlockedDifficultyLevel, GButton arrow)
        {
            // Clears the markers from any previous call first, so repeated calls do not stack
            // them.
            RemoveChildrenToPool();
            // Guards the divisions by ProgressPointMax below. On zero or a negative value the
            // track is left empty.
            if (Main.Game.Data.ProgressPointMax <= 0)
            {
                return;
            }

            foreach (var s in Main.Game.GameSetting.UnlockSettings)
            {
                var item = AddItemFromPool(UI_Component_ProgressPoint.URL);
                // Example: with ProgressPointMax 100, a point at 40 lands at 1000 * 40 / 100 = 400
                // before scaling.
                item.x = originalTotalLength * s.progressPoint / Main.Game.Data.ProgressPointMax;
                item.y = 14;
                item.tooltips = s.progressPoint.ToString(CultureInfo.InvariantCulture);
                item.text = s.progressPoint.ToString(CultureInfo.InvariantCulture);
                if (item is UI_Component_ProgressPoint pp)
                {
                    // Index 1 marks points that the current progress has reached or passed.
                    pp.m_Controller_State.selectedIndex = currentUnlockProgress >= s.progressPoint ? 1 : 0;
                }
            }

            // 位置以最近一个未解锁的节点为终结点
            var pointToReach =
                Main.Game.GameSetting.UnlockSettings.FirstOrDefault(s => s.progressPoint >= currentUnlockProgress);
            // With a newly unlocked difficulty the target is that next point, or ProgressPointMax
            // when there is none. Otherwise the target is the current progress itself.
            var totalLength =
                hasUnlockedDifficultyLevel //
                    ? (pointToReach?.progressPoint ?? Main.Game.Data.ProgressPointMax)
                    : currentUnlockProgress;

            // Example: max 100, last 20, target 60 gives 0.4. ScaleTrack returns 2.5 and widens
            // the track to 2500, so the 40-point span fills the original 1000 pixels.
            var toScale = ScaleTrack((totalLength - lastUnlockProgress) / Main.Game.Data.ProgressPointMax);
            foreach (var item in _child_List)
            {
                // Markers were placed at scale 1, so they are stretched by the same factor as the
                // width.
                item.x *= toScale;
            }

            // Negative offsets move the track left. Example (max 100, scale 2.5): last 20 gives
            // -500 and current 50 gives -1250.
            var startPoint = -(lastUnlockProgress / Main.Game.Data.ProgressPointMax) * originalTotalLength * toScale;
            var endPoint = -(currentUnlockProgress / Main.Game.Data.ProgressPointMax) * originalTotalLength * toScale;
            this.x = startPoint;
            // A speed whose magnitude is under 0.1 falls back to 2 seconds. Otherwise the duration
            // is distance / speed; for example, a distance of 750 at speed 375 gives 2 seconds.
            var moveDuration = (Mathf.Abs(Main.Game.GameSetting.UnlockProgressBarMoveSpeed) < 0.1f)
                ? 2f
                : (startPoint - endPoint) / Main.Game.GameSetting.UnlockProgressBarMoveSpeed;
            
            // One-shot timer after 1.5 s. The lambda captures endPoint, moveDuration and arrow, so
            // the start of the move is delayed while the track already sits at startPoint.
            Timers.inst.Add(1.5f, 1, (a) =>
            {
                this.TweenMoveX(endPoint, moveDuration)
                    .SetEase(Main.Game.GameSetting.UnlockProgressBarMoveEase);
                
                // Tweens a number over the same duration as the move, so the arrow's title counts
                // from the old progress to the new one in step with the track. The text is
                // formatted with no decimals.
                GTween.To(lastUnlockProgress, currentUnlockProgress, moveDuration)
                    .OnUpdate(tweener => arrow.title = tweener.value.x.ToString("f0", CultureInfo.InvariantCulture));
                
                UIManager.Inst.PlaySound_RewardSettlementClip(1f);
            });
        }

        /// <summary>
        /// Returns 1 and leaves the width unchanged when ProgressPointMax is 0, or when the length
        /// is smaller than one point's share (under 0.01 for max 100). Otherwise it sets width to
        /// 1000 / length and returns 1 / length.
        /// </summary>
        private float ScaleTrack(float lengthToScale)
        {
            if ((Main.Game.Data.ProgressPointMax == 0) || (Mathf.Abs(lengthToScale) < 1f / Main.Game.Data.ProgressPointMax))
            {
                return 1;
            }

            var scale = 1f / lengthToScale;
            width = originalTotalLength * scale;
            return scale;
        }

        private GObject GetFromPool(string url)
        {
            // A null or empty url yields null without touching the pool.
            if (string.IsNullOrEmpty(url))
            {
                return null;
            }

            var obj = _pool.GetObject(url);
            if (obj != null)
            {
                // Pooled objects are made visible on reuse and recorded in _child_List so later
                // removal and scaling can find them.
                obj.visible = true;
                _child_List.Add(obj);
            }

            return obj;
        }

        /// <summary>
        /// removeFromList is false while RemoveChildrenToPool iterates _child_List, because
        /// removing during the foreach would invalidate the enumerator. That method clears the list
        /// afterwards.
        /// </summary>
        private void ReturnToPool(GObject obj, bool removeFromList = true)
        {
            _pool.ReturnObject(obj);
            if (removeFromList)
            {
                _child_List.Remove(obj);
            }
        }

        /// <summary>
        /// Combines taking from the pool with adding to this component's display list. The object
        /// is also recorded in _child_List by GetFromPool.
        /// </summary>
        private GObject AddItemFromPool(string url)
        {
            var obj = GetFromPool(url);
            return AddChild(obj);
        }

        /// <summary>
        /// Detaches each pooled child from the display list before handing it back, then empties
        /// the list in one step.
        /// </summary>
        private void RemoveChildrenToPool()
        {
            foreach (var child in _child_List)
            {
                RemoveChild(child);
                ReturnToPool(child, false);
            }

            _child_List.Clear();
        }


	}
	#endregion // UI_Component_Track

    #region UI_CraftComponent
	public partial class UI_CraftComponent : GButton
	{
		public const string URL = "ui://oky0ubd1lq2417";

        public Controller m_c_highlight;
        public Controller m_c_highlightBackboard;
        public GTextField m_label_name;
        public GTextField m_label_count;
        public Transition m_t0;

        public static UI_CraftComponent CreateInstance()
        {
            return (UI_CraftComponent)UIPackage.CreateObject("UIPackage_Main", "CraftComponent");
        }

        public UI_CraftComponent()
        {
        }

        public override void ConstructFromXML(FairyGUI.Utils.XML xml)
        {
            base.ConstructFromXML(xml);

            m_c_highlight = GetControllerAt(0);
            m_c_highlightBackboard = GetControllerAt(1);
            m_label_name = (GTextField)GetChildAt(6);
            m_label_count = (GTextField)GetChildAt(7);
            m_t0 = GetTransitionAt(0);
            // Hooks hover events so a fixed ingredient can show an enlarged preview as a tooltip.
            OnCreate();
        }

        private void OnCreate()
        {
            onRollOver.Add(OnRollOver);
            onRollOut.Add(OnRollOut);
        }

        /// <summary>
        /// Looked up through UIManager on every access, with no cached reference.
        /// </summary>
        private static UI_UIPanel_DrawCard UI_DrawCard => UIManager.Inst.UIView_Game_Construction.m_UIPanel_DrawCard;

        /// <summary>
        /// The enlarged-item popup used as the tooltip window in OnRollOver, also looked up on each
        /// access.
        /// </summary>
        private UI_Item_Handful_Amplify ui_Item_Handful_Amplify =>
            UIManager.Inst.UIView_Game_Construction._Popup_Item_Handful_Amplify;

        /// <summary>
        /// Non-null only when the shown ingredient names a concrete building. OnRollOver uses it to
        /// decide whether to show the preview.
        /// </summary>
        private BuildingSetting _fixedIngredient { get; set; }
        private BuildingCraftIngredientSetting _buildingIngredientSetting { get; set; }

        /// <summary>
        /// Resets all texts, then fills them by IngredientType. A null setting leaves the slot
        /// blank.
        /// </summary>
        public void UpdateUI(BuildingCraftIngredientSetting buildingIngredientSetting)
        {
            _buildingIngredientSetting = buildingIngredientSetting;
            _fixedIngredient = buildingIngredientSetting?.FixedIngredient;

            // Chained assignment empties icon, title, name and count together, so a type that sets
            // only some of them shows nothing left over from the previous ingredient.
            icon = title = m_label_name.text = m_label_count.text = string.Empty;
            if (_buildingIngredientSetting != null)
            {
                switch (_buildingIngredientSetting.IngredientType)
                {
                    case BuildingCraftIngredientSetting.IngredientTypes.Category_Level:
                        if (_fixedIngredient != null)
                        {
                            var buildingName = _fixedIngredient.SettingName;
                            // The highlight delegate may be unset, in which case the slot is not
                            // highlighted.
                            var highlight = UI_DrawCard.IsHighlight?.Invoke(_fixedIngredient) ?? false;
                            // Owned count is the number of placed buildings with this setting plus
                            // the inventory count. For example, 2 placed plus 1 stored shows "3".
                            var count = Main.Terrain.Data.BuildingRefs_BySetting.GetCount(_fixedIngredient);
                            count += Main.Game.Inventory.GetCount(_fixedIngredient);

                            // The icon is expected as an item in the main package named exactly
                            // after the building setting.
                            icon = UIManager.URL_Prefix + UIManager.PackageName_Main + "/" + buildingName;
                            m_label_name.text = buildingName;
                            // A zero count shows no number, and the backboard switches to index 1
                            // only when at least one is owned.
                            m_label_count.text = count > 0 ? count.ToString() : "";
                            m_c_highlightBackboard.selectedIndex = count > 0 ? 1 : 0;
                            m_c_highlight.selectedIndex = highlight ? 1 : 0;
                        }

                        break;
                    case BuildingCraftIngredientSetting.IngredientTypes.Category:
                        // Title is set to the localized template first; SetVar then fills
                        // {category} on that text and FlushVars applies it. If LanguageSetting is
                        // null, the title becomes null.
                        title = Main.Game.LanguageSetting?.GetShowNameFromTexts_UI("{category}类");
                        GetTextField().SetVar("category", _buildingIngredientSetting.Category).FlushVars();
                        break;
                    case BuildingCraftIngredientSetting.IngredientTypes.Level:
                        title = Main.Game.LanguageSetting?.GetShowNameFromTexts_UI("{level}级");
                        // Same pattern as Category, with the level number substituted into
                        // {level}.
                        GetTextField().SetVar("level", _buildingIngredientSetting.Level.ToString()).FlushVars();
                        break;
                    case BuildingCraftIngredientSetting.IngredientTypes.Wildcard:
                        title = "*";
                        break;
                }
            }
        }

        /// <summary>
        /// Reward overload: clears the texts and shows only the reward graphic as the icon.
        /// </summary>
        public void UpdateUI(string rewardGraphicName)
        {
            icon = title = m_label_name.text = m_label_count.text = string.Empty;
            
            icon = UIManager.URL_Prefix + UIManager.PackageName_Main + "/" + rewardGraphicName;
        }

        /// <summary>
        /// Does nothing for category, level, wildcard and reward slots. For a fixed building it
        /// fills the popup before showing it as the tooltip.
        /// </summary>
        private void OnRollOver()
        {
            if (_fixedIngredient == null)
            {
                return;
            }

            ui_Item_Handful_Amplify.Show(_fixedIngredient);
            GRoot.inst.ShowTooltipsWin(ui_Item_Handful_Amplify);
        }

        /// <summary>
        /// Static because it only hides the global tooltip and needs no instance state.
        /// </summary>
        private static void OnRollOut()
        {
            GRoot.inst.HideTooltips();
        }

	}
	#endregion // UI_CraftComponent

    #region UI_CraftRecipe
	public partial class UI_CraftRecipe : GComponent
	{
		public const string URL = "ui://oky0ubd1lq2416";

        /// <summary>
        /// Page 0 shows a crafting recipe. Any other page shows a battle-preparation entry.
        /// </summary>
        public Controller m_Controller_EntryType;
        public UI_CraftComponent m_Component_0;
        public UI_CraftComponent m_Component_1;
        public UI_CraftComponent m_Component_2;
        public UI_CraftComponent m_Component_3;
        public UI_CraftComponent m_product;
        public GTextField m_TextField_BattlePreparationName;
        public GTextField m_TextField_Fraction;
        public UI_CraftComponent m_reward;
        public GGroup m_Group_EffectorsAndEventActions;

        public static UI_CraftRecipe CreateInstance()
        {
            return (UI_CraftRecipe)UIPackage.CreateObject("UIPackage_Main", "CraftRecipe");
        }

        public UI_CraftRecipe()
        {
        }

        public override void ConstructFromXML(FairyGUI.Utils.XML xml)
        {
            base.ConstructFromXML(xml);

            m_Controller_EntryType = GetControllerAt(0);
            m_Component_0 = (UI_CraftComponent)GetChildAt(1);
            m_Component_1 = (UI_CraftComponent)GetChildAt(2);
            m_Component_2 = (UI_CraftComponent)GetChildAt(3);
            m_Component_3 = (UI_CraftComponent)GetChildAt(4);
            m_product = (UI_CraftComponent)GetChildAt(5);
            m_TextField_BattlePreparationName = (GTextField)GetChildAt(8);
            m_TextField_Fraction = (GTextField)GetChildAt(9);
            m_reward = (UI_CraftComponent)GetChildAt(10);
            m_Group_EffectorsAndEventActions = (GGroup)GetChildAt(11);
            OnCreate();
        }

        /// <summary>
        /// Slot order in ui_components maps slot i to BuildingCraftSetting.Components[i].
        /// </summary>
        private void OnCreate()
        {
            ui_components = new List<UI_CraftComponent>
            {
                m_Component_0,
                m_Component_1,
                m_Component_2,
                m_Component_3
            };
            // Clicking the product either opens the ingredient chooser or crafts. The reward click
            // handler is hooked but empty.
            m_product.onClick.Add(OnClick_Product);
            m_reward.onClick.Add(OnClick_Reward);
            onRollOver.Add(OnRollOver);
            onRollOut.Add(OnRollOut);
        }

        /// <summary>
        /// Source for every refresh. While it is null, UpdateUI does nothing.
        /// </summary>
        public BuildingCraftSetting BuildingCraftSetting { get; set; }
        /// <summary>
        /// Set only by the BattlePreparationEntry overload and used for graying. The
        /// BuildingCraftSetting overload leaves it unchanged.
        /// </summary>
        public BattlePreparationEntry BattlePreparationEntry { get; set; }
        private List<UI_CraftComponent> ui_components;

        private UI_Tooltip_BattlePreparation tooltipBattlePreparation;

        /// <summary>
        /// The tooltip is created on first use and reused afterwards.
        /// </summary>
        private UI_Tooltip_BattlePreparation TooltipBattlePreparation =>
            tooltipBattlePreparation ??= UI_Tooltip_BattlePreparation.CreateInstance();

        /// <summary>
        /// Recipes with unfixed ingredients open the chooser instead of crafting directly.
        /// </summary>
        void OnClick_Product()
        {
            if (BuildingCraftSetting.HasUnFixedIngredient())
            {
                var chooseCraftIngredient = UIManager.Inst.UIView_Game_Construction.Panel_ChooseCraftIngredient;
                var craftTable = UIManager.Inst.UIView_Game_Construction.m_UIPanel_CraftTable;
                // Anchor is the craft table's local point (actualWidth, actualWidth / 2) converted
                // to root coordinates.
                var localPoint = craftTable.LocalToRoot(new Vector2(craftTable.actualWidth, craftTable.actualWidth / 2), GRoot.inst);
                // The popup is shown first; SetXY then overrides the position ShowPopup gave it.
                GRoot.inst.ShowPopup(chooseCraftIngredient);
                chooseCraftIngredient.SetXY(localPoint.x, localPoint.y);
                chooseCraftIngredient.Show(BuildingCraftSetting);
                return;
            }

            // Crafts with the selected building. On success the building panel, if open, is closed
            // through its close button's simulated click.
            if (Main.Game.Construction.TryCraftWithSelectedBuilding(BuildingCraftSetting))
            {
                if (UIManager.Inst.UIView_Game_Construction.m_UIPanel_Building.visible)
                {
                    UIManager.Inst.UIView_Game_Construction.m_UIPanel_Building.m_Button_Close.SimulateClick(true, true);
                }
            }
        }

        void OnClick_Reward()
        {
        }

        private void OnRollOver()
        {
            // Only chip settings show the battle-preparation tooltip; a null setting counts as not
            // a chip.
            if (BuildingCraftSetting?.IsChip ?? false)
            {
                TooltipBattlePreparation.UpdateUI(BuildingCraftSetting.SettingName);
                GRoot.inst.ShowTooltipsWin(TooltipBattlePreparation);
            }
        }

        private void OnRollOut()
        {
            GRoot.inst.HideTooltips();
        }

        /// <summary>
        /// Stores the entry for graying and takes its setting as the recipe to display.
        /// </summary>
        public void UpdateUI(BattlePreparationEntry battlePreparationEntry)
        {
            BattlePreparationEntry = battlePreparationEntry;
            BuildingCraftSetting = battlePreparationEntry.Setting;
            UpdateUI();
        }

        public void UpdateUI(BuildingCraftSetting buildingCraftSetting)
        {
            BuildingCraftSetting = buildingCraftSetting;
            UpdateUI();
        }

        /// <summary>
        /// Page index is EntryType clamped to the controller's pages; for example, EntryType 5 with
        /// 2 pages selects page 1.
        /// </summary>
        private void UpdateUI()
        {
            if (BuildingCraftSetting == null)
            {
                return;
            }

            m_Controller_EntryType.selectedIndex = Mathf.Clamp((int)BuildingCraftSetting.EntryType,
                0, m_Controller_EntryType.pageCount - 1);
            if (m_Controller_EntryType.selectedIndex == 0)
            {
                // Only the first four components can be shown. A recipe with 2 components shows
                // slots 0 and 1 and hides 2 and 3.
                for (int i = 0; i < ui_components.Count; i++)
                {
                    var ui_component = ui_components[i];
                    if (i < BuildingCraftSetting.Components.Count)
                    {
                        ui_component.visible = true;
                        var buildingIngredientSetting = BuildingCraftSetting.Components.TryGet(i);
                        ui_component.UpdateUI(buildingIngredientSetting);
                    }
                    else
                    {
                        ui_component.visible = false;
                    }
                }

                m_product.UpdateUI(BuildingCraftSetting.Product);
            }
            else
            {
                // Falls back to the raw SettingName when no localized battle-preparation text
                // exists.
                Main.Game.LanguageSetting.Texts_BattlePreparation.TryGetValue(BuildingCraftSetting.SettingName,
                    out var textSetting);
                m_TextField_BattlePreparationName.text = textSetting?.ShowName ?? BuildingCraftSetting.SettingName;
                var numerator = BuildingCraftSetting.Context
                    .GetValue(F_BattlePreparation.BattlePreparation_Numerator).AsNumber();
                var denominator = BuildingCraftSetting.Context
                    .GetValue(F_BattlePreparation.BattlePreparation_Denominator).AsNumber();
                // Example: numerator 3 and denominator 5 show "3", "5" or "3/5". A display type
                // not listed leaves the previous text in place.
                switch (BuildingCraftSetting.DisplayType)
                {
                    case BuildingCraftSetting.DisplayTypes.Numerator:
                        m_TextField_Fraction.text = $"{numerator}";
                        break;
                    case BuildingCraftSetting.DisplayTypes.Denominator:
                        m_TextField_Fraction.text = $"{denominator}";
                        break;
                    case BuildingCraftSetting.DisplayTypes.Fraction:
                        m_TextField_Fraction.text = $"{numerator}/{denominator}";
                        break;
                }
                    
                m_reward.UpdateUI(BuildingCraftSetting.RewardGraphicName);
                // Grayed when the entry's last condition check was met. Without an entry it stays
                // normal.
                grayed = BattlePreparationEntry?.ConditionMet_Last ?? false;
            }
        }

        /// <summary>
        /// Re-runs UpdateUI each time FairyGUI invokes this update hook, so counts, highlights and
        /// fractions follow game state without explicit refresh calls.
        /// </summary>
        protected override void OnUpdate()
        {
            base.OnUpdate();
            UpdateUI();
        }

	}
	#endregion // UI_CraftRecipe

    #region UI_EquipmentSlot
	public partial class UI_EquipmentSlot : GLabel
	{
		public const string URL = "ui://oky0ubd1kst6y";

        public GTextField m_label_lifetime;

        public static UI_EquipmentSlot CreateInstance()
        {
            return (UI_EquipmentSlot)UIPackage.CreateObject("UIPackage_Main", "EquipmentSlot");
        }

        public UI_EquipmentSlot()
        {
        }

        public override void ConstructFromXML(FairyGUI.Utils.XML xml)
        {
            base.ConstructFromXML(xml);

            // Child 3 must be a text field. Other children are left unbound.
            m_label_lifetime = (GTextField)GetChildAt(3);
        }
	}
	#endregion // UI_EquipmentSlot

    #region UI_Item_AttackInfo_Thumbnail
    public partial class UI_Item_AttackInfo_Thumbnail : GButton
	{
		public const string URL = "ui://oky0ubd1vccg9mi";

        public GProgressBar m_ProgressBar_AttackInfoNormal;

        public static UI_Item_AttackInfo_Thumbnail CreateInstance()
        {
            return (UI_Item_AttackInfo_Thumbnail)UIPackage.CreateObject("UIPackage_Main", "Item_AttackInfo_Thumbnail");
        }

        public UI_Item_AttackInfo_Thumbnail()
        {
        }

        public override void ConstructFromXML(FairyGUI.Utils.XML xml)
        {
            base.ConstructFromXML(xml);

            m_ProgressBar_AttackInfoNormal = (GProgressBar)GetChildAt(0);
            OnCreate();
        }
        
        private void OnCreate()
        {
        }

        /// <summary>
        /// Building reference and its damage. The getter is private, so outside code can only set
        /// it and then call Refresh.
        /// </summary>
        public (UPRef<Building>, decimal) BuildingRef_Damage_tuple { private get; set; }

        private decimal TotalDamage { get; set; }

        /// <summary>
        /// Percent is damage / (TotalDamage + TotalAcidDamage) * 100, clamped to 0 to 100. For
        /// example, 30 out of 120 gives 25. A zero total shows 0 and avoids a decimal
        /// DivideByZeroException.
        /// </summary>
        public void Refresh()
        {
            var damage = BuildingRef_Damage_tuple.Item2;
            TotalDamage = Main.Game.Data.BattleData.TotalDamage
                          + Main.Game.Data.BattleData.TotalAcidDamage;
            var percent = Mathf.Clamp((float)(Math.Abs(TotalDamage) > decimal.Zero
                ? damage / TotalDamage * 100
                : decimal.Zero), 0, 100);
            m_ProgressBar_AttackInfoNormal.value = percent;
        }

	}
	#endregion // UI_Item_AttackInfo_Thumbnail
}
