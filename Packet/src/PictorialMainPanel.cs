/*
 * Shows the player's stored pictorials as a snapping list of slots, along with ticket and money
 * counts, the current topic's description and a countdown to the topic's end. Init runs on appear,
 * on uncover from an opaque full-screen panel, and on uncover with a modal. It first starts
 * RefreshList, which sends a server request and then has PictorialManager load the textures, and
 * then runs UpdateUI synchronously. Textures handed to slots are kept in a list and destroyed at
 * the start of the next refresh. Snap-end events track the centred slot and enable or disable the
 * prev and next buttons.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

//분위기 메인
public class PictorialMainPanel : PanelContext {
	#region serialize fields
	[SerializeField] private Text _pictorialTicket;
	[SerializeField] private Text _pictorialMoney;
	[SerializeField] private Text _pictorialConcept;
	[SerializeField] private RemainTimeCounter _remainTime;
	[SerializeField] public ListItemSource _items;
	[SerializeField] private Button _prevBtnObj;
	[SerializeField] private Button _nextBtnObj;
	[SerializeField] private Transform _btnHistory;
	[SerializeField] public GameObject _loadingImage;
	[SerializeField] private GameObject _areaHistoryRewardBadge;
	[SerializeField] private Text _textHistoryRewardBadge;
	#endregion

	/// <summary>
	/// Index of the centred slot. RefreshList resets it to 0, OnSnapEnd sets it from the grid, and
	/// the prev and next buttons step from it.
	/// </summary>
	int currentIndex;
	UIGridSnapEx _grid;

	/// <summary>
	/// Textures given to slot items during the last refresh, owned here until DestroyTextures runs
	/// on the next refresh.
	/// </summary>
	List<Texture2D> textures = new List<Texture2D>();
	/// <summary>
	/// Key used to add and remove the overlay marker on the history button.
	/// </summary>
	const string historyRewardGettable = "HistoryRewardGettable";

	protected override void Awake() {
		base.Awake();
		// Each list entry is initialised from its Data and routes its clicks to OnClickSlot.
		_items.Binder = (int index, ListItemContext gameObject, object dataObject) => {
			var item = gameObject as PictorialMyItemContext;
			item.Init(dataObject as PictorialMyItemContext.Data);
			item.OnClickHandler = OnClickSlot;
		};
		_grid = _items.GetComponent<UIGridSnapEx>();
		_grid.onSnapEndHandler = OnSnapEnd;
	}

	protected override void OnAppearStart(){
		base.OnAppearStart();
		_loadingImage.SetActive(false);
		Init ();
	}

	/// <summary>
	/// RefreshList returns before its request completes, so the topic text and timer are set before
	/// the slots arrive.
	/// </summary>
	private void Init(){
		RefreshList ();
		UpdateUI ();
	}

	protected override void OnAppearFinish(){
		base.OnAppearFinish ();
		TurnoffOverlayIfNeeded();
	}

	protected override void OnCovered(bool keepActivity)
	{
		base.OnCovered(keepActivity);

		if (!keepActivity) {
			TurnoffOverlayIfNeeded();
		}
	}

	protected override void OnUncoverStart(bool fromOpaqueFullScreen)
	{
		base.OnUncoverStart(fromOpaqueFullScreen);

		if (fromOpaqueFullScreen) {
			_loadingImage.SetActive(false);
			Init ();
		}
	}

	protected override void OnUncoverFinish(bool fromOpaqueFullScreen)
	{
		base.OnUncoverFinish(fromOpaqueFullScreen);

		if (fromOpaqueFullScreen) {
			TurnoffOverlayIfNeeded();
		}
	}

	protected override void OnDisappearFinish() {
		base.OnDisappearFinish();
		OverlayIconManager.Instance.RemoveAllMarkersInPanel(this);
	}

	protected override void OnUncoverWithModal(PanelContext parentModalContext)
	{
		base.OnUncoverWithModal(parentModalContext);
		Init();
	}

	/// <summary>
	/// Only removes the history marker, and only while a tutorial is running.
	/// </summary>
	private void TurnoffOverlayIfNeeded()
	{
		if (TutorialManager.Instance.CurrentRunningTutorial != null)
		{
			SetOverlayHistoryRewardGettable(false);
		}
	}

	public override bool IsLogicalMasterPanel() {
		return true;
	}

	protected override IEnumerator InitLazyLoad(bool appearing) {
		yield return null;
	}

	void DestroyTextures() {
		for (int i = 0; i < textures.Count; i++)
			UnityEngine.Object.Destroy(textures[i]);
		textures.Clear();
	}
		
	void UpdateUI() {
		var topicSchedule = Def.pictorialDefinition.GetAppliedTopicSchedule();
		var topic = Def.pictorialDefinition.topics[topicSchedule.topic];

		_pictorialConcept.text = ST.GetPictorialST(topic.desc);
		// The countdown targets the schedule's end plus five seconds. On expiry it shows zero and
		// calls UpdateUI again, which reads the schedule then in effect and restarts the timer,
		// then re-runs InitBackground.
		_remainTime.Init (topicSchedule.dateTo.AddSeconds(5),
			(span, t) => t.text = ST.GetFormattedRemainTime(span, "00:00"),
			(t) => {
				t.text = ST.GetFormattedRemainTime(TimeSpan.Zero, "00:00");
				UpdateUI();
				InitBackground(); 
			}, true);
		
		_bgName = topic.bg;	
	}

	public override void InitBackground()
	{
		base.InitBackground();

		// If present, the "bg" child is resized to a 1920x1920 square and the "blur" child is
		// hidden.
		if (PanelContext._bg.transform.Find("bg") != null) {
			PanelContext._bg.transform.Find ("bg").GetComponent<RectTransform> ().sizeDelta = new Vector2 (1920, 1920);
		}

		if ( PanelContext._bg.transform.Find ("blur") != null) {
			PanelContext._bg.transform.Find ("blur").gameObject.SetActive (false);
		}

		Util.SetShowBgEffect (PanelContext._bg, false);
	}
		
	void RefreshList() {
		currentIndex = 0;
		_items.Clear ();
		DestroyTextures();
		// Input stays blocked, and the loading image stays shown, until both the list request and
		// the texture loading finish.
		_loadingImage.SetActive(true);
		_pictorialTicket.text = ST.GetDigitGroupingNumber(GameData.Account.ptTicket);
		_pictorialMoney.text = ST.GetDigitGroupingNumber(GameData.Account.ptMoney);
		UI.BlockInput ();
		new Packet.PictorialMyListGet().Send(r => {
			Singleton<PictorialManager>.instance.GetPictorials(this, r.pictorialUrls, r.reportCnts, (Dictionary<int, Pictorial> pictorials) => {
				var itemData = new PictorialMyItemContext.Data();
				// Builds one entry per storage slot. A slot whose report count reaches
				// banReportCritic becomes a banned entry with no texture, even if a texture
				// loaded. For example, with banReportCritic 3 and reportCnts[2] = 3, slot 2 is
				// banned. A slot with both a URL and a loaded pictorial gets its texture, and
				// every other slot is empty.
				for(int i = 0; i < GameData.PictorialStorageCnt; i++) {
					if(r.reportCnts.ContainsKey(i) && r.reportCnts[i] >= Def.pictorialDefinition.banReportCritic)
						itemData = new PictorialMyItemContext.Data(i, true, null, GameData.RepresentPictorialIdx == i, r.pictorialUrls[i]);
					else if(r.pictorialUrls.ContainsKey(i) && pictorials.ContainsKey(i)){
						itemData = new PictorialMyItemContext.Data(i, false, pictorials[i].texture, GameData.RepresentPictorialIdx == i, r.pictorialUrls[i]);
						textures.Add(pictorials[i].texture);
					}
					else
						itemData = new PictorialMyItemContext.Data(i);
					_items.Add(itemData);
				}
				// Centres on the represent pictorial when one is set (index above -1). Otherwise
				// it uses currentIndex, which is 0 here.
				_grid.MoveCenterByIndex(GameData.RepresentPictorialIdx > -1 ? GameData.RepresentPictorialIdx : currentIndex);
				_loadingImage.SetActive(false);
				UI.UnblockInput ();
			});
		}, (ec, es) => {
			// Unblocks input on request failure so the panel is not left frozen.
			UI.UnblockInput();
			return false;
		});

		// The history reward badge is set at once from local data and does not wait for the
		// request.
		bool rewardGettable = GameData.IsPictorialAppraisedRewardReceivable();
		_areaHistoryRewardBadge.SetActive(rewardGettable);
		if (rewardGettable) {
			_textHistoryRewardBadge.text = GameData.GetPictorialAppraisedRewardCnt().ToString();
		}
	}

	public void OnClickSlot(PictorialMyItemContext.Data data) {
		UI.Appear<PictorialSelectPanel> (p => p.Init(data));
	}

	public void OnClickShop(){
		UI.Appear<DesignShopPanel>(p => p.Init(ShopType.nmShop, GA.PathIntoShop.None, null, null, 0));
	}

	public void OnClickAppraisalHistory() {
		SetOverlayHistoryRewardGettable(false);
		UI.Appear<PictorialAppraisalHistoryPanel> ();
	}

	public void OnClickAppraisal() {
		// Stops here if the player lacks the energy cost for an appraisal.
		if (!GameData.EnsureAssetEnough(RewardType.energy, Def.generalDefinition.energy.energyCostPictorialAppraisal))
			return;

		UI.BlockInput ();
		// The account ids of the phone contacts are sent with the candidate request.
		List<string> userIds = new List<string>();
		foreach(AuthProvider.Contact c in PhoneInterface.authProvider.contacts)
			userIds.Add(c.GetAccountId());
		
		new Packet.PictorialAppraisalCandidateListGet(userIds, false).Send(r => {
			// Input stays blocked until the appraisal panel's appear callback unblocks it.
			UI.Appear<PictorialAppraisalPanel>(p => p.Init(r, false), null, p => UI.UnblockInput() ,false);
		}, (ec, es) => {
			UI.UnblockInput();
			return false;
		});
	}

	void OnSnapEnd(){
		currentIndex = _grid.curIdx;
		UpdateByIndex (currentIndex);
	}

	public void OnClickNext(){
		// Clamped to the last slot, so with 5 items and currentIndex 4 the grid stays on slot 4.
		_grid.MoveCenterByIndex (Mathf.Min (_items.Count -1, currentIndex + 1));
	}

	public void OnClickPrev(){
		_grid.MoveCenterByIndex (Mathf.Max (0, currentIndex -1));
	}

	void UpdateByIndex(int idx){
		// Prev is disabled on the first slot and next on the last, judged by currentIndex.
		_prevBtnObj.interactable = !(currentIndex == 0);
		_nextBtnObj.interactable = !(currentIndex == _items.Count - 1);
	}

	private void SetOverlayHistoryRewardGettable(bool isGettable)
	{
		// The marker is added only when the reward is gettable and no tutorial is running; any
		// other case removes it.
		if (isGettable && TutorialManager.Instance.CurrentRunningTutorial == null)
		{
			OverlayIconManager.Instance.AddMarker(historyRewardGettable, OverlayIconType.remark, _btnHistory);
		}
		else
		{
			OverlayIconManager.Instance.RemoveMarker(historyRewardGettable);
		}
	}
}
