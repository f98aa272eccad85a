using BuildingSystem;

namespace CombatSystem
{
    /// <summary>
    /// One hit of a turret. A value type, so splash and linked damage scale a copy.
    /// </summary>
    public struct Damage
    {
        public Building_Turret source;
        public bool isCrit;
        public decimal damage;
        public decimal acidDamage;
        public decimal hitVFXScaleMultiplier;
    }

    public enum DamageNumberType
    {
        Normal,
        Critical,
        Acid
    }
}
