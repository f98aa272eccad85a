using System;
using System.IO;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The save files and the main state machine. They use the engine's save folder and the game's
    // statics, so they share the "Engine" collection.
    [Collection("Engine")]
    public class FlowTests : IDisposable
    {
        private readonly string _saveFolder = Path.Combine(Path.GetTempPath(), "flowtests-" + Guid.NewGuid().ToString("N"));

        public FlowTests()
        {
            EngineHost.Reset();
            EngineHost.PersistentDataPath = _saveFolder;
        }

        public void Dispose()
        {
            EngineHost.Reset();
            if (Directory.Exists(_saveFolder))
                Directory.Delete(_saveFolder, true);
        }

        [Fact]
        public void OptionsAndProfile_SavedThenLoaded_ComeBackAsSaved()
        {
            SaveCenter.LoadMetaData();
            SaveCenter.LoadData();
            SaveCenter.MetaData.volume_bgm = 0.25f;
            SaveCenter.MetaData.LanguageKey = "English";
            SaveCenter.MetaData.action_KeyConfig_Dict["UI_Rotate"] = new KeyConfig { _KeyCode = KeyCode.R, _Ctrl = true, _PressMode = 1 };
            SaveCenter.Data.PlayerData.progressPointCurrent = 7;
            SaveCenter.Data.PlayerData.Achievements_unlocked.Add("FirstWin");
            SaveCenter.SaveMetaData();
            SaveCenter.SaveData();

            SaveCenter.LoadMetaData();
            SaveCenter.LoadData();

            Assert.Equal(0.25f, SaveCenter.MetaData.volume_bgm);
            Assert.Equal("English", SaveCenter.MetaData.LanguageKey);
            var key = SaveCenter.MetaData.action_KeyConfig_Dict["UI_Rotate"];
            Assert.Equal((KeyCode.R, true, 1), (key._KeyCode, key._Ctrl, key._PressMode));
            Assert.Equal(7, SaveCenter.Data.PlayerData.progressPointCurrent);
            Assert.Contains("FirstWin", SaveCenter.Data.PlayerData.Achievements_unlocked);
        }

        [Fact]
        public void NoSaveFiles_GiveDefaults_AndNoRunToContinue()
        {
            SaveCenter.LoadMetaData();
            SaveCenter.LoadData();

            Assert.Equal("Chinese", SaveCenter.MetaData.LanguageKey);
            Assert.Empty(SaveCenter.MetaData.action_KeyConfig_Dict);
            Assert.NotNull(SaveCenter.Data.PlayerData);
            Assert.False(SaveCenter.SaveGameExist());
            Assert.False(SaveCenter.LoadGame());
        }
    }
}
