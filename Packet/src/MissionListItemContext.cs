/*
 * A mission row: setting Data reads the mission's definition and its current state from GameData
 * and shows title, progress text and bar, the first reward, and one of receive, go or completed.
 * Receiving sends a reward request and, on reply, opens the reward panel and reports index and key
 * through onClickReceiveReward. Go only reports them through onClickGo.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

// A mission: its title, progress and reward, with a button to receive the reward or to go where it is done.
public class MissionListItemContext : ListItemContext
{
	public class DataPrototype
	{
		public string missionKey;
	}

	[SerializeField]
	Text _title;
	[SerializeField]
	Text _progress;
	[SerializeField]
	Image _progressBar;
	[SerializeField]
	UIItemIconBase _rewardIcon;
	[SerializeField]
	Button _receiveBtn;
	[SerializeField]
	Button _goBtn;
	[SerializeField]
	GameObject _completed;

	public int Idx;
	public Action<int, string> onClickReceiveReward;
	public Action<int, string> onClickGo;

	DataPrototype _data;
	public DataPrototype Data
	{
		get
		{
			return _data;
		}
		set
		{
			_data = value;
			UpdateUI();
		}
	}

	void UpdateUI()
	{
		var proto = Def.missionDefinition.missions[_data.missionKey];
		MissionStateInfo state = GameData.MissionInfo.GetMissionState(_data.missionKey);

		// The title's format takes the total target, so e.g. "Win {0} times" reads with totVal.
		_title.text = string.Format(ST.GetMissionST(proto.titleST), state.totVal);
		_progress.text = string.Format("{0}/{1}", state.curVal, state.totVal);
		// curVal 3 of totVal 5 fills 0.6; totVal 0 gives an empty bar rather than dividing by
		// zero.
		_progressBar.fillAmount = state.totVal > 0 ? (float)state.curVal / state.totVal : 0f;
		_rewardIcon.gameObject.SetActive(!state.rewards.IsNullOrEmpty());
		if (!state.rewards.IsNullOrEmpty())
		{
			// Only the first reward is shown, even when the state lists several.
			_rewardIcon.Set(state.rewards[0], null, false, RewardFromTypeOf(proto));
		}
		// At most one of the three shows: receive for Receivable, go for NotReceivable, the mark
		// for Completed; any other state shows none.
		_receiveBtn.gameObject.SetActive(state.state == MissionState.Receivable);
		_goBtn.gameObject.SetActive(state.state == MissionState.NotReceivable);
		_completed.SetActive(state.state == MissionState.Completed);
	}

	static RewardFromType RewardFromTypeOf(CMissionDefinition.CMissionPrototype proto)
	{
		// Daily-tab missions count as daily rewards; every other tab counts as grow.
		return proto.tab == CMissionDefinition.MissionTabType.daily ? RewardFromType.daily_mission : RewardFromType.grow_mission;
	}

	public void OnClickReceive()
	{
		// Key, index and reward source are read before the request so the reply uses this tap's
		// values even if the row is rebound meanwhile.
		string missionKey = _data.missionKey;
		int idx = Idx;
		var fromType = RewardFromTypeOf(Def.missionDefinition.missions[missionKey]);
		new Packet.MissionRewardGet(missionKey).Send(r =>
		{
			UI.Appear<SimpleRewardGetPanel>(p => p.Init(r.rewards, fromType, true));
			// The reward panel is requested first, then the list is told which index and key were
			// received.
			onClickReceiveReward.CallIfNotNull(idx, missionKey);
		});
	}

	public void OnClickGo()
	{
		onClickGo.CallIfNotNull(Idx, _data.missionKey);
	}
}
