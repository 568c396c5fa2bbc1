// the part of the MessengerPanel (tab or talk) that gets the panel's appear/disappear and back events
public interface IMessengerEventHandler
{
	void OnAppearStart();
	void OnAppearFinish();
	void OnDisappearFinish();
	/// <summary>
	/// The back press as the panel passes it down.
	/// </summary>
	void OnClickBackInner();
}
