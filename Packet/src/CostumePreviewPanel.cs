/*
 * Previews rewards on a slowly turning avatar that wears the character's current outfit with the
 * rewarded costumes swapped in. Init must run first, because InitLazyLoad reads the rewards it
 * stores.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class CostumePreviewPanel : PanelContext
{
    [SerializeField] SingleAvatarContext _singleAvatarContext;
    [SerializeField] ListItemSource _rewards;
    [SerializeField] Transform _decoGrid;

    const string bgName = "DefaultEventBG";
    
    #region view context
    protected override void Awake()
    {
        base.Awake();
        _singleAvatarContext.Init(0);
        this._rewards.Binder = delegate (int indexer, ListItemContext go, object dataObject) {
            var cont = go as RewardListItemContext;
            cont.data = (RewardListItemContext.DataPrototype)dataObject;
        };
    }

    List<CReward> rewards;
    
    /// <summary>
    /// Hides every decoration slot, then shows one slot per reward. The decoration grid therefore
    /// needs at least as many children as there are rewards.
    /// </summary>
    public void Init(List<CReward> rewards)
    {
        this.rewards = rewards;

        for(int i = 0; i < _decoGrid.childCount; i++)
        {
            _decoGrid.GetChild(i).gameObject.SetActive(false);
        }
        this._rewards.Clear();

        for(int i = 0; i < rewards.Count; ++i)
        {
            this._rewards.Add(new RewardListItemContext.DataPrototype(rewards[i], false, null));
            _decoGrid.GetChild(i).gameObject.SetActive(true);
        }
    }
    
    /// <summary>
    /// Works on a clone of the first character's costumes. It drops each worn piece whose type
    /// matches a costume or design reward, so the reward replaces it instead of stacking.
    /// </summary>
    protected override IEnumerator InitLazyLoad(bool appearing)
    {
        var costumes = GameData.MyCharacters[0].costumes.Clone();
        for (int i = 0; i < costumes.Count; i++)
        {
            for (int j = 0; j < rewards.Count; j++)
            {
                var reward = rewards[j];
                if (reward.type != RewardType.costume && reward.type != RewardType.design) continue;
                
                var codef = Def.costumeDefinition.costumes[reward.GetCostumeId()];
                if (costumes[i].type == codef.type)
                {
                    costumes.RemoveAt(i);
                    // Stepping i back after RemoveAt keeps the next piece, which has shifted into
                    // slot i, from being skipped.
                    i--;
                    break;
                }
            }
        }

        for (int i = 0; i < rewards.Count; i++)
        {
            if (rewards[i].type == RewardType.costume || rewards[i].type == RewardType.design)
            {
                var item = new CCostumeItem() { itemId = rewards[i].GetCostumeId() };
                costumes.Add(item.GetCostumeInfo());
            }
            // Every reward's slot is activated, including rewards that add no costume.
            _decoGrid.GetChild(i).gameObject.SetActive(true);
        }

        _singleAvatarContext.RemoveAvatarAll();

        yield return _singleAvatarContext.AddAvatar(
            AvatarDataHolder.Make(Gender.w, costumes, "stand", false));
    }

    /// <summary>
    /// Fixes the avatar in place with root motion off and locks head-tracking IK on. It then plays
    /// the first clip of the loaded holder as the idle loop.
    /// </summary>
    protected override IEnumerator OnLazyLoadDone()
    {
        var avatar = _singleAvatarContext.GetAvatar();
        avatar.Animator.applyRootMotion = false;
        avatar.IKLookAt = true;
        avatar.IKLookAtChangeLock = true;

        var animationController = avatar.EmotionAnimationController;
        var anim = ABManager.LoadAsset<AnimationClipHolder>("a_cut_11_Loop.fbx");
        animationController.SetIdle(anim.animationClips[0]);
        yield break;
    }

    public override void InitBackground()
    {
        _bgName = bgName;
        base.InitBackground();
    }

    /// <summary>
    /// Turns the avatar 30 degrees per second around its vertical axis, one full turn in 12
    /// seconds. Until an avatar exists, GetAvatar returns null and the turn is skipped.
    /// </summary>
    void Update()
    {
        var a = _singleAvatarContext.GetAvatar();
        if (a != null) 
        {
            a.transform.Rotate(0, 30 * Time.deltaTime, 0);
        }
    }
    #endregion
}
