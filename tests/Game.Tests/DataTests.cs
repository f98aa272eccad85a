/*
 * Loads every asset under the Resources root and checks that loading logs nothing and that every
 * setting object reports itself valid. It then checks that every effector and event action
 * reachable through their public fields is valid too. Rules walks each setting object by
 * reflection and yields every rule with a path string, so a failure names exactly where the
 * invalid rule sits. The rest builds the game setting and checks its difficulty, mode, building
 * and supply tables against the counts and keys the game indexes. It also looks up by name the
 * settings, UI package items and panel children the code refers to.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DataSystem;
using FairyGUI;
using UISystem;
using UnityEngine;
using Utility.DataSystem;
using Xunit;

namespace Game.Tests
{
    // The shipped data (001_UIPackageMain/Resources) against the game code: every asset loads with no loader
    // warning, no rule is dropped as invalid, and what the code looks up by name or index is there.
    [Collection("Engine")]
    public class DataTests : GameTest
    {
        /// <summary>Every effector and event action held anywhere in the object's serialized fields.</summary>
        private static IEnumerable<(string where, bool valid)> Rules(object obj, string where)
        {
            // An effector or event action is a leaf: it is reported with its path plus its field
            // or event name, and nothing inside it is searched.
            if (obj is EffectorSettingObject effector)
                return new[] { (where + " " + effector.fieldName, effector.IsValid) };
            if (obj is EventActionSettingObject action)
                return new[] { (where + " " + action.eventName, action.IsValid) };
            // Lists and arrays recurse element by element with the index appended, so the first
            // element of a list found at path P is reported under P + "[0]".
            if (obj is IList list)
                return list.Cast<object>().SelectMany((item, i) => Rules(item, where + "[" + i + "]"));
            // The walk stops at null, value types and strings, and at Unity objects that are not
            // setting objects. Setting objects pass this check so the top-level call on each asset
            // can descend into its fields.
            if (obj == null || obj is UnityEngine.Object && !(obj is SettingScriptableObject) || !obj.GetType().IsClass || obj is string)
                return Enumerable.Empty<(string, bool)>();
            // Only public instance fields are walked, and a field holding a Unity object is not
            // followed into that other asset. Setting assets are walked as roots of their own from
            // the test.
            return obj.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public)
                .Where(f => !(f.GetValue(obj) is UnityEngine.Object))
                .SelectMany(f => Rules(f.GetValue(obj), where + "." + f.Name));
        }

        [Fact]
        public void ShippedData_LoadsCleanly_AndHoldsWhatTheGameLooksUp()
        {
            // The empty path loads everything in every Resources folder, so any warning a loader
            // raises lands in Logs before the next line checks it.
            var assets = Resources.LoadAll<UnityEngine.Object>("");
            Assert.Empty(Logs);
            var settingObjects = assets.OfType<SettingScriptableObject>().ToList();
            // The object's name is the failure message, so the invalid asset is named.
            Assert.All(settingObjects, o => Assert.True(o.IsValid, o.name));
            // Paths of invalid rules only: an empty sequence passes, otherwise the assertion
            // prints every failing path.
            Assert.Empty(settingObjects.SelectMany(o => Rules(o, o.name)).Where(r => !r.valid).Select(r => r.where));
            Assert.Single(Resources.LoadAll<InternalResources>(""));

            // Main._gameSettingObject: its setting builds every difficulty (a Platform tile group each).
            var game = Resources.Load<GameSettingObject>(Player.Program.GameSettingPath).GetSetting();
            // The level range is inclusive at both ends: x = 0 and y = 2 need 3 per-difficulty
            // settings.
            Assert.Equal(game.TotalDifficultyLevelRange.y - game.TotalDifficultyLevelRange.x + 1, game.PerDifficultySettings.Count);
            // The ultimate challenge must lie above the lowest level and at most at the highest.
            Assert.InRange(game.DifficultyLevel_UltimateChallenge, game.TotalDifficultyLevelRange.x + 1, game.TotalDifficultyLevelRange.y);
            Assert.True(game.MaxSupplyLevel >= 1 && game.TimeScales.Count > 0);
            Assert.All(game.GameModeSettings, mode =>
            {
                Assert.NotEmpty(mode.LevelSettings);
                Assert.True(mode.MaxLootLevel >= 1, mode.SettingName);
            });
            Assert.All(new[] { BuildingSetting.BuildingTypes.Core, BuildingSetting.BuildingTypes.Turret },
                type => Assert.True(game.BuildingSettings_ByType.ContainsKey(type), type.ToString()));
            // At least one spawner setting that is not a gold spawner.
            Assert.Contains(game.BuildingSettings_ByType[BuildingSetting.BuildingTypes.Spawner], s => !s.IsGoldSpawner);
            // Supply draws weigh every turret by its level; the supply info popup reads levels 1 to 6.
            var turrets = game.BuildingSettings_ByType[BuildingSetting.BuildingTypes.Turret];
            Assert.All(turrets, t => Assert.True(t.IsTurret, t.SettingName));
            // GetWeight is called with each turret's level and with 6, for every normal and
            // advanced supply table. The check passes as long as no call throws; the weights
            // themselves are not compared.
            Assert.All(game.SupplyLevelSettings.Concat(game.SupplyLevelSettings_Advance), supply =>
                Assert.All(turrets.Select(t => t.SupplyLevel).Append(6), level => supply.GetWeight(level)));

            // Names the code holds.
            var ui = UIManager.Inst;
            Assert.NotNull(SettingCenter.GetSetting<EquipmentSetting>(ui.itemCopyKeySettingName));
            Assert.All(new[] { ui.status_DEF, ui.status_C_hero, ui.status_C_hero1, ui.status_C_hero2, ui.status_B_sphere },
                name => Assert.NotNull(SettingCenter.GetSetting<StatusSetting>(name)));
            Assert.All(new[] { "Ground_1x1", "Ground_3x3" }, name => Assert.NotNull(SettingCenter.GetSetting<TileGroupSetting>(name)));
            Assert.All(SettingCenter.GetSettings<LanguageSetting>(), l => Assert.NotNull(l.GUI_Text));
            // The language key of a freshly made Options, the default, must name an existing
            // language setting.
            Assert.NotNull(SettingCenter.GetSetting<LanguageSetting>(new SaveCenter.Options().LanguageKey));
            // Monster.Spawn shows Character's Monster_<name>; the debut panel pages by boss and elite level name.
            var character = UIPackage.GetByName(UIManager.PackageName_Character);
            // Each monster setting needs a package item named "Monster_" plus the setting name.
            Assert.All(SettingCenter.GetSettings<MonsterSetting>(), m => Assert.NotNull(character.GetItemByName("Monster_" + m.SettingName)));
            var debut = UIPackage.CreateObject("UIPackage_Main", "UIPanel_BossDebut").asCom;
            // Every boss or elite level needs a child of the same name in the debut panel.
            Assert.All(SettingCenter.GetSettings<LevelSetting>(l => l.Category == LevelSetting.Categorys.Boss || l.Category == LevelSetting.Categorys.Elite),
                l => Assert.NotNull(debut.GetChild(l.SettingName)));
        }
    }
}
