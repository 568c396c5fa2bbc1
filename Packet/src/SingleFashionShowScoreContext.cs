/*
 * Animates a fashion-show score tally in the UI. ShowScore goes through the per-stat scores and
 * then the bonus scores from the costume definition, pops each one into a stat panel and rolls the
 * displayed total up. ShowPhotoTimeScore adds one more entry from the photo-time solver. Each
 * increase goes through DoTotalScoreUpdate, which turns the running total into a percentage with
 * the injected solver, advances curStarCnt when a clear_cond threshold is reached and redraws the
 * three-segment progress bar. Init must run before ShowScore because the bar reads clear_cond, and
 * ShowPhotoTimeScore relies on the totalScore and active Stat2 panel that ShowScore leaves behind.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SingleFashionShowScoreContext : MonoBehaviour
{
	/// <summary>
	/// Maps an integer total score to a percentage that is compared against the clear_cond
	/// thresholds.
	/// </summary>
	public delegate int GetFSPctSolver(int totalScore);

	[SerializeField]
	private GameObject _scoreRootObj;

	[SerializeField]
	private Transform[] _progressBar;

	[SerializeField]
	private RectTransform _progressBarCursor;

	[SerializeField]
	private Image _progressBarMoveEffect;

	[SerializeField]
	private Text _score;

	[SerializeField]
	private Button _btnShowResult;

	/// <summary>
	/// Percentage thresholds, one per star; SetProgressBar reads entries up to index 2.
	/// </summary>
	private List<int> clear_cond;

	private GetFSPctSolver getFashionShowPctSolver;

	private FashionBattleScoreContext.GetPhotoTimeScoreSolver getPhotoTimeScoreSolver;

	/// <summary>
	/// Value text of the stat panel last set up by ShowScore; GetPhotoTimeScoreAniTargetPos reads
	/// its parent, so it is null until ShowScore has run.
	/// </summary>
	private Text curStatTextUI;

	private float initStatScore;

	private float curStatScore;

	/// <summary>
	/// Running total, changed only at the end of a positive roll-up in DoTotalScoreUpdate.
	/// </summary>
	private float totalScore;

	private string leftName;

	private int prevNpcScore;

	private int statIdx;

	/// <summary>
	/// Thresholds reached so far, from 0 to 3; it decides which bar segments are shown and which
	/// one is filling.
	/// </summary>
	private int curStarCnt;

	private CanvasGroup _scoreRootObjGroup;

	private CanvasGroup _stat1CanvasGroup;

	private CanvasGroup _stat2CanvasGroup;

	private Transform _stat1Transform;

	private Transform _stat2Transform;

	private void Awake()
	{
		// Expects a CanvasGroup on the root and children named Stat1 and Stat2, each with its own
		// CanvasGroup.
		_scoreRootObjGroup = _scoreRootObj.GetComponent<CanvasGroup>();
		_stat1Transform = _scoreRootObj.transform.Find(string.Format("Stat1"));
		_stat2Transform = _scoreRootObj.transform.Find(string.Format("Stat2"));
		_stat1CanvasGroup = _stat1Transform.GetComponent<CanvasGroup>();
		_stat2CanvasGroup = _stat2Transform.GetComponent<CanvasGroup>();
	}

	/// <summary>
	/// The percentage solver passed here is stored as getFashionShowPctSolver. The score root and
	/// result button stay hidden until ShowScore or ShowResultBtn.
	/// </summary>
	public void Init(List<int> clear_cond, GetFSPctSolver getFashionBattlePctSolver, FashionBattleScoreContext.GetPhotoTimeScoreSolver getPhotoTimeScoreSolver)
	{
		this.clear_cond = clear_cond;
		getFashionShowPctSolver = getFashionBattlePctSolver;
		this.getPhotoTimeScoreSolver = getPhotoTimeScoreSolver;
		_scoreRootObj.gameObject.SetActive(false);
		_btnShowResult.gameObject.SetActive(false);
	}

	public int GetTotalScore()
	{
		return Mathf.RoundToInt(totalScore);
	}

	public Vector3 GetPhotoTimeScoreAniTargetPos()
	{
		return curStatTextUI.transform.parent.position;
	}

	public IEnumerator ShowScore()
	{
		_scoreRootObj.gameObject.SetActive(true);
		_score.text = string.Format("{0}{1}", 0, ST.Get("unit_score"));
		SetProgressBar(0f);
		// This fade-in is not awaited, so it runs alongside the first stat's animation.
		Util.RollUp(this, 0.2f, 0f, 1f, delegate(float v)
		{
			_scoreRootObjGroup.alpha = v;
		});
		Dictionary<CostumeStatType, float> statScoreMap = Def.costumeDefinition.statScoreMap;
		_stat1Transform.gameObject.SetActive(true);
		_stat2Transform.gameObject.SetActive(false);
		int statIdx = 0;
		totalScore = 0f;
		curStarCnt = 0;
		Transform statUIChr = _stat1Transform;
		Text statText = statUIChr.Find("t-stat").GetComponent<Text>();
		Text valueText = statUIChr.Find("t-val").GetComponent<Text>();
		curStatTextUI = valueText;
		// For each stat the code sets the texts, plays particles and sound, pops the panel's
		// scale, rolls the total up, holds for 0.8 s and fades the panel out.
		foreach (KeyValuePair<CostumeStatType, float> elem in statScoreMap)
		{
			initStatScore = (curStatScore = elem.Value);
			statText.text = ST.Get(elem.Key.ToString());
			valueText.text = Mathf.RoundToInt(curStatScore).ToString();
			_stat1CanvasGroup.alpha = 1f;
			PlayEffectParticle(statUIChr.Find("Effect").gameObject);
			SoundManager.PlayOneShot("FashionShowScore");
			yield return Util.RollUp(this, 0.2f, 0f, 1f, delegate(float v)
			{
				// The scale is v + sin(πv)·0.6. At v = 0.5 this gives 0.5 + 0.6 = 1.1, an
				// overshoot, and at v = 1 it settles at 1.
				statUIChr.localScale = Vector3.one * (v + Mathf.Sin(v * (float)Math.PI) * 0.6f);
			});
			// Both ends are rounded. For example, a total of 10 plus a stat of 4.6 rolls from 10
			// to 15.
			yield return DoTotalScoreUpdate(Mathf.RoundToInt(totalScore), Mathf.RoundToInt(totalScore + curStatScore));
			yield return new WaitForSeconds(0.8f);
			yield return Util.RollUp(this, 0.2f, 1f, 0f, delegate(float v)
			{
				_stat1CanvasGroup.alpha = v;
			});
			statIdx++;
		}
		_stat1Transform.gameObject.SetActive(false);
		_stat2Transform.gameObject.SetActive(true);
		Dictionary<string, float> bonusStatScoreMap = Def.costumeDefinition.bonusStatScoreMap;
		statUIChr = _stat2Transform;
		Transform statUIChrEffect = statUIChr.Find("Effect");
		statText = statUIChr.Find("t-stat").GetComponent<Text>();
		valueText = statUIChr.Find("t-val").GetComponent<Text>();
		curStatTextUI = valueText;
		foreach (KeyValuePair<string, float> elem2 in bonusStatScoreMap)
		{
			initStatScore = (curStatScore = bonusStatScoreMap[elem2.Key]);
			statText.text = ST.GetTasteCatchConditionName(elem2.Key);
			valueText.text = Mathf.RoundToInt(curStatScore).ToString();
			// A zero or negative bonus shows the disabled backing with no effect;
			// DoTotalScoreUpdate then changes nothing because the difference is not positive.
			if (bonusStatScoreMap[elem2.Key] > 0f)
			{
				statUIChrEffect.gameObject.SetActive(true);
				PlayEffectParticle(statUIChrEffect.gameObject);
				statUIChr.Find("Back_Disable").gameObject.SetActive(false);
			}
			else
			{
				statUIChrEffect.gameObject.SetActive(false);
				statUIChr.Find("Back_Disable").gameObject.SetActive(true);
			}
			_stat2CanvasGroup.alpha = 1f;
			SoundManager.PlayOneShot("FashionShowScore");
			yield return Util.RollUp(this, 0.2f, 0f, 1f, delegate(float v)
			{
				statUIChr.localScale = Vector3.one * (v + Mathf.Sin(v * (float)Math.PI) * 0.6f);
			});
			yield return DoTotalScoreUpdate(Mathf.RoundToInt(totalScore), Mathf.RoundToInt(totalScore + curStatScore));
			yield return new WaitForSeconds(0.8f);
			yield return Util.RollUp(this, 0.2f, 1f, 0f, delegate(float v)
			{
				_stat2CanvasGroup.alpha = v;
			});
			statIdx++;
		}
	}

	public IEnumerator ShowPhotoTimeScore()
	{
		// Reuses the Stat2 panel without activating it and adds to whatever totalScore ShowScore
		// reached.
		curStatScore = getPhotoTimeScoreSolver();
		Transform statUIChr = _stat2Transform;
		statUIChr.Find("t-stat").GetComponent<Text>().text = ST.Get("photoTime");
		statUIChr.Find("t-val").GetComponent<Text>().text = Mathf.RoundToInt(curStatScore).ToString();
		statUIChr.Find("Effect").gameObject.SetActive(true);
		PlayEffectParticle(statUIChr.Find("Effect").gameObject);
		statUIChr.Find("Back_Disable").gameObject.SetActive(false);
		_stat2CanvasGroup.alpha = 1f;
		SoundManager.PlayOneShot("FashionShowScore");
		yield return Util.RollUp(this, 0.2f, 0f, 1f, delegate(float v)
		{
			statUIChr.localScale = Vector3.one * (v + Mathf.Sin(v * (float)Math.PI) * 0.6f);
		});
		yield return DoTotalScoreUpdate(Mathf.RoundToInt(totalScore), Mathf.RoundToInt(totalScore + curStatScore));
		yield return new WaitForSeconds(0.8f);
		yield return Util.RollUp(this, 0.2f, 1f, 0f, delegate(float v)
		{
			_stat2CanvasGroup.alpha = v;
		});
	}

	public void ShowResultBtn()
	{
		_scoreRootObj.gameObject.SetActive(false);
		_btnShowResult.gameObject.SetActive(true);
	}

	public void SetVisibleScoreRootObj(bool vis)
	{
		_scoreRootObj.SetActive(vis);
	}

	/// <summary>
	/// Sizes every RawImage under one segment to 979·value by 161 and crops its UV width by the
	/// same value so the texture is cut rather than stretched; the "tinting" image uses its own UV
	/// multiplier.
	/// </summary>
	private void SetProgressBarElem(int progressBarIdx, float progressBarValue)
	{
		RawImage[] componentsInChildren = _progressBar[progressBarIdx].GetComponentsInChildren<RawImage>();
		foreach (RawImage obj in componentsInChildren)
		{
			if (obj.name == "tinting")
			{
				obj.uvRect = new Rect(obj.uvRect.x, obj.uvRect.y, 2.7577465f * progressBarValue, 1f);
			}
			else
			{
				obj.uvRect = new Rect(0f, 0f, progressBarValue, 1f);
			}
			obj.rectTransform.sizeDelta = new Vector2(979f * progressBarValue, 161f);
		}
	}

	/// <summary>
	/// Segments up to curStarCnt are active and earlier ones are full; the current one fills by
	/// where curPct lies between the previous and next threshold. For example, with clear_cond
	/// [30,60,90], one star and curPct 45, the ratio is (45−30)/(60−30) = 0.5 and the cursor sits
	/// at 489.5.
	/// </summary>
	private void SetProgressBar(float curPct)
	{
		for (int i = 0; i < 3; i++)
		{
			_progressBar[i].gameObject.SetActive(i <= curStarCnt);
			if (i < curStarCnt)
			{
				SetProgressBarElem(i, 1f);
			}
		}
		if (curStarCnt < 3)
		{
			float prevCond = 0f;
			float nextCond = 0f;
			if (curStarCnt == 0)
			{
				prevCond = 0f;
				nextCond = clear_cond[curStarCnt];
			}
			else
			{
				prevCond = clear_cond[curStarCnt - 1];
				nextCond = clear_cond[curStarCnt];
			}
			float ratio = (curPct - prevCond) / (nextCond - prevCond);
			SetProgressBarElem(curStarCnt, ratio);
			_progressBarCursor.anchoredPosition = new Vector2(979f * ratio, 0f);
			_progressBarMoveEffect.rectTransform.sizeDelta = new Vector2(979f * ratio, 161f);
		}
		else
		{
			// With all three stars reached, the cursor and move effect are pinned at full width.
			_progressBarCursor.anchoredPosition = new Vector2(979f, 0f);
			_progressBarMoveEffect.rectTransform.sizeDelta = new Vector2(979f, 161f);
		}
	}

	private IEnumerator DoTotalScoreUpdate(int prevChrScore, int chrScore)
	{
		// Only increases animate; a zero or negative difference leaves the display and totalScore
		// unchanged.
		if (chrScore - prevChrScore > 0)
		{
			// This fade is not awaited: the move effect's alpha drops from 1 to 0 over 1 s while
			// the 0.2 s count runs.
			Util.RollUp(this, 1f, 1f, 0f, delegate(float v)
			{
				UIHelper.SetGraphicAlpha(_progressBarMoveEffect, v);
			});
			yield return Util.RollUp(this, 0.2f, prevChrScore, chrScore, delegate(float v)
			{
				// Under the "####" format a value of 0 renders no digits, only the unit.
				_score.text = string.Format("{0:####}{1}", Mathf.RoundToInt(v), ST.Get("unit_score"));
				float pct = getFashionShowPctSolver(Mathf.RoundToInt(v));
				// At most one star is added per callback, so a jump past two thresholds is caught
				// up on later callbacks.
				if (curStarCnt < 3 && pct >= (float)clear_cond[curStarCnt])
				{
					curStarCnt++;
				}
				SetProgressBar(pct);
			});
			// Snaps the stored total to the integer target once the roll-up finishes.
			totalScore = chrScore;
		}
	}

	private void PlayEffectParticle(GameObject effObj)
	{
		// A null effect object is ignored. Only direct children that carry a ParticleSystem are
		// started, and Play(true) also starts their own child systems.
		if (!(effObj == null))
		{
			for (int i = 0; i < effObj.transform.childCount; i++)
			{
				Transform child = effObj.transform.GetChild(i);
				if (child != null)
				{
					ParticleSystem component = child.gameObject.GetComponent<ParticleSystem>();
					if (component != null)
					{
						component.Play(true);
					}
				}
			}
		}
	}
}
