/*
 * Drives one player's icon in a tournament bracket. Init shows either a bot icon or a profile
 * image, sets the name, and scales the icon to a given width. floor and curPosIndex hold the
 * icon's bracket slot: SetGlobalPosIdx sets them from a global index, and a finished
 * AnimWinningMove raises the floor and halves the index. Animator flags and tweens drive the other
 * visual states. The sound methods forward to the parent dialog, so Init must set that dialog
 * first.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ContestPlayerTournamentIconContext : MonoBehaviour
{
    [SerializeField] private GameObject _botIcon;
    [SerializeField] private Text _name;
    [SerializeField] private Text _rank;
    [SerializeField] private Image _crown;
	[SerializeField] private Image _frame;
    [SerializeField] private GameObject _frameContainer;
    [SerializeField] private Material _grayscaleMaterial;
	[SerializeField] private GameObject _profilePos;
	[SerializeField] private SnsProfileImageLoader _snsProfileImage;

    /// <summary>
    /// Frame width recorded in Awake; all scale and radius math is relative to it.
    /// </summary>
    private float orgWidth;
    private int floor;
    private int curPosIndex;
    private bool flip;

    private const string animWinning1Left = "ContestPlayerTournamentIcon_move1_1";
    private const string animWinning1Right = "ContestPlayerTournamentIcon_move1_2";
    private const string animWinning2Left = "ContestPlayerTournamentIcon_move2_1";
    private const string animWinning2Right = "ContestPlayerTournamentIcon_move2_2";
    private const string animWinning3Left = "ContestPlayerTournamentIcon_move3_1";
    private const string animWinning3Right = "ContestPlayerTournamentIcon_move3_2";
    private static string[] candidates1 = { animWinning1Left, animWinning1Right };
    private static string[] candidates2 = { animWinning2Left, animWinning2Right };
    private static string[] candidates3 = { animWinning3Left, animWinning3Right };
    private static string[][] animCandidates = { candidates1, candidates2, candidates3 };

    public Animator _animator;
	private Vector2 _crownOrgSize;
	private ContestTournamentDialog parent;
	private float iconUpwardTime = 0.99f;

	private void Awake()
    {
        // Recorded before any scaling, so orgWidth is the frame's unscaled width.
        orgWidth = _frame.GetComponent<RectTransform>().sizeDelta.x;
        _animator = GetComponent<Animator>();
		_crownOrgSize = _crown.rectTransform.sizeDelta;
    }

	public void Init(ContestTournamentDialog parent, CContestGameRoom.Member player, int curPosIndex, float width)
    {
		this.parent = parent;
        floor = 0;
        this.curPosIndex = curPosIndex;

		bool isNPC = player.isNPC;

		if (isNPC)
        {
            _botIcon.SetActive(true);
			_profilePos.SetActive(false);
        }
        else
        {
			_botIcon.SetActive(false);
			_profilePos.SetActive(true);

			// With no profile image info, the profile slot stays active but no image load is
			// started.
			if (player.profileImageInfo != null)
			{
				_snsProfileImage.InitWithProfileImageInfo(player.ownerId, player.profileImageInfo.Value);
			}
        }
        _name.text = player.name;

		// Clears any grayscale left over from earlier use, since the same icon object may be
		// reused.
		SetIconGrayscale(false);
        SetWidth(width);

        _rank.gameObject.SetActive(false);
        _crown.gameObject.SetActive(false);
		_frameContainer.transform.localPosition = Vector3.zero;
		_frameContainer.transform.localScale = Vector3.one;
		_frame.color = new Color(1f, 1f, 1f);
	}

	/// <summary>
	/// Restores the frame container's position, scale and color to the same values Init sets.
	/// </summary>
	public void InitChangedByAnimation()
	{
		_frameContainer.transform.localPosition = Vector3.zero;
		_frameContainer.transform.localScale = Vector3.one;
		_frame.color = new Color(1f, 1f, 1f);
	}

	public int GetCurrentFloor()
    {
        return floor;
    }

    public int GetCurrentPosIndex()
    {
        return curPosIndex;
    }

    /// <summary>
    /// For example, a 100-wide frame given a width of 50 gets a scale of 0.5.
    /// </summary>
    private float GetTargetScale(float width)
    {
        return width / this.orgWidth;
    }

    public void SetWidth(float width)
    {
        float scale = this.GetTargetScale(width);
        transform.localScale = new Vector2(scale, scale);
    }

    public void SetPosition(Vector2 pos)
    {
        transform.localPosition = pos;
    }

    #region Animation

    /// <summary>
    /// Winners at indices 4 and 5 both advance to index 2 on the next floor, because of integer
    /// halving.
    /// </summary>
    private void OnWinningMoveAnimEnd()
    {
        floor++;
        curPosIndex = curPosIndex / 2;
    }

    /// <summary>
    /// Indices 0 to 7 are floor 0, 8 to 11 floor 1, and 12 to 14 floor 2; for example, 10 gives
    /// floor 1, index 2. Values above 14 leave the current state unchanged.
    /// </summary>
    public void SetGlobalPosIdx(int posIdx)
    {
        if (posIdx < 8)
        {
            floor = 0;
            curPosIndex = posIdx;
        }
        else if (posIdx >= 8 && posIdx < 12)
        {
            floor = 1;
            curPosIndex = posIdx - 8;
        }
        else if (posIdx >= 12 && posIdx <= 14)
        {
            floor = 2;
            curPosIndex = posIdx - 12;
        }
    }

    public void SetRank(int rank)
    {
        _rank.gameObject.SetActive(true);
        _rank.text = string.Format(ST.Get("formatContestRankText"), rank);
    }

    /// <summary>
    /// The current on-screen half width, in the parent's units.
    /// </summary>
    private float GetCurrentRadius()
    {
        return (orgWidth / 2f) * transform.localScale.x;
	}

    /// <summary>
    /// Needs at least three line objects, and the first two must each have a "strong" child. The
    /// returned request completes only after all three stages finish.
    /// </summary>
    public Yieldable AnimWinningMove(RectTransform targetRectTrans, List<GameObject> lines)
    {
        AsyncRequest<bool> animAr = new AsyncRequest<bool>();

        // Each stage lasts about 0.33 s, so the three stages together roughly match the 0.99 s
        // scale tween that runs alongside them.
        float sectionMoveTime = this.iconUpwardTime * 0.333f;
        // 스케일 빅컷
		Vector3 startScaleVector = this.transform.localScale;
		// The target's width times its own scale gives the size the icon must reach once it
		// arrives.
		float targetRate = GetTargetScale(targetRectTrans.sizeDelta.x * targetRectTrans.localScale.x);
		Vector3 targetScaleVector = new Vector3(targetRate, targetRate, targetRate);
		Util.RollUp(this, iconUpwardTime, 0f, 1f, (v) => this.transform.localScale = Vector3.Lerp(startScaleVector, targetScaleVector, v));

        // 키우기 + 왼쪽끝까지
        int isRight = curPosIndex % 2 == 0 ? 0 : 1;

        RectTransform strong = lines[0].transform.Find("strong").GetComponent<RectTransform>();
        Vector2 startPos = this.transform.localPosition;
        // Rises by the first line's length plus its own current radius, so the icon's edge clears
        // the line.
        Vector2 targetPos = new Vector2(this.transform.localPosition.x, this.transform.localPosition.y + strong.sizeDelta.y + GetCurrentRadius());
        Util.RollUp(this, sectionMoveTime, 0, 1, (v) =>
        {
            this.transform.localPosition = Vector3.Lerp(startPos, targetPos, v);
            lines[0].transform.localScale = new Vector2(v, v);
        }, null, Util.EasedInOutValue, () =>
        {
            // 옆으로 이동
            strong = lines[1].transform.Find("strong").GetComponent<RectTransform>();
            startPos = this.transform.localPosition;
            // Even indices move right and odd indices move left, toward the shared bracket node.
            targetPos = new Vector2(this.transform.localPosition.x + (strong.rect.height * (isRight == 1 ? -1 : 1)), this.transform.localPosition.y);
            Util.RollUp(this, sectionMoveTime, 0, 1, (v) =>
            {
                this.transform.localPosition = (Vector2.Lerp(startPos, targetPos, v));
                lines[1].transform.localScale = new Vector2(v, v);
            }, null, Util.EasedInOutValue, () => 
            {
                // 줄어들기 + 고정
                startPos = this.transform.localPosition;
                targetPos = targetRectTrans.localPosition;
                Util.RollUp(this, sectionMoveTime, 0, 1, (v) =>
                {
                    this.transform.localPosition = (Vector2.Lerp(startPos, targetPos, v));
                    lines[2].transform.localScale = new Vector2(v, v);
                }, null, Util.EasedInOutValue, () => 
                {
                    this.OnWinningMoveAnimEnd();
                    animAr.Set(true, true);
                });
            });
        });

        // The sound starts together with the animation, not when it ends.
        parent.PlayWinProgress();

        return animAr;
    }

	private void TurnOnChildren(List<GameObject> list)
    {
        for (int i = 0; i < list.Count; ++i)
        {
            list[i].SetActive(true);
        }
    }

    /// <summary>
    /// Stops the tweens started through Util.RollUp with this component as host, then returns the
    /// animator to its Idle state.
    /// </summary>
    public void StopAllAnimations()
    {
        StopAllCoroutines();
        _animator.Play("Idle");
    }

    #endregion

    #region AnimAction

    public void SetIsVersus(bool isVersus)
    {
        _animator.SetBool("IsVersus", isVersus);
    }

    public void SetIsWin(bool isWin)
    {
        _animator.SetBool("IsWin", isWin);
    }

    public void SetIsLose(bool isLose)
    {
        _animator.SetBool("IsLose", isLose);
    }

    /// <summary>
    /// Does nothing until the profile loader has an Instance. Passing a null material restores the
    /// normal look.
    /// </summary>
    public void SetIconGrayscale(bool isGrayScale)
    {
        if (_snsProfileImage == null || _snsProfileImage.Instance == null)
        {
            return;
        }

        if (isGrayScale)
        {
			_snsProfileImage.Instance.SetIconGrayscale(this._grayscaleMaterial);
        }
        else
        {
			_snsProfileImage.Instance.SetIconGrayscale(null);
        }
    }

    /// <summary>
    /// The crown grows over 1 s from zero up to the size recorded in Awake.
    /// </summary>
    public void ShowCrown()
    {
        _crown.gameObject.SetActive(true);
        _crown.rectTransform.sizeDelta = Vector2.zero;
        Util.RollUp(this, 1.0f, 0, 1, (v) =>
        {
            _crown.rectTransform.sizeDelta = Vector2.Lerp(Vector2.zero, _crownOrgSize, v);
        }, null);
    }

    #endregion

    public void PlayStartJumpSound()
    {
        parent.PlayStartJump();
	}

	public void PlayWinJumpSound()
	{
		parent.PlayWinJump();
    }

    public void PlayWinProgressSound()
    {
        parent.PlayWinProgress();
    }

    public void Dispose()
    {
        _snsProfileImage.Dispose();
    }

    #region Edit Mode

    /// <summary>
    /// Available from the component's context menu; each call flips the grayscale state.
    /// </summary>
    [ContextMenu("change")]
    public void change()
    {
        flip = !flip;
        SetIconGrayscale(flip);
    }

	#endregion
}
