/*
 * Boots the game as a singleton component. Awake sets engine options, loads saved metadata and
 * player data, and initialises statistics, UI settings and Steam. Start then enters the main state
 * machine and raises Game_OnOpen. Each frame updates the state machine, the world clock and Steam.
 * Quit saves everything before closing.
 */
using System;
using Fields;
using Newtonsoft.Json;
using UISystem;
using UnityEngine;
using Utility.FSM;
using DataSystem;
using static UISystem.UIView_Game_Construction;
using TerrainSystem;
using Utility.Math;
using Utility.DataSystem;

public class Main : SingletonBehaviour<Main>
{
    [SerializeField] GameCamera _gameCamera;
    [SerializeField] GameSettingObject _gameSettingObject;
    public static GameCamera GameCamera => Inst._gameCamera;
    public static GameSetting GameSetting => Inst?._gameSettingObject?.GetSetting(false);
    public static FSM_Main.Agent FSMAgent { get; private set; }
    public static Game Game { get; set; } = new Game();

    static TerrainObject _terrainObject;
    AudioSource _audioSource;
    public static TerrainObject Terrain
    {
        get
        {
            // Created on first access as a new GameObject named Terrain, then cached in a static
            // field for later calls.
            return _terrainObject ?? (_terrainObject = new GameObject("Terrain").AddComponent<TerrainSystem.TerrainObject>());
        }
    }
    public static AudioSource AudioSource => Inst._audioSource;
    [SerializeField] private AgentLogFlag agentLogFlag;
    public bool enableGameLog;
    public bool enableGameSnapshot;

    GameLogBuilder gameLogBuilder = new GameLogBuilder();
    public static GameLogBuilder GameLog => Inst.gameLogBuilder;
    public bool enableSteam = true;
    public bool enableSteamCloudSave = true;
    public bool encryptSaveData = true;

    public static DateTime CurrentDataTime => DateTime.UtcNow;
    void Awake()
    {
        Application.logMessageReceived += LogCallBack;
        Application.targetFrameRate = 60;
        Cursor.lockState = CursorLockMode.Confined;

        // Must be assigned before the volume line below, which reads it through the static
        // AudioSource property.
        _audioSource = GetComponent<AudioSource>();

        // Metadata has to be loaded here, before the bgm volume is read from it further down.
        SaveCenter.LoadMetaData();
        SaveCenter.LoadData();
        StatisticsManager.Init();

        UIManager.Inst.InitGameSetting();
        AudioSource.volume = SaveCenter.MetaData.volume_bgm;

        gameLogBuilder.enableStackTrace = false;
        SteamCenter.Init();
    }
    public void Start()
    {
        FSMAgent = FSM_Main.GetAgent();
        FSMAgent.FSMAgent.LogFlag = agentLogFlag;
        FSMAgent.EnterFSM(null);

        Game.Context.InvokeEvent(Events_Game.Game_OnOpen);
    }
    void Update()
    {
        FSMAgent.Update(null);
        UpdateTime();
        SteamCenter.Update();
    }
    public static void Quit()
    {
        if (SaveCenter.Data?.PlayerData != null)
        {
            // Stamps the close time in UTC before saving, so the stamp is written into the saved
            // data.
            SaveCenter.Data.PlayerData.date_CloseApplication = CurrentDataTime;
        }
        SaveCenter.SaveMetaData();
        SaveCenter.SaveData();
        Application.Quit();
    }

    
    public static float WorldDeltaTime { get; private set; } = 0f;
    public static float WorldTime { get; private set; } = 0f;
    void UpdateTime()
    {
        // Uses a fixed 1/60 step scaled by timeScale instead of the real frame time, so world time
        // follows the frame count; at timeScale 2 each frame adds about 0.033.
        WorldDeltaTime = Time.timeScale * 1f / 60f;
        WorldTime += WorldDeltaTime;
    }

    void LogCallBack(string condition, string stacktrace, LogType type)
    {
        // Only errors and exceptions are shown on screen, together with their stack trace.
        if (type == LogType.Error || type == LogType.Exception)
        {
            UIManager.Inst.ShowLogMessage(" [" + type + "]: " + condition + '\n' + stacktrace);
        }
    }
}
