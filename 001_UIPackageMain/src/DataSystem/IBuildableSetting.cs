namespace DataSystem
{
    /// <summary>
    /// A setting that can be carried as a hand card and built on the terrain: a building or a
    /// tile group.
    /// </summary>
    public interface IBuildableSetting
    {
        string SettingName { get; }
    }
}
