// 4 kinds, tightest timing first: PhotoTimeNote.OnPointerDown takes the first whose range fits.
public enum PhotoTimeNoteScoreKind
{
	perfect,
	great,
	good,
	/// <summary>
	/// Must stay last, at index 3; the scoring loop casts 0 to 3.
	/// </summary>
	bad,
}
