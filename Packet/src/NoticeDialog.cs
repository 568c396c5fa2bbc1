/*
 * Shows a queue of notices one at a time, each with an image downloaded from its URL, a link and a
 * "don't show for a day" checkbox. Init turns on the loading indicator and starts the download,
 * and the callback assigns the texture. The hardware back key records the opt-out, removes the
 * current notice from the shared remaining list and reinitialises with the next one. Only when no
 * notices remain does the base panel close the dialog.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.Events;

public class NoticeDialog : ModalPanel
{
	[SerializeField] RawImage _texture;
	[SerializeField] GameObject _loading;

	[SerializeField] UGUICheckbox _checkDontShow1Day;

	CNoticeDefinition.NoticePrototype proto;

	Coroutine coroutine;

	List<CNoticeDefinition.NoticePrototype> remainProtos;

	protected override void OnDisappearFinish()
	{
		base.OnDisappearFinish();

		// Destroys the downloaded texture and stops any download still running when the panel
		// closes.
		if (_texture.texture != null)
			Destroy(_texture.texture);

		coroutine = null;
		StopAllCoroutines();
	}
	public void Init(CNoticeDefinition.NoticePrototype proto, List<CNoticeDefinition.NoticePrototype> remainProtos)
	{
		this.proto = proto;
		this.remainProtos = remainProtos;

		// Each notice starts with the checkbox cleared.
		_checkDontShow1Day.Value = false;

		ShowLoadingUI(true);

		coroutine = Util.RunIfAsyncRequestDone(this,
			Util.DownloadTexture(proto.imgUrl, true),
			delegate (Texture2D texture)
			{
				_texture.texture = texture;

				ShowLoadingUI(false);
			});
	}
	void ShowLoadingUI(bool isShow)
	{
		_loading.SetActive(isShow);
	}

	public override bool OnHardwareBack(System.Action action = null)
	{
		if (_checkDontShow1Day.Value)
		{
			string key = Def.noticeDefinition.GetNoticeLastViewKey(proto.id);
			int now = Util.GetCurrentUtcTimestamp();
			// Stores the current UTC timestamp in PlayerPrefs under this notice's last-view key.
			PlayerPrefs.SetInt(key, now);
		}

		// その他のお知らせ
		remainProtos.Remove(proto);

		if (!remainProtos.IsNullOrEmpty())
		{
			// remainProtos is the caller's list, shrunk in place; the next notice is always its
			// first entry.
			Init(remainProtos[0], remainProtos);
			return true;
		}
		else
		{
			return base.OnHardwareBack(action);
		}
	}

	//================================================================

	public void OnClickNotice()
	{
		int uid = GameData.Account.GetUid();
		// With addUid set and a uid of zero or more, the link gets ?puid=<uid> plus &c= holding
		// the Base64 SHA-256 of selvolorSalt prepended to that URL; otherwise the link opens as
		// is.
		if (proto.addUid && uid >= 0)
		{
			string url = proto.linkUrl + "?puid=" + uid;

			string data = Def.generalDefinition.selvolorSalt + url;
			string hash = Util.GetBase64Sha256Hash(data);

			url += "&c=" + hash;

			PhoneInterface.nativeProvider.ShowWebPage(url);
		}
		else
		{
			PhoneInterface.nativeProvider.ShowWebPage(proto.linkUrl);
		}
	}

	public void OnCheckedDontShow1Day(bool isSet)
	{
	}
}
