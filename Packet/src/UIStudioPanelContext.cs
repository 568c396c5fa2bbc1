using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The photo studio inside PictorialStudioPanel: the player's avatar over a camera background,
// menu tabs (_toggleList) and the shot itself.
public class UIStudioPanelContext : MonoBehaviour
{
	[SerializeField]
	public List<Toggle> _toggleList;
	[SerializeField]
	public SingleAvatarContext _singleAvatarContext;
	[SerializeField]
	private PictorialBackground _backgroundTemplate;
	[SerializeField]
	private Transform _backgroundRoot;
	[SerializeField]
	private GameObject _menuBackground;

	[NonSerialized]
	public PictorialBackground background;

	// the background tab of the menu
	public void OnClickMenuBackground(bool isOn)
	{
		this._menuBackground.SetActive(isOn);
	}

	// the camera picture behind the avatar
	public void InitBackgroundForPictorial()
	{
		// Each call spawns a new background into the field; Fini unspawns only the one held there.
		this.background = ObjectPool.SpawnChild(this._backgroundRoot, this._backgroundTemplate.gameObject).GetComponent<PictorialBackground>();
		this.background.Init();
		this.background.ShowCamera();
	}

	public IEnumerator InitLazyLoad()
	{
		this._singleAvatarContext.RemoveAvatarAll();
		// Earlier avatars are removed first, so only the current character's avatar remains.
		yield return this._singleAvatarContext.AddAvatar(AvatarDataHolder.Make(GameData.Character.gender, GameData.Character.costumes));
	}

	public IEnumerator OnLazyLoadDone()
	{
		var avatar = this._singleAvatarContext.GetAvatar();
		if (avatar != null)
		{
			avatar.Animator.applyRootMotion = false;
			avatar.IKLookAt = true;
		}
		yield break;
	}

	// the picture of the screen at the end of this frame
	public IEnumerator TakeSreenShot(Action<Texture2D> onTaken)
	{
		// Waiting for the end of the frame lets ReadPixels copy the finished frame. RGB24 drops
		// alpha; false skips mipmaps.
		yield return new WaitForEndOfFrame();
		var tex = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
		tex.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
		tex.Apply();
		onTaken.CallIfNotNull(tex);
	}

	public void Fini()
	{
		if (this.background != null)
		{
			this.background.Fini();
			ObjectPool.Unspawn(this.background.gameObject, true);
			// Cleared so a second Fini skips the background.
			this.background = null;
		}
		this._singleAvatarContext.RemoveAvatarAll();
	}
}
