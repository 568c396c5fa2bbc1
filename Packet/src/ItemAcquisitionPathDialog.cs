/*
 * Shows where a costume or a material can be obtained. One of the two Init methods fills a single
 * reward preview and a sorted list of drop-source buttons from the definition tables, then toggles
 * the costume-only or material-only objects. Every button row is bound in Awake to call
 * OnClickBtn, which opens the matching contest, shop, make, event, stage-entry or star-reward
 * panel and in most cases removes this dialog from the panel stack. needItemCnt and
 * curPathIntoShop are stored by Init and later forwarded to the design shop. The material path
 * also registers with MaterialAcquisitionChecker, which is cleared when the dialog starts to
 * disappear, and sets whether the sell button can be pressed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class ItemAcquisitionPathDialog : ModalPanel {
    [SerializeField] ListItemSource _items;
    [SerializeField] ListItemSource _btns;
    [SerializeField] GameObject _areaNoInformation;
    [SerializeField] GameObject _forCostumeObj;
    [SerializeField] GameObject _forMaterialObj;
    [SerializeField] Button _btnMaterialSell;


    /// <summary>
    /// Entry route stored by Init and forwarded to DesignShopPanel for the normal and beauty shops;
    /// the make panel gets None instead.
    /// </summary>
    GA.PathIntoShop curPathIntoShop = GA.PathIntoShop.None;
    /// <summary>
    /// Required count stored by Init; InitForMaterial does not touch it, so a material call after a
    /// costume call keeps the earlier value.
    /// </summary>
    public int needItemCnt = 0;

    protected override void Awake() {
        base.Awake();
        // Binders run for each row the list sources show; the row objects are cast to these
        // context types, so each list's prefab must use the matching context.
        _items.Binder = (index, go, dataObject) => {
            var ctxt = go as RewardListItemContext;
            ctxt.data = dataObject as RewardListItemContext.DataPrototype;
        };
        _btns.Binder = (index, go, dataObject) => {
            var ctxt = go as ItemAcquisitionPathBtnListItemContext;
            ctxt.index = index;
            ctxt.data = dataObject as ItemAcquisitionPathBtnListItemContext.DataPrototype;
            // Each button row sends its stockId and drop info back to OnClickBtn.
            ctxt.onClickBtn = OnClickBtn;
        };
    }

    public override bool IsLogicalSubPanel() {
        return true;
    }

    protected override void OnDisappearStart() {
        base.OnDisappearStart();
        // Pairs with SetMaterial, which registers the material id and required count when the
        // material view is opened.
        MaterialAcquisitionChecker.Unset();
    }

    /// <summary>
    /// 조각 획득처 표시
    /// </summary>
    /// <param name="stockId"></param>
    /// <param name="needItemCnt">필요한 코스튬 개수</param>
    public void Init(string stockId, GA.PathIntoShop curPathIntoShop, int needItemCnt = 0) {
        // Both values are only read later, when OnClickBtn opens the normal or beauty shop.
        this.needItemCnt = needItemCnt;
        this.curPathIntoShop = curPathIntoShop;
        SetItem(stockId);
        ShowDropInfos(stockId);
        // Costume mode shows the costume-only objects and hides the material-only ones.
        _forCostumeObj.SetActive(true);
        _forMaterialObj.SetActive(false);
    }

    /// <summary>
    /// 재료 획득처 표시
    /// </summary>
    /// <param name="materialId"></param>
    /// <param name="needCnt"></param>
    public void InitForMaterial(string materialId, int needCnt) {
        // SetMaterial registers the material with MaterialAcquisitionChecker before the button
        // list is built.
        this.SetMaterial(materialId, needCnt);
        this.ShowDropInfosForMaterial(materialId);
        _forCostumeObj.SetActive(false);
        _forMaterialObj.SetActive(true);
        int ownCnt = GameData.Materials.GetCnt(materialId);
        var materialInfo = Def.costumeMaterialDefinition.materials[materialId];
        // Selling is enabled only with a positive sell price and at least one owned; a price of 0
        // or an owned count of 0 leaves the button disabled.
        this._btnMaterialSell.interactable = materialInfo.sellPrice > 0 && ownCnt > 0;
    }

    void SetItem(string stockId) {
        _items.Clear();
        // The list always ends with exactly one entry, the costume reward, which the star-reward
        // case of OnClickBtn reads back as _items[0].
        _items.Add(new RewardListItemContext.DataPrototype(CReward.createCostumeReward(stockId), false, RewardFromType.Shop));
    }

    void ShowDropInfos(string stockId) {
        _btns.Clear();
        // Sources count as present only when the id has an entry and its list is non-empty;
        // otherwise the no-information area is shown and no buttons are added.
        var isExist = Def.costumeDefinition.dropInfos.ContainsKey(stockId) && !Def.costumeDefinition.dropInfos[stockId].dropInfos.IsNullOrEmpty();
        _areaNoInformation.SetActive(!isExist);

        if(isExist) {
            // The stage entries returned here become the buttons, after sorting by
            // CompareDropInfo.
            var dropInfos = Def.costumeDefinition.dropInfos[stockId].dropInfos.GetDropStages();
            // 정렬먼저 - 드랍타입, 그리고 스테이지순
            dropInfos.Sort(new CompareDropInfo());
            for(int n=0; n<dropInfos.Count; n++) {
                _btns.Add(new ItemAcquisitionPathBtnListItemContext.DataPrototype() { 
                    stockId = stockId,
                    dropInfo = dropInfos[n]
                });
            }
        }
    }

    void SetMaterial(string materialId, int needMaterialCnt) {
        MaterialAcquisitionChecker.SetMaterialInfo(materialId, needMaterialCnt);
        _items.Clear();
        // The preview always uses a count of 1, whatever needMaterialCnt is; OnClickSell later
        // reads the material id from this single entry.
        _items.Add(new RewardListItemContext.DataPrototype(CReward.createMaterialReward(materialId, 1), false, RewardFromType.Single));
    }

    void ShowDropInfosForMaterial(string materialId) {
        _btns.Clear();
        // Same existence test as the costume path, made against the material drop table.
        var isExist = Def.costumeMaterialDefinition.GetDropInfos().ContainsKey(materialId) && !Def.costumeMaterialDefinition.GetDropInfos()[materialId].dropInfos.IsNullOrEmpty();
        _areaNoInformation.SetActive(!isExist);

        if(isExist) {
            var dropInfos = Def.costumeMaterialDefinition.GetDropInfos()[materialId].dropInfos.GetDropStages();
            // 정렬먼저 - 드랍타입, 그리고 스테이지순
            dropInfos.Sort(new CompareDropInfo());
            for (int n = 0; n < dropInfos.Count; n++) {
                // The material id goes in the stockId slot, so OnClickBtn receives it exactly as
                // it would a costume id.
                _btns.Add(new ItemAcquisitionPathBtnListItemContext.DataPrototype() {
                    stockId = materialId,
                    dropInfo = dropInfos[n]
                });
            }
        }
    }

    /// <summary>
    /// Each case opens one destination; where a final callback is passed to UI.Appear, it removes
    /// this dialog from the panel stack.
    /// </summary>
    void OnClickBtn(string stockId, DropInfosDetailPrototype.DropInfo dropInfo) {
        switch(dropInfo.dropType) {
            // The contest panel opens only after the player accepts the message box.
            case DropInfosDetailPrototype.DropType.contest:
                // 컨테스트 이동
                UI.ShowMessageBoxST("GoForContest", () => {
                    // 컨테스트 홈 보여주고, 이 다이얼로그는 사라지기
                    UI.Appear<ContestMainPanel>(null, null, (p) => {
                        UI.RemovePanelInStack(this);
                    });
                });
                break;

            case DropInfosDetailPrototype.DropType.shop_normal:
                // 일반상점 이동
                UI.Appear<DesignShopPanel>((p) => {
                    // Opens the normal shop on this stock's category and id, with the entry route
                    // and required count from Init.
                    p.Init(ShopType.nmShop, curPathIntoShop, Def.GetStockInfo(stockId).category, stockId, needItemCnt);
                }, null, (p) => { 
                    UI.RemovePanelInStack(this);
                });
                break;

            case DropInfosDetailPrototype.DropType.shop_make:
                // 의상제작 가능여부 체크
                if(GameData.Items.GetItemByItemId(stockId) == null) {
                    UI.ShowMessageBoxST("CantFindBlueprint");
                    return;
                }
                // 의상 제작 이동
                UI.Appear<CostumeMakePanel>((p) => {
                    // The make panel always receives PathIntoShop.None rather than
                    // curPathIntoShop.
                    p.Init(stockId, GA.PathIntoShop.None);
                }, null, (p) => {
                    UI.RemovePanelInStack(this);
                });
                break;

            case DropInfosDetailPrototype.DropType.shop_beauty:
                // 미용실 이동
                UI.Appear<DesignShopPanel>((p) => {
                    p.Init(ShopType.btShop, curPathIntoShop, Def.GetStockInfo(stockId).category, stockId, needItemCnt);
                }, null, (p) => {
                    UI.RemovePanelInStack(this);
                });
                break;

            case DropInfosDetailPrototype.DropType.shop_luckybox:
                // 럭키박스 이동
                UI.Appear<LuckyBoxShopPanel>(null, null, (p) => {
                    UI.RemovePanelInStack(this);
                });
                break;

            case DropInfosDetailPrototype.DropType.shop_new:
                // 뉴! 패키지 이동
                UI.Appear<SpecialBoxPanel>(null, null, (p) => {
                    UI.RemovePanelInStack(this);
                });
                break;

            // shop_new and shop_special both open SpecialBoxPanel.
            case DropInfosDetailPrototype.DropType.shop_special:
                // 뉴! 패키지 이동
                UI.Appear<SpecialBoxPanel>(null, null, (p) => {
                    UI.RemovePanelInStack(this);
                });
                break;

            case DropInfosDetailPrototype.DropType.eventPage:
                // 이벤트 이동
                UI.Appear<EventListDialog>(null, null, (p) => {
                    UI.RemovePanelInStack(this);
                });
                break;

            case DropInfosDetailPrototype.DropType.costume:
            case DropInfosDetailPrototype.DropType.design:
            case DropInfosDetailPrototype.DropType.material:
                // 스테이지 이동
                // 싱글모드 스테이지 입장가능여부 체크
                var chapterIdx = dropInfo.stage / 10000;
                // dropInfo.stage packs three values: chapter is stage / 10000, npc is the hundreds
                // of the remainder, and stage number is the last digit. For example 30204 gives
                // chapter 3, npc 2 and stage 4; the tens digit is not used.
                var npcIdx = (dropInfo.stage - (chapterIdx * 10000)) / 100;
                var stageNum = dropInfo.stage % 10;

                // Costume and design drops remove this dialog once the stage entry dialog is
                // shown, while material drops leave it in the stack.
                if(GameData.Character.IsSingleModeStageEnterable(chapterIdx, npcIdx, stageNum)) {
                    // Stage number 5 is never opened from here, even when it is enterable.
                    if(stageNum == 5) {
                        // 엔딩스테이지 들어갈수 없음.
                        UI.ShowMessageBoxST("NotGotoOutroStageDirect");
                    } else {
                        // 스테이지 상세 입장창 보여주기
                        UI.Appear<SingleModeStageEnterDialog>((p) => {
                            p.Init(chapterIdx, npcIdx, stageNum);

                        }, null, (p) => {
                            // 의상, 디자인 코스튬을 흭득할 수 있는 경우
                            if (dropInfo.dropType != DropInfosDetailPrototype.DropType.material) {
                                UI.RemovePanelInStack(this);
                            }
                        });
                    }
                }
                else {
                    // When the stage is not enterable, debug builds still offer the entry dialog
                    // after a message, except for stage 5; other builds only show the refusal.
                    if (Debug.isDebugBuild && stageNum != 5) {
                        UI.ShowMessageBoxST("CannotEnterStageDebugMode", () => {
                            // 스테이지 상세 입장창 보여주기
                            UI.Appear<SingleModeStageEnterDialog>((p) => {
                                p.Init(chapterIdx, npcIdx, stageNum);

                            }, null, (p) => {
                                // 의상, 디자인 코스튬을 흭득할 수 있는 경우
                                if (dropInfo.dropType != DropInfosDetailPrototype.DropType.material) {
                                    UI.RemovePanelInStack(this);
                                }
                            });
                        });
                    }
                    else {
                        UI.ShowMessageBoxST("CannotEnterStage");
                    }
                    
                }
                break;

            case DropInfosDetailPrototype.DropType.starReward:
                // 별 보상에서 리워드 아이템의 최종 reserved 리워드 id
                var game_reward_id = (_items[0] as RewardListItemContext.DataPrototype).reward.GetCostumeId();
                // The costume id to match comes from the single preview entry in _items.
                var star_rewards = Def.singleModeDefinition.starRewards[dropInfo.chapter].rewards;
                var reward_idx = 0;
                for (int n = 0; n < star_rewards.Count; n++) {
                    if (star_rewards[n].GetCostumeId() == game_reward_id) {
                        // The matched star count becomes an index as (starCnt - 45) / 5; for
                        // example 55 stars gives 2. With no match the index stays 0.
                        reward_idx = (star_rewards[n].starCnt - 45) / 5;
                        break;
                    }
                }
                // No removal callback is passed here, so this dialog stays in the panel stack.
                UI.Appear<SingleModePanel>((p) => {
                    p.SetReservedChapterAndStarRewardPreview(dropInfo.chapter, reward_idx);
                }, null, null);
                break;
        }
    }

    public void OnClickSell() {
        // 판매 팝업어페어
        UI.Disappear(this);
        var materialId = (_items[0] as RewardListItemContext.DataPrototype).reward.GetMaterialId();
        UI.Appear<MaterialSellPanel>((p) => {
            p.Init(materialId);
        });
    }

    /// <summary>
    /// 획득 출처 정렬시 필요한 비교
    /// </summary>
    class CompareDropInfo : IComparer<DropInfosDetailPrototype.DropInfo> {
        /// <summary>
        /// Orders by the integer value of dropType first. Within costume, design and material drops
        /// the lower stage comes first; all other pairs of equal type compare as 0. For example,
        /// two costume drops at 10203 and 10101 sort 10101 first.
        /// </summary>
        public int Compare(DropInfosDetailPrototype.DropInfo x, DropInfosDetailPrototype.DropInfo y) {
            // 드랍 타입에 따른 분류먼저
            if((int)x.dropType < (int)y.dropType)
                return -1;
            else if((int)x.dropType > (int)y.dropType)
                return 1;
            // 스테이지 드랍은 스테이지순
            switch (x.dropType) {
                // These sources have no further sort key, so equal types fall through to 0.
                case DropInfosDetailPrototype.DropType.contest:
                case DropInfosDetailPrototype.DropType.shop_normal:
                case DropInfosDetailPrototype.DropType.shop_beauty:
                case DropInfosDetailPrototype.DropType.shop_luckybox:
                case DropInfosDetailPrototype.DropType.shop_new:
                case DropInfosDetailPrototype.DropType.shop_special:
                case DropInfosDetailPrototype.DropType.shop_make:
                case DropInfosDetailPrototype.DropType.eventPage:
                    break;
                case DropInfosDetailPrototype.DropType.material:
                case DropInfosDetailPrototype.DropType.costume:
                case DropInfosDetailPrototype.DropType.design:
                    // Stage drops of the same type are ordered by ascending stage value.
                    if (x.stage > y.stage)
                        return 1;
                    else if (x.stage < y.stage)
                        return -1;
                    break;
            }
            

            return 0;
        }
    }
}
