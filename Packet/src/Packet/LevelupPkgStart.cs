/*
 * Asks the server to start a level-up package for an in-app purchase id, blocking input while it
 * waits. The reply's package info replaces the account's, and then the join is logged.
 */
namespace Packet
{
	public class LevelupPkgStart : Packet<LevelupPkgStart.SendData, LevelupPkgStart.ReceiveData>
	{
		public LevelupPkgStart(string iapId)
			: base(useBusyCursor: true, sendData: new SendData { iapId = iapId })
		{ }

		protected override void OnResponse(ReceiveData data)
		{
			GameData.Account.mLevelupPkgInfo = data.mLevelupPkgInfo;

			PhoneInterface.logProvider.LogLevelupPkgJoin();
		}

		public class SendData : SendDataBase
		{
			public string iapId;
		}

		public class ReceiveData : ReceiveDataBase
		{
			public LevelupPkgInfo mLevelupPkgInfo;
		}
	}
}
