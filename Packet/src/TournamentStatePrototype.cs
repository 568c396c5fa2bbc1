using System.Collections.Generic;

// The tournament board: which player stands on which board position, and the last round played.
public struct TournamentStatePrototype
{
	public int lastEndRound;
	/// <summary>
	/// Keyed by board position, with the player's id as the value.
	/// </summary>
	public Dictionary<int, string> positionPlayerIdMap;
}
