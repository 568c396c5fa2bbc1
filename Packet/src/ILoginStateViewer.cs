/// <summary>
/// Anything that displays a login progress text; the text can only be set.
/// </summary>
public interface ILoginStateViewer
{
	string stateText { set; }
}
