/*
 * Places contest player icons in two vertical columns, LEFT and RIGHT. Three maps track each
 * account's icon, its side, and its order within that side, and must always be updated together.
 * AddPlayer spawns a pooled icon into the next free slot of a side. RemovePlayer animates an icon
 * out and drops the icons above it into the freed slots. MovePlayer switches sides through a
 * coroutine; when the icon rejects the move, the request is parked and replayed from the icon's
 * callback. Each side's background panel is resized to fit its player count whenever membership
 * changes.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class ContestPlayerIconManager : MonoBehaviour
{
    private ContestFinalElectionPanel ctx;

    private static float START_Y_POS = -560f; // 상단 기준
    private static float X_POS = 464f; // 중앙 기준
    private static float INTERVAL = 165f;
    private static float INIT_BG_HEIGHT = 39f; // 단일 bg 기준
    /// <summary>
    /// Placeholder until Awake copies BG_L's width here; from then on both panels are resized with
    /// that width.
    /// </summary>
    private static float INIT_BG_WIDTH = -1f;

    private static float ICON_APPEAR_DURATION = 0.8f;
    private static float ICON_DISAPPEAR_DURATION = 0.3f;
    public static float ICON_MOVE_DURATION = 0.5f;
    private static float BG_ANIM_DURATION = 0.4f;
    public static float PLAYER_ICON_DROP_DURATION = 1.2f;

    // iconPositionByType[ContestPlayerIconPositionType.LEFT/RIGHT][playerCount] = pos
    private Dictionary<ContestPlayerIconPositionType, List<Vector2>> iconPositionByType =
        new Dictionary<ContestPlayerIconPositionType, List<Vector2>>();

    private RectTransform[] bgs = new RectTransform[2]; // ['ContestPlayerIconManager/BG_L', 'ContestPlayerIconManager/BG_R]
    private Coroutine[] bgAnimHolder = new Coroutine[2];

	// manages: AccountId -> Context
    private Dictionary<string, ContestPlayerIconContext> playerIconMap =
         new Dictionary<string, ContestPlayerIconContext>();
    // manages: AccountId -> ContestPlayerIconPositionType
    private Dictionary<string, ContestPlayerIconPositionType> playerPositionMap =
         new Dictionary<string, ContestPlayerIconPositionType>();
    // manages: AccountId[] by position
    private Dictionary<ContestPlayerIconPositionType, List<string>> positionPlayersMap =
         new Dictionary<ContestPlayerIconPositionType, List<string>>();
    // manages: AccountId -> ContestPlayerIconPositionType (채팅창 내려가기 애니메이션(0.5초) 중에 이동된 아이콘)
	private Dictionary<string, ContestPlayerIconPositionType> willBeMovedPlayerMap =
         new Dictionary<string, ContestPlayerIconPositionType>();


    /// <summary>
    /// Must run before Init and AddPlayer, because Init resizes bgs and every placement reads the
    /// slot table built here.
    /// </summary>
    private void Awake()
    {
        CalculateCandidatePos();
        bgs[0] = transform.Find("BG_L").GetComponent<RectTransform>();
        bgs[1] = transform.Find("BG_R").GetComponent<RectTransform>();
        INIT_BG_WIDTH = bgs[0].sizeDelta.x;
    }

    private void Update()
    {
        var set = playerIconMap.Values;
        foreach (var ctx in set)
        {
            ctx.UpdateUI();
        }
    }

    /// <summary>
    /// Slot i on a side sits at y = -560 + 165·i, at x = -464 on the left and +464 on the right;
    /// slot 2, for example, is at y = -230.
    /// </summary>
    private void CalculateCandidatePos()
    {
        for (int i = 0; i < (int)ContestPlayerIconPositionType.COUNT; i++)
        {
            iconPositionByType.Add((ContestPlayerIconPositionType)i, new List<Vector2>());
        }
        // Each side gets maxUserCnt + 2 slots, and slot lookups index this list directly, so a
        // side can never hold more players than that.
        for (int i = 0; i < Def.contestDefinition.maxUserCnt + 2; i++) // 여유를 두고...-_-ㅋ
        {
            iconPositionByType[ContestPlayerIconPositionType.LEFT].Add(new Vector2(-X_POS, START_Y_POS + (INTERVAL * i)));
            iconPositionByType[ContestPlayerIconPositionType.RIGHT].Add(new Vector2(X_POS, START_Y_POS + (INTERVAL * i)));
        }
    }

    /// <summary>
    /// Must be called before AddPlayer, because the per-side lists in positionPlayersMap exist only
    /// after this loop recreates them.
    /// </summary>
    public void Init(ContestFinalElectionPanel ctx)
    {
        this.ctx = ctx;

        // Clearing first matters because Dictionary.Add throws on a key that already exists, so a
        // second Init would fail without it.
        Dispose();

        for (int i = 0; i < (int)ContestPlayerIconPositionType.COUNT; i++)
        {
            positionPlayersMap.Add((ContestPlayerIconPositionType)i, new List<string>());
            bgs[i].sizeDelta = new Vector2(INIT_BG_WIDTH, INIT_BG_HEIGHT);
            bgAnimHolder[i] = null;
        }
    }

    /// <summary>
    /// Returns every icon to the pool and empties all maps, including the per-side lists, so Init
    /// must run again before more players are added.
    /// </summary>
    public void Dispose()
    {
        foreach (var pair in playerIconMap)
        {
            pair.Value.Dispose();
            ObjectPool.Unspawn(pair.Value.gameObject, false);
        }
        playerIconMap.Clear();
        playerPositionMap.Clear();
        positionPlayersMap.Clear();
        this.willBeMovedPlayerMap.Clear();
    }

    /// <summary>
    /// 사이드별(LEFS/RIGHT) 현재 플레이어수가 바뀌지 않으면 기존 사이드의 pos와 같다. 
    /// </summary>
	private Vector2 GetCandidatePos(ContestPlayerIconPositionType posType)
	{
		// The slot index is the side's current count, which is the next free slot: with 2 players
		// already on a side, a new icon goes to slot 2.
		return iconPositionByType[posType][positionPlayersMap[posType].Count];
	}

    private Vector2 GetCandidatePosByIndex(ContestPlayerIconPositionType posType, int idx)
    {
		return iconPositionByType[posType][idx];
	}

	/// <summary>
	/// 1:1 대결의 경우 로비에서 선택한 Choice(Service.ContestChoice.FIRST or SECOND)를 ContestPlayerIconPositionType으로 변환
	/// 그 외의 경우 플레이어수를 적게 가진 사이드(LEFT/RIGHT)의 맨 아래에 추가
	/// </summary>
	public void AddPlayer(CContestGameRoom.Member player)
    {
        int serverChoice = player.choice;
        string accountId = player.ownerId;

        // A repeated add for the same account is ignored, so the existing icon and its slot stay
        // as they are.
        if (playerIconMap.ContainsKey(accountId))
        {
            return;
        }

		ContestPlayerIconPositionType posType = ContestPlayerIconPositionType.LEFT;
        var winOrLoseIcon = ObjectPool.SpawnFromResourceTo<ContestPlayerIconContext>("Prefab/UIComponent/ContestPlayerIcon", this.transform);
        winOrLoseIcon.Init(player, (targetAccountId) => { 
            ctx.OnClickPlayerIconCallback(targetAccountId);
        });

		// A choice of 0 maps to side value 1 and a choice of 1 to side value 0; any negative
		// choice falls back to balancing the sides.
		if (serverChoice > -1)
		{
			posType = (ContestPlayerIconPositionType)(1 - serverChoice);
		}
		else
		{
			int left = this.positionPlayersMap[ContestPlayerIconPositionType.LEFT].Count;
			int right = this.positionPlayersMap[ContestPlayerIconPositionType.RIGHT].Count;
			// Ties go to LEFT: with left 2 and right 2 the player goes LEFT, and with left 3 and
			// right 2 it goes RIGHT.
			posType = (ContestPlayerIconPositionType)((left - right) <= 0 ? (int)ContestPlayerIconPositionType.LEFT : (int)ContestPlayerIconPositionType.RIGHT);
		}

        Vector2 pos = this.GetCandidatePos(posType);
        winOrLoseIcon.transform.localPosition = pos;
        // Starts at zero scale so the appear animation can grow the icon into place.
        winOrLoseIcon.transform.localScale = Vector3.zero;

        playerIconMap[accountId] = winOrLoseIcon;
        playerPositionMap[accountId] = posType;
        positionPlayersMap[posType].Add(accountId);
        // The slot was taken from the count before this add, so the new id is appended after the
        // position is read.
        winOrLoseIcon.AnimIconAppear(ICON_APPEAR_DURATION, (int)posType);
        UpdateBgHeight();
    }

    public void RemovePlayer(string accountId)
    {
        if(!playerIconMap.ContainsKey(accountId))
        {
            return;
        }
        var winOrLoseIcon = playerIconMap[accountId];
        var posType = playerPositionMap[accountId];
        playerPositionMap.Remove(accountId);
        // Ids after idx shift down by one when it is removed, which is why the reposition starts
        // at idx.
        var idx = positionPlayersMap[posType].IndexOf(accountId);
        positionPlayersMap[posType].RemoveAt(idx);
        playerIconMap.Remove(accountId);
        winOrLoseIcon.AnimIconDisappear(ICON_DISAPPEAR_DURATION);

        RepositionAbovePlayers(idx, posType);
        UpdateBgHeight();
    }

    /// <summary>
    /// playeAt index 부터 포지션 재정렬
    /// </summary>
	private void RepositionAbovePlayers(int playerAt, ContestPlayerIconPositionType posType)
    {
        int order = 0;
        float delayUnit = 0.5f; // 각 플레이어 대기시간 상승분(애니메이션이 느릴 수록 커짐)

        // Removing index 1 of four players drops the two ids now at indices 1 and 2 into slots 1
        // and 2.
        for (int i = playerAt; i < positionPlayersMap[posType].Count; ++i)
        {
            Vector2 candidatePos = GetCandidatePosByIndex(posType, i);
			ContestPlayerIconContext icon = playerIconMap[positionPlayersMap[posType][i]];
            // Each successive icon waits another 0.1 s, so the icons fall in a staggered cascade
            // rather than all at once.
            icon.AnimIconDrop(candidatePos, 0.8f, 0.1f * order++, false);
        }
	}

	/// <summary>
	/// 플레이어 포지션 변경(좌<=>우), 필요하다면 이전 포지션내에서도 변경
	/// True(left), False(right)
	/// </summary>
	public void MovePlayer(string accountId, bool isLeft, float duration, float waiting = 0f)
    {
        ContestPlayerIconPositionType posType = isLeft ? ContestPlayerIconPositionType.LEFT : ContestPlayerIconPositionType.RIGHT;

        // Runs as a coroutine so the optional wait does not block the caller.
        StartCoroutine(this.MovePlayer(accountId, posType, duration, waiting));
    }

    IEnumerator MovePlayer(string accountId, ContestPlayerIconPositionType posType, float duration, float waiting = 0f)
    {
        // The side is compared before any waiting, so asking for the side a player already
        // occupies does nothing.
        if(posType == playerPositionMap[accountId])
        {
            yield break;
        }

        if (waiting > 0f)
        {
            yield return new WaitForSeconds(waiting);
        }

        // Checked again after the wait because the player may have been removed while this
        // coroutine was waiting.
        if(!playerIconMap.ContainsKey(accountId))
        {
            StringBuilder b = new StringBuilder();

            b.Append("posMapIn=");
            foreach (var pair in playerPositionMap)
            {
                b.Append(pair.Key).Append(",");
            }

            b.Append("iconMapIn=");
            foreach (var pair in playerIconMap)
            {
                b.Append(pair.Key).Append(",");
            }

            yield break;
        }
		var obj = playerIconMap[accountId];

		// The target is the next free slot on the new side, computed before this player is added
		// to that side's list.
		Vector3 targetPos = GetCandidatePos(posType);
        bool canMove = obj.AnimIconMove(targetPos, ICON_MOVE_DURATION, ProcessWillBeMoved);

		// When the icon cannot move now, only the newest target is remembered; ProcessWillBeMoved
		// replays it when the icon calls back with this account.
		if (canMove == false)
		{
            willBeMovedPlayerMap[accountId] = posType;
            yield break;
        }

		obj.OnChangeLRPosition((int)posType);
        playerPositionMap[accountId] = posType;

        // XOR with 1 selects the opposite side, the one being left; the ids above the leaver then
        // drop down one slot each.
        int targetIdx = positionPlayersMap[(ContestPlayerIconPositionType)((int)posType ^ 1)].IndexOf(accountId);
        if(targetIdx > -1)
        {
            positionPlayersMap[(ContestPlayerIconPositionType)((int)posType ^ 1)].RemoveAt(targetIdx);
            RepositionAbovePlayers(targetIdx, (ContestPlayerIconPositionType)((int)posType ^ 1));
        }

        // Guards against adding the same id to the side list twice.
        if(!(positionPlayersMap[posType].Contains(accountId)))
        {
            positionPlayersMap[posType].Add(accountId);
        }

        UpdateBgHeight();

        // The move sound plays only for the local account's own icon.
        if(accountId == GameData.Account.id)
        {
			SoundManager.PlayOneShot("ContestAvatarMove");
        }
    }

    /// <summary>
    /// Called back by an icon with its account id. A move is started only if the parked side
    /// differs from the current one, and the entry is removed either way.
    /// </summary>
    private void ProcessWillBeMoved(string accountId)
    {
        if(willBeMovedPlayerMap.ContainsKey(accountId))
        {
            ContestPlayerIconPositionType curPos = playerPositionMap[accountId];
            ContestPlayerIconPositionType newPos = willBeMovedPlayerMap[accountId];
			if (curPos != newPos)
            {
                // The 0.01 s wait delays the retried move until at least the next frame.
                StartCoroutine(MovePlayer(accountId, newPos, ICON_MOVE_DURATION, 0.01f));
            }
            willBeMovedPlayerMap.Remove(accountId);
        }
    }

    private void UpdateBgHeight()
    {
        for(int i = 0; i < (int)ContestPlayerIconPositionType.COUNT; i++)
        {
            var posType = (ContestPlayerIconPositionType)i;
            int cnt = positionPlayersMap[posType].Count;
            // A side with 3 players gets a height of 39 + 165·3 = 534.
            float newHeight = INIT_BG_HEIGHT + (INTERVAL * cnt);
            // Mid-tween this reads the partly animated height, so a new tween continues smoothly
            // from wherever the previous one had reached.
            float curHeight = bgs[i].sizeDelta.y;
            if(newHeight != curHeight)
            {
                AnimBgHeight(i, BG_ANIM_DURATION, curHeight, newHeight);
            }
        }
    }

    private void AnimBgHeight(int idx, float duration, float heightFrom, float heightTo)
    {
        RectTransform trans = bgs[idx];
        // Only one height tween runs per side; the old one is stopped so two tweens do not both
        // write sizeDelta.
        if (bgAnimHolder[idx] != null)
        {
            StopCoroutine(bgAnimHolder[idx]);
        }
        bgAnimHolder[idx] = Util.RollUp(this, duration, heightFrom, heightTo, (v) =>
        {
            trans.sizeDelta = new Vector2(INIT_BG_WIDTH, v);
        }, null, Util.ExpoEaseOut, () => {
            // On completion the holder is cleared and the exact final height is set, so the panel
            // does not stop at a value just short of the target.
            bgAnimHolder[idx] = null;
            trans.sizeDelta = new Vector2(INIT_BG_WIDTH, heightTo);
        });
    }

    /// <summary>
    /// Indexing the dictionary throws KeyNotFoundException for an account with no icon; Chat and
    /// SetRankText behave the same way.
    /// </summary>
    public void ShowEmotion(string accountId, string emotionName)
    {
        var winOrLoseIcon = playerIconMap[accountId];
        winOrLoseIcon.AnimEmotion(emotionName);
    }

    public void Chat(string accountId, string msg)
    {
        var winOrLoseIcon = playerIconMap[accountId];
        winOrLoseIcon.SetChatMsg(msg);
    }

	public void SetRankText(string accountId, int rank)
	{
		ContestPlayerIconContext icon = playerIconMap[accountId];
		if (icon != null)
		{
			icon.SetRankText(rank);
		}
	}

    /// <summary>
    /// Icons that are still fading out after RemovePlayer are already excluded from this count.
    /// </summary>
    public int GetIconCount()
    {
        return playerIconMap.Count;
    }
}
