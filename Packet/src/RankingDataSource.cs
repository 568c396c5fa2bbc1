/*
 * Caches ranking pages for each audience (everyone or friends) and each ranking category, and
 * fetches missing pages from the server. GetRankingData first discards the whole cache once the
 * daily reset time has passed. For friend rankings it also discards friend data when the followed
 * set changes. It then either calls back at once with the cached page or starts a coroutine that
 * sends a RankingGet packet and stores the page, the player's own rank delta and the end rank.
 * Lookups index dataMap and myRankMap directly, so Init must have built them first.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

public class RankingDataSource
{
    /// <summary>
    /// Previous and current rank of the player; either may be missing.
    /// </summary>
    public struct RankDelta
    {
        public int? prevRank;
        public int? rank;

        /// <summary>
        /// A positive result means the player moved up: prevRank 10 and rank 7 give 3. If either
        /// rank is unknown it returns 0, so "no change" and "no data" look the same to callers.
        /// </summary>
        public int GetDelta()
        {
            if (!prevRank.HasValue || !rank.HasValue)
                return 0;

            return prevRank.Value - rank.Value;
        }
    }

    public struct RankingDataPrototype
    {
        public RankingListItemContext.DataPrototype basicInfo;
        public Dictionary<Gender, List<SimpleCostumeInfo>> costumes;
        public string pictorialUrl;
        public Gender defaultGender;
    }

    public enum RankingFriendType
    {
        All,
        Friend,
        Count
    }

    public enum RankingType
    {
        All = 0,
        Costume = 1,
        Audition = 2,
        Contest = 3,
        Pictorial = 4,
        Count = 5
    }

    /// <summary>
    /// Page size: the rank-based GetRankingDataPrototype divides by it, and InitForFriend resets
    /// the friend end rank to it.
    /// </summary>
    public static int ITEMS_PER_PAGE = 8;

    /// <summary>
    /// Hash of the account id and followed ids from the last friend check; a different hash clears
    /// all friend data.
    /// </summary>
    int friendsCRC;
    /// <summary>
    /// Set by Init to one second past the next daily reset hour; once SyncUtcNow passes it,
    /// CheckForRefresh rebuilds every cache.
    /// </summary>
    DateTime expireUntil;
    /// <summary>
    /// Last rank to display per audience. It starts from a definition value for All and one page
    /// for Friend, and each server response replaces it with endRank, or -1 when the response has
    /// none.
    /// </summary>
    Dictionary<RankingFriendType, int> endRanking;

    /// <summary>
    /// Audience, then category, then page, then the page's entries. The rank-based lookup treats
    /// pages as zero-based, so ranks 1 to 8 fall on page 0.
    /// </summary>
    Dictionary<RankingFriendType, Dictionary<RankingType, Dictionary<int, List<RankingDataPrototype>>>> dataMap;
    /// <summary>
    /// Own rank delta per audience and category; there is no entry until a server response arrives,
    /// and the stored value may itself be null.
    /// </summary>
    Dictionary<RankingFriendType, Dictionary<RankingType, RankDelta?>> myRankMap;

    public RankingDataSource()
    {
        friendsCRC = -1; //don't ask empty friends
        // Init does not touch this map; only InitForFriend resets the Friend entry.
        endRanking = new Dictionary<RankingFriendType, int>
        {
            {RankingFriendType.All, Def.rankingDefinition.basicDisplayRanking },
            { RankingFriendType.Friend, RankingDataSource.ITEMS_PER_PAGE }
        };

        dataMap = new Dictionary<RankingFriendType, Dictionary<RankingType, Dictionary<int, List<RankingDataPrototype>>>>();
        myRankMap = new Dictionary<RankingFriendType, Dictionary<RankingType, RankDelta?>>();
    }

    public void Init()
    {
        expireUntil = Util.GetNextDtmFromFixedHour(Def.generalDefinition.dailyInitHour).AddSeconds(1); //to avoid zero second

        // Replaces the maps for every audience and category with empty ones, which drops all
        // cached pages and rank deltas.
        for (int friendTypeIdx = 0; friendTypeIdx < (int)RankingFriendType.Count; ++friendTypeIdx)
        {
            dataMap[(RankingFriendType)friendTypeIdx] = new Dictionary<RankingType, Dictionary<int, List<RankingDataPrototype>>>();
            myRankMap[(RankingFriendType)friendTypeIdx] = new Dictionary<RankingType, RankDelta?>();
            for (int typeIdx = 0; typeIdx < (int)RankingType.Count; ++typeIdx)
            {
                dataMap[(RankingFriendType)friendTypeIdx][(RankingType)typeIdx] = new Dictionary<int, List<RankingDataPrototype>>();
            }
        }
    }

    void InitForFriend()
    {
        // Clears only friend-side state, so cached All rankings survive a change of followed
        // friends.
        this.endRanking[RankingFriendType.Friend] = RankingDataSource.ITEMS_PER_PAGE;
        this.myRankMap[RankingFriendType.Friend].Clear();
        for (int typeIdx = 0; typeIdx < (int)RankingType.Count; ++typeIdx)
        {
            dataMap[RankingFriendType.Friend][(RankingType)typeIdx].Clear();
        }
    }

    void CheckForRefresh()
    {
        // Until Init has run, expireUntil holds DateTime's default minimum, so the first call here
        // runs Init.
        if (expireUntil < Util.SyncUtcNow)
            Init();
    }

    void CheckForRefreshFriend()
    {
        // The fingerprint is the account id followed by each followed id, in order, so a reordered
        // list also counts as a change. Phone contacts are not part of it, although the server
        // request includes them.
        StringBuilder sb = new StringBuilder(GameData.Account.id);
        foreach(CFriend friend in GameData.Followings)
        {
            sb.Append(friend.id);
        }
        int newHash = sb.ToString().GetHashCode();
        if (friendsCRC != newHash)
        {
            InitForFriend();
        }
        friendsCRC = newHash;
    }

    RankDelta? GetMyRank(RankingFriendType rankingFriendType, RankingType rankingType)
    {
        // A missing key and a stored null both give null.
        if (!myRankMap[rankingFriendType].ContainsKey(rankingType) || !myRankMap[rankingFriendType][rankingType].HasValue)
            return null;
        return myRankMap[rankingFriendType][rankingType].Value;
    }

    public bool HasRankingData(RankingFriendType rankingFriendType, RankingType rankingType, int page)
    {
        if(rankingFriendType == RankingFriendType.Friend)
            CheckForRefreshFriend();

        // Empty pages count as missing here. This check does not run the daily expiry check that
        // GetRankingData does.
        return dataMap[rankingFriendType][rankingType].ContainsKey(page) && !dataMap[rankingFriendType][rankingType][page].IsNullOrEmpty();
    }

    public void GetRankingData(RankingFriendType rankingFriendType, RankingType rankingType, int page, Action<RankDelta?, List<RankingDataPrototype>> callback, Action<ErrorCode> onErrorCallback)
    {
        CheckForRefresh();
        if (rankingFriendType == RankingFriendType.Friend)
            CheckForRefreshFriend();

        // A cached page is returned even when it is empty, unlike the HasRankingData test.
        if (dataMap[rankingFriendType][rankingType].ContainsKey(page))
        {
            callback(GetMyRank(rankingFriendType, rankingType), dataMap[rankingFriendType][rankingType][page]);
            return;
        }

        // The fetch runs as a coroutine on the global singleton, so the callback arrives on a
        // later frame, after this method has returned.
        MonoSingleton<GlobalSingleton>.instance.StartCoroutine(GetRankingDataFromServer(rankingFriendType, rankingType, page, callback, onErrorCallback));
    }

    IEnumerator GetRankingDataFromServer(RankingFriendType rankingFriendType, RankingType rankingType, int page, Action<RankDelta?, List<RankingDataPrototype>> callback, Action<ErrorCode> onError)
    {
        List<string> friendAccountIds = null;
        // The friend request lists the player's own id, each followed id, and the account id of
        // each contact whose id is non-empty. Duplicates are not removed. For All the list stays
        // null.
        if (rankingFriendType == RankingFriendType.Friend)
        {
            friendAccountIds = new List<string>() { GameData.Account.id };
            foreach (CFriend friend in GameData.Followings)
            {
                friendAccountIds.Add(friend.id);
            }
            foreach(AuthProvider.Contact contact in PhoneInterface.authProvider.contacts)
            {
                if(!contact.id.IsNullOrEmpty())
                {
                    friendAccountIds.Add(contact.GetAccountId());
                }
            }
        }

        Packet.RankingGet packet = new Packet.RankingGet(rankingType, page, friendAccountIds);
        yield return packet.SendAwait(true);
        // Only NotExistsRankingData goes to onError; any other code falls through and reads
        // packet.response.
        if (packet.errorCode == ErrorCode.NotExistsRankingData)
        {
            onError.CallIfNotNull(packet.errorCode);
            yield break;
        }

        var myRankDelta = packet.response.myRankDelta;
        var rankingData = packet.response.rankingData;

        dataMap[rankingFriendType][rankingType][page] = rankingData;
        myRankMap[rankingFriendType][rankingType] = myRankDelta;

        // One end rank is kept per audience, so every category fetch overwrites the value for the
        // others.
        endRanking[rankingFriendType] = packet.response.endRank.HasValue ? packet.response.endRank.Value : -1;

        callback(GetMyRank(rankingFriendType, rankingType), dataMap[rankingFriendType][rankingType][page]);
    }

    public RankingDataPrototype GetRankingDataPrototype(RankingFriendType rankingFriendType, RankingType rankingType, int rank)
    {
        // Ranks are 1-based: with 8 per page, rank 8 gives page 0 and idx 7, and rank 9 gives page
        // 1 and idx 0.
        int page = (rank - 1) / ITEMS_PER_PAGE;
        int idx = (rank - 1) % ITEMS_PER_PAGE;
        return GetRankingDataPrototype(rankingFriendType, rankingType, page, idx);
    }

    public RankingDataPrototype GetRankingDataPrototype(RankingFriendType rankingFriendType, RankingType rankingType, int page, int idx)
    {
        // Throws if the page has not been fetched yet or idx is past the page's end.
        return dataMap[rankingFriendType][rankingType][page][idx];
    }

    public int GetEndRanking(RankingFriendType rankingFriendType)
    {
        return endRanking[rankingFriendType];
    }
}
