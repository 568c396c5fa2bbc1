/*
 * Once Init gives it an AvatarArea, copies its colour, rim and six-direction ambient settings onto
 * every LayeredAvatar under that area in each LateUpdate, so avatars added later are lit too.
 * While hasShadow is on, it adds one "Shadow" child per avatar, tracked in a dictionary. All
 * tracked shadows are destroyed when hasShadow goes off or the area changes.
 */
using UnityEngine;
using System.Collections.Generic;

// on a background: the light the avatars in the panel's AvatarArea get (saved as BackgroundShaderSetting)
public class AvatarLighting : MonoBehaviour
{
	public Color color;
	public Color hColor;
	public Color sColor;

	public bool hasRim = true;
	public bool hasMultiRim;
	public Color RimColor;
	public float RimMin;
	public float RimMax;

	public Color AmbRight;
	public Color AmbLeft;
	public Color AmbTop;
	public Color AmbBottom;
	public Color AmbFront;
	public Color AmbBack;

	public bool hasShadow;
	public Color shadowColor = Color.white;

	private AvatarArea avatarArea;
	private readonly Dictionary<LayeredAvatar, GameObject> shadows = new Dictionary<LayeredAvatar, GameObject>();

	public void Init(AvatarArea area)
	{
		ResetAvatarArea(area);
		// Running LateUpdate at once lights the avatars in this frame instead of the next.
		LateUpdate();
	}

	public void ResetAvatarArea(AvatarArea area)
	{
		// The shadows hang on the old area's avatars, so they are removed before the area is
		// swapped.
		DestroyShadows();
		avatarArea = area;
	}

	public void DestroyShadows()
	{
		foreach (var shadow in shadows.Values)
		{
			// A shadow may already be gone, e.g. destroyed with its avatar, so it is skipped.
			if (shadow != null)
			{
				Destroy(shadow);
			}
		}
		shadows.Clear();
	}

	void LateUpdate()
	{
		if (avatarArea == null)
		{
			return;
		}
		foreach (var avatar in avatarArea.GetComponentsInChildren<LayeredAvatar>())
		{
			Light(avatar);
			// The dictionary keeps one shadow per avatar; an avatar seen again gets no second one.
			if (hasShadow && !shadows.ContainsKey(avatar))
			{
				var shadow = new GameObject("Shadow");
				shadow.transform.SetParentNoPreservingLocalTransform(avatar.transform);
				shadows[avatar] = shadow;
			}
		}
		// Turning hasShadow off clears every shadow on the next LateUpdate.
		if (!hasShadow && shadows.Count > 0)
		{
			DestroyShadows();
		}
	}

	private void Light(LayeredAvatar a)
	{
		a.hasRim = hasRim;
		a.hasMultiRim = hasMultiRim;
		a.color = color;
		a.hColor = hColor;
		a.sColor = sColor;
		a.ambientRight = AmbRight;
		a.ambientLeft = AmbLeft;
		a.ambientTop = AmbTop;
		a.ambientBottom = AmbBottom;
		a.ambientFront = AmbFront;
		a.ambientBack = AmbBack;
		a.rimColor = RimColor;
		a.rimMin = RimMin;
		a.rimMax = RimMax;
	}
}
