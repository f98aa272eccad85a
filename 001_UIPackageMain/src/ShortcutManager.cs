/*
 * Polls the shared action_KeyConfig_Dict every frame and runs an action through
 * DataFieldContextEX.PerformAction when its key and its exact Ctrl/Shift/Alt state match.
 * Rebinding goes through keyMapBuffer: Init copies the live map, SetKeyConfig and GetKeyConfig
 * work only on that copy, and Apply writes it back and saves. KeyConfig is the binding value, and
 * its ToString builds a label such as "Ctrl+Shift+S" in the manager's shared StringBuilder.
 */
using System;
using System.Collections.Generic;
using System.Text;
using JetBrains.Annotations;
using static Main;
using UnityEngine;
using Utility.DataSystem;
using static StatisticsManager;
using static SaveCenter;

public class ShortcutManager : SingletonBehaviour<ShortcutManager>
{
    /// <summary>
    /// Editable copy of the bindings. It is null until Init runs, and until then SetKeyConfig,
    /// GetKeyConfig and Apply do nothing.
    /// </summary>
    public Dictionary<string, KeyConfig> keyMapBuffer;

    [NonSerialized]
    public bool enableShortcut = true;

    /// <summary>
    /// Shared by every KeyConfig.ToString call, which clears it first.
    /// </summary>
    public StringBuilder sb = new StringBuilder();

    #region Methods
    void Update()
    {
        // When disabled, no binding is checked and no action runs.
        if (!enableShortcut)
            return;
        foreach (var kv in action_KeyConfig_Dict)
        {
            switch (kv.Value._PressMode)
            {
                case KeyConfig.ValuePressMode.Momentarily://按下时执行
                {
                    string action = kv.Key;
                    KeyConfig keyConfig = kv.Value;
                    // A binding with KeyCode.None is modifier-only and fires on the frame any
                    // modifier goes down. For example, a Ctrl-only binding fires as Ctrl is
                    // pressed, because ctrl is then true and matches.
                    bool modDown = Input.GetKeyDown(KeyCode.LeftControl) || Input.GetKeyDown(KeyCode.RightControl)
                        || Input.GetKeyDown(KeyCode.LeftShift) || Input.GetKeyDown(KeyCode.RightShift)
                        || Input.GetKeyDown(KeyCode.LeftAlt) || Input.GetKeyDown(KeyCode.RightAlt);
                    bool key = keyConfig._KeyCode == KeyCode.None ? modDown : Input.GetKeyDown(keyConfig._KeyCode);
                    bool ctrl = Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
                    bool shift = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
                    bool alt = Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt);
                    // Modifiers must match exactly, so a Ctrl+S binding does not fire while
                    // Ctrl+Shift+S is held.
                    if (key && keyConfig._Ctrl == ctrl && keyConfig._Shift == shift && keyConfig._Alt == alt)
                        DataFieldContextEX.PerformAction(Main.Game.Context, action, null);
                    break;
                }
                case KeyConfig.ValuePressMode.Continuously://按住时执行
                {
                    string action = kv.Key;
                    KeyConfig keyConfig = kv.Value;
                    // Continuous bindings use GetKey, so the action runs on every frame the key is
                    // held.
                    bool key = Input.GetKey(keyConfig._KeyCode);
                    bool ctrl = Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
                    bool shift = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
                    bool alt = Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt);
                    if (key && keyConfig._Ctrl == ctrl && keyConfig._Shift == shift && keyConfig._Alt == alt)
                        DataFieldContextEX.PerformAction(Main.Game.Context, action, null);
                    break;
                }
            }
        }
    }

    public void Init()
    {
        keyMapBuffer?.Clear();
        keyMapBuffer = null;
        // KeyConfig is a struct, so the buffer holds its own copies and edits leave the live map
        // alone until Apply.
        keyMapBuffer = new Dictionary<string, KeyConfig>(action_KeyConfig_Dict);
    }

    public void Reset()
    {
        // Passes true to Init_Action_KeyConfig_Dict. keyMapBuffer is not touched here.
        Init_Action_KeyConfig_Dict(true);
    }

    public void Apply()
    {
        if (keyMapBuffer == null)
            return;
        foreach (var kv in keyMapBuffer)
        {
            // Buffered entries overwrite or add live entries. Live actions missing from the buffer
            // keep their binding.
            action_KeyConfig_Dict[kv.Key] = kv.Value;
        }

        SaveMetaData();
    }

    public void SetKeyConfig(string key, KeyConfig value)
    {
        if (keyMapBuffer == null)
            return;
        if (keyMapBuffer.ContainsKey(key))
            value._PressMode = keyMapBuffer[key]._PressMode;
        keyMapBuffer[key] = value;
    }

    [UsedImplicitly]
    public KeyConfig GetKeyConfig(string key)
    {
        if (keyMapBuffer == null || !keyMapBuffer.ContainsKey(key))
            return default;
        return keyMapBuffer[key];
    }

    public bool RepeatabilityCheck()
    {
        // keyMapBuffer must be non-null (Init called). If two actions share an equal binding, the
        // set holds fewer entries than the buffer. For example, three actions with two bound to
        // Ctrl+S give 2 against 3, so the method returns true.
        using (var set = Utility.BufferSet<KeyConfig>.Spawn(keyMapBuffer.Values))
            return set.Count != keyMapBuffer.Count;
    }
    #endregion
}

/// <summary>
/// One binding: a key, the required state of each modifier, and whether it fires once or while
/// held.
/// </summary>
public struct KeyConfig
{
    public KeyCode _KeyCode;
    public bool _Ctrl;
    public bool _Alt;
    public bool _Shift;

    public int _PressMode;

    /// <summary>Values of _PressMode: act once on press, or every frame while held.</summary>
    public static class ValuePressMode
    {
        public const int Momentarily = 0;
        public const int Continuously = 1;
    }

    public override string ToString()
    {
        var sb = ShortcutManager.Inst.sb;
        sb.Clear();
        // Modifiers always come in Ctrl, Alt, Shift order, whatever combination is set.
        if (_Ctrl && _Alt && _Shift)
            sb.Append("Ctrl+Alt+Shift");
        else if (_Ctrl && _Alt)
            sb.Append("Ctrl+Alt");
        else if (_Ctrl && _Shift)
            sb.Append("Ctrl+Shift");
        else if (_Alt && _Shift)
            sb.Append("Alt+Shift");
        else if (_Ctrl)
            sb.Append("Ctrl");
        else if (_Alt)
            sb.Append("Alt");
        else if (_Shift)
            sb.Append("Shift");
        // The key is joined with "+" only after a modifier prefix. Ctrl and Shift with S give
        // "Ctrl+Shift+S", and Alt with KeyCode.None gives "Alt".
        if (_KeyCode != KeyCode.None)
        {
            if (sb.Length > 0)
                sb.Append("+");
            sb.Append(_KeyCode);
        }

        return sb.ToString();
    }
}
