using UnityEngine;

// the plane a MeshCutter cuts along; the side its normal points to is cut away
public class MeshCutterPlane
{
	public Vector3 normal;
	public Vector3 point;

	// the plane through a, b and c
	public MeshCutterPlane(Vector3 a, Vector3 b, Vector3 c)
	{
		// Swapping b and c flips the normal, and so the side that is cut away.
		normal = Vector3.Cross(b - a, c - a).normalized;
		point = a;
	}

	public void Reset(Vector3 normal, Vector3 point)
	{
		this.normal = normal.normalized;
		this.point = point;
	}
}
