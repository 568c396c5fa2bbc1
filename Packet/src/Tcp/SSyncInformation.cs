/*
 * Syncs the account's assets from the server copy and refreshes the status bar; a packet with a
 * null account is ignored.
 */
using System.Collections.Generic;

namespace Tcp
{
	public class SSyncInformation : ServerPacket
	{
         public CAccount account;
        public List<CCharacter> characters;

        public SSyncInformation()
		{
		}

		public override void OnReceive()
		{
			if(account != null)
			{
				GameData.Account.SyncAssets(account);
				UI.instance.statusBar.Refresh();
			}
		}
	}
}
