/*
 * Shows the player's profile: level, account and character names, the avatar icon with its frame,
 * and a list of selectable frames. Picking a frame sends a change request and redraws the icon
 * when the reply arrives. The picture-change button opens the bag in icon capture mode with the
 * main avatar, retaining that avatar in the second callback passed to Appear.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;

public class ProfileChangeDialog : ModalPanel
{
	[SerializeField] private SnsProfileImageLoader _snsProfileImage;
	[SerializeField] private ListItemSource _items;
	[SerializeField] private Text _gamunLevel;
	[SerializeField] private Text _gamunName;
	[SerializeField] private Text _characterName;

	public override bool IsLogicalSubPanel()
	{
		return true;
	}

	protected override void Awake()
	{
		base.Awake();
		// Each list row receives its data and routes its click to OnClickSelectFrame.
		_items.Binder = (indexer, go, dataObject) =>
		{
			var item = go as UserFrameListItemContext;
			item.Data = dataObject as UserFrameListItemContext.DataPrototype;
			item.onClickAction = OnClickSelectFrame;
		};
	}

	private void SetAvatarIcon()
	{
		_snsProfileImage.InitWithTexture(GameData.AvatarIconManager.AvatarIconTexture, false, GameData.MyRanking, GameData.FrameId);
	}

	protected override void OnAppearStart()
	{
		base.OnAppearStart();

		_gamunLevel.text = String.Format(ST.Get("format_level"), GameData.Account.GetLev().ToString());
		_gamunName.text = GameData.Account.name;
		_characterName.text = GameData.Character.name;

		List<string> owndFrames = new List<string>();
		_items.Clear();

		// Rows are built in order: "default" first, then owned frames, then defined frames that
		// are not owned, marked false. owndFrames keeps "default" and the owned frames out of that
		// last group, so none is listed twice.
		_items.Add(new UserFrameListItemContext.DataPrototype("default", true));
		owndFrames.Add("default");

		for (int f = 0; f < GameData.UserFrames.Count; f++)
		{ // 가지고 있는 프로필 프렘
			CUserFrame userFrame = GameData.UserFrames[f];
			_items.Add(new UserFrameListItemContext.DataPrototype(userFrame.frameId, true));
			owndFrames.Add(userFrame.frameId);
		}

		foreach (var frame in Def.userFrameDefinition.frames)
		{
			if (!owndFrames.Contains(frame.Key))
				_items.Add(new UserFrameListItemContext.DataPrototype(frame.Key, false));
		}
	}

	protected override void OnDisappearFinish()
	{
		base.OnDisappearFinish();
		_snsProfileImage.Dispose();
	}

	protected override IEnumerator InitLazyLoad(bool appearing)
	{
		SetAvatarIcon();
		// The icon is set synchronously before this single yield ends the lazy load.
		yield return 0;
	}

	public void OnClickPictureChange()
	{
		LayeredAvatar avatar = AvatarManager.MainAvatar;
		UI.Appear<MyBagPanel>(
			p =>
			{
				p.IconCaptureMode = true;
				p.Init(avatar);
			},
			p =>
			{
				AvatarManager.RetainAvatar(avatar);
			},
			null, true);
	}

	public void OnClickSelectFrame(string frameId)
	{
		new Packet.UserFrameChange(frameId).Send(d =>
		{
			// The icon is redrawn only after the server confirms, so it picks up the new frame
			// then.
			SetAvatarIcon();
		});
	}
}
