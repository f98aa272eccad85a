namespace FairyGUI
{
	/// <summary>
	/// The keyboard abstraction for the platform, used by the input text system.
	/// 
	/// 键盘接口，用于输入文本。可以用来实现各个平台独立的虚拟键盘，接入UI输入文本系统
	/// </summary>
	public interface IKeyboard
	{
		/// <summary>
        /// If the input is done and the keyboard closed.
        /// </summary>
        bool done { get; }

		/// <summary>
        /// if supports caret/selection
        /// </summary>
		bool supportsCaret { get; }

		/// <summary>
		/// Returns the text typed so far; check done to know when input has finished.
		/// </summary>
		string GetInput();

		/// <summary>
		/// keyboardType is a plain int, so its meaning is left to each platform implementation.
		/// </summary>
		void Open(string text, bool autocorrection, bool multiline, bool secure, bool alert, string textPlaceholder, int keyboardType, bool hideInput);

		/// <summary>
        /// Closes the keyboard.
        /// </summary>
		void Close();
	}
}
