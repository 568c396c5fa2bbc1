// a definition table that also needs the other tables: Def calls OnLateCreate after every table is created
public interface IDef2 : IDef
{
	/// <summary>
	/// Every table's OnCreate has run by now, so lookups across tables see filled data.
	/// </summary>
	void OnLateCreate();
}
