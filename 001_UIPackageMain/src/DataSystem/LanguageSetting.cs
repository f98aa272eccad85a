/*
 * Turns one language asset into lookup tables of localized text. LanguageSettingObject holds the
 * authored lists of text, keyword and dialog entries, one list per game area. LanguageSetting.Init
 * converts each list into runtime settings and indexes them by key in a read-only dictionary.
 * Callers then read text through those dictionaries or through GetShowNameFromTexts_UI. Only
 * members marked with JsonProperty take part in Newtonsoft serialization of the language object,
 * and every dictionary property holds null until Init has assigned it.
 */
using System.Linq;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using UnityEngine;
using Utility;
using Utility.DataSystem;
using Utility.DataStructure;
using Newtonsoft.Json;

namespace DataSystem
{
    /// ############################################################
    /// ############################################################
    [JsonObject(memberSerialization: MemberSerialization.OptIn)]
    public class LanguageSettingObject
        :
        SettingScriptableObject<LanguageSetting>
    {
        /// <summary>
        /// Display name of this language asset, read back through LanguageSetting.ShowName.
        /// </summary>
        [JsonProperty]
        public string showName;
        /// <summary>
        /// Has no JsonProperty, so the opt-in member serialization above leaves it out of JSON;
        /// only Unity's own asset serialization keeps it.
        /// </summary>
        public TextAsset gui_Text;

        /// <summary>
        /// Each of these lists becomes its own keyed dictionary in LanguageSetting.Init, so keys
        /// must be unique and non-null within one list, while the same key may appear in two
        /// different lists.
        /// </summary>
        [JsonProperty] public List<TextSettingObject> textSettings_building = new List<TextSettingObject>();
        [JsonProperty] public List<TextSettingObject> textSettings_monster = new List<TextSettingObject>();
        [JsonProperty] public List<TextSettingObject> textSettings_equipment = new List<TextSettingObject>();
        [JsonProperty] public List<TextSettingObject> textSettings_tilegroup = new List<TextSettingObject>();
        [JsonProperty] public List<TextSettingObject> textSettings_systemPlugin = new List<TextSettingObject>();
        [JsonProperty] public List<TextSettingObject> textSettings_UI = new List<TextSettingObject>();
        [JsonProperty] public List<TextSettingObject> textSettings_gameMode = new List<TextSettingObject>();
        [JsonProperty] public List<TextSettingObject> textSettings_battlePreparation = new List<TextSettingObject>();
        /// <summary>
        /// Keyword entries, indexed by KeyWordSetting.Key into LanguageSetting.Keywords.
        /// </summary>
        [JsonProperty] public List<KeyWordSettingObject> keywords = new List<KeyWordSettingObject>();
        /// <summary>
        /// Dialog entries, indexed by DialogSetting.Key into LanguageSetting.Dialogs.
        /// </summary>
        [JsonProperty] public List<DialogSettingObject> dialogSettings = new List<DialogSettingObject>();
    }

    /// ############################################################
    /// <summary>
    /// 语言设置；
    /// 通常用它作为文本的唯一来源；
    /// </summary>
    /// ############################################################
    public class LanguageSetting
        :
        Setting<LanguageSettingObject>
    {
        /// ############################################################
        protected override void Init()
        {            
            // The same pipeline repeats for every list: convert the authored objects with
            // TakeSettings, then key the results by Key. ToDictionary throws ArgumentException on
            // a duplicate key and ArgumentNullException on a null key, so one bad entry makes Init
            // fail for the whole language.
            this.Texts_Building =
                this.SettingObject.
                textSettings_building.
                TakeSettings().
                ToDictionary(s => s.Key).
                ToReadOnly();

            this.Texts_Monster =
                this.SettingObject.
                textSettings_monster.
                TakeSettings().
                ToDictionary(s => s.Key).
                ToReadOnly();

            this.Texts_Equipment =
                this.SettingObject.
                textSettings_equipment.
                TakeSettings().
                ToDictionary(s => s.Key).
                ToReadOnly();

            this.Texts_TileGroup =
                this.SettingObject.
                textSettings_tilegroup.
                TakeSettings().
                ToDictionary(s => s.Key).
                ToReadOnly();

            this.Texts_SystemPlugin =
                this.SettingObject.
                textSettings_systemPlugin.
                TakeSettings().
                ToDictionary(s => s.Key).
                ToReadOnly();

            this.Texts_UI =
                this.SettingObject.
                textSettings_UI.
                TakeSettings().
                ToDictionary(s => s.Key).
                ToReadOnly();

            this.Texts_GameMode =
                this.SettingObject.
                textSettings_gameMode.
                TakeSettings().
                ToDictionary(s => s.Key).
                ToReadOnly();

            this.Texts_BattlePreparation =
                this.SettingObject.
                textSettings_battlePreparation.
                TakeSettings().
                ToDictionary(s => s.Key).
                ToReadOnly();





            // Keywords use the same key-then-wrap steps, keyed by KeyWordSetting.Key.
            this.Keywords =
                this.SettingObject.
                keywords.
                TakeSettings().
                ToDictionary(s => s.Key).
                ToReadOnly();
            // Dialogs likewise, keyed by DialogSetting.Key; duplicate dialog keys fail Init the
            // same way.
            this.Dialogs =
                this.SettingObject.
                dialogSettings.
                TakeSettings().
                ToDictionary(s => s.Key).
                ToReadOnly();
        }

        /// ############################################################
        public string ShowName => SettingObject.showName;
        public TextAsset GUI_Text => SettingObject.gui_Text;

        /// <summary>
        /// Assigned only by Init; the private setter keeps callers from replacing a table after it
        /// is built.
        /// </summary>
        public ReadOnlyDictionary<string, TextSetting> Texts_Building { get; private set; }
        public ReadOnlyDictionary<string, TextSetting> Texts_Monster { get; private set; }
        public ReadOnlyDictionary<string, TextSetting> Texts_Equipment { get; private set; }
        public ReadOnlyDictionary<string, TextSetting> Texts_TileGroup { get; private set; }
        public ReadOnlyDictionary<string, TextSetting> Texts_SystemPlugin { get; private set; }
        public ReadOnlyDictionary<string, TextSetting> Texts_UI { get; private set; }
        public ReadOnlyDictionary<string, TextSetting> Texts_GameMode { get; private set; }
        public ReadOnlyDictionary<string, TextSetting> Texts_BattlePreparation { get; private set; }



        public ReadOnlyDictionary<string, KeyWordSetting> Keywords { get; private set; }
        public ReadOnlyDictionary<string, DialogSetting> Dialogs { get; private set; }

        /// ############################################################
        /// <summary>
        /// 从Texts_UI中获取ShowName；
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public string GetShowNameFromTexts_UI(string key)
        {
            // The lookup is exact and case-sensitive, because ToDictionary was given no comparer
            // and so uses the default string equality.
            if (this.Texts_UI.TryGetValue(key, out TextSetting setting) && setting != null)
            {
                return setting.ShowName;
            }
            else
            {
                // A missing key falls back to the key itself. For example, an absent "Btn_Start"
                // is shown as "Btn_Start", so untranslated UI still shows some text.
                return key;
            }
        }
    }

    /// ############################################################
    /// <summary>
    /// 文本配置；
    /// ############################################################
    /// </summary>
    /// ############################################################
    [System.Serializable]
    public class TextSettingObject
        :
        SettingObject<TextSetting>
    {
        //唯一标记；
        public string key;
        /// <summary>
        /// This class has no JsonObject attribute, so when Newtonsoft writes the opted-in lists it
        /// serializes these public fields by default. [System.Serializable] lets Unity store them
        /// as list elements of the language asset.
        /// </summary>
        public string showName;
        public string description;
        public string description_effect;
        public string description_effect2;
    }
    /// <summary>
    /// 文本配置；
    /// </summary>
    /// ############################################################
    public class TextSetting
        :
        Setting<TextSettingObject>
    {
        //唯一标记；
        public string Key => SettingObject.key;
        public string ShowName => SettingObject.showName;
        public string Description => SettingObject.description;
        public string Description_Effect => SettingObject.description_effect;
        public string Description_Effect2 => SettingObject.description_effect2;
    }


    /// ############################################################
    /// <summary>
    /// 关键词设置；
    /// 它们会在关键词窗口显示；
    /// </summary>
    [System.Serializable]
    public class KeyWordSettingObject
        :
        SettingObject<KeyWordSetting>
    {
        /// <summary>
        /// 查询此关键词的唯一键；
        /// </summary>
        public string key;
        /// <summary>
        /// 关键词标题；
        /// </summary>
        public string showName;
        /// <summary>
        /// 关键词的文本说明；
        /// </summary>
        public string text;

    }
    /// <summary>
    /// 关键词设置；
    /// 它们会在关键词窗口显示；
    /// </summary>
    public class KeyWordSetting
        :
        Setting<KeyWordSettingObject>
    {
        /// <summary>
        /// 查询此关键词的唯一键；
        /// </summary>
        public string Key => SettingObject.key;
        /// <summary>
        /// 关键词标题；
        /// </summary>
        public string ShowName => SettingObject.showName;
        /// <summary>
        /// 关键词的文本说明；
        /// </summary>
        public string Text => SettingObject.text;

    }

    /// ############################################################
    /// <summary>
    /// 剧情对话文本配置；
    /// </summary>
    [System.Serializable]
    public class DialogSettingObject
        :
        SettingObject<DialogSetting>
    {
        /// <summary>
        /// The key that LanguageSetting.Dialogs is indexed by; it must be unique within
        /// dialogSettings.
        /// </summary>
        public string key;
        public string text;

    }
    /// <summary>
    /// 剧情对话文本配置；
    /// </summary>
    public class DialogSetting
        :
        Setting<DialogSettingObject>
    {
        public string Key => SettingObject.key;
        public string Text => SettingObject.text;

    }
}
