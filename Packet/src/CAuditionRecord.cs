using System;
using System.Collections.Generic;

/// <summary>
/// 오디션 기록
/// </summary>
public class CAuditionRecord
{
    public string id; // 기록의 아이디. 미아용.
    public string ownerId; // 본인의 아이디. 미아용. 
    public DateTime dt; // 시간
    public long rank;
    public int score;
    public List<CReward> rewards; // 미아에서 내려오는 리워드. CReward.type == Currency
}
