namespace FairyGUI.Utils
{
	/// <summary>
	/// Interface for handling external html objects. For <object/> tag.
	/// </summary>
	public interface IHtmlPageContext
	{
		/// <summary>
		/// Objects from CreateObject should be handed back through FreeObject.
		/// </summary>
		IHtmlObject CreateObject(RichTextField owner, HtmlElement element);

		void FreeObject(IHtmlObject obj);

		/// <summary>
		/// Load a image resource.
		/// </summary>
		/// <param name="image">Load url contains in the image.</param>
		NTexture GetImageTexture(HtmlImage image);

		/// <summary>
		/// Pass back the same image and texture that GetImageTexture returned.
		/// </summary>
		void FreeImageTexture(HtmlImage image, NTexture texture);
	}
}
