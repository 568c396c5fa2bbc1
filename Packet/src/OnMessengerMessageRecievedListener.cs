// told by MessengerManager when a messenger message reaches the player
public interface OnMessengerMessageRecievedListener
{
	void OnMessageReceived(string friendAccountId, CMessengerTalkElem talkElem);
}
