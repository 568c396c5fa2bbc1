using UnityEngine;
using System.Collections.Generic;

// cuts a mesh along a plane: a copy keeping only the triangles not wholly on the normal's side
public class MeshCutter
{
	// how far past the plane a triangle may reach and still be kept
	public static readonly float defaultCrossSection = 0f;

	// the plane is in world space; meshTransform places the mesh in it
	public Mesh Cut(Mesh mesh, Transform meshTransform, MeshCutterPlane plane, float crossSection)
	{
		if (mesh == null)
		{
			return null;
		}
		// Moves the plane into the mesh's local space so raw vertex positions can be compared. The
		// normal is normalized so the dot product below is a distance.
		Vector3 localPoint = meshTransform.InverseTransformPoint(plane.point);
		Vector3 localNormal = meshTransform.InverseTransformDirection(plane.normal).normalized;
		Vector3[] vertices = mesh.vertices;

		// The source mesh is left unchanged. The name is reset because Instantiate appends
		// "(Clone)".
		Mesh result = (Mesh)Object.Instantiate(mesh);
		result.name = mesh.name;
		for (int s = 0; s < mesh.subMeshCount; s++)
		{
			int[] triangles = mesh.GetTriangles(s);
			var kept = new List<int>();
			// Any trailing indices short of a full triangle are skipped.
			for (int i = 0; i + 2 < triangles.Length; i += 3)
			{
				bool allOver = true;
				for (int k = 0; k < 3; k++)
				{
					// A triangle is dropped only when all three vertices lie beyond crossSection.
					// With crossSection 0, distances 0.1, 0.2 and 0 keep it.
					if (Vector3.Dot(vertices[triangles[i + k]] - localPoint, localNormal) <= crossSection)
					{
						allOver = false;
					}
				}
				if (!allOver)
				{
					kept.Add(triangles[i]);
					kept.Add(triangles[i + 1]);
					kept.Add(triangles[i + 2]);
				}
			}
			// Vertices are not touched, so vertices of dropped triangles stay in the mesh
			// unreferenced.
			result.SetTriangles(kept, s);
		}
		return result;
	}
}
