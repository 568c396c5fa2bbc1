// Stand-in for the game server's refusals: a packet answered with the game's error code instead of data.
using System;

namespace GameServer
{
	public sealed class Refusal : Exception
	{
		// ErrorCode.RewardNotExist: nothing to claim, or claimed already
		public const int RewardNotExist = 3;
		// short of an asset, a ticket or energy: the game's ErrorCode names no such code, its ErrorHandler shows the number
		public const int NotEnough = 100;

		public readonly int errorCode;

		public Refusal(int errorCode, string message) : base(message)
		{
			this.errorCode = errorCode;
		}
	}
}
