/*
 * A reward of one type with its parameters, the amount calculations for display and for granting,
 * and the code that credits rewards to the player's account. Depending on the type, param holds
 * either an amount or an id followed by an optional amount. Granting goes through ApplyRewards,
 * which checks costume gender, calls the private applyReward for each matching reward and queues
 * notices for other-gender items. Display amounts combine the stored bonusCoeff, the level and
 * new-item bonuses and any active fever-time multiplier, while GetAmount uses bonusCoeffInfos.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text;
public class CReward {
	public RewardType type;
	public List<object> param;
	public int bonusCoeff = 1;
	public CItem item;
	public DateTime? expireAt;
	public DailyGiftExp? dmExp;
	public Dictionary<RewardBonusType, float> bonusCoeffInfos;
	private bool applyed;
	/// <summary>
	/// Used only as a set through ContainsKey: the sources that receive the level and new-item
	/// bonus in GetDisplayAmount.
	/// </summary>
	private static Dictionary<RewardFromType, bool> applyBonusTypes = new Dictionary<RewardFromType, bool>(){
		{RewardFromType.DailyMission, true},
		{RewardFromType.Contest, true},
		{RewardFromType.ContestMaxRank, true},
		{RewardFromType.ContestBonusBox, true},
		{RewardFromType.PictorialShot, true},
		{RewardFromType.PictorialAppraisal, true},
		{RewardFromType.PictorialHistory, true},
		{RewardFromType.PictorialBonusBox, true},
		{RewardFromType.AuditionJoin, true},
		{RewardFromType.AuditionRecord, true},
		{RewardFromType.FamilyBoast, true},
		{RewardFromType.FamilyCelebrate, true},
		{RewardFromType.Enquete, true},
	};
	/// <summary>
	/// Also used only as a set: the sources eligible for fever-time multipliers, which are the
	/// bonus sources plus Single and RoulettePack.
	/// </summary>
	private static Dictionary<RewardFromType, bool> feverBonusTypes = new Dictionary<RewardFromType, bool>(){
		{RewardFromType.Single, true},
		{RewardFromType.DailyMission, true},
		{RewardFromType.Contest, true},
		{RewardFromType.ContestMaxRank, true},
		{RewardFromType.ContestBonusBox, true},
		{RewardFromType.PictorialShot, true},
		{RewardFromType.PictorialAppraisal, true},
		{RewardFromType.PictorialHistory, true},
		{RewardFromType.PictorialBonusBox, true},
		{RewardFromType.AuditionJoin, true},
		{RewardFromType.AuditionRecord, true},
		{RewardFromType.FamilyBoast, true},
		{RewardFromType.FamilyCelebrate, true},
		{RewardFromType.Enquete, true},
		{RewardFromType.RoulettePack, true},
	};
	public CReward() {}
	public CReward(RewardType type) {
		this.type = type;
		this.param = new List<object>();
	}
	public CReward(RewardType type, int amount) {
		this.type = type;
		this.param = new List<object>(){amount};
	}
	/// <summary>
	/// Matches the layout of id-based rewards such as material: the id at index 0 and the amount at
	/// index 1.
	/// </summary>
	public CReward(RewardType type, string costumeId, int amount) {
		this.type = type;
		this.param = new List<object>(){costumeId, amount};
	}
	/// <summary>
	/// Costume, design, dye and userFrame rewards always count as one. Material, roulette and event
	/// tokens read the amount from index 1 and default to 1 when only the id is present. Every
	/// other type reads index 0, defaulting to 1 for a null or empty list.
	/// </summary>
	public int GetPureAmount() {
		if (this.type == RewardType.costume || this.type == RewardType.design || this.type == RewardType.dye || this.type == RewardType.userFrame) {
			return 1;
		}
		int amt = 0;
		if (this.type == RewardType.material || this.type == RewardType.roulette || this.type == RewardType.eventToken) {
			amt = param.Count > 1 ? (int)param[1] : 1;
		} else {
			amt = param.IsNullOrEmpty() ? 1 : (int)param[0];
		}
		return amt;
	}
	/// <summary>
	/// Multiplies all coefficients in bonusCoeffInfos and rounds the result: an amount of 100 with
	/// coefficients 1.2 and 1.5 gives 180. Costumes, designs, dyes, frames and event tokens skip
	/// the coefficients.
	/// </summary>
	public int GetAmount() {
		if (this.type == RewardType.costume || this.type == RewardType.design || this.type == RewardType.dye
			|| this.type == RewardType.eventToken || this.type == RewardType.userFrame) {
			return GetPureAmount();
		}
		int amt = GetPureAmount();
		float coeff = 1;
		if (this.bonusCoeffInfos.IsNullOrEmpty() == false) {
			foreach(float coeffVal in this.bonusCoeffInfos.Values) {
				coeff *= coeffVal;
			}
		}
		return Mathf.RoundToInt(amt * coeff);
	}

	public static bool IsBonusApplying(RewardFromType fromType) {
		return applyBonusTypes.ContainsKey(fromType);
	}

	public static bool IsFeverApplying(RewardFromType fromType) {
		return feverBonusTypes.ContainsKey(fromType);
	}

	/// <summary>
	/// When bonuses are already applied, this returns GetAmount. Otherwise it starts from the pure
	/// amount times bonusCoeff and adds the level and new-item bonus for sources in
	/// applyBonusTypes. If a source is given, it then applies the fever multiplier.
	/// </summary>
	public int GetDisplayAmount(bool alreadyBonusApplied, RewardFromType? fromType) {
		if (alreadyBonusApplied) {
			return GetAmount();
		}
		bool bonusApplied = !alreadyBonusApplied && fromType.HasValue == true && CReward.IsBonusApplying((RewardFromType)fromType);
		int pureAmt = GetPureAmount() * this.bonusCoeff;
		if (bonusApplied) {
			pureAmt = GetLevBrandnewBonusAppliedAmount(type, pureAmt, fromType);
		}

		if (fromType.HasValue == false) {
			return pureAmt;
		}
		
		return GetFeverAppliedDisplayAmount(type, pureAmt, (RewardFromType)fromType);
	}

	public int GetLevBrandnewBonusAppliedAmount(RewardType rewardType, int pureAmt, RewardFromType? fromType){
		float bonus = 0.0f;
		switch(rewardType) {
			case RewardType.money:
			case RewardType.ctMoney:
			case RewardType.ptMoney:
			case RewardType.adMoney:
				// Only the four money types get a bonus, made of the level rate plus the rate for
				// the current brand-new item count.
				bonus = pureAmt * (Def.rewardDefinition.rewBonusByLev[GameData.Account.GetLev()] + Def.rewardDefinition.rewBonusByNewItem[GameData.BrandNewItemCnt]);
				break;
		}
		// Subtracting 0.4 before taking the ceiling rounds up only when the fraction exceeds 0.4.
		// A pure amount of 100 with a combined rate of 0.053 gives 105.3, then 104.9, then 105; a
		// rate of 0.055 gives 105.1 and then 106. With no bonus, 99.6 rounds back to 100.
		return Mathf.CeilToInt(pureAmt + bonus - 0.4f);
	}

	public static int GetFeverAppliedDisplayAmount(RewardType rewardType, int pureAmt, RewardFromType fromType) {
		int bonus = 1;

		if (CReward.IsFeverApplying(fromType)) {
			// Single-play rewards take the fever multiplier only for materials, while other
			// eligible sources take it for any reward type.
			if (fromType != RewardFromType.Single || rewardType == RewardType.material) {
				var outer = Def.eventDefinition.GetAppliedRewardFeverTimeEvent();
				if (outer != null) {
					bool feverRewardApplied = CReward.IsAppliedFeverTime(outer.type,
						new List<RewardType>{ rewardType }, fromType);
					if (feverRewardApplied) {
						bonus = outer.GetBonusCoeff();
					}
				}
			}
		}

		// The multiplier stays 1 unless an active fever event matches, in which case the amount
		// passes through unchanged.
		return Mathf.RoundToInt(pureAmt * bonus);
	}

	public static bool IsAppliedFeverTime(CEventDefinition.FeverTimePrototype.FeverType feverType, List<RewardType> rewardTypes, RewardFromType fromType) {
		string feverStr = feverType.ToString();
		foreach(RewardType rt in rewardTypes) {
			// A fever type matches a reward type when their enum names are equal. The two VIP
			// cases below match on the source instead.
			if (rt.ToString() == feverStr) {
				return true;
			}
		}
		
		if (feverType == CEventDefinition.FeverTimePrototype.FeverType.vipReward && fromType == RewardFromType.VipDaily) {
			return true;
		}
			
		if (feverType == CEventDefinition.FeverTimePrototype.FeverType.monthlyReward && fromType == RewardFromType.MonthlyVip) {
			return true;
		}

		return false;
	}
	
	public static bool IsAppliedFeverTime(CEventDefinition.FeverTimePrototype.FeverType feverType, List<CReward> rewards, RewardFromType fromType) {
		List<RewardType> rewardTypes = new List<RewardType>();
		for(int i = 0; i < rewards.Count; ++i) {
			rewardTypes.Add(rewards[i].type);
		}
		return CReward.IsAppliedFeverTime(feverType, rewardTypes, fromType);
	}

	public string GetCostumeId() {
		if (this.type != RewardType.costume && this.type != RewardType.design) {
			return null;
		}
		// The as cast yields null when index 0 is not a string.
		return this.param [0] as string;
	}
	public string GetMaterialId() {
		if (this.type != RewardType.material) {
			return null;
		}
		return this.param [0] as string;
	}
	public string GetDyeId() {
		if (this.type != RewardType.dye) {
			return null;
		}
		return this.param [0] as string;
	}
	public string GetRouletteId() {
		if (this.type != RewardType.roulette) {
			return null;
		}
		return this.param [0] as string;
	}
	
	public string GetRouletteGrade() {
		if (this.type != RewardType.roulette) {
			return null;
		}
		string id = GetRouletteId();
		return Def.rouletteDefinition.GetRouletteGradeByRouletteId(id);
	}
	
	public string GetFrameId() {
		if (this.type != RewardType.userFrame) {
			return null;
		}
		return this.param [0] as string;
	}
	 
	/// <summary>
	/// Non-costume rewards always count as matching. Costumes and designs compare the costume
	/// definition's gender with the current character's gender.
	/// </summary>
	public bool IsSameGenderCostume() {
		if (this.type != RewardType.costume && this.type != RewardType.design) {
			return true;
		}
		DCostume dc = Def.costumeDefinition.costumes [GetCostumeId()];
		return GameData.Character.gender == dc.gender;
	}
	
	public RewardGroupType GetGroupType() {
		switch (type) {
		case RewardType.gem:
		case RewardType.money:
		case RewardType.ctMoney:
		case RewardType.ptMoney:
		case RewardType.adMoney:
			return RewardGroupType.currency;
		case RewardType.ptTicket:
		case RewardType.adTicket:
			return RewardGroupType.ticket;
		case RewardType.gachaTicket:
		case RewardType.sBoxVoucher:
			return RewardGroupType.voucher;
		case RewardType.costume:
		case RewardType.costume_other_gender:
			return RewardGroupType.costume;
		default:
			// Any other type maps to the group with the same name, and Enum.Parse throws
			// ArgumentException if no such group exists.
			return (RewardGroupType)(Enum.Parse(typeof(RewardGroupType), type.ToString()));
		}
	}
	/// <summary>
	/// This is a shallow copy: param, item and bonusCoeffInfos are the same objects as in the
	/// source. bonusCoeff, expireAt and dmExp are not copied, so bonusCoeff starts at 1 again.
	/// </summary>
	public CReward Clone() {
		return new CReward () {
			type = this.type,
			param = this.param,
			item = this.item,
			bonusCoeffInfos = this.bonusCoeffInfos
		};
	}
	public CReward GetCloneWithBonusApplied(int bonusCoeff) {
		CReward res = Clone();
		res.bonusCoeff = bonusCoeff;
		return res;
	}

	#region apply
	private void applyReward(RewardFromType fromType) { 
		// Each instance can be applied only once, and a second call throws, so the same reward
		// object is never credited twice.
		if (applyed) {
			throw new Exception("!!!!!!! reward apply two times !!!!!! from = " + fromType + ", type = " + this.type + ", di = " + GetCostumeId());
		}
		applyed = true;
		
		// UI 연출 관련 예약.
		UI.instance.effectCanvas.ReserveAnimation(this.type);
		
		switch(this.type) {
		case RewardType.money:
			// GetAmount is recomputed for the credit and again for the log, and both calls use the
			// same coefficients.
			GameData.Account.money += GetAmount();
			PhoneInterface.logProvider.LogMoneyGet(GetAmount(), GetUseType.Reward, fromType);
			break;

		case RewardType.exp:
			GameData.Account.exp = GameData.Account.exp + GetAmount();
			PhoneInterface.logProvider.LogExpGet(GetAmount(), GetUseType.Reward, fromType);
			break;

		case RewardType.gem:
			GameData.Account.gem += GetAmount();
			PhoneInterface.logProvider.LogGemGet(GetAmount(), GetUseType.Reward, fromType);
			break;

		case RewardType.ptMoney:
			GameData.Account.ptMoney += GetAmount();
			PhoneInterface.logProvider.LogPtMoneyGet(GetAmount(), GetUseType.Reward, fromType);
			break;
		case RewardType.ctMoney:
			GameData.Account.ctMoney = GameData.Account.ctMoney + GetAmount();
			PhoneInterface.logProvider.LogCtMoneyGet(GetAmount(), GetUseType.Reward, fromType);
			break;
		case RewardType.adMoney:
			GameData.Account.adMoney += GetAmount();
			PhoneInterface.logProvider.LogAdMoneyGet(GetAmount(), GetUseType.Reward, fromType);
			break;

		case RewardType.gachaTicket:
			GameData.Account.gachaTicket += GetAmount();
			PhoneInterface.logProvider.LogGachaTicketGet(GetAmount(), GetUseType.Reward, fromType);
			break;
		case RewardType.sBoxVoucher:
			GameData.Account.sBoxVoucher += GetAmount();
			PhoneInterface.logProvider.LogSboxVoucherGet(GetAmount(), GetUseType.Reward, fromType);
			break;

		case RewardType.adTicket:
			GameData.Account.adTicket += GetAmount();
			break;

		case RewardType.energy:
			GameData.Account.energy.UpdateValueLastUpdateTime();
			GameData.Account.energy.value += GetAmount();
			PhoneInterface.logProvider.LogEnergyGet(GetAmount(), EnergyGetType.Reward, fromType);
			break;

		case RewardType.ptTicket:
			GameData.Account.ptTicket += GetAmount();
			PhoneInterface.logProvider.LogSboxVoucherGet(GetAmount(), GetUseType.Reward, fromType);
			break;

		case RewardType.dmExp:
			if (this.dmExp != null) {
				// The daily-gift level is replaced rather than added to, and only when dmExp
				// carries a value.
				GameData.Account.dmExp = (DailyGiftExp)this.dmExp;
			}
			PhoneInterface.logProvider.LogDmExpGet(GetAmount(), GetUseType.Reward, fromType);
			break;

		case RewardType.costume:
			if (IsSameGenderCostume()) {
				// The second argument is false only for rewards coming from the shop.
				GameData.Items.Add(this.item, fromType != RewardFromType.Shop);
				PhoneInterface.logProvider.LogCostumeGet(GetCostumeId(), GetAmount(), GetUseType.Reward, fromType);
			}
			break;

		case RewardType.design:
			if (IsSameGenderCostume()) {
				GameData.Items.Add(this.item, true);
				PhoneInterface.logProvider.LogDesignGet(GetCostumeId(), GetUseType.Reward, fromType);
			}
			break;

		case RewardType.material:
			GameData.Materials.Add(GetMaterialId(), GetAmount());
			PhoneInterface.logProvider.LogMaterialGet(GetMaterialId(), GetAmount(), GetUseType.Reward, fromType);
			break;

		case RewardType.dye:
			GameData.Character.AddDye(GetDyeId());
			PhoneInterface.logProvider.LogDyeGet(GetDyeId(), GetUseType.Reward, fromType);
			break;

		// Event tokens, and any type without a case here, get only the animation reservation and
		// the applied flag.
		case RewardType.eventToken:
			break;
			
		case RewardType.userFrame:
			// The frame's owner is the current account, which the CUserFrame constructor sets.
			CUserFrame frame = new CUserFrame(GetFrameId());
			GameData.UserFrames.Add(frame);
			break;
		}
	}
	public string GetRewardName() {
		StringBuilder rewardName = new StringBuilder();
		// Roulette names combine the localized roulette id and the localized type. Costume names
		// come from the costume table. Other types put the amount in front when it is positive,
		// such as "50 " before the localized type name.
		switch (type) {
			case RewardType.roulette:
				rewardName.Append(ST.Get(param[0] as string))
					.Append(" ")
					.Append(ST.Get(type.ToString()));
				break;
			case RewardType.costume:
				rewardName.Append(ST.GetCostumeName(GetCostumeId()));
				break;
			case RewardType.design:
				rewardName.Append(ST.GetCostumeName(GetCostumeId())).Append(ST.Get("design"));
				break;
			default:
				int amt = GetAmount();
				if (amt > 0) {
					rewardName.Append(amt.ToString()).Append(" ");
				}
				rewardName.Append(ST.Get(type.ToString()));
				break;
		}

		return rewardName.ToString();
	}

	public static void ApplyReward(CReward reward, RewardFromType fromType) { 
		ApplyRewards (new List<CReward>(){reward}, fromType);
	}
	#endregion
	/// <summary>
	/// Rewards matching the character's gender are applied directly. For other-gender items, a
	/// player with fewer than two characters gets a queued notice that opens the admin chat.
	/// Otherwise only costumes are recorded for the other gender, and designs add nothing. All
	/// queued notices are shown once, after the loop.
	/// </summary>
	public static void ApplyRewards(List<CReward> list, RewardFromType fromType) { 
		if (list.IsNullOrEmpty()) {
			return;
		}
		bool anymoreMessengerNoti = false;
		foreach(CReward v in list) {
			if (v.IsSameGenderCostume()) {
				v.applyReward(fromType);
			} else {
				if (GameData.MyCharacters.Count < 2) {
					anymoreMessengerNoti = true;
					// The suffix names the opposite gender: a character with gender w gets the
					// Male strings, and any other gets the Female strings.
					string genderAppend = GameData.Character.gender == Gender.w ? "Male" : "Female";
					string title = string.Format(ST.Get("notiCounterGenderItemGet" + genderAppend + "Title"), ST.GetCostumeName(v.GetCostumeId()));
					string message = string.Format(ST.Get("notiCounterGenderItemGet" + genderAppend), ST.GetCostumeName(v.GetCostumeId()));
					NotiQueue.Instance.AddNoti(NotiType.OtherGenderCostume, @title, message, new List<string>{v.GetCostumeId()}, delegate (List<string> param) {
						UI.Appear<MessengerPanel>(delegate(MessengerPanel p) {
							p.InitChatRoom(Def.messengerDefinition.messengerAdminId, null, null);
						});
					});
				} else if (v.type == RewardType.costume) {
					GameData.Items.AddNewCostumeIdForOtherGender(v.GetCostumeId());
				}
			}
		}
		
		if (anymoreMessengerNoti) {
			NotiQueue.Instance.ShowNotis();
		}
	}
	public static CReward createCostumeReward(string itemId) {
		// The reward holds only the id, so GetPureAmount counts it as one.
		CReward r = new CReward (RewardType.costume);
		List<object> param = new List<object>(){itemId};
		r.param = param;
		return r;
	}
	public static CReward createReward(RewardType type, int amt) {
		return new CReward (type, amt);
	}
	
	public static CReward createMaterialReward(string materialId, int amt) {
		CReward r = new CReward (RewardType.material);
		List<object> param = new List<object>(){materialId, amt};
		r.param = param;
		return r;
	}
}
