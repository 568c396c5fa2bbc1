using System;

// Keeps the player waiting while the real-time link moves or comes back.
public class DisconnectionHandler : MonoSingleton<DisconnectionHandler>
{
	// called when the real-time server answers a new connection / a resumed one
	public Action OnTcpConnectCallback;
	public Action OnTcpReconnectCallback;

	// whether the input block is ours (a caller's own block is left to the caller)
	private bool blockedInput;

	public void OnTcpReconnectionStart()
	{
		// Block only when no block is in place, and remember it, so End lifts only a block that
		// Start made.
		if (!UI.IsInputBlocked())
		{
			UI.BlockInput();
			blockedInput = true;
		}
	}

	public void OnTcpReconnectionEnd()
	{
		if (blockedInput)
		{
			blockedInput = false;
			UI.UnblockInput();
		}
	}
}
