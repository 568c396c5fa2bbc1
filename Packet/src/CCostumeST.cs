public class NameAndDesc
{
	public string name;		// 의상 이름
	public string desc;		// 의상 설명
}

/// <summary>
/// Deserialized into Def.costumeST; each field maps a key to display text used for costumes.
/// </summary>
public class CostumeST
{
	public Map<string> costumeList;
	public Map<string> category;
	public Map<string> param1;		// stat 어절화된 매핑 텍스트
	public Map<string> param2;		// stat 체형(배율) 매핑 텍스트
	public Map<string> gender;		// 성별 매핑 텍스트
    public Map<string> dyeType;     // 염색 종류별 매핑 텍스트
    public Map<string> dyeBtnText;  // 염색 옵션 버튼(?) 텍스트 맵
	public Map<string> setName;
}
