// Stand-in for NGUI (Tasharen): TweenAlpha; nothing animates.
public class TweenAlpha : UITweener
{
}
