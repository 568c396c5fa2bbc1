/*
 * Base of the request classes. Send serializes sendData to JSON and posts it to the API url named
 * after the concrete class, adding the session header when one exists, and a thread-pool task
 * awaits the reply text. OnReply parses the envelope, syncs server time and applies a top-level
 * mission map, then calls OnResponse and the success callback; a failure goes to the error
 * callback or to ErrorHandler. Static members exist once per TSend/TReceive pair, so each packet
 * class has its own client and modal counter.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Packet
{
	// An HTTP request: POST {apiUrl}/{class name} with sendData as JSON; the reply comes back on the main thread.
	public abstract class Packet<TSend, TReceive> : IPacket where TSend : SendDataBase where TReceive : ReceiveDataBase
	{
		/// <summary>
		/// Has a 30-second timeout; a timeout throws inside the task and is reported as
		/// NetworkError.
		/// </summary>
		private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

		// modal packets in flight, and whether they blocked the input
		private static int modalCount;
		/// <summary>
		/// Set only when this counter did the blocking, so EndModal never lifts a block placed
		/// elsewhere.
		/// </summary>
		private static bool modalBlocked;

		public TSend sendData;
		public TReceive response { get; private set; }
		public ErrorCode errorCode { get; private set; }

		protected readonly bool association;
		protected readonly bool encrypt;
		private readonly bool doModal;

		private Action<TReceive> onSuccess;
		private Func<ErrorCode, string, bool> onError;
		/// <summary>
		/// True from Send until the first reply or cancel; any reply arriving after that is
		/// dropped.
		/// </summary>
		private bool waiting;

		protected Packet(bool association, TSend sendData, bool encrypt = false, bool doModal = true)
		{
			this.association = association;
			this.sendData = sendData;
			this.encrypt = encrypt;
			this.doModal = doModal;
		}

		protected Packet(TSend sendData, bool useBusyCursor = false) : this(false, sendData, false, useBusyCursor)
		{
		}

		protected abstract void OnResponse(TReceive data);

		public void Send(Action<TReceive> onSuccess = null, Func<ErrorCode, string, bool> onError = null)
		{
			this.onSuccess = onSuccess;
			this.onError = onError;
			response = null;
			errorCode = ErrorCode.None;
			waiting = true;
			if (doModal)
			{
				BeginModal();
			}
			PhoneInterface.logProvider.Log(sendData);

			var request = new HttpRequestMessage(HttpMethod.Post, HttpServer.GetApiURL(GetType().Name));
			request.Content = new StringContent(JsonMapper.Serialize(sendData), Encoding.UTF8, "application/json");
			string sessionId = HttpServer.sessionId;
			if (!string.IsNullOrEmpty(sessionId))
			{
				request.Headers.Add("X-Session", sessionId);
			}

			Task.Run(async () =>
			{
				string text = null;
				string failure = null;
				try
				{
					using (HttpResponseMessage reply = await client.SendAsync(request))
					{
						text = await reply.Content.ReadAsStringAsync();
					}
				}
				catch (Exception e)
				{
					failure = e.Message;
				}
				// The text or the failure message crosses back to the engine loop, so OnReply
				// never touches game state on the worker thread.
				EngineLoop.Post(() => OnReply(text, failure));
			});
		}

		// Sends and returns something to yield on. handleError: the caller reads errorCode itself, so no error box;
		// otherwise an error shows the box and the wait does not end.
		public Yieldable SendAwait(bool handleError)
		{
			var done = new WaitFrameYieldable();
			Send(r => done.SetDone(), (ec, em) =>
			{
				if (handleError)
				{
					done.SetDone();
				}
				return handleError;
			});
			return done;
		}

		// Drops the reply of the request in flight.
		public void CancelPacketProcess()
		{
			if (waiting)
			{
				Finish();
			}
		}

		private void OnReply(string text, string failure)
		{
			if (!waiting)
			{
				return;
			}
			// Finish runs before parsing, so input is unblocked and the packet counts as done even
			// when the reply turns out to be an error.
			Finish();

			Reply reply = null;
			TReceive data = null;
			if (failure == null)
			{
				try
				{
					reply = JsonMapper.Deserialize<Reply>(text);
					if (reply.errorCode == ErrorCode.None)
					{
						// A missing or null data field becomes an empty object, so TReceive is
						// still built with its defaults, for example Login's myRanking of -1.
						string json = (reply.data == null || reply.data.Type == JTokenType.Null) ? "{}" : reply.data.ToString(Newtonsoft.Json.Formatting.None);
						data = JsonMapper.Deserialize<TReceive>(json);
					}
				}
				catch (Exception e)
				{
					failure = e.Message;
				}
			}

			if (failure != null)
			{
				OnFail(ErrorCode.NetworkError, failure);
				return;
			}

			if (reply.now > 0)
			{
				Util.SetServerTime(reply.now);
			}

			if (reply.errorCode != ErrorCode.None)
			{
				OnFail(reply.errorCode, reply.errorMessage);
				return;
			}

			PhoneInterface.logProvider.Log(data);
			if (reply.missionInfo != null)
			{
				GameData.MissionInfo = reply.missionInfo;
			}
			data.__sendData = sendData;
			// OnResponse runs before response is set and before onSuccess, so success callbacks
			// see GameData already updated.
			OnResponse(data);
			response = data;
			onSuccess.CallIfNotNull(data);
		}

		private void OnFail(ErrorCode ec, string em)
		{
			errorCode = ec;
			if (onError == null || !onError(ec, em))
			{
				MonoSingleton<ErrorHandler>.instance.OnError(ec, em, null);
			}
		}

		private void Finish()
		{
			waiting = false;
			if (doModal)
			{
				EndModal();
			}
		}

		private static void BeginModal()
		{
			// Only the first modal packet blocks input, and only if nothing else has already
			// blocked it. For example, two of these in flight raise the count to 2, and input
			// stays blocked until both finish.
			if (modalCount++ == 0 && !UI.IsInputBlocked())
			{
				UI.BlockInput();
				modalBlocked = true;
			}
		}

		private static void EndModal()
		{
			if (--modalCount == 0 && modalBlocked)
			{
				modalBlocked = false;
				UI.UnblockInput();
			}
		}

		// {"errorCode":0,"errorMessage":null,"now":<server UTC ms>,"data":{...}}, with "missionInfo":{"map":{...}} when the request
		// moved the player's missions
		private class Reply
		{
			public ErrorCode errorCode;
			public string errorMessage;
			public long now;
			public JToken data;
			public CMission missionInfo;
		}
	}
}
