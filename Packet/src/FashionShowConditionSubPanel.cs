/*
 * Shows how the avatar's current costume meets a fashion-show stage's stat gauges and bonus
 * conditions. SetStage pushes stage context onto a static stack and UnsetStage pops it; the static
 * getters read the top entry, so NeedToShow and every instance method see the latest stage. Init
 * binds a LayeredAvatar and registers OnChangeCloth as its apply-complete handler, so each costume
 * change reruns UpdateConditionArea. That method recomputes scores, fills the Stat and Con slots,
 * and caches satisfiedCnt and the unsatisfied condition names. CheckTasteCatchConditions uses
 * those cached results to gate entry and lists the missing conditions in a message box.
 */
using System.Text;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FashionShowConditionSubPanel : SubPanelContext
{
	/// <summary>
	/// One pushed stage context; stage, adInfo and mainPanelName may be null because SetStage
	/// defaults them.
	/// </summary>
	private struct StageData
	{
		public SingleModeStagePrototype stage;
		public TasteCatchStagePrototype stageProto;
		public AuditionPrototype adInfo;
		public string mainPanelName;

		public StageData(string mainPanelName, TasteCatchStagePrototype stageProto, SingleModeStagePrototype stage, AuditionPrototype adInfo)
		{
			this.stageProto = stageProto;
			this.stage = stage;
			this.adInfo = adInfo;
			this.mainPanelName = mainPanelName;
		}

	}

	/// <summary>
	/// Used as a stack: the last element is the current stage, and each getter below returns null
	/// while it is empty.
	/// </summary>
	private static List<StageData> stageDatas = new List<StageData>();
	public static SingleModeStagePrototype stage { get { return stageDatas.IsNullOrEmpty() ? null : stageDatas.Last().stage; } }
	public static TasteCatchStagePrototype stageProto { get { return stageDatas.IsNullOrEmpty() ? null : stageDatas.Last().stageProto; } }
	public static AuditionPrototype adInfo { get { return stageDatas.IsNullOrEmpty() ? null : stageDatas.Last().adInfo; } }
	public static string mainPanelName { get { return stageDatas.IsNullOrEmpty() ? null : stageDatas.Last().mainPanelName; } }

	[SerializeField] private GameObject _conditions;
	[SerializeField] private Text _mainContentPanelName;
	[SerializeField] private Color satisfiedTextColor = new Color(0.368f, 1, 102.0f / 255.0f, 1);
	[SerializeField] private Color unsatisfiedTextColor = new Color(1, 1, 1, 1);
	[SerializeField] private GameObject _managerObj;
	[SerializeField] private GameObject _managerTalkObj;
	[SerializeField] private GameObject _bestDresserBtnObj;

	private LayeredAvatar avatar;
	private int satisfiedCnt;
	/// <summary>
	/// Shared by all instances and keyed by part, so a later purchase for the same part replaces
	/// the earlier id.
	/// </summary>
	protected static Dictionary<string, string> purchasedDressByPart = new Dictionary<string, string>();	// 구매한 의상 id
	private List<string> unsatisfiedConditions = new List<string>();
	private Vector3 initPos;

	private TextTyping helpText;

	void Awake()
	{
		// Captured once so Init and OnSlideTween position the panel relative to its authored
		// location.
		initPos = transform.localPosition;
	}

	public static void SetStage(string mainPanelName, TasteCatchStagePrototype stageProto, SingleModeStagePrototype stage = null, AuditionPrototype adInfo = null)
	{
		stageDatas.Add(new StageData(mainPanelName, stageProto, stage, adInfo));
	}

	public static void UnsetStage()
	{
		stageDatas.RemoveLast();
		// Purchases are cleared on every pop, even when older stages remain on the stack.
		purchasedDressByPart.Clear();
	}

	public static bool NeedToShow()
	{
		return !stageDatas.IsNullOrEmpty();
	}

	public void Init(LayeredAvatar avatar)
    {

		this.avatar = avatar;

		// OnDestroy unregisters this handler, so the avatar stops calling into a destroyed panel.
		avatar.SetApplyCompleteHandler(OnChangeCloth);
		
		// Needs a prior SetStage; without one UpdateConditionArea returns early and the slots keep
		// their previous contents.
		UpdateConditionArea();
        transform.localPosition = initPos;
		_managerObj.SetActive(false);
		_bestDresserBtnObj.SetActive(UI.IsExistPanelInStack<FashionShowMyBagPanel>());
	}

    void OnDestroy()
	{
		if(avatar != null)
		{
			avatar.UnsetApplyCompleteHandler();
		}
	}

	void UpdateConditionArea()
	{
		// The early return also leaves satisfiedCnt and unsatisfiedConditions at their values from
		// the previous call.
		if(stageProto == null)
		{
			return;
		}

		unsatisfiedConditions.Clear();
		satisfiedCnt = 0;

		// _stat_00x 전체 비활성화 후 필요한 것 활성화
		for (var i = 0; i < 2; ++i)
		{
			// Only two Stat slots exist; the loop below fills one per statScoreMap entry in map
			// order.
			var statObj = _conditions.transform.Find("Stat_00" + (i+1));
			statObj.gameObject.SetActive(false);
		}


		// 스탯 정보 업데이트
		SingleModeFashionShowInfoPrototype fs = stage == null ? null : stage.fs;
		float minStat = 0f;                                       // stat 바 최소값
		// Defaults apply when neither source is present; fs takes precedence over adInfo.
		float maxStat = Def.tasteCatchDefinition.limitStatBaseVal; // stat 바 최대값
		if (fs != null)
		{
			minStat = fs.minStatGauge;
			maxStat = fs.maxStatGauge;
		}
		else if (adInfo != null)
		{
			minStat = adInfo.minStatGauge;
			maxStat = adInfo.maxStatGauge;			
		}

		// 패션쇼 코스튬 합산
		Def.costumeDefinition.CalcCostumeScore(stageProto,
			                                   avatar.GetCostumeList(),
                                               fs,
			                                   true,
			                                   stage == null ? null : stage.GetDesireAndRecommendItems(),
												stageProto.badConcepts,
			                                   adInfo);

		// CalcCostumeScore stores its results in these shared maps, so they must be read after
		// that call and before any other scoring.
		Dictionary<CostumeStatType, float> statScoreMap = Def.costumeDefinition.statScoreMap;
		Dictionary<string, float> bonusStatScoreMap = Def.costumeDefinition.bonusStatScoreMap;

		// full 게이지 판정
		bool isFull = false;
		if(fs != null)
		{
			float statScoreTotal = 0;
			foreach (var it in statScoreMap)
			{
				statScoreTotal += it.Value;
			}
			// Only fs stages can be full: the sum of all stat scores is compared with
			// fullStatGauge, and when reached every gauge shows full.
			isFull = statScoreTotal >= fs.fullStatGauge;
		}

		int k = 1;
		foreach (var it in statScoreMap)
		{
			var statObj = _conditions.transform.Find("Stat_00" + (k++));

			var gaugeObj = statObj.Find("statItem/Slider/Fill");
			var label = statObj.Find("statItem/label").GetComponent<Text>();
			var val = statObj.Find("statItem/val").GetComponent<Text>();

			// gauge

			if(maxStat == Def.tasteCatchDefinition.limitStatBaseVal)
			{
				// The max still equals the default limit only when no gauge range was supplied (or
				// one matched it), and then the bar stays empty.
				statObj.Find("statItem/Slider").GetComponent<Slider>().value = 0;
			}
			else
			{
				// With min 0, max 200 and a score of 50 the bar shows (50-0)/(200-0) = 0.25.
				statObj.Find("statItem/Slider").GetComponent<Slider>().value = isFull ? 1 : (it.Value - minStat) / (maxStat - minStat);
			}
			
			// Keeps only the fill child whose name matches the stat type, giving each stat its own
			// fill graphic.
			for(int i=0;i<gaugeObj.childCount;i++)
			{
				var gaugeChild = gaugeObj.GetChild(i);
				if(gaugeChild.name == it.Key.ToString())
				{
					gaugeChild.gameObject.SetActive(true);
				}
				else
				{
					gaugeChild.gameObject.SetActive(false);
				}
			}
			label.text = ST.Get(((CostumeStatType)it.Key).ToString());
			
			val.text = Mathf.RoundToInt(it.Value).ToString();

			// active
			statObj.gameObject.SetActive(true);
		}

		// _con_00x 전체 비활성화 후 필요한 것 활성화
		for (var i = 0; i < 4; ++i)
		{
			var statObj = _conditions.transform.Find("Con_00" + (i+1));
			statObj.gameObject.SetActive(false);
		}

		// 조건 정보 업데이트
		for (int i=0;i<stageProto.bonusScore.Count;i++)
		{
			// bonusScore index i drives slot Con_00(i+1) and, for fs stages, gauge index i.
			var conId = stageProto.bonusScore[i].cond;
			var cond = Def.tasteCatchDefinition.conditions[conId];
			var isSatisfied = Def.costumeDefinition.IsConditionSatisfied(avatar.GetCostumeList(), cond);
			var obj = _conditions.transform.Find("Con_00" + (i + 1));
			var slider = obj.Find("Slider").GetComponent<Slider>();
			var text = obj.Find("text").GetComponent<Text>();
			var check = obj.Find("Check").GetComponent<Image>();
			var iconType = obj.Find("Icon/CType");

			// active
			obj.gameObject.SetActive(true);

			// text
			text.text = ST.GetTasteCatchConditionName(stageProto.bonusScore[i].cond);

			string iType = cond.iconType;
			if(iType.IsNullOrEmpty())
			{
				// A condition without an icon type shows the "Plus" icon.
				iType = "Plus";
			}

			for (int j=0;j<iconType.childCount;j++)
			{
				iconType.GetChild(j).gameObject.SetActive(iconType.GetChild(j).name == iType);
			}

			check.gameObject.SetActive(isSatisfied);
			if(isSatisfied)
			{
				// OK 표시
				if(fs != null)
				{
					// 접견실 의상 슬라이더 처리
					var minBonus = fs.minBonusGauge[i];
					var maxBonus = fs.maxBonusGauge[i];
					// The bonus score is scaled between this condition's gauge bounds; min 10, max
					// 30 and a score of 20 give 0.5.
					slider.value = (bonusStatScoreMap[stageProto.bonusScore[i].cond] - minBonus) / (maxBonus - minBonus);
				}
				else
				{
					// 한마당 슬라이더 처리
					slider.value = 1;
				}
				text.color = satisfiedTextColor;
				++satisfiedCnt;
			}
			else
			{
				// 미충족 상태 텍스트 표시
				slider.value = 0;
				text.color = unsatisfiedTextColor;
				// The localized name is kept for the entry message in CheckTasteCatchConditions.
				unsatisfiedConditions.Add(text.text);
			}
		}
	}

	public void OnChangeCloth()
	{
        UpdateConditionArea();
	}

	public bool CheckTasteCatchConditions()
	{
		if(stageProto == null)
		{
			return false;
		}

		int needCondCnt = stageProto.needCondCnt;

		// 필요 달성 조건 개수 미달
		if (satisfiedCnt < needCondCnt)
		{
			// With needCondCnt 3 and satisfiedCnt 1 the message asks for 2 more.
			int needCnt = needCondCnt - satisfiedCnt;

			string needCondMsg = string.Format(ST.Get("formatTasteCatchEnterNeedCondition"), needCnt);
			var needCondMsgText = new StringBuilder(needCondMsg);

			int i = 0;
			foreach(string cond in unsatisfiedConditions)
			{
				// Names are laid out in pairs: even indexes start a new line, odd ones follow with
				// " , ", so four names make two lines.
				if(i % 2 == 0)
				{
					needCondMsgText.Append("\n");
				}
				else
				{
					needCondMsgText.Append(" , ");
				}
				needCondMsgText.Append("<size=45><color=#b268e8>").Append(cond).Append("</color></size>");

				i++;
			}

			UI.ShowMessageBox(ST.Get("titleTasteCatchEnterNeedCondition"),
				needCondMsgText.ToString());

			return false;
		}

		return true;
	}

	public int GetSatisfiedCnt()
	{
		return satisfiedCnt;
	}

	// 특정 조건 달성했는지 판단
	public bool IsSatisfiedCond(int idx)
	{
		if(stageProto == null)
		{
			return false;
		}

		// Evaluates the condition directly against the avatar, independent of the cached results
		// of the last update.
		var conId = stageProto.bonusScore[idx].cond;
		var cond = Def.tasteCatchDefinition.conditions[conId];
		var isSatisfied = Def.costumeDefinition.IsConditionSatisfied(avatar.GetCostumeList(), cond);
		return isSatisfied;
	}

	public IEnumerator BlinkCondCheck(int idx)
	{
		// Loops forever, showing the check for 0.25 s and hiding it for 0.05 s; the caller must
		// stop the coroutine and can then call ClearCondCheck to restore the off look.
		var conObj = _conditions.transform.Find("Con_00" + (idx + 1));
		var fill = conObj.Find("fill").GetComponent<Image>();
		var text = conObj.Find("text").GetComponent<Text>();
		var check = conObj.Find("Check").GetComponent<Image>();

		var isCheck = true;
		while(true)
		{
			check.gameObject.SetActive(isCheck);
			if( isCheck  )
			{
				fill.fillAmount = 1;
				text.color = satisfiedTextColor;
			}
			else
			{
				fill.fillAmount = 0;
				text.color = unsatisfiedTextColor;
			}
			if(isCheck)
			{
				yield return new WaitForSeconds(0.25f);
			}
			else
			{
				yield return new WaitForSeconds(0.05f);
			}
			isCheck = !isCheck;
		}
	}

	public void ClearCondCheck(int idx)
	{
		// Resets one condition slot to the same state the blink's off phase uses.
		var conObj = _conditions.transform.Find("Con_00" + (idx + 1));
		var fill = conObj.Find("fill").GetComponent<Image>();
		var text = conObj.Find("text").GetComponent<Text>();
		var check = conObj.Find("Check").GetComponent<Image>();

		fill.fillAmount = 0;
		check.gameObject.SetActive(false);
		text.color = unsatisfiedTextColor;
	}

	public static void AddPurchasedItem(string part, string itemId)
	{
		purchasedDressByPart[part] = itemId;
	}

	public static Dictionary<string, string> GetPurchasedItems()
	{
		// Returns the static dictionary itself, so callers read and modify the same map.
		return purchasedDressByPart;
	}

	public void OnSlideTween(Vector3 vector) {
		// The offset is applied to initPos each time, not added to the current position.
		transform.localPosition = initPos + vector;
	}

	public void OnClickHelpConditionBtn(int index)
	{
		_managerObj.SetActive(true);

		var conId = stageProto.bonusScore[index].cond;
		var cond = Def.tasteCatchDefinition.conditions[conId];

		// The layout text gets the full string at once while the typed text animates the same
		// string.
		_managerTalkObj.transform.Find("Layout Text").GetComponent<Text>().text = ST.GetTasteCatchConditionInfo(cond.information);
		helpText = _managerTalkObj.transform.Find("Real Text").GetComponent<TextTyping>();
		helpText.SetText(ST.GetTasteCatchConditionInfo(cond.information));
	}

	public void OnClickCloseHelp()
	{
		// Closing takes two steps while typing runs: the first click skips the animation, and a
		// later click hides the manager.
		if(helpText != null)
		{
			helpText.Skip();
			helpText = null;
		}
		else
		{
			_managerObj.SetActive(false);
		}
	}

	public void OnPlayHelpTextAnimDone()
	{
		if(helpText != null)
		{
			// Once typing finishes, the next close click hides the manager.
			helpText = null;
		}
	}

	public void OnClickBestDresserBtn()
	{
		if (UI.IsExistPanelInStack<FashionShowMyBagPanel>())
		{
			var p = UI.GetPanelInStack<FashionShowMyBagPanel>() as FashionShowMyBagPanel;

			// Requests the best-dresser list for the bag panel's chapter, NPC and stage, and opens
			// the dialog with the returned infos.
			new Packet.BestDresserListGet(p.chapterIdx, p.npcIdx,p.stageNum).Send((d) =>
			{
				UI.Appear<BestDresserDialog>((x) =>
				{
					x.Init(p.npcIdx, p.stageNum, d.infos);
				});
			});
		}
		
	}
}
