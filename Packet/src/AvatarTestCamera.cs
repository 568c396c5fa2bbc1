using UnityEngine;

// the avatar test scene's camera: stays at targetHeight, looking straight at the avatar at the origin
public class AvatarTestCamera : MonoBehaviour
{
	public float targetHeight = 0.8f;

	/// <summary>
	/// Runs after Update, so the fixed height overrides any other move made this frame.
	/// </summary>
	void LateUpdate()
	{
		Vector3 p = transform.position;
		transform.position = new Vector3(p.x, targetHeight, p.z);
		transform.LookAt(new Vector3(0f, targetHeight, 0f));
	}
}
