// a definition table that Def calls once it has filled it from JSON
public interface IDef
{
	/// <summary>
	/// Runs after the fields are filled, so it may build lookups from them.
	/// </summary>
	void OnCreate();
}
