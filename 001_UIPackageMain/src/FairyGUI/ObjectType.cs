namespace FairyGUI
{
	/// <summary>
	/// Members take implicit values from zero in declaration order. Inserting or reordering shifts
	/// every later value and breaks any stored or cast integer. default(ObjectType) is Image.
	/// </summary>
	public enum ObjectType
	{
		/// <summary>
		/// Image
		/// </summary>
		Image,

		/// <summary>
		/// MovieClip
		/// </summary>
		MovieClip,

		/// <summary>
		/// SWF
		/// </summary>
		Swf,

		/// <summary>
		/// Graph
		/// </summary>
		Graph,

		/// <summary>
		/// Loader
		/// </summary>
		Loader,

		/// <summary>
		/// Group
		/// </summary>
		Group,

		/// <summary>
		/// Text
		/// </summary>
		Text,

		/// <summary>
		/// Rich Text
		/// </summary>
		RichText,

		/// <summary>
		/// Editable Text
		/// </summary>
		InputText,

		/// <summary>
		/// Component
		/// </summary>
		Component,

		/// <summary>
		/// List
		/// </summary>
		List,

		/// <summary>
		/// Label
		/// </summary>
		Label,

		/// <summary>
		/// Button
		/// </summary>
		Button,

		/// <summary>
		/// Combobox
		/// </summary>
		ComboBox,

		/// <summary>
		/// Processbar
		/// </summary>
		ProgressBar,

		/// <summary>
		/// Slider
		/// </summary>
		Slider,

		/// <summary>
		/// Scrollbar
		/// </summary>
		ScrollBar
	}
}
