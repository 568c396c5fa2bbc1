public static class Jam_game
{
	/// <summary>
	/// Maps play-type names onto NpcAniSeqType values.
	/// </summary>
	public static class EmotionPlayType
	{
		// a blended play shows a single animation, as NpcAniSeqType.rnd does
		public const NpcAniSeqType BLEND = NpcAniSeqType.rnd;
	}
}
