/// <summary>
/// Five named values for the type of an NPC animation sequence.
/// </summary>
public enum NpcAniSeqType
{
	rnd,
	seq,
	loop,
	rndLoop,
	rndLoop1,
}
