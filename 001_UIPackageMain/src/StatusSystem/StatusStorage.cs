using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace StatusSystem {
/// <summary>
/// The statuses of one owner (the game data, a turret or a monster). Only the statuses are
/// saved; the owner is linked again after loading.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public class StatusStorage {
    [JsonProperty]
    private List<Status> statuses = new List<Status>();

    public object Owner { get; set; }

    public IEnumerable<Status> Statuses => statuses;

    [JsonConstructor]
    private StatusStorage() { }

    public StatusStorage(object owner) {
        Owner = owner;
    }

    /// <summary>
    /// A status of the same setting takes the new one in when its setting allows merging;
    /// otherwise the new status starts beside it.
    /// </summary>
    public void Add(DataSystem.StatusSetting setting, float duration, decimal value, object source = null) {
        if (setting == null) return;
        var existing = statuses.FirstOrDefault(s => s.Setting == setting);
        if (existing != null && existing.TryMerge(duration, value, source)) {
            existing.OnMerge();
            return;
        }
        var status = new Status(setting, duration, value, Owner, source);
        statuses.Add(status);
        status.OnStart();
    }

    /// <summary>Removes every status of the setting.</summary>
    public void Remove(DataSystem.StatusSetting setting) {
        foreach (var status in statuses.Where(s => s.Setting == setting).ToList()) {
            statuses.Remove(status);
            status.OnRemove();
        }
    }

    public bool Contains(DataSystem.StatusSetting setting) => statuses.Any(s => s.Setting == setting);

    public Status GetStatus(string settingName) => statuses.FirstOrDefault(s => s.Setting?.SettingName == settingName);

    public void Clear() {
        var removed = statuses.ToList();
        statuses.Clear();
        foreach (var status in removed) status.OnRemove();
    }

    /// <summary>
    /// Runs the statuses' clocks by dt and removes those that have ended.
    /// </summary>
    public void Update(float dt) {
        foreach (var status in statuses.ToList()) {
            if (!statuses.Contains(status)) continue;
            status.Update(dt);
            if (status.IsEnd) {
                statuses.Remove(status);
                status.OnRemove();
            }
        }
    }
}
}
