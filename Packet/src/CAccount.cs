/*
 * Holds the client-side account state: identity, currencies, experience, energy, and the records
 * behind daily, VIP, membership, package, contest and invite rewards. Most currency and experience
 * properties use -1 to mean "not yet loaded", so their first assignment after login stores the
 * value silently. Later changes raise change events that carry either the delta or the old and new
 * values. ApplyAssetDeltaInfo and SyncAssets write through these properties, so UI listeners see
 * their changes. Daily checks compare stored timestamps with Util.SyncUtcNow and a configured
 * daily reset hour, and level lookups read the shared Def tables and GameData.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CAccount
{
	public string id;
	public string name;
    public HashSet<string> completedTutorialList;
    public string fId;
	public int fBoxCurIdx;

	// 상점 구매 횟수 정보 - dictionary(key:shopItemId, value: DailyInitValue)
	public Dictionary<string, DailyInitValue> repurchaseInfos;

	// 포인트 던전 상시 보상
	public DailyGiftExp dmExp;

    // 상시 랜덤 룰렛
    public DailyInitValue luckyBoxFreeRefreshUseInfo;
    public LuckyBoxRepurchaseInfo luckyBoxRepurchaseInfo;

    /// <summary>
    /// Maps a VIP level to whether its achievement reward was taken; a missing key counts as not
    /// taken.
    /// </summary>
    public Dictionary<int, bool> vipAchieveRewardMap = new Dictionary<int, bool>();

    //VIP일일보상
    public DateTime? lastVipDailyRewardDtm;

    // 월 멤버십
    public MonthlyVipInfo? mVipInfo;

    // 레벨업 패키지
    public LevelupPkgInfo? mLevelupPkgInfo;

	//growthcraft
	public PictorialInfo? pictorialInfo;

	// contest history
	public CContestInfo contestInfo;

	// 오디션
	public CAuditionInfo auditionInfo;

	public CRouletteInventory rouletteInfo = new CRouletteInventory();

    // 의견조사
    public DateTime selectedEnqueteDT;
    public int selectedEnqueteIdx = 0;

	// 누적 구매 유료재화(누적량에 따라 결제 후 메일링)
	public CAccmGemUsageInfo accmGemUsageInfo;

	// 핫딜 구매 정보
	public List<string> purchasedHotdeal = null;

    // 카카오 초대 보상 정보
    public KakaoInviteInfo? kakaoInviteRewardInfo;
    public DailyInitValue? kakaoShareCntInfo;

    // 프레임
    public string frameId;

    /// <summary>
    /// Each event starts with an empty handler, so raising it needs no null check even with no
    /// subscribers.
    /// </summary>
    public event System.Action<int> OnChangeExp = (a => { });
    public event System.Action<int> OnChangeVipExp = (a => { });
	public event System.Action<int> OnChangeEnergy = (a => { });
    public event System.Action<int> OnChangeMoney = (a => { });
    public event System.Action<int> OnChangeGem = (a => { });
    public event System.Action OnChangePtMoney = () =>{};
    public event System.Action OnChangeCtMoney = () =>{};
    public event System.Action OnChangeGachaTicket = () => { };
    public event System.Action OnChangeSBoxVoucher = () => { };// 드림스타 뽑기
    public event System.Action<Dictionary<string, int>> OnChangeRoulettes = (a => { });
    /// <summary>
    /// The pictorial ticket, ad money and ad ticket events pass the previous and new amounts
    /// instead of a delta.
    /// </summary>
    public event System.Action<int, int> OnChangePictorialTicket = ((a, b) => { });
	public event System.Action<int, int> OnChangeAdMoney = ((a, b) => { });
	public event System.Action<int, int> OnChangeAdTicket = ((a, b) => { });

    /// <summary>
    /// -1 marks a value not yet received; the setters below use it to skip the event on the first
    /// assignment.
    /// </summary>
    private int _exp = -1;
    private int _vipExp = -1;
	private int _money = -1;
	private int _gem = -1;
	private int _ptMoney = -1;
	private int _ctMoney = -1;
    private int _gachaTicket = -1;
	private int _sBoxVoucher = -1;// 드림스타 뽑기
	private int _ptTicket = -1;
	private int _adMoney = -1;
	private int _adTicket = -1;

	/// <summary>
	/// Energy regenerates over time; its maximum and refill interval come from the getters set in
	/// BindGetter.
	/// </summary>
	private TimeBaseIncreaser _energy = new TimeBaseIncreaser();

	public int exp
	{
		get { return _exp; }
		set
		{
			if (_exp == -1)
			{	// 로그인 직후의 초기화 된 데이터가 들어온 경우. event를 발생시키지 않는다.
				_exp = value;
				return;
			}
			if (value != _exp)
			{
				// The level is read before the update so ShowLevUpDialogIfNeeded can compare it
				// with the level from the new exp.
				int prevLev = GetLev();
				int delta = value - _exp;
				_exp = value;
				OnChangeExp(delta);
                // The returned level-up info is discarded here; only AddExpWithNoEvent hands it
                // back to the caller.
                ShowLevUpDialogIfNeeded(prevLev);
			}
		}
	}

	public int vipExp
	{
		get { return _vipExp; }
		set
		{
			if (_vipExp == -1)
			{	// 로그인 직후의 초기화 된 데이터가 들어온 경우. event를 발생시키지 않는다.
				_vipExp = value;
				return;
			}
			if (value != _vipExp)
			{
				// Both levels are computed from the exp values directly, because GetVipLevel takes
				// the exp as an argument.
				int prevVipLev = GetVipLevel(_vipExp);
				int delta = value - _vipExp;
				_vipExp = value;
				OnChangeVipExp(delta);					// 반드시 있어야 상점에서 vip 배지가 소멸됨.

				// 레벨업 처리
				int curVipLev = GetVipLevel(value);
				// Logging happens only when the level rises; a drop in vip exp still raises the
				// event but logs nothing.
				if (curVipLev > prevVipLev)
				{
					PhoneInterface.logProvider.LogVipLevelUp(curVipLev);
					PhoneInterface.logProvider.SetVipLevel(curVipLev);
				}
			}
		}
	}

	/// <summary>
	/// Compares prevLev with the level from the current exp. On a rise it grants the configured
	/// energy reward, refreshes the status bar if it is shown, logs the level, and returns info
	/// with needShow true and both levels. Otherwise it returns a default info with needShow false.
	/// It opens no dialog itself.
	/// </summary>
	private ShowLevelupDlgInfo ShowLevUpDialogIfNeeded(int prevLev)
	{
		var ret = new ShowLevelupDlgInfo();

		// 레벨업 처리
		var curLev = GetLev();
		if (prevLev < curLev)
		{
			// 레벨업 보상 에너지
			var energy = Def.generalDefinition.energy.energyLevelUpReward;

			if (energy > 0)
			{
				// 하트 추가
				GameData.Account.energy.UpdateValueLastUpdateTime();
				// Energy is added to GameData.Account rather than to this instance. Its time-based
				// value is first brought up to date, so regenerated energy is counted before the
				// reward is added.
				GameData.Account.energy.value += energy;

				if (UI.instance.statusBar.isActiveAndEnabled)
				{
					UI.instance.statusBar.Refresh();
				}

				// log
				PhoneInterface.logProvider.LogEnergyGet(energy, EnergyGetType.Levelup);
			}
			PhoneInterface.logProvider.LogLevelUp(curLev);
			PhoneInterface.logProvider.SetLevel(curLev);

			// show level up
			ret.needShow = true;
            ret.prevLev = prevLev;
            ret.curLev = curLev;
		}

		return ret;
	}

    /// <summary>
    /// Adds exp straight to the backing field so OnChangeExp is not raised, logs the gain, and
    /// returns the level-up info for the caller to display. Amounts below 1 are ignored and give a
    /// default info with needShow false.
    /// </summary>
    public ShowLevelupDlgInfo AddExpWithNoEvent(int addExp, GetUseType getType)
    {
        if (addExp < 1) return new ShowLevelupDlgInfo();

        var prevLev = GetLev();
        _exp += addExp;
        PhoneInterface.logProvider.LogExpGet(addExp, getType);

        return ShowLevUpDialogIfNeeded(prevLev);
    }

	public int money
	{
		get { return _money; }
		set
		{
			if (_money == -1)
			{	// 로그인 직후의 초기화 된 데이터가 들어온 경우. event를 발생시키지 않는다.
				_money = value;
				return;
			}
			if (value != _money)
			{
				int delta = value - _money;
				_money = value;
				OnChangeMoney(delta);		// 반드시 있어야 상점에서 돈 배지가 소멸됨.
			}
		}
	}

	public int gem
	{
		get { return _gem; }
		set
		{
			if (_gem == -1)
			{	// 로그인 직후의 초기화 된 데이터가 들어온 경우. event를 발생시키지 않는다.
				_gem = value;
				return;
			}
			if (value != _gem)
			{
				int delta = value - _gem;
				_gem = value;
				OnChangeGem(delta);			// 반드시 있어야 상점에서 보석 배지가 소멸됨.
			}
		}
	}


	/// <summary>
	/// Finds the first vipReward entry whose threshold exceeds the exp; that entry's index is the
	/// level, and exp at or above every threshold gives vipRewards.Count. For example, with
	/// thresholds 0, 100 and 500, exp 50 stops at index 1 and gives level 1, and exp 600 gives 3.
	/// </summary>
	internal int GetVipLevel(int vipExp)
	{
		var vipRewards = Def.membershipDefinition.vipReward;
		// Zero or negative exp, including the -1 not-loaded marker, gives level 1 without reading
		// the table.
		if (vipExp < 1) return 1;

		for (int i = 0; i < vipRewards.Count; ++i)
		{
			if (vipExp < vipRewards[i].vipExp)
				return i;
		}

		return vipRewards.Count;
	}

	public int ptMoney
	{
		get { return _ptMoney; }
		set
		{
			if (_ptMoney == -1)
			{
				_ptMoney = value;
				return;
			}
			if (value != _ptMoney)
			{
				_ptMoney = value;
				OnChangePtMoney();
			}
		}
	}

	public int ctMoney
	{
		get { return _ctMoney; }
		set
		{
			if (_ctMoney == -1)
			{
				_ctMoney = value;
				return;
			}
			if (value != _ctMoney)
			{
				_ctMoney = value;
				OnChangeCtMoney();
			}
		}
	}

    public int gachaTicket
    {
        get { return _gachaTicket; }
        set
        {
            if (_gachaTicket == -1)
            {    // 로그인 직후의 초기화 된 데이터가 들어온 경우. event를 발생시키지 않는다.
                _gachaTicket = value;
                return;
            }
            if (value != _gachaTicket)
            {
                _gachaTicket = value;
                OnChangeGachaTicket();
            }
        }
    }

	public int sBoxVoucher
	{
		get { return _sBoxVoucher; }
		set
		{
			if (_sBoxVoucher == -1)
			{    // 로그인 직후의 초기화 된 데이터가 들어온 경우. event를 발생시키지 않는다.
				_sBoxVoucher = value;
				return;
			}
			if (value != _sBoxVoucher)
			{
				_sBoxVoucher = value;
				OnChangeSBoxVoucher();
			}
		}
	}

    // 일일 성장일기 티켓
    public int ptTicket
    {
        get { return _ptTicket; }
        set
        {
            // Unlike the currencies above, this setter has no -1 check, so the first assignment
            // also raises the event, with -1 as the previous value.
            if (value != _ptTicket)
            {
                int prev = _ptTicket;
                _ptTicket = value;
                OnChangePictorialTicket(prev, _ptTicket);
            }
        }
    }

	// 리워드 광고를 통해 획득한 젬
	public int adMoney
	{
		get { return _adMoney; }
		set
		{
			// As with ptTicket, the first assignment raises the event with -1 as the previous
			// value.
			if (value != _adMoney)
			{
				int prev = _adMoney;
				_adMoney = value;
				OnChangeAdMoney(prev, _adMoney);
			}
		}
	}

	// 리워드 광고를 통해 획득한 리워드 티켓(일일 무료 성장일기 티켓)
	public int adTicket
	{
		get { return _adTicket; }
		set
		{
			if (value != _adTicket)
			{
				int prev = _adTicket;
				_adTicket = value;
				OnChangeAdTicket(prev, _adTicket);
			}
		}
	}

    public TimeBaseIncreaser energy
	{
		get { return _energy; }
		set
		{
			// While the current increaser still holds -1, the whole object is replaced without an
			// event.
			if (_energy.value == -1)
			{
				this._energy = value;
				return;
			}
			// Replacement is by reference; assigning null or the same instance does nothing.
			if(value != null && this._energy != value)
			{
				// 에너지 변화 시 변화량을 이벤트로 넘김
				var diff = value.value - _energy.UpdateValueLastUpdateTime().value;

				_energy = value;
				// The event is not raised now. A handler on the new increaser raises
				// OnChangeEnergy with this fixed diff whenever that increaser reports a change.
				value.OnChange += () =>
				{
					OnChangeEnergy(diff);
				};
			}
		}
	}

	public int GetLev()
	{
		// The level is derived from exp through the exp table on every call; nothing is cached.
		return Def.expDefinition.GetLevByExp(exp);
	}

	/// <summary>
	/// For each currency in deltaInfo, sets the matching property to the absolute amount from
	/// amtInfo, clamped at 0. The delta is logged as a gain when it is 0 or more and as a use
	/// otherwise. Going through the setters raises the change events. Reward types that are not
	/// listed are skipped, and adTicket is updated without a log.
	/// </summary>
	public void ApplyAssetDeltaInfo(AssetDeltaInfo info, GetUseType logType)
	{
		foreach (var pair in info.deltaInfo)
		{
			switch (pair.Key)
			{
				case RewardType.money:
					// The stored amount comes from amtInfo, not from adding the delta; for
					// example, a delta of -30 with amtInfo 70 sets money to 70 and logs a use of
					// -30.
					money = Math.Max(0, info.amtInfo[pair.Key]);
					if (pair.Value >= 0)
						PhoneInterface.logProvider.LogMoneyGet(pair.Value, logType);
					else
						PhoneInterface.logProvider.LogMoneyUse(pair.Value, logType);
					break;
				case RewardType.gem:
					gem = Math.Max(0, info.amtInfo[pair.Key]);
					if (pair.Value >= 0)
						PhoneInterface.logProvider.LogGemGet(pair.Value, logType);
					else
						PhoneInterface.logProvider.LogGemUse(pair.Value, logType);
					break;
				case RewardType.ptMoney:
					ptMoney = Math.Max(0, info.amtInfo[pair.Key]);
					if (pair.Value >= 0)
						PhoneInterface.logProvider.LogPtMoneyGet(pair.Value, logType);
					else
						PhoneInterface.logProvider.LogPtMoneyUse(pair.Value, logType);
					break;
				case RewardType.ctMoney:
					ctMoney = Math.Max(0, info.amtInfo[pair.Key]);
					if (pair.Value >= 0)
						PhoneInterface.logProvider.LogCtMoneyGet(pair.Value, logType);
					else
						PhoneInterface.logProvider.LogCtMoneyUse(pair.Value, logType);
					break;
				case RewardType.adMoney:
					adMoney = Math.Max(0, info.amtInfo[pair.Key]);
					if (pair.Value >= 0)
						PhoneInterface.logProvider.LogAdMoneyGet(pair.Value, logType);
					else
						PhoneInterface.logProvider.LogAdMoneyUse(pair.Value, logType);
					break;
				case RewardType.adTicket:
					adTicket = Math.Max(0, info.amtInfo[pair.Key]);
					break;
                case RewardType.gachaTicket:
                    gachaTicket = Math.Max(0, info.amtInfo[pair.Key]);
                    if (pair.Value >= 0)
                        PhoneInterface.logProvider.LogGachaTicketGet(pair.Value, logType);
                    else
                        PhoneInterface.logProvider.LogGachaTicketUse(pair.Value, logType);
                    break;
                case RewardType.sBoxVoucher:
                    sBoxVoucher = Math.Max(0, info.amtInfo[pair.Key]);
                    if (pair.Value >= 0)
                        PhoneInterface.logProvider.LogSboxVoucherGet(pair.Value, logType);
                    else
                        PhoneInterface.logProvider.LogSboxVoucherUse(pair.Value, logType);
                    break;
            }
		}
	}

    /// <summary>
    /// A null set means no tutorial has been completed.
    /// </summary>
    public bool CheckTutorialDone(string tId)
    {
        
        return (completedTutorialList != null && completedTutorialList.Contains(tId));
    }

    public void AddCompletedTutorial(string tId)
    {
        // The set is created on the first completion.
        if (completedTutorialList == null) completedTutorialList = new HashSet<string>();
        completedTutorialList.Add(tId);
    }

    /// <summary>
    /// Repeat counts live in PlayerPrefs on the device, not in the account data, under one key per
    /// tutorial id.
    /// </summary>
    private string GetKeyForRepeatNTutorial(string tId)
    {
        return string.Format("RepeatNTutorial:{0}", tId);
    }

    public int GetRepeatNTutorialCompletedCount(string tId)
    {
        // PlayerPrefs.GetInt returns 0 for a missing key, so an unseen tutorial reads as zero
        // completions.
        return PlayerPrefs.GetInt(GetKeyForRepeatNTutorial(tId));
    }

    public void AddRepeatNTutorialCompleted(string tId)
    {
        // Reads and then writes, so the stored count rises by one per call.
        PlayerPrefs.SetInt(GetKeyForRepeatNTutorial(tId), GetRepeatNTutorialCompletedCount(tId) + 1);
    }

    /// <summary>
    ///  구매 횟수 정보를 얻는다.
    /// </summary>
    public int GetShopItemRepurchaseCnt(string shopItemId)
    {
        // A null or empty map, or an unknown item id, counts as zero purchases.
        if (repurchaseInfos.IsNullOrEmpty() || !repurchaseInfos.ContainsKey(shopItemId))
        {
            return 0;
        }
        return repurchaseInfos[shopItemId].GetCurrentValue();
    }

    public int GetLuckyBoxRefreshPurchaseCnt()
    {
        return GetShopItemRepurchaseCnt("luckyBoxRefresh");
    }

    // 오늘/주간 무료 룰렛 갱신 가능 횟수를 구한다.
    public int GetLuckyBoxFreeRefreshCnt()
    {
        // VIP levels start at 1, so level N reads vipReward[N - 1].
        var membership = Def.membershipDefinition.vipReward[GameData.VipLevel - 1];
        var maxEnableCnt = membership.luckyBoxFreeRefresh;
        var useCnt = luckyBoxFreeRefreshUseInfo.GetCurrentValue();
        // Clamped at 0; for example, a limit of 3 with 5 uses gives 0, and with 1 use gives 2.
        return Mathf.Max(0, maxEnableCnt - useCnt);
    }

    /// <summary>
    /// 최대치와, 재생성 시간을 설정한다.
    /// </summary>
    public void BindGetter()
	{
		// The getters are set on whichever increaser energy holds at call time, and the maximum
		// follows the current VIP level each time it is read.
		energy.maxValueGetter = delegate
		{
			return Def.membershipDefinition.vipReward[GameData.VipLevel - 1].maxEnergy;
		};
		energy.replenishGetter = delegate
		{
			return Def.generalDefinition.energy.energyRechargeSec;
		};
	}

	/// <summary>
	/// Only the listed currencies are handled; any other value throws.
	/// </summary>
	public int GetAmtByCurrency(Currency currency)
	{
	 	switch (currency)
		{
			case Currency.gem:
				return gem;
			case Currency.money:
				return money;
            case Currency.gachaTicket:
                return gachaTicket;			
			case Currency.ctMoney:
				return ctMoney;
			case Currency.ptMoney:
				return ptMoney;
			case Currency.adMoney:
				return adMoney;
			case Currency.adTicket:
				return adTicket;
			case Currency.sBoxVoucher:// 드림스타 뽑기
				return sBoxVoucher;
			default :
				throw new System.Exception("undefined currency! " + currency.ToString());
		}
	}

	#region pictorial
	/// <summary>
	/// Returns true when no appraisal is recorded or the last one falls before the most recent
	/// daily reset at dailyInitHour.
	/// </summary>
	public bool IsNotPictorialAppraiseToday()
    {
		// 한번도 평가받은 적 없는 경우
        if (!pictorialInfo.HasValue ||
			pictorialInfo.Value.lastAppraise.IsNull())
        {
			return true;
        }
        
		var last = pictorialInfo.Value.lastAppraise.Value;
		var diff = Util.GetDayDiffBasedOnZeroKST(last, Util.SyncUtcNow, Def.generalDefinition.dailyInitHour);
		return diff > 0;
	}
	#endregion

	#region contest
	/// <summary>
	/// Keeps the stored contest info while an earlier reward is still unclaimed, or while less than
	/// an hour has passed since the hour of application. Otherwise it returns a fresh info stamped
	/// with the current time. The fresh info is not saved to contestInfo.
	/// </summary>
	public CContestInfo GetCurrentCotestInfo()
    {
        // 보상창이 나타나지 않은 경우, 영예의 전당 이벤트가 진행된 후 시간이 지나 갱신된 경우
		// 진행 중인지 확인
        if (contestInfo.IsPreviousNotReceivedRewardExists())
        {
            return contestInfo;
        }

        // 참가 후 apply 후 경과한 시간에 따른 컨텐츠 진행 여부 확인 처리
        // 정각에 시작 하므로 시간을 제외한 분, 초는 제거한다.
        var appliedDt = contestInfo.appliedDtm.TrimDate(ExtensionMethods.DateTimePrecision.Hour);
        
		// 1시간이 경과하지 않은 경우
		var diff = Util.SyncUtcNow - appliedDt;
        if (diff.TotalMinutes < 60)
        {
            return contestInfo;
        }

		// 1시간 이상 경과한 경우(진행중인 컨텐츠는 없으니 새로 생성해서 넘겨준다.)
	    return new CContestInfo()
	    {
		    appliedDtm = Util.SyncUtcNow,
		    isReceived = new List<bool>() { false, false, false },
		    maxRank = -1,
		    getBonusReward = false,
	    };
    }
	#endregion

    #region dmExp

    /// <summary>
    /// Once its expiry has passed, replaces dmExp with an empty record that expires at the next
    /// mission reset hour. The new record is stored back before it is returned.
    /// </summary>
    public DailyGiftExp GetCurrentDailyGiftExp()
    {
        if (dmExp.expire < Util.SyncUtcNow)
        {
            // 만료 되었으면 다시 만든다.
            var expire = Util.GetNextDtmFromFixedHour(Def.missionDefinition.dailyInitHour);
            dmExp = new DailyGiftExp
            {
                expire = expire,
                getRewardCnt = 0,
                value = 0,
                prevValue = 0,
                rewards = null
            };
        }
        return dmExp;
    }

    #endregion
    
    #region vip
    public bool IsVipAchieveRewardAlreadyGet(int vipLevel)
    {

        // A missing level and a false entry both count as not yet taken.
        return (vipAchieveRewardMap.ContainsKey(vipLevel) && vipAchieveRewardMap[vipLevel]);
    }

    public bool IsVipDailyRewardGettable()
    {
       
        if (lastVipDailyRewardDtm.IsNull()) return true;  // 첫 로그인
        
        // 오늘 이미 받았는지 확인
        int elapsedDay = Util.GetDayDiffBasedOnZeroKST(lastVipDailyRewardDtm.Value, 
            Util.SyncUtcNow, 
            Def.generalDefinition.dailyInitHour);
        // A day difference above 0 means a daily reset has passed since the last claim.
        return elapsedDay > 0;
    }

    public DateTime GetVipDailyRewardInitDtmUtc()
    {
        return Util.GetNextDtmFromFixedHour(Def.generalDefinition.dailyInitHour);
    }

    #endregion

    #region Monthly Vip

    /// <summary>
    /// Membership lasts until the start of the day 30 days after the start in server local time;
    /// for example, a start at 15:00 on day 1 ends at 00:00 on day 31.
    /// </summary>
    public bool IsMonthlyVipJoined()
    {
        if (mVipInfo == null)
        {
            return false;
        }

        var mVip = mVipInfo.Value;
        var mVipStartDtm = Util.GetServerLocalDateTime(mVip.startDtm);
        var mVipEndDtm = mVipStartDtm.AddDays(30).TrimDate(ExtensionMethods.DateTimePrecision.Day);

        // SyncNow rather than SyncUtcNow is compared with the end, which was computed in server
        // local time.
        return Util.SyncNow < mVipEndDtm;
    }

    /// <summary>
    /// Expects mVipInfo to have a value. status holds one flag per day, true once that day's reward
    /// is taken, and the index is the number of daily resets since startDtm.
    /// </summary>
    public bool IsMonthlyVipReceivable()
    {
        var mVip = mVipInfo.Value;

        int startratio = Util.GetDayDiffBasedOnZeroKST(mVip.startDtm,
            Util.SyncUtcNow,
            Def.generalDefinition.dailyInitHour);

        return !mVip.status[startratio];
    }

    #endregion

    #region Levelup Pkg

    public bool IsLevelupPkgJoined()
    {
        return mLevelupPkgInfo != null;
    }

    /// <summary>
    /// When not joined, the reward reads as not taken.
    /// </summary>
    public bool IsLevelupPkgRewardAlreadyGet(int slotIdx)
    {
        if (!IsLevelupPkgJoined())
        {
            return false;
        }

        var levelupPkg = mLevelupPkgInfo.Value;

        return levelupPkg.status[slotIdx];
    }

    /// <summary>
    /// A slot is receivable when it is unclaimed and the account level reaches the level set for
    /// that slot in levelupPkg.
    /// </summary>
    public bool IsLevelupPkgReceivable(int slotIdx)
    {
        if (!IsLevelupPkgJoined())
        {
            return false;
        }

        var levelupPkg = mLevelupPkgInfo.Value;

        return (!levelupPkg.status[slotIdx] && GetLev() >= Def.stockDefinition_c.levelupPkg[slotIdx].level);
    }

    #endregion

    /// <summary>
    /// Counts day boundaries from now to the membership end with a reset hour of 0, clamped at 0
    /// after expiry. Requires mVipInfo to have a value.
    /// </summary>
    public int GetMonthlyVipRemainingDay()
    {
        var monthlyVipStartDtm = Util.GetServerLocalDateTime(mVipInfo.Value.startDtm);
        var monthlyVipEndDtm = monthlyVipStartDtm.AddDays(30).TrimDate(ExtensionMethods.DateTimePrecision.Day);
        var elapsedDay = Util.GetDayDiffBasedOnZeroKST(Util.SyncUtcNow , monthlyVipEndDtm, 0);

        return Mathf.Max(0, elapsedDay);
    }

    public System.DateTime GetNextMonthlyVipRewardGettableTime()
    {
        return Util.GetNextDtmFromFixedHour(Def.generalDefinition.dailyInitHour);
    }

    /// <summary>
    /// A null or empty list means no hot deal has been bought.
    /// </summary>
    public bool IsAlreadyPurchasedHotdeal(string eventId)
    {
        return !purchasedHotdeal.IsNullOrEmpty() && purchasedHotdeal.Contains(eventId);
    }

    /// <summary>
    /// With no share record yet, sharing is still rewarded; otherwise today's count must stay below
    /// the current day limit.
    /// </summary>
    public bool IsKakaoShareRewardGettable()
    {
        if (kakaoShareCntInfo == null)
            return true;

        return kakaoShareCntInfo.Value.GetCurrentValue() < Def.rewardDefinition.getCurrentRewardByKakaoShare().dayLimit;
    }

    /// <summary>
    /// The index selects both the reward entry and its required invite count, and a claimed entry
    /// is never gettable again.
    /// </summary>
    public bool CanGetRecvKakaoInviteReward(int index)
    {
		//수령 완료된 경우
        if (IsAlreadyRecvedKakaoInviteReward(index))
            return false;

        int inviteCnt = GameData.KakaoSendQuota.GetKakaoInviteCnt();
        int reqInviteCnt = Def.rewardDefinition.rewardByKakaoInvite[index].inviteCnt;

        return (inviteCnt >= reqInviteCnt);
    }

    public bool IsAlreadyRecvedKakaoInviteReward(int index)
    {
        if (kakaoInviteRewardInfo == null)
            return false;

        return kakaoInviteRewardInfo.Value.recvIdx.ContainsKey(index);
    }

    /// <summary>
    /// Copies each asset through its property setter, so changed values raise their events; energy
    /// takes the other account's increaser object itself.
    /// </summary>
    public void SyncAssets(CAccount account)
    {
        this.money = account.money;
        this.gem = account.gem;
        this.adTicket = account.adTicket;
        this.energy = account.energy;
        this.exp = account.exp;
        this.vipExp = account.vipExp;
        this.ctMoney = account.ctMoney;
        this.ptMoney = account.ptMoney;
        this.adMoney = account.adMoney;
        this.ptTicket = account.ptTicket;
        this.gachaTicket = account.gachaTicket;
        this.sBoxVoucher = account.sBoxVoucher;
    }

    /// <summary>
    /// Returns -1 unless id is present and starts with the expected prefix. Otherwise the uid is
    /// the text after the first colon, parsed as an int; for example, prefix:123 gives 123.
    /// </summary>
    public int GetUid()
    {
        if (this.id.IsNullOrEmpty() || !this.id.CustomStartsWith("seltaria"))
            return -1;

        var uidStr = this.id.Substring(this.id.IndexOf(":") + 1);
        return int.Parse(uidStr);
    }

    /// <summary>
    /// Holds the result of a level check; the default instance has needShow false and both levels
    /// at 0.
    /// </summary>
    public class ShowLevelupDlgInfo
    {
        public bool needShow = false;
        public int prevLev;
        public int curLev;
    }
}
