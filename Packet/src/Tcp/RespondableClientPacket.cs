/*
 * Send stores the caller's callbacks and passes OnReply to TcpServer.Send, keeping the returned
 * seq so CancelPacketProcess can drop that handler. With error code 0, the data is deserialized
 * into R and goes first to the subclass's OnResponse and then to the caller. For other codes,
 * onError can claim the error by returning true; otherwise ErrorHandler gets it.
 */
using System;

namespace Tcp
{
	// A client packet the server answers with the same name and seq; its public fields are the payload.
	public abstract class RespondableClientPacket<R> : IRespondableClientPacket where R : ReceiveDataBase
	{
		private int seq;
		private Action<R> onResponse;
		private Func<ErrorCode, string, bool> onError;

		protected abstract void OnResponse(R data);

		public void Send(Action<R> onResponse = null, Func<ErrorCode, string, bool> onError = null)
		{
			this.onResponse = onResponse;
			this.onError = onError;
			seq = TcpServer.Send(this, OnReply);
		}

		public void CancelPacketProcess()
		{
			TcpServer.CancelReply(seq);
		}

		private void OnReply(ErrorCode errorCode, string errorMessage, string data)
		{
			if (errorCode == 0)
			{
				R receiveData = JsonMapper.Deserialize<R>(data);
				OnResponse(receiveData);
				onResponse.CallIfNotNull(receiveData);
			}
			else if (onError == null || !onError(errorCode, errorMessage))
			{
				MonoSingleton<ErrorHandler>.instance.OnError(errorCode, errorMessage, null);
			}
		}
	}
}
