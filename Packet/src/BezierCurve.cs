using UnityEngine;

// a cubic Bezier curve through p0 and p3, pulled by p1 and p2
public class BezierCurve
{
	private Vector3 p0, p1, p2, p3;

	public BezierCurve(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
	{
		this.p0 = p0;
		this.p1 = p1;
		this.p2 = p2;
		this.p3 = p3;
	}

	// t from 0 (p0) to 1 (p3)
	public Vector3 GetPointAtTime(float t)
	{
		// Bernstein weights; at t = 0.5 they are 1/8, 3/8, 3/8, 1/8 and always sum to 1.
		float u = 1f - t;
		return p0 * (u * u * u) + p1 * (3f * u * u * t) + p2 * (3f * u * t * t) + p3 * (t * t * t);
	}
}
