/*
 * Keeps the logged-in player's state in one singleton and exposes each piece as a static property
 * that reads through instance. Clear, which the constructor runs, replaces every collection and
 * manager with a new instance, nulls the account, character, size table and icon url, sets the
 * ranking to -1 and leaves the family. The derived properties read Account and the VIP reward
 * table, so Account has to be set before they are used. Friend lookups try followings, then
 * followers, then a cache of server-fetched friends, and ask the server in one request for the ids
 * still missing.
 */
using System;
using System.Collections.Generic;

// The logged-in player's data. The static properties live on the instance so that Clear() drops them at logout.
public class GameData : Singleton<GameData>
{
	private GameSettings gameSettings = new GameSettings();

	private CAccount account;
	private CCharacter character;
	private List<CCharacter> myCharacters;
	private CItemInventory items;
	private CItemInventory otherGenderItems;
	private CMaterialInventory materials;
	private CEventInfo eventInfo;
	private CKakaoSendQuota kakaoSendQuota;
	private CMission missionInfo;
	private List<CFriend> followings;
	private List<CFriend> followers;
	private Dictionary<string, CFriend> fetchedFriends;
	private CRemainMessengerRewardInventory remainMessengerRewards;
	private CSeltariaGiftInventory seltariaGiftInventory;
	private CSeltariaProductsInfo seltariaProductsInfo;
	private AvatarIconManager avatarIconManager;
	private BrandnewCntManager brandnewCntManager;
	private List<CUserFrame> userFrames;
	/// <summary>
	/// Keyed by the string form of a stage's CSingleModeDefinition.GetStagePK value.
	/// </summary>
	private Dictionary<string, int> singleModeClearCountInfo;
	private Dictionary<string, int> singleModeClearCountResetCountInfo;
	private Dictionary<string, int> auditionPlayCntMap;
	private List<CPictorialAppraisal> pictorialAppraisedHistory;
	private CAssetBundleSizeTable assetBundleSizeTable;
	/// <summary>
	/// This is -1 after Clear, until a ranking is set.
	/// </summary>
	private int myRanking;
	private string myAvatarIconUrl;
	/// <summary>
	/// The UTC moment the current timed content began; Clear and SetContentsStart set it to now.
	/// </summary>
	private DateTime contentsStartTime;

	public GameData()
	{
		// Every field is set by Clear, so a new instance starts in the same state as one after
		// logout.
		Clear();
	}

	public void Clear()
	{
		gameSettings = new GameSettings();
		account = null;
		character = null;
		myCharacters = new List<CCharacter>();
		items = new CItemInventory();
		otherGenderItems = new CItemInventory();
		materials = new CMaterialInventory();
		eventInfo = new CEventInfo();
		kakaoSendQuota = new CKakaoSendQuota();
		missionInfo = new CMission();
		followings = new List<CFriend>();
		followers = new List<CFriend>();
		fetchedFriends = new Dictionary<string, CFriend>();
		remainMessengerRewards = new CRemainMessengerRewardInventory();
		seltariaGiftInventory = new CSeltariaGiftInventory();
		seltariaProductsInfo = new CSeltariaProductsInfo();
		avatarIconManager = new AvatarIconManager();
		brandnewCntManager = new BrandnewCntManager();
		userFrames = new List<CUserFrame>();
		singleModeClearCountInfo = new Dictionary<string, int>();
		singleModeClearCountResetCountInfo = new Dictionary<string, int>();
		auditionPlayCntMap = new Dictionary<string, int>();
		pictorialAppraisedHistory = new List<CPictorialAppraisal>();
		// It stays null after Clear, unlike the collections above, until something assigns it.
		assetBundleSizeTable = null;
		myRanking = -1;
		myAvatarIconUrl = null;
		contentsStartTime = DateTime.UtcNow;
		// Because leaving the family is part of Clear, any Clear also drops family membership.
		FamilyManager.LeaveFamily();
	}

	#region data
	/// <summary>
	/// There is no setter, so within this class the settings object is replaced only by Clear.
	/// </summary>
	public static GameSettings GameSettings { get { return instance.gameSettings; } }
	public static CAccount Account { get { return instance.account; } set { instance.account = value; } }
	public static CCharacter Character { get { return instance.character; } set { instance.character = value; } }
	public static List<CCharacter> MyCharacters { get { return instance.myCharacters; } set { instance.myCharacters = value; } }
	/// <summary>
	/// These have getters only: callers change the inventory in place, and Clear swaps in a new
	/// one.
	/// </summary>
	public static CItemInventory Items { get { return instance.items; } }
	public static CItemInventory OtherGenderItems { get { return instance.otherGenderItems; } }
	public static CMaterialInventory Materials { get { return instance.materials; } set { instance.materials = value; } }
	public static CEventInfo EventInfo { get { return instance.eventInfo; } }
	public static CKakaoSendQuota KakaoSendQuota { get { return instance.kakaoSendQuota; } set { instance.kakaoSendQuota = value; } }
	public static CMission MissionInfo { get { return instance.missionInfo; } set { instance.missionInfo = value; } }
	public static List<CFriend> Followings { get { return instance.followings; } set { instance.followings = value; } }
	public static List<CFriend> Followers { get { return instance.followers; } set { instance.followers = value; } }
	public static CRemainMessengerRewardInventory RemainMessengerRewards { get { return instance.remainMessengerRewards; } }
	public static CSeltariaGiftInventory SeltariaGiftInventory { get { return instance.seltariaGiftInventory; } }
	public static CSeltariaProductsInfo SeltariaProductsInfo { get { return instance.seltariaProductsInfo; } }
	public static AvatarIconManager AvatarIconManager { get { return instance.avatarIconManager; } }
	public static BrandnewCntManager BrandnewCntManager { get { return instance.brandnewCntManager; } }
	public static List<CUserFrame> UserFrames { get { return instance.userFrames; } set { instance.userFrames = value; } }
	public static Dictionary<string, int> SingleModeClearCountInfo { get { return instance.singleModeClearCountInfo; } set { instance.singleModeClearCountInfo = value; } }
	public static Dictionary<string, int> SingleModeClearCountResetCountInfo { get { return instance.singleModeClearCountResetCountInfo; } set { instance.singleModeClearCountResetCountInfo = value; } }
	public static Dictionary<string, int> AuditionPlayCntMap { get { return instance.auditionPlayCntMap; } set { instance.auditionPlayCntMap = value; } }
	public static List<CPictorialAppraisal> PictorialAppraisedHistory { get { return instance.pictorialAppraisedHistory; } set { instance.pictorialAppraisedHistory = value; } }
	public static CAssetBundleSizeTable AssetBundleSizeTable { get { return instance.assetBundleSizeTable; } set { instance.assetBundleSizeTable = value; } }
	public static int MyRanking { get { return instance.myRanking; } set { instance.myRanking = value; } }
	public static string avatarIconUrl { get { return instance.myAvatarIconUrl; } set { instance.myAvatarIconUrl = value; } }
	#endregion

	#region derived
	public static int BrandNewItemCnt { get { return BrandnewCntManager.GetBrandnewCnt(); } }
	public static string FrameId { get { return Account.frameId; } }
	/// <summary>
	/// Returns -1 when the account has no pictorial info.
	/// </summary>
	public static int RepresentPictorialIdx { get { return Account.pictorialInfo.HasValue ? Account.pictorialInfo.Value.representIdx : -1; } }

	/// <summary>
	/// Recomputed from vipExp on every read rather than stored.
	/// </summary>
	public static int VipLevel { get { return Account.GetVipLevel(Account.vipExp); } }
	/// <summary>
	/// Level L reads entry L-1, so VipLevel has to be at least 1 and within the table. For example,
	/// level 3 reads vipReward[2], and level 0 would index -1.
	/// </summary>
	private static CMembershipDefinition.VipRewardPrototype VipReward { get { return Def.membershipDefinition.vipReward[VipLevel - 1]; } }
	public static int PictorialStorageCnt { get { return VipReward.pictorialStorageCnt; } }
	public static int MaxAutoClearChargeCnt { get { return VipReward.clearCountResetCnt; } }
	public static bool CanAutoPlay { get { return VipReward.autoPlay3; } }
	public static float DCRate { get { return VipReward.discount; } }
	#endregion

	// Shows the lack dialog and returns false when the player has less than amount.
	public static bool EnsureAssetEnough(RewardType type, int amount)
	{
		// Every reward type except energy maps to the Currency with the same member name.
		// Enum.Parse throws ArgumentException when no such Currency exists.
		if (type != RewardType.energy)
		{
			return EnsureAssetEnough((Currency)Enum.Parse(typeof(Currency), type.ToString()), amount);
		}
		// Energy is compared using the value returned by UpdateValueLastUpdateTime. A shortage
		// opens EnergyLackDialog instead of a message box.
		if (Account.energy.UpdateValueLastUpdateTime().value >= amount)
		{
			return true;
		}
		UI.Appear<EnergyLackDialog>();
		return false;
	}

	/// <summary>
	/// An equal amount passes. On a shortage the message key is "NotEnough" followed by the
	/// currency name, so a currency named X shows NotEnoughX.
	/// </summary>
	public static bool EnsureAssetEnough(Currency currency, float amount)
	{
		if (Account.GetAmtByCurrency(currency) >= amount)
		{
			return true;
		}
		UI.ShowMessageBoxST("NotEnough" + currency);
		return false;
	}

	#region single mode
	public static int GetSingleModeStageClearCount(int chapterIdx, int npcIdx, int stageNum)
	{
		return GetStageCount(SingleModeClearCountInfo, chapterIdx, npcIdx, stageNum);
	}

	public static int GetSingleModeStageClearCountResetCount(int chapterIdx, int npcIdx, int stageNum)
	{
		return GetStageCount(SingleModeClearCountResetCountInfo, chapterIdx, npcIdx, stageNum);
	}

	/// <summary>
	/// Both stage counters share this lookup; a stage that was never recorded counts as 0.
	/// </summary>
	private static int GetStageCount(Dictionary<string, int> map, int chapterIdx, int npcIdx, int stageNum)
	{
		int cnt;
		return map.TryGetValue(CSingleModeDefinition.GetStagePK(chapterIdx, npcIdx, stageNum).ToString(), out cnt) ? cnt : 0;
	}

	/// <summary>
	/// A male character can be made only when exactly one character exists and that character has
	/// cleared the stage encoded in maleAvailableStageNum.
	/// </summary>
	public static bool CanMakeMaleCharacter()
	{
		if (MyCharacters.Count != 1)
		{
			return false;
		}
		// The three parts of the decoded stage key are passed in list order to
		// IsClearSingleModeStage.
		List<int> stageInfo = CSingleModeDefinition.ConvertStagePK(Def.generalDefinition.maleAvailableStageNum);
		return MyCharacters[0].IsClearSingleModeStage(stageInfo[0], stageInfo[1], stageInfo[2]);
	}
	#endregion

	// Play time of a single stage or contest, for the logs.
	public static void SetContentsStart()
	{
		// Call this when a stage or contest begins; GetContentsDurationInSecs measures from this
		// moment.
		instance.contentsStartTime = DateTime.UtcNow;
	}

	public static int GetContentsDurationInSecs()
	{
		// The cast truncates toward zero, so 59.9 seconds gives 59. Using UTC keeps local
		// time-zone changes from shifting the result.
		return (int)(DateTime.UtcNow - instance.contentsStartTime).TotalSeconds;
	}

	#region friends
	public static bool IsFollowing(string accountId)
	{
		return Followings.Exists(f => f.id == accountId);
	}

	public static bool IsFriend(string accountId)
	{
		// A player is a friend when followed in game or when the auth provider knows the account
		// id.
		return IsFollowing(accountId) || PhoneInterface.authProvider.ExistAccountId(accountId);
	}

	public static bool IsGameFriend(CFriend friend)
	{
		// Only following counts here, unlike IsFriend.
		return IsFollowing(friend.id);
	}

	private static CFriend FindKnownFriend(string accountId)
	{
		// The messenger admin id resolves to a built-in friend without any list or server lookup.
		if (accountId == Def.messengerDefinition.messengerAdminId)
		{
			return CFriend.GetMessengerMasterFriend();
		}
		// Followings are searched before followers, and both before the fetched cache, so the
		// first match wins when the lists overlap.
		CFriend friend = Followings.Find(f => f.id == accountId) ?? Followers.Find(f => f.id == accountId);
		if (friend == null)
		{
			instance.fetchedFriends.TryGetValue(accountId, out friend);
		}
		return friend;
	}

	public static void GetFriendById(string accountId, Action<CFriend> callback)
	{
		// Wraps the batch call; the callback gets null when the server returned nothing for the
		// id.
		GetFriendsByIds(new List<string> { accountId }, friends => callback(friends.Count > 0 ? friends[0] : null));
	}

	// Friends not known yet are asked from the server with one FriendInfoGet.
	public static void GetFriendsByIds(List<string> accountIds, Action<List<CFriend>> callback)
	{
		// An id counts as known when FindKnownFriend resolves it anywhere, the admin id included.
		List<string> unknownIds = accountIds.FindAll(id => FindKnownFriend(id) == null);
		if (unknownIds.Count == 0)
		{
			// When every id is known, the callback runs synchronously, and the list keeps the
			// order and length of accountIds.
			callback(accountIds.ConvertAll(FindKnownFriend));
			return;
		}
		// Only the unknown ids are sent. The reply is cached in fetchedFriends, so later calls
		// find these friends without a request.
		new Packet.FriendInfoGet(unknownIds).Send(r =>
		{
			foreach (CFriend friend in r.friends)
			{
				instance.fetchedFriends[friend.id] = friend;
			}
			List<CFriend> friends = accountIds.ConvertAll(FindKnownFriend);
			// Ids the server did not return are dropped here, so this list can be shorter than
			// accountIds, while the all-known path never is.
			friends.RemoveAll(f => f == null);
			callback(friends);
		});
	}
	#endregion

	#region pictorial appraisal
	/// <summary>
	/// An appraisal is receivable while the current account id has not taken its reward; the ids
	/// follow the order of PictorialAppraisedHistory.
	/// </summary>
	public static List<string> GetPictorialAppraisedRewardReceivableIds()
	{
		List<string> ids = new List<string>();
		foreach (CPictorialAppraisal appraisal in PictorialAppraisedHistory)
		{
			if (!appraisal.CheckAlreadyGetReward(Account.id))
			{
				ids.Add(appraisal.id);
			}
		}
		return ids;
	}

	public static int GetPictorialAppraisedRewardCnt()
	{
		// Counts by building the full id list, so each call walks the whole history.
		return GetPictorialAppraisedRewardReceivableIds().Count;
	}

	public static bool IsPictorialAppraisedRewardReceivable()
	{
		return GetPictorialAppraisedRewardCnt() > 0;
	}
	#endregion

	// Sets of the group for the character's gender, and how many of them the player has complete.
	public static void GetCollectionGroupCompleteCnt(string groupId, out int completeCnt, out int totalCnt)
	{
		completeCnt = 0;
		totalCnt = 0;
		// Every set in the collection definition is checked. Sets for the other gender count in
		// neither total, so an unknown group returns 0 and 0.
		foreach (var kv in Def.collectionDefinition.setList)
		{
			if (kv.Value.groupId == groupId && kv.Value.gender == Character.gender)
			{
				totalCnt++;
				if (Character.IsCostumeSetAllHave(kv.Key))
				{
					completeCnt++;
				}
			}
		}
	}
}
