using System.Collections.Generic;

/// <summary>
/// 베스트 드레서 정보
/// </summary>
public class CBestDresserInfo
{
    public string id;
    public string name;
    public string iconUrl;
    public int lev;
    public List<string> costumes; // 의상. 팔레트 id들이 들어있음. pc-1-3, pr-1-4 등
}
