using UnityEngine;
using System.Collections;
using System.Collections.Generic;

// hosts a panel's 3D avatars (and its 3D background) under this transform, seen by avatarCamera
public class AvatarContext : MonoBehaviour
{
	public enum BGType
	{
		Full3D,
	}

	public Camera avatarCamera;

	/// <summary>
	/// Order of adding; GetAvatar and RemoveAvatar index into it.
	/// </summary>
	protected readonly List<LayeredAvatar> avatars = new List<LayeredAvatar>();
	private bool isShadow = true;
	private Vector3 avatarOffset;
	private GameObject bg;

	// the avatars stand at (offsetX, offsetY) in this transform; partsResolutionType only picks texture sizes for the renderer
	public void Init(int partsResolutionType = 0, bool isShadow = true, int offsetX = 0, int offsetY = 0)
	{
		this.isShadow = isShadow;
		this.avatarOffset = new Vector3(offsetX, offsetY, 0f);
	}

	public LayeredAvatar GetAvatar(int index)
	{
		// An index out of range gives null instead of throwing.
		return index >= 0 && index < avatars.Count ? avatars[index] : null;
	}

	public int GetCount()
	{
		return avatars.Count;
	}

	public AsyncRequest<bool> AddAvatar(AvatarDataHolder holder, bool startAnimation = true)
	{
		return AddAvatar(new List<AvatarDataHolder> { holder }, startAnimation);
	}

	// loads the avatars one after another and adds them in the order given
	public AsyncRequest<bool> AddAvatar(List<AvatarDataHolder> holders, bool startAnimation = true)
	{
		var ar = new AsyncRequest<bool>();
		AddNext(holders, 0, startAnimation, ar);
		return ar;
	}

	private void AddNext(List<AvatarDataHolder> holders, int index, bool startAnimation, AsyncRequest<bool> ar)
	{
		// Also reached at once for an empty list: the request still completes a frame later, with
		// no avatar added.
		if (index >= holders.Count)
		{
			// done the next frame: the scripts the avatars got (an idle control) start first, as Unity starts a new script
			// before the next frame's coroutines, so a panel's own animations set after the wait stay
			MonoSingleton<GlobalSingleton>.instance.StartCoroutine(SetDoneNextFrame(ar));
			return;
		}
		var avatarAr = MonoSingleton<AvatarManager>.instance.GetAvatar(holders[index]);
		// The next load starts only inside this callback, so avatars are placed strictly in the
		// order of holders.
		avatarAr.RunIfAsyncRequestDone(MonoSingleton<GlobalSingleton>.instance, avatar =>
		{
			Place(avatar, startAnimation);
			AddNext(holders, index + 1, startAnimation, ar);
		});
	}

	private IEnumerator SetDoneNextFrame(AsyncRequest<bool> ar)
	{
		yield return null;
		ar.Set(true, true);
	}

	// adds an avatar that already exists (the main avatar), reapplying it when its costumes changed
	public AsyncRequest<bool> AddAvatar(LayeredAvatar avatar, bool startAnimation = true)
	{
		Place(avatar, startAnimation);
		if (!avatar.IsNeedToReload)
		{
			return AsyncRequest<bool>.GetDirectReturn();
		}
		// Cleared before Apply, so adding the same avatar again reuses it as it is until the flag
		// is set anew.
		avatar.IsNeedToReload = false;
		return avatar.Apply();
	}

	private void Place(LayeredAvatar avatar, bool startAnimation)
	{
		avatar.transform.SetParentNoPreservingLocalTransform(transform);
		// Every avatar stands at the same offset, whatever local position the parenting left.
		avatar.transform.localPosition = avatarOffset;
		avatar.gameObject.SetActive(true);
		avatars.Add(avatar);
		// Only one shadow per avatar, so placing the same avatar twice never stacks them; Release
		// finds it by this name.
		if (isShadow && avatar.transform.Find(shadowName) == null)
		{
			var shadow = new GameObject(shadowName);
			shadow.transform.SetParentNoPreservingLocalTransform(avatar.transform);
		}
		if (startAnimation)
		{
			StartAnimation(avatar);
		}
	}

	private const string shadowName = "AvatarShadow";

	public void StartAnimationAll()
	{
		for (int i = 0; i < avatars.Count; i++)
		{
			StartAnimation(avatars[i]);
		}
	}

	// idles on the holder's idle clip, now and then playing one of its shuffle clips
	private void StartAnimation(LayeredAvatar avatar)
	{
		var holder = avatar.AvatarDataHolder;
		// Without a holder or idle name there is no idle control, only the controller's plain
		// idle.
		if (holder == null || holder.IdleAnimationName.IsNullOrEmpty())
		{
			avatar.EmotionAnimationController.AnimIdle();
			return;
		}
		var idleControl = avatar.GetComponent<AvatarIdleAnimControl>();
		if (idleControl == null)
			idleControl = avatar.gameObject.AddComponent<AvatarIdleAnimControl>();
		idleControl.idleName = holder.IdleAnimationName;
		idleControl.greetingAnimName = holder.IdleAnimationName;
		// With no shuffle list the idle clip is the only one to pick, so the control always has
		// something to play.
		idleControl.shuffleAnimList = holder.ShuffleAnimList ?? new List<string> { holder.IdleAnimationName };
		idleControl.enabled = true;
	}

	public void RemoveAvatar(int index)
	{
		if (index < 0 || index >= avatars.Count)
		{
			return;
		}
		var avatar = avatars[index];
		// Out of the list before it is unspawned.
		avatars.RemoveAt(index);
		Release(avatar);
	}

	public void RemoveAvatarAll()
	{
		// Backwards, so RemoveAt never shifts an index still to be visited.
		for (int i = avatars.Count - 1; i >= 0; i--)
		{
			RemoveAvatar(i);
		}
	}

	private void Release(LayeredAvatar avatar)
	{
		if (avatar == null)
		{
			return;
		}
		var shadow = avatar.transform.Find(shadowName);
		if (shadow != null)
		{
			Destroy(shadow.gameObject);
		}
		var idleControl = avatar.GetComponent<AvatarIdleAnimControl>();
		if (idleControl != null)
		{
			idleControl.enabled = false;
		}
		MonoSingleton<AvatarManager>.instance.Unspawn(avatar);
	}

	public void SetAllAvatarVisible(bool isVisible)
	{
		for (int i = 0; i < avatars.Count; i++)
		{
			avatars[i].gameObject.SetActive(isVisible);
		}
	}

	// puts the named background in the panel's background slot and lights the avatars with it
	public GameObject ShowBg(string bgName, BGType type)
	{
		// Same name: the current background stays and nothing is respawned; bg.name is set below
		// so this matches.
		if (bg != null && bg.name == bgName)
		{
			return bg;
		}
		if (bg != null)
		{
			// The old background goes back to the pool before the new one is spawned.
			ObjectPool.Unspawn(bg, true);
		}
		GameObject prefab = MonoSingleton<CachedAsset>.instance.GetAssetNow<GameObject>(AssetWhere.AssetBundle, bgName, true);
		bg = ObjectPool.Spawn(prefab);
		bg.name = bgName;
		RenderUtil.ReapplyShaders(bg);
		var avatarLighting = bg.GetComponent<AvatarLighting>();
		if (avatarLighting != null)
		{
			// No AvatarArea under this context gives null, and the lighting then does nothing each
			// frame.
			avatarLighting.Init(GetComponentInChildren<AvatarArea>());
		}
		bg.transform.SetParentNoPreservingLocalTransform(transform);
		return bg;
	}
}
