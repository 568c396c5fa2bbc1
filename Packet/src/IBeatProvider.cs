/// <summary>
/// Supplies a tempo in BPM and the current measure position.
/// </summary>
public interface IBeatProvider
{
	float BPM { get; }
	float GetCurMeasure();
}
