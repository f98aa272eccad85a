using UnityEngine;

/// <summary>
/// Unity layer indices the game switches objects between.
/// </summary>
public static class Constants
{
    public static readonly int Layer_Monster = LayerMask.NameToLayer("Default");
    public static readonly int Layer_AttackRange = LayerMask.NameToLayer("AttackRange");
}
