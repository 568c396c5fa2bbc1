/*
 * Turns game events into Firebase Analytics events. Each override maps its arguments onto
 * Parameter objects keyed by the string constants below, then hands a FirebaseAnalytics.LogEvent
 * call to LogSafely as a delegate. Parameter arrays are built before that delegate is created, so
 * the lambda only captures a finished array. Events that carry rewards flatten CReward data
 * through GetRewardParams, which numbers the keys per reward when a list holds two or more. Gem,
 * money, ct, pt and ad money gains and spends also report to
 * PhoneInterface.analyzerProvider.AssetLog after the Firebase call.
 */
using Firebase.Analytics;
using System;
using System.Collections.Generic;

/// <summary>
/// The class holds no instance fields, only const parameter keys, so no call here depends on an
/// earlier one.
/// </summary>
public class FirebaseLogProvider : LogProvider
{
    /// <summary>
    /// Parameter keys sent with events. Several are shared across events: DURATION appears on
    /// app_close, stage_clear and contest_end. AMOUNT, GRADE and REWARD_TYPE also serve as base
    /// names that GetRewardParams suffixes with a reward index.
    /// </summary>
    const string ACCOUNT_ID = "account_id";
    const string CHARACTER_ID = "character_id";
    const string GENDER = "gender";
    const string PRODUCT_ID = "product_id";
    const string LEVEL = "level";
    const string STAGE_PK = "stagePK";
    const string CHAPTERIDX = "chapter_idx";
    const string NPCIDX = "npc_idx";
    const string STAGENUM = "stage_num";
    const string ISAUTO = "is_auto";
    const string SCORE = "score";
    const string EXP_GET = "exp_get";
    const string REWARD_TYPE = "reward_type";
    const string AMOUNT = "amt";
    const string GRADE = "grade";
    const string ROULETTE_GRADE = "roulette_grade";
    const string SET_ID = "set_id";
    const string IDX = "idx";
    const string EVENT_ID = "event_id";
    const string ITEM_ID = "item_id";
    const string MATERIAL_ID = "material_id";
    const string DYE_ID = "dye_id";
    const string CNT = "cnt";
    const string AFTER_CNT = "after_cnt";
    const string PALETTE = "palette";
    const string USE_TYPE = "use_type";
    const string GET_TYPE = "get_type";
    const string DURATION = "duration";

    /// <summary>
    /// Keys for balances. LogLogin sends the ones it reads from CAccount.
    /// </summary>
    const string EXP = "exp";
    const string DMEXP = "dmexp";
    const string VIPEXP = "vipexp";
    const string MONEY = "money";
    const string GEM = "gem";
    const string CTMONEY = "ct_money";
    const string PTMONEY = "pt_money";
    const string SPMONEY = "sp_money";
    const string FMMONEY = "fm_money";
    const string FGMONEY = "fg_money";
    const string ADMONEY = "ad_money";
    const string GACHATICKET = "gacha_ticket";
    const string SBOXVOUCHER = "sbox_voucher";
    const string ADTICKET = "ad_ticket";

    /// <summary>
    /// Keys for the contest_end event built in LogContestEnd.
    /// </summary>
    const string TCKEY = "tckey";
    const string REALUSERCNT = "user_cnt";
    const string ISFINISHED = "is_finished";

    /// <summary>
    /// Short keys for the mission events. MISSION_TYPE carries the MissionTabType enum name.
    /// </summary>
    const string MISSION_ID = "mid";
    const string MISSION_TYPE = "mtype";
    const string STAGE = "stage";

    /// <summary>
    /// Keys for the recipient fields of roulette_send, filled from a CFriend.
    /// </summary>
    const string TO_ACCOUNT_ID = "toAid";
    const string TO_ACCOUNT_NAME = "toAname";
    const string TO_KAKAO_ID = "toKid";

    /// <summary>
    /// Key for the integer state sent by the single-mode chapter reward events.
    /// </summary>
    const string STATE = "state";

    public FirebaseLogProvider()
    {

    }

    public override void Log(Packet.SendDataBase data)
    {
    }

    public override void Log(Packet.ReceiveDataBase data)
    {
    }

    public override void Log(LogCode logType, params object[] args)
    {
    }

    /// <summary>
    /// Calls Firebase directly rather than through LogSafely, so any exception from the SDK reaches
    /// the caller.
    /// </summary>
    public override void SetUserId(string accountId)
    {
        FirebaseAnalytics.SetUserId(accountId);
    }

    /// <summary>
    /// Also unwrapped: name and value go to Firebase as given, with no length or character checks
    /// here.
    /// </summary>
    public override void SetUserProperty(string name, string value)
    {
        FirebaseAnalytics.SetUserProperty(name, value);
    }

    public override void LogPanelSelect(PanelContext ctx)
    {
        LogSafely(() => {
            // Records the runtime type of ctx, not the declared PanelContext, so a subclass
            // instance reports its own fully qualified type name. A null ctx throws at GetType
            // inside the delegate.
            FirebaseAnalytics.LogEvent("panel_select", "panel", ctx.GetType().ToString());
        });
    }

    //기본
    public override void LogAppOpen()
    {
        LogSafely(() => {
            // Uses the SDK's predefined app open event name and sends no parameters.
            FirebaseAnalytics.LogEvent (FirebaseAnalytics.EventAppOpen);
        });
    }

    public override void LogAppClose(int sessionSecs)
    {
        LogSafely(() =>  {
            // sessionSecs goes under the shared duration key as an integer.
            FirebaseAnalytics.LogEvent ("app_close", DURATION, sessionSecs);
        });
    }

    //계정 성장
    public override void LogSignUp(string accountId)
    {
        LogSafely(() =>  {
            // The sign-up method is the fixed literal kakao, sent under Firebase's standard
            // sign-up method parameter.
            FirebaseAnalytics.LogEvent (FirebaseAnalytics.EventSignUp,
                FirebaseAnalytics.ParameterSignUpMethod, "kakao");
        });
    }

    public override void LogLogin(CAccount account)
    {
        LogSafely(() =>  {
            // Sends a snapshot of ten account balances at login. The values are read from account
            // when the delegate executes, not when LogLogin is entered. DMEXP comes from
            // GetCurrentDailyGiftExp().value rather than from a plain field.
            FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventLogin,
                new Parameter(EXP, account.exp),
                new Parameter(DMEXP, account.GetCurrentDailyGiftExp().value),
                new Parameter(VIPEXP, account.vipExp),
                new Parameter(MONEY, account.money),
                new Parameter(GEM, account.gem),
                new Parameter(CTMONEY, account.ctMoney),
                new Parameter(PTMONEY, account.ptMoney),
                new Parameter(ADMONEY, account.adMoney),
                new Parameter(GACHATICKET, account.gachaTicket),
                new Parameter(SBOXVOUCHER, account.sBoxVoucher)
            );
        });
    }

    public override void LogLogout(string accountId)
    {
        LogSafely(() =>  {
            // logout, leave and leave_cancel share one shape: a single account_id parameter with
            // the id passed in.
            FirebaseAnalytics.LogEvent("logout", 
                ACCOUNT_ID, accountId);
        });
    }

    public override void LogLeave(string accountId)
    {
        LogSafely(() =>{
            FirebaseAnalytics.LogEvent("leave", 
                ACCOUNT_ID, accountId);
        });
    }

    public override void LogLeaveCancel(string accountId)
    {
        LogSafely(() => {
            FirebaseAnalytics.LogEvent("leave_cancel", 
                ACCOUNT_ID, accountId);
        });
    }

    public override void LogPurchase(string productId, Currency currency, float price, string tid = "dummy")
    {
        LogSafely(() =>  {
            // Uses Firebase's ecommerce purchase event with its standard currency, value and
            // transaction id keys. price is widened to double for the value key, and currency is
            // sent as its enum name. The product id goes under the custom product_id key.
            FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventEcommercePurchase,
                new Parameter(FirebaseAnalytics.ParameterCurrency, currency.ToString()),
                new Parameter(FirebaseAnalytics.ParameterValue, (double)price),
                new Parameter(FirebaseAnalytics.ParameterTransactionId, tid),
                new Parameter(PRODUCT_ID, productId));
        });
    }

    public override void LogCharacterSelect(string characterId, Gender gender)
    {
        LogSafely(() =>  {
            // gender is sent as its enum member name, so renaming a Gender member changes the
            // logged value.
            FirebaseAnalytics.LogEvent("character_select",
                new Parameter(CHARACTER_ID, characterId),
                new Parameter(GENDER, gender.ToString()));
        });
    }

    public override void LogLevelUp(int level)
    {
        LogSafely(() =>  {
            FirebaseAnalytics.LogEvent("level_up", LEVEL, level);
        });
    }

    //싱글모드 활동
    public override void LogStageEnter(int chapterIdx, int npcIdx, int stageNum)
    {
        LogSafely(() =>  {
            // The stage is sent both as its three coordinates and as the combined key from
            // CSingleModeDefinition.GetStagePK.
            FirebaseAnalytics.LogEvent("stage_enter",
                new Parameter(CHAPTERIDX, chapterIdx),
                new Parameter(NPCIDX, npcIdx),
                new Parameter(STAGENUM, stageNum),
                new Parameter(STAGE_PK, CSingleModeDefinition.GetStagePK(chapterIdx, npcIdx, stageNum)));
        });
    }

    public override void LogStageClear(int chapterIdx, int npcIdx, int stageNum, int score, List<CReward> rewards, bool isAuto, int timeInSecs)
    {
        LogSafely(() =>  {
            // isAuto is sent as a string, so it arrives as True or False, the capitalised form
            // bool.ToString produces. score and timeInSecs go under score and duration.
            FirebaseAnalytics.LogEvent("stage_clear",
                new Parameter(CHAPTERIDX, chapterIdx),
                new Parameter(NPCIDX, npcIdx),
                new Parameter(STAGENUM, stageNum),
                new Parameter(STAGE_PK, CSingleModeDefinition.GetStagePK(chapterIdx, npcIdx, stageNum)),
                new Parameter(ISAUTO, isAuto.ToString()),
                new Parameter(SCORE, score),
                new Parameter(DURATION, timeInSecs)
                );
        });
    }

    public override void LogStageFail(int chapterIdx, int npcIdx, int stageNum)
    {
        LogSafely(() =>  {
            // Sends the same four stage parameters as stage_enter, with no result data.
            FirebaseAnalytics.LogEvent("stage_fail",
                new Parameter(CHAPTERIDX, chapterIdx),
                new Parameter(NPCIDX, npcIdx),
                new Parameter(STAGENUM, stageNum),
                new Parameter(STAGE_PK, CSingleModeDefinition.GetStagePK(chapterIdx, npcIdx, stageNum)));
        });
    }

    public override void LogContestEnd(string tcKey, int realUserCnt, int durationSecs, bool isFinished)
    {
        // isFinished is stringified to True or False like is_auto. The array is complete before
        // LogSafely is called, so the delegate only passes it on.
        Parameter[] param = new Parameter[]
        {
            new Parameter(TCKEY, tcKey),
            new Parameter(REALUSERCNT, realUserCnt),
            new Parameter(DURATION, durationSecs),
            new Parameter(ISFINISHED, isFinished.ToString()),
        };

        LogSafely(() =>  {
            FirebaseAnalytics.LogEvent("contest_end", param);
        });
    }

    //파라미터 획득
    public override void LogExpGet(int getExp, GetUseType getType, RewardFromType? rewardType = null)
    {
        // The base array holds exp_get and get_type. The event name is also the EXP_GET constant,
        // so the event and its amount parameter share the name exp_get.
        Parameter[] param = new Parameter[]
        {
            new Parameter(EXP_GET, getExp),
            new Parameter(GET_TYPE, getType.ToString()),
        };
        // The nullable reward source is added only when it has a value. Add's return value
        // replaces param, so the closure below captures the extended array. With a value,
        // rewardType.ToString() gives the enum member name; without one, the event carries two
        // parameters.
        if (rewardType != null) param = param.Add(new Parameter(REWARD_TYPE, rewardType.ToString()));

        LogSafely(() =>  {
            FirebaseAnalytics.LogEvent(EXP_GET, param);
        });
    }

    public override void LogGemGet(int amt, GetUseType getType, RewardFromType? rewardType)
    {
        // Follows the same pattern as the exp event, with the amount under amt.
        Parameter[] param = new Parameter[]
        {
            new Parameter(AMOUNT, amt),
            new Parameter(GET_TYPE, getType.ToString())
        };
        if (rewardType != null) param = param.Add(new Parameter(REWARD_TYPE, rewardType.ToString()));

        LogSafely(() =>  {
            FirebaseAnalytics.LogEvent("gem_get", param);
        });
        // After the Firebase call is handed to LogSafely, the same gain is reported to the asset
        // analyzer as RewardType.gem. This call sits outside LogSafely, so its exceptions reach
        // the caller.
        PhoneInterface.analyzerProvider.AssetLog(RewardType.gem, getType, amt, rewardType);
    }

    public override void LogGemUse(int amt, GetUseType useType)
    {
        Parameter[] param = new Parameter[]
        {
            new Parameter(AMOUNT, amt),
            new Parameter(USE_TYPE, useType.ToString())
        };

        LogSafely(() =>  {
            // Uses Firebase's recommended spend_virtual_currency event name, keyed by amt and
            // use_type.
            FirebaseAnalytics.LogEvent("spend_virtual_currency", param);
        });
        // Spends carry no reward source, so null is passed for it.
        PhoneInterface.analyzerProvider.AssetLog(RewardType.gem, useType, amt, null);
    }

    public override void LogMoneyGet(int amt, GetUseType getType, RewardFromType? rewardType)
    {
        Parameter[] param = new Parameter[]
        {
            new Parameter(AMOUNT, amt),
            new Parameter(GET_TYPE, getType.ToString())
        };
        if (rewardType != null) param = param.Add(new Parameter(REWARD_TYPE, rewardType.ToString()));

        LogSafely(() =>  {
            FirebaseAnalytics.LogEvent("money_get", param);
        });
        // Money gains mirror gems: first the Firebase event, then AssetLog under RewardType.money.
        PhoneInterface.analyzerProvider.AssetLog(RewardType.money, getType, amt, rewardType);
    }

    public override void LogMoneyUse(int amt, GetUseType useType)
    {
        Parameter[] param = new Parameter[]
        {
            new Parameter(AMOUNT, amt),
            new Parameter(USE_TYPE, useType.ToString())
        };

        LogSafely(() =>  {
            FirebaseAnalytics.LogEvent("money_use", param);
        });
        PhoneInterface.analyzerProvider.AssetLog(RewardType.money, useType, amt, null);
    }

    public override void LogCtMoneyGet(int amt, GetUseType getType, RewardFromType? rewardType)
    {
        Parameter[] param = new Parameter[]
        {
            new Parameter(AMOUNT, amt),
            new Parameter(GET_TYPE, getType.ToString())
        };
        if (rewardType != null) param = param.Add(new Parameter(REWARD_TYPE, rewardType.ToString()));

        LogSafely(() =>  {
            FirebaseAnalytics.LogEvent("ctmoney_get", param);
        });
        // The ctMoney, ptMoney and adMoney methods follow the gem pair exactly. They differ only
        // in event name and in the RewardType passed to AssetLog.
        PhoneInterface.analyzerProvider.AssetLog(RewardType.ctMoney, getType, amt, rewardType);
    }

    public override void LogCtMoneyUse(int amt, GetUseType useType)
    {
        Parameter[] param = new Parameter[]
        {
            new Parameter(AMOUNT, amt),
            new Parameter(USE_TYPE, useType.ToString())
        };

        LogSafely(() =>  {
            FirebaseAnalytics.LogEvent("ctmoney_use", param);
        });
        PhoneInterface.analyzerProvider.AssetLog(RewardType.ctMoney, useType, amt, null);
    }

    public override void LogPtMoneyGet(int amt, GetUseType getType, RewardFromType? rewardType)
    {
        Parameter[] param = new Parameter[]
        {
            new Parameter(AMOUNT, amt),
            new Parameter(GET_TYPE, getType.ToString())
        };
        if (rewardType != null) param = param.Add(new Parameter(REWARD_TYPE, rewardType.ToString()));

        LogSafely(() =>  {
            FirebaseAnalytics.LogEvent("ptmoney_get", param);
        });
        PhoneInterface.analyzerProvider.AssetLog(RewardType.ptMoney, getType, amt, rewardType);
    }

    public override void LogPtMoneyUse(int amt, GetUseType useType)
    {
        Parameter[] param = new Parameter[]
        {
            new Parameter(AMOUNT, amt),
            new Parameter(USE_TYPE, useType.ToString())
        };

        LogSafely(() =>  {
            FirebaseAnalytics.LogEvent("ptmoney_use", param);
        });
        PhoneInterface.analyzerProvider.AssetLog(RewardType.ptMoney, useType, amt, null);
    }
    
    public override void LogAdMoneyGet(int amt, GetUseType getType, RewardFromType? rewardType)
    {
        Parameter[] param = new Parameter[]
        {
            new Parameter(AMOUNT, amt),
            new Parameter(GET_TYPE, getType.ToString())
        };
        if (rewardType != null) param = param.Add(new Parameter(REWARD_TYPE, rewardType.ToString()));

        LogSafely(() =>  {
            FirebaseAnalytics.LogEvent("admoney_get", param);
        });
        PhoneInterface.analyzerProvider.AssetLog(RewardType.adMoney, getType, amt, rewardType);
    }

    public override void LogAdMoneyUse(int amt, GetUseType useType)
    {
        Parameter[] param = new Parameter[]
        {
            new Parameter(AMOUNT, amt),
            new Parameter(USE_TYPE, useType.ToString())
        };
        LogSafely(() =>  {
            FirebaseAnalytics.LogEvent("admoney_use", param);
        });
        PhoneInterface.analyzerProvider.AssetLog(RewardType.adMoney, useType, amt, null);
    }

    public override void LogGachaTicketGet(int amt, GetUseType getType, RewardFromType? rewardType)
    {
        Parameter[] param = new Parameter[]
        {
            new Parameter(AMOUNT, amt),
            new Parameter(GET_TYPE, getType.ToString())
        };
        if (rewardType != null) param = param.Add(new Parameter(REWARD_TYPE, rewardType.ToString()));

        LogSafely(() =>  {
            // Gacha ticket events go only to Firebase; there is no AssetLog call for this
            // currency.
            FirebaseAnalytics.LogEvent("gacha_ticket_get", param);
        });
    }

    public override void LogGachaTicketUse(int amt, GetUseType useType)
    {
        Parameter[] param = new Parameter[]
        {
            new Parameter(AMOUNT, amt),
            new Parameter(USE_TYPE, useType.ToString())
        };

        LogSafely(() =>  {
            FirebaseAnalytics.LogEvent("gacha_ticket_use", param);
        });
    }

    public override void LogSboxVoucherGet(int amt, GetUseType getType, RewardFromType? rewardType)
    {
        Parameter[] param = new Parameter[]
        {
            new Parameter(AMOUNT, amt),
            new Parameter(GET_TYPE, getType.ToString())
        };
        if (rewardType != null) param = param.Add(new Parameter(REWARD_TYPE, rewardType.ToString()));

        LogSafely(() =>  {
            // Special box vouchers are likewise Firebase-only.
            FirebaseAnalytics.LogEvent("sbox_voucher_get", param);
        });
    }

    public override void LogSboxVoucherUse(int amt, GetUseType useType)
    {
        Parameter[] param = new Parameter[]
        {
            new Parameter(AMOUNT, amt),
            new Parameter(USE_TYPE, useType.ToString())
        };
        LogSafely(() =>  {
            FirebaseAnalytics.LogEvent("sbox_voucher_use", param);
        });
    }

    /// <summary>
    /// Takes EnergyGetType rather than GetUseType, so get_type holds an energy-specific enum name.
    /// rewardType defaults to null, and then the reward_type key is omitted.
    /// </summary>
    public override void LogEnergyGet(int amt, EnergyGetType getType, RewardFromType? rewardType = null)
    {
        Parameter[] param = new Parameter[]
        {
            new Parameter(AMOUNT, amt),
            new Parameter(GET_TYPE, getType.ToString())
        };
        if (rewardType != null) param = param.Add(new Parameter(REWARD_TYPE, rewardType.ToString()));

        LogSafely(() =>  {
            FirebaseAnalytics.LogEvent("energy_get", param);
        });
    }

    public override void LogEnergyUse(int amt, EnergyUseType useType)
    {
        Parameter[] param = new Parameter[]
        {
            new Parameter(AMOUNT, amt),
            new Parameter(USE_TYPE, useType.ToString())
        };
        LogSafely(() =>  {
            // Energy use also stays Firebase-only, with use_type holding the EnergyUseType name.
            FirebaseAnalytics.LogEvent("energy_use", param);
        });
    }

    //=================================================
    //의상 제조
    public override void LogCostumeMake(string itemId, int afterCnt)
    {
        // Sends the item id and the caller's after_cnt value, with no get_type or reward source.
        Parameter[] param = new Parameter[]
        {
            new Parameter(ITEM_ID, itemId),
            new Parameter(AFTER_CNT, afterCnt)
        };

        LogSafely(() =>  {
            FirebaseAnalytics.LogEvent("costume_make", param);
        });
    }

    //=================================================
    //염색
    public override void LogCostumeDye(string itemId, int idx, string palette)
    {
        // Sends the item id, an index and the palette string unchanged.
        Parameter[] param = new Parameter[]
        {
            new Parameter(ITEM_ID, itemId),
            new Parameter(IDX, idx),
            new Parameter(PALETTE, palette)
        };

        LogSafely(() =>  {
            FirebaseAnalytics.LogEvent("costume_dye", param);
        });
    }

    //=================================================
    //보유 아이템 파라미터
    public override void LogCostumeGet(string itemId, int cnt, GetUseType getType, RewardFromType? rewardType)
    {
        // Item events put the item or material id first and, where a count is given, cnt before
        // get_type. reward_type is optional as in the currency events.
        Parameter[] param = new Parameter[]
        {
            new Parameter(ITEM_ID, itemId),
            new Parameter(CNT, cnt),
            new Parameter(GET_TYPE, getType.ToString())
        };
        if (rewardType != null) param = param.Add(new Parameter(REWARD_TYPE, rewardType.ToString()));

        LogSafely(() =>  {
            FirebaseAnalytics.LogEvent("costume_get", param);
        });
    }

    public override void LogDesignGet(string itemId, GetUseType getType, RewardFromType? rewardType)
    {
        Parameter[] param = new Parameter[]
        {
            new Parameter(ITEM_ID, itemId),
            new Parameter(GET_TYPE, getType.ToString())
        };
        if (rewardType != null) param = param.Add(new Parameter(REWARD_TYPE, rewardType.ToString()));

        LogSafely(() =>  {
            FirebaseAnalytics.LogEvent("design_get", param);
        });
    }

    public override void LogMaterialGet(string materialId, int cnt, GetUseType getType, RewardFromType? rewardType)
    {
        Parameter[] param = new Parameter[]
        {
            new Parameter(MATERIAL_ID, materialId),
            new Parameter(CNT, cnt),
            new Parameter(GET_TYPE, getType.ToString())
        };
        if (rewardType != null) param = param.Add(new Parameter(REWARD_TYPE, rewardType.ToString()));

        LogSafely(() =>  {
            FirebaseAnalytics.LogEvent("material_get", param);
        });
    }

    public override void LogDyeGet(string dyeId, GetUseType getType, RewardFromType? rewardType)
    {
        Parameter[] param = new Parameter[]
        {
            new Parameter(DYE_ID, dyeId),
            new Parameter(GET_TYPE, getType.ToString())
        };
        if (rewardType != null) param = param.Add(new Parameter(REWARD_TYPE, rewardType.ToString()));

        LogSafely(() =>  {
            FirebaseAnalytics.LogEvent("dye_get", param);
        });
    }
    
    //=================================================
    //VIP
    public override void LogVipExpGet(int getExp, GetUseType getType, RewardFromType? rewardType = null)
    {
        // VIP experience reuses the exp_get key for the amount, but under the event name
        // vipexp_get.
        Parameter[] param = new Parameter[]
        {
            new Parameter(EXP_GET, getExp),
            new Parameter(GET_TYPE, getType.ToString()),
        };
        if (rewardType != null) param = param.Add(new Parameter(REWARD_TYPE, rewardType.ToString()));

        LogSafely(() =>  {
            FirebaseAnalytics.LogEvent("vipexp_get", param);
        });
    }

    public override void LogVipLevelUp(int level)
    {
        FirebaseAnalytics.LogEvent("vip_level_up", LEVEL, level);
    }

    public override void LogVipAchieveRewardGet(int level, List<CReward> rewards)
    {
        // cnt is rewards.Count, read while the array is built. A null list throws
        // NullReferenceException here, before any logging.
        Parameter[] param = new Parameter[]
        {
            new Parameter(LEVEL, level),
            new Parameter(CNT, rewards.Count),
        };
        // Merge combines the level and cnt header with the flattened rewards. One reward uses
        // plain reward_type and amt keys; more are numbered. A two-reward list adds reward_type1,
        // amt1, reward_type2 and amt2, plus gradeN for any reward with a roulette id.
        param = param.Merge(GetRewardParams(rewards));

        LogSafely(() =>  {
            FirebaseAnalytics.LogEvent("vip_achieve_reward_get", param);
        });
    }

    public override void LogVipDailyRewardGet(int level, List<CReward> rewards)
    {
        Parameter[] param = new Parameter[]
        {
            new Parameter(LEVEL,level),
            new Parameter(CNT, rewards.Count),
        };
        // Uses the same flattening as the achievement reward, with the daily event name.
        param = param.Merge(GetRewardParams(rewards));

        LogSafely(() =>  {
            FirebaseAnalytics.LogEvent("vip_daily_reward_get", param);
        });
    }

    //=================================================
    //DmExp
    public override void LogDmExpGet(int getExp, GetUseType getType, RewardFromType? rewardType = null)
    {
        Parameter[] param = new Parameter[]
        {
            new Parameter(EXP_GET, getExp),
            new Parameter(GET_TYPE, getType.ToString()),
        };
        if (rewardType != null) param = param.Add(new Parameter(REWARD_TYPE, rewardType.ToString()));

        LogSafely(() =>  {
            FirebaseAnalytics.LogEvent("dmexp_get", param);
        });
    }

    public override void LogDmExpRewardGet(List<CReward> rewards)
    {
        Parameter[] param = new Parameter[]
        {
            new Parameter(CNT, rewards.Count),
        };
        // Only cnt precedes the rewards here.
        param = param.Merge(GetRewardParams(rewards));

        LogSafely(() =>  {
            FirebaseAnalytics.LogEvent("dmexp_reward_get", param);
        });
    }

    //=================================================
    //Mission, Event, Collection
    public override void LogMissionAchieve(string mid, CMissionDefinition.MissionTabType mtype, int stage)
    {
        // Sends the mission id, the tab type name and the stage, with no reward data. The reward
        // event below adds cnt and the flattened rewards.
        Parameter[] param = new Parameter[]
        {
            new Parameter(MISSION_ID, mid),
            new Parameter(MISSION_TYPE, mtype.ToString()),
            new Parameter(STAGE, stage)
        };

        LogSafely(() =>  {
            FirebaseAnalytics.LogEvent("mission_achieve", param);
        });
    }

    public override void LogMissionRewardGet(string mid, CMissionDefinition.MissionTabType mtype, int stage, List<CReward> rewards)
    {
        Parameter[] param = new Parameter[]
        {
            new Parameter(MISSION_ID, mid),
            new Parameter(MISSION_TYPE, mtype.ToString()),
            new Parameter(STAGE, stage),
            new Parameter(CNT, rewards.Count)
        };
        param = param.Merge(GetRewardParams(rewards));

        LogSafely(() =>  {
            FirebaseAnalytics.LogEvent("mission_reward_get", param);
        });
    }

    public override void LogEventRewardGet(string eventId, int idx, List<CReward> rewards)
    {
        Parameter[] param = new Parameter[]
        {
            new Parameter(EVENT_ID, eventId),
            new Parameter(IDX, idx),
            new Parameter(CNT, rewards.Count)
        };
        // The event id and index lead the count and the flattened rewards.
        param = param.Merge(GetRewardParams(rewards));

        LogSafely(() =>  {
            FirebaseAnalytics.LogEvent("event_reward_get", param);
        });
    }

    public override void LogCollectionRewardGet(string setId, CReward reward)
    {
        Parameter[] param = new Parameter[]
        {
            new Parameter(SET_ID, setId),
        };
        // A single CReward goes through the single-reward overload with no postfix. Its keys are
        // therefore unsuffixed: reward_type, amt and, when GetRouletteId is not null, grade.
        param = param.Merge(GetRewardParams(reward));

        LogSafely(() =>  {
            FirebaseAnalytics.LogEvent("collection_reward_get", param);
        });
    }

    //=================================================
    //Roulette
    public override void LogRouletteGet(List<CReward> rewards)
    {
        // Sends only the flattened rewards, with no cnt. An empty list throws in GetRewardParams
        // before anything is logged.
        Parameter[] param = GetRewardParams(rewards);

        LogSafely(() =>  {
            FirebaseAnalytics.LogEvent("roulette_get", param);
        });
    }

    public override void LogRouletteSend(CFriend to, string grade)
    {
        // Sends the recipient's id, name and kakaoId from the CFriend plus the grade string. to
        // must not be null, since its members are read while the array is built.
        Parameter[] param = new Parameter[]
        {
            new Parameter(TO_ACCOUNT_ID, to.id),
            new Parameter(TO_ACCOUNT_NAME, to.name),
            new Parameter(TO_KAKAO_ID, to.kakaoId),
            new Parameter(ROULETTE_GRADE, grade),
        };

        LogSafely(() =>  {
            FirebaseAnalytics.LogEvent("roulette_send", param);
        });
    }

    public override void LogRouletteRewardGet(string grade, CReward reward)
    {
        Parameter[] param = new Parameter[]
        {
            new Parameter(ROULETTE_GRADE, grade),
        };
        // The grade here uses the roulette_grade key, so it does not collide with the grade key
        // that a reward with a roulette id adds.
        param = param.Merge(GetRewardParams(reward));

        LogSafely(() =>  {
            FirebaseAnalytics.LogEvent("roulette_reward_get", param);
        });
    }

    //=================================================
    //Monthly Vip
    public override void LogMonthlyVipJoin()
    {
        LogSafely(() =>  {
            // Parameterless event: only the event name is sent.
            FirebaseAnalytics.LogEvent("mvip_join");
        });
    }

    public override void LogMonthlyRewardGet(List<CReward> rewards)
    {
        Parameter[] param = new Parameter[]
        {
            new Parameter(CNT, rewards.Count),
        };
        // Only cnt precedes the flattened rewards.
        param = param.Merge(GetRewardParams(rewards));

        LogSafely(() =>  {
            FirebaseAnalytics.LogEvent("mvip_reward_get", param);
        });
    }

    //=================================================
    //LevelUpPkg
    public override void LogLevelupPkgJoin()
    {
        LogSafely(() =>  {
            FirebaseAnalytics.LogEvent("leveluppkg_join");
        });
    }

    public override void LogLevelupPkgRewardGet(List<CReward> rewards)
    {
        Parameter[] param = new Parameter[]
        {
            new Parameter(CNT, rewards.Count),
        };
        param = param.Merge(GetRewardParams(rewards));

        LogSafely(() =>  {
            FirebaseAnalytics.LogEvent("leveluppkg_reward_get", param);
        });
    }

    //=================================================
    //SpecialBox
    public override void LogSpecialboxGet(string setId)
    {
        LogSafely(() =>  {
            // Special and family box events carry the set id; the lucky box event carries nothing.
            FirebaseAnalytics.LogEvent("specialbox_get",
                SET_ID, setId);
        });
    }

    public override void LogLuckyboxGet()
    {
        LogSafely(() =>  {
            FirebaseAnalytics.LogEvent("luckybox_get");
        });
    }

    public override void LogFamilyboxGet(string setId)
    {
        LogSafely(() =>  {
            FirebaseAnalytics.LogEvent("familybox_get",
                SET_ID, setId);
        });
    }

    //=================================================
    //SingleMode
    public override void LogSingleStarRewardGet(int chapterIdx, int state, List<CReward> rewards)
    {
        // state is sent as a plain integer alongside the chapter, the count and the flattened
        // rewards.
        Parameter[] param = new Parameter[]
        {
            new Parameter(CHAPTERIDX, chapterIdx),
            new Parameter(STATE, state),
            new Parameter(CNT, rewards.Count),
        };
        param = param.Merge(GetRewardParams(rewards));

        LogSafely(() =>  {
            FirebaseAnalytics.LogEvent("single_star_reward_get", param);
        });
    }

    public override void LogNpcRequestRewardGet(int chapterIdx, int state, List<CReward> rewards)
    {
        Parameter[] param = new Parameter[]
        {
            new Parameter(CHAPTERIDX,chapterIdx),
            new Parameter(STATE, state),
            new Parameter(CNT, rewards.Count),
        };
        // Same flattening as the star reward event.
        param = param.Merge(GetRewardParams(rewards));

        LogSafely(() =>  {
            FirebaseAnalytics.LogEvent("npc_request_reward_get", param);
        });
    }

    //=================================================
    //RewardGetParam
    Parameter[] GetRewardParams(CReward reward, int postfix = -1)
    {
        // Two parameters for an ordinary reward, three when GetRouletteId returns a non-null id.
        // The array is sized before filling, so no slot is left null.
        int paramCnt = (reward.GetRouletteId() == null ? 2 : 3);
        Parameter[] param = new Parameter[paramCnt];
        // A postfix of -1 means no suffix. Otherwise the index is appended with no separator, so
        // postfix 2 turns reward_type into reward_type2 and amt into amt2. The reward type is sent
        // as its enum name.
        param[0] = new Parameter(postfix != -1 ? REWARD_TYPE+postfix : REWARD_TYPE, reward.type.ToString());
        param[1] = new Parameter(postfix != -1 ? AMOUNT + postfix : AMOUNT, reward.GetAmount());
        // GetRouletteId is called a second time here. The check must match the one that sized the
        // array, or index 2 would be out of range or left empty.
        if (reward.GetRouletteId() != null)
            param[2] = new Parameter(postfix != -1 ? GRADE + postfix : GRADE, reward.GetRouletteId());
        return param;
    }

    Parameter[] GetRewardParams(List<CReward> rewards)
    {
        // Fewer than two rewards uses the unsuffixed form. For an empty list, rewards[0] throws
        // ArgumentOutOfRangeException, so every caller needs at least one reward.
        if (rewards.Count < 2)
            return GetRewardParams(rewards[0]);
        List<Parameter> pList = new List<Parameter>();
        // Postfixes start at 1, so the first reward's keys are reward_type1 and amt1. A list of
        // three plain rewards yields six parameters in reward order.
        for (int j = 0; j < rewards.Count; j++)
        {
            Parameter[] p = GetRewardParams(rewards[j], j + 1);
            pList.AddRange(p);
        }
        return pList.ToArray();
    }

    /// <summary>
    /// Turns a grade-to-count dictionary into pairs named grade_N and amt_N, with an underscore
    /// unlike GetRewardParams' suffixes. N starts at 1 and follows the dictionary's enumeration
    /// order.
    /// </summary>
    Parameter[] GetRoulettesParams(Dictionary<string, int> roulettes)
    {
        List<Parameter> pList = new List<Parameter>();
        int cnt = 1;

        foreach (var roulette in roulettes)
        {
            pList.Add(new Parameter("grade_" + cnt, roulette.Key));
            // cnt++ is a post-increment, so grade_1 and amt_1 share the same N and the counter
            // advances only after each pair. With two entries the keys are grade_1, amt_1, grade_2
            // and amt_2.
            pList.Add(new Parameter("amt_" + cnt++, roulette.Value));
        }
        return pList.ToArray();
    }
}
