// Host side of the Unity stand-in (not Unity API): what the Unity player would do. The host sets the asset root
// and save folder, runs frames, and feeds keys (mouse buttons are KeyCode.Mouse0..) and the mouse position.
using System;
using System.Threading;

namespace UnityEngine
{
    public static class EngineHost
    {
        private static string s_AssetRoot = "";

        // The folder Resources.Load reads from (the game's is 001_UIPackageMain/Resources/).
        public static string AssetRoot
        {
            get => s_AssetRoot;
            set { s_AssetRoot = value ?? ""; InstallSyncContext(); }
        }

        public static string PersistentDataPath
        {
            get => Application.persistentDataPath;
            set => Application.persistentDataPath = value ?? "";
        }

        // Debug.Log* also write to the console ([Log] to stdout, the other types to stderr).
        public static bool LogToConsole { get; set; } = true;

        // Raised once per frame, after the MonoBehaviour Updates and before the coroutines: other stand-ins tick here.
        public static event Action FrameUpdate;

        // Set by Application.Quit().
        public static bool QuitRequested => Application.s_QuitRequested;

        public static void SetKey(KeyCode key, bool down) => Input.Set(key, down);

        // Unity screen pixels: origin bottom-left, y up.
        public static void SetMousePosition(Vector2 position) => Input.mousePosition = position;

        // One frame of 1/60 s game time (scaled by Time.timeScale): input edges, Start, Update, FrameUpdate,
        // coroutines, then posted await continuations.
        public static void RunFrame()
        {
            InstallSyncContext();
            Time.Advance();
            Input.BeginFrame();
            SceneRuntime.RunFrame(FrameUpdate);
        }

        public static void RunFrames(int count)
        {
            for (var i = 0; i < count; i++) RunFrame();
        }

        // Back to a fresh start (for tests): every scene object destroyed (OnDestroy runs), loaded assets
        // dropped (references to them read as null), time, input, screen, cursor lock, log handlers and the quit flag
        // reset. The asset root, save folder and FrameUpdate subscribers stay.
        public static void Reset()
        {
            InstallSyncContext();
            SceneRuntime.Reset();
            Resources.Reset();
            Time.Reset();
            Input.Reset();
            Screen.Reset();
            Cursor.lockState = CursorLockMode.None;
            Application.ResetState();
            Random.InitState(0);
        }

        // Await continuations of the thread that runs the frames resume inside RunFrame.
        private static void InstallSyncContext()
        {
            if (SynchronizationContext.Current != SceneRuntime.SyncContext)
                SynchronizationContext.SetSynchronizationContext(SceneRuntime.SyncContext);
        }
    }
}
