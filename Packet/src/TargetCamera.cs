using UnityEngine;

// turns the camera toward a point targetHeight above the target (or the origin), shifted sideways by targetHOffset;
// rotationSpeedInThreshold is how fast it follows (1 normal, 100+ snaps)
public class TargetCamera : MonoBehaviour
{
	public Transform target;
	public float targetHeight = 1f;
	public float targetHOffset;
	public float rotationSpeedInThreshold = 1f;

	void LateUpdate()
	{
		Vector3 point = (target != null ? target.position : Vector3.zero) + Vector3.up * targetHeight + transform.right * targetHOffset;
		Vector3 dir = point - transform.position;
		// A point on or very near the camera gives no usable direction for LookRotation, so the
		// rotation is kept.
		if (dir.sqrMagnitude < 0.0001f)
		{
			return;
		}
		// e.g. speed 1 at 60 fps turns 1 × 1/60 × 5 ≈ 8% of the way each frame; speed 12 or more
		// at 60 fps gives t = 1.
		float t = Mathf.Clamp01(rotationSpeedInThreshold * Time.deltaTime * 5f);
		transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(dir), t);
	}
}
