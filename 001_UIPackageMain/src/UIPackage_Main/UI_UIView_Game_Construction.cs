/*
 * Binds and drives the construction-phase screen. ConstructFromXML maps package children,
 * controllers and transitions by index, then OnCreate attaches the view full-screen to GRoot,
 * hides it and wires button, roll-over and global Stage input handlers. Each frame OnUpdate reads
 * Main.Game data and UIManager.Inst toggles to set button visibility, enabled state and labels.
 * Stage clicks, right clicks and the R key become signals to the main FSM agent, but only while
 * the view is visible. OnEnter starts the level-arrival animation, and the start-battle button
 * plays a loot coroutine before StartBattle ends building and starts the game.
 */
using FairyGUI;
using FairyGUI.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UIPackage_Main;
using UISystem;
using UnityEngine;
using Utility.PoolSystem;

namespace UIPackage_Main
{
	public partial class UI_UIView_Game_Construction : GComponent
	{
		/// <summary>
		/// These fields are filled by ConstructFromXML from the package layout and stay null until
		/// it runs.
		/// </summary>
		public Controller m_Controller_CraftTable;
		public Controller m_Controller_Construction;
		public UI_UIPanel_CraftTable m_UIPanel_CraftTable;
		public GButton m_Btn_CraftTable;
		public UI_UIPanel_Backpack m_UIPanel_Backpack;
		public UI_UIPanel_SystemPlugin m_UIPanel_SystemPlugin;
		public UI_UIPanel_DrawCard m_UIPanel_DrawCard;
		public UI_UIPanel_Building m_UIPanel_Building;
		public UI_UIPanel_SystemPluginReward m_UIPanel_SystemPluginReward;
		public UI_UIPanel_BossDebut m_UIPanel_BossDebut;
		public UI_UIPanel_LevelArrivalNotification m_UIPanel_LevelArrivalNotification;
		public GButton m_Btn_Remove;
		public GButton m_Btn_BuyGround;
		public GGroup m_Right;
		public UI_Button_SupplyCount m_Button_SupplyCount;
		public UI_Component_RightCorner m_Component_RightCorner;
		public UI_Button_DrawCard m_Btn_DrawCard;
		public UI_Label_UpgradeSupplyLevelCost m_Label_UpgradeSupplyLevelCost;
		public GGraph m_Imposter_Btn_UpgradeSupplyLevel;
		public UI_Button_UpgradeSupplyLevel m_Btn_UpgradeSupplyLevel;
		public UI_UIPanel_DropLevel m_UIPanel_DropLevel;
		public GButton m_Button_SupplyLevel;
		public UI_Button_StartBattle m_Btn_StartBattle;
		public UI_Component_GainChip m_Component_GainChip;
		public GGroup m_Bottom_3;
		public UI_Button_Backpack m_Button_Backpack;
		public GButton m_Button_SystemPlugin;
		public GGroup m_Bottom_1;
		public GButton m_Button_LeftArrow;
		public GButton m_Button_RightArrow;
		public UI_UIPanel_HandfulItems m_UIPanel_Items;
		public GGroup m_Bottom_2;
		public Transition m_Transition_CraftTableShow;
		public Transition m_Transition_CraftTableHide;
		public Transition m_Transition_Bottom1_2Hide;
		public Transition m_Transition_Bottom1_2Show;
		public Transition m_Transition_Bottom1Show;
		public Transition m_Transition_Bottom2Show;
		public Transition m_Transition_LevelArrivalNotification;
		public Transition m_Transition_Reset;
		public Transition m_Transition_Reset_Bottom1_2;
		public Transition m_Transition_Reset_Bottom1;
		public Transition m_Transition_Reset_Bottom2;
		public const string URL = "ui://oky0ubd1lv1t5";

		/// <summary>
		/// Created on first access through _Popup_SupplyInfo and then reused by both supply
		/// tooltips.
		/// </summary>
		private UI_UIPanel_SupplyInfo _popup_SupplyInfo;

		private UI_Item_Handful_Amplify _popup_Item_Handful_Amplify;

		public static UI_UIView_Game_Construction CreateInstance()
		{
			return (UI_UIView_Game_Construction)UIPackage.CreateObject("UIPackage_Main", "UIView_Game_Construction");
		}

		/// <summary>
		/// LootAnim clears this and OnEnter sets it again. OnUpdate ANDs it into the start-battle
		/// enabled state, so the per-frame refresh cannot re-enable the button while the loot
		/// animation plays.
		/// </summary>
		private bool toggleBtn_StartBattleInternal = true;

		public UI_UIView_Game_Construction()
		{
		}

		public override void ConstructFromXML(XML xml)
		{
			// Base construction must run first, so that the children, controllers and transitions
			// exist before they are fetched by index.
			base.ConstructFromXML(xml);

			// These indices follow the component's child order in the package. If that order
			// changes, these fields bind to other objects, and the casts throw
			// InvalidCastException when the types don't match.
			m_Controller_CraftTable = GetControllerAt(0);
			m_Controller_Construction = GetControllerAt(1);
			m_UIPanel_CraftTable = (UI_UIPanel_CraftTable)GetChildAt(0);
			m_Btn_CraftTable = (GButton)GetChildAt(1);
			m_UIPanel_Backpack = (UI_UIPanel_Backpack)GetChildAt(2);
			m_UIPanel_SystemPlugin = (UI_UIPanel_SystemPlugin)GetChildAt(3);
			m_UIPanel_DrawCard = (UI_UIPanel_DrawCard)GetChildAt(4);
			m_UIPanel_Building = (UI_UIPanel_Building)GetChildAt(5);
			m_UIPanel_SystemPluginReward = (UI_UIPanel_SystemPluginReward)GetChildAt(6);
			m_UIPanel_BossDebut = (UI_UIPanel_BossDebut)GetChildAt(7);
			m_UIPanel_LevelArrivalNotification = (UI_UIPanel_LevelArrivalNotification)GetChildAt(8);
			m_Btn_Remove = (GButton)GetChildAt(9);
			m_Btn_BuyGround = (GButton)GetChildAt(10);
			m_Right = (GGroup)GetChildAt(11);
			m_Button_SupplyCount = (UI_Button_SupplyCount)GetChildAt(12);
			m_Component_RightCorner = (UI_Component_RightCorner)GetChildAt(13);
			m_Btn_DrawCard = (UI_Button_DrawCard)GetChildAt(14);
			m_Label_UpgradeSupplyLevelCost = (UI_Label_UpgradeSupplyLevelCost)GetChildAt(15);
			m_Imposter_Btn_UpgradeSupplyLevel = (GGraph)GetChildAt(16);
			m_Btn_UpgradeSupplyLevel = (UI_Button_UpgradeSupplyLevel)GetChildAt(17);
			m_UIPanel_DropLevel = (UI_UIPanel_DropLevel)GetChildAt(18);
			m_Button_SupplyLevel = (GButton)GetChildAt(19);
			m_Btn_StartBattle = (UI_Button_StartBattle)GetChildAt(21);
			m_Component_GainChip = (UI_Component_GainChip)GetChildAt(22);
			m_Bottom_3 = (GGroup)GetChildAt(23);
			m_Button_Backpack = (UI_Button_Backpack)GetChildAt(25);
			m_Button_SystemPlugin = (GButton)GetChildAt(26);
			m_Bottom_1 = (GGroup)GetChildAt(27);
			m_Button_LeftArrow = (GButton)GetChildAt(31);
			m_Button_RightArrow = (GButton)GetChildAt(32);
			m_UIPanel_Items = (UI_UIPanel_HandfulItems)GetChildAt(33);
			m_Bottom_2 = (GGroup)GetChildAt(34);
			m_Transition_CraftTableShow = GetTransitionAt(0);
			m_Transition_CraftTableHide = GetTransitionAt(1);
			m_Transition_Bottom1_2Hide = GetTransitionAt(2);
			m_Transition_Bottom1_2Show = GetTransitionAt(3);
			m_Transition_Bottom1Show = GetTransitionAt(4);
			m_Transition_Bottom2Show = GetTransitionAt(5);
			m_Transition_LevelArrivalNotification = GetTransitionAt(6);
			m_Transition_Reset = GetTransitionAt(7);
			m_Transition_Reset_Bottom1_2 = GetTransitionAt(8);
			m_Transition_Reset_Bottom1 = GetTransitionAt(9);
			m_Transition_Reset_Bottom2 = GetTransitionAt(10);
			// Runs last, so the event wiring sees every field already assigned.
			OnCreate();
		}

		private void OnCreate()
		{
			// The view attaches itself to the root and follows its size, so it stays full-screen
			// on resize. It starts hidden until OnEnter sets visible.
			GRoot.inst.AddChild(this);
			this.MakeFullScreen();
			AddRelation(GRoot.inst, RelationType.Size);
			visible = false;
			fairyBatching = true;
			m_UIPanel_Building.visible = false;
			m_UIPanel_DrawCard.visible = false;
			m_UIPanel_SystemPluginReward.visible = false;

			// Register Events
			m_Btn_DrawCard.onClick.Add(OnClicked_Btn_DrawCards);
			m_Btn_UpgradeSupplyLevel.onClick.Add(OnClicked_Btn_UpgradeDrawCard);
			m_Btn_StartBattle.onClick.Add(OnClicked_Btn_StartBattle);
			m_Btn_Remove.onClick.Add(OnClicked_Btn_Remove);
			m_Btn_CraftTable.onClick.Add(OnClicked_Btn_CraftTable);
			m_Btn_BuyGround.onClick.Add(OnClicked_Btn_PurchaseGround);
			m_Button_Backpack.onClick.Add(OnClicked_Btn_Backpack);
			m_Button_SystemPlugin.onClick.Add(OnClicked_Btn_SystemPlugin);
			m_Button_SupplyCount.onClick.Add(OnClicked_Btn_SupplyCount);
			m_Button_LeftArrow.onClick.Add(OnClicked_LeftArrow);
			m_Button_RightArrow.onClick.Add(OnClicked_RightArrow);
			m_UIPanel_CraftTable.onClick.Add(OnClicked_UIPanel_CraftTable);
			m_UIPanel_Backpack.onClick.Add(OnClicked_UIPanel_Backpack);
			m_UIPanel_SystemPlugin.onClick.Add(OnClicked_UIPanel_SystemPlugin);
			m_UIPanel_SystemPluginReward.onClick.Add(OnClicked_UIPanel_PluginReward);
			m_UIPanel_Building.onClick.Add(OnClickUIPanelBuilding);
			m_Btn_DrawCard.onRollOver.Add(ShowSupplyWeight);
			m_Button_SupplyLevel.onRollOver.Add(ShowSupplyWeight);
			m_Btn_UpgradeSupplyLevel.onRollOver.Add(ShowDeltaSupplyWeight);
			m_Imposter_Btn_UpgradeSupplyLevel.onRollOver.Add(ShowDeltaSupplyWeight);
			m_Btn_CraftTable.onRollOver.Add(OnRollOver_Btn_CraftTable);
			m_Btn_StartBattle.onRollOver.Add(OnRollOver_Btn_StartBattle);
			m_UIPanel_DropLevel.onRollOver.Add(OnRollOver_Panel_DropLevel);
			// Supply roll-outs hide the tooltip that ShowSupplyWeight shows and cancel the delayed
			// event it queued.
			m_Btn_DrawCard.onRollOut.Add(_ =>
			{
				GRoot.inst.HideTooltips();
				UIManager.Inst.CancelAllDelayEvent();
			});
			m_Button_SupplyLevel.onRollOut.Add(_ =>
			{
				GRoot.inst.HideTooltips();
				UIManager.Inst.CancelAllDelayEvent();
			});
			// The upgrade roll-over path, ShowDeltaSupplyWeight, queues no delayed event unless it
			// falls back to ShowSupplyWeight, so here hiding the tooltip is all that is done.
			m_Btn_UpgradeSupplyLevel.onRollOut.Add(_ =>
				GRoot.inst.HideTooltips()
			);
			m_Imposter_Btn_UpgradeSupplyLevel.onRollOut.Add(_ =>
				GRoot.inst.HideTooltips()
			);
			m_Btn_CraftTable.onRollOut.Add(UIManager.Inst.CancelAllDelayEvent);
			m_Btn_StartBattle.onRollOut.Add(UIManager.Inst.CancelAllDelayEvent);
			// Clears the flag that OnRollOver_Panel_DropLevel sets.
			m_UIPanel_DropLevel.onRollOut.Add(_ =>
			{
				UIManager.Inst.CancelAllDelayEvent();
				UIManager.Inst.hasMouseRollOverDropLevel = false;
			});
			// Stage events fire no matter which view is shown, so each of these handlers checks
			// visible itself, and Dispose removes them.
			Stage.inst.onKeyDown.Add(OnKeyDown_Stage);
			Stage.inst.onClick.Add(OnClicked_Stage);
			Stage.inst.onRightClick.Add(OnRightClicked_Stage);
		}

		/// <summary>
		/// Shortcuts that read Main again on each access rather than caching the agent or game.
		/// </summary>
		private static FSM_Main.Agent FSMAgent => Main.FSMAgent;
		private static global::Game Game => Main.Game;

		public UI_UIPanel_HandfulItems UIItems => m_UIPanel_Items;

		/// <summary>
		/// Built lazily on the first tooltip. The as cast yields null if the created object is of
		/// another type.
		/// </summary>
		private UI_UIPanel_SupplyInfo _Popup_SupplyInfo => _popup_SupplyInfo
			?? (_popup_SupplyInfo = UIPackage.CreateObject(UIManager.PackageName_Main, "UIPanel_SupplyInfo") as UI_UIPanel_SupplyInfo);

		public UI_Item_Handful_Amplify _Popup_Item_Handful_Amplify => _popup_Item_Handful_Amplify
			?? (_popup_Item_Handful_Amplify = UIPackage.CreateObject(UIManager.PackageName_Main, "Item_Handful_Amplify") as UI_Item_Handful_Amplify);

		public void ResetRemoveMode()
		{
			m_Btn_Remove.selected = false;
		}

		/// <summary>
		/// Stage keeps references to these handlers, so they must be removed or the disposed view
		/// would still receive input.
		/// </summary>
		public override void Dispose()
		{
			base.Dispose();
			Stage.inst.onKeyDown.Remove(OnKeyDown_Stage);
			Stage.inst.onClick.Remove(OnClicked_Stage);
			Stage.inst.onRightClick.Remove(OnRightClicked_Stage);
		}

		/// <summary>
		/// The _Last field remembers the previous frame's visibility, so the icon path is rebuilt
		/// only when visibility flips and not on every frame.
		/// </summary>
		bool visibilityBtnBuyGround_Last = false, visibilityBtnBuyGround_Current;

		/// <summary>
		/// The icon URL is the prefix, the main package name and a setting name read from the game
		/// context.
		/// </summary>
		private static string icon_BtnBuyGround => UIManager.URL_Prefix +
			UIManager.PackageName_Main + "/" +
			Fields.DataFieldContextEX_Field.GetValue(Main.Game.Context,
			Fields.F_Game.Game_PurchaseTileGroupSettingName).AsString();

		protected override void OnUpdate()
		{
			base.OnUpdate();
			// Skips the whole refresh until a game with a level setting exists.
			if (Main.Game?.Data?.LevelSetting == null)
				return;

			bool allowNegativeMoney =
				Fields.DataFieldContextEX_Field.GetValue(Game.Context,
			Fields.F_Game.Game_AllowNegativeMoney).AsBool(false);

			// A panel shows only when it was opened here and the UIManager toggle also allows it.
			// A toggle can therefore hide an open panel without changing is_Backpack_Visible.
			m_UIPanel_Backpack.visible =
				is_Backpack_Visible && UIManager.Inst.toggleUIPanel_Backpack;

			m_UIPanel_SystemPlugin.visible =
				is_SystemPlugin_Visible && UIManager.Inst.toggleUIPanel_SystemPlugin;

			visibilityBtnBuyGround_Current =
				Main.Game.Data.LevelSetting.CanBuyGround &&
				UIManager.Inst.toggleBtn_BuyGround_Tutorial &&
				UIManager.Inst.toggleBtn_BuyGround_SystemPlugin;

			// Example: a change from false to true sets the icon once, and later frames that stay
			// true skip it. While visibility stays false from the start, the icon is never
			// assigned.
			if (visibilityBtnBuyGround_Current != visibilityBtnBuyGround_Last)
			{
				visibilityBtnBuyGround_Last = visibilityBtnBuyGround_Current;
				m_Btn_BuyGround.icon = icon_BtnBuyGround;
			}
			m_Btn_BuyGround.visible = visibilityBtnBuyGround_Current;

			// Fills the {count} variable in the button text with the current purchase cost on
			// every frame.
			m_Btn_BuyGround.GetTextField().SetVar("count", Game.PurchaseGround_GetCost().ToString()).FlushVars();

			// Notification state is 1 once the current supply flip is done, otherwise 0.
			UIManager.Inst.UIView_Game_Construction.m_Btn_DrawCard.m_Controller_Notification.selectedIndex
				= Main.Game.Construction.Supply_FlipDone ? 1 : 0;

			// Drawing needs the game's own check to pass and the context flag Game_CannotDrawCard
			// to be false.
			m_Btn_DrawCard.enabled = Game.CanDrawCard() &&
				(!Fields.DataFieldContextEX_Field.GetValue(Main.Game.Context,
				Fields.F_Game.Game_CannotDrawCard).AsBool(false));

			m_Button_SupplyLevel.text = Game.Data.SupplyLevel.ToString();

			// The title is left unchanged while the tear-off transition plays, so the per-frame
			// refresh does not overwrite the label during that animation.
			if (!m_Button_SupplyCount.m_Transition_TearOff.playing)
				m_Button_SupplyCount.title =
					Game.CanDrawCardUsingCurrency() ? Game.DrawCardCostUsingCurrency().ToString() : $"X{Game.Data.SupplyCount}";

			m_Label_UpgradeSupplyLevelCost.text = Game.Data.SupplyLevelSetting.UpgradeCost.ToString();

			// Colour 0 marks an unaffordable upgrade, for example cost 50 with 40 currency. Colour
			// 1 is used when the cost is at or below the currency.
			m_Label_UpgradeSupplyLevelCost.m_Controller_Color.selectedIndex = (Game.Data.SupplyLevelSetting.UpgradeCost > Game.Data.Currency) ? 0 : 1;

			// Hidden at max level. With allowNegativeMoney set, the button shows even when the
			// cost exceeds the currency. Otherwise it needs cost <= currency, and the UIManager
			// toggle must also be on.
			m_Btn_UpgradeSupplyLevel.visible = (!Game.Data.IsAtMaxSupplyLevel) &&
				(allowNegativeMoney || Game.Data.SupplyLevelSetting.UpgradeCost <= Game.Data.Currency) &&
				UIManager.Inst.toggleBtn_UpgradeSupplyLevel;

			// The start-battle button needs the construction check, the external toggle and the
			// internal LootAnim guard all to be true.
			m_Btn_StartBattle.enabled = Game.Construction.CanStartBattle()
				&& UIManager.Inst.toggleBtn_StartBattle && toggleBtn_StartBattleInternal;

			m_UIPanel_DropLevel.Update();

		}

		public void OnEnter()
		{
			visible = true;

			Fields.DataFieldContextEX_EventAction.InvokeEvent(Game.Context, Fields.Events_UI.UI_OnShowViewConstruction);
			// Re-arms start battle after a previous LootAnim disabled it, and restores the chip
			// image that the animation faded out.
			toggleBtn_StartBattleInternal = true;
			m_Component_GainChip.m_Image_Chip.alpha = 1;
			m_UIPanel_DropLevel.m_GlList_AnimTop.ClearSelection();
			UIManager.Inst.UIView_Game.m_UIPanel_MonsterInfo.Refresh();
			UIManager.Inst.UIView_Game.ChangeMonsterInfoExclamationState(1);
			// Starts the arrival animation, which also turns construction input off until it ends.
			SetLevelArrivalNotification();
		}

		public void OnExit()
		{
			Fields.DataFieldContextEX_EventAction.InvokeEvent(Game.Context, Fields.Events_UI.UI_OnHideViewConstruction);
		}

		private void StartBattle()
		{
			// Building is ended before the game-start attempt, and the click event fires after it.
			Main.Game.Construction.Build_End();
			Game.Construction.TryStartGame();
			UIManager.Inst.InvokeInstantEvent(Fields.Events_UI.UI_OnClick_Btn_StartBattle);
		}

		private void OnClicked_Btn_StartBattle()
		{
			// Construction input is turned off at once, so nothing can be placed while the loot
			// animation runs.
			Main.Game.Construction.InConstruction = false;

			// It is possible for BattleFieldChip to appear repeatedly, so this value should be passed on
			var lastLevelSetting = Main.Game.Data.LevelQueue.FirstOrDefault();
			// Example: the queue head has LootLevelReward 2, no card was drawn this level and
			// FastForwardCounter is 0. That gives 0 + 1 = 1 fast-forward loot, so toDraw is 3. If
			// a card was drawn, toDraw is 2.
			int prevReward = 0;
			if (lastLevelSetting != null)
				prevReward = lastLevelSetting.LootLevelReward;

			bool hasDrawnCard = StatisticsManager.HasDrawnCardInCurrentLevel;
			int fastForwardLootReward = hasDrawnCard ? 0 : (Main.Game.Data.FastForwardCounter + 1);
			int toDraw = prevReward + fastForwardLootReward;
			// The animation sweeps list slots from 9 down to the current loot level and calls
			// StartBattle when it finishes. It runs on UIManager's coroutine host.
			UIManager.Inst.StartCoroutine(LootAnim(toDraw, 9, Main.Game.Data.LootLevel, interval: 0.04f, onComplete: StartBattle));
		}

		private void OnClicked_Btn_PurchaseGround()
		{
			Main.Game.Construction.Build_End();
			Game.PurchaseGround_Try();
		}

		private void OnKeyDown_Stage(EventContext context)
		{
			if (visible)
			{
				// R pressed while the pointer is over UI does not rotate.
				if (!Stage.isTouchOnUI)
				{
					if (context.inputEvent.keyCode == KeyCode.R)
						FSMAgent.SendSignal(FSM_Main.State_Game_Construction.Signals.Rotate);
				}
			}
		}

		private void OnClicked_Stage(EventContext context)
		{
			// Clicks on the bare scene pass. Clicks on equipment slots, or on children of building
			// head-bar labels, also pass even though they are on UI. Other UI clicks are ignored.
			if (visible && (!Stage.isTouchOnUI || GRoot.inst.touchTarget?.parent is UI_EquipmentSlot || GRoot.inst.touchTarget?.parent?.parent is UI_Label_BuildingHeadBar))
				FSMAgent.SendSignal(FSM_Main.State_Game_Construction.Signals.ClickedOnScene);
		}

		private void OnRightClicked_Stage(EventContext context)
		{
			if (visible && !Stage.isTouchOnUI)
				if (context.inputEvent.button == 1)
					FSMAgent.SendSignal(FSM_Main.State_Game_Construction.Signals.Cancel);
		}

		private void OnClicked_Btn_Remove()
		{
			FSMAgent.SendSignal(FSM_Main.State_Game_Construction.Signals.ToggleRemove);
		}

		private void OnClicked_Btn_SupplyCount()
		{
			Main.Game.Construction.Build_End();
		}

		private void OnClicked_LeftArrow()
		{
			FairyGUIExt.ScrollLeft(m_UIPanel_Items.m_List);
		}

		private void OnClicked_RightArrow()
		{
			FairyGUIExt.ScrollRight(m_UIPanel_Items.m_List);
		}

		private void ShowSupplyWeight()
		{
			// The first pass sums the weights of tiers 1 to 6, so the second pass can turn each
			// weight into a share.
			float total = 0f;
			for (int i = 1; i <= 6; ++i)
			{
				float weight = Main.Game.Data.SupplyLevelSetting.GetWeight(i);
				total += weight;
			}

			for (int i = 1; i <= 6; ++i)
			{
				float weight = Main.Game.Data.SupplyLevelSetting.GetWeight(i),
					percent = Math.Abs(total) < 0.01f ? 0 : (weight / total) * 100f;

				// List child i-1 shows tier i, and children of another type are skipped. Both
				// delta fills are zeroed so marks left by ShowDeltaSupplyWeight don't remain.
				if (_Popup_SupplyInfo.m_list.GetChildAt(i - 1) is UI_ProgressBar_SupplyInfo progress_bar)
				{
					progress_bar.value = percent;
					// Uses the default float formatting, so an uneven share prints with its
					// decimals, for example 33.33333%.
					progress_bar.m_TextField_Value.text = $"{percent}%";
					progress_bar.m_Gimage_Increase.fillAmount = 0f;
					progress_bar.m_Gimage_Decrease.fillAmount = 0f;
				}
			}
			GRoot.inst.ShowTooltipsWin(_Popup_SupplyInfo);
			// Queues a delayed UI event that the roll-out handlers cancel when the pointer leaves
			// first.
			UIManager.Inst.InvokeDelayEvent(Fields.Events_UI.UI_OnRollOver_Btn_DrawCard);
		}

		private void ShowDeltaSupplyWeight()
		{
			// Looks up the setting one level higher, from the advanced table when the context flag
			// asks for it.
			var nextLevel = Main.Game.GameSetting.GetSupplyLevelSetting(Game.Data.SupplyLevel + 1,
				Fields.DataFieldContextEX_Field.GetValue(Game.Context, Fields.F_Game.Game_UseAdvanceSupplyTable).AsBool(false));
			// At the top level there is nothing to compare, so the plain weights are shown
			// instead.
			if (nextLevel is null) // no next level
			{
				ShowSupplyWeight(); return;
			}

			float current_total = 0f, next_total = 0f;
			var current_setting = Main.Game.Data.SupplyLevelSetting;
			var next_setting = nextLevel;
			for (int i = 1; i <= 6; ++i)
			{
				current_total += current_setting.GetWeight(i);
				next_total += next_setting.GetWeight(i);
			}

			for (int i = 1; i <= 6; ++i)
			{
				float current_weight = current_setting.GetWeight(i),
					current_percent = Math.Abs(current_total) < 0.01f ? 0 : (current_weight / current_total) * 100f;
				float next_weight = next_setting.GetWeight(i),
					next_percent = Math.Abs(next_total) < 0.01f ? 0 : (next_weight / next_total) * 100f;
				if (_Popup_SupplyInfo.m_list.GetChildAt(i - 1) is UI_ProgressBar_SupplyInfo progress_bar)
				{
					// The bar keeps the current share while the text shows the share at the next
					// level.
					progress_bar.value = current_percent;
					progress_bar.m_TextField_Value.text = $"{next_percent}%";
					progress_bar.m_Gimage_Increase.fillAmount = 0f;
					progress_bar.m_Gimage_Decrease.fillAmount = 0f;
					// Example: current 25 and next 40 give a diff of 15, so the increase fill is
					// 0.15. Current 40 and next 25 give a decrease fill of 0.15. A diff of 0
					// leaves both fills at 0.
					float diff = next_percent - current_percent;
					if (diff > 0)
						progress_bar.m_Gimage_Increase.fillAmount = Mathf.Abs(diff / 100f);
					else
						progress_bar.m_Gimage_Decrease.fillAmount = Mathf.Abs(diff / 100f);
				}
			}

			GRoot.inst.ShowTooltipsWin(_Popup_SupplyInfo);
		}

		private void OnRollOver_Btn_CraftTable()
		{
			UIManager.Inst.InvokeDelayEvent(Fields.Events_UI.UI_OnRollOver_Btn_CraftTable);
		}

		private void OnRollOver_Btn_StartBattle()
		{
			UIManager.Inst.InvokeDelayEvent(Fields.Events_UI.UI_OnRollOver_Btn_StartBattle);
		}

		private void OnRollOver_Panel_DropLevel()
		{
			UIManager.Inst.InvokeDelayEvent(Fields.Events_UI.UI_OnRollOver_PanelDropLevel);
			UIManager.Inst.hasMouseRollOverDropLevel = true;
		}

		private IEnumerator LootAnim(int toGainCount, int endIndex, int StartIndex, float interval, Action onComplete = null)
		{
			// The guard flag and the direct disable together stop OnUpdate from re-enabling the
			// button during the sweep.
			toggleBtn_StartBattleInternal = false;
			m_Btn_StartBattle.enabled = false;
			// The chip image is hidden during the sweep and shown again just before the callback.
			m_Component_GainChip.m_Image_Chip.alpha = 0;

			yield return new WaitForSeconds(interval);
			// Update Image Chip
			for (int i = endIndex; i >= StartIndex; --i)
			{
				m_UIPanel_DropLevel.m_GlList_AnimTop.ClearSelection();
				for (var j = 0; j < toGainCount; j++)
				{
					var currentIndex = i + j;
					// Slots outside 0 to 9 are skipped, so a wide range is clipped at the list
					// end.
					if (0 <= currentIndex && currentIndex <= 9)
						m_UIPanel_DropLevel.m_GlList_AnimTop.AddSelection(currentIndex, false);
				}

				yield return new WaitForSeconds(interval);
			}

			// Holds the last frame for five intervals, 0.2 seconds at the 0.04 interval used by
			// the start-battle click.
			yield return new WaitForSeconds(interval * 5f);

			m_UIPanel_DropLevel.m_GlList_AnimTop.ClearSelection();
			m_Component_GainChip.m_Image_Chip.alpha = 1;
			// Runs only after the selection is cleared and the chip is shown again.
			onComplete?.Invoke();
		}

		public void Update_UIPanel_HandfulItems()
		{
			m_UIPanel_Items.UpdateUI();
		}

		#region Construction

		/// <summary>
		/// Tracks the open state separately from panel visibility, because hiding plays a
		/// transition instead of removing the panel.
		/// </summary>
		public bool is_CraftTable_Visible { get; private set; } = false;

		private void OnClicked_Btn_CraftTable()
		{
			Main.Game.Construction.Build_End();
			// Toggles the craft table. The click event fires after either branch.
			if (is_CraftTable_Visible)
			{
				HideUI_CraftTable();
			}
			else
			{
				ShowUI_CraftTable();
			}
			UIManager.Inst.InvokeInstantEvent(Fields.Events_UI.UI_OnClick_Btn_CraftTable);
		}

		private void OnClicked_UIPanel_CraftTable()
		{
			// Re-adding an existing child moves it to the top of the draw order, so a clicked
			// panel comes to the front with its button above it.
			AddChild(m_UIPanel_CraftTable);
			AddChild(m_Btn_CraftTable); // To ensures the menu buttons are above all else
		}

		/// <summary>
		/// Only an open table is reset and hidden. A closed one is left as it is.
		/// </summary>
		public void ResetCraftTable()
		{
			if (is_CraftTable_Visible)
			{
				m_UIPanel_CraftTable.Reset();
				HideUI_CraftTable();
			}
		}

		public void UpdateUI_CraftTable()
		{
			m_UIPanel_CraftTable.UpdateUI();
		}

		public void ShowUI_CraftTable()
		{
			if (!is_CraftTable_Visible)
			{
				// Refreshed before it is raised and animated in, so the show transition plays with
				// current contents.
				m_UIPanel_CraftTable.UpdateUI();
				AddChild(m_UIPanel_CraftTable);
				AddChild(m_Btn_CraftTable); // To ensures the menu buttons are above all else
				is_CraftTable_Visible = true;
				m_Transition_CraftTableShow.Play();
				UIManager.Inst.PlaySound_ButtonDown();
			}
		}

		public void HideUI_CraftTable()
		{
			if (is_CraftTable_Visible)
			{
				is_CraftTable_Visible = false;
				// Only the hide transition plays. The panel stays a child, and ShowUI_CraftTable
				// raises it again later.
				m_Transition_CraftTableHide.Play();
				UIManager.Inst.PlaySound_ButtonUp();
			}
		}

		private UI_UIPanel_ChooseCraftIngredient _chooseCraftIngredient;

		public UI_UIPanel_ChooseCraftIngredient Panel_ChooseCraftIngredient
		{
			// Created on first access and then reused.
			get { return _chooseCraftIngredient ?? (_chooseCraftIngredient = UI_UIPanel_ChooseCraftIngredient.CreateInstance()); }
		}

		private UI_UIPanel_EligibleCraftSettings _panelEligibleCraftSettings;

		public UI_UIPanel_EligibleCraftSettings Panel_EligibleCraftSettings
			=> _panelEligibleCraftSettings ?? (_panelEligibleCraftSettings = UI_UIPanel_EligibleCraftSettings.CreateInstance());

		#endregion//Construction

		#region UI_UIPanel_Building

		public void ShowUI_Building(UPRef<BuildingSystem.Building> buildingRef)
		{
			// The building is set before the panel is raised and shown, and the upgrade sub-panel
			// is closed on each show.
			m_UIPanel_Building.SetBuilding(buildingRef);
			AddChild(m_UIPanel_Building);
			m_UIPanel_Building.visible = true;
			m_UIPanel_Building.Hide_UIPanel_Building_Upgrade();
		}

		public void HideUI_Building()
		{
			m_UIPanel_Building.visible = false;
		}

		private void OnClickUIPanelBuilding()
		{
			AddChild(m_UIPanel_Building);
		}

		#endregion//UI_UIPanel_Building

		#region SupplyCount

		private void OnClicked_Btn_DrawCards()
		{
			Main.Game.Construction.Build_End();
			// With the draw panel already open, a click before any card is flipped sends Cancel to
			// the FSM. After a flip, the click only plays the button-up sound.
			if (m_UIPanel_DrawCard.visible)
			{
				if (Game.Construction.Supply_FlippedCount == 0)
				{
					Main.FSMAgent.SendSignal(FSM_Main.State_Game_Construction.Signals.Cancel);
				}
				else
				{
					UIManager.Inst.PlaySound_ButtonUp();
				}
			}
			else
			{
				// With the panel closed, the click asks construction to try a draw.
				Game.Construction.Supply_TryDrawCard();
			}
			// The click event fires for every branch.
			UIManager.Inst.InvokeInstantEvent(Fields.Events_UI.UI_OnClick_Btn_DrawCard);
		}

		private void OnClicked_Btn_UpgradeDrawCard()
		{
			Main.Game.Construction.Build_End();
			Game.Construction.Supply_TryUpgradeLevel(false);
		}

		public void UpdateUI_DrawCard()
		{
			m_UIPanel_DrawCard.UpdateUI();
		}

		public void ShowUI_DrawCard()
		{
			AddChild(m_UIPanel_DrawCard);
			// The panel is raised first, so it shows above the other children.
			m_UIPanel_DrawCard.Show();
			m_Btn_DrawCard.m_t0.Play();
			UIManager.Inst.PlaySound_ButtonDown();
		}

		public void HideUI_DrawCard()
		{
			m_UIPanel_DrawCard.Hide();
			m_UIPanel_DrawCard.UpdateUI();
			m_Btn_DrawCard.m_t1.Play();
			UIManager.Inst.PlaySound_ButtonUp();
		}

		public void PlayGainChipAnim()
		{
			m_Component_GainChip.m_t0.Play();
		}

		public void PlayTearOffThenShowAnim()
		{
			// The show transition starts only in the tear-off completion callback, so the two
			// animations run back to back.
			m_Button_SupplyCount.m_Transition_TearOff.Play(() =>
			{
				m_Button_SupplyCount.m_Transition_Show.Play();
			});
		}

		public void UpdateUI_PluginReward()
		{
			m_UIPanel_SystemPluginReward.UpdateUI();
		}

		public void ShowUI_PluginReward()
		{
			AddChild(m_UIPanel_SystemPluginReward);

			// The minimum take amount comes from the game context.
			m_UIPanel_SystemPluginReward.Show(Fields.DataFieldContextEX_Field.GetValue(Main.Game.Context,
				Fields.F_Game.Game_SystemPluginMinTakeAmount).AsInt(),
				3);
		}

		private void OnClicked_UIPanel_PluginReward()
		{
			AddChild(m_UIPanel_SystemPluginReward);
		}

		public void HideUI_PluginReward()
		{
			m_UIPanel_SystemPluginReward.Hide();
		}

		#endregion//SupplyCount

		#region Backpack

		public bool is_Backpack_Visible { get; private set; } = false;

		private void OnClicked_Btn_Backpack()
		{
			Main.Game.Construction.Build_End();
			if (is_Backpack_Visible)
			{
				HideUI_Backpack();
			}
			else
			{
				ShowUI_Backpack();
			}
			HideGainNewEquipmentNotification();
		}

		private void OnClicked_UIPanel_Backpack()
		{
			AddChild(m_UIPanel_Backpack); // To ensures the menu buttons are above all else
			HideGainNewEquipmentNotification();
		}

		public void ShowUI_Backpack()
		{
			if (!is_Backpack_Visible)
			{
				AddChild(m_UIPanel_Backpack); // To ensures the menu buttons are above all else
				is_Backpack_Visible = true;
				m_UIPanel_Backpack.visible = true;
				UIManager.Inst.PlaySound_ButtonDown();

				Update_UIPanel_Backpack();
			}
		}

		public void HideUI_Backpack()
		{
			if (is_Backpack_Visible)
			{
				is_Backpack_Visible = false;
				m_UIPanel_Backpack.visible = false;
				UIManager.Inst.PlaySound_ButtonUp();
			}
		}

		public void Update_UIPanel_Backpack()
		{
			m_UIPanel_Backpack.UpdateUI();
		}

		public void ShowGainNewEquipmentNotification()
		{
			var cont_ExclamationState = m_Button_Backpack.m_Component_ExclamationMark.m_Controller_ExclamationState;
			// When the mark is not yet showing, selecting state 1 is enough. When it is already
			// showing, the show transition is restarted so a repeat gain is still signalled.
			if (cont_ExclamationState.selectedIndex != 1)
			{
				// No problem since no tween is needed
				cont_ExclamationState.selectedIndex = 1;
			}
			else
			{
				// Play show tween (and restart)
				if (m_Button_Backpack.m_Component_ExclamationMark.m_Transition_Show.playing)
				{
					// Stop (Rewind) manulally
					m_Button_Backpack.m_Component_ExclamationMark.m_Transition_Show.Stop();
				}
				// Play
				m_Button_Backpack.m_Component_ExclamationMark.m_Transition_Show.Play();
			}
		}

		private void HideGainNewEquipmentNotification()
		{
			// Reset the state of BtnBackpack
			m_Button_Backpack.m_Component_ExclamationMark.m_Controller_ExclamationState.selectedIndex = 0;
			var cont_ExclamationState = m_Button_Backpack.m_Component_ExclamationMark.m_Controller_ExclamationState;
			if (cont_ExclamationState.selectedIndex != 0)
			{
				cont_ExclamationState.selectedIndex = 0;
			}
		}

		#endregion//Backpack

		#region SystemPlugin

		public bool is_SystemPlugin_Visible { get; private set; } = false;

		private void OnClicked_Btn_SystemPlugin()
		{
			Main.Game.Construction.Build_End();
			if (is_SystemPlugin_Visible)
			{
				HideUI_SystemPlugin();
			}
			else
			{
				ShowUI_SystemPlugin();
			}
		}

		public void ShowUI_SystemPlugin()
		{
			if (!is_SystemPlugin_Visible)
			{
				AddChild(m_UIPanel_SystemPlugin); // To ensures the menu buttons are above all else
				is_SystemPlugin_Visible = true;
				m_UIPanel_SystemPlugin.visible = true;
				UIManager.Inst.PlaySound_ButtonDown();

				Update_UIPanel_SystemPlugin();
			}
		}

		public void HideUI_SystemPlugin()
		{
			if (is_SystemPlugin_Visible)
			{
				is_SystemPlugin_Visible = false;
				m_UIPanel_SystemPlugin.visible = false;
				UIManager.Inst.PlaySound_ButtonUp();
			}
		}

		private void OnClicked_UIPanel_SystemPlugin()
		{
			AddChild(m_UIPanel_SystemPlugin); // To ensures the menu buttons are above all else
		}

		public void Update_UIPanel_SystemPlugin()
		{
			m_UIPanel_SystemPlugin.UpdateUI();
		}
		#endregion//SystemPlugin

		#region LevelArrivalNotification
		/// <summary>
		/// The fly-level check comes first, so a fly level uses type 1 whatever its category. Boss
		/// maps to 2, elite to 3 and anything else to 0.
		/// </summary>
		private void SetLevelArrivalNotification()
		{
			if (Game.Data.LevelSetting.IsFlyLevel)
			{
				m_UIPanel_LevelArrivalNotification.m_Controller_Type.selectedIndex = 1;
				UIManager.Inst.PlaySound_FlyMonsterDebutClip();
			}
			else if (Game.Data.LevelSetting.Category == DataSystem.LevelSetting.Categorys.Boss)
			{
				m_UIPanel_LevelArrivalNotification.m_Controller_Type.selectedIndex = 2;
			}
			else if (Game.Data.LevelSetting.Category == DataSystem.LevelSetting.Categorys.Elite)
			{
				m_UIPanel_LevelArrivalNotification.m_Controller_Type.selectedIndex = 3;
			}
			else
			{
				m_UIPanel_LevelArrivalNotification.m_Controller_Type.selectedIndex = 0;
			}
			// Construction input stays off until the arrival transition completes and
			// ShowBossDebut runs.
			Main.Game.Construction.InConstruction = false;

			m_Transition_LevelArrivalNotification.Play(ShowBossDebut);
		}

		private void ShowBossDebut()
		{
			// Input is turned back on here. For boss and elite levels it is turned off again until
			// their intro finishes.
			Main.Game.Construction.InConstruction = true;
			if (Game.Data.LevelSetting.Category == DataSystem.LevelSetting.Categorys.Boss ||
				Game.Data.LevelSetting.Category == DataSystem.LevelSetting.Categorys.Elite)
			{
				AddChild(m_UIPanel_BossDebut);

				m_UIPanel_BossDebut.m_c1.selectedIndex = 0;

				// Restrict other input
				Main.Game.Construction.InConstruction = false;

				m_UIPanel_BossDebut.m_boss_show_n.m_t0.Play(() =>
				{
					// Selects the page and the child named after the level setting. Construction
					// input comes back only when that child's first transition completes.
					m_UIPanel_BossDebut.m_c1.SetSelectedPage(Game?.Data?.LevelSetting?.SettingName);

					m_UIPanel_BossDebut.GetChild(Game?.Data?.LevelSetting?.SettingName)?.asCom?
					.GetTransitionAt(0)?.Play(() => Main.Game.Construction.InConstruction = true);
				});
			}
		}
		#endregion//LevelArrivalNotification

		public void StopAllTransition()
		{
			if (m_Transition_CraftTableHide.playing)
			{
				// Stop(true, false) jumps each transition to its end state without running
				// completion callbacks. A stopped arrival notification therefore does not chain
				// into ShowBossDebut.
				m_Transition_CraftTableHide.Stop(true, false);
			}

			if (m_Transition_Bottom1Show.playing)
			{
				m_Transition_Bottom1Show.Stop(true, false);
			}

			if (m_Transition_Bottom1_2Hide.playing)
			{
				m_Transition_Bottom1_2Hide.Stop(true, false);
			}

			if (m_Transition_Bottom1_2Show.playing)
			{
				m_Transition_Bottom1_2Show.Stop(true, false);
			}

			if (m_Transition_Bottom2Show.playing)
			{
				m_Transition_Bottom2Show.Stop(true, false);
			}

			if (m_Transition_CraftTableShow.playing)
			{
				m_Transition_CraftTableShow.Stop(true, false);
			}

			if (m_Transition_LevelArrivalNotification.playing)
			{
				m_Transition_LevelArrivalNotification.Stop(true, false);
			}

			if (m_Transition_Reset.playing)
			{
				m_Transition_Reset.Stop(true, false);
			}

			if (m_Transition_Reset_Bottom1.playing)
			{
				m_Transition_Reset_Bottom1.Stop(true, false);
			}

			if (m_Transition_Reset_Bottom1_2.playing)
			{
				m_Transition_Reset_Bottom1_2.Stop(true, false);
			}

			if (m_Transition_Reset_Bottom2.playing)
			{
				m_Transition_Reset_Bottom2.Stop(true, false);
			}

			// The right-corner component's transitions are stopped as well.
			m_Component_RightCorner.StopAllTransition();
		}
	}
}
