/*
 * Drives a two-tab family screen whose tabs depend on whether the account already belongs to a
 * family: chat and members when joined, a recommended or search list and a creation form when not.
 * Both setup methods rebuild _tabObjs, relabel the two tab buttons and select tab 0, and
 * UpdateTabBtn relies on _tabObjs and _tabBtns lining up by index. Most actions send a packet and,
 * in its reply callback, update FamilyManager's cached family along with the list sources and
 * labels. RefreshPanel picks the layout again from the current membership. The notification
 * handlers patch the chat and member lists in place instead of rebuilding them.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Holds four content areas (chat, members, recommended list, creation form); at most one of them
/// is visible, because AllObjInActive hides all four and UpdateTabBtn then activates a single entry
/// of _tabObjs.
/// </summary>
public class FamilyPanel : PanelContext
{
    /// <summary>
    /// Needs at least two entries: both init methods write indices 0 and 1 directly, and
    /// UpdateTabBtn indexes this array with the same counter it uses for _tabObjs.
    /// </summary>
    [SerializeField] FamilyTabBtnItemContext[] _tabBtns;

    [SerializeField] GameObject _familyChatObj;
    [SerializeField] ListItemSource _chatItems;
    [SerializeField] SolnetiaInputField _inputChat;
    [SerializeField] UIVariableSizeGridEx _gridEx;

    [SerializeField] Slider _familyBoxSlider;
    [SerializeField] Text _familyBoxCnt;
    [SerializeField] GameObject _familyBoxRewardGetBtnObj;
    /// <summary>
    /// Counts down to completeBoxDt plus boxRewardGetHour hours while the box is full; when it
    /// finishes, the cached box is emptied locally.
    /// </summary>
    [SerializeField] RemainTimeCounter _familyBoxRewardGetRemainTm;

    [SerializeField] GameObject _familyMemberObj;
    [SerializeField] Text _labelName;
    [SerializeField] Text _labelMemberCnt;
    [SerializeField] Text _labelType;
    [SerializeField] Text _labelRegion;
    [SerializeField] RawImage _symbol;
    [SerializeField] ListItemSource _memberItems;
    /// <summary>
    /// Badge showing the count of pending join requests; it stays hidden for accounts whose rank is
    /// member.
    /// </summary>
    [SerializeField] GameObject _joinAceptCntObj;

    [SerializeField] GameObject _recommandFamilyListObj;
    [SerializeField] ListItemSource _recommandFamilyItems;
    [SerializeField] InputField _inputSearchFamilyName;
    [SerializeField] Text _labelSearchRegion;
    [SerializeField] Toggle _toggleSearchPublic;
    [SerializeField] Toggle _toggleSearchPrivate;

    [SerializeField] GameObject _createFamilyObj;
    [SerializeField] InputField _inputCreateFamilyName;
    [SerializeField] Text _inputCreateFamilyLength;
    [SerializeField] RawImage _createFamilySymbol;
    [SerializeField] GameObject _createFamilyNoSymbolObj;
    [SerializeField] Text _labelCreatePrice;
    [SerializeField] UICurrencyIcon _currencyCreatePrice;
    [SerializeField] Toggle _toggleCreatePublic;
    [SerializeField] Text _labelCreateRegion;

    /// <summary>
    /// Content objects for the current layout in tab order, so index 0 and 1 match _tabBtns[0] and
    /// _tabBtns[1]; cleared and refilled by each init method.
    /// </summary>
    List<GameObject> _tabObjs = new List<GameObject>();

    /// <summary>
    /// Pending join requests from the last FamilyJoinRequestListGet reply, handed as-is to
    /// FamilyJoinAceptPanel; it stays null until UpdateJoinRequestCnt has had a reply.
    /// </summary>
    List<CFriend> joinedFriends;

    /// <summary>
    /// -1 means no region is chosen: the label shows a placeholder and OnClickCreateFamily refuses
    /// to send. Any other value indexes Def.familyST.GetRegionsByBuildType(). It survives tab
    /// switches.
    /// </summary>
    int selectedCreateRegionIdx = -1;
    /// <summary>
    /// -1 means all regions; the label then shows the "all" text, and the value is sent unchanged
    /// in FamilySearch.
    /// </summary>
    int selectedSearchRegionIdx = -1;

    /// <summary>
    /// Set only by the symbol selection panel and reset to null each time the create tab opens, so
    /// a symbol must be picked again after every visit.
    /// </summary>
    string selectedSymbolName = null;

    protected override void Awake()
    {
        base.Awake();

        // Each binder copies the list entry's data prototype onto the item context it is given;
        // the member binder also routes clicks to OnClickFamilyMember.
        _recommandFamilyItems.Binder = (index, gameObject, dataObject) => {
            var context = gameObject as FamilyListItemContext;
            context.data = dataObject as FamilyListItemContext.DataPrototype;
        };

        _chatItems.Binder = (index, gameObject, dataObject) => {
            var context = gameObject as FamilyTalkListItemContext;
            context.data = dataObject as FamilyTalkListItemContext.DataPrototype;
        };

        _memberItems.Binder = (index, gameObject, dataObject) => {
            var context = gameObject as FamilyMemberListItemContext;
            context.data = dataObject as FamilyMemberListItemContext.DataPrototype;
            context.OnClickHandler = OnClickFamilyMember;
        };
    }

    public override bool IsLogicalMasterPanel()
    {
        return true;
    }

    /// <summary>
    /// Membership is checked every time the panel finishes appearing, so the layout follows
    /// FamilyManager's current state and not whichever layout was shown last.
    /// </summary>
    protected override void OnAppearFinish()
    {
        base.OnAppearFinish();

        if (FamilyManager.IsJoinFamily())
        {
            InitExistFamilyUI();
        }
        else
        {
            InitJoinFamilyUI();
        }
    }

    protected override void OnDisappearFinish()
    {
        base.OnDisappearFinish();

        // Releases the family symbol texture reference once the panel is gone.
        Dispose();
    }

    /// <summary>
    /// Needed before either layout is built, because UpdateTabBtn only toggles the two objects in
    /// _tabObjs, and the other layout's objects would otherwise stay visible.
    /// </summary>
    void AllObjInActive()
    {
        _familyChatObj.SetActive(false);
        _familyMemberObj.SetActive(false);
        _recommandFamilyListObj.SetActive(false);
        _createFamilyObj.SetActive(false);
    }

    /// <summary>
    /// Builds the joined layout: chat as tab 0 and members as tab 1. Buttons start unselected and
    /// the chat tab click below selects tab 0.
    /// </summary>
    void InitExistFamilyUI()
    {
        AllObjInActive();
        _tabObjs.Clear();

        _tabObjs.Add(_familyChatObj);
        _tabObjs.Add(_familyMemberObj);

        _tabBtns[0].data = new FamilyTabBtnItemContext.DataPrototype(ST.Get("chating"),
                                                                     OnClickFamilyChatTab,
                                                                     false);
        _tabBtns[1].data = new FamilyTabBtnItemContext.DataPrototype(ST.Get("familyMember"),
                                                                     OnClickFamilyMemberTab,
                                                                     false);

        OnClickFamilyChatTab();
    }

    /// <summary>
    /// Builds the not-joined layout: recommended list as tab 0 and creation form as tab 1, then
    /// opens the recommended list.
    /// </summary>
    void InitJoinFamilyUI()
    {
        AllObjInActive();
        _tabObjs.Clear();

        _tabObjs.Add(_recommandFamilyListObj);
        _tabObjs.Add(_createFamilyObj);

        _tabBtns[0].data = new FamilyTabBtnItemContext.DataPrototype(ST.Get("recommend"),
                                                                     OnClickRecomandListTab,
                                                                     false);
        _tabBtns[1].data = new FamilyTabBtnItemContext.DataPrototype(ST.Get("create"),
                                                                     OnClickCreateTab,
                                                                     false);

        OnClickRecomandListTab();
    }

    /// <summary>
    /// The chat list coroutine and the box refresh run only after RecieveChatList calls back, so
    /// both read the freshly received data.
    /// </summary>
    void OnClickFamilyChatTab()
    {
        UpdateTabBtn(0);

        FamilyManager.RecieveChatList(() => {
            StartCoroutine(_UpdateChatList(toBottom: true));
            UpdateFamilyBox();
        });
    }

    /// <summary>
    /// A full box can be claimed until completeBoxDt plus boxRewardGetHour hours. Example: with 24
    /// hours and completion at 10:00 UTC the deadline is 10:00 UTC the next day. Past it, the box
    /// count and boxAddMap are cleared on the cached family and the timer is disabled; before it,
    /// the timer counts down. A box that is not full gets no timer.
    /// </summary>
    void UpdateFamilyBox()
    {
        if (FamilyManager.GetFamily().box == Def.familyDefinition.maxBoxCnt)
        {
            if (FamilyManager.GetFamily().completeBoxDt.AddHours(Def.familyDefinition.boxRewardGetHour) < DateTime.UtcNow)
            {
                FamilyManager.GetFamily().box = 0;
                FamilyManager.GetFamily().boxAddMap.Clear();
                _familyBoxRewardGetRemainTm.SetDisable();
            }
            else
            {
                // The first callback formats the remaining time on each tick; the second resets
                // the cached box and redraws the slider when time runs out, without asking the
                // server.
                _familyBoxRewardGetRemainTm.Init(FamilyManager.GetFamily().completeBoxDt.AddHours(Def.familyDefinition.boxRewardGetHour)
                                                                                        , (span, t) => {
                                                                                            t.text = string.Format(ST.Get("remainTimeStringFormat")
                                                                                                                , ST.GetFormattedRemainTime(span, string.Empty));
                                                                                        }
                                                                                        , (t) => {
                                                                                            FamilyManager.GetFamily().box = 0;
                                                                                            FamilyManager.GetFamily().boxAddMap.Clear();
                                                                                            UpdateFamilyBoxSlider();
                                                                                        }
                                                                                        , true);
            }
        }
        else
        {
            _familyBoxRewardGetRemainTm.SetDisable();
        }

        // Runs after the branches above, so a box zeroed by the expired-deadline branch is drawn
        // as empty.
        UpdateFamilyBoxSlider();
    }

    /// <summary>
    /// Redraws the slider and the "box/max" text from the cached family. Example: box 7 with
    /// maxBoxCnt 10 shows "7/10" and hides the reward button. The button shows only when the box is
    /// full, this account has an entry in boxAddMap and the account is not yet in rewardGetIds.
    /// </summary>
    void UpdateFamilyBoxSlider()
    {
        _familyBoxSlider.maxValue = Def.familyDefinition.maxBoxCnt;
        _familyBoxSlider.value = FamilyManager.GetFamily().box;
        _familyBoxCnt.text = string.Format("{0}/{1}", FamilyManager.GetFamily().box, Def.familyDefinition.maxBoxCnt);

        _familyBoxRewardGetBtnObj.SetActive(FamilyManager.GetFamily().box == Def.familyDefinition.maxBoxCnt
                                            && FamilyManager.GetFamily().boxAddMap.ContainsKey(GameData.Account.id)
                                            && !FamilyManager.GetFamily().rewardGetIds.Contains(GameData.Account.id));
    }

    public void OnClickContributionView()
    {
        UI.Appear<FamilyBoxContributionListPanel>(null, null, null, true);
    }

    /// <summary>
    /// On success the account is added to rewardGetIds locally, so a later UpdateFamilyBoxSlider
    /// keeps the button hidden; the reward from the reply is shown in SimpleRewardGetPanel.
    /// </summary>
    public void OnClickFamilyBoxReward()
    {
        new Packet.FamilyBoxRewardGet().Send((d) => {
            FamilyManager.GetFamily().rewardGetIds.Add(GameData.Account.id);

            UI.Appear<SimpleRewardGetPanel>((p) => {
                p.Init(new List<CReward>() { d.reward },
                       RewardFromType.FamilyBox,
                       true);
            }, null, null, true);

            _familyBoxRewardGetBtnObj.SetActive(false);
        });
    }

    /// <summary>
    /// The list is emptied, one frame passes, it is refilled from FamilyManager's chat list, and
    /// scrolling happens only one frame after the items are added.
    /// </summary>
    IEnumerator _UpdateChatList(bool toBottom = false)
    {
        _chatItems.Clear();
        yield return null;

        var chatList = FamilyManager.GetChatList();
        for (int i = 0; i < chatList.Count; ++i)
        {
            // Join requests are skipped for accounts ranked member, and Celebrate entries are
            // never listed; OnRecieveNewMsgNoti applies the same rules to single new messages.
            if (chatList[i].type == CFamilyTalkElement.FamilyTalkElementType.JoinRequest
                && FamilyManager.GetFamilyMemberAuthTypeById(GameData.Account.id) == CFamily.FamilyAuthType.member)
            {
                continue;
            }

            if (chatList[i].type == CFamilyTalkElement.FamilyTalkElementType.Celebrate)
            {
                continue;
            }

            _chatItems.Add(chatList[i].CreateTalkListItem());
        }

        yield return null;

        if (toBottom)
        {
            _gridEx.ScrollToBottom();
        }

        yield return null;
    }

    /// <summary>
    /// Empty text sends nothing. The message goes into FamilyManager and the visible list only
    /// after the server replies, and the input is cleared then as well.
    /// </summary>
    public void OnClickSendChat()
    {
        if (!_inputChat.text.IsNullOrEmpty())
        {
            new Packet.FamilySendMsg(GameData.Account.fId, _inputChat.text).Send((d) => {
                var talkElem = new CFamilyTalkElement(CFamilyTalkElement.FamilyTalkElementType.Normal,
                                                      _inputChat.text,
                                                      GameData.Account.id);
                FamilyManager.AddChatElem(talkElem);
                _chatItems.Add(talkElem.CreateTalkListItem());
                _inputChat.text = string.Empty;
                _gridEx.ScrollToBottom();
            });
        }
    }

    /// <summary>
    /// Same flow as the parameterless overload but with caller-supplied text; the bound input field
    /// is still cleared on success.
    /// </summary>
    public void OnClickSendChat(string text)
    {
        if (!text.IsNullOrEmpty())
        {
            new Packet.FamilySendMsg(GameData.Account.fId, text).Send((d) => {
                var talkElem = new CFamilyTalkElement(CFamilyTalkElement.FamilyTalkElementType.Normal,
                                                      text,
                                                      GameData.Account.id);
                FamilyManager.AddChatElem(talkElem);
                _chatItems.Add(talkElem.CreateTalkListItem());
                _inputChat.text = string.Empty;
                _gridEx.ScrollToBottom();
            });
        }
    }

    /// <summary>
    /// Dropping an unsent message also scrolls the chat back to the bottom.
    /// </summary>
    public void OnChatCancelInputCallback()
    {
        _inputChat.text = string.Empty;
        _gridEx.ScrollToBottom();
    }

    public void OnClickShowFamilyInfo()
    {
        ShowDetailFamilyInfoPanel(FamilyManager.GetFamily());
    }

    public void OnClickHelpFamilyBox()
    {
        UI.Appear<FamilyBoxHelpDialog>(null, null, null, true);
    }

    /// <summary>
    /// Fills the header labels from the cached family, then lists members sorted by level. Members
    /// that GetFamilyMemberById can't resolve are left out, so the list can be shorter than the
    /// "count/max" label.
    /// </summary>
    public void OnClickFamilyMemberTab()
    {
        UpdateTabBtn(1);

        var family = FamilyManager.GetFamily();

        _labelName.text = string.Format(ST.Get("familyInfoTitleFormat"), family.name);
        _labelMemberCnt.text = string.Format("{0}/{1}", family.members.Count, Def.familyDefinition.maxMemberCnt);
        _labelType.text = family.p ? ST.Get("public") : ST.Get("private");
        // regionIdx indexes the same region list that the region selectors use.
        _labelRegion.text = Def.familyST.GetRegionsByBuildType()[family.regionIdx];
        _symbol.texture = MonoSingleton<CachedAsset>.instance.GetAssetNow<Texture2D>(AssetWhere.AssetBundle,
                                                                                     family.selectedSymbolName + ".png",
                                                                                     true);

        var memberList = new List<FamilyMemberListItemContext.DataPrototype>();

        for (int i = 0; i < family.members.Count; ++i)
        {
            var member = FamilyManager.GetFamilyMemberById(family.members[i].aId);
            if (member != null)
            {
                memberList.Add(new FamilyMemberListItemContext.DataPrototype(member,
                                                                             family.GetAccRueBoxAddByAccountId(family.members[i].aId),
                                                                             i));
            }
        }

        // List.Sort is not stable, so members with equal level can come out in any order.
        memberList.Sort(new FamilyMemberListCompare());

        _memberItems.Clear();
        // Items are rebuilt with the loop index so each item carries its sorted position and not
        // its place in family.members.
        for (int i = 0; i < memberList.Count; ++i)
        {
            _memberItems.Add(new FamilyMemberListItemContext.DataPrototype(memberList[i].member,
                                                                           memberList[i].contribution,
                                                                           i));
        }

        UpdateJoinRequestCnt();
    }

    /// <summary>
    /// Orders by lev from highest to lowest. Example: levels 5 and 3 give -1, so level 5 sorts
    /// first; equal levels give 0.
    /// </summary>
    public class FamilyMemberListCompare : IComparer<FamilyMemberListItemContext.DataPrototype>
    {
        public int Compare(FamilyMemberListItemContext.DataPrototype x, FamilyMemberListItemContext.DataPrototype y)
        {
            if (x.member.lev > y.member.lev)
            {
                return -1;
            }
            else if (x.member.lev < y.member.lev)
            {
                return 1;
            }

            return 0;
        }
    }

    /// <summary>
    /// Only ranks other than member fetch join requests. The badge hides on a null or empty reply;
    /// otherwise it shows the count, e.g. 3 requests shows "3".
    /// </summary>
    public void UpdateJoinRequestCnt()
    {
        if (FamilyManager.GetFamilyMemberAuthTypeById(GameData.Account.id) != CFamily.FamilyAuthType.member)
        {
            new Packet.FamilyJoinRequestListGet(FamilyManager.GetFamily()._id).Send((d) => {
                joinedFriends = d.rList;

                if (joinedFriends.IsNullOrEmpty())
                {
                    _joinAceptCntObj.SetActive(false);
                }
                else
                {
                    _joinAceptCntObj.SetActive(true);
                    _joinAceptCntObj.GetComponentInChildren<Text>().text = joinedFriends.Count.ToString();
                }
            });
        }
        else
        {
            _joinAceptCntObj.SetActive(false);
        }
    }

    /// <summary>
    /// A representative may only leave when memberCnt is 1, and that confirmation removes the
    /// family; with more members they are told they can't leave. Every other rank gets a plain
    /// leave confirmation.
    /// </summary>
    public void OnClickLeave()
    {
        var family = FamilyManager.GetFamily();

        if (FamilyManager.GetFamilyMemberAuthTypeById(GameData.Account.id) == CFamily.FamilyAuthType.represent)
        {
            if (family.memberCnt == 1)
            {
                UI.ShowMessageBoxST("FamilyRemoveConfirm", SendLeavePacket, true);
            }
            else
            {
                UI.ShowMessageBoxST("CanNotLeaveFamilyRepresent");
            }
        }
        else
        {
            UI.ShowMessageBoxST("FamilyLeaveConfirm", SendLeavePacket, true);
        }
    }

    /// <summary>
    /// Input stays blocked until the reply. The family object is read before sending, and the
    /// callback updates that same object: it clears the account's family id, calls LeaveFamily,
    /// removes this account from its members and resets memberCnt to the new count.
    /// </summary>
    void SendLeavePacket()
    {
        var family = FamilyManager.GetFamily();

        UI.BlockInput();
        new Packet.FamilyLeave().Send((d) => {
            GameData.Account.fId = null;
            FamilyManager.LeaveFamily();

            for (int i = 0; i < family.members.Count; ++i)
            {
                if (family.members[i].aId == GameData.Account.id)
                {
                    family.members.RemoveAt(i);
                    break;
                }
            }

            family.memberCnt = family.members.Count;

            UI.UnblockInput();

            // Runs after LeaveFamily, so RefreshPanel picks its layout from the membership state
            // left by that call.
            RefreshPanel();
        });
    }

    /// <summary>
    /// Only the representative can open the manage panel; it receives the cached family and
    /// FamilyManager's member map.
    /// </summary>
    public void OnClickManage()
    {
        var family = FamilyManager.GetFamily();

        if (FamilyManager.GetFamilyMemberAuthTypeById(GameData.Account.id) == CFamily.FamilyAuthType.represent)
        {
            UI.Appear<FamilyManagePanel>((p) => {
                p.Init(family, FamilyManager.GetMemberMap());
            }, null, null, true);
        }
        else
        {
            UI.ShowMessageBoxST("NotPermissionForFamilyMamage");
        }
    }

    /// <summary>
    /// Hands over joinedFriends as cached by the last UpdateJoinRequestCnt reply, not a fresh list.
    /// </summary>
    public void OnClickJoinAcept()
    {
        if (FamilyManager.GetFamilyMemberAuthTypeById(GameData.Account.id) != CFamily.FamilyAuthType.member)
        {
            UI.Appear<FamilyJoinAceptPanel>((p) => {
                p.Init(joinedFriends);
            }, null, null, true);
        }
        else
        {
            UI.ShowMessageBoxST("NotPermissionForFamilyJoinAcept");
        }
    }

    /// <summary>
    /// The list fills when FamilyManager calls back, but the search region label updates right away
    /// from selectedSearchRegionIdx.
    /// </summary>
    void OnClickRecomandListTab()
    {
        UpdateTabBtn(0);

        FamilyManager.GetRecommandFamilyList((l) => {
            _recommandFamilyItems.Clear();

            for (int i = 0; i < l.Count; ++i)
            {
                _recommandFamilyItems.Add(new FamilyListItemContext.DataPrototype(l[i],
                                                                                  OnClickRecommandFamilyListItem,
                                                                                  i));
            }
        });

        _labelSearchRegion.text = selectedSearchRegionIdx == -1
                                    ? ST.Get("all") : Def.familyST.GetRegionsByBuildType()[selectedSearchRegionIdx];
    }

    /// <summary>
    /// Init gets true here and false for the create form; on close the chosen index is stored and
    /// -1 shows the "all" text.
    /// </summary>
    public void OnClickSearchRegion()
    {
        UI.Appear<FamilyRegionSelectPanel>((p) => {
            p.Init(selectedSearchRegionIdx, true);
        }, (p) => {
            selectedSearchRegionIdx = p.selectedRegionIdx;
            _labelSearchRegion.text = selectedSearchRegionIdx == -1
                                        ? ST.Get("all")
                                        : Def.familyST.GetRegionsByBuildType()[selectedSearchRegionIdx];
        }, null, true);
    }

    /// <summary>
    /// Fills the list the same way as the recommended tab, from GetRefreshRecommandFamilyList.
    /// </summary>
    public void OnClickRefreshRecommendList()
    {
        FamilyManager.GetRefreshRecommandFamilyList((l) => {
            _recommandFamilyItems.Clear();

            for (int i = 0; i < l.Count; ++i)
            {
                _recommandFamilyItems.Add(new FamilyListItemContext.DataPrototype(l[i],
                                                                                  OnClickRecommandFamilyListItem,
                                                                                  i));
            }
        });
    }

    /// <summary>
    /// index is the item's position in _recommandFamilyItems; full details are fetched again by
    /// family id before anything is shown.
    /// </summary>
    void OnClickRecommandFamilyListItem(int index)
    {
        var data = _recommandFamilyItems[index] as FamilyListItemContext.DataPrototype;
        ShowDetailFamilyInfoPanel(data.family);
    }

    /// <summary>
    /// The toggles map to a visibility code: both on gives 0, only public gives 1, only private
    /// gives 2. With both off pCode stays -1 and no request is sent.
    /// </summary>
    public void OnClickSearchFamily()
    {
        int pCode = -1;
        if (_toggleSearchPublic.isOn && _toggleSearchPrivate.isOn)
        {
            pCode = 0;
        }
        else if (_toggleSearchPublic.isOn)
        {
            pCode = 1;
        }
        else if (_toggleSearchPrivate.isOn)
        {
            pCode = 2;
        }

        if (pCode >= 0)
        {
            // The name text goes as typed, and the region index may be -1 for all regions. Results
            // replace the recommended list.
            new Packet.FamilySearch(_inputSearchFamilyName.text, selectedSearchRegionIdx, pCode).Send((d) => {
                _recommandFamilyItems.Clear();

                for (int i = 0; i < d.families.Count; ++i)
                {
                    _recommandFamilyItems.Add(new FamilyListItemContext.DataPrototype(d.families[i],
                                                                                      OnClickSearchFamilyListItem,
                                                                                      i));
                }

                // An empty result shows a short notice instead of leaving a blank list
                // unexplained.
                if (_recommandFamilyItems.Count == 0)
                {
                    OverlayIconManager.Instance.ShowSimpleNotice(ST.Get("noFamilySearched"));
                }
            });
        }
    }

    /// <summary>
    /// Each visit resets the form: price and currency from the "create" cost, a counter of 0, no
    /// symbol, an empty name and public on. The chosen region is kept.
    /// </summary>
    void OnClickCreateTab()
    {
        UpdateTabBtn(1);

        _labelCreatePrice.text = string.Format(ST.Get("format_digitGrouping"),
                                               Def.familyDefinition.cost["create"].AdjustedPrice);
        _currencyCreatePrice.currency = Def.familyDefinition.cost["create"].currency;
        _inputCreateFamilyLength.text = string.Format("{0}/{1}",
                                                      0,
                                                      Def.familyDefinition.familyNameLengthLimit);
        _createFamilyNoSymbolObj.SetActive(true);
        _createFamilySymbol.gameObject.SetActive(false);
        _createFamilySymbol.texture = null;
        selectedSymbolName = null;
        _inputCreateFamilyName.text = string.Empty;
        _toggleCreatePublic.isOn = true;
        _labelCreateRegion.text = selectedCreateRegionIdx == -1
                                    ? ST.Get("Family_CreateRegionPlaceHolder")
                                    : Def.familyST.GetRegionsByBuildType()[selectedCreateRegionIdx];
    }

    /// <summary>
    /// On close the stored symbol name decides which is visible: the no-symbol placeholder or the
    /// symbol image with the returned texture.
    /// </summary>
    public void OnClickSelectSymbol()
    {
        UI.Appear<FamilySymbolSelectPanel>(null, (p) => {
            selectedSymbolName = p.selectedSymbolName;

            _createFamilyNoSymbolObj.SetActive(selectedSymbolName.IsNullOrEmpty());
            _createFamilySymbol.gameObject.SetActive(!selectedSymbolName.IsNullOrEmpty());
            _createFamilySymbol.texture = p.selectedSymbolTex;
        }, null, true);
    }

    public void OnClickCreateRegion()
    {
        UI.Appear<FamilyRegionSelectPanel>((p) => {
            p.Init(selectedCreateRegionIdx, false);
        }, (p) => {
            selectedCreateRegionIdx = p.selectedRegionIdx;
            _labelCreateRegion.text = selectedCreateRegionIdx == -1
                                        ? ST.Get("Family_CreateRegionPlaceHolder")
                                        : Def.familyST.GetRegionsByBuildType()[selectedCreateRegionIdx];
        }, null, true);
    }

    /// <summary>
    /// Checks run in order and only the first failure is reported: empty name, fewer than 2
    /// characters, disallowed characters, banned words, no symbol, no region. The name is trimmed
    /// first, so " a " becomes "a" and fails the length check.
    /// </summary>
    public void OnClickCreateFamily()
    {
        string cName = _inputCreateFamilyName.text.Trim();

        if (cName.IsNullOrEmpty())
        {
            UI.ShowMessageBoxST("NoFamilyName");
        }
        else if (cName.Length < 2)
        {
            UI.ShowMessageBoxST("TooShortFamilyName");
        }
        else if (!IsValidInput(cName))
        {
            UI.ShowMessageBoxST("InvalidFamilyName");
        }
        else if (Def.ngWordDefinition.HasNgWordInNickname(cName))
        {
            UI.ShowMessageBoxST("IncludeProhibittedWord");
        }
        else if (selectedSymbolName.IsNullOrEmpty())
        {
            UI.ShowMessageBoxST("NoFamilySymbol");
        }
        else if (selectedCreateRegionIdx == -1)
        {
            UI.ShowMessageBoxST("NoFamilyRegion");
        }
        else
        {
            // Sends only after the user confirms. On success the account gets the new family's id,
            // a member map holding just this account as representative is stored through
            // SetMyFamilyInfo, and the panel switches to the joined layout.
            UI.ShowMessageBoxST("CreateFamilyConfirm", () => {
                new Packet.FamilyCreate(cName,
                                        _toggleCreatePublic.isOn,
                                        selectedCreateRegionIdx,
                                        selectedSymbolName).Send((d) => {
                    GameData.Account.fId = d.newfamily._id;

                    var familyMember = new Dictionary<string, CFamilyMember>();
                    familyMember.Add(GameData.Account.id,
                                     new CFamilyMember(GameData.Account, GameData.avatarIconUrl, CFamily.FamilyAuthType.represent));

                    FamilyManager.SetMyFamilyInfo(d.newfamily, familyMember);

                    InitExistFamilyUI();
                });
            }, true);
        }
    }

    /// <summary>
    /// Character rules come from InputNameValidator.IsAllowedString.
    /// </summary>
    bool IsValidInput(string text)
    {
        return InputNameValidator.IsAllowedString(text);
    }

    /// <summary>
    /// Longer input is cut to familyNameLengthLimit and written back to the field. Example: with a
    /// limit of 10 and 12 typed characters, the first 10 are kept and "10/10" is shown.
    /// </summary>
    public void OnInputFamilyNameChanged(string currentString)
    {
        if (currentString.Length > Def.familyDefinition.familyNameLengthLimit)
        {
            currentString = currentString.Substring(0, Def.familyDefinition.familyNameLengthLimit);
            _inputCreateFamilyName.text = currentString;
        }

        _inputCreateFamilyLength.text = string.Format("{0}/{1}",
                                                      currentString.Length,
                                                      Def.familyDefinition.familyNameLengthLimit);
    }

    /// <summary>
    /// isAtBottom is read before the fetch, so auto-scroll happens only if the view was at the
    /// bottom before the new item arrived.
    /// </summary>
    public void OnRecieveNewMsgNoti()
    {
        bool isAtBottom = _gridEx.IsAtBottom();

        FamilyManager.RecieveChatList(() => {
            var targetElem = FamilyManager.GetLastChatElem();

            // A JoinRequestClear removes the first listed JoinRequest from the same sender and
            // refreshes the badge; the clear element itself then goes through the add check below.
            if (targetElem.type == CFamilyTalkElement.FamilyTalkElementType.JoinRequestClear)
            {
                for (int i = 0; i < _chatItems.Count; ++i)
                {
                    var currentElem = _chatItems[i] as FamilyTalkListItemContext.DataPrototype;

                    if (currentElem.talkElem.type == CFamilyTalkElement.FamilyTalkElementType.JoinRequest)
                    {
                        if (currentElem.talkElem.sender == targetElem.sender)
                        {
                            _chatItems.Remove(currentElem);
                            break;
                        }
                    }
                }

                UpdateJoinRequestCnt();
            }
            else if (targetElem.type == CFamilyTalkElement.FamilyTalkElementType.Celebrate)
            {
                for (int i = _chatItems.Count - 1; i >= 0; --i)
                {
                    var currentElem = _chatItems[i] as FamilyTalkListItemContext.DataPrototype;
                    if (currentElem.talkElem.type == CFamilyTalkElement.FamilyTalkElementType.Boast
                        && currentElem.talkElem.sender == targetElem.msg)
                    {
                        _chatItems[i] = currentElem;
                        break;
                    }
                }

                return;
            }
            else if (targetElem.type == CFamilyTalkElement.FamilyTalkElementType.Boast)
            {
                // A Boast also redraws the family box, since FamilyManager's family data was just
                // refreshed.
                UpdateFamilyBox();
            }

            // Same rule as _UpdateChatList: JoinRequest items are hidden from accounts ranked
            // member. Scrolling also needs the grid to be active in the hierarchy.
            if (targetElem.type != CFamilyTalkElement.FamilyTalkElementType.JoinRequest
                || FamilyManager.GetFamilyMemberAuthTypeById(GameData.Account.id) != CFamily.FamilyAuthType.member)
            {
                _chatItems.Add(targetElem.CreateTalkListItem());

                if (_gridEx.gameObject.activeInHierarchy && isAtBottom)
                {
                    _gridEx.ScrollToBottom();
                }
            }
        });
    }

    /// <summary>
    /// Removes the first item with that member id, then rebuilds every remaining item with its new
    /// position. Example: removing index 1 of 4 renumbers the other three to 0, 1 and 2.
    /// </summary>
    public void OnReiceveLeaveMemberNoti(string leaveMemberId)
    {
        for (int i = 0; i < _memberItems.Count; ++i)
        {
            var target = _memberItems[i] as FamilyMemberListItemContext.DataPrototype;

            if (target.member.id == leaveMemberId)
            {
                _memberItems.RemoveAt(i);
                break;
            }
        }

        for (int i = 0; i < _memberItems.Count; ++i)
        {
            var current = _memberItems[i] as FamilyMemberListItemContext.DataPrototype;
            _memberItems[i] = new FamilyMemberListItemContext.DataPrototype(current.member,
                                                                            current.contribution,
                                                                            i);
        }
    }

    /// <summary>
    /// When the new rank is represent, any listed representative is first set to elder, so one
    /// representative remains. The matching member then gets the new rank. A member who was already
    /// representative is demoted and restored in the same iteration.
    /// </summary>
    public void OnReiceveChangeAuthMemberNoti(string changedMemberId, CFamily.FamilyAuthType auth)
    {
        for (int i = 0; i < _memberItems.Count; ++i)
        {
            var data = _memberItems[i] as FamilyMemberListItemContext.DataPrototype;

            if (auth == CFamily.FamilyAuthType.represent
                && data.member.authType == CFamily.FamilyAuthType.represent)
            {
                data.member.authType = CFamily.FamilyAuthType.elder;
                _memberItems[i] = new FamilyMemberListItemContext.DataPrototype(data.member,
                                                                                data.contribution,
                                                                                data.index);
            }

            if (data.member.id == changedMemberId)
            {
                data.member.authType = auth;
                _memberItems[i] = new FamilyMemberListItemContext.DataPrototype(data.member,
                                                                                data.contribution,
                                                                                data.index);
            }
        }
    }

    /// <summary>
    /// Search results reuse the recommended list source, so the index refers to
    /// _recommandFamilyItems.
    /// </summary>
    void OnClickSearchFamilyListItem(int index)
    {
        var data = _recommandFamilyItems[index] as FamilyListItemContext.DataPrototype;
        ShowDetailFamilyInfoPanel(data.family);
    }

    /// <summary>
    /// Details are fetched by id before FamilyDetailPanel opens, and the panel is given
    /// RefreshPanel as its callback.
    /// </summary>
    void ShowDetailFamilyInfoPanel(CFamily family)
    {
        new Packet.FamilyInfoGet(family._id).Send((d) => {
            UI.Appear<FamilyDetailPanel>((p) => {
                p.Init(d.family, d.memberMap, () => {
                    RefreshPanel();
                });
            }, null, null, true);
        });
    }

    /// <summary>
    /// Picks the layout from FamilyManager.IsJoinFamily(), the same test OnAppearFinish uses.
    /// </summary>
    public void RefreshPanel()
    {
        if (FamilyManager.IsJoinFamily())
        {
            InitExistFamilyUI();
        }
        else
        {
            InitJoinFamilyUI();
        }
    }

    /// <summary>
    /// Shows only the object at selectedIdx and sets isSelected on every button, editing each
    /// button's data and assigning it back.
    /// </summary>
    void UpdateTabBtn(int selectedIdx)
    {
        for (int i = 0; i < _tabObjs.Count; ++i)
        {
            _tabObjs[i].SetActive(i == selectedIdx);
            var data = _tabBtns[i].data;
            data.isSelected = selectedIdx == i;
            _tabBtns[i].data = data;
        }
    }

    /// <summary>
    /// Looks up the friend by the member's id first and opens FriendStatusDialog with what that
    /// lookup returns.
    /// </summary>
    void OnClickFamilyMember(CFamilyMember member)
    {
        GameData.GetFriendById(member.id, (f) => {
            UI.Appear<FriendStatusDialog>((p) => {
                p.Init(f);
            }, null, null, true);
        });
    }

    /// <summary>
    /// Only the member-tab symbol is cleared; the create form's symbol texture is left unchanged.
    /// </summary>
    void Dispose()
    {
        if (_symbol.texture != null)
        {
            _symbol.texture = null;
        }
    }
}
