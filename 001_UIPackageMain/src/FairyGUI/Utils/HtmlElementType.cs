using System;

namespace FairyGUI.Utils
{
	/// <summary>
	/// Types of html elements supported by FairyGUI.
	/// </summary>
	public enum HtmlElementType
	{
		/// <summary>
		/// Normal text.
		/// </summary>
		Text,

		/// <summary>
		/// Link mark.
		/// </summary>
		Link,

		/// <summary>
		/// Image.
		/// </summary>
		Image,

		/// <summary>
		/// Input box
		/// </summary>
		Input,

		/// <summary>
		/// Reserved.
		/// </summary>
		Select,

		/// <summary>
		/// External object, must set html page handler first.
		/// </summary>
		Object,

		//the elements below will not be returned from the parser, they are used internally to stand for a special html element.
		LinkEnd
	}
}
