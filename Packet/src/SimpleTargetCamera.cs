using UnityEngine;

// keeps the camera looking at target
public class SimpleTargetCamera : MonoBehaviour
{
	public Transform target;

	/// <summary>
	/// A null target leaves the rotation alone.
	/// </summary>
	void LateUpdate()
	{
		if (target != null)
		{
			transform.LookAt(target);
		}
	}
}
