using System.Collections.Generic;

// Where a contest game room stands, sent by the server for a resync.
public class GameRoomStatePrototype
{
	public class StageEndInfo
	{
		public List<string> resultRankList;
		public Dictionary<string, int> maxRanks;
	}

	public CContestGameRoom gameRoom;
	public List<string> currentMatchPlayer;
	/// <summary>
	/// A nullable value; check HasValue before reading it.
	/// </summary>
	public TournamentStatePrototype? tournamentInfo;
	public StageEndInfo stageEndInfo;
}
