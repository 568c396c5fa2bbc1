/*
 * Shows the mission screen as four tabs, indexed 0 to 3 for daily, grow, challenge and collect.
 * OnClickTab is the refresh path that Init, the periodic update, returning from a covering panel
 * and the reward callbacks all use. It toggles the tab and body objects, refills the chosen
 * ListItemSource through FillMissions and recounts reward alarms. FillMissions sorts keys with
 * MissionKeyComparer and keeps a CRC of the receivable keys in receivableCrc, shared by all tabs,
 * to decide when to scroll the list back to the top. Rows call back into the panel to redraw after
 * a reward or to open the screen a mission points to.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine.UI;

/// <summary>
/// ミッション
/// </summary>
public class MissionPanel : PanelContext
{
	/// <summary>
	/// タブを格納するルート
	/// </summary>
	[SerializeField]
	private GameObject		_areaTab;
	
	/// <summary>
	/// ボディを格納するルート
	/// </summary>
	[SerializeField]
	private GameObject		_areaBody;

	/// <summary>
	/// デイリーミッションのListItemSource
	/// </summary>
	[SerializeField]
	private ListItemSource	_dailyMissions;

	/// <summary>
	/// 育成ミッションのListItemSource
	/// </summary>
	[SerializeField]
	private ListItemSource  _growMissions;

	/// <summary>
	/// チャレンジミッションのListItemSource
	/// </summary>
	[SerializeField]
	private ListItemSource  _challengeMissions;

	/// <summary>
	/// ゲットミッションのListItemSource
	/// </summary>
	[SerializeField]
	private ListItemSource  _collectMissions;

	/// <summary>
	/// デイリー報酬の受取可能数表示
	/// </summary>
	[SerializeField]
	private HelperAlarmContext	_alarmDaily;

	/// <summary>
	/// 育成報酬の受取可能数表示
	/// </summary>
	[SerializeField]
	private HelperAlarmContext  _alarmGrow;

	/// <summary>
	/// チャレンジ報酬の受取可能数表示
	/// </summary>
	[SerializeField]
	private HelperAlarmContext  _alarmChallenge;

	/// <summary>
	/// ゲット報酬の受取可能数表示
	/// </summary>
	[SerializeField]
	private HelperAlarmContext  _alarmCollect;

	/// <summary>
	/// 共通プレファブのローダー
	/// </summary>
	[SerializeField]
	private PrefabLoader		_prefabLoader;

	/// <summary>
	/// 一括受取ボタン
	/// </summary>
	[SerializeField]
	private Button				_btnReceiveAll;

	/// <summary>
	/// デイリーミッションのギフトテンプレート
	/// </summary>
	private DailyMissionGiftTemplate	_dailyGiftTemplateClone;

	/// <summary>
	/// 現在のタブ
	/// </summary>
	private int				currentTab = 0;

	/// <summary>
	/// 前回の受取可能ミッションのCRC（変化したらリストを先頭に戻す）
	/// </summary>
	private int				receivableCrc = -1;

	/// <summary>
	/// 初期化
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		// Each binder casts the row to MissionListItemContext, gives it its mission data and wires
		// its receive and GO buttons back to this panel; only the daily binder also sets Idx.
		_dailyMissions.Binder = (int index, ListItemContext go, System.Object dataObject) => {
			MissionListItemContext mlic =go as MissionListItemContext;
			mlic.Idx = index;
			mlic.Data = (MissionListItemContext.DataPrototype)dataObject;
			mlic.onClickReceiveReward = OnClickReceiveReward;
			mlic.onClickGo = OnClickGo;
		};
		_growMissions.Binder = (int index, ListItemContext go, System.Object dataObject) => {
			MissionListItemContext mlic =go as MissionListItemContext;
			mlic.Data = (MissionListItemContext.DataPrototype)dataObject;
			mlic.onClickReceiveReward = OnClickReceiveReward;
			mlic.onClickGo = OnClickGo;
		};
		_challengeMissions.Binder = (int index, ListItemContext go, System.Object dataObject) => {
			MissionListItemContext mlic =go as MissionListItemContext;
			mlic.Data = (MissionListItemContext.DataPrototype)dataObject;
			mlic.onClickReceiveReward = OnClickReceiveReward;
			mlic.onClickGo = OnClickGo;
		};
		_collectMissions.Binder = (int index, ListItemContext go, System.Object dataObject) => {
			MissionListItemContext mlic =go as MissionListItemContext;
			mlic.Data = (MissionListItemContext.DataPrototype)dataObject;
			mlic.onClickReceiveReward = OnClickReceiveReward;
			mlic.onClickGo = OnClickGo;
		};

		// Loads the shared prefabs first, then takes the daily gift template that tab 0 redraws.
		_prefabLoader.EnsureLoad();
		_dailyGiftTemplateClone = _prefabLoader.GetObject<DailyMissionGiftTemplate>();
	}

	/// <summary>
	/// 論理的なマスターパネルかどうか
	/// </summary>
	/// <returns></returns>
	public override bool IsLogicalMasterPanel()
	{
		return true;
	}

	/// <summary>
	/// 定期的にUIを更新する時
	/// </summary>
	protected override void UpdateUIPeriodically()
	{
		// Redraws the current tab and all four alarms on each periodic update.
		OnClickTab( currentTab, true );
	}

	/// <summary>
	/// 覆っていたパネルが外れて復帰する時
	/// </summary>
	/// <param name="fromOpaqueFullScreen"></param>
	protected override void OnUncoverStart(bool fromOpaqueFullScreen)
	{
		base.OnUncoverStart(fromOpaqueFullScreen);
		OnClickTab( currentTab, true); // 全パネル更新
	}

	protected override void OnUncoverWithModal (PanelContext parentModalContext)
	{
		base.OnUncoverWithModal(parentModalContext);
		OnClickTab( currentTab, true); // 全パネル更新
	}

	
	/// <summary>
	/// パネルが開いた時
	/// </summary>
	public void Init()
	{
		// Clears the remembered CRC so a value from an earlier opening cannot stop the list from
		// scrolling to the top.
		receivableCrc = -1;
		// Opens the first tab, in daily, grow, challenge, collect order, that has rewards waiting,
		// falling back to daily; for example counts 0, 0, 2, 1 open tab 2.
		if (HelperAlarmUpdaters.GetDailyMissionRewardCnt() > 0)
		{
			OnClickTab(0, true);
		}
		else if (HelperAlarmUpdaters.GetGrowMissionRewardCnt() > 0)
		{
			OnClickTab(1, true);
		}
		else if (HelperAlarmUpdaters.GetChallengeMissionRewardCnt() > 0)
		{
			OnClickTab(2, true);
		}
		else if (HelperAlarmUpdaters.GetCollectMissionRewardCnt() > 0)
		{
			OnClickTab(3, true);
		}
		else
		{
			OnClickTab(0, true);
		}
	}

	/// <summary>
	/// エディタから設定するOnClickTab
	/// </summary>
	public void OnClickTabEditor(int tabNum)
	{
		// Tab buttons pass false, so only the chosen tab's alarm is recounted, after its list is
		// filled.
		OnClickTab(tabNum, false);
	}

	/// <summary>
	/// 画面切り替え
	/// </summary>
	/// <param name="tabNum"></param>
	private void OnClickTab(int tabNum, bool updateAllAlarms)
	{
		// With true all four alarms are recounted up front, and the per-tab alarm update in the
		// switch is skipped.
		if (updateAllAlarms)
			UpdateAllAlarms();
		// 選択されたタブだけを有効にする
		for (int i = 0; i < _areaTab.transform.childCount; ++i)
		{
			// Tab child i and body child i are paired by index, and each tab child needs Enable
			// and Disable children; a tabNum outside 0 to 3 hides every body and fills no list.
			Transform t = _areaTab.transform.GetChild(i);
			t.Find("Enable").gameObject.SetActive(i == tabNum);
			t.Find("Disable").gameObject.SetActive(!(i == tabNum));
			_areaBody.transform.GetChild(i).gameObject.SetActive(tabNum == i);
		}
		// Stored before filling so periodic refreshes, receive-all and the reward callbacks act on
		// the newly chosen tab.
		currentTab = tabNum;

		switch ( tabNum ) {
		case 0: {
			// The daily tab also redraws the gift template with the account's current daily gift
			// exp value and expiry.
			DailyGiftExp exp = GameData.Account.GetCurrentDailyGiftExp();
			_dailyGiftTemplateClone.RefreshUI( exp.value, exp.expire );
			FillMissions( _dailyMissions, CMissionDefinition.MissionTabType.daily );
			if( !updateAllAlarms ) _alarmDaily.UpdateCnt();
			break;
		}
		case 1: {
			FillMissions( _growMissions, CMissionDefinition.MissionTabType.grow );
			if( !updateAllAlarms ) _alarmGrow.UpdateCnt();
			break;
		}
		case 2: {
			FillMissions( _challengeMissions, CMissionDefinition.MissionTabType.challenge );
			if( !updateAllAlarms ) _alarmChallenge.UpdateCnt();
			break;
		}
		case 3: {
			FillMissions( _collectMissions, CMissionDefinition.MissionTabType.collect );
			if( !updateAllAlarms ) _alarmCollect.UpdateCnt();
			break;
		}
		}
	}

	/// <summary>
	/// すぐにUIを更新する(ミッション報酬収集とか)
	/// </summary>
	private void UpdateAllAlarms()
	{
		_alarmDaily.UpdateCnt();
		_alarmGrow.UpdateCnt();
		_alarmChallenge.UpdateCnt();
		_alarmCollect.UpdateCnt();
	}

	/// <summary>
	/// ミッションのリストを埋める。
	/// </summary>
	/// <param name="target"></param>
	/// <param name="missionTabType"></param>
	private void FillMissions(ListItemSource target, CMissionDefinition.MissionTabType missionTabType)
	{
		// The list is rebuilt from scratch on every call.
		target.Clear();
		List<string> mkeys = Def.missionDefinition.GetCurrentAppliedMissionKeys( missionTabType );
		mkeys.Sort(new MissionKeyComparer());
		StringBuilder sb = new StringBuilder();
		for (int i = 0; i < mkeys.Count; i++) {
			string mkey = mkeys[i];
			var mstate = GameData.MissionInfo.GetMissionState(mkey);

			// Receivable keys are concatenated in sorted order with no separator; the CRC below is
			// taken of that string.
			if (mstate.state == MissionState.Receivable)
			{
				sb.Append(mkey);
			}

			// On the daily tab Achieved missions are left out of the list; other tabs list every
			// applied mission.
			if (missionTabType == CMissionDefinition.MissionTabType.daily &&
				(int)mstate.state == (int)MissionState.Achieved)
				continue;

			target.Add (new MissionListItemContext.DataPrototype () { missionKey = mkey });
		}

		// Because receivableCrc is shared by all tabs, switching tabs also compares against the
		// other tab's value; for example receivable keys a and b give the CRC of ab, and if only b
		// stays receivable the CRC of b is compared and the list jumps to the top.
		var crc = CRC32.Calc(sb.ToString());
		if (receivableCrc != crc)
		{
			var sct = target.GetComponent<RectTransform>();
			// Moves the list's RectTransform back to y 0 while keeping x.
			sct.transform.localPosition = new Vector2(sct.transform.localPosition.x, 0);
		}
		receivableCrc = crc;
		// 全部受取ボタンの状態
		_btnReceiveAll.interactable = GameData.MissionInfo.GetMissionRewardsCntByType(missionTabType) > 0;
	}

	/// <summary>
	/// 報酬受取ボタンを押した時
	/// </summary>
	/// <param name="idx"></param>
	/// <param name="mkey"></param>
	private void OnClickReceiveReward(int idx, string mkey)
	{
		// Redraws only the current tab and recounts only its alarm.
		OnClickTab(currentTab,false);
	}

	/// <summary>
	/// 受取可能なすべてのミッション報酬を受け取ります。
	/// </summary>
	public void OnClickReceiveAll()
	{
		// The tab index is cast straight to MissionTabType, so tab order must match the enum's
		// order for the request to target the shown tab.
		new Packet.MissionRewardGetAll((CMissionDefinition.MissionTabType)currentTab).Send(
		r => {
			// Tab 0 reports rewards as daily_mission and every other tab as grow_mission; the done
			// callback redraws only the current tab.
			UI.Appear<SimpleRewardGetPanel>(p => p.Init(r.rewards, currentTab == 0 ? RewardFromType.daily_mission : RewardFromType.grow_mission, true), // ok
				p => OnClickTab(currentTab, false), // done(現在のタブだけ更新)
				null, true
			);
		},null);
	}

	/// <summary>
	/// GO! ボタンを押した時
	/// </summary>
	/// <param name="idx"></param>
	/// <param name="mkey"></param>
	private void OnClickGo(int idx, string mkey)
	{
		// Resolves the mission key to its code entry, whose nextStage picks the screen to open.
		CMissionDefinition.CCodePrototype ccpm = Def.missionDefinition.code[Def.missionDefinition.missions[mkey].code];
		// A mission with no next stage shows a message instead of navigating.
		if(ccpm.nextStage == null)
		{
			UI.ShowMessageBoxST("NotExistsNextStage");
			return;
		}
		// NextStage values not listed below open nothing.
		switch ( (CMissionDefinition.NextStageType)ccpm.nextStage)
		{
		case CMissionDefinition.NextStageType.collection:
		case CMissionDefinition.NextStageType.collectionAll:
			UI.Appear<CollectionPanel>();
			break;
		case CMissionDefinition.NextStageType.contest:
			UI.Appear<ContestMainPanel>();
			break;
		case CMissionDefinition.NextStageType.family:
			UI.Appear<FamilyPanel>();
			break;
		case CMissionDefinition.NextStageType.luckyBoxShop:
			UI.Appear<LuckyBoxShopPanel>();
			break;
		case CMissionDefinition.NextStageType.messenger:
			UI.Appear<MessengerPanel>();
			break;
		case CMissionDefinition.NextStageType.myBag:
			// The main avatar is captured before the bag opens and handed to RetainAvatar when the
			// bag panel's done callback runs.
			LayeredAvatar avatar = AvatarManager.MainAvatar;
			UI.Appear<MyBagPanel>((p) => p.Init(avatar),
				p => AvatarManager.RetainAvatar(avatar),
				null);
			break;
		case CMissionDefinition.NextStageType.newItemShop:
			UI.Appear<SpecialBoxPanel>();
			break;
		case CMissionDefinition.NextStageType.pictorial:
			UI.Appear<PictorialMainPanel>();
			break;
		case CMissionDefinition.NextStageType.shopGem:
			UI.Appear<AssetPurchaseDialog>(p=> p.Init(RewardType.gem));
			break;
		case CMissionDefinition.NextStageType.shopMake:
			UI.Appear<CostumeMakePanel>(p => p.Init(null, GA.PathIntoShop.None));
			break;
		case CMissionDefinition.NextStageType.shopNormal:
			UI.Appear<DesignShopPanel>(p => p.Init(ShopType.nmShop, GA.PathIntoShop.None));
			break;
		case CMissionDefinition.NextStageType.vip:
			UI.Appear<VipInfoDialog>(p => p.Init());
			break;
		case CMissionDefinition.NextStageType.worldTour:
			UI.Appear<SingleModePanel>();
			break;
		case CMissionDefinition.NextStageType.audition:
			UI.Appear<AuditionMainPanel>();
			break;
		case CMissionDefinition.NextStageType.enquete:
			UI.Appear<EnqueteMainPanel>();
			break;
		}
	}

	/// <summary>
	/// Puts Receivable missions first, then missions in any other state, then Achieved ones; equal
	/// states fall back to string comparison of the keys, and two different states that are neither
	/// Receivable nor Achieved compare as equal. Example: Receivable m2, Achieved m1 and Receivable
	/// m3 sort as m2, m3, m1.
	/// </summary>
	private class MissionKeyComparer : IComparer<string>
	{
		public int Compare(string x, string y) {
			// Mission state is read from GameData on each comparison, so the order reflects the
			// state at sort time.
			var mstx = GameData.MissionInfo.GetMissionState(x).state;
			var msty = GameData.MissionInfo.GetMissionState(y).state;
			if (mstx == msty)
			{
				return x.CompareTo(y);
			}
			else
			{
				if (mstx == MissionState.Receivable)
				{
					return -1;
				}
				else if (msty == MissionState.Receivable)
				{
					return 1;
				}
				else if (msty == MissionState.Achieved)
				{
					return -1;
				}
				else if (mstx == MissionState.Achieved)
				{
					return 1;
				}
				return 0;
			}
		}
	}
}
