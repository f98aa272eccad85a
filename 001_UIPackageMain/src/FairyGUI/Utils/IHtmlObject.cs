namespace FairyGUI.Utils
{
	/// <summary>
	/// Interface for html objects shows in a RichTextField. UI objects in packages can be used directlly.
	/// </summary>
	public interface IHtmlObject
	{
		/// <summary>
		/// ObjectWidth + MarginLeft + MarginRight.
		/// </summary>
		float width { get; }

		/// <summary>
		/// ObjectHeight + MarginTop + MarginBottom.
		/// </summary>
		float height { get; }

		/// <summary>
		/// The object will be displayed as a child of RichTextField.
		/// </summary>
		DisplayObject displayObject { get; }

		/// <summary>
		/// The original html element.
		/// </summary>
		HtmlElement element { get; }

		/// <summary>
		/// Create the object.
		/// </summary>
		void Create(RichTextField owner, HtmlElement element);

		/// <summary>
		/// x and y place the object inside its owner RichTextField, whose child it becomes. The
		/// lifecycle runs Create, then Add and Remove around display, Release before reuse, and
		/// Dispose to free it for good.
		/// </summary>
		void SetPosition(float x, float y);

		/// <summary>
		/// The object is about to be displayed.
		/// </summary>
		void Add();

		/// <summary>
		/// The object is about to move off stage.
		/// </summary>
		void Remove();

		/// <summary>
		/// The object will reuse later.
		/// </summary>
		void Release();

		/// <summary>
		/// Should dispose the object and clean all resources.
		/// </summary>
		void Dispose();
	}
}
