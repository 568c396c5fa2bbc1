/*
 * Answers a server ping with CPingAck, limited by a static timestamp to one ack per three seconds,
 * then runs the optional onSPingReceived hook.
 */
using System;

namespace Tcp
{
	public class SPing : ServerPacket {
		public static Action onSPingReceived = null;
		static DateTime lastAckSended;

		public SPing()
		{
		}

		public override void OnReceive()
		{
			// An ack goes out only once more than three seconds have passed; for example, pings 1
			// s apart get an ack on every fourth ping.
			if(lastAckSended.IsNull() || (DateTime.UtcNow - lastAckSended).TotalSeconds > 3) {
				new CPingAck().Send();
				lastAckSended = DateTime.UtcNow;
			}

			onSPingReceived.CallIfNotNull();
		}
	}
}
