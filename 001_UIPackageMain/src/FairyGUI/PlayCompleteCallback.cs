namespace FairyGUI
{
	/// <summary>
	/// A callback invoked when playing completes.
	/// </summary>
	public delegate void PlayCompleteCallback();
}
