/*
 * Messenger data types: message counts, reward attachments and single chat lines. A talk element
 * may carry a CMessengerRewardInfo, whose expiry and received flag decide whether the reward can
 * still be claimed. The static builders create elements for plain text, for pending server rewards
 * and for rewards already granted locally.
 */
using UnityEngine;
using System;

public class CMessengerCntInfo {
	public int cnt { get; set; } 		// (int32) 메시지 갯수
	public long lastMsgTime { get; set; } 	// (datetime) 마지막 수신시간 
}

public class CMessengerRewardInfo {
	public string id;
	public string allMailId;
	public int seltariaId; // patipi message id
	public CReward reward;
	public long expireAt;
	public bool isReceived;
	
	public string GetIdForNoti() {
		// Picks the first usable id: allMailId if set, else id if set, else seltariaId as text.
		return !string.IsNullOrEmpty(this.allMailId) ? allMailId : string.IsNullOrEmpty(id) ? seltariaId.ToString() : id;
	}
	
	public string GetIdForReceiveReward() {
		// A seltariaId of 1 or more takes priority over id here, and a value of 0 or less falls
		// back to id.
		return this.seltariaId < 1 ? id : seltariaId.ToString();
	}

	public bool IsSeltariaGift() {
		return this.seltariaId > 0;
	}
	
	public bool IsExpired() {
		// An expireAt below 1 means the reward never expires.
		if (this.expireAt < 1) {
			return false;
		}
		DateTime expire = Util.JavaScriptTimestampToDateTime(this.expireAt);
		return expire < Util.SyncUtcNow;
	}
	
	public bool IsReceivable() {
		if (this.isReceived) {
			return false;
		}
		return !this.IsExpired();
	}
}

public class CMessengerTalkElem : IComparable<CMessengerTalkElem> {
	public int talkListId { get; set; } 	// (int32) 메신저 데이타의 token을 key로 사용
	
	public long time { get; set; } 			// (Datetime) 발신 날짜
	
	public string speaker { get; set; } 		// (String) 말한 사람의 아이디
	
	public string msg { get; set; } 			// (String) 메시지
	
	public CMessengerRewardInfo rewardInfo { get; set; } 	// 메시지에 레이블된 보상정보 


	/// <summary>
	/// Orders by send time ascending, oldest first.
	/// </summary>
	public int CompareTo(CMessengerTalkElem other) {
		return this.time.CompareTo(other.time);
	}
	
	public bool IsRewardReceivable() {
		if (rewardInfo == null) {
			return false;
		}
		return rewardInfo.IsReceivable();
	}
	
	public bool IsSeltariaGift() {
		if (rewardInfo == null) {
			return false;
		}
		return rewardInfo.IsSeltariaGift();
	}
	
	public bool IsMe() {
		return speaker == GameData.Account.id;
	}
	
	/// <summary>
	/// Copies only the reward info and leaves the text, speaker and time untouched.
	/// </summary>
	public void Set(CMessengerTalkElem elem) {
		rewardInfo = elem.rewardInfo;
	}
	
	public static CMessengerTalkElem MakeForNormalElem(string speaker, string msg) {
		CMessengerTalkElem talkElem = new CMessengerTalkElem() {
			speaker = speaker,
			msg = msg,
			time = Util.GetCurrentJavascriptTimestamp()
		};
		return talkElem;
	}

	public static CMessengerTalkElem MakeFromRemainReward(CRemainMessengerReward remainReward) {
		CMessengerRewardInfo rewardInfo = new CMessengerRewardInfo();
		rewardInfo.id = remainReward.id;
		rewardInfo.allMailId = remainReward.allMailId;
		rewardInfo.seltariaId = remainReward.seltariaId;
		rewardInfo.expireAt = remainReward.expireAt;
		rewardInfo.reward = remainReward.reward;
		// Pending server rewards start unclaimed, so IsRewardReceivable stays true until they
		// expire.
		rewardInfo.isReceived = false;
		CMessengerTalkElem talkElem = new CMessengerTalkElem() {
			speaker = remainReward.fromAccountId,
			time = remainReward.time,
			msg = remainReward.msg,
			rewardInfo = rewardInfo
		};
		return talkElem;
	}
	
	public static CMessengerTalkElem MakeForRewardElem(string speaker, string msg, CReward reward) {
		CMessengerRewardInfo rewardInfo = new CMessengerRewardInfo();
		rewardInfo.reward = reward;
		rewardInfo.id = "dummyId";
		// Marked as received, so the element shows the reward but never offers to claim it.
		rewardInfo.isReceived = true;
		
		CMessengerTalkElem talkElem = new CMessengerTalkElem() {
			speaker = speaker,
			time = Util.GetCurrentJavascriptTimestamp(),
			msg = msg,
			rewardInfo = rewardInfo
		};
		return talkElem;
	}
}
