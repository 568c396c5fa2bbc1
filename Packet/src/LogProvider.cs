/*
 * Defines the logging surface the rest of the app calls. Subclasses must implement the three
 * abstract Log overloads. Every other member is a virtual hook that does nothing by default, so a
 * provider overrides only the events its backend records. The user-property setters all route
 * through SetUserProperty, so overriding that one method is enough to receive chapter, gender,
 * level and VIP level values.
 */
using System;
using System.Collections.Generic;

public abstract class LogProvider
{
    /// <summary>
    /// Only these three overloads are abstract, so every concrete provider must handle sent
    /// packets, received packets and coded events with arguments; all other methods below default
    /// to doing nothing.
    /// </summary>
    public abstract void Log(Packet.SendDataBase data);
    public abstract void Log(Packet.ReceiveDataBase data);
    public abstract void Log(LogCode logType, params object[] args);
    /// <summary>
    /// Runs the action through CallIfNotNull inside a try block; any Exception it throws is caught
    /// and dropped, so a failing logging call does not propagate to whoever called LogSafely.
    /// </summary>
    public virtual void LogSafely(Action action)
    {
        try
        {
            action.CallIfNotNull();
        }
        catch (Exception)
        {
        }
    }

    // ** these are method for google based logging system mainly.
    public virtual void SetUserId(string accountId)
    {

    }
    /// <summary>
    /// Empty by default; the four setters below all forward here, so a subclass that overrides only
    /// this method still receives their values.
    /// </summary>
    public virtual void SetUserProperty(string name, string value)
    {

    }
    /// <summary>
    /// Values are passed as strings under q-prefixed keys; for example SetCurrentChapter(3) calls
    /// SetUserProperty("qchapter", "3").
    /// </summary>
    public virtual void SetCurrentChapter(int chapter)
    {
        SetUserProperty("qchapter", chapter.ToString());
    }
    /// <summary>
    /// Gender is converted with the enum's ToString, so the stored value is the member name, not
    /// its number.
    /// </summary>
    public virtual void SetGender(Gender gender)
    {
        SetUserProperty("qgender", gender.ToString());
    }
    public virtual void SetLevel(int level)
    {
        SetUserProperty("qlevel", level.ToString());
    }
    public virtual void SetVipLevel(int level)
    {
        SetUserProperty("qviplevel", level.ToString());
    }
    /// <summary>
    /// From here on each Log method is an empty hook; calls to any event a provider does not
    /// override are silently ignored.
    /// </summary>
    public virtual void LogPanelSelect(PanelContext ctx)
    {
    }
    public virtual void LogAppOpen()
    {
    }
    public virtual void LogAppClose(int sessionSecs)
    {
    }
    public virtual void LogSignUp(string accountId)
    {
    }
    public virtual void LogLogin(CAccount account)
    {
    }
    public virtual void LogLogout(string accountId)
    {
    }
    public virtual void LogLeave(string accountId)
    {
    }
    public virtual void LogLeaveCancel(string accountId)
    {
    }
    /// <summary>
    /// tid defaults to the literal "dummy" when no transaction id is passed, so an override cannot
    /// tell an omitted id from one that is really that string.
    /// </summary>
    public virtual void LogPurchase(string productId, Currency currency, float price, string tid = "dummy")
    {
    }
    public virtual void LogCharacterSelect(string characterId, Gender gender)
    {
    }
    public virtual void LogLevelUp(int level)
    {
    }
    public virtual void LogStageEnter(int chapterIdx, int npcIdx, int stageNum)
    {
    }
    /// <summary>
    /// A stage is identified by chapter index, NPC index and stage number; the clear event also
    /// carries score, rewards, whether auto play was used and duration in seconds.
    /// </summary>
    public virtual void LogStageClear(int chapterIdx, int npcIdx, int stageNum, int score, List<CReward> rewards, bool isAuto, int durationSecs)
    {
    }
    public virtual void LogStageFail(int chapterIdx, int npcIdx, int stageNum)
    {
    }
    /// <summary>
    /// On the Get methods the reward source is nullable; passing null means no source is given.
    /// </summary>
    public virtual void LogExpGet(int getExp, GetUseType getType, RewardFromType? fromType = null)
    {
    }
    public virtual void LogContestEnd(string tcKey, int realUserCnt, int durationSecs, bool isFinished)
    {
    }
    public virtual void LogGemGet(int amt, GetUseType getType, RewardFromType? rewardType = null)
    {
    }
    public virtual void LogGemUse(int amt, GetUseType useType)
    {
    }
    public virtual void LogMoneyGet(int amt, GetUseType getType, RewardFromType? rewardType = null)
    {
    }
    public virtual void LogMoneyUse(int amt, GetUseType useType)
    {
    }
    public virtual void LogCtMoneyGet(int amt, GetUseType getType, RewardFromType? rewardType = null)
    {
    }
    public virtual void LogCtMoneyUse(int amt, GetUseType useType)
    {
    }
    /// <summary>
    /// Unlike most Get methods, rewardType here has no default, so callers must pass it even when
    /// it is null; the Fm and Fg money, costume, design, material and dye Get methods behave the
    /// same way.
    /// </summary>
    public virtual void LogSpMoneyGet(int amt, GetUseType getType, RewardFromType? rewardType)
    {
    }
    public virtual void LogSpMoneyUse(int amt, GetUseType useType)
    {
    }
    public virtual void LogPtMoneyGet(int amt, GetUseType getType, RewardFromType? rewardType = null)
    {
    }
    public virtual void LogPtMoneyUse(int amt, GetUseType useType)
    {
    }
    public virtual void LogFmMoneyGet(int amt, GetUseType getType, RewardFromType? rewardType)
    {
    }
    public virtual void LogFmMoneyUse(int amt, GetUseType useType)
    {
    }
    public virtual void LogFgMoneyGet(int amt, GetUseType getType, RewardFromType? rewardType)
    {
    }
    public virtual void LogFgMoneyUse(int amt, GetUseType useType)
    {
    }
    public virtual void LogAdMoneyGet(int amt, GetUseType getType, RewardFromType? rewardType = null)
    {
    }
    public virtual void LogAdMoneyUse(int amt, GetUseType useType)
    {
    }
    public virtual void LogGachaTicketGet(int amt, GetUseType getType, RewardFromType? rewardType = null)
    {
    }
    public virtual void LogGachaTicketUse(int amt, GetUseType useType)
    {
    }
    public virtual void LogSboxVoucherGet(int amt, GetUseType getType, RewardFromType? rewardType = null)
    {
    }
    public virtual void LogSboxVoucherUse(int amt, GetUseType useType)
    {
    }
    /// <summary>
    /// Energy uses its own EnergyGetType and EnergyUseType enums instead of GetUseType.
    /// </summary>
    public virtual void LogEnergyGet(int amt, EnergyGetType getType, RewardFromType? rewardType = null)
    {
    }
    public virtual void LogEnergyUse(int amt, EnergyUseType useType)
    {
    }
    public virtual void LogCostumeMake(string itemId, int afterCnt)
    {
    }
    public virtual void LogCostumeDye(string itemId, int idx, string palette)
    {
    }
    public virtual void LogCostumeGet(string itemId, int cnt, GetUseType getType, RewardFromType? rewardType)
    {
    }
    public virtual void LogDesignGet(string itemId, GetUseType getType, RewardFromType? rewardType)
    {
    }
    public virtual void LogMaterialGet(string materialId, int cnt, GetUseType getType, RewardFromType? rewardType)
    {
    }
    public virtual void LogDyeGet(string dyeId, GetUseType getType, RewardFromType? rewardType)
    {
    }
    public virtual void LogVipExpGet(int getExp, GetUseType getType, RewardFromType? rewardType = null)
    {
    }
    public virtual void LogVipLevelUp(int level)
    {
    }
    public virtual void LogVipAchieveRewardGet(int level, List<CReward> rewards)
    {
    }
    public virtual void LogVipDailyRewardGet(int level, List<CReward> rewards)
    {
    }
    public virtual void LogDmExpGet(int getExp, GetUseType getType, RewardFromType? rewardType = null)
    {
    }
    public virtual void LogDmExpRewardGet(List<CReward> rewards)
    {
    }
    /// <summary>
    /// Mission achieve and reward events share the mid, tab type and stage triple; the reward event
    /// adds the granted rewards list.
    /// </summary>
    public virtual void LogMissionAchieve(string mid, CMissionDefinition.MissionTabType mtype, int stage)
    {
    }
    public virtual void LogMissionRewardGet(string mid, CMissionDefinition.MissionTabType mtype, int stage, List<CReward> rewards)
    {
    }
    public virtual void LogEventRewardGet(string eventId, int idx, List<CReward> rewards)
    {
    }
    public virtual void LogCollectionRewardGet(string setId, CReward reward)
    {
    }
    public virtual void LogRouletteGet(List<CReward> rewards)
    {
    }
    public virtual void LogRouletteSend(CFriend to, string grade)
    {
    }
    public virtual void LogRouletteRewardGet(string grade, CReward reward)
    {
    }
    public virtual void LogMonthlyVipJoin()
    {
    }
    public virtual void LogMonthlyRewardGet(List<CReward> rewards)
    {
    }
    public virtual void LogLevelupPkgJoin()
    {
    }
    public virtual void LogLevelupPkgRewardGet(List<CReward> rewards)
    {
    }
    public virtual void LogSpecialboxGet(string setId)
    {
    }
    public virtual void LogLuckyboxGet()
    {
    }
    public virtual void LogFamilyboxGet(string setId)
    {
    }
    public virtual void LogSingleStarRewardGet(int chapterIdx, int state, List<CReward> rewards)
    {
    }
    public virtual void LogNpcRequestRewardGet(int chapterIdx, int state, List<CReward> rewards)
    {
    }
}
