/*
 * Shows the total count of new messenger messages on a badge loaded from a prefab, and hides the
 * badge at zero. It listens for received messages only while enabled, and recounts on each enable
 * and each incoming message.
 */
using UnityEngine;

public class MessengerBadgeScript : MonoBehaviour, OnMessengerMessageRecievedListener {
	[SerializeField] private PrefabLoader _helperAlarmLoader;
	private HelperAlarmScript _badge = null;

	void Awake() {
		this._helperAlarmLoader.EnsureLoad();
		// The badge is loaded in Awake so that it exists before OnEnable calls UpdateLabel.
		this._badge = this._helperAlarmLoader.GetObject<HelperAlarmScript>();
	}

	void OnEnable() {
		MessengerManager.AddBadgeControlListener(this);
		UpdateLabel();
	}

	void OnDisable() {
		MessengerManager.RemoveBadgeControlListener(this);
	}

	public void OnMessageReceived(string friendId, CMessengerTalkElem talkElem) {
		UpdateLabel();
	}

	private void UpdateLabel() {
		int totalCnt = MessengerManager.GetTotalNewMsgCnt();
		if (totalCnt > 0) {
			this._badge.gameObject.SetActive(true);
			this._badge.SetText(totalCnt);
		} else {
			this._badge.gameObject.SetActive(false);
		}
	}
}
