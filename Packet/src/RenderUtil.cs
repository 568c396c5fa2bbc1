using UnityEngine;

public static class RenderUtil
{
	// materials loaded from asset bundles may hold stale shaders: look each one up again by name
	public static void ReapplyShaders(GameObject go)
	{
		if (go == null)
		{
			return;
		}
		foreach (var renderer in go.GetComponentsInChildren<Renderer>(true))
		{
			foreach (var mat in renderer.sharedMaterials)
			{
				if (mat != null && mat.shader != null)
				{
					// Shader.Find returns null for a shader that is not available. The material
					// then keeps its old shader.
					var shader = Shader.Find(mat.shader.name);
					if (shader != null)
					{
						mat.shader = shader;
					}
				}
			}
		}
	}
}
