/*
 * Keeps the messenger rewards still waiting to be received as a list, with a dictionary from
 * reward id to entry kept in step with it for lookup and removal. Entries come from a bulk Set or
 * from talk elements through Add, which also queues a notice in NotiQueue. Remove by id drops the
 * entry from both collections and withdraws its notice.
 */
using System.Collections.Generic;

public class CRemainMessengerReward
{
	public string id; //message id
	public string allMailId;
    public int seltariaId;
	public long expireAt;
	public string fromAccountId;
	public CReward reward;
    public string msg;
    public long time;

    public bool isClientGet; //클라에서 가져온 aligned택배.
    public CRemainMessengerReward() { }
    public CRemainMessengerReward(CMessengerTalkElem elem)
    {
        this.fromAccountId = elem.speaker;
        this.id = elem.rewardInfo.GetIdForReceiveReward();
        this.allMailId = elem.rewardInfo.allMailId;
        this.seltariaId = elem.rewardInfo.seltariaId;
        this.expireAt = elem.rewardInfo.expireAt;
        this.msg = elem.msg;
        this.reward = elem.rewardInfo.reward;
        this.time = elem.time;
        this.isClientGet = false;
    }
}

public class CRemainMessengerRewardInventory : List<CRemainMessengerReward>
{
    Dictionary<string, CRemainMessengerReward> mridMap = new Dictionary<string, CRemainMessengerReward>();
	public void Set(List<CRemainMessengerReward> list)
	{
		// Appends without clearing. On a duplicate id the list keeps both entries while mridMap
		// keeps the later one, so Remove by that id drops only the later one.
		this.AddRange(list);
        foreach (var each in list)
        {
            mridMap[each.id] = each;
        }		
	}
    public CRemainMessengerReward GetOne()
    {
        if (Count < 1)
            return null;

        return this[0];
    }
    public void Add(CMessengerTalkElem elem, bool showNotiImmediately)
    {
        if (elem.rewardInfo == null)
        {
            return;
        }
        CReward reward = elem.rewardInfo.reward;
        if (reward != null)
        {
            var newOne = new CRemainMessengerReward(elem);
            // This resolves to List.Add because the argument is a single entry. Entries added here
            // always carry a non-null reward.
            this.Add(newOne);
            mridMap[newOne.id] = newOne;
            NotiQueue.Instance.AddFriendRoulleteRemainNoti(newOne, showNotiImmediately);
        }
    }
    
    public void Remove(string messengerRewardId)
    {
        if (mridMap.ContainsKey(messengerRewardId))
        {
            var removeOne = mridMap[messengerRewardId];
            this.Remove(removeOne);
            mridMap.Remove(messengerRewardId);
            NotiQueue.Instance.RemoveMessengerRewardRemainNoti(removeOne);
        }
    }

    public bool HasRewardByCostumeId(string costumeId)
    {
        for (int i = 0; i < this.Count; i++)
        {
            if (this[i].reward.type == RewardType.costume
                && this[i].reward.GetCostumeId() == costumeId)
            {
                return true;
            }
        }
        return false;
    }
    

    /// <summary>
    /// Scans the list linearly instead of using mridMap.
    /// </summary>
    public bool Contains(string id)
    {
        for (int i = 0; i < this.Count; i++)
        {
            if (this[i].id == id)
                return true;
        }
        return false;
    }
}
