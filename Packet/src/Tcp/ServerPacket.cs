namespace Tcp
{
	// A push from the server, made by its class name and filled from the message's data.
	public abstract class ServerPacket
	{
		/// <summary>
		/// Called from Dispatch, which the reading thread posts through EngineLoop.
		/// </summary>
		public abstract void OnReceive();
	}
}
