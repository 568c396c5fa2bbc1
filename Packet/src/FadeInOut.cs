/// <summary>
/// Holds two float durations, one for fading in and one for fading out.
/// </summary>
public class FadeInOut
{
	public float fadeIn;
	
	public float fadeOut;
}
