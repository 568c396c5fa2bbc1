// how a MessengerTalkPanel handles a tap on a talk's reward (normal or tutorial)
public interface IMessengerTalkProcessor
{
	/// <summary>
	/// talkContext is the row whose reward was tapped.
	/// </summary>
	void OnReceiveReward(MessengerTalkListItemContext talkContext);
}
