/*
 * Runs a knockout bracket in which the player keeps picking one of two shown pictorials until one
 * is left, then sends the resulting ranking to the server and opens the ranking panel. Init stores
 * the URL list and resets the UI, and InitLazyLoad turns that list into pictorials. OnAppearFinish
 * starts a cross-fade that leads into StartAppraisal. Each round copies nextRoundPictorials into
 * currentRoundPictorials and plays the entries two at a time. NextStage waits on the selected flag
 * that OnChoiceAnswer sets, then moves the winner on and files the loser into rankedPictorials.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;

public class PictorialAppraisalPanel : PanelContext {
	[SerializeField] GameObject _pictorial1;
	[SerializeField] RawImage _pictorial1Texture;
	[SerializeField] Text _pictorial1Lev;
	[SerializeField] Text _pictorial1Name;
	[SerializeField] GameObject _pictorial1AreaNormal ;
	[SerializeField] GameObject _pictorial1AreaBan ;
	[SerializeField] Button _pictorial1ReportBtn;
	[SerializeField] GameObject _pictorial2;
	[SerializeField] RawImage _pictorial2Texture;
	[SerializeField] Text _pictorial2Lev;
	[SerializeField] Text _pictorial2Name;
	[SerializeField] GameObject _pictorial2AreaNormal ;
	[SerializeField] GameObject _pictorial2AreaBan ;
	[SerializeField] Button _pictorial2ReportBtn;
	[SerializeField] Text _roundTitleText;
	[SerializeField] ContestTasteCatchChoiceAnswerObj _choiceAnswerObj;
	[SerializeField] Animator _effectAnimator;
	[SerializeField] GameObject _zoomObj;
	[SerializeField] RawImage _zoomTex;
	[SerializeField] List<SnsProfileImageLoader> _profiles;
	[SerializeField] public CanvasGroup _areaUI;
	[SerializeField] CanvasGroup _areaPreUI;
	[SerializeField] Text _pictorialConcept;
	[SerializeField] Text _pictorialConceptPreUI;
	
	/// <summary>
	/// Filled front-first: each loser is inserted at index 0, and the champion goes in last. With
	/// four entries the order becomes [winner, final loser, second semifinal loser, first semifinal
	/// loser].
	/// </summary>
	List<Pictorial> rankedPictorials		= new List<Pictorial>();
	List<Pictorial> pictorialInfos			= new List<Pictorial>();
	/// <summary>
	/// Set by Init and read by InitLazyLoad, so loading depends on Init having run first.
	/// </summary>
	List<PictorialUrlInfo> pictorialUrlInfos;
	List<Pictorial> currentRoundPictorials	= new List<Pictorial>();
	List<Pictorial> nextRoundPictorials		= new List<Pictorial>();

	string theme;
	/// <summary>
	/// Handshake flag: NextStage clears it and waits, and OnChoiceAnswer sets it together with
	/// leftSelect.
	/// </summary>
	bool selected;
	bool leftSelect;
	bool forTutorial;

	/// <summary>
	/// Index of the pair on screen, so OnClickRequestBan can find the entry behind a report button.
	/// </summary>
	int stage;

	public PictorialAppraisalPanel() {
		_showStatusBar = false;
	}
	protected override void Awake() {
		base.Awake();

		// Routes the player's left or right answer from the choice object into this panel.
		_choiceAnswerObj.OnChoiceHandler = OnChoiceAnswer;
	}
	public override bool IsLogicalSubPanel() {
		return true;
	}

	protected override void OnAppearStart() {
		base.OnAppearStart();

		InitAvatarIcon();
	}
	protected override void OnAppearFinish() {
		base.OnAppearFinish();

		StartCoroutine(ShowStartAnimation());
	}
	protected override void OnDisappearFinish() {
		base.OnDisappearFinish();

		UnsetAvatarIcon();
	}
	void InitAvatarIcon() {
		foreach(SnsProfileImageLoader loader in _profiles) {
			loader.gameObject.SetActive(false);
		}
	}
	/// <summary>
	/// Both slots first show a null texture, so ranking and frame appear at once. The downloaded
	/// picture replaces it once the download finishes. A null or empty URL keeps the placeholder.
	/// This assumes _profiles holds at least two loaders.
	/// </summary>
	void SetAvatarIcon(string aUrl1, string aUrl2, int ranking1, int ranking2, string frameId1, string frameId2) {
		_profiles[0].gameObject.SetActive(true);
		_profiles[0].InitWithTexture(null, true, ranking1, frameId1);
		_profiles[1].gameObject.SetActive(true);
		_profiles[1].InitWithTexture(null, true, ranking2, frameId2);

		if(!aUrl1.IsNullOrEmpty()) {
			Util.RunIfAsyncRequestDone<Texture2D>(this, Util.DownloadTexture(aUrl1), (tex) => {
				_profiles[0].InitWithTexture(tex, true, ranking1, frameId1);
			});
		}
		if(!aUrl2.IsNullOrEmpty()) {
			Util.RunIfAsyncRequestDone<Texture2D>(this, Util.DownloadTexture(aUrl2), (tex) => {
				_profiles[1].InitWithTexture(tex, true, ranking2, frameId2);
			});
		}
	}
	void UnsetAvatarIcon() {
		foreach(SnsProfileImageLoader loader in _profiles) {
			loader.Dispose();
		}
	}
	/// <summary>
	/// The coroutine yields on ar, so it only finishes after the GetPictorials callback has filled
	/// both lists. currentRoundPictorials is not cleared here because StartAppraisal refills it
	/// every round.
	/// </summary>
	protected override IEnumerator InitLazyLoad(bool appearing) {
		pictorialInfos.Clear();
		nextRoundPictorials.Clear();
		rankedPictorials.Clear();

		AsyncRequest<bool> ar = new AsyncRequest<bool>();
		Singleton<PictorialManager>.instance.GetPictorials(this, pictorialUrlInfos, (List<Pictorial> pictorials) => {
			pictorialInfos.AddRange(pictorials);
			nextRoundPictorials.AddRange(pictorials);
			ar.Set(true, true);
		});
		yield return ar;
	}

	/// <summary>
	/// forTutorial hides both report buttons and skips the opening delay. It is also passed on to
	/// the done packet and to the ranking panel.
	/// </summary>
	public void Init(Packet.PictorialAppraisalCandidateListGet.ReceiveData receiveData, bool forTutorial = false) {
		this.forTutorial = forTutorial;

		pictorialUrlInfos						= receiveData.pictorialUrlInfos;

		InitPictorial();

		_roundTitleText.text					= string.Empty;
		_pictorial1Texture.texture				= null;
		_pictorial1Lev.text						= string.Empty;
		_pictorial1Name.text					= string.Empty;
		_pictorial2Texture.texture				= null;
		_pictorial2Lev.text						= string.Empty;
		_pictorial2Name.text					= string.Empty;

		_pictorial1AreaBan.SetActive(false);
		_pictorial1AreaNormal.SetActive(false);
		_pictorial2AreaBan.SetActive(false);
		_pictorial2AreaNormal.SetActive(false);
		_pictorial1ReportBtn.gameObject.SetActive(!this.forTutorial);
		_pictorial2ReportBtn.gameObject.SetActive(!this.forTutorial);
		_choiceAnswerObj.Hide();
		_zoomObj.SetActive(false);

		// 테마
		CPictorialDefinition.TopicSchedulePrototype topicSchedule = Def.pictorialDefinition.GetAppliedTopicSchedule();
		// The active schedule picks the topic. Its description becomes the theme text on both UI
		// areas and in the ranking title, and its bg becomes the background name.
		CPictorialDefinition.TopicPrototype topic = Def.pictorialDefinition.topics[topicSchedule.topic];
		theme = ST.GetPictorialST(topic.desc);
		_pictorialConcept.text = theme;
		_pictorialConceptPreUI.text = theme;

		// The pre-UI starts fully visible and the main UI starts active but transparent, ready for
		// the cross-fade in ShowStartAnimation.
		_areaPreUI.alpha								= 1;
		_areaPreUI.gameObject.SetActive(true);
		_areaUI.alpha									= 0;
		_areaUI.gameObject.SetActive(true);

		_bgName = topic.bg;
	}
	public override void InitBackground() {
		base.InitBackground();
		// Each child is adjusted only if it exists, so a background without "bg" or "blur" is left
		// as is.
		if(_bg.transform.Find("bg") != null) {
			_bg.transform.Find("bg").GetComponent<RectTransform>().sizeDelta = new Vector2(1920, 1920);
		}
		if(_bg.transform.Find("blur") != null) {
			_bg.transform.Find("blur").gameObject.SetActive(false);
            }
		Util.SetShowBgEffect(_bg, false);
	}

	IEnumerator ShowStartAnimation() {
		yield return new WaitForSeconds(2);
		_areaUI.gameObject.SetActive(true);
		// The pre-UI takes v and the main UI takes 1 - v, so one fades out while the other fades
		// in.
		yield return Util.RollUp(this, 1, 1, 0, (v) => {
			_areaPreUI.alpha = v;
			_areaUI.alpha = 1 - v;
		});
		
		StartCoroutine(StartAppraisal());
	}
	IEnumerator StartAppraisal() {
		// The number of rounds is the whole base-2 logarithm of the entry count. For example, 8
		// entries give 3 rounds (quarterfinal, semifinal, final), and 1 entry gives 0 rounds, so
		// no pair is shown.
		int maxRound												= (int) Mathf.Log(nextRoundPictorials.Count, 2);

		if(forTutorial == false) {
			yield return new WaitForSeconds(1.5f);
		}

		for(int round = 1; round <= maxRound; ++round) {
			currentRoundPictorials.Clear();
			currentRoundPictorials.AddRange(nextRoundPictorials);
			nextRoundPictorials.Clear();

			// Each stage plays entries 2*stage and 2*stage+1, giving Count/2 pairs per round.
			for(int stage = 0; stage < currentRoundPictorials.Count / 2; ++stage)
				yield return NextStage(maxRound: maxRound, round: round, stage: stage);
        }

		List<PictorialBaseInfo>							simplyfiedInfos = new List<PictorialBaseInfo>();
		List<bool>										isFriend = new List<bool>();
		// Builds two parallel lists in ranking order: the base info of each entry and whether its
		// account is an SNS friend.
		foreach(var ri in rankedPictorials) {
			simplyfiedInfos.Add(new PictorialBaseInfo(ri));
			isFriend.Add(PhoneInterface.authProvider.IsSNSFriend(ri.accountId));
		}

		OverlayIconManager.Instance.setDelayMissionCompleteShow = true; //친선대전 미션도 agt, apt 둘다 완료하면 에너지 충전되는 상황 있음. 친선대전 승리보상화면에서 미션완료화면 나오고 승리보상 들어가다보니 미션완료화면 사라지는 현상 발생.
		// When the server replies, the ranking panel opens with the returned rewards. Its last
		// callback removes this panel from the UI stack.
		new Packet.PictorialAppraisalDone(simplyfiedInfos, isFriend, forTutorial).Send((r) => {
			UI.Appear<PictorialAppraisalRankPanel>(
				(p) => p.Init(rankedPictorials, r.rewards, ST.Get("formatPictorialThemeForAppraisalRanking").F(theme), forTutorial), 
				null, 
				(p) => UI.RemovePanelInStack(this),
				true
				);
		});
	}
	/// <summary>
	/// Undoes the previous stage's selection animation: both cards return to x = ±266, scale 1 and
	/// alpha 1, with the selected frame hidden.
	/// </summary>
	void InitPictorial() {
		// pictorial 위치
		_pictorial1.transform.localPosition				= new Vector3(-266, 20, 0);
		_pictorial2.transform.localPosition				= new Vector3(266, 20, 0);

		// pictorial 크기
		_pictorial1.transform.localScale				= Vector3.one;
		_pictorial2.transform.localScale				= Vector3.one;

		// pictorial alpha
		_pictorial1.transform.GetComponent<CanvasGroup>().alpha = 1;
		_pictorial2.transform.GetComponent<CanvasGroup>().alpha = 1;

		// 카드 테두리의 에니메이션
		_pictorial1.transform.Find("back/SelectedFrame").gameObject.SetActive(false);
		_pictorial2.transform.Find("back/SelectedFrame").gameObject.SetActive(false);
	}

	IEnumerator NextStage(int maxRound, int round, int stage) {
		this.stage										= stage;

		string roundText								= string.Empty;
		// The last round is labelled final, the one before it semifinal, and every earlier round
		// quarterfinal. With 4 rounds, rounds 1 and 2 both read quarterfinal.
		if(round == maxRound) {
			roundText									= ST.Get("final");
		}
		else if(round == maxRound - 1) {
			roundText									= ST.Get("sfinal");
		}
		else {
			roundText									= ST.Get("qfinal");
		}

		// Data Setting.
		InitPictorial();

		Pictorial pictorialInfo1						= currentRoundPictorials[stage * 2];
		_pictorial1AreaBan.SetActive(pictorialInfo1.IsBan());
		_pictorial1AreaNormal.SetActive(!pictorialInfo1.IsBan());
		_pictorial1Texture.texture						= pictorialInfo1.texture;
		_pictorial1Name.text							= pictorialInfo1.accountName;
		_pictorial1Lev.text							= string.Empty;

		Pictorial pictorialInfo2						= currentRoundPictorials[stage * 2 + 1];
		_pictorial2AreaBan.SetActive(pictorialInfo2.IsBan());
		_pictorial2AreaNormal.SetActive(!pictorialInfo2.IsBan());
		_pictorial2Texture.texture						= pictorialInfo2.texture;
		_pictorial2Name.text							= pictorialInfo2.accountName;
		_pictorial2Lev.text							= string.Empty;

		// 프로필
		PhoneInterface.snsProvider.GetPlayedKakaoFriends((list) => {
			
			int count = 0;
			
			for (int i = 0; i < list.Count; i++)
			{
				if (list[i].id == currentRoundPictorials[(stage * 2)].accountId)
				{
					_pictorial1Lev.text = list[i].kakaoName;
					if (list[i].kpicSts != KakaoPicStatus.NONE && !list[i].kUrl.IsNullOrEmpty())
					{
						Util.RunIfAsyncRequestDone<Texture2D>(this, Util.DownloadTexture(list[i].kUrl), (tex) => {
							_profiles[0].InitWithTexture(tex, true, currentRoundPictorials[stage * 2].ranking, currentRoundPictorials[stage * 2].frameId);
						});
					}
					count++;
				}
				else if (list[i].id == currentRoundPictorials[(stage * 2 + 1)].accountId)
				{
					_pictorial2Lev.text = list[i].kakaoName;
					if (list[i].kpicSts != KakaoPicStatus.NONE && !list[i].kUrl.IsNullOrEmpty())
					{
						Util.RunIfAsyncRequestDone<Texture2D>(this, Util.DownloadTexture(list[i].kUrl), (tex) => {
							_profiles[1].InitWithTexture(tex, true, currentRoundPictorials[stage * 2+1].ranking, currentRoundPictorials[stage * 2+1].frameId);
						});
					}
					count++;
				}
				if (count >= 2) break;
			}
		});
		// Fills both avatar slots from the pictorial data. The download started here and the
		// friend picture from the callback above both write to the same slot.
		SetAvatarIcon(currentRoundPictorials[stage * 2].aUrl, currentRoundPictorials[stage * 2 + 1].aUrl, currentRoundPictorials[stage * 2].ranking, currentRoundPictorials[stage * 2 + 1].ranking, currentRoundPictorials[stage * 2].frameId, currentRoundPictorials[stage * 2 + 1].frameId);

		// 선택지 비활성화
		_choiceAnswerObj.Hide();

		// 다음 라운드 연출.
		_effectAnimator.Play("PictorialAppraisalPanel_Title", -1, 0);
		// For example, the first pair of the final shows as the final label followed by " - 1".
		_roundTitleText.text							= string.Format("{0} - {1}", roundText, stage + 1);

		// 선택지 활성화
		_choiceAnswerObj.Reset(0, true);
		selected = false;
		yield return Util.WaitForSignal(() => selected, null);

		// 선택 애니메이션
		Transform winObj, loseObj;
		if(leftSelect) {
			winObj										= _pictorial1.transform;
			loseObj										= _pictorial2.transform;
		}
		else {
			winObj										= _pictorial2.transform;
			loseObj										= _pictorial1.transform;
		}
		// Moving the winner to the last sibling draws it over the loser while it grows.
		winObj.SetAsLastSibling();
		yield return Util.RollUp(this, 0.25f, 0, 1, (v) => {
			winObj.localScale							= (1 + 0.05f * v) * Vector3.one;
			// At v = 1 the winner has moved 40 units inward (from ±266 to ±226) and scaled to
			// 1.05. The loser has shrunk to 0.9 with alpha 0.6.
			winObj.localPosition						= new Vector3((leftSelect ? -1 : 1) * (266 - (40 * v)), 20, 0);
			loseObj.localScale							= (1 - 0.1f * v) * Vector3.one;
			loseObj.GetComponent<CanvasGroup>().alpha	= 1 - 0.4f * v;
		}, null, Util.EasedInOutValue);
		winObj.Find("back/SelectedFrame").gameObject.SetActive(true);

		// For example, stage 2 with the left card chosen gives winner 4 and loser 5.
		int winnerIndex									= stage * 2 + (leftSelect ? 0 : 1);
		int loserIndex									= stage * 2 + (!leftSelect ? 0 : 1);

		nextRoundPictorials.Add(currentRoundPictorials[winnerIndex]);
		rankedPictorials.Insert(0, currentRoundPictorials[loserIndex]);
		// Only the final's winner is added here; every other winner is ranked later, when it
		// loses.
		if(round == maxRound)
			rankedPictorials.Insert(0, currentRoundPictorials[winnerIndex]);
		yield return new WaitForSeconds(1);
    }

	/// <summary>
	/// Only flags the result and plays the sound; NextStage does the rest once its wait sees
	/// selected.
	/// </summary>
	void OnChoiceAnswer(bool isLeft) {
		selected = true;
		leftSelect = isLeft;

		// 정답 선택 사운드.
		SoundManager.PlayOneShot("TasteCatchRightAnswer");
	}

	public void OnClickPictorialTexture(bool isLeft) {
		_zoomObj.SetActive(true);
		// The zoom shows whichever texture is currently in the chosen slot.
		_zoomTex.texture = isLeft ? _pictorial1Texture.texture : _pictorial2Texture.texture;
	}
	public void HideZoomObj() {
		_zoomObj.SetActive(false);
	}

	public void OnClickRequestBan(int index) {
		// Turns the slot number (0 left, 1 right) into a list index. For example, stage 1 and slot
		// 1 give index 3.
		index = stage * 2 + index;

		string targetAccountId	= currentRoundPictorials[index].accountId;
		string targetName		= currentRoundPictorials[index].accountName;
		int targetIndex			= currentRoundPictorials[index].index;

		string title = ST.Get("titleRequestPictorialBan");
		string msg = ST.Get("formatRequestPictorialBan").F(targetName);
		// The ban request is sent only after the report button is confirmed. The completion
		// message includes the definition's banReportCritic value.
		UI.ShowMessageBox(title, msg, ST.Get("btnReport"), () => {
			new Packet.PictorialRequestBan(targetAccountId, targetIndex).Send((r) => {
				string completeMsg = ST.Get("formatRequestPictorialBanComplete").F(targetName, Def.pictorialDefinition.banReportCritic);
				UI.ShowMessageBox(title, completeMsg, null);
			});
		}, ST.Get("cancel"), null);
	}
}
