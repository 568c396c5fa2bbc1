/*
 * Shows a daily gift panel: a list of reward entries marked received up to the count reached by
 * the current experience, an experience slider with text, and a countdown to the period's end.
 * RefreshUI rebuilds the list and starts the countdown, whose expiry callback reads the account's
 * current gift experience and calls RefreshUI again. SetExp updates the bar after a gain and plays
 * the animation on the newest reward entry reached. The audio clips are static, so the first Awake
 * loads them and later instances reuse them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DailyMissionGiftTemplate : MonoBehaviour
{
	[SerializeField]
	private RemainTimeCounter _remainTimeCounter;

	[SerializeField]
	private ListItemSource _rewardItems;

	[SerializeField]
	private Slider _sliderExp;

	[SerializeField]
	private Text _textRewardExp;

	[SerializeField]
	private AudioSource _audioSource;

	private static AudioClip _clipExpGain;

	private static AudioClip _clipRewardGet;

	private void Awake()
	{
		_audioSource.mute = GameData.GameSettings.EFSMute;
		_audioSource.volume = GameData.GameSettings.EFSVolume;
		// Each bound item gets its data and a callback, so it can play the reward sound through
		// this panel's AudioSource.
		_rewardItems.Binder = delegate(int index, ListItemContext gameObject, object dataObject)
		{
			WeeklyRewardListItemContext context = gameObject as WeeklyRewardListItemContext;
			context.data = (WeeklyRewardListItemContext.DataPrototype)dataObject;
			context.onWeeklyRewardGetSound = PlayWeeklyRewardEnableSound;
		};
		if ((UnityEngine.Object)_clipExpGain == (UnityEngine.Object)null)
		{
			_clipExpGain = MonoSingleton<CachedAsset>.instance.GetAssetNow<AudioClip>(AssetWhere.Resource, "Sound/TournamentLoseBip", true);
		}
		if ((UnityEngine.Object)_clipRewardGet == (UnityEngine.Object)null)
		{
			_clipRewardGet = MonoSingleton<CachedAsset>.instance.GetAssetNow<AudioClip>(AssetWhere.Resource, "Sound/TournamentWinJump", true);
		}
	}

	private void PlayWeeklyRewardEnableSound()
	{
		_audioSource.PlayOneShot(_clipRewardGet);
	}

	private void SetWeeklyRewardExp(int value)
	{
		int dailyGiftExpTot = Def.missionDefinition.dailyGiftExpTot;
		_sliderExp.maxValue = dailyGiftExpTot;
		// Only the slider is clamped; the text shows the raw value, so value 130 with total 100
		// gives a full bar and the text shows 130 and 100.
		_sliderExp.value = Mathf.Min(value, dailyGiftExpTot);
		_textRewardExp.text = string.Format(ST.Get("formatWeeklyRewardExp"), value, dailyGiftExpTot);
	}

	public void RefreshUI(int exp, DateTime expireThisPeriod)
	{
		List<CMissionDefinition.CMissionDailyRewardPrototype> dailyReward = Def.missionDefinition.dailyReward;
		_rewardItems.Clear();
		int receivedRewardCntByExp = Def.missionDefinition.GetReceivedRewardCntByExp(exp);
		// Entries whose index is below the received count are marked received, so a count of 2
		// marks indices 0 and 1.
		for (int i = 0; i < dailyReward.Count; i++)
		{
			_rewardItems.Add(new WeeklyRewardListItemContext.DataPrototype
			{
				reward = dailyReward[i].reward,
				isReceived = (i < receivedRewardCntByExp)
			});
		}
		SetWeeklyRewardExp(exp);
		_remainTimeCounter.Init(expireThisPeriod, delegate(TimeSpan span, Text t)
		{
			t.text = string.Format(ST.Get("remainTimeStringFormat"), ST.GetFormattedRemainTime(span));
		}, delegate
		{
			DailyGiftExp currentDailyGiftExp = GameData.Account.GetCurrentDailyGiftExp();
			RefreshUI(currentDailyGiftExp.value, currentDailyGiftExp.expire);
		}, true);
	}

	public void SetExp(int prevExp, int exp)
	{
		int receivedRewardCntByExp = Def.missionDefinition.GetReceivedRewardCntByExp(prevExp);
		int receivedRewardCntByExp2 = Def.missionDefinition.GetReceivedRewardCntByExp(exp);
		// The animation plays only when the gain crosses a reward threshold; index count minus one
		// is the last entry now reached.
		if (receivedRewardCntByExp != receivedRewardCntByExp2)
		{
			WeeklyRewardListItemContext.DataPrototype obj = (WeeklyRewardListItemContext.DataPrototype)_rewardItems[receivedRewardCntByExp2 - 1];
			obj.ctx.PlayWeeklyRewardAnim();
		}
		SetWeeklyRewardExp(exp);
	}

	public Transform GetSliderTransfrom()
	{
		return _sliderExp.transform;
	}

	public List<Transform> GetRewardTransforms(int prevGetRewardCnt, int curGetRewardCnt)
	{
		List<int> list = new List<int>();
		// The second argument is used as a count of indices starting at prevGetRewardCnt, so 1 and
		// 2 give items 1 and 2.
		for (int i = 0; i < curGetRewardCnt; i++)
		{
			list.Add(prevGetRewardCnt + i);
		}
		List<Transform> transforms = new List<Transform>();
		foreach (int item in list)
		{
			WeeklyRewardListItemContext.DataPrototype obj = (WeeklyRewardListItemContext.DataPrototype)_rewardItems[item];
			transforms.Add(obj.ctx.transform);
		}
		return transforms;
	}
}
