/*
 * Plays the audition score reveal: each base costume stat, then each bonus stat, then an optional
 * photo-time score is shown in a popping panel and added into a running total. Each addition
 * drives the animated score text, the grade multiplier and up to three progress bars. Init must
 * run first to set the unit score that sets the multiplier and bar size, and ShowScore must run
 * before ShowPhotoTimeScore or GetPhotoTimeScoreAniTargetPos, since it resets the total and picks
 * the current value text. GetTotalScore returns the accumulated total times the current
 * multiplier.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AuditionScoreContext : MonoBehaviour {
	[SerializeField] private GameObject _scoreRootObj;
	[SerializeField] private Transform[] _progressBar;
	[SerializeField] private RectTransform _progressBarCursor;
	[SerializeField] private Image _progressBarMoveEffect;
	[SerializeField] private Text _score;
	[SerializeField] private Text _scoreMulti;

	/// <summary>
	/// Grade multiplier, from 1 up to maxGrade + 1; it also sets how many progress bars are
	/// visible.
	/// </summary>
	private int curScoreMulti = 1;
	private float unitScore;
	private FashionBattleScoreContext.GetPhotoTimeScoreSolver getPhotoTimeScoreSolver;

	private Text curStatTextUI;
	private float curStatScore;
	/// <summary>
	/// Sum of all stat scores added so far, without the multiplier; it is rounded after each
	/// addition.
	/// </summary>
	private float totalScore;
	private string leftName;
	private string rightName;
	private int prevNpcScore;
	private int statIdx;

	private CanvasGroup _scoreRootObjGroup;
	private CanvasGroup _stat1CanvasGroup;
	private CanvasGroup _stat2CanvasGroup;
	private Transform _stat1Transform;
	private Transform _stat2Transform;

	/// <summary>
	/// Finds the Stat1 and Stat2 panels under the score root by name, so both children and their
	/// CanvasGroups must exist before Awake.
	/// </summary>
	void Awake() {
		_scoreRootObjGroup = _scoreRootObj.GetComponent<CanvasGroup>();
		_stat1Transform = _scoreRootObj.transform.Find(string.Format("Stat1"));
		_stat2Transform = _scoreRootObj.transform.Find(string.Format("Stat2"));
		_stat1CanvasGroup = _stat1Transform.GetComponent<CanvasGroup>();
		_stat2CanvasGroup = _stat2Transform.GetComponent<CanvasGroup>();
	}

	public void Init(float unitScore, FashionBattleScoreContext.GetPhotoTimeScoreSolver getPhotoTimeScoreSolver) {
		this.unitScore = unitScore;
		this.getPhotoTimeScoreSolver = getPhotoTimeScoreSolver;
		this.curScoreMulti = 1;
		_scoreRootObj.gameObject.SetActive(false);
	}

	public int GetTotalScore() {
		// For example, totalScore 1300 with multiplier 2 gives 2600.
		return Mathf.RoundToInt(totalScore * curScoreMulti);
	}

	public Vector3 GetPhotoTimeScoreAniTargetPos() {
		// curStatTextUI is only set by ShowScore, so this depends on ShowScore having run.
		return curStatTextUI.transform.parent.position;
	}

	/// <summary>
	/// Fades the root in without waiting for it, then shows each entry of both score maps one at a
	/// time, in dictionary order.
	/// </summary>
	public IEnumerator ShowScore() {
		_scoreRootObj.gameObject.SetActive(true);
		_score.text = string.Format("{0}<size={1}>{2}</size>", 0, _score.fontSize - 20, ST.Get("unit_score"));
		_scoreMulti.text = string.Format("x{0}", curScoreMulti);
		SetProgressBar(0f);
		Util.RollUp(this, 0.2f, 0f, 1f, v => _scoreRootObjGroup.alpha = v);

		Dictionary<CostumeStatType, float> statScoreMap = Def.costumeDefinition.statScoreMap;
		_stat1Transform.gameObject.SetActive(true);
		_stat2Transform.gameObject.SetActive(false);
		int statIdx = 0;
		totalScore = 0f;
		var statUIChr = _stat1Transform;
		var statText = statUIChr.Find("t-stat").GetComponent<Text>();
		var valueText = statUIChr.Find("t-val").GetComponent<Text>();
		curStatTextUI = valueText;
		foreach (var elem in statScoreMap) {
			curStatScore = elem.Value;
			statText.text = ST.Get(elem.Key.ToString());
			valueText.text = Mathf.RoundToInt(curStatScore).ToString();
			_stat1CanvasGroup.alpha = 1f;

			// effect
			PlayEffectParticle(statUIChr.Find("Effect").gameObject);
			SoundManager.PlayOneShot("FashionShowScore");

			// anim
			yield return Util.RollUp(this, 0.2f, 0f, 1f, v => statUIChr.localScale = Vector3.one * (v + Mathf.Sin(v * Mathf.PI) * 0.6f));
			yield return DoTotalScoreUpdate(Mathf.RoundToInt(totalScore), curStatScore);
			yield return new WaitForSeconds(0.8f);

			// hide
			yield return Util.RollUp(this, 0.2f, 1f, 0f, v => _stat1CanvasGroup.alpha = v);
			statIdx++;
		}

		_stat1Transform.gameObject.SetActive(false);
		_stat2Transform.gameObject.SetActive(true);
		Dictionary<string, float> bonusStatScoreMap = Def.costumeDefinition.bonusStatScoreMap;
		statUIChr = _stat2Transform;
		var statUIChrEffect = statUIChr.Find("Effect");
		statText = statUIChr.Find("t-stat").GetComponent<Text>();
		valueText = statUIChr.Find("t-val").GetComponent<Text>();
		curStatTextUI = valueText;

		foreach (var elem in bonusStatScoreMap) {
			curStatScore = bonusStatScoreMap[elem.Key];
			statText.text = ST.GetTasteCatchConditionName(elem.Key);
			valueText.text = Mathf.RoundToInt(curStatScore).ToString();
			// A bonus of zero or less gets no particles and shows the Back_Disable overlay
			// instead.
			if (bonusStatScoreMap[elem.Key] > 0) {
				statUIChrEffect.gameObject.SetActive(true);
				// effect
				PlayEffectParticle(statUIChrEffect.gameObject);
				statUIChr.Find("Back_Disable").gameObject.SetActive(false);
			} else {
				statUIChrEffect.gameObject.SetActive(false);
				statUIChr.Find("Back_Disable").gameObject.SetActive(true);
			}

			_stat2CanvasGroup.alpha = 1f;

			SoundManager.PlayOneShot("FashionShowScore");

			// anim
			yield return Util.RollUp(this, 0.2f, 0f, 1f, v => statUIChr.localScale = Vector3.one * (v + Mathf.Sin(v * Mathf.PI) * 0.6f));
			yield return DoTotalScoreUpdate(Mathf.RoundToInt(totalScore), curStatScore);
			yield return new WaitForSeconds(0.8f);

			// hide
			yield return Util.RollUp(this, 0.2f, 1f, 0f, v => _stat2CanvasGroup.alpha = v);
			statIdx++;
		}
	}

	public IEnumerator ShowPhotoTimeScore() {
		// Reuses the Stat2 panel and adds the solver's value onto the total left by ShowScore.
		curStatScore = getPhotoTimeScoreSolver();

		var statUIChr = _stat2Transform;
		statUIChr.Find("t-stat").GetComponent<Text>().text = ST.Get("photoTime");
		statUIChr.Find("t-val").GetComponent<Text>().text = Mathf.RoundToInt(curStatScore).ToString();
		statUIChr.Find("Effect").gameObject.SetActive(true);
		statUIChr.Find("Back_Disable").gameObject.SetActive(false);
		

		_stat2CanvasGroup.alpha = 1f;

		
		// effect
		PlayEffectParticle(statUIChr.Find("Effect").gameObject);
		SoundManager.PlayOneShot("FashionShowScore");

		// anim
		yield return Util.RollUp(this, 0.2f, 0f, 1f, v => statUIChr.localScale = Vector3.one * (v + Mathf.Sin(v * Mathf.PI) * 0.6f));
		yield return DoTotalScoreUpdate(Mathf.RoundToInt(totalScore), curStatScore);
		yield return new WaitForSeconds(0.8f);

		// hide
		yield return Util.RollUp(this, 0.2f, 1f, 0f, v => _stat2CanvasGroup.alpha = v);
	}

	/// <summary>
	/// Only hides the score root.
	/// </summary>
	public void ShowResultBtn() {
		_scoreRootObj.gameObject.SetActive(false);
	}

	public void SetVisibleScoreRootObj(bool vis) {
		_scoreRootObj.SetActive(vis);
	}

	//0< progressBarValue <1
	private void SetProgressBarElem(int progressBarIdx, float progressBarValue) {
		// The child named "tinting" keeps its UV origin and stretches its UV width by a fixed
		// factor; every other RawImage has its UV width set to the fill fraction. All of them are
		// resized to 979·value wide and 161 tall.
		var progressBarTarr = _progressBar[progressBarIdx].GetComponentsInChildren<RawImage>();
		foreach (var progressBar in progressBarTarr) {
			if (progressBar.name == "tinting") {
				progressBar.uvRect = new Rect(progressBar.uvRect.x, progressBar.uvRect.y, 2.7577465f * progressBarValue, 1.0f);
			} else {
				progressBar.uvRect = new Rect(0f, 0f, progressBarValue, 1.0f);
			}
			progressBar.rectTransform.sizeDelta = new Vector2(979f * progressBarValue, 161f);
		}
	}

	/// <summary>
	/// Bars below the current grade are drawn full, and the current bar shows the remainder inside
	/// one unit. For example, unitScore 1000 and score 1300 give a fraction of 0.3 and a cursor at
	/// about 293.7. At the top grade the cursor stays at the full width of 979. With three bars,
	/// the multiplier can be at most 3 here.
	/// </summary>
	private void SetProgressBar(float curScore) {
		for (int i = 0; i < 3; i++) {
			_progressBar[i].gameObject.SetActive(i < curScoreMulti);
			if (i < curScoreMulti - 1) {
				SetProgressBarElem(i, 1f);
			}
		}

		if (curScoreMulti < Def.auditionDefinition.maxGrade + 1) {
			var progValue = (curScore % unitScore) / unitScore;
			SetProgressBarElem(curScoreMulti - 1, progValue);
			_progressBarCursor.anchoredPosition = new Vector2(979f * progValue, 0);
			_progressBarMoveEffect.rectTransform.sizeDelta = new Vector2(979f * progValue, 161f);
		} else {
			_progressBarCursor.anchoredPosition = new Vector2(979f, 0);
			_progressBarMoveEffect.rectTransform.sizeDelta = new Vector2(979f, 161f);
		}
	}


	/// <summary>
	/// Counts the score up from prevChrScore to prevChrScore + add over 0.2s. The multiplier is
	/// worked out from the end score, so it changes on the first frame, and when it does the score
	/// and multiplier labels pop from scale 2 to 1. For example, prev 800, add 500 and unit 1000
	/// give 1300 / 1000 + 1 = 2.
	/// </summary>
	private IEnumerator DoTotalScoreUpdate(float prevChrScore, float add) {
		if (add > 0) {
			// Fades the move effect out over one second alongside the count-up, and only for
			// positive additions.
			Util.RollUp(this, 1f, 1f, 0f, v => UIHelper.SetGraphicAlpha(_progressBarMoveEffect, v));
		}

		int finalScore = Mathf.RoundToInt(prevChrScore + add);
		yield return Util.RollUp(this, 0.2f, 0f, add, v => {
			var prevScoreMulti = curScoreMulti;

			curScoreMulti = Mathf.Min(Def.auditionDefinition.maxGrade + 1, (int)(prevChrScore + add) / (int)unitScore + 1);
			if (prevScoreMulti != curScoreMulti) {
				_scoreMulti.text = string.Format("x{0}", curScoreMulti);
				Util.RollUp(this, 0.2f, 2f, 1f, v2 => {
					_score.transform.localScale = Vector3.one * v2;
					_scoreMulti.transform.localScale = Vector3.one * v2;
				}, null, Util.EasedInOutValue);
			}
			_score.text = string.Format("{0:####}<size={1}>{2}</size>", Mathf.RoundToInt((prevChrScore + v) * curScoreMulti), _score.fontSize - 20, ST.Get("unit_score"));
			SetProgressBar(prevChrScore + v);
		});

		// The total is stored rounded after the animation, so fractional stat scores do not carry
		// over.
		totalScore = finalScore;
	}

	/// <summary>
	/// Plays only the ParticleSystems on direct children, not deeper descendants; a null object is
	/// ignored.
	/// </summary>
	private void PlayEffectParticle(GameObject effObj) {
		if (effObj == null) {
			return;
		}
		for (int i = 0; i < effObj.transform.childCount; i++) {
			var childEffectTransform = effObj.transform.GetChild(i);
			if(childEffectTransform != null) {
				var particle = childEffectTransform.gameObject.GetComponent<ParticleSystem>();
				if(particle != null) {
					particle.Play();
				}
			}
		}
	}
}
