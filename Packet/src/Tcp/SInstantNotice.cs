/*
 * Shows an admin instant notice by passing its text to AdminNoticeManager.
 */
namespace Tcp
{
	public class SInstantNotice : ServerPacket
	{
        public string msg;

        public SInstantNotice()
        {
		}

		public override void OnReceive()
		{
			AdminNoticeManager.Instance.SetInstantNotice(msg);
		}
	}
}
