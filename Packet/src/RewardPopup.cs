/*
 * Shows a single reward in a one-item list and, when animated, grants it and plays the effect
 * canvas animation. The binder reads fromType when it runs, so InitAfterAppear stores fromType
 * before adding the reward. The reward is granted only in _StartAnimation, after the optional
 * delay.
 */
using UnityEngine;

class RewardPopup : PanelContext
{
	[SerializeField]
	public ListItemSource _items;

	CReward reward;
	RewardFromType fromType;

	protected override void Awake()
	{
		base.Awake();

		_items.Binder = (int index, ListItemContext gameObject, object dataObject) =>
		{
			RewardListItemContext context = gameObject as RewardListItemContext;
			context.data = new RewardListItemContext.DataPrototype(dataObject as CReward, false, fromType);
		};
	}

	public void InitAfterAppear(CReward reward, RewardFromType fromType)
	{
		_items.Clear();

		this.reward = reward;
		this.fromType = fromType;

		_items.Add(reward);
	}

	public void StartAnimation(float afterSec = 0f, bool closeAfterAnimation = true)
	{
		StartCoroutine(_StartAnimation(afterSec, closeAfterAnimation));
	}

	System.Collections.IEnumerator _StartAnimation(float afterSec, bool closeAfterAnimation)
	{
		if (afterSec > 0)
			yield return new WaitForSeconds(afterSec);
		
		// The reward is granted here, before the animation, so each call to StartAnimation grants
		// it again.
		CReward.ApplyReward(reward, fromType);
		UI.instance.effectCanvas.StartAnimation(reward, gameObject, true, () =>
			{
				if (closeAfterAnimation)
					UI.Disappear(this);
			});
	}
}
