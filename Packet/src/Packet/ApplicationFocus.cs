/*
 * Reports application focus changes, and when focus is lost, flags a forced visit log if a day
 * boundary has passed since the previous focus packet.
 */
using System;

namespace Packet {
	public class ApplicationFocus : Packet<ApplicationFocus.SendData, ApplicationFocus.ReceiveData> {
		/// <summary>
		/// Shared by all instances; it starts at class load time and is reset by every
		/// construction.
		/// </summary>
		private static DateTime lastSentDtm = DateTime.UtcNow;

		public ApplicationFocus(bool focusStatus) : base(false, new SendData() {
			focusStatus = focusStatus
		}, false, false) {
			if (focusStatus == false)
			{
				// True when Util.GetDayDiffBasedOnZeroKST counts at least one day between the last
				// packet and now.
				sendData.forceVisitLog = Util.GetDayDiffBasedOnZeroKST(lastSentDtm, Util.SyncUtcNow) > 0 ;
			}
			// Updated whether focus is gained or lost, so the next loss of focus measures from
			// this packet.
			lastSentDtm = Util.SyncUtcNow;
		}
		protected override void OnResponse(ReceiveData data)
		{
		}

		public class SendData : SendDataBase
		{
			public bool focusStatus;
			public bool forceVisitLog;
		}
		public class ReceiveData : ReceiveDataBase
		{

		}
	}
}
