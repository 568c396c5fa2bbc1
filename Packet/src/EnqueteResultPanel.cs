/*
 * Shows a survey's results as a series of NPC avatars, moving from the lowest-placed answer up to
 * first place. Init stores the schedule and a map from answer index to vote count. The lazy-load
 * coroutine then builds npcInfos sorted by rank, loads each NPC's costume and stand animation, and
 * shows the first avatar. The left and right buttons run ChangeNpc, which swaps between two avatar
 * slots, sliding one out while the other slides in. UpdateNpcInfo then refreshes the rank,
 * percentage and button labels, and it opens the reward dialog when the shown answer is the
 * account's selected one.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class EnqueteResultPanel : PanelContext, IAvatarVisibleControllable
{
    
    [SerializeField] AvatarContext _avatarContext;
    [SerializeField] private Text _enqueteConceptText;
    [SerializeField] private Text _rankText;
    [SerializeField] private Text _pctText;

    [SerializeField] private Button _left;
    [SerializeField] private Button _right;
    [SerializeField] private Text _leftText;
    [SerializeField] private Text _rightText;

    [SerializeField] private GameObject _areaHelperObj;

    /// <summary>
    /// Position in npcInfos of the NPC on screen, not the answer index: 0 is the lowest-placed
    /// answer and the last entry has rank 1.
    /// </summary>
    int curIdx;

    EnqueteShcedulePrototype enqueteInfo;
    /// <summary>
    /// Maps answer index to vote count. StartAvatarLoading treats keys 0 to Count-1 as the answer
    /// indices.
    /// </summary>
    Dictionary<int, int> rankMap;

    /// <summary>
    /// Pairs a loaded costume with its computed rank and the answer index it came from, so the
    /// sorted list can still find its vote count and its animation key.
    /// </summary>
    struct NpcInfoAndRank
    {
        public NPCCostumeInfo npc;
        public int rank;
        public int idx;
        public NpcInfoAndRank(NPCCostumeInfo npc, int rank, int idx)
        {
            this.npc = npc;
            this.rank = rank;
            this.idx = idx;
        }
    }


    /// <summary>
    /// Sorted by rank number in descending order, so walking forward through the list moves toward
    /// first place.
    /// </summary>
    List<NpcInfoAndRank> npcInfos = new List<NpcInfoAndRank>();
    AnimationClipHolder idle;
    /// <summary>
    /// Stand animation clips keyed by answer index as a string, which is the key later passed to
    /// EmotionAnimationController.Play.
    /// </summary>
    Dictionary<string, EmotionAnimationClipInfo> animNameToClipInfoMap = new Dictionary<string, EmotionAnimationClipInfo>();

    public EnqueteResultPanel()
    {
        _showStatusBar = false;
    }
    public override bool IsLogicalMasterPanel()
    {
        return true;
    }
    /// <summary>
    /// Hides the avatars when the panel is covered without keeping activity, and OnUncoverStart
    /// shows them again.
    /// </summary>
    protected override void OnCovered(bool keepActivity)
    {
        base.OnCovered(keepActivity);
        if (!keepActivity)
        {
            SetAvatarVisible(false);
        }
    }
    protected override void OnUncoverStart(bool fromOpaqueFullScreen)
    {
        base.OnUncoverStart(fromOpaqueFullScreen);

        SetAvatarVisible(true);
    }
    protected override void OnDisappearFinish()
    {
        base.OnDisappearFinish();
        _avatarContext.RemoveAvatarAll();
    }
    protected override void Awake()
    {
        base.Awake();
        _avatarContext.Init(0, false, 0, 0);
    }
    protected override IEnumerator InitLazyLoad(bool appearing)
    {
        yield return StartAvatarLoading();
    }
    public void SetAvatarVisible(bool isVisible)
    {
        _avatarContext.SetAllAvatarVisible(isVisible);
    }
    /// <summary>
    /// Must run before loading, because StartAvatarLoading and InitBackground read both fields.
    /// Adds zero-vote entries for any of answers 0 to 7 that are missing, which also changes the
    /// caller's dictionary.
    /// </summary>
    public void Init(EnqueteShcedulePrototype enqueteInfo, Dictionary<int, int> rankMap)
    {
        this.enqueteInfo = enqueteInfo;
        this.rankMap = rankMap;
        for (int i = 0; i < 8; i++)
        {
            if(!rankMap.ContainsKey(i))
            {
                rankMap.Add(i, 0);
            }
        }
        _enqueteConceptText.text = ST.GetTasteCatchTitle(enqueteInfo.tc);

        _areaHelperObj.SetActive(true);
    }
    /// <summary>
    /// Has no bounds check: UpdateNpcInfo disables the left button at position 0, and that is what
    /// keeps curIdx from going negative.
    /// </summary>
    public void OnClickLeft()
    {
        StartCoroutine(ChangeNpc(false));
        
    }
    public void OnClickRight()
    {
        // On the last entry the right button reads OK and closes the panel instead of moving.
        if(curIdx == npcInfos.Count - 1)
        {
            UI.Disappear(this);
        }
        else
        {
            StartCoroutine(ChangeNpc(true));
        }   
    }

    /// <summary>
    /// Rank is one plus the number of other answers with strictly more votes, so ties share a rank:
    /// votes {0:5, 1:10, 2:5} give ranks 2, 1, 2.
    /// </summary>
    int GetRankByIdx(int idx)
    {
        int rank = 1;

        foreach (KeyValuePair<int, int> pair in rankMap)
        {
            if (pair.Key == idx)
                continue;


            if (pair.Value > rankMap[idx])
                rank++;
        }
        return rank;
    }

    /// <summary>
    /// Share of all votes, rounded to a whole percent: with votes 5, 10 and 5, answer 1 gets
    /// 10/20*100 = 50.
    /// </summary>
    int GetPctByIdx(int idx)
    {
        int sum = 0;
        foreach (KeyValuePair<int, int> pair in rankMap)
        {
            sum += pair.Value;
        }

        return Mathf.RoundToInt(((float) rankMap[idx]) / sum * 100);
    }

    IEnumerator StartAvatarLoading()
    {
        animNameToClipInfoMap.Clear();
        npcInfos.Clear();

        for (int i = 0; i < rankMap.Count; i++)
        {
            int rank = GetRankByIdx(i);
            // Each answer's costume comes from a text asset named by the tc code and the index as
            // two digits.
            var mapData = ABManager.LoadAsset($"{enqueteInfo.tc}_{i.ToString("00")}", typeof(TextAsset)) as TextAsset;
            NPCCostumeInfo info = JsonMapper.Deserialize<NPCCostumeInfo>(mapData.text);

            NpcInfoAndRank item = new NpcInfoAndRank(info, rank, i);
            bool added = false;
            // Inserts before the first entry with a smaller rank number, so ties keep index order:
            // ranks 2, 1, 2 for answers 0, 1, 2 end up ordered as answers 0, 2, 1.
            for (int j = 0; j < npcInfos.Count; j++)
            {
                if(npcInfos[j].rank < item.rank)
                {
                    npcInfos.Insert(j, item);
                    added = true;
                    break;
                }
            }
            if (!added)
            {
                npcInfos.Add(item);
            }



            AnimationClipHolder anim;
            // Uses the costume's own animation when one is set, otherwise a random stand animation
            // for its gender.
            if(info.anim.IsNullOrEmpty())
            {
                anim = ABManager.LoadAsset<AnimationClipHolder>($"{Def.animDefinition.GetRandomStandAnimName(info.gender)}.fbx");
            }
            else
            {
                anim = ABManager.LoadAsset<AnimationClipHolder>($"{info.anim}.fbx");
            }
          
            var animInfo = new EmotionAnimationClipInfo();
            animInfo.clips = anim.animationClips;
            animNameToClipInfoMap.Add(i.ToString(), animInfo);
        }
        // Fallback first clip for avatars whose schedule has no animation sets, picked using the
        // gender of the first NPC shown.
        idle = ABManager.LoadAsset<AnimationClipHolder>($"{Def.animDefinition.GetRandomStandAnimName(npcInfos[0].npc.gender)}.fbx");

        _avatarContext.RemoveAvatarAll();

        curIdx = 0;

        // The first avatar lands in slot 0, which ChangeNpc treats as the slot for even positions.
        yield return _avatarContext.AddAvatar(AvatarDataHolder.Make(npcInfos[curIdx].npc));

        var avatar = _avatarContext.GetAvatar(0);

        if(!SetAvatarAniSet(avatar, 0))
            avatar.EmotionAnimationController.Init(idle.animationClips[0], animNameToClipInfoMap);

        yield return null;
        // Plays by answer index, the key animNameToClipInfoMap was filled with.
        avatar.EmotionAnimationController.Play(npcInfos[curIdx].idx.ToString());
        

        // Avatars of any gender other than w are lowered by 0.2 units, and ChangeNpc applies the
        // same offset.
        var avatarHeight = avatar.gender == Gender.w ? 0 : -0.2f;
        avatar.transform.localPosition = new Vector3(0, avatarHeight, 0);

        UpdateNpcInfo();
    }

    IEnumerator ChangeNpc(bool next)
    {
        // Input stays blocked until both slides finish, so a second click cannot start an
        // overlapping change.
        UI.BlockInput();

        // The incoming NPC uses the slot not on screen. Even positions use slot 0, so moving on
        // from position 2 puts the new avatar in slot 1.
        int changedAvatarIdx = curIdx % 2 == 0 ? 1 : 0;
        curIdx = curIdx + (next ? 1 : -1);

        LayeredAvatar avatar = _avatarContext.GetAvatar(changedAvatarIdx);

        // Only the first change finds this slot empty and creates an avatar; later changes restyle
        // the existing one.
        if (avatar == null)
        {
            yield return _avatarContext.AddAvatar(AvatarDataHolder.Make(npcInfos[curIdx].npc));

            avatar = _avatarContext.GetAvatar(changedAvatarIdx);
            if(!SetAvatarAniSet(avatar, curIdx))
                avatar.EmotionAnimationController.Init(idle.animationClips[0], animNameToClipInfoMap);

            yield return null;
        }
        else
        {
            var info = npcInfos[curIdx].npc;

            if (!string.IsNullOrEmpty(info.skinTone))
            {
                avatar.SetSkinTone(info.skinTone);
            }

            // Clears all parts first so nothing from the previous NPC remains.
            avatar.CI.RemoveAllPart();

            for (int i = 0; i < info.parts.Count; i++)
            {
                avatar.SetPart(info.parts[i].partType, info.parts[i].partName, info.parts[i].assetName);
                for (int j = 0; j < info.parts[i].p.Count; j++)
                {
                    var p = info.parts[i].p[j];
                    // Palette names unknown to LiaPaletteManager are replaced with null in the
                    // stored costume before SetPalette sees them.
                    if(!string.IsNullOrEmpty(p))
                    {
                        if(Singleton<LiaPaletteManager>.instance.Get(p) == null)
                        {
                            info.parts[i].p[j] = null;
                        }
                    }
                }
                avatar.SetPalette(info.parts[i].partType, info.parts[i].partName, info.parts[i].p);
            }

            yield return avatar.Apply();
        }

        avatar.EmotionAnimationController.Play(npcInfos[curIdx].idx.ToString());

        var currentAvatarHeight = avatar.gender == Gender.w ? 0 : -0.2f;

        // Both slides last one second. The new avatar enters from x=-2 (next) or 2 to the centre,
        // while the avatar in the other slot leaves to 2 or -2. Only the second slide is awaited.
        Util.RollUp(this, 1f, new Vector3(next ? -2 : 2, currentAvatarHeight, 0), new Vector3(0, currentAvatarHeight, 0), v =>
        {
            avatar.transform.localPosition = v;
        }, null, Util.EasedInOutValue);
        yield return Util.RollUp(this, 1f, new Vector3(0, currentAvatarHeight, 0), new Vector3(next ? 2 : -2, currentAvatarHeight, 0), v =>
        {
            _avatarContext.GetAvatar(1 - changedAvatarIdx).transform.localPosition = v;
        }, null, Util.EasedInOutValue);

        UI.UnblockInput();

        UpdateNpcInfo();
    }

    /// <summary>
    /// Returns false when the schedule has no animation sets, so callers fall back to idle with the
    /// stand map. Otherwise it picks a set by index modulo the set count (3 sets and index 4 give
    /// set 1) and starts the controller on that set's action sequence.
    /// </summary>
    bool SetAvatarAniSet(LayeredAvatar avt, int index)
    {
        if (enqueteInfo == null)
            return false;

        if (enqueteInfo.npcAnis == null || enqueteInfo.npcAnis.Count == 0)
        {
            return false;
        }

        var aniSet = enqueteInfo.npcAnis[index % enqueteInfo.npcAnis.Count];
        AnimationClipHolder clipHolder = null;
        var ani = Def.npcDefinition.npcAnis[aniSet];
        Dictionary<string, EmotionAnimationClipInfo> clipInfoMap = null;
        ani.GetAnimSequence(out clipHolder, ref clipInfoMap, "action", false);

        EmotionAnimationController c = avt.EmotionAnimationController;
        c.Init(clipHolder.animationClips[0], clipInfoMap);

        return true;
    }
    void UpdateNpcInfo()
    {
        _rankText.text = npcInfos[curIdx].rank.ToString() + ST.Get("unit_rank");
        // Percentage uses the answer index, while the button labels show the ranks of the
        // neighbouring list entries.
        _pctText.text = string.Format(ST.Get("enquetePctFormat"), GetPctByIdx(npcInfos[curIdx].idx));
        if (curIdx > 0)
        {
            _left.interactable = true;
            _leftText.text = npcInfos[curIdx - 1].rank.ToString() + ST.Get("unit_rank");
        }
        else
        {
            _left.interactable = false;
        }
        if (curIdx < npcInfos.Count - 1)
        {
            _rightText.text = npcInfos[curIdx + 1].rank.ToString() + ST.Get("unit_rank");
        }
        else
        {
            _rightText.text = ST.Get("buttonOK");
        }

        // Reaching the answer that matches the account's selectedEnqueteIdx hides the helper and
        // opens the reward dialog with that rank.
        if (npcInfos[curIdx].idx == GameData.Account.selectedEnqueteIdx)
        {
            _areaHelperObj.SetActive(false);
            UI.Appear<EnqueteRewardDialog>(p => p.Init(npcInfos[curIdx].rank));
        }

    }
    public override void InitBackground()
    {
        // Reads enqueteInfo, so Init must have run first.
        _bgName = enqueteInfo.bg;
        base.InitBackground();
        _bg.transform.Find("bg").GetComponent<RectTransform>().sizeDelta = new Vector2(1920, 1920);
    }
}
