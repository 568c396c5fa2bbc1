using System;
using UnityEngine;

// Shows the errors nobody else handled, and reports the client's exceptions to the server.
public class ErrorHandler : MonoSingleton<ErrorHandler>
{
	public override void Init()
	{
		Application.logMessageReceived += OnLogMessageReceived;
	}

	/// <summary>
	/// Unsubscribes so the static log event stops calling this object after it is destroyed.
	/// </summary>
	void OnDestroy()
	{
		Application.logMessageReceived -= OnLogMessageReceived;
	}

	// a box titled/texted by the string table's "title"/"text" + the code's name
	public void OnError(ErrorCode ec, string em, Action onClose)
	{
		UI.ShowMessageBoxST(ec.ToString(), null, false, null, b => onClose.CallIfNotNull());
	}

	void OnLogMessageReceived(string logString, string stackTrace, LogType type)
	{
		// This sees every log message of the app, but only exceptions raised while logged in are
		// reported.
		if (type != LogType.Exception || !Session.instance.isLoggedIn)
		{
			return;
		}
		PanelContext top = UI.GetTopPanelContext();
		// The top panel's own info is sent along when a panel is open.
		new Packet.ExceptionReport(logString, stackTrace, top == null ? null : top.GetPanelSpecificInfo()).Send();
	}
}
