/*
 * Plain value structs holding per-item counters and flags, one struct per kind of item; none has
 * constructors, so fields default to false and 0.
 */
namespace Statistics
{
	public struct Statistics_PerBattlePreparation
	{
		public bool	unlock;
	}

	public struct Statistics_PerBuilding
	{
		/// <summary>
		/// Tells JetBrains analysis the field is used even without visible references.
		/// </summary>
		[JetBrains.Annotations.UsedImplicitlyAttribute]
		public int	count_placed;
		public bool	hasMet;
	}

	public struct Statistics_PerEquipment
	{
		public bool	unlock;
		public bool	hasMet;
	}

	public struct Statistics_PerGameMode
	{
		public bool	unlock;
	}

	public struct Statistics_PerMonster
	{
		public int	count_kill;
		public int	count_spawned;
		public bool	hasMet;
	}

	public struct Statistics_PerSystemPlugin
	{
		public bool unlock;
		public bool hasMet;
	}
}
