using System;
using UnityEngine;
using System.Collections.Generic;

// a stage with several cameras ("Camera000", "Camera001"... each holding a Camera) moved by its Animator;
// the active camera keeps looking at the targets, and animation events call OnEventActive
public class MultiCameraBackground : MonoBehaviour
{
	public List<Transform> targets = new List<Transform>();
	public List<Action<string>> onEventActive = new List<Action<string>>();
	public Gender forGender = Gender.w;

	// height above the targets the camera looks at, by gender
	public float lookAtHeight_w = 1.2f;
	public float lookAtHeight_m = 1.3f;

	private Camera curCamera;
	private Animator animator;

	void Awake()
	{
		animator = GetComponent<Animator>();
	}

	public Camera GetCurCamera()
	{
		if (curCamera == null)
		{
			// Without an explicit choice, the first active child camera is used.
			curCamera = GetComponentInChildren<Camera>();
		}
		return curCamera;
	}

	public void SetActiveCamearaByName(string cameraName)
	{
		// Inactive cameras are included too, and only the enabled flag changes. The match is on
		// the parent's name. If no name matches, every camera is disabled and curCamera keeps its
		// previous value.
		foreach (var cam in GetComponentsInChildren<Camera>(true))
		{
			bool active = cam.transform.parent != null && cam.transform.parent.name == cameraName;
			cam.enabled = active;
			if (active)
			{
				curCamera = cam;
			}
		}
	}

	public void PlayAnim(string animName)
	{
		if (animator != null)
		{
			animator.speed = 1f;
			animator.Play(animName);
		}
	}

	public void CrossFadeAnim(string animName, float speed)
	{
		if (animator != null)
		{
			animator.speed = speed;
			// The 0.1 transition is a fraction of the state's length, as with Animator.CrossFade's
			// default.
			animator.CrossFade(animName, 0.1f);
		}
	}

	// plays animName at speed from fixedTime seconds in
	public void PlayFixedTime(string animName, float speed, float fixedTime)
	{
		if (animator != null)
		{
			animator.speed = speed;
			// Layer -1 plays on the first layer that holds the state.
			animator.PlayInFixedTime(animName, -1, fixedTime);
		}
	}

	// called by the camera animation's events
	public void OnEventActive(string param)
	{
		for (int i = 0; i < onEventActive.Count; i++)
		{
			onEventActive[i](param);
		}
	}

	/// <summary>
	/// Runs in LateUpdate so it aims after the Animator has moved the camera this frame.
	/// </summary>
	void LateUpdate()
	{
		Camera cam = GetCurCamera();
		if (cam == null || targets.Count == 0)
		{
			return;
		}
		Vector3 center = Vector3.zero;
		for (int i = 0; i < targets.Count; i++)
		{
			center += targets[i].position;
		}
		// Average target position, lifted by the gender height. For example, targets at y 0 and y
		// 2 with gender w give a look point at y 2.2.
		center = center / targets.Count + Vector3.up * (forGender == Gender.w ? lookAtHeight_w : lookAtHeight_m);
		cam.transform.LookAt(center);
	}
}
