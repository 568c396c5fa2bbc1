/// <summary>
/// Two camera height values: a normal one and a keyboard one.
/// </summary>
public class CMessengerTalk
{
	public float camHeightNormal;
	
	public float camHeightKeyboard;
}
