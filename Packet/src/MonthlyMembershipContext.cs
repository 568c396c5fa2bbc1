/*
 * Drives the monthly membership panel. It shows either the pre-join offer or the joined state,
 * starts the billing purchase and claims the daily reward. Both click handlers check
 * GameData.Account before acting, and a successful claim ends by calling UpdateMonthlyMembershipUI
 * so the panel is rebuilt from account state. UpdateMonthlyMembershipUI also passes itself to the
 * remaining-time counter as a callback, so the countdown can trigger a rebuild.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class MonthlyMembershipContext : MonoBehaviour
{
	[SerializeField]
	private GameObject _monthlyMembershipBeforeJoin;
	[SerializeField]
	private GameObject _monthlyMembershipAfterJoin;
	[SerializeField]
	private UnityEngine.UI.Button _monthlyRewardRecvBtn;
	[SerializeField]
	private UnityEngine.UI.Text _monthlyDesc;
	[SerializeField]
	private UnityEngine.UI.Text _textMonthlyJoinPrice;
	[SerializeField]
	private UnityEngine.UI.Text _textReceivableGemCnt;
	[SerializeField]
	private UnityEngine.UI.Text _textReceivableGemCntFormat;
	[SerializeField]
	private UnityEngine.UI.Text _textDayNum;
	[SerializeField]
	private RemainTimeCounter _remainTime;
	[SerializeField]
	private GameObject _positionDia;
	[SerializeField]
	private UIItemIconBase _costumeIcon;

	public MonthlyMembershipContext()
	{
	}

	/// <summary>
	/// The checks run in order: not joined, then not receivable. The reward request is sent only
	/// when both pass, so no request is made for a reward the local state says is unavailable.
	/// </summary>
	public void OnClickReceiveMonthlyMembershipReward()
	{
		if (!GameData.Account.IsMonthlyVipJoined())
		{
			OverlayIconManager.Instance.ShowSimpleNoticeST("NotJoinMonthlyReward");
		}
		else if (!GameData.Account.IsMonthlyVipReceivable())
		{
			OverlayIconManager.Instance.ShowSimpleNoticeST("AlreadyGetMonthlyReward");
		}
		else
		{
			(new Packet.MembershipRewardGet()).Send(new Action<Packet.MembershipRewardGet.ReceiveData>((Packet.MembershipRewardGet.ReceiveData r) => {
				// The reward notification is removed by its bare type key, because RemoveNoti is
				// given no parameters. The queue is then allowed to show the next card.
				NotiQueue.Instance.RemoveNoti(NotiType.MonthlyVipReward, null, true);
				foreach (CReward reward in r.rewards)
				{
					// Each returned reward gets its own animation aimed at _positionDia.
					UI.instance.effectCanvas.StartAnimation(reward, this._positionDia, true, null);
				}
				this.UpdateMonthlyMembershipUI();
			}), null);
		}
	}

	public void OnClickStartMonthlyMembership()
	{
		if (GameData.Account.IsMonthlyVipJoined())
		{
			OverlayIconManager.Instance.ShowSimpleNoticeST("AlreadyJoinMonthly");
		}
		else
		{
			// The join text is formatted with the daily gem count, that count times 30, and the
			// daily count again. For example, dailyGem 10 gives the arguments 10, 300, 10.
			int num = 30;
			int num2 = Def.membershipDefinition.cashMonthlyReward.dailyGem;
			int num3 = num2 * num;
			string str = ST.Get("titleMonthlyVipJoin", null);
			string str1 = string.Format(ST.Get("textMonthlyVipJoin", null), new object[] { num2, num3, num2 });
			UI.ShowMessageBox(str, str1, null, () => {
				OverlayIconManager.Instance.BlockInput(true);
				PhoneInterface.billingProvider.RequestBilling(Def.stockDefinition_c.monthlyVipPid);
			}, ST.Get("close", null), null, null, null, null, false);
		}
	}

	public void UpdateMonthlyMembershipUI()
	{
		bool flag = GameData.Account.IsMonthlyVipJoined();
		int num = Def.membershipDefinition.cashMonthlyReward.dailyGem;
		// num keeps the base daily gem count for the description texts. num1 becomes the
		// receivable amount, which a monthlyReward fever event multiplies. For example, dailyGem
		// 10 with a coefficient of 2 shows 20 as receivable, while the description still shows 10
		// and 300.
		int num1 = num;
		CEventDefinition.FeverTimePrototype appliedRewardFeverTimeEvent = Def.eventDefinition.GetAppliedRewardFeverTimeEvent();
		if (appliedRewardFeverTimeEvent != null && appliedRewardFeverTimeEvent.type == CEventDefinition.FeverTimePrototype.FeverType.monthlyReward)
		{
			num1 *= appliedRewardFeverTimeEvent.GetBonusCoeff();
		}
		this._monthlyDesc.text = string.Format(ST.Get("formatMonthlyDesc", null), num, num * 30);
		// Joined accounts pick the costume reward by their membership start time and others by the
		// synced current time. The icon therefore depends on when the membership started, not on
		// today's date.
		DateTime syncUtcNow = (!flag ? Util.SyncUtcNow : GameData.Account.mVipInfo.Value.startDtm);
		this._costumeIcon.Set(Def.membershipDefinition.GetAppliedCostumeMonthlyReward(syncUtcNow).reward, (Action)null, false, RewardFromType.MonthlyVip);
		// Exactly one of the two state roots is active at a time.
		this._monthlyMembershipBeforeJoin.SetActive(!flag);
		this._monthlyMembershipAfterJoin.SetActive(flag);
		if (!flag)
		{
			// The won price is shown only on non-iOS devices in non-Global builds. iOS devices and
			// Global builds show the dollar price.
			if (!(PhoneInterface.GetOS() == "ios") && MainScene.buildType != MainScene.BuildType.Global)
			{
				this._textMonthlyJoinPrice.text = string.Format(ST.Get("formatWon", null), Def.membershipDefinition.monthlyPrice_W);
			}
			else
			{
				this._textMonthlyJoinPrice.text = string.Format(ST.Get("formatDollar", null), Def.membershipDefinition.monthlyPrice_D);
			}
		}
		else
		{
			bool flag1 = GameData.Account.IsMonthlyVipReceivable();
			this._monthlyRewardRecvBtn.interactable = flag1;
			this._textReceivableGemCnt.text = num1.ToString();
			int monthlyVipRemainingDay = GameData.Account.GetMonthlyVipRemainingDay();
			this._textDayNum.text = string.Format(ST.Get("formatMonthlyRemainDay", null), monthlyVipRemainingDay);
			// While the reward is not receivable, the counter runs toward the next gettable time.
			// Its second callback re-runs this method, which rebuilds the whole panel.
			if (!flag1)
			{
				this._remainTime.Init(GameData.Account.GetNextMonthlyVipRewardGettableTime(), (TimeSpan span, UnityEngine.UI.Text t) => {
					UnityEngine.UI.Text localizedRemainTimeNumber = t;
					TimeSpan timeSpan = span;
					localizedRemainTimeNumber.text = ST.GetFormattedRemainTimeNumber(timeSpan, null);
				}, (UnityEngine.UI.Text t) => this.UpdateMonthlyMembershipUI(), true);
			}
		}
		// This uses the base count num, not the fever-adjusted num1.
		this._textReceivableGemCntFormat.text = string.Format(ST.Get("monthlyVipGemFormat", null), num);
	}
}
