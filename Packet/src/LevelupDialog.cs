/*
 * Level-up dialog. Init writes the level change and reward text, lists the normal stocks that
 * unlock at exactly the new level, centres the grid on the first entry, and sends a set of
 * level-up analytics values. Appearing turns on the effect and plays a sound; starting to
 * disappear turns it off and shows a mission-complete notice if grow_levelUp can be received.
 * InitBackground replaces any pooled background and effect with a newly spawned background.
 */
using UnityEngine;
using UnityEngine.UI;

public class LevelupDialog : PanelContext {
    [SerializeField] Text _labelChangeLev;
    [SerializeField] Text _labelDesc;
    [SerializeField] GameObject _effectObj;
    [SerializeField] ListItemSource items;

    /// <summary>
    /// Set in the constructor, so the values are in place before any Unity lifecycle method runs.
    /// </summary>
    public LevelupDialog() {
        _useLoadingCover = false;
        _showStatusBar = false;
    }

    protected override void Awake() {
        base.Awake();
        items.Binder = (index, gameObject, dataObject) => {
            var ctxt = gameObject as DressRoomStockListItemContext;
            ctxt.data = dataObject as StockListItemUIAdapter;
            ctxt.index = index;
        };
    }

    /// <summary>
    /// 레벨업 다이얼로그 보여주기
    /// </summary>
    public void Init(int prevLev, int nextLev) {
        _labelChangeLev.text = $"Lv. {prevLev} > {nextLev}";
        // The format's first placeholder receives the energy reward given on level-up.
        _labelDesc.text = string.Format(ST.Get("Levelup_Desc"), Def.generalDefinition.energy.energyLevelUpReward);

        items.Clear();
        foreach (var item in Def.stockDefinition.nStockList) {
            // Only stocks unlocked at exactly nextLev are listed; a jump from level 4 to 6 lists
            // only level 6 unlocks.
            if (item.Value.unlockLev == nextLev) {
                items.Add(new ShopListItemContext.DataPrototype {
                    stockId = item.Key,
                    isSelect = false,
                    isDesign = false,
                    stockInfo = item.Value
                });
            }
        }

        // Centres on index 0, and is called even when no stock was added.
        items.GetComponent<UIGridEx>().SetCenterItemByIndex(0, 0.01f);

        // 레벨업 로깅
        PhoneInterface.analyzerProvider.OnLevelUp();
        // Each LevelUp call sends one currency balance or count under its own action tag.
        PhoneInterface.analyzerProvider.LevelUp(GA.LevelUpAction.Money, GameData.Account.money);
        PhoneInterface.analyzerProvider.LevelUp(GA.LevelUpAction.Gem, GameData.Account.gem);
        PhoneInterface.analyzerProvider.LevelUp(GA.LevelUpAction.PtMoney, GameData.Account.ptMoney);
        PhoneInterface.analyzerProvider.LevelUp(GA.LevelUpAction.CtMoney, GameData.Account.ctMoney);
        PhoneInterface.analyzerProvider.LevelUp(GA.LevelUpAction.AdMoney, GameData.Account.adMoney);
        PhoneInterface.analyzerProvider.LevelUp(GA.LevelUpAction.NewItemCnt, GameData.BrandNewItemCnt);
        // The clothes counts take Items for the character's own gender and OtherGenderItems for
        // the other; a character with gender w reports Items.Count as W and OtherGenderItems.Count
        // as M.
        PhoneInterface.analyzerProvider.LevelUp(GA.LevelUpAction.M_ClothesCnt, GameData.Character.gender == Gender.m ? GameData.Items.Count : GameData.OtherGenderItems.Count);
        PhoneInterface.analyzerProvider.LevelUp(GA.LevelUpAction.W_ClothesCnt, GameData.Character.gender == Gender.w ? GameData.Items.Count : GameData.OtherGenderItems.Count);
        // The M stage count reads MyCharacters[1] and falls back to 0 with only one character,
        // while the W count always reads MyCharacters[0], so the list must not be empty.
        PhoneInterface.analyzerProvider.LevelUp(GA.LevelUpAction.M_WtStageOrder, GameData.MyCharacters.Count > 1 ? GameData.MyCharacters[1].singleModeScoreMap.Count : 0);
        PhoneInterface.analyzerProvider.LevelUp(GA.LevelUpAction.W_WtStageOrder, GameData.MyCharacters[0].singleModeScoreMap.Count);
    }

    public override bool IsLogicalMasterPanel() {
        return true;
    }

    protected override void OnAppearFinish() {
        base.OnAppearFinish();
        _effectObj.SetActive(true);
        SoundManager.PlayOneShot("LevelUp");
    }

    protected override void OnDisappearStart() {
        base.OnDisappearStart();
        _effectObj.SetActive(false);

        // 미션 완료처리 가능하다면
        if (GameData.MissionInfo.GetMissionState("grow_levelUp").state == MissionState.Receivable) {
            // Shown only when the mission state is Receivable at the moment the dialog starts to
            // disappear.
            OverlayIconManager.Instance.ShowMissionComplete("grow_levelUp");
        }
    }

    public override void InitBackground() {
        // Previous background and effect go back to the pool first, so repeated calls do not pile
        // up spawned objects.
        if (_bg != null) {
            ObjectPool.Unspawn(_bg);
            _bg = null;
        }

        if (_bg_effect != null) {
            ObjectPool.Unspawn(_bg_effect);
            _bg_effect = null;
        }

        // With no background name, both stay null after the release above.
        if (!_bgName.IsNullOrEmpty()) {
            // The asset is fetched synchronously from the bundle cache, spawned through the pool
            // and renamed to _bgName.
            _bg = ObjectPool.Spawn(MonoSingleton<CachedAsset>.instance.GetAssetNow<GameObject>(AssetWhere.AssetBundle, _bgName));
            _bg.name = _bgName;
            // 배경은 아바타라이팅 초기화
            _bg.GetComponent<AvatarLighting>().Init(GetComponentInChildren<AvatarArea>());
            // 배경에서 파티클은 쉐이더 재적용해줘야..
            RenderUtil.ReapplyShaders(_bg);
            // 부모에 붙이기
            _bg.transform.SetParentPreservingLocalTransform(UI.instance.BackCamera.transform.parent);
        }
    }
}
