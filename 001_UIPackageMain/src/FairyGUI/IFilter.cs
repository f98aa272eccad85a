namespace FairyGUI
{
	/// <summary>
	/// Interface for all filters applied to DisplayObject.
	/// </summary>
	public interface IFilter
	{
		/// <summary>
		/// Filter's owner.
		/// </summary>
		DisplayObject target { get; set; }

		/// <summary>
		/// Update reapplies the filter to its target; Dispose releases it.
		/// </summary>
		void Update();

		void Dispose();
	}
}
