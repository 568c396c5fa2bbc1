using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

// the dress room camera: zooms on the category being dressed (Def.uiConsts.shopCameras) and looks at
// targetHeight from distanceOfTarget in front of the avatar at the origin
public class ShopCamera : MonoBehaviour
{
	public float distanceOfTarget = 3f;
	public float targetHeight = 1f;

	private GameObject bg;
	private Gender gender;
	private Camera cam;
	private float fov;
	private bool smooth;

	public void InitStage(string category, GameObject bg, Gender? gender = null)
	{
		this.bg = bg;
		this.gender = gender ?? GameData.Character.gender;
		ChangeZoomCamera(category, false);
	}

	public void ChangeZoomCamera(string category, bool smooth = false)
	{
		List<CShopCameraPrototype> list;
		// If there are no defs, the category is unknown or the list is empty, the camera keeps its
		// current settings.
		if (Def.uiConsts == null || !Def.uiConsts.shopCameras[gender].TryGetValue(category, out list) || list.Count == 0)
		{
			return;
		}
		// the one made for the screen shape nearest to this one
		float aspect = (float)Screen.width / Screen.height;
		CShopCameraPrototype proto = list[0];
		foreach (var p in list)
		{
			// Strict < means a tie keeps the earlier entry. Example: 1920x1080 is 1.78, so an
			// entry at 2.0 (0.22 off) beats one at 1.33 (0.45 off).
			if (Mathf.Abs(p.aR - aspect) < Mathf.Abs(proto.aR - aspect))
			{
				proto = p;
			}
		}
		distanceOfTarget = proto.z;
		targetHeight = proto.tH;
		fov = proto.fov;
		this.smooth = smooth;
		if (bg != null && proto.bgRect != null)
		{
			var raw = bg.GetComponentInChildren<RawImage>();
			if (raw != null)
			{
				raw.uvRect = proto.GetUvRect();
			}
		}
		// Without smoothing, LateUpdate runs now with t = 1, so position and field of view snap
		// this frame.
		if (!smooth)
		{
			LateUpdate();
		}
	}

	void LateUpdate()
	{
		if (cam == null)
		{
			cam = GetComponent<Camera>();
		}
		// Smoothing closes 5*deltaTime of the gap each frame, about 8% at 60 fps. The clamp makes
		// a long frame snap instead of overshooting.
		float t = smooth ? Mathf.Clamp01(Time.deltaTime * 5f) : 1f;
		Vector3 want = new Vector3(0f, targetHeight, distanceOfTarget);
		transform.position = Vector3.Lerp(transform.position, want, t);
		transform.LookAt(new Vector3(0f, targetHeight, 0f));
		// A field of view of 0, meaning none was picked yet, leaves the camera's own value alone.
		if (cam != null && fov > 0f)
		{
			cam.fieldOfView = Mathf.Lerp(cam.fieldOfView, fov, t);
		}
	}
}
