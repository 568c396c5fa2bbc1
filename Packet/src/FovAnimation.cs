using UnityEngine;

// drives its camera's field of view along keys (times in seconds, fovs in degrees) at curAnimTm while isPlaying
public class FovAnimation : MonoBehaviour
{
	public float[] times = new float[0];
	public float[] fovs = new float[0];
	public bool isPlaying;
	public float curAnimTm;

	private Camera cam;

	void LateUpdate()
	{
		if (!isPlaying || fovs.Length == 0)
		{
			return;
		}
		if (cam == null)
		{
			cam = GetComponent<Camera>();
		}
		int i = 0;
		// Find the last key at or before curAnimTm; earlier times leave i at 0.
		while (i < times.Length - 1 && times[i + 1] <= curAnimTm)
		{
			i++;
		}
		float fov = fovs[Mathf.Min(i, fovs.Length - 1)];
		if (i < times.Length - 1 && i + 1 < fovs.Length)
		{
			// InverseLerp clamps to 0..1. Example: times {0, 2}, fovs {30, 60}, curAnimTm 1 gives
			// 45.
			fov = Mathf.Lerp(fovs[i], fovs[i + 1], Mathf.InverseLerp(times[i], times[i + 1], curAnimTm));
		}
		cam.fieldOfView = fov;
	}
}
