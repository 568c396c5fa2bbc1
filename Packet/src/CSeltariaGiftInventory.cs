/*
 * RefreshSeltariaGifts asks the SDK for the gifts and, on success, rebuilds this inventory from
 * the raw dictionaries as messenger talks from the admin id. The returned request completes either
 * way, with asset true on success. On error, asset is false and the list is left as it was.
 */
using System;
using System.Collections.Generic;

// the gifts waiting in the Seltaria SDK, shown as the admin's messenger talks
public class CSeltariaGiftInventory
{
	private List<CMessengerTalkElem> gifts = new List<CMessengerTalkElem>();

	public static AsyncRequest<bool> RefreshSeltariaGifts()
	{
		AsyncRequest<bool> ar = new AsyncRequest<bool>();
		Seltaria.SeltariaSDK.Instance.GetGifts(list =>
		{
			GameData.SeltariaGiftInventory.Set(list);
			ar.Set(true, true);
		},
		(errorCode, errorMsg, otherInfos) =>
		{
			ar.Set(true, false);
		});
		return ar;
	}

	/// <summary>
	/// Each gift needs sn, msg, time, expireAt and a reward with type and param; a missing key or
	/// mismatched type throws, after the old list was already cleared.
	/// </summary>
	private void Set(List<object> list)
	{
		gifts.Clear();
		foreach (object o in list)
		{
			Dictionary<string, object> gift = (Dictionary<string, object>)o;
			Dictionary<string, object> reward = (Dictionary<string, object>)gift["reward"];
			// The reward type string must match a RewardType name exactly, or Enum.Parse throws.
			gifts.Add(CMessengerTalkElem.MakeFromRemainReward(new CRemainMessengerReward
			{
				seltariaId = (int)gift["sn"],
				fromAccountId = Def.messengerDefinition.messengerAdminId,
				msg = (string)gift["msg"],
				time = Convert.ToInt64(gift["time"]),
				expireAt = Convert.ToInt64(gift["expireAt"]),
				reward = new CReward
				{
					type = (RewardType)Enum.Parse(typeof(RewardType), (string)reward["type"]),
					param = (List<object>)reward["param"]
				}
			}));
		}
	}

	public bool HasSeltariaGiftById(int id)
	{
		return gifts.Exists(g => g.rewardInfo.seltariaId == id);
	}

	public List<CMessengerTalkElem> GetGifts()
	{
		// Returns the live list itself, so a later refresh changes what callers hold.
		return gifts;
	}
}
