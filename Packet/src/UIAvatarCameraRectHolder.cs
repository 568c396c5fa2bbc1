/*
 * Each LateUpdate turns the rect's bottom-left and top-right world corners into a normalized
 * viewport rect, treating world units as screen pixels.
 */
using UnityEngine;

// keeps the target camera's viewport on this UI rect
public class UIAvatarCameraRectHolder : MonoBehaviour
{
	public Camera target;

	private readonly Vector3[] corners = new Vector3[4];

	void LateUpdate()
	{
		var rectTransform = transform as RectTransform;
		if (target == null || rectTransform == null || Screen.width == 0 || Screen.height == 0)
		{
			return;
		}
		rectTransform.GetWorldCorners(corners);
		// For example, corners (100,50) to (500,450) on a 1000x500 screen give (0.1, 0.1, 0.4,
		// 0.8).
		target.rect = new Rect(corners[0].x / Screen.width, corners[0].y / Screen.height, (corners[2].x - corners[0].x) / Screen.width, (corners[2].y - corners[0].y) / Screen.height);
	}
}
