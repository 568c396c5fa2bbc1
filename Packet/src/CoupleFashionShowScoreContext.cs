/*
 * Drives the animated score panel of a couple fashion show. Stat scores, then bonus stats, then a
 * photo-time score are revealed one at a time, and each is added to a running total. Every reveal
 * goes through DoTotalScoreUpdate, which tweens the score text, advances the grade and redraws the
 * segmented progress bar through SetProgressBar. The grade decides how many bar segments show and
 * how many event tokens the reward label offers. Init must set the scoring parameters before
 * ShowScore, and ShowPhotoTimeScore adds on top of the total that ShowScore leaves.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CoupleFashionShowScoreContext : MonoBehaviour
{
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
    private Text _getRewardCnt;
    [SerializeField]
    private RawImage _eventTokenIcon;

    /// <summary>
    /// Points per grade; SetProgressBar, DoTotalScoreUpdate and GetTokenCnt all divide by it, the
    /// last two after truncating it to int, so it must be at least 1.
    /// </summary>
    private float unitScore;
    private int baseGetToken;
    private int getTokenPerUnit;
    private FashionBattleScoreContext.GetPhotoTimeScoreSolver getPhotoTimeScoreSolver;

    /// <summary>
    /// Value text of the stat shown last; its parent's position is the photo-time animation target,
    /// so it stays null until ShowScore runs.
    /// </summary>
    private Text curStatTextUI;
    private float curStatScore;
    private float totalScore;
    private int prevNpcScore;
    private int statIdx;
    /// <summary>
    /// Starts at 1 in Init and equals one more than the number of full bar segments, capped at
    /// maxGrade + 1.
    /// </summary>
    private int curScoreGrade;

    private CanvasGroup _scoreRootObjGroup;
    private CanvasGroup _stat1CanvasGroup;
    private CanvasGroup _stat2CanvasGroup;

    private Transform _stat1Transform;
    private Transform _stat2Transform;

    void Awake()
    {
        _scoreRootObjGroup = _scoreRootObj.GetComponent<CanvasGroup>();
        _stat1Transform = _scoreRootObj.transform.Find(string.Format("Stat1"));
        _stat2Transform = _scoreRootObj.transform.Find(string.Format("Stat2"));

        _stat1CanvasGroup = _stat1Transform.GetComponent<CanvasGroup>();
        _stat2CanvasGroup = _stat2Transform.GetComponent<CanvasGroup>();
    }

    public void Init(float unitScore, int baseGetToken, int getTokenPerUnit, string eventTokenIcon, 
            FashionBattleScoreContext.GetPhotoTimeScoreSolver getPhotoTimeScoreSolver)
    {
        this.unitScore = unitScore;
        this.baseGetToken = baseGetToken;
        this.getTokenPerUnit = getTokenPerUnit;
        this.getPhotoTimeScoreSolver = getPhotoTimeScoreSolver;

        _eventTokenIcon.texture = MonoSingleton<CachedAsset>.instance.GetAssetNow<Texture2D>(AssetWhere.AssetBundle, eventTokenIcon);

        curScoreGrade = 1;
        _scoreRootObj.gameObject.SetActive(false);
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
        _score.text = string.Format("{0}<size={1}>{2}</size>", 0, _score.fontSize - 20, ST.Get("unit_score"));
        _getRewardCnt.text = string.Format("x{0}", baseGetToken + (curScoreGrade - 1) * getTokenPerUnit);
        SetProgressBar(0);

        // The fade-in is started without waiting, so the first stat appears while the panel is
        // still fading in.
        Util.RollUp(this, 0.2f, 0, 1, v => _scoreRootObjGroup.alpha = v);

        var statScoreMap = Def.costumeDefinition.statScoreMap;

        _stat1Transform.gameObject.SetActive(true);
        _stat2Transform.gameObject.SetActive(false);

        int statIdx = 0;
        totalScore = 0;

        Transform statUIChr = _stat1Transform;
        Text statText = statUIChr.Find("t-stat").GetComponent<Text>();
        Text valueText = statUIChr.Find("t-val").GetComponent<Text>();
        curStatTextUI = valueText;

        // For each entry the code sets the name and value, pops the panel, adds the value to the
        // total, holds for 0.8 s and fades out; the same panel is reused for the next entry.
        foreach (var elem in statScoreMap)
        {
            curStatScore = elem.Value;
            statText.text = ST.Get(elem.Key.ToString());
            valueText.text = Mathf.RoundToInt(curStatScore).ToString();

            _stat1CanvasGroup.alpha = 1;
            PlayEffectParticle(statUIChr.Find("Effect").gameObject);

            SoundManager.PlayOneShot("FashionShowScore");
            yield return Util.RollUp(this, 0.2f, 0, 1,
                v =>
                {
                    // The scale passes 1.1 at v = 0.5 (0.5 + sin(π/2) × 0.6) and ends at exactly
                    // 1, giving an overshoot.
                    statUIChr.localScale = Vector3.one * (v + Mathf.Sin(v * Mathf.PI) * 0.6f);
                });

            yield return DoTotalScoreUpdate(Mathf.RoundToInt(totalScore), curStatScore);

            yield return new WaitForSeconds(0.8f);

            yield return Util.RollUp(this, 0.2f, 1, 0, v => _stat1CanvasGroup.alpha = v);

            ++statIdx;
        }
        _stat1Transform.gameObject.SetActive(false);
        _stat2Transform.gameObject.SetActive(true);

        var bonusStatScoreMap = Def.costumeDefinition.bonusStatScoreMap;

        statUIChr = _stat2Transform;
        Transform statUIChrEffect = statUIChr.Find("Effect");
        statText = statUIChr.Find("t-stat").GetComponent<Text>();
        valueText = statUIChr.Find("t-val").GetComponent<Text>();
        curStatTextUI = valueText;

        foreach (var elem in bonusStatScoreMap)
        {
            curStatScore = bonusStatScoreMap[elem.Key];
            statText.text = ST.GetTasteCatchConditionName(elem.Key);
            valueText.text = Mathf.RoundToInt(curStatScore).ToString();

            // Zero or negative bonus entries still go through the total update, but they show the
            // disabled backing and no effect.
            if (bonusStatScoreMap[elem.Key] > 0)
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

            _stat2CanvasGroup.alpha = 1;

            SoundManager.PlayOneShot("FashionShowScore");
            yield return Util.RollUp(this, 0.2f, 0, 1,
                v =>
                {
                    statUIChr.localScale = Vector3.one * (v + Mathf.Sin(v * Mathf.PI) * 0.6f);
                });
    
            yield return DoTotalScoreUpdate(Mathf.RoundToInt(totalScore), curStatScore);

            yield return new WaitForSeconds(0.8f);

            yield return Util.RollUp(this, 0.2f, 1, 0, v => _stat2CanvasGroup.alpha = v);

            ++statIdx;
        }
    }

    public IEnumerator ShowPhotoTimeScore()
    {
        // The value comes from the solver passed to Init and is added to the total that ShowScore
        // left behind.
        curStatScore = getPhotoTimeScoreSolver();

        Transform statUIChr = _stat2Transform;
        statUIChr.Find("t-stat").GetComponent<Text>().text = ST.Get("photoTime");
        statUIChr.Find("t-val").GetComponent<Text>().text = Mathf.RoundToInt(curStatScore).ToString();
        statUIChr.Find("Effect").gameObject.SetActive(true);
        statUIChr.Find("Back_Disable").gameObject.SetActive(false);

        _stat2CanvasGroup.alpha = 1;

        PlayEffectParticle(statUIChr.Find("Effect").gameObject);

        SoundManager.PlayOneShot("FashionShowScore");
        yield return Util.RollUp(this, 0.2f, 0, 1,
            v =>
            {
                statUIChr.localScale = Vector3.one * (v + Mathf.Sin(v * Mathf.PI) * 0.6f);
            });

        yield return DoTotalScoreUpdate(Mathf.RoundToInt(totalScore), curStatScore);

        yield return new WaitForSeconds(0.8f);

        yield return Util.RollUp(this, 0.2f, 1, 0, v => _stat2CanvasGroup.alpha = v);
    }

    public void ShowResultBtn()
    {
        _scoreRootObj.gameObject.SetActive(false);
    }

    public void SetVisibleScoreRootObj(bool vis)
    {
        _scoreRootObj.SetActive(vis);
    }

    void SetProgressBarElem(int progressBarIdx, float progressBarValue)
    {
        var temp = _progressBar[progressBarIdx].GetComponentsInChildren<RawImage>();
        foreach (var t in temp)
        {
            if (t.name == "tinting")
            {
                // The tinting image's UV width is scaled by a fixed factor, while the other images
                // crop their texture to the filled fraction; every image gets width 979 × value.
                t.uvRect = new Rect(t.uvRect.x, t.uvRect.y, 2.7577465f * progressBarValue, 1);
            }
            else
            {
                t.uvRect = new Rect(0, 0, progressBarValue, 1);
            }
            t.rectTransform.sizeDelta = new Vector2(979 * progressBarValue, 161);
        }
    }

    /// <summary>
    /// Segments below the current grade are drawn full, and the current one is partly filled by the
    /// remainder of the score. Example: unitScore 100, score 250, grade 3 gives segments 0 and 1
    /// full, segment 2 at 0.5 and the cursor at x 489.5.
    /// </summary>
    void SetProgressBar(float curScore)
    {
        for (int i = 0; i < _progressBar.Length; ++i)
        {
            _progressBar[i].gameObject.SetActive(i < curScoreGrade);
            if (i < curScoreGrade - 1)
            {
                SetProgressBarElem(i, 1.0f);
            }
        }
        // Once the grade passes the last segment there is no partial segment to fill, so the
        // cursor and effect are pinned at the full width.
        if (curScoreGrade < _progressBar.Length + 1)
        {
            float value = (curScore % unitScore) / unitScore;
            SetProgressBarElem(curScoreGrade - 1, value);

            _progressBarCursor.anchoredPosition = new Vector2(979 * value, 0);
            _progressBarMoveEffect.rectTransform.sizeDelta = new Vector2(979 * value, 161);
        }
        else
        {
            _progressBarCursor.anchoredPosition = new Vector2(979, 0);
            _progressBarMoveEffect.rectTransform.sizeDelta = new Vector2(979, 161);
        }
    }

    /// <summary>
    /// Tweens the shown score from prevChrScore up to prevChrScore + add over 0.2 s, then stores
    /// the rounded sum in totalScore. Callers pass the rounded current total, so each call builds
    /// on the previous one.
    /// </summary>
    IEnumerator DoTotalScoreUpdate(int prevChrScore, float add)
    {
        if (add > 0)
        {
            // The move-effect fade runs only for positive additions and is not awaited.
            Util.RollUp(this, 1, 1, 0, v =>
            {
                UIHelper.SetGraphicAlpha(_progressBarMoveEffect, v);
            });
        }
        int finalScore = Mathf.RoundToInt(prevChrScore + add);

        yield return Util.RollUp(this, 0.2f, 0, add,
            v =>
            {
                float beforeScoreGrade = curScoreGrade;
                // The grade is taken from the final sum rather than the tweened v, so it reaches
                // its new value on the first step. For example, prev 180, add 50 and unitScore 100
                // give 230 / 100 + 1 = 3, limited to maxGrade + 1.
                curScoreGrade = Mathf.Min(Def.auditionDefinition.maxGrade + 1, (int)(prevChrScore + (add)) / (int)unitScore + 1);
                // The reward label and the squash animation run only on the step where the grade
                // changes.
                if (beforeScoreGrade != curScoreGrade)
                {
                    _getRewardCnt.text = string.Format("x{0}", baseGetToken + (curScoreGrade - 1) * getTokenPerUnit);
                    Util.RollUp(this, 0.2f, 2.0f, 1, v2 =>
                    {
                        _score.transform.localScale = new Vector3(1f, v2, 1f);
                        _getRewardCnt.transform.localScale = new Vector3(1f, v2, 1f);
                        _eventTokenIcon.transform.localScale = new Vector3(2f, 2f * v2, 2f);
                    }, 
                    null, Util.EasedInOutValue);
                }

                _score.text = string.Format("{0:####}<size={1}>{2}</size>", Mathf.RoundToInt(prevChrScore + v), _score.fontSize - 20, ST.Get("unit_score"));
                SetProgressBar(prevChrScore + v);
            });
        totalScore = finalScore;
    }

	private void PlayEffectParticle(GameObject effObj)
	{
		if (effObj == null) return;
		// Only direct children of the effect object are checked for a ParticleSystem.
		for (int i = 0; i < effObj.transform.childCount; ++i)
		{
			Transform trans = effObj.transform.GetChild(i);
			if (trans != null)
			{
				ParticleSystem particleSystem = trans.gameObject.GetComponent<ParticleSystem>();
				if (particleSystem != null)
					particleSystem.Play();
			}
		}
	}

    /// <summary>
    /// Adds getTokenPerUnit to baseGetToken for each full unitScore in the rounded total, capped at
    /// baseGetToken + getTokenPerUnit × maxGrade + 1. For example, base 10, 5 per unit, unitScore
    /// 100 and total 370 give 10 + 3 × 5 = 25.
    /// </summary>
    public int GetTokenCnt()
    {
        int tokenCnt = baseGetToken + GetTotalScore() / (int)unitScore * getTokenPerUnit;
        return Mathf.Min(tokenCnt, baseGetToken + getTokenPerUnit * Def.auditionDefinition.maxGrade + 1);
    }
}
