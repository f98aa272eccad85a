namespace FairyGUI
{
	/// <summary>
	/// A callback for Timers.
	/// </summary>
	public delegate void TimerCallback(object param);
}
