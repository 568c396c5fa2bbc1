/*
 * Shows the gem price with digit grouping and, on reset, closes itself and runs the caller's
 * callback, but only when the account holds enough gems.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

// confirms resetting the audition play count for a gem price
public class AuditionClearCountResetDialog : ModalPanel
{
	[SerializeField] Text _textPrice;

	private int price;
	private Action onReset;

	public void Init(int price, Action onReset)
	{
		this.price = price;
		this.onReset = onReset;
		_textPrice.text = ST.GetDigitGroupingNumber(price);
	}

	public void OnClickReset()
	{
		// When EnsureAssetEnough fails, the dialog stays open and the callback is not run.
		if (!GameData.EnsureAssetEnough(RewardType.gem, price))
			return;
		UI.Disappear(this);
		onReset.CallIfNotNull();
	}
}
