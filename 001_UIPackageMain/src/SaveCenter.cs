using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Utility.DataSystem;

/// <summary>
/// The save files, plain JSON under Application.persistentDataPath: the options (MetaData), the
/// player profile (Data) and the run in progress (GameData). Settings are written by SettingName
/// and found again through SettingCenter; Unity structs are written by value.
/// </summary>
public static class SaveCenter
{
    public const string FileName_MetaData = "MetaData.json";
    public const string FileName_Data = "Data.json";
    public const string FileName_GameData = "GameData.json";

    /// <summary>User options and key bindings (the type of MetaData).</summary>
    public class Options
    {
        public float volume_sfx = 1f;
        public float volume_bgm = 1f;
        public bool fullScreen = true;
        /// <summary>"1920x1080"; empty gives the last listed resolution.</summary>
        public string resolution = "";
        /// <summary>A LanguageSetting name.</summary>
        public string LanguageKey = "Chinese";
        public bool boundaryMovement = true;
        /// <summary>Action name to key; empty until StatisticsManager fills the defaults. ShortcutManager changes it in place.</summary>
        public Dictionary<string, KeyConfig> action_KeyConfig_Dict = new Dictionary<string, KeyConfig>();
    }

    /// <summary>The player profile (the type of Data).</summary>
    public class Profile
    {
        public Statistics.Statistics_Player PlayerData = new Statistics.Statistics_Player();
    }

    public static Options MetaData { get; private set; } = new Options();
    public static Profile Data { get; private set; }
    /// <summary>The run; a fresh one until a save is loaded (GameData sets this while it is read).</summary>
    public static GameData GameData { get; set; } = new GameData();

    private static readonly JsonSerializerSettings jsonSettings = new JsonSerializerSettings
    {
        Formatting = Formatting.Indented,
        Converters = { new SettingConverter(), new UnityStructConverter() },
    };

    private static string GetPath(string fileName) => Path.Combine(Application.persistentDataPath, fileName);

    private static T Load<T>(string fileName) where T : new()
    {
        var path = GetPath(fileName);
        return File.Exists(path) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(path), jsonSettings) : new T();
    }

    private static void Save(string fileName, object obj)
    {
        Directory.CreateDirectory(Application.persistentDataPath);
        File.WriteAllText(GetPath(fileName), JsonConvert.SerializeObject(obj, jsonSettings));
    }

    public static void LoadMetaData() => MetaData = Load<Options>(FileName_MetaData);
    public static void LoadData() => Data = Load<Profile>(FileName_Data);
    public static void SaveMetaData() => Save(FileName_MetaData, MetaData);
    public static void SaveData() => Save(FileName_Data, Data);

    public static bool SaveGameExist() => File.Exists(GetPath(FileName_GameData));
    public static void SaveGame() => Save(FileName_GameData, GameData);

    /// <summary>
    /// Reads the saved run into a new GameData, which becomes GameData and rebuilds the terrain
    /// (its OnDeserialized marks the game loaded). False when there is no save.
    /// </summary>
    public static bool LoadGame()
    {
        if (!SaveGameExist())
            return false;
        GameData = JsonConvert.DeserializeObject<GameData>(File.ReadAllText(GetPath(FileName_GameData)), jsonSettings);
        return true;
    }

    public static void Delete_SaveGame()
    {
        if (SaveGameExist())
            File.Delete(GetPath(FileName_GameData));
    }

    /// <summary>A setting is saved as its SettingName.</summary>
    private class SettingConverter : JsonConverter
    {
        private static readonly MethodInfo getSetting = typeof(SettingCenter).GetMethods()
            .First(m => m.Name == nameof(SettingCenter.GetSetting) && m.GetParameters().Length == 1);

        public override bool CanConvert(Type objectType) => typeof(Setting).IsAssignableFrom(objectType);

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            => writer.WriteValue(((Setting)value).SettingName);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return null;
            return getSetting.MakeGenericMethod(objectType).Invoke(null, new object[] { (string)reader.Value });
        }
    }

    /// <summary>Unity structs (Vector2Int, Vector3, Quaternion, Color…) by their fields and settable properties only.</summary>
    private class UnityStructConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            var type = Nullable.GetUnderlyingType(objectType) ?? objectType;
            return type.IsValueType && !type.IsPrimitive && !type.IsEnum && type.Namespace == nameof(UnityEngine);
        }

        private static IEnumerable<MemberInfo> Members(Type type) =>
            type.GetFields(BindingFlags.Public | BindingFlags.Instance).Cast<MemberInfo>()
                .Concat(type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0));

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteStartObject();
            foreach (var member in Members(value.GetType()))
            {
                writer.WritePropertyName(member.Name);
                serializer.Serialize(writer, member is FieldInfo f ? f.GetValue(value) : ((PropertyInfo)member).GetValue(value));
            }
            writer.WriteEndObject();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return null;
            var type = Nullable.GetUnderlyingType(objectType) ?? objectType;
            var obj = JObject.Load(reader);
            // Boxed, so the members are set on the one copy that is returned.
            var value = Activator.CreateInstance(type);
            foreach (var member in Members(type))
            {
                if (!(obj[member.Name] is JToken token))
                    continue;
                if (member is FieldInfo f)
                    f.SetValue(value, token.ToObject(f.FieldType, serializer));
                else
                    ((PropertyInfo)member).SetValue(value, token.ToObject(((PropertyInfo)member).PropertyType, serializer));
            }
            return value;
        }
    }
}
