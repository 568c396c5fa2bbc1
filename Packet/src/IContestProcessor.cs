/*
 * The interface lists the contest events the panel forwards (chat, choices, emotions, leaving,
 * load done and countdown end) along with player sync, rank, pause and ping hooks. Each
 * implementer decides what every call does.
 */
using System;
using System.Collections.Generic;

// How ContestFinalElectionPanel plays a contest: against the server (NormalContestProcessor) or locally (TutorialContestProcessor).
public interface IContestProcessor
{
	void OnChat(string msg);
	void OnDecisionMaking(int select);
	void OnEmotion(string name);
	void OnGameRoomLeave();
	void OnGameRoomLoadDone();
	void OnWaitingTimeReachZero();
	void SetPlayerInfo(List<CContestGameRoom.Member> players);
	void RegisterPauseResumeCallbacks();
	void UnregisterPauseResumeCallbacks();
	void PlayerIconSync(List<CContestGameRoom.Member> players);
	void OnClickRewardPopupFinish();
	void UpdateMaxRank(int rank);
	DateTime GetRoomStartDtm(DateTime createdDtm);
	void SPingCheck();
}
