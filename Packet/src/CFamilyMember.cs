/// <summary>
/// A family member's id, name, level, aUrl and rank; one constructor copies them from an account,
/// and the parameterless one leaves them empty.
/// </summary>
public class CFamilyMember
{
	public string id;
	public string name;
	public int lev;
	public string aUrl;
	public CFamily.FamilyAuthType authType;

	public CFamilyMember() {}

	public CFamilyMember(CAccount account, string aUrl, CFamily.FamilyAuthType authType)
	{
		this.id = account.id;
		this.name = account.name;
		this.lev = account.GetLev();
		this.aUrl = aUrl;
		this.authType = authType;
	}
}
