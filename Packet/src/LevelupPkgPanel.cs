/*
 * Level-up package purchase panel. Each appear rebuilds the joined and not-joined views, the
 * platform price text and one reward row per levelupPkg entry. A lazy-load step reads an NPC
 * costume from a bundled text asset and adds that avatar; once loading is done, it positions the
 * avatar and sets its idle clip. Starting the package goes through a confirmation box: debug
 * builds send LevelupPkgStart directly and refresh, other builds hand the product id to the
 * billing provider. Reward rows call OnClickGetReward, which claims the reward, shows the result
 * and rebuilds the list.
 */
using Packet;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LevelupPkgPanel : PanelContext {

    [SerializeField] public SingleAvatarContext _singleAvatarContext;
    [SerializeField] GameObject _notJoinObj;
    [SerializeField] GameObject _joinObj;
    [SerializeField] Text _labelcost;
    [SerializeField] ListItemSource items_reward;

    protected override void Awake() {
        base.Awake();

        items_reward.Binder = (index, gameObject, dataObject) => {
            var ctxt = gameObject as LevelupPkgRewardListItemContext;
            ctxt.data = dataObject as LevelupPkgRewardListItemContext.DataPrototype;
            ctxt.onClickHandler = OnClickGetReward;
        };

        // The avatar context is set up once here; InitLazyLoad clears it and adds the avatar again
        // on each load.
        _singleAvatarContext.Init(0, false);
    }

    public override bool IsLogicalMasterPanel() {
        return true;
    }

    protected override void OnAppearStart() {
        base.OnAppearStart();
        Init();
    }

    public void Init() {
        _notJoinObj.SetActive(!GameData.Account.IsLevelupPkgJoined());
        _joinObj.SetActive(GameData.Account.IsLevelupPkgJoined());

        // iOS and global builds show the iOS dollar price, all others the Android won price, both
        // read from the same IAP product entry.
        if (PhoneInterface.GetOS() == "ios" || MainScene.buildType == MainScene.BuildType.Global) {
            _labelcost.text = string.Format(ST.Get("formatDollar"), Def.stockDefinition_c.iapProducts["11"].iosPrice.actual);
        }
        else {
            _labelcost.text = string.Format(ST.Get("formatWon"), Def.stockDefinition_c.iapProducts["11"].androidPrice.actual);
        }

        items_reward.Clear();
        // One row per package entry, each given its position n.
        for (int n = 0; n < Def.stockDefinition_c.levelupPkg.Count; n++) {
            items_reward.Add(new LevelupPkgRewardListItemContext.DataPrototype(Def.stockDefinition_c.levelupPkg[n], n));
        }
    }

    protected override IEnumerator InitLazyLoad(bool appearing) {
        string npcId = Def.stockDefinition_c.levelupPkgNpc;
        TextAsset ta = ABManager.LoadAsset(npcId + ".txt", typeof(TextAsset)) as TextAsset;  
        // The NPC id names a .txt bundle asset holding the costume JSON.
        NPCCostumeInfo npc = JsonMapper.Deserialize<NPCCostumeInfo>(ta.text);

        _singleAvatarContext.RemoveAvatarAll();
        // Existing avatars are removed first, so loading again does not add a second avatar.
        yield return _singleAvatarContext.AddAvatar(AvatarDataHolder.Make(npc));
    }

    protected override IEnumerator OnLazyLoadDone() {
        var avatar = _singleAvatarContext.GetAvatar();
        avatar.transform.localPosition = new Vector3(0f, 0.03f, 0.3f);
        // Root motion is turned off so animation does not move the avatar away from the position
        // set above.
        avatar.Animator.applyRootMotion = false;
        avatar.IKLookAt = true;
        avatar.IKLookAtChangeLock = true;


        // 모션 적용
        var idle = ABManager.LoadAsset<AnimationClipHolder>(Def.stockDefinition_c.levelupPkgNpcAnim + ".fbx");
        EmotionAnimationController eac = avatar.EmotionAnimationController;
        // The first clip in the holder becomes the idle animation.
        eac.SetIdle(idle.animationClips[0]);

        // Waits one frame, then the coroutine ends.
        yield return 0;
    }

    /// <summary>
    /// 구입하여 보상을 다음날 받는 과정에서, 혹 가입되어 있는지를 다시 체크해줘야 할 수 있기에 리프레시 해줌
    /// </summary>
    public void RefreshJoin() {
        // Repeats Init's view and list rebuild, but leaves the price text as it is.
        _notJoinObj.SetActive(!GameData.Account.IsLevelupPkgJoined());
        _joinObj.SetActive(GameData.Account.IsLevelupPkgJoined());

        items_reward.Clear();
        for (int n = 0; n < Def.stockDefinition_c.levelupPkg.Count; n++) {
            items_reward.Add(new LevelupPkgRewardListItemContext.DataPrototype(Def.stockDefinition_c.levelupPkg[n], n));
        }
    }

    public void OnClickStartLevelupPkg() {
        // Accounts that have already joined get a notice and no purchase prompt.
        if (GameData.Account.IsLevelupPkgJoined()) {
            OverlayIconManager.Instance.ShowSimpleNoticeST("AlreadyJoinLevelupPkg");
            return;
        }

        UI.ShowMessageBox(ST.Get("titlePurchaseLevelupPkgConfirm"), ST.Get("textPurchaseLevelupPkgConfirm"), null, () => {
            UI.BlockInput();
            if (Debug.isDebugBuild) {
                // The debug path skips billing, refreshes the views from the server response, and
                // only then unblocks input.
                new LevelupPkgStart(Def.stockDefinition_c.levelupPkgPid).Send((r) => {
                    RefreshJoin();
                    UI.UnblockInput();
                });
            }
            else {
                PhoneInterface.billingProvider.RequestBilling(Def.stockDefinition_c.levelupPkgPid);
            }
        }, ST.Get("close"));
    }

    private void OnClickGetReward(int idx) {
        UI.BlockInput();
        // Input stays blocked until the claim response arrives; the returned rewards are shown and
        // the rows rebuilt so each one rebinds its data.
        new LevelupPkgRewardGet(idx).Send((d) => {
            UI.UnblockInput();
            UI.Appear<SimpleRewardGetPanel>((p) => {
                p.Init(d.rewards, RewardFromType.LevelupPkg, true);
            });

            items_reward.Clear();
            for (int n = 0; n < Def.stockDefinition_c.levelupPkg.Count; n++) {
                items_reward.Add(new LevelupPkgRewardListItemContext.DataPrototype(Def.stockDefinition_c.levelupPkg[n], n));
            }
        });
    }

    public void OnClickPurchaseCancelDetail() {
        UI.Appear<PurchaseCancelDetailDialog>();
    }
}
