/*
 * One shared instance is reached through Singleton and holds the applied schedule, its hourly
 * expiry, the playing flag and the current game room. Most methods only pass their arguments to
 * the matching static event through CallIfNotNull and store nothing. StartContestLoading and
 * StartFinalElection also change the room before they notify anyone. Because the events are
 * static, a listener stays attached across rooms until it removes itself. OnLeaveRoom resets only
 * the per-room state.
 */
using System;
using System.Collections.Generic;

// State of the running contest; the Tcp pushes hand their data here and the contest panel listens through the static events.
public class ContestGameData
{
	public static Action<CContestGameRoom> OnStartContestLoadingEvent;
	public static Action<Dictionary<string, int>> OnNextRoundEvent;
	public static Action<DateTime> OnStartDecisionMakingEvent;
	public static Action<Dictionary<string, int>, List<string>> OnDecisionMakingResultEvent;
	public static Action<List<string>, Dictionary<string, int>> OnEndStageEvent;
	public static Action<string, int> OnOtherUserDecisionMakingEvent;
	public static Action<CContestGameRoom.Member> OnJoinOtherUserEvent;
	public static Action<string, bool> OnLeaveOtherUserEvent;
	public static Action<GameRoomStatePrototype> OnGameRoomSyncEvent;
	public static Action<string, string> OnChatRecvEvent;
	public static Action<string, string> OnEmotionRecvEvent;
	public static Action OnKickUserEvent;
	public static Action<List<CContestGameRoom.Member>> OnGameRoomSyncPlayersEvent;
	public static Action OnGameRoomShowFirstRoundInfoEvent;
	public static Action OnGameRoomPauseEvent;
	public static Action OnGameRoomResumeEvent;

	public static ContestGameData instance
	{
		get { return Singleton<ContestGameData>.instance; }
	}

	/// <summary>
	/// This stays null until LoadCurrentContestInfo runs, and CurrentTasteCatchKey returns null in
	/// that case.
	/// </summary>
	public CContestDefinition.ContestScheduleDetailInnerPrototype Proto { get; set; }
	public DateTime ContestExpireDtm { get; set; }
	public bool IsPlaying { get; set; }
	public CContestGameRoom GameRoom { get; private set; }

	public string CurrentTasteCatchKey
	{
		get { return Proto == null ? null : Proto.tasteCatch; }
	}

	/// <summary>
	/// The gender comes from the player's own character, not from the room or the contest.
	/// </summary>
	public string CurrentTasteCatchGender
	{
		get { return GameData.Character.gender.ToString(); }
	}

	// contests run by the hour: the one applied at appliedDtm ends at the next full hour
	public void LoadCurrentContestInfo(DateTime appliedDtm)
	{
		Proto = Def.contestDefinition.GetCurrentAppliedContestInfo(appliedDtm);
		// For example, a contest applied at 14:37 trims to 14:00 and expires at 15:00.
		ContestExpireDtm = appliedDtm.TrimDate(ExtensionMethods.DateTimePrecision.Hour).AddHours(1);
	}

	public void UpdateGameRoom(CContestGameRoom gameRoom)
	{
		GameRoom = gameRoom;
	}

	public void OnLeaveRoom()
	{
		IsPlaying = false;
		// The static event handlers stay attached; only IsPlaying and GameRoom are cleared.
		GameRoom = null;
	}

	public void StartContestLoading(CContestGameRoom gameRoom)
	{
		// The room is stored, set to Loading and told to start before the event fires, so
		// listeners see a room that is already loading.
		UpdateGameRoom(gameRoom);
		gameRoom.state = CContestGameRoom.State.Loading;
		gameRoom.OnStartContestLoading();
		OnStartContestLoadingEvent.CallIfNotNull(gameRoom);
	}

	public void StartFinalElection()
	{
		// With no room, before UpdateGameRoom or after OnLeaveRoom, the call is ignored.
		if (GameRoom != null)
		{
			GameRoom.panelState = CContestGameRoom.PanelState.FinalElection;
			GameRoom.OnStartFinalElection();
		}
	}

	public void OnGameRoomShowFirstRoundInfo()
	{
		OnGameRoomShowFirstRoundInfoEvent.CallIfNotNull();
	}

	public void OnGameRoomSync(GameRoomStatePrototype roomState)
	{
		OnGameRoomSyncEvent.CallIfNotNull(roomState);
	}

	public void OnGameRoomSyncPlayers(List<CContestGameRoom.Member> players)
	{
		OnGameRoomSyncPlayersEvent.CallIfNotNull(players);
	}

	public void JoinOtherUser(CContestGameRoom.Member player)
	{
		OnJoinOtherUserEvent.CallIfNotNull(player);
	}

	public void LeaveOtherUser(string accountId, bool userRemove)
	{
		OnLeaveOtherUserEvent.CallIfNotNull(accountId, userRemove);
	}

	/// <summary>
	/// The NPC choices reach the listeners unchanged; this class keeps no copy.
	/// </summary>
	public void NextRound(Dictionary<string, int> npcChoiceMap)
	{
		OnNextRoundEvent.CallIfNotNull(npcChoiceMap);
	}

	public void OnStartDecisionMaking(DateTime endDtm)
	{
		OnStartDecisionMakingEvent.CallIfNotNull(endDtm);
	}

	public void OtherUserDecisionMaking(string accountId, int choice)
	{
		OnOtherUserDecisionMakingEvent.CallIfNotNull(accountId, choice);
	}

	/// <summary>
	/// The choices and the next player ids go straight to the panel; GameRoom is not updated here.
	/// </summary>
	public void OnDecisionMakingResult(Dictionary<string, int> choiceMap, List<string> nextPlayerIds)
	{
		OnDecisionMakingResultEvent.CallIfNotNull(choiceMap, nextPlayerIds);
	}

	public void EndStage(List<string> resultRankList, Dictionary<string, int> maxRanks)
	{
		OnEndStageEvent.CallIfNotNull(resultRankList, maxRanks);
	}

	public void OnChatRecv(string accountId, string msg)
	{
		OnChatRecvEvent.CallIfNotNull(accountId, msg);
	}

	public void OnEmotionRecv(string accountId, string name)
	{
		OnEmotionRecvEvent.CallIfNotNull(accountId, name);
	}

	public void OnKickUser()
	{
		OnKickUserEvent.CallIfNotNull();
	}
}
