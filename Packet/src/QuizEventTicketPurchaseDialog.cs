/*
 * Shows a modal that offers to refill the tickets of one quiz event. Init fills the labels from
 * the ticket definition and shows only the icon under _ticketIconRoot that matches the event's
 * type. OnClickPurchase checks that the player can pay before it sends the purchase request, and
 * it closes the dialog when the reply arrives. Init must run before either click handler, because
 * both handlers read the fields it sets.
 */
using UnityEngine;

// チケット補充ダイアログのパネル

public class QuizEventTicketPurchaseDialog : ModalPanel
{
	[SerializeField] UnityEngine.UI.Text	_labelContent;
	[SerializeField]UnityEngine.UI.Text		_labelTicketCnt;
	[SerializeField] UnityEngine.UI.Text	_labelTicketPrice;

	[SerializeField] Transform	_ticketIconRoot;

	protected string eventId;
	protected CEventDefinition.EventTicketPrototype ticketInfo;
	protected PanelContext	prevPanel;

	/// <summary>
	/// When this is true, the dialog was opened because of a not-enough-tickets message, so closing
	/// it also closes prevPanel.
	/// </summary>
	protected bool byNotEnoughMsg;

	public void Init(string eventId, CEventDefinition.EventTicketPrototype ticketInfo, bool byNotEnoughMsg, PanelContext prevPanel)
	{
		this.eventId	= eventId;
		this.ticketInfo = ticketInfo;
		this.prevPanel	= prevPanel;

		this.byNotEnoughMsg	= byNotEnoughMsg;
		if (byNotEnoughMsg)
		{
			_labelContent.text	= ST.Get("QuizEventTicketPurchaseContent_ByNotEnoughMsg");
		}
		else
		{
			_labelContent.text	= ST.Get("QuizEventTicketPurchaseContent_ByPlusBtn");
		}

		_labelTicketCnt.text	= "x " + ticketInfo.dayGetTicket.ToString();
		_labelTicketPrice.text	= "x " + ticketInfo.resetTicketPrice.actual.ToString();

		QuizEventType type		= Def.eventDefinition.events[eventId].type;
		for (int i = 0; i < this._ticketIconRoot.childCount; i++)
		{
			Transform child	= this._ticketIconRoot.GetChild(i);
			// An icon child is shown only when its GameObject name equals the enum name of the
			// event type, so the children must be named after QuizEventType values.
			child.gameObject.SetActive(type.ToString() == child.name);
		}
	}


	// タップボタンの処理
	public void OnClickPurchase()
	{
		// If EnsureAssetEnough returns false, no request is sent and the dialog stays open.
		if(GameData.EnsureAssetEnough(ticketInfo.resetTicketPrice.currency, ticketInfo.resetTicketPrice.actual))
		{
			new Packet.QuizEventTicketPurchase(eventId).Send(
				delegate(Packet.QuizEventTicketPurchase.ReceiveData data)
				{
					UI.Disappear(this);
				}
			);
		}
	}

	public void OnClickClose()
	{
		UI.Disappear(this);
		if (byNotEnoughMsg) {
			UI.Disappear(prevPanel);
		}
	}
}
