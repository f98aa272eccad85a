namespace FairyGUI
{
	/// <summary>
	/// One source is a bundle for providing external resources used by UIPackage.
	/// </summary>
	public interface IUISource
	{
		/// <summary>
		/// fileName identifies the bundle; loaded reports whether Load has finished.
		/// </summary>
		string fileName { get; set; }

		bool loaded { get; }

		/// <summary>
		/// Loads the source and invokes the callback when finished.
		/// </summary>
		void Load(UILoadCallback callback);
	}
}
