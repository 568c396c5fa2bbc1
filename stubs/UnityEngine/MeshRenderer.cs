// Stand-in for the Unity engine: MeshRenderer, a renderer for a MeshFilter's mesh (draws nothing).
namespace UnityEngine
{
	/// <summary>
	/// Adds nothing to Renderer, unlike Unity's MeshRenderer, which has additionalVertexStreams.
	/// </summary>
	public class MeshRenderer : Renderer
	{
	}
}
