/*
 * Holds one appraisal result: an object id, the assessor, the ranked participant list and the set
 * of account ids that have already taken their reward. GetGrade maps a participant's position to a
 * grade. The creation time is derived from the object id and cached on first use.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// appraised에서 넘긴 데이터다.
// 'id' is objectId type of string. if we want to get ServerTime, use this with expression.
public class CPictorialAppraisal
{
    public class AppraisedPictorialInfo
    {
        public string accountId;
        public string aUrl;
        public Gender gender;
        public int index;
        public string fileKey;
        public int reportCnt;

        public AppraisedPictorialInfo()
        { }
        public AppraisedPictorialInfo(string accountId, Gender gender, int index, string fileKey, string aUrl)
        {
            this.accountId = accountId;
            this.gender = gender;
            this.index= index;
            this.fileKey = fileKey;
            this.aUrl = aUrl;
        }
    }

    public string id;
    public string assessor; // appraised assessor's Id
    public List<AppraisedPictorialInfo> participants;  // Pictorials informations
    public HashSet<string> rewardGetIds;

    DateTime createdTime = DateTime.MinValue;
    public int GetGrade(string id)
    {
        // The position is the first index whose accountId matches, and an absent id leaves it at
        // participants.Count. Position 0 gives 1, 1 gives 2, 2 or 3 give 3, 4 to 7 give 5, and 8
        // or more give the position plus one, so 9 gives 10.
        int playerRank = 0;
        for (; playerRank < participants.Count; playerRank++)
        {
            if (participants[playerRank].accountId == id)
            {
                break;
            }
        }

        if (2 <= playerRank && playerRank <= 3)
            return 3;
        else if (4 <= playerRank && playerRank <= 7)
            return 5;

        return playerRank + 1;
    }

    public DateTime GetCreatedTime()
    {
        // DateTime.MinValue marks the cache as empty.
        if (createdTime == DateTime.MinValue)
        {
            createdTime = Util.GetDateFromObjectId(id);
        }

        return createdTime;
    }

    public bool CheckAlreadyGetReward(string accountId)
    {
        // A null set means no account has taken the reward yet.
        if (rewardGetIds == null)
        {
            return false;
        }
        else
        {
            return rewardGetIds.Contains(accountId);
        }
    }
}
