/*
 * Runs the camera studio where the player shoots a pictorial for the slot set through SlotIndex.
 * On the appearing lazy load it shows the current topic's description and background behind a
 * pre-UI cover, then waits for the camera permission request to resolve. After the panel appears,
 * it waits two seconds and fades the cover out. Shooting encodes the capture as JPG, sends it as
 * Base64 with the slot index, and shows the reward panel before removing the studio from the
 * stack. Disappearing finalizes the studio context and destroys the instantiated background.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;

public class PictorialStudioPanel : PanelContext
{
	[SerializeField] public UIStudioPanelContext _studioContext;
	[SerializeField] GameObject _areaUI;
	[SerializeField] public CanvasGroup _areaPreUI;
	[SerializeField] Transform _areaBackground;
	[SerializeField] Text _pictorialConcept;

	/// <summary>
	/// This holds the name of the background currently instantiated under _areaBackground. It is
	/// null after DisposeBackground, so the next SetBackground call always rebuilds.
	/// </summary>
	private string bgName;

	public PictorialStudioPanel()
	{
		_showStatusBar = false;
	}

	public int SlotIndex { get; set; }

	public override bool IsLogicalSubPanel()
	{
		return true;
	}

	protected override void OnAppearStart()
	{
		// The first menu toggle and the background menu are selected before the base appearing
		// logic runs.
		_studioContext._toggleList[0].isOn = true;
		_studioContext.OnClickMenuBackground(true);
		base.OnAppearStart();
	}

	protected override void OnAppearFinish()
	{
		base.OnAppearFinish();
		StartCoroutine(ShowStartAnimation());
	}

	protected override void OnCovered(bool keepActivity)
	{
		base.OnCovered(keepActivity);
		// Avatars are removed only when the panel is covered without keeping its activity.
		if (keepActivity == false)
			_studioContext._singleAvatarContext.RemoveAvatarAll();
	}

	protected override void OnDisappearFinish()
	{
		base.OnDisappearFinish();
		_studioContext.Fini();
		DisposeBackground();
	}

	/// <summary>
	/// Left empty so that background setup waits for InitLazyLoad and OnLazyLoadDone, which call
	/// base.InitBackground explicitly.
	/// </summary>
	public override void InitBackground() { }

	protected override IEnumerator InitLazyLoad(bool appearing)
	{
		if (appearing)
		{
			CPictorialDefinition.TopicSchedulePrototype scheduleProto = Def.pictorialDefinition.GetAppliedTopicSchedule();
			CPictorialDefinition.TopicPrototype topicProto = Def.pictorialDefinition.topics[scheduleProto.topic];
			_pictorialConcept.text = ST.GetPictorialST(topicProto.desc);
			SetBackground(topicProto.bg);
			_areaUI.SetActive(false);
			_areaPreUI.gameObject.SetActive(true);
			_areaPreUI.alpha = 1f;

			// Either callback sets this flag, and the loop below yields each frame until it is
			// true. Loading therefore continues once permission is granted or once the denial
			// message box is closed.
			bool isPermissionCheckComplete = false;
			PhoneInterface.nativeProvider.RequestPermission(NativeProvider.PermissionType.CAMERA,
				() => {
					// 허용되어 있는 것
					isPermissionCheckComplete = true;
				},
				() => {
					// 허용 안된 것
					string os = PhoneInterface.GetOS();
					// The message key is suffixed with the OS name, so each platform gets its own
					// text.
					UI.ShowMessageBoxST("NoPermissionCamera_" + os, null, false, null, (confirm) => {
						isPermissionCheckComplete = true;
					});
				});

			while (!isPermissionCheckComplete) 
				yield return null;
		}
		else
		{
			base.InitBackground();
			if (_studioContext.background == null)
				_studioContext.InitBackgroundForPictorial();
		}

		yield return _studioContext.InitLazyLoad();
	}

	protected override IEnumerator OnLazyLoadDone()
	{
		yield return base.OnLazyLoadDone();
		base.InitBackground();
		if (_studioContext.background == null)
			_studioContext.InitBackgroundForPictorial();
		yield return _studioContext.OnLazyLoadDone();
	}

	private IEnumerator ShowStartAnimation()
	{
		// The pre-UI cover stays fully visible for two seconds. Input is then blocked while
		// Util.RollUp drives its alpha to 0, so taps cannot land during the fade.
		yield return new WaitForSeconds(2f);
		_areaUI.SetActive(true);
		UI.BlockInput();
		yield return Util.RollUp(this, 1f, 1f, 0f, (v) => _areaPreUI.alpha = v);
		UI.UnblockInput();
		_areaPreUI.gameObject.SetActive(false);
	}

	public void OnClickShooting()
	{
		IEnumerator shooting;
		shooting = _studioContext.TakeSreenShot((tex) => {
			var rawData = tex.EncodeToJPG(Def.generalDefinition.pictorialQuality);
			// Input stays blocked through the upload and is unblocked only in the reward panel's
			// appear-finish callback.
			UI.BlockInput();
			OverlayIconManager.Instance.setDelayMissionCompleteShow = true;
			new Packet.PictorialSend(this.SlotIndex, Convert.ToBase64String(rawData),
				GameData.BrandNewItemCnt).Send(r => {
				UI.Appear<PictorialMakingRewardPanel>(p => {
					p.Init(r.rewards, RewardFromType.PictorialShot, tex, r.ptUrl);
				}, null, panel => {
					UI.UnblockInput();
					UI.RemovePanelInStack(this);
				}, false);
			});
		});

		StartCoroutine(shooting);
	}

	private void SetBackground(string bgName)
	{
		// Reloading is skipped when the same background is requested again. Otherwise the old
		// child is destroyed first, so only one background sits under _areaBackground.
		if(bgName != this.bgName)
		{
			DisposeBackground();
			GameObject background = UnityEngine.Object.Instantiate(CachedAsset.instance.GetAssetNow<GameObject>(AssetWhere.AssetBundle, bgName));
			Util.SetParentNoPreservingLocalTransform(background.transform, _areaBackground);
			background.transform.localPosition = Vector3.zero;

			// Both children are optional: a "bg" child is resized to 1920 by 1920, and a "blur"
			// child is hidden when present.
			if(background.transform.Find("bg") != null)
				background.transform.Find("bg").GetComponent<RectTransform>().sizeDelta = new Vector2(1920, 1920);

			if(background.transform.Find("blur") != null)
				background.transform.Find("blur").gameObject.SetActive(false);

			this.bgName = bgName;
		}
	}

	private void DisposeBackground()
	{
		// Only the first child is destroyed, which matches SetBackground keeping at most one.
		if (_areaBackground.childCount > 0)
			GameObject.Destroy(_areaBackground.GetChild(0).gameObject);
		bgName = null;
	}

	public void OnClickRotateLeftBackground()
	{
		_studioContext.background.OnClickRotateLeft();
	}
	public void OnClickRotateRightBackground()
	{
		_studioContext.background.OnClickRotateRight();
	}
}
