using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 오디션 마이 정보
/// </summary>
public struct CAuditionInfo
{
    //오디션의 키 입니다. 이게 다를 경우 오디션 캐릭터별 점수, 최고 의상, 순위등은 만료 처리 되어야 합니다.
    public int dayKey;
    
    //캐릭터 별로 그 오디션의 스코어를 저장하고 있습니다. 미리 저장해놔서 어떤 선택을 하던 바로 반영 될 수 있도록
    public Dictionary<string, int> adScore;
    
    //각 오디션별 순위.
    public long adRank;
    
    //오디션 캐릭터별 베스트의상.
    public Dictionary<string, List<string>> adBC;

    //오디션 캐릭터별 본 의상으로 저장하지 않았지만 착용한 의상
    public Dictionary<string, List<string>> adAWC;
    
    //전체 참여유저
    public long adTotalUserCnt;
    
    //오디션의 결과 보고에 대한 연출을 1회만 하고 보고 넘어가기 위해 기록 해 두는 곳.
    public List<CAuditionRecord> auditionRecords;


    /// <summary>
    /// 오디션의 결과 정보에서 갱신된 정보만 대입하여 캐릭터 정보에 저장
    /// </summary>
    public void SetMyAuditionInfo(int dayKey , Dictionary<string , int> adScore , long adRank , Dictionary<string , List<string>> adBC , Dictionary<string , List<string>> adAWC , long adTotalUserCnt , List<CAuditionRecord> auditionRecords)
    {
        // The dictionaries and list are stored by reference, not copied, so later updates change
        // the caller's objects too.
        this.dayKey = dayKey;
        this.adScore = adScore;
        this.adRank = adRank;
        this.adBC = adBC;
        this.adAWC = adAWC;
        this.adTotalUserCnt = adTotalUserCnt;

        this.auditionRecords = auditionRecords;
    }

    /// <summary>
    /// 오디션 곡 플레이 마다 어떤 의상을 착용했었는지 작성. 보유 하지 않은 경우에도 저장 함.
    /// </summary>
    public void UpdateAuditionAlreadyWearCostumes(List<string> addCostumes)
    {
        if ( adAWC == null)
            adAWC = new Dictionary<string , List<string>>();

        // Entries are keyed by the current character. Duplicates are kept because AddRange does
        // not check for existing costumes.
        if ( !adAWC.ContainsKey(GameData.Character.id) )
            adAWC[GameData.Character.id] = new List<string>();

        adAWC[GameData.Character.id].AddRange(addCostumes);
    }

    /// <summary>
    /// 플레이 후 오디션 정보 갱신
    /// </summary>
    public void UpdateAuditionInfo(int score , long rank , List<string> adBC , long adtotalUserCnt)
    {
        if ( this.adScore == null)
            this.adScore = new Dictionary<string , int>();

        // Seeded with zero so the += below works on the character's first play.
        if (!this.adScore.ContainsKey(GameData.Character.id))
            this.adScore[GameData.Character.id] = 0;

        if ( this.adBC == null)
            this.adBC = new Dictionary<string , List<string>>();

        // Score accumulates across plays, while the best costume list, rank and total user count
        // are replaced.
        this.adScore[GameData.Character.id] += score;
        this.adBC[GameData.Character.id] = adBC;
        this.adRank = rank;
        this.adTotalUserCnt = adtotalUserCnt;
    }

    /// <summary>
    /// 글로벌 오디션의 경우 매일 집계 정보가 새로 바뀌기 때문에 혹시 모를 계절 점프 처리를 한 번 더 한다.
    /// </summary>
    public long GetMyAuditionRank()
    {
        // The expiry check runs first, so a rank left from an older dayKey comes back as -1.
        CheckMyAuditionInfoExpire();
        return adRank;
    }

    /// <summary>
    /// 오디션 순위를 획득
    /// </summary>
    public string GetMyAuditionRankString()
    {
        long rank = GetMyAuditionRank();
        // Any negative rank, including the -1 set on expiry, shows as no rank.
        if (rank < 0)
            return ST.Get("noRank");
        else
            return string.Format(ST.Get("formatContestRankText"), rank);
    }

    /// <summary>
    /// 글로벌 오디션의 경우 매일 집계 정보가 새로 바뀌기 때문에 혹시 모를 계절 점프 처리를 한 번 더 한다.
    /// </summary>
    /// <param name="characterId">캐릭터 아이디</param>
    public int GetMyAuditionScore( string characterId)
    {
        CheckMyAuditionInfoExpire();
        if (this.adScore == null || !this.adScore.ContainsKey(characterId))
            return 0;

        return this.adScore[characterId];
    }

    /// <summary>
    /// 글로벌 오디션의 경우 매일 집계 정보가 새로 바뀌기 때문에 혹시 모를 계절 점프 처리를 한 번 더 한다.
    /// </summary>
    /// <param name="characterId">캐릭터 아이디</param>
    public List<string> GetMyAuditionBestCostumeList( string characterId)
    {
        CheckMyAuditionInfoExpire();
        if (this.adBC == null || !this.adBC.ContainsKey(characterId))
            return new List<string>();

        // The stored list itself is returned, so changes made by the caller alter this info.
        return this.adBC[characterId];
    }

    /// <summary>
    /// 글로벌 오디션의 경우 매일 집계 정보가 새로 바뀌기 때문에 혹시 모를 계절 점프 처리를 한 번 더 한다.
    /// </summary>
    /// <param name="characterId">캐릭터 아이디</param>
    public List<string> GetMyAuditionAlreadyWearCostumeList( string characterId)
    {
        CheckMyAuditionInfoExpire();
        if (this.adAWC == null || !this.adAWC.ContainsKey(characterId))
            return new List<string>();

        return this.adAWC[characterId];
    }


    /// <summary>
    /// 계절이 변경되는 경우 오디션 정보를 만료 처리 하기 위한 코드.
    /// </summary>
    private void CheckMyAuditionInfoExpire()
    {
        // On a dayKey mismatch, per-character data is cleared and rank becomes -1. adTotalUserCnt
        // and auditionRecords are kept. Because this is a struct, the reset only affects the
        // instance it runs on, even when reached through a getter.
        if ( Def.auditionDefinition.GetDayKeyByAdId(Def.auditionDefinition.GetCurrentAuditionId()) != dayKey)
        {
            dayKey = Def.auditionDefinition.GetDayKeyByAdId(Def.auditionDefinition.GetCurrentAuditionId());
            adScore = new Dictionary<string , int>();
            adRank = -1;
            adBC = new Dictionary<string , List<string>>();
            adAWC = new Dictionary<string, List<string>>();
        }
    }

    public bool CanReceiveAuditionRewards()
    {
		// auditionRecords must not be null. A record with rewards counts as unclaimed.
		for (int i = 0; i < auditionRecords.Count; ++i)
		{
			if (!auditionRecords[i].rewards.IsNullOrEmpty())
				return true;
		}

        return false;
    }

    public List<string> GetRecordRewardReceivableIds()
    {
		var idList = new List<string>();
		for (int i = 0; i < auditionRecords.Count; ++i)
		{
			if (!auditionRecords[i].rewards.IsNullOrEmpty())
				idList.Add(auditionRecords[i].id);
		}

		return idList;
	}

    public void RemoveRecordRewards(List<string> ids)
    {
		for (int i = 0; i < auditionRecords.Count; ++i)
		{
			// Rewards are cleared in place, so the record stays in the list but no longer counts
			// as receivable.
			if (ids.Contains(auditionRecords[i].id))
				auditionRecords[i].rewards.Clear();
		}
    }
}
