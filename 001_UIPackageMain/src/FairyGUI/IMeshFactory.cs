namespace FairyGUI
{
	/// <summary>
	/// Interface for creating mesh for the widget.
	/// </summary>
	public interface IMeshFactory
	{
		/// <summary>
		/// Implementations fill the supplied vertex buffer rather than return a new mesh.
		/// </summary>
		void OnPopulateMesh(VertexBuffer vb);
	}
}
