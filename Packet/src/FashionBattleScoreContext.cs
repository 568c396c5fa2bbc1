/*
 * Drives a fashion-battle score reveal as Unity coroutines, comparing the player's per-stat scores
 * against an NPC's one round at a time. Init supplies the NPC's running scores and two callbacks.
 * ShowScore then walks the regular stats on the Stat1/Stat2 panels and the bonus stats on the
 * Stat3/Stat4 panels, and ShowPhotoTimeScore adds one more round on Stat3/Stat4. Each round plays
 * the winner's effect, pops both panels, animates the totals and the split progress bar through
 * DoTotalScoreUpdate, then fades the panels out. totalScore, prevNpcScore and statIdx carry over
 * between rounds and between the two coroutines, so ShowPhotoTimeScore must run after ShowScore
 * finishes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FashionBattleScoreContext : MonoBehaviour {
	/// <summary>
	/// Caches the four stat panels and their CanvasGroups. Transform.Find with a plain name
	/// searches only direct children, so each StatN must be a direct child of _scoreRootObj; if one
	/// is missing, its Transform stays null and the GetComponent call below throws.
	/// </summary>
	private void Awake() {
		_scoreRootObjGroup = _scoreRootObj.GetComponent<CanvasGroup> ();
		_stat1Transform = _scoreRootObj.transform.Find (string.Format ("Stat1"));
		_stat2Transform = _scoreRootObj.transform.Find (string.Format ("Stat2"));
		_stat3Transform = _scoreRootObj.transform.Find (string.Format ("Stat3"));
		_stat4Transform = _scoreRootObj.transform.Find (string.Format ("Stat4"));
		_stat1CanvasGroup = _stat1Transform.GetComponent<CanvasGroup>();
		_stat2CanvasGroup = _stat2Transform.GetComponent<CanvasGroup>();
		_stat3CanvasGroup = _stat3Transform.GetComponent<CanvasGroup>();
		_stat4CanvasGroup = _stat4Transform.GetComponent<CanvasGroup>();
	}

	/// <summary>
	/// Must run before ShowScore, which indexes base_score and calls both solvers. It also hides
	/// the score panel and the result button until the reveal starts.
	/// </summary>
	public void Init(List<int> base_score, GetFBPctSolver getFashionBattleSolver, GetPhotoTimeScoreSolver getPhotoTimeScoreSolver) {
		this.base_score = base_score;
		this.getFashionBattlePctSolver = getFashionBattleSolver;
		this.getPhotoTimeScoreSolver = getPhotoTimeScoreSolver;

		_scoreRootObj.gameObject.SetActive(false);
		_btnShowResult.gameObject.SetActive(false);
	}

	/// <summary>
	/// totalScore is kept as a float sum of the round scores and rounded only here, so fractions
	/// are not lost between rounds.
	/// </summary>
	public int GetTotalScore() { return Mathf.RoundToInt(this.totalScore); }

	/// <summary>
	/// Returns the position of the panel that holds curStatTextUI, because t-val is a direct child
	/// of its panel. After ShowScore's bonus loop this is the Stat3 panel, which ShowPhotoTimeScore
	/// also uses. curStatTextUI is null until ShowScore has started.
	/// </summary>
	public Vector3 GetPhotoTimeScoreAniTargetPos() { return curStatTextUI.transform.parent.position; }

	public IEnumerator ShowScore() {
		_scoreRootObj.gameObject.SetActive(true);

		// Both totals restart at 0 with font size 50, the same size DoTotalScoreUpdate gives a 0%
		// share.
		_leftScore.fontSize  = 50;
		_leftScore.text      = string.Format ("{0}{1}", 0, ST.Get ("unit_score"));
		_rightScore.fontSize = 50;
		_rightScore.text     = string.Format ("{0}{1}", 0, ST.Get ("unit_score"));

		SetProgressBar(0.5f);

		// The fade-in's result is not yielded, unlike the fade-outs below, so the first round does
		// not wait on it.
		Util.RollUp (this, SCORE_ROLLUP_DELAY, 0f, 1f, (float v) => { _scoreRootObjGroup.alpha = v; });

		var statScoreMap = Def.costumeDefinition.statScoreMap;

		_stat1Transform.gameObject.SetActive (true);
		_stat2Transform.gameObject.SetActive (true);
		_stat3Transform.gameObject.SetActive (false);
		_stat4Transform.gameObject.SetActive (false);

		// Resets the state shared by every round. statIdx indexes base_score across both loops
		// here and across ShowPhotoTimeScore.
		this.prevNpcScore = 0;
		this.statIdx      = 0;
		this.totalScore   = 0.0f;

		Transform statUIChr       = _stat1Transform;
		Transform statUINpc       = _stat2Transform;
		Text      chrStatText     = statUIChr.Find ("t-stat").GetComponent<Text>();
		Text      npcStatText     = statUINpc.Find ("t-stat").GetComponent<Text>();
		Text      chrValText      = statUIChr.Find ("t-val").GetComponent<Text>();
		Text      npcValText      = statUINpc.Find ("t-val").GetComponent<Text>();
		Transform statUIChrEffect = statUIChr.Find("Effect");
		Transform statUINpcEffect = statUINpc.Find("Effect");
		this.curStatTextUI = chrValText;

		foreach (var elem in statScoreMap) {
			this.initStatScore = this.curStatScore = elem.Value;
			chrStatText.text                       = ST.Get (elem.Key.ToString ());
			npcStatText.text                       = ST.Get (elem.Key.ToString ());
			chrValText.text                        = Mathf.RoundToInt (this.curStatScore).ToString();
			// base_score holds the NPC's cumulative total after each round, so the NPC's score for
			// this round is the difference from the previous total. For example, base_score [30,
			// 70] shows 30 in the first round, then 40.
			npcValText.text                        = (base_score [this.statIdx] - this.prevNpcScore).ToString();

			_stat1CanvasGroup.alpha = 1.0f;
			_stat2CanvasGroup.alpha = 1.0f;

			// エファクト再生
			if (this.curStatScore >= base_score[this.statIdx] - this.prevNpcScore) {
				// A tie also lands here: the player's effect plays whenever its score is at least
				// the NPC's round score, and only the winner's effect object stays active.
				statUIChrEffect.gameObject.SetActive (true);
				PlayEffectParticle (statUIChrEffect.gameObject);
				statUIChrEffect.GetComponent<CanvasGroup> ().alpha = 1.0f;
				statUIChrEffect.localScale = Vector3.one;
				statUINpcEffect.gameObject.SetActive (false);
			} else {
				statUINpcEffect.gameObject.SetActive (true);
				PlayEffectParticle (statUINpcEffect.gameObject);
				statUINpcEffect.GetComponent<CanvasGroup> ().alpha = 1.0f;
				statUINpcEffect.localScale = Vector3.one;
				statUIChrEffect.gameObject.SetActive (false);
			}

			// スコア表示
			Util.RollUp(this, STAT_SCORE_ROLLUP_DELAY, 0f, 1f, (float v) => { statUIChr.localScale = Vector3.one * (v + Mathf.Sin (v * Mathf.PI) * 0.6f); });
			// This line and the one above scale both panels by v + 0.6·sin(πv). The scale starts
			// at 0, overshoots to 1.1 at v = 0.5 and about 1.19 near v = 0.68, and ends at exactly
			// 1, giving a pop-in. Neither pop is yielded.
			Util.RollUp(this, STAT_SCORE_ROLLUP_DELAY, 0f, 1f, (float v) => { statUINpc.localScale = Vector3.one * (v + Mathf.Sin (v * Mathf.PI) * 0.6f); });
			SoundManager.PlayOneShot("FashionShowScore");
			yield return new WaitForSeconds(0.2f);

			// 集計スコア更新
			yield return DoTotalScoreUpdate(Mathf.RoundToInt(this.totalScore), Mathf.RoundToInt(this.totalScore + curStatScore), this.prevNpcScore, base_score[this.statIdx], this.statIdx);
			// The animation receives the old and new totals explicitly, so the fields are updated
			// only after it ends. prevNpcScore then becomes this round's cumulative NPC total,
			// ready for the next subtraction.
			this.totalScore   += curStatScore;
			this.prevNpcScore  = base_score[this.statIdx];
			yield return new WaitForSeconds(0.8f);

			// 退場
			yield return Util.RollUp (this, 0.2f, 1.0f, 0f, (float v) => { _stat1CanvasGroup.alpha = v; _stat2CanvasGroup.alpha = v; });

			// statIdx is not reset before the bonus loop, so bonus rounds read base_score entries
			// that follow the regular stats. base_score therefore needs one entry per regular
			// stat, one per bonus stat and one for photo time.
			this.statIdx++;
		}

		_stat1Transform.gameObject.SetActive (false);
		_stat2Transform.gameObject.SetActive (false);
		_stat3Transform.gameObject.SetActive (true);
		_stat4Transform.gameObject.SetActive (true);


		var bonusStatScoreMap = Def.costumeDefinition.bonusStatScoreMap;

		statUIChr       = _stat3Transform;
		statUINpc       = _stat4Transform;
		chrStatText     = statUIChr.Find ("t-stat").GetComponent<Text>();
		npcStatText     = statUINpc.Find ("t-stat").GetComponent<Text>();
		chrValText      = statUIChr.Find ("t-val").GetComponent<Text>();
		npcValText      = statUINpc.Find ("t-val").GetComponent<Text>();
		statUIChrEffect = statUIChr.Find("Effect");
		statUINpcEffect = statUINpc.Find("Effect");
		this.curStatTextUI = chrValText;

		foreach (var elem in bonusStatScoreMap) {
			this.initStatScore = this.curStatScore = bonusStatScoreMap[elem.Key];
			chrStatText.text = ST.GetTasteCatchConditionName(elem.Key);
			npcStatText.text = ST.GetTasteCatchConditionName(elem.Key);
			chrValText.text = Mathf.RoundToInt (this.curStatScore).ToString();
			npcValText.text = (base_score [this.statIdx] - this.prevNpcScore).ToString();

			// The player's Back_Disable overlay is shown for bonus scores of zero or below.
			if (bonusStatScoreMap[elem.Key] > 0) {
				statUIChr.Find ("Back_Disable").gameObject.SetActive (false);
			} else {
				statUIChr.Find ("Back_Disable").gameObject.SetActive (true);
			}

			// エファクト再生
			if (this.curStatScore >= base_score[this.statIdx] - this.prevNpcScore) {
				statUIChrEffect.gameObject.SetActive (true);
				PlayEffectParticle (statUIChrEffect.gameObject);
				statUIChrEffect.GetComponent<CanvasGroup> ().alpha = 1.0f;
				statUIChrEffect.localScale = Vector3.one;
				statUINpcEffect.gameObject.SetActive (false);
			} else {
				statUINpcEffect.gameObject.SetActive (true);
				PlayEffectParticle (statUINpcEffect.gameObject);
				statUINpcEffect.GetComponent<CanvasGroup> ().alpha = 1.0f;
				statUINpcEffect.localScale = Vector3.one;
				statUIChrEffect.gameObject.SetActive (false);
			}

			_stat3CanvasGroup.alpha = 1.0f;
			_stat4CanvasGroup.alpha = 1.0f;

			// スコア表示
			Util.RollUp(this, STAT_SCORE_ROLLUP_DELAY, 0f, 1f, (float v) => { statUIChr.localScale = Vector3.one * (v + Mathf.Sin (v * Mathf.PI) * 0.6f); });
			Util.RollUp(this, STAT_SCORE_ROLLUP_DELAY, 0f, 1f, (float v) => { statUINpc.localScale = Vector3.one * (v + Mathf.Sin (v * Mathf.PI) * 0.6f); });
			SoundManager.PlayOneShot("FashionShowScore");
			yield return new WaitForSeconds(0.2f);

			// 集計スコア更新
			yield return DoTotalScoreUpdate(Mathf.RoundToInt(this.totalScore), Mathf.RoundToInt(this.totalScore + curStatScore), this.prevNpcScore, base_score[this.statIdx], this.statIdx);
			this.totalScore   += curStatScore;
			this.prevNpcScore  = base_score[this.statIdx];
			yield return new WaitForSeconds(0.8f);

			// 退場
			yield return Util.RollUp (this, 0.2f, 1.0f, 0f, (float v) => { _stat3CanvasGroup.alpha = v; _stat4CanvasGroup.alpha = v; });

			this.statIdx ++;
		}
	}

	public IEnumerator ShowPhotoTimeScore() {
		// Runs one final round using statIdx and prevNpcScore exactly as ShowScore left them. The
		// NPC's value is therefore base_score at index (regular plus bonus count) minus the last
		// bonus total. This method leaves statIdx and prevNpcScore unchanged.
		this.curStatScore = getPhotoTimeScoreSolver ();

		Transform statUIChr       = _stat3Transform;
		Transform statUINpc       = _stat4Transform;
		Text      chrStatText     = statUIChr.Find ("t-stat").GetComponent<Text>();
		Text      npcStatText     = statUINpc.Find ("t-stat").GetComponent<Text>();
		Text      chrValText      = statUIChr.Find ("t-val").GetComponent<Text>();
		Text      npcValText      = statUINpc.Find ("t-val").GetComponent<Text>();
		Transform statUIChrEffect = statUIChr.Find("Effect");
		Transform statUINpcEffect = statUINpc.Find("Effect");

		chrStatText.text = ST.Get ("photoTime");
		npcStatText.text = ST.Get ("photoTime");
		chrValText.text  = Mathf.RoundToInt (this.curStatScore).ToString();
		npcValText.text  = (base_score [this.statIdx] - this.prevNpcScore).ToString();

		// Unlike the bonus rounds, the player's Back_Disable overlay is hidden here whatever the
		// photo score.
		statUIChr.Find ("Back_Disable").gameObject.SetActive (false);

		// エファクト再生
		if (this.curStatScore >= base_score[this.statIdx] - this.prevNpcScore) {
			statUIChrEffect.gameObject.SetActive (true);
			PlayEffectParticle (statUIChrEffect.gameObject);
			statUIChrEffect.GetComponent<CanvasGroup> ().alpha = 1.0f;
			statUIChrEffect.localScale = Vector3.one;
			statUINpcEffect.gameObject.SetActive (false);
		} else {
			statUINpcEffect.gameObject.SetActive (true);
			PlayEffectParticle (statUINpcEffect.gameObject);
			statUINpcEffect.GetComponent<CanvasGroup> ().alpha = 1.0f;
			statUINpcEffect.localScale = Vector3.one;
			statUIChrEffect.gameObject.SetActive (false);
		}

		_stat3CanvasGroup.alpha = 1.0f;
		_stat4CanvasGroup.alpha = 1.0f;

		// スコア表示
		Util.RollUp(this, STAT_SCORE_ROLLUP_DELAY, 0f, 1f, (float v) => { statUIChr.localScale = Vector3.one * (v + Mathf.Sin (v * Mathf.PI) * 0.6f); });
		Util.RollUp(this, STAT_SCORE_ROLLUP_DELAY, 0f, 1f, (float v) => { statUINpc.localScale = Vector3.one * (v + Mathf.Sin (v * Mathf.PI) * 0.6f); });
		SoundManager.PlayOneShot("FashionShowScore");
		yield return new WaitForSeconds(0.2f);

		// 集計スコア更新
		yield return DoTotalScoreUpdate(Mathf.RoundToInt(this.totalScore), Mathf.RoundToInt(this.totalScore + curStatScore), this.prevNpcScore, base_score[this.statIdx], this.statIdx);
		this.totalScore   += curStatScore;
		yield return new WaitForSeconds(0.8f);

		// 退場
		yield return Util.RollUp (this, 0.2f, 1.0f, 0f, (float v) => { _stat3CanvasGroup.alpha = v; _stat4CanvasGroup.alpha = v; });
	}

	/// <summary>
	/// Reverses the visibility Init set: the score panel is hidden and the result button is shown.
	/// </summary>
	public void ShowResultBtn() {
		_scoreRootObj.gameObject.SetActive (false);
		_btnShowResult.gameObject.SetActive (true);
	}

	public void SetVisibleScoreRootObj(bool vis) { _scoreRootObj.SetActive(vis); }

	/// <summary>
	/// pct is the player's share as a percentage from 0 to 100, and the bar is 979 units wide and
	/// 161 tall. Left images take the first progW of both width and texture, right images take the
	/// rest, so the two meet at the cursor. For example, pct 60 gives progW 0.6, a left width of
	/// 587.4, a right width of 391.6 and a cursor x of 587.4.
	/// </summary>
	private void SetProgressBar(float pct) {
		var progW = pct * 0.01f;
		var images4Player = _leftProgressBar.GetComponentsInChildren<RawImage> ();
		foreach (var elem in images4Player) {
			elem.rectTransform.sizeDelta = new Vector2 (979 * progW, 161);
			elem.uvRect = new Rect (0.0f, 0.0f, progW, 1);
		}
		var images4Npc = _rightProgressBar.GetComponentsInChildren<RawImage> ();
		foreach (var elem in images4Npc) {
			elem.rectTransform.sizeDelta = new Vector2 (979 * (1.0f - progW), 161);
			elem.uvRect = new Rect (progW, 0, 1.0f - progW, 1);
		}
		_progressBarCursor.anchoredPosition = new Vector2 (979 * progW, 0);
	}

	/// <summary>
	/// Returns the player's share of the bar as a whole percentage for a running total and round
	/// index. The NPC's share is 100 minus this value.
	/// </summary>
	public delegate int GetFBPctSolver(int totalScore, int step);
	/// <summary>
	/// Supplies the player's score for the photo time round.
	/// </summary>
	public delegate int GetPhotoTimeScoreSolver();

	private IEnumerator DoTotalScoreUpdate(int prevChrScore, int chrScore, int prevNpcScore, int npcScore, int step) {
		// The start share is computed from the previous total at the previous round index, so the
		// first round passes step -1 to the solver.
		float curLeftPct = this.getFashionBattlePctSolver (prevChrScore, step - 1);
		float curRightPct = 100.0f - curLeftPct;

		// 集計表示
		float leftyPct = this.getFashionBattlePctSolver (chrScore, step);
		float rightyPct = 100.0f - leftyPct;

		float startPctL = curLeftPct;
		float dletaPctL = leftyPct - startPctL;

		float startPctR = curRightPct;
		float dletaPctR = rightyPct - startPctR;
		// Interpolates both shares and both displayed scores as v runs from 0 to 1. Because the
		// call is yielded, the calling round waits for it. Font size grows with share as
		// round(pct·0.4)+50, so 0% gives 50, 60% gives 74 and 100% gives 90.
		yield return Util.RollUp (this, SCORE_TOTAL_DELAY, 0.0f, 1.0f, (float v) => {
			curLeftPct  = startPctL + dletaPctL * v;
			curRightPct = startPctR + dletaPctR * v;
			SetProgressBar (curLeftPct);
			_leftScore.fontSize  = Mathf.RoundToInt (curLeftPct * 0.4f) + 50;
			_leftScore.text      = string.Format ("{0}{1}", Mathf.RoundToInt (prevChrScore + (chrScore - prevChrScore) * v), ST.Get ("unit_score"));
			_rightScore.fontSize = Mathf.RoundToInt (curRightPct * 0.4f) + 50;
			_rightScore.text     = string.Format ("{0}{1}", Mathf.RoundToInt (prevNpcScore + (npcScore - prevNpcScore) * v), ST.Get ("unit_score"));
		});
	}

	/// <summary>
	/// Plays the particle systems on direct children of effObj only; Play(true) also starts each
	/// system's own child systems. A null object is ignored.
	/// </summary>
	private void PlayEffectParticle(GameObject effObj) {
		if (effObj == null) {
			return;
		}
		for (int i = 0; i < effObj.transform.childCount; i++) {
			Transform tra = effObj.transform.GetChild (i);
			if (tra != null) {
				ParticleSystem p2 = tra.gameObject.GetComponent<ParticleSystem> ();
				if (p2 != null) {
					p2.Play (true);
				}
			}
		}
	}

	// Serialize Fields
	[SerializeField] GameObject _scoreRootObj;
	[SerializeField] Transform  _leftProgressBar;
	[SerializeField] Transform  _rightProgressBar;
	[SerializeField] RectTransform  _progressBarCursor;
	[SerializeField] Text       _leftScore;
	[SerializeField] Text       _rightScore;
	[SerializeField] Button     _btnShowResult;

	// Members
	private List<int>     base_score;
	/// <summary>
	/// Set by Init and called twice per round by DoTotalScoreUpdate, once for the start share and
	/// once for the end share.
	/// </summary>
	private GetFBPctSolver getFashionBattlePctSolver;
	private GetPhotoTimeScoreSolver getPhotoTimeScoreSolver;
	/// <summary>
	/// The player's value text on the panel in use, read by GetPhotoTimeScoreAniTargetPos.
	/// </summary>
	private Text          curStatTextUI;
	private float         initStatScore;
	/// <summary>
	/// The player's score for the current round, taken from a stat map or the photo time solver. It
	/// is added to totalScore after its animation ends.
	/// </summary>
	private float         curStatScore;
	private float         totalScore;
	private string        leftName;
	private string        rightName;
	/// <summary>
	/// The NPC's cumulative total at the end of the previous round, or 0 before the first round.
	/// </summary>
	private int           prevNpcScore;
	/// <summary>
	/// Round counter into base_score, shared by ShowScore and ShowPhotoTimeScore.
	/// </summary>
	private int           statIdx;

	private CanvasGroup _scoreRootObjGroup;
	private CanvasGroup _stat1CanvasGroup;
	private CanvasGroup _stat2CanvasGroup;
	private CanvasGroup _stat3CanvasGroup;
	private CanvasGroup _stat4CanvasGroup;
	private Transform   _stat1Transform;
	private Transform   _stat2Transform;
	private Transform   _stat3Transform;
	private Transform   _stat4Transform;

	// Constants
	private const float SCORE_ROLLUP_DELAY      = 0.2f;
	/// <summary>
	/// Durations passed to Util.RollUp for the panel fade-in, the total update and each panel pop.
	/// </summary>
	private const float SCORE_TOTAL_DELAY       = 0.2f;
	private const float STAT_SCORE_ROLLUP_DELAY = 0.2f;
}
