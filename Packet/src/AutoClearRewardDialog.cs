/*
 * Shows auto-clear rewards as a list that fills one row per second, scrolling to follow new rows,
 * and shows the close button only when the list is full. Init clears the list and starts the fill
 * coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AutoClearRewardDialog : ModalPanel {
	[SerializeField] private Text _labelTitle;
	[SerializeField] private ListItemSource items;
	[SerializeField] private GameObject _closeBtnObj;

	private bool complete;

	/// <summary>
	/// Returning true without calling the base consumes the back press, so the dialog cannot be
	/// closed until all rows are added.
	/// </summary>
	public override bool OnHardwareBack(System.Action action = null) {
		if (complete) {
			return base.OnHardwareBack(action);
		}
		return true;
    }

	protected override void Awake() {
		base.Awake();
		// Every row object is expected to be an AutoClearRewardsListItemContext.
		items.Binder = (index, gameObject, dataObject) => {
			(gameObject as AutoClearRewardsListItemContext).data = (AutoClearRewardsListItemContext.DataPrototype)dataObject;
		};
	}

	public void Init(string title, List<List<CReward>> rewards) {
		items.Clear();
		_labelTitle.text = title;
		_closeBtnObj.SetActive(false);
		complete = false;
		StartCoroutine(_AddListItemAnim(rewards));
    }

	private IEnumerator _AddListItemAnim(List<List<CReward>> rewards) {
		// Scrolling is off during the fill so the user cannot drag against the automatic scroll.
		items.transform.parent.GetComponent<ScrollRect>().enabled = false;
		items.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, 650f);
		for (int i = 0; i < rewards.Count; i++) {
			items.Add(new AutoClearRewardsListItemContext.DataPrototype(i, rewards[i]));
			// Past the first three rows the list eases upward; for example, row 4 moves it to 760
			// + cellHeight + startPadding.
			if(i >= 3) {
				var prevPosY = items.GetComponent<RectTransform>().anchoredPosition.y;
				var afterPos = 760f + (i - 3) * items.GetComponent<UIGridEx>().cellHeight + items.GetComponent<UIGridEx>().startPadding;
				Util.RollUp(this, 0.25f, prevPosY, afterPos, v => items.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, v), null, Util.EasedInOutValue);
			}
			yield return new WaitForSeconds(1f);
		}
		items.transform.parent.GetComponent<ScrollRect>().enabled = true;
		_closeBtnObj.SetActive(true);
		complete = true;
    }
}
