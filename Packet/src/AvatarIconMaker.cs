/*
 * A coroutine that can activate the avatar, reset its face and freeze its Animator. It waits one
 * frame, then renders the avatar with a temporary orthographic camera into a RenderTexture and
 * copies that into a new Texture2D. Animator speed and, if it activated the avatar, the old active
 * state are restored before the texture is passed to onCaptured. The texture is not destroyed
 * here.
 */
using System;
using System.Collections;
using UnityEngine;

// takes a square picture of an avatar's bone (the head) for its icon
public class AvatarIconMaker
{
	// heightOffset lifts the picture's centre above the bone; size is half the picture's height in metres
	public IEnumerator DoCapture(LayeredAvatar avatar, int width, int height, HumanBodyBones bone, float heightOffset, float size, Action<Texture2D> onCaptured, Color backgroundColor, bool defaultFace = false, bool stopAnimation = false, bool activateAvatar = false)
	{
		bool wasActive = avatar.gameObject.activeSelf;
		if (activateAvatar)
		{
			avatar.gameObject.SetActive(true);
		}
		if (defaultFace)
		{
			avatar.SetFacialExpression("default");
			// Waits for the reapply so the capture shows the default face.
			yield return avatar.Apply(true);
		}
		Animator animator = avatar.Animator;
		// The speed is kept so it can be restored after the capture, whether or not it was frozen.
		float speed = animator != null ? animator.speed : 1f;
		if (stopAnimation && animator != null)
		{
			animator.speed = 0f;
		}
		yield return null;

		Transform target = animator != null ? animator.GetBoneTransform(bone) : null;
		// Without an Animator or that bone, the avatar's root position is the centre.
		Vector3 center = (target != null ? target.position : avatar.transform.position) + Vector3.up * heightOffset;

		Camera cam = new GameObject("AvatarIconCamera").AddComponent<Camera>();
		cam.orthographic = true;
		// An orthographic size of 0.3 shows 0.6 of height, centred on the bone plus heightOffset.
		cam.orthographicSize = size;
		cam.clearFlags = CameraClearFlags.SolidColor;
		cam.backgroundColor = backgroundColor;
		// The camera stands one unit in front of the avatar along its forward axis and faces back
		// at the centre.
		cam.transform.position = center + avatar.transform.forward;
		cam.transform.LookAt(center);

		RenderTexture rt = new RenderTexture(width, height, 24);
		cam.targetTexture = rt;
		cam.Render();
		// ReadPixels reads from the active render texture, so it is set just before the read and
		// cleared after.
		RenderTexture.active = rt;
		Texture2D tex = new Texture2D(width, height, TextureFormat.RGB24, false);
		tex.ReadPixels(new Rect(0, 0, width, height), 0, 0);
		tex.Apply();
		RenderTexture.active = null;
		cam.targetTexture = null;
		UnityEngine.Object.Destroy(rt);
		UnityEngine.Object.Destroy(cam.gameObject);

		if (animator != null)
		{
			animator.speed = speed;
		}
		if (activateAvatar)
		{
			avatar.gameObject.SetActive(wasActive);
		}
		onCaptured(tex);
	}
}
