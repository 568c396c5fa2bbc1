using System;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;

/// <summary>
/// Ranking panel for appraisal results. Init must run before each show, because closing the panel
/// destroys the textures and drops the list.
/// </summary>
public class PictorialAppraisalRankPanel : PanelContext {
	[SerializeField] protected ListItemSource _pictorialLists;
	[SerializeField] protected GameObject _zoomObj;
	[SerializeField] protected RawImage _zoomTex;
	[SerializeField] protected Text _title;
	[SerializeField] protected Button _boastBtn_family;
	[SerializeField] protected GameObject _boastBtn_family_remianTm;
	[SerializeField] protected GameObject _boastBtn_family_reward;
	[SerializeField] protected GameObject _boastBtn_needJoinFamily;
	[SerializeField] protected GameObject _boastBtn_needFirstGrade;
	[SerializeField] private Button _snsShareBtn;
	[SerializeField] private GameObject _snsShareRewardObj;
	[SerializeField] private Text _snsShareRewardCnt;
	[SerializeField] private PrefabLoader _snsShareCurrencyLoader;

	AsyncRequest<bool> ar;
	List<CReward> rewards;
	List<Pictorial> pictorials;
	List<PictorialUrlInfo> pictorialUrls;
	string myPictorialUrl;
	Texture2D myPictorialTex;
	bool forTutorial;
	bool isBan;

	public PictorialAppraisalRankPanel() {
		this._opaqueFullscreen = true;
		this._showStatusBar = false;
	}

	public override bool IsLogicalSubPanel() {
		return true;
	}

	protected override void Awake() {
		base.Awake();
		// Every slot of this list is a PictorialSlotItemContext; a slot tap opens the zoom view.
		_pictorialLists.Binder = (int index, ListItemContext gameObject, object dataObject) => {
			var item = gameObject as PictorialSlotItemContext;
			item.Init(dataObject as PictorialSlotItemContext.Data);
			item.OnClickHandler = OnClickSlot;
		};
	}

	protected override void OnAppearFinish() {
		base.OnAppearFinish ();
		// The zoom view always starts hidden, even if it was left open when the panel last closed.
		_zoomObj.SetActive (false);
		ShowRewardAnimation();
	}

	protected override void OnDisappearFinish()
	{
		base.OnDisappearFinish();

		DestroyTextures();
	}

	void DestroyTextures() {
		// Textures in a tutorial list are not destroyed here, only dropped.
		if(!forTutorial) {
			for(int i = 0; i < pictorials.Count; i++) {
				Pictorial p = pictorials[i];
				if(p.texture != null)
					UnityEngine.Object.Destroy(p.texture);
			}
		}
		pictorials = null;
	}
		
	/// <summary>
	/// pictorialUrls, when given, must line up by index with pictorials, since the player's own url
	/// is read at the same index. All per-show state is reset first so nothing carries over from an
	/// earlier show.
	/// </summary>
	public void Init(List<Pictorial> pictorials, string title, bool forTutorial, List<PictorialUrlInfo> pictorialUrls = null) {
		myPictorialUrl = null;
		myPictorialTex = null;
		isBan = false;
		this.forTutorial = forTutorial;
		_pictorialLists.Clear ();
		this.pictorials = pictorials;
		_title.text = title;
		for (int i = 0; i < pictorials.Count; i++) {
			var p = pictorials [i];
			_pictorialLists.Add (new PictorialSlotItemContext.Data (GetRank (i), p.texture, p.accountId, p.accountName, p.aUrl, p.ranking, p.frameId, p.IsBan()));
			// If the player's account appears more than once, the last match sets the share url,
			// texture and ban flag.
			if(p.accountId == GameData.Account.id) {
				if(pictorialUrls != null)
					myPictorialUrl = pictorialUrls[i].url;
				myPictorialTex = p.texture;
				isBan = p.IsBan();
			}
		}
		this.pictorialUrls = pictorialUrls;
		// Cleared here; the overload that takes rewards sets them after this call.
		this.rewards = null;
		RefreshFamilyBoastBtn();
		RefreshSNSShareUI();
	}

	/// <summary>
	/// Without an appraisal panel in the stack, the buttons are shown, and the family boast also
	/// needs family membership, no tutorial, urls, first place and no cooldown.
	/// </summary>
	public void RefreshFamilyBoastBtn(){		
		//분위기판정패널에서 온 경우는 자랑하기 용도가 아니다.
		if(UI.IsExistPanelInStack<PictorialAppraisalPanel>()){
			_boastBtn_family.gameObject.SetActive(false);
			_snsShareBtn.gameObject.SetActive(false);
			_boastBtn_family_reward.gameObject.SetActive(false);
			_boastBtn_needJoinFamily.SetActive(false);
			_boastBtn_needFirstGrade.SetActive(false);
		}
		else{					
			_boastBtn_family.gameObject.SetActive(true);
			_snsShareBtn.gameObject.SetActive(true);
			_boastBtn_family_reward.SetActive(false);
			_boastBtn_needJoinFamily.SetActive(false);
			_boastBtn_family_remianTm.SetActive(false);
			_boastBtn_needFirstGrade.SetActive(false);
			
			// pictorials[0] is read only after the url check passes, so an empty url list never
			// reaches it.
			_boastBtn_family.interactable = FamilyManager.IsJoinFamily() && !forTutorial && !pictorialUrls.IsNullOrEmpty() 
				&& pictorials[0].accountId == GameData.Account.id && FamilyManager.IsEnableFamilyBoastSend(BoastType.pictorial);			
			// All conditions hold except the cooldown: show the countdown, and enable the button
			// when it ends.
			if(FamilyManager.IsJoinFamily() && !forTutorial && !pictorialUrls.IsNullOrEmpty() 
				&& pictorials[0].accountId == GameData.Account.id && 
				FamilyManager.IsEnableFamilyBoastSend(BoastType.pictorial) == false){
					_boastBtn_family_remianTm.SetActive(true);
					_boastBtn_family_remianTm.GetComponentInChildren<RemainTimeCounter>().Init(
						FamilyManager.GetFamilyBoastReSendTime(BoastType.pictorial),
						(span, t) => { t.text = string.Format(ST.Get("remainTimeStringFormat"), ST.GetFormattedRemainTime(span, string.Empty)); },
						(t) => {
							_boastBtn_family.interactable = true;
							EnableFamilyBoastVtn();
						});
					_boastBtn_family_reward.SetActive(false);			
			}
			else{													
				EnableFamilyBoastVtn();
			}
		}
	}
	
	/// <summary>
	/// Reward text and hints for the family boast button. The reward label shows only while the
	/// button is interactable.
	/// </summary>
	void EnableFamilyBoastVtn(){
		_boastBtn_needJoinFamily.SetActive(false);
		_boastBtn_family_remianTm.SetActive(false);
		_boastBtn_needFirstGrade.SetActive(false);
		_boastBtn_family_reward.SetActive(_boastBtn_family.interactable);
		// The reward type's name must also be a Currency member, or Enum.Parse throws.
		_boastBtn_family_reward.GetComponentInChildren<UICurrencyIcon>(true).currency = 
			(Currency)Enum.Parse(typeof(Currency), Def.familyDefinition.boastReward[BoastType.pictorial].type.ToString());
		_boastBtn_family_reward.GetComponentInChildren<Text>(true).text = 
			Def.familyDefinition.boastReward[BoastType.pictorial].GetDisplayAmount(false, RewardFromType.FamilyBoast).ToString() + " " + ST.Get("obtainable");
		if(!_boastBtn_family.interactable){
			// When both conditions fail, the family hint wins over the first-place hint.
			if(!FamilyManager.IsJoinFamily()){
				_boastBtn_needJoinFamily.SetActive(true);
			}
			else if (pictorials[0].accountId != GameData.Account.id)
				_boastBtn_needFirstGrade.SetActive(true);
		}
	}

	public void Init(List<Pictorial> pictorials, List<CReward> rewards, string title, bool forTutorial, List<PictorialUrlInfo> pictorialUrls = null) {
		// Must come first: the three-argument Init clears rewards.
		Init(pictorials, title, forTutorial, pictorialUrls);
		this.rewards = rewards;
	}

	void ShowRewardAnimation() {
		if (!rewards.IsNullOrEmpty()) {
			UI.Appear<SimpleRewardGetPanel>(p => p.Init(rewards, RewardFromType.PictorialHistory));
		}
	}

	/// <summary>
	/// Display rank by list position. Positions 0 to 2 show 1, 2 and 3; position 3 also shows 3;
	/// positions 4 to 7 all show 5. Any other position gives -1.
	/// </summary>
	int GetRank(int i) {
		switch(i) {
		case 0: return 1;
		case 1: return 2;
		case 2: return 3;
		case 3: return 3;
		case 4: return 5;
		case 5: return 5;
		case 6: return 5;
		case 7: return 5;
		}
		return -1;
	}

	public void OnClickSlot(PictorialSlotItemContext.Data data) {
		_zoomObj.SetActive (true);
		_zoomTex.texture = data.texture;
	}

	public void HideZoomObj(){
		_zoomObj.SetActive (false);
	}

	public void OnClickBoastSns(){		
	}

	public void OnClickBoastFamily(){
		// The url of the first-ranked pictorial is sent. The button is only enabled when that
		// entry is the player's own.
		var element = new CFamilyBoastElement{
			type = BoastType.pictorial,			
			pUrl = pictorialUrls[0].url,
			celebrateIds = new List<string>(),
		};
		string contents = JsonMapper.Serialize(element);
		UI.BlockInput();
		new Packet.FamilySendBoast(GameData.Account.fId, BoastType.pictorial, contents).Send((d) =>{
			UI.UnblockInput();
			UI.Appear<SimpleRewardGetPanel>(
				p => p.Init(new List<CReward>{d.reward}, RewardFromType.FamilyBoast),
				p =>{
					// Membership is checked again when the reward panel closes; if still a member,
					// family info is fetched before the family panel opens.
					if(FamilyManager.IsJoinFamily()){
						new Packet.FamilyInfoGet(GameData.Account.fId).Send(d2 =>{
							FamilyManager.SetMyFamilyInfo(d2.family, d2.memberMap);
							UI.Appear<FamilyPanel>();
						});
					}
					else
						UI.Appear<FamilyPanel>();
				});
			// Disabled before the refresh, so the cooldown state comes from FamilyManager and not
			// from a stale enabled button.
			_boastBtn_family.interactable = false;
			RefreshFamilyBoastBtn();
		});		
	}
		
	public void OnClickSNSShare() {
		// A banned pictorial of the player cannot be shared.
		if (isBan) {
			UI.ShowMessageBoxST("CantShareBannedPictorial");
			return;
		}
		UI.Appear<SnSShareConfirmPanel>(p => p.Init(myPictorialTex, "kakaoMsgForPictorialBoast", SNSShareDialog.ShareReason.Pictorial, myPictorialUrl, true),
			p => {
				// Refreshed when the confirm panel closes, since a share may use up the reward
				// that can still be claimed.
				RefreshSNSShareUI();
			});
	}

	#region sns share
	private void RefreshSNSShareUI() {
		// The reward is shown only when the player's own pictorial has a url and the account can
		// still claim the share reward.
		bool isRewardable = !myPictorialUrl.IsNullOrEmpty() && GameData.Account.IsKakaoShareRewardGettable();
		_snsShareRewardObj.SetActive(isRewardable);
		if(isRewardable) {
			CReward reward = Def.rewardDefinition.getCurrentRewardByKakaoShare().reward;
			_snsShareRewardCnt.text = reward.GetAmount().ToString();
			// The currency icon is spawned on first use and then reused.
			_snsShareCurrencyLoader.EnsureLoad();
			_snsShareCurrencyLoader.GetObject<UICurrencyIcon>().currency = (Currency)Enum.Parse(typeof(Currency), reward.type.ToString());
		}
	}
	#endregion

	public delegate void OutAction<T1, T2, T3>(out T1 t1, out T2 t2, out T3 t3);
}
