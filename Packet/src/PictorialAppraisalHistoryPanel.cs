/*
 * Lists appraisals of the player's portrait and lets the player claim all pending appraisal
 * rewards at once. On appear, the list is cleared and a loading indicator is shown. When the
 * appear finishes, a tutorial handler fills the list if one is set; otherwise RefreshList asks the
 * server for the history. RefreshList also runs again when the panel is uncovered and after
 * rewards are claimed.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class PictorialAppraisalHistoryPanel : ModalPanel
{
	[SerializeField]
	protected	ListItemSource				items;
	[SerializeField]
	protected	GameObject					_loading;
	[SerializeField]
	protected	UnityEngine.UI.Button		_allRewardGetBtn;

	public Action<ListItemSource> TutorialListHandler = null;

	/// <summary>
	/// The panel shows neither the status bar nor the loading cover.
	/// </summary>
	public PictorialAppraisalHistoryPanel()
	{
		_showStatusBar = false;
		_useLoadingCover = false;
	}

	public override bool IsLogicalSubPanel()
	{
		// 共通カバーは出してほしくないため
		return true;
	}

	protected override void Awake()
	{
		base.Awake();

		items.Binder = (index, gameObject, dataObject) =>
		{
			PictorialAppraisalListItemContext script = gameObject as PictorialAppraisalListItemContext;
			script.Init( dataObject as PictorialAppraisalListItemContext.Data );
		};
	}

	protected override void OnAppearStart()
	{
		base.OnAppearStart();

		items.Clear();
		_loading.SetActive( true );
	}

	protected override void OnAppearFinish()
	{
		base.OnAppearFinish();

		if (TutorialListHandler != null)
		{
			TutorialListHandler(items);
			// On the tutorial path the claim-all button stays disabled.
			_allRewardGetBtn.interactable = false;
		}
		else
		{
			RefreshList();
		}
	}

	protected override void OnDisappearFinish()
	{
		base.OnDisappearFinish();

		items.Clear();
		_loading.SetActive( false );
	}

	protected override void OnUncoverStart( bool fromOpaqueFullScreen )
	{
		base.OnUncoverStart( fromOpaqueFullScreen );
		RefreshList();
	}

	void RefreshList()
	{
		_loading.SetActive( true );
		items.Clear();
		// The button stays disabled until the response arrives, and then only turns on if GameData
		// reports a receivable reward.
		_allRewardGetBtn.interactable = false;

		Packet.PictorialAppraisedHistoryGet packet = new Packet.PictorialAppraisedHistoryGet();
		packet.Send( r =>
		{
			// リストを新しい順にソート
			List<CPictorialAppraisal> list = new List<CPictorialAppraisal>( r.appraisedHistory );
			// Entries this account has not yet claimed sort before claimed ones, and each group is
			// newest first. For example, unclaimed entries at times 5 and 9 and a claimed one at 7
			// give the order 9, 5, 7.
			list.Sort( ( a, b ) =>
			{
				// 報酬取得済みフラグ
				if( a.CheckAlreadyGetReward( GameData.Account.id ) && !b.CheckAlreadyGetReward( GameData.Account.id ) ) return 1;
				if( !a.CheckAlreadyGetReward( GameData.Account.id ) && b.CheckAlreadyGetReward( GameData.Account.id ) ) return -1;

				// 時間
				return b.GetCreatedTime().CompareTo( a.GetCreatedTime() );
			});

			// リストに反映
			foreach( CPictorialAppraisal d in list )
			{
				// Pairs each appraisal with the assessor's name looked up in the response's
				// nameMap.
				items.Add( new PictorialAppraisalListItemContext.Data(d, r.nameMap.Get(d.assessor)));
			}

			_loading.SetActive(false);
			_allRewardGetBtn.interactable = GameData.IsPictorialAppraisedRewardReceivable();
		} );
	}

	/// <summary>
	/// 称賛報酬受け取りボタン
	/// </summary>
	public void OnClickGetRewardAll()
	{
		// Sends the ids GameData reports as receivable. On the response the list is refreshed and
		// the rewards are shown in a SimpleRewardGetPanel.
		Packet.PictorialAppraisedRewardGet packet = new Packet.PictorialAppraisedRewardGet(GameData.GetPictorialAppraisedRewardReceivableIds());
		packet.Send(d =>
		{
			RefreshList();

			UI.Appear<SimpleRewardGetPanel>(
				p => p.Init(d.rewards, RewardFromType.PictorialHistory, true)
			);
		});
	}
}
