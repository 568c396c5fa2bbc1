// Stand-in for NGUI (Tasharen): TweenPosition; nothing animates.
public class TweenPosition : UITweener
{
}
