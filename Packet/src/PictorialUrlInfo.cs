/// <summary>
/// Describes one pictorial to fetch: its owner, gender, index, download url and report count. IsBan
/// treats a missing url, or a report count at or above Def.pictorialDefinition.banReportCritic, as
/// banned.
/// </summary>
public class PictorialUrlInfo
{
	public string accountId;
	public string accountName;
	public Gender gender;
	public int index;
	public string url;
	public string aUrl;
	public int ranking;
	public string frameId;
	public int reportCnt;

	public PictorialUrlInfo()
	{
	}

	public PictorialUrlInfo(string accountId, string accountName, Gender gender, int index, string url)
	{
		this.accountId = accountId;
		this.accountName = accountName;
		this.gender = gender;
		this.index = index;
		this.url = url;
	}

	public bool IsBan()
	{
		return url == null || reportCnt >= Def.pictorialDefinition.banReportCritic;
	}
}
