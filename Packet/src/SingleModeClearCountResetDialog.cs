/*
 * Dialog for resetting the single-mode clear count: Init shows the price for the current reset
 * count and the resets left out of maxCnt, clamped at zero. OnClickReset calls the stored handler,
 * then closes the dialog.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class SingleModeClearCountResetDialog : ModalPanel
{
	[SerializeField]
	private Text _labelCost;

	[SerializeField]
	private Text _labelResetCnt;

	private Action onClickResetHandler;

	public void Init(int resetCnt, int maxCnt, Action onClickResetHandler)
	{
		this.onClickResetHandler = onClickResetHandler;
		_labelCost.text = string.Format(ST.Get("format_digitGrouping"), Def.singleModeDefinition.GetClearResetPrice(resetCnt));
		_labelResetCnt.text = string.Format(ST.Get("SingleModeClearCountResetRemainFormat"), Mathf.Max(0, maxCnt - resetCnt), maxCnt);
	}

	public void OnClickReset()
	{
		onClickResetHandler.CallIfNotNull();
		UI.Disappear(this, null, true);
	}
}
