// a definition table that merges the table embedded in Resources/Definition into the one from the server
public interface IEmbededDef
{
	/// <summary>
	/// The embedded table arrives untyped, as object.
	/// </summary>
	void OnCreate(object embededDef);
}
