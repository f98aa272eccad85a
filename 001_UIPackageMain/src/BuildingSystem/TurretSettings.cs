namespace BuildingSystem {
    /// <summary>
    /// The name Building_Turret uses for Building_TurretSetting's nested enums (RangeTypes,
    /// AttackTypes, TargetingTypes, TurretTypes), found through the base class.
    /// </summary>
    public abstract class TurretSettings : DataSystem.Building_TurretSetting {
    }
}
