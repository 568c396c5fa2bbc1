/*
 * Holds the single process-wide queue of in-game notifications and decides what clicking each one
 * does. Each notification is stored under a key built from its type and parameters. The map holds
 * the data and rejects duplicates, while notis keeps the keys in arrival order for GetNotiOne. For
 * types with a tutorial definition, AddNoti either swaps the click action for a one-frame click
 * flag that tutorial code polls through CheckTutorialNotiClick, or drops the notification while a
 * prerequisite tutorial is unfinished. Init must run first, because it creates those flags.
 * NotiManager must be assigned before anything is removed or shown.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class NotiQueue
{
	private static NotiQueue instance;

	/// <summary>
	/// Types that make HasGUIDE2NotiType return true.
	/// </summary>
	private List<NotiType> GUIDE2Notis = new List<NotiType>()
	{
		NotiType.PictorialAppraisal,
		NotiType.Contest
	};

	/// <summary>
	/// Click flags keyed by the tutorial and guide identifiers from the notification definitions.
	/// Init fills this dictionary, and the tutorial click actions read from it.
	/// </summary>
	private Dictionary<string, NotiQueue.TutorialClickFlagSpinner> tutorialNotiClickManager = new Dictionary<string, NotiQueue.TutorialClickFlagSpinner>();

	private Dictionary<string, NotiQueue.DataPrototype> map = new Dictionary<string, NotiQueue.DataPrototype>();

	/// <summary>
	/// Holds the same keys as map, in the order they were added.
	/// </summary>
	private List<string> notis = new List<string>();

	public static NotiQueue Instance
	{
		get
		{
			return NotiQueue.instance;
		}
	}

	public NotiManager NotiManager
	{
		get;
		set;
	}

	/// <summary>
	/// Created eagerly, so Instance is never null.
	/// </summary>
	static NotiQueue()
	{
		NotiQueue.instance = new NotiQueue();
	}

	private NotiQueue()
	{
	}

	public void AddCollectionRewardRemainNoti(string groupId, string setId)
	{
		NotiType notiType = NotiType.CollectionRewardRemain;
		// The title and text format keys are both built from the type name, for example
		// "notiCollectionRewardRemainTitle", and each is filled with the set name.
		string str = string.Format(ST.Get(string.Concat("noti", notiType.ToString(), "Title"), null), ST.GetCostumeSetName(setId));
		string str1 = string.Format(ST.Get(string.Concat("noti", notiType.ToString()), null), ST.GetCostumeSetName(setId));
		// With group g and set s the key becomes "CollectionRewardRemain-g-s", so at most one such
		// notification is queued per group and set pair.
		NotiQueue.Instance.AddNoti(NotiType.CollectionRewardRemain, str, str1, new List<string>()
		{
			groupId,
			setId
		}, (List<string> param) => UI.Appear<CollectionViewPanel>((CollectionViewPanel p) => p.Init(groupId, string.Empty, false), null, null, true), false);
	}

	public void AddFriendRoulleteRemainNoti(CRemainMessengerReward cmr, bool showImmediately)
	{
	}

	public void AddLoginEventNoti(string eventId)
	{
		NotiType notiType = NotiType.LoginEvent;
		string eventST = ST.GetEventST(eventId, null);
		string str = ST.GetEventST(Def.eventDefinition.events[eventId].eventDescId, null);
		NotiType notiType1 = notiType;
		string str1 = eventST;
		string str2 = str;
		List<string> strs = new List<string>();
		strs.Add(eventId);
		this.AddNoti(notiType1, str1, str2, strs, (List<string> param) => UI.Appear<EventListDialog>(null, null, null, true), false);
	}

	public void AddNoti(NotiType type, Action<List<string>> onClick)
	{
		this.AddNoti(type, null, onClick);
	}

	public void AddNoti(NotiType type, string callbackId, Action<List<string>> onClick)
	{
		// A single callbackId becomes a one-element list. This yields the key "Type-callbackId",
		// the same key that GetNotiKey(type, cid) builds for RemoveNoti(type, callbackId).
		this.AddNotiWithParams(type, (callbackId == null ? null : new List<string>()
		{
			callbackId
		}), onClick, false);
	}

	public void AddNoti(NotiType type, string title, string desc, List<string> param = null, Action<List<string>> onClick = null, bool showImmediately = false)
	{
		string notiKey = this.GetNotiKey(type, param);
		// If the key is already queued, the call does nothing, so a repeated add replaces neither
		// the title nor the click action.
		if (this.map.ContainsKey(notiKey))
		{
			return;
		}
		Action<List<string>> action = onClick;
		// While the type's tutorial step is unfinished, a click only raises that step's flag and
		// fires a Running event on the main menu panel. The given onClick is not called in that
		// case.
		if (Def.notiDefinition.tutorial.ContainsKey(type))
		{
			CNotiDefinition.TutorialNotiPrototype item = Def.notiDefinition.tutorial[type];
			string str = item.tutorialNoti;
			string str1 = item.guideNoti;
			if (!StringExtentions.IsNullOrEmpty(str) && !GameData.Account.CheckTutorialDone(str))
			{
				action = (List<string> s) => {
					// The indexer throws if Init did not register str. The click parameters are
					// stored so that tutorial code can read them through GetTutorialNotiParam.
					this.tutorialNotiClickManager[str].Clicked(param);
					TutorialManager.Instance.OnPanelEventFired(this.NotiManager.mainMenuPanel, PanelEventType.Running);
				};
			}
			else
			{
				// Once the tutorial step is done or absent, the notification is dropped entirely
				// while the prerequisite preTID is still unfinished.
				string str2 = item.preTID;
				if (!GameData.Account.CheckTutorialDone(str2))
				{
					return;
				}
				// An unfinished guide step works the same way as the tutorial step. After both
				// steps are done, the original onClick is kept.
				if (!StringExtentions.IsNullOrEmpty(str1) && !GameData.Account.CheckTutorialDone(str1))
				{
					action = (List<string> s) => {
						this.tutorialNotiClickManager[str1].Clicked(param);
						TutorialManager.Instance.OnPanelEventFired(this.NotiManager.mainMenuPanel, PanelEventType.Running);
					};
				}
				else
				{
					action = onClick;
				}
			}
		}
		NotiQueue.DataPrototype dataPrototype = new NotiQueue.DataPrototype(notiKey, type, title, desc, param, action);
		this.map[notiKey] = dataPrototype;
		this.notis.Add(notiKey);
		if (showImmediately)
		{
			// This calls the manager directly and skips the active check that ShowNotis() applies.
			this.NotiManager.ShowNotis();
		}
	}

	public void AddNotiWithParams(NotiType type, List<string> param, Action<List<string>> onClick, bool showImmediately = false)
	{
		// The text key is "noti" plus the type name, and the title key adds "Title". For example,
		// NotiType.Single reads "notiSingle" and "notiSingleTitle".
		string str = ST.Get(string.Concat("noti", type.ToString()), null);
		string str1 = ST.Get(string.Concat("noti", type.ToString(), "Title"), null);
		this.AddNoti(type, str1, str, param, onClick, showImmediately);
	}

	public void AddSingleNextNoti(int chapterIdx, int npcIdx, int stageNum)
	{
		NotiType notiType = NotiType.SingleNext;
		string str = ST.Get(string.Concat("noti", notiType.ToString(), "Title"), null);
		SingleModeStagePrototype stageInfo = Def.singleModeDefinition.GetStageInfo(chapterIdx, npcIdx, stageNum);
		string npcName = ST.GetNpcName(stageInfo.npc, CSingleModeDefinition.GetStagePK(chapterIdx, npcIdx, stageNum), -1);
		// Stage 1 uses the first-encounter text and every other stage uses the "again" text. Both
		// are formatted with the NPC name.
		string str1 = (stageNum != 1 ? string.Format(ST.Get("notiSingleNextAgain", null), npcName) : string.Format(ST.Get("notiSingleNextFirst", null), npcName));
		// Passing no parameters makes the key simply "SingleNext", so only one such notification
		// can be queued at a time.
		NotiQueue.Instance.AddNoti(NotiType.SingleNext, str, str1, null, (List<string> param) => UI.Appear<SingleModePanel>(null, null, null, true), false);
	}

	public void AddSingleTutorialNoti()
	{
		NotiType notiType = NotiType.Single;
		string str = ST.Get(string.Concat("noti", notiType.ToString(), "Title"), null);
		string str1 = ST.Get(string.Concat("noti", notiType.ToString()), null);
		// The click action does nothing unless AddNoti replaces it through a tutorial definition
		// for this type.
		NotiQueue.Instance.AddNoti(NotiType.Single, str, str1, null, (List<string> param) => {
		}, false);
	}

	public void ClickForceTutorialNoti(string key)
	{
		// Throws for an unregistered key, unlike CheckTutorialNotiClick, which returns false.
		this.tutorialNotiClickManager[key].ClickedForce();
	}

	public bool CheckTutorialNotiClick(string type)
	{
		NotiQueue.TutorialClickFlagSpinner tutorialClickFlagSpinner;
		if (this.tutorialNotiClickManager.TryGetValue(type, out tutorialClickFlagSpinner))
		{
			return tutorialClickFlagSpinner.CheckClicked();
		}
		return false;
	}

	public DataPrototype GetNotiOne()
	{
		// Peeks at the oldest queued notification without removing it, and returns null when the
		// queue is empty.
		if (this.notis.Count < 1)
		{
			return null;
		}
		return this.map[this.notis[0]];
	}

	public string GetNotiKey(NotiType type, string cid)
	{
		return string.Concat(type.ToString(), "-", cid);
	}

	public string GetNotiKey(NotiType type, List<string> param = null)
	{
		// A null or empty param gives the bare type name. Otherwise each parameter is appended
		// after a dash, so LoginEvent with ["e1"] gives "LoginEvent-e1".
		if (ExtensionMethods.IsNullOrEmpty(param))
		{
			return type.ToString();
		}
		string str = type.ToString();
		foreach (string str1 in param)
		{
			str = string.Concat(str, "-", str1);
		}
		return str;
	}

	public List<string> GetTutorialNotiParam(string type)
	{
		NotiQueue.TutorialClickFlagSpinner tutorialClickFlagSpinner;
		if (this.tutorialNotiClickManager.TryGetValue(type, out tutorialClickFlagSpinner))
		{
			return tutorialClickFlagSpinner.GetParam();
		}
		return null;
	}

	public bool HasGUIDE2NotiType()
	{
		foreach (KeyValuePair<string, NotiQueue.DataPrototype> keyValuePair in this.map)
		{
			if (!this.GUIDE2Notis.Contains(keyValuePair.Value.type))
			{
				continue;
			}
			return true;
		}
		return false;
	}

	public bool HasNotiType(NotiType type)
	{
		foreach (KeyValuePair<string, NotiQueue.DataPrototype> keyValuePair in this.map)
		{
			if (keyValuePair.Value.type != type)
			{
				continue;
			}
			return true;
		}
		return false;
	}

	public void Init()
	{
		// Casts each integer from 0 through 24 to NotiType and registers a fresh flag for every
		// non-empty tutorial and guide identifier. Calling Init again replaces the existing flags,
		// which discards their state.
		for (int i = 0; i < 25; i++)
		{
			NotiType notiType = (NotiType)i;
			if (Def.notiDefinition.tutorial.ContainsKey(notiType))
			{
				CNotiDefinition.TutorialNotiPrototype item = Def.notiDefinition.tutorial[notiType];
				if (!StringExtentions.IsNullOrEmpty(item.tutorialNoti))
				{
					this.tutorialNotiClickManager[item.tutorialNoti] = new NotiQueue.TutorialClickFlagSpinner();
				}
				if (!StringExtentions.IsNullOrEmpty(item.guideNoti))
				{
					this.tutorialNotiClickManager[item.guideNoti] = new NotiQueue.TutorialClickFlagSpinner();
				}
			}
		}
	}

	private string GetMessengerRewardNotiDesc(CRemainMessengerReward cmr, CFriend friend)
	{
		string name = friend.name;
		string rewardName = cmr.reward.GetRewardName();
		return string.Format(ST.Get((cmr.reward.type == RewardType.roulette ? "notiMessengerRewardRemain_roulette" : "notiMessengerRewardRemain"), null), name, rewardName);
	}

	private string GetMessengerRewardNotiTitle(CRemainMessengerReward cmr)
	{
		return ST.Get((cmr.reward.type == RewardType.roulette ? "notiMessengerRewardRemainTitle_roulette" : "notiMessengerRewardRemainTitle"), null);
	}

	public void RemoveAllNotis()
	{
		// Clears the queue without telling NotiManager, unlike RemoveNoti.
		this.map.Clear();
		this.notis.Clear();
	}

	public void RemoveMessengerRewardRemainNoti(CRemainMessengerReward cmr)
	{
		this.RemoveNoti(NotiType.FriendRouletteRemain, new List<string>()
		{
			cmr.fromAccountId,
			cmr.id
		}, true);
	}

	public void RemoveNoti(NotiType type, string callbackId)
	{
		this.RemoveNoti(this.GetNotiKey(type, callbackId), true);
	}

	public void RemoveNoti(NotiType type, List<string> param = null, bool showOtherNoti = true)
	{
		this.RemoveNoti(this.GetNotiKey(type, param), showOtherNoti);
	}

	public void RemoveNoti(string key, bool showOtherNoti = true)
	{
		// Removing an absent key leaves both collections unchanged. NotiManager is still asked to
		// drop the card, with showOtherNoti passed through.
		this.map.Remove(key);
		this.notis.Remove(key);
		this.NotiManager.RemoveShowingCard(key, showOtherNoti);
	}

	public void ShowNotis()
	{
		// When the manager is inactive nothing is shown, and the queued items remain for a later
		// call.
		if (!this.NotiManager.isActiveAndEnabled)
		{
			return;
		}
		this.NotiManager.ShowNotis();
	}

	public void UnclickForceTutorialNoti(string key)
	{
		this.tutorialNotiClickManager[key].UnclickedForce();
	}

	public class DataPrototype
	{
		public string key;

		public NotiType type;

		public string title;

		public string desc;

		public List<string> param;

		public Action<List<string>> onClick;

		public DataPrototype(string key, NotiType type, string title, string desc, List<string> param, Action<List<string>> onClick)
		{
			this.key = key;
			this.type = type;
			this.title = title;
			this.desc = desc;
			this.param = param;
			this.onClick = onClick;
		}
	}

	/// <summary>
	/// A click flag. Clicked makes CheckClicked return true for one frame only. ClickedForce keeps
	/// it true until UnclickedForce or the end of a pending one-frame click.
	/// </summary>
	private class TutorialClickFlagSpinner
	{
		private bool clicked;

		private List<string> param;

		public TutorialClickFlagSpinner()
		{
		}

		public bool CheckClicked()
		{
			return this.clicked;
		}

		public void Clicked(List<string> param = null)
		{
			this.param = param;
			// The coroutine is started on UICoroutineExecutor's instance, because this class is
			// not a MonoBehaviour.
			MonoSingleton<UICoroutineExecutor>.instance.StartCoroutine(this.ChangeFlagOneFrame());
		}

		public void ClickedForce()
		{
			this.clicked = true;
		}

		private System.Collections.IEnumerator ChangeFlagOneFrame()
		{
			this.clicked = true;
			// Waits one frame before clearing the flag. A ClickedForce made during that frame is
			// undone by the next line.
			yield return 0;
			this.clicked = false;
		}

		public List<string> GetParam()
		{
			return this.param;
		}

		public void UnclickedForce()
		{
			this.clicked = false;
		}
	}
}
