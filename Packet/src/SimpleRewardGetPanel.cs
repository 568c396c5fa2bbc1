/*
 * Shows a modal of granted rewards with bonus rows, applies the rewards, and may then open the
 * collection view for a costume set. Init fills three lists: one reward row and one group-type
 * label per reward, plus bonus rows for new-brand count, level and any active fever event. After
 * the panel appears, _DoOpenShoppingBag applies the rewards through ApplyRewards, plays the fly-in
 * effects and waits for level-up dialogs before it opens the collection. The static lockBackBtn
 * flag is raised while a level-up dialog is pending; it blocks the back button and hides the close
 * area.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SimpleRewardGetPanel : ModalPanel {
	[SerializeField] ListItemSource _rewardItems;
	[SerializeField] public ListItemSource _rewardGroupTypeItems;
	[SerializeField] ListItemSource _bonusItems;
	[SerializeField] GameObject _clickAreaClose;

	RewardFromType fromType;
	List<CReward> rewards;
	bool applyReward;

	/// <summary>
	/// Static, so every instance and the static ApplyRewards share it; Init resets it to false.
	/// </summary>
	static bool lockBackBtn = false;
	
	public override bool OnHardwareBack(System.Action action = null) {
		// Returning true consumes the back press without closing the panel.
		if(lockBackBtn || OverlayIconManager.Instance.BlockBackBtn)
			return true;
		return base.OnHardwareBack(action);
	}

	protected override void Awake() {
		base.Awake();

		_rewardItems.Binder = delegate(int index, ListItemContext gameObject, object dataObject) {
			RewardListItemContext ctx = gameObject as RewardListItemContext;
			ctx.data = dataObject as RewardListItemContext.DataPrototype;
		};
		_rewardGroupTypeItems.Binder = delegate(int index, ListItemContext gameObject, object dataObject) {
			RewardGroupTypeListItemContext ctx = gameObject as RewardGroupTypeListItemContext;
			ctx.type = dataObject as string;
		};
		_bonusItems.Binder = delegate(int index, ListItemContext gameObject, object dataObject) {
			RewardBonusListItemContext ctx = gameObject as RewardBonusListItemContext;
			ctx.data = (RewardBonusListItemContext.DataPrototype)dataObject;
		};
	}

	protected override void OnAppearFinish() {
		base.OnAppearFinish();
		
		// Runs on the shared UI coroutine executor rather than on this panel.
		MonoSingleton<UICoroutineExecutor>.instance.StartCoroutine(_DoOpenShoppingBag());
	}
	
	protected override void OnDisappearFinish() {
		base.OnDisappearFinish();
		
		OverlayIconManager.Instance.setDelayMissionCompleteShow = false;
	}

	void Update() {
		// Checked every frame, so the close area comes back as soon as a level-up dialog closes.
		_clickAreaClose.SetActive(!lockBackBtn && !OverlayIconManager.Instance.BlockBackBtn);
	}
	
	public void Init(List<CReward> rewards, RewardFromType fromType, bool applyReward = true) {
		this.fromType = fromType;
		this.rewards = rewards;
		this.applyReward = applyReward;
		
		lockBackBtn = false;
		
		_rewardItems.Clear();
		_rewardGroupTypeItems.Clear();
		for(int i = 0; i < rewards.Count; ++i) {
			_rewardItems.Add(new RewardListItemContext.DataPrototype(rewards[i], true, fromType));
			_rewardGroupTypeItems.Add(ST.Get(rewards[i].GetGroupType().ToString()));
		}
		
		// Bonus Item
		_bonusItems.Clear();
		
		bool needBonus = CReward.IsBonusApplying(fromType);
		
		if(needBonus) {
			// Both bonus rows look up a definition table by the current count or level and show
			// the fraction times 100, so a table value of 0.05 shows as 5.
			int newBrandCnt = GameData.BrandNewItemCnt;
			_bonusItems.Add(new RewardBonusListItemContext.DataPrototype(type:RewardBonusListItemContext.Type.NewBrand,
																		pct:Def.rewardDefinition.rewBonusByNewItem[newBrandCnt] * 100f,
																		contentNumber:newBrandCnt));
			int lev = GameData.Account.GetLev();
			_bonusItems.Add(new RewardBonusListItemContext.DataPrototype(type:RewardBonusListItemContext.Type.Level,
																		pct:Def.rewardDefinition.rewBonusByLev[lev] * 100f,
																		contentNumber:lev));
			
		}
		
		bool isFeverApplyingResult = CReward.IsFeverApplying(fromType);
		
		if(isFeverApplyingResult) {
			CEventDefinition.FeverTimePrototype curFeverTimeEvent = Def.eventDefinition.GetAppliedRewardFeverTimeEvent();
			
			if(curFeverTimeEvent != null) {
				if(fromType == RewardFromType.Single && curFeverTimeEvent.type != CEventDefinition.FeverTimePrototype.FeverType.material) {
					// For single-mode rewards only a material fever row is shown; because this is
					// the last block, the return only skips the fever row.
					return;
				}
				string detailStr = string.Format(ST.GetFeverTimeST(curFeverTimeEvent.type.ToString()), curFeverTimeEvent.GetBonusCoeff().ToString());
				// A coefficient of 2 gives 100, so a doubled reward shows as a bonus of 100.
				int pt = (curFeverTimeEvent.GetBonusCoeff() - 1) * 100;
				
				bool isApplied = CReward.IsAppliedFeverTime(curFeverTimeEvent.type, rewards, fromType);
				
				if(isApplied) {
					_bonusItems.Add(new RewardBonusListItemContext.DataPrototype(type:RewardBonusListItemContext.Type.Fever,
																				 pct:pt,
																				 feverDesc:detailStr));
				}
			}
		}
	}
	
	IEnumerator _DoOpenShoppingBag() {
		List<Transform> rewardItems = new List<Transform>();
		// rewardItems keeps the same order as rewards, so ApplyRewards can index both with one i.
		for(int i = 0; i < _rewardItems.Count; ++i) {
			RewardListItemContext.DataPrototype _data = _rewardItems[i] as RewardListItemContext.DataPrototype;
			rewardItems.Add(_data.rewardTransform);
		}

		if(applyReward) {
			ApplyRewards(rewards, rewardItems, fromType);
		}
		
		string setId = null;

		for(int i = 0; i < _rewardItems.Count; ++i) {
			RewardListItemContext.DataPrototype _data = _rewardItems[i] as RewardListItemContext.DataPrototype;

			// Exp rows get their effect from ApplyRewards instead.
			if(_data.reward.type == RewardType.exp) {
				continue;
			}
			
			UI.instance.effectCanvas.StartAnimation(_data.reward, _data.rewardTransform.gameObject);
			
			if(_data.reward.type == RewardType.costume) {
				CostumePrototype costumeInfo = Def.costumeDefinition.costumes[_data.reward.GetCostumeId()];
				if(costumeInfo.gender == GameData.Character.gender && !costumeInfo.setId.IsNullOrEmpty()) {
					// If several costumes qualify, the set of the last one wins.
					setId = costumeInfo.setId;
				}
			}
		}
		
		if(!setId.IsNullOrEmpty() && Def.collectionDefinition.setList.ContainsKey(setId)) {
			CollectionSetPrototype setInfo = Def.collectionDefinition.setList[setId];
			
			yield return new WaitForSeconds(1f);

			// Holds the collection view until every level-up dialog raised by ApplyRewards has
			// closed.
			yield return new WaitUntil(delegate() {
				return !lockBackBtn;
			});
				
			UI.Appear<CollectionViewPanel>(delegate(CollectionViewPanel p) {
				p.Init(setInfo.groupId, setId, true);
			});
			
			if(GameData.Character.IsCostumeSetAllHave(setId)) {
				PhoneInterface.analyzerProvider.Collection(GA.CollectionAction.Complete, GameData.Character.GetTotalCollectionAllHaveCnt());
			}
		}
		
		yield return 0;
	}
	
	/// <summary>
	/// Only exp rewards and costumes not yet owned grant experience here; every non-exp reward is
	/// then applied through CReward.ApplyReward, and exp rewards are never passed to it. rewards
	/// and rewardItems must have the same length and order.
	/// </summary>
	public static void ApplyRewards(List<CReward> rewards, List<Transform> rewardItems, RewardFromType fromType) {
		for(int i = 0; i < rewards.Count; ++i) {
			CReward singleReward = rewards[i];
			if(singleReward.type == RewardType.exp || (singleReward.type == RewardType.costume && singleReward.item != null && !GameData.Items.HaveItemByItemId(singleReward.item.itemId))) {
				// 남녀 의상(코스튬)의 경우 반대 성별 캐릭터를 만들지 않았다면 지급되지 않아야 함.
				bool skipExp = singleReward.type == RewardType.costume && !singleReward.IsSameGenderCostume() && GameData.MyCharacters.Count < 2;
				if(!skipExp) {
					int amount = 0;
					if(singleReward.type == RewardType.exp) {
						// An exp reward grants its display amount, and a new costume grants its
						// item's initialGetExp.
						amount = singleReward.GetDisplayAmount(true, fromType);
					} else {
						amount = singleReward.item.initialGetExp;
					}
					// A new list for each reward, captured by the effect callback below, so each
					// callback shows at most this reward's level-up.
					List<CAccount.ShowLevelupDlgInfo> levelUpdlgInfos = new List<CAccount.ShowLevelupDlgInfo>();
					
					if(amount > 0) {
						CAccount.ShowLevelupDlgInfo levelUpInfo = GameData.Account.AddExpWithNoEvent(amount, GetUseType.FirstCostumeGet);
						if(levelUpInfo.needShow) {
							levelUpdlgInfos.Add(levelUpInfo);
							// Stays locked until the dialog's close callback clears it.
							lockBackBtn = true;
						}
						UI.instance.effectCanvas.StartAnimation(RewardType.exp, amount, rewardItems[i].gameObject, true, delegate() {
							foreach(var elem in levelUpdlgInfos) {
								UI.Appear<LevelupDialog>(delegate(LevelupDialog p) {
									p.Init(elem.prevLev, elem.curLev);
								}, 
								delegate(LevelupDialog p) {
									lockBackBtn = false;
								});
							}
						});
					}
				}
			}
			
			if(singleReward.type != RewardType.exp) {
				CReward.ApplyReward(singleReward, fromType);
			}
			
		}
	}

}
