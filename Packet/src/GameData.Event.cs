using System.Collections.Generic;
using System;

public class SEventInfo
{
	public string id;
	public QuizEventType type;
	public List<bool> status;
    public string eventId;      // eventId(user_events의 예전 속성명이 eventId가 아니어서 바꾼 이름)
	public string cnt;
    public DailyInitValue ticketUseInfo;            // 스페셜 퀴즈의 오늘 사용 티켓수
	public DateTime lastRecvDtm;                    // CollectStatus 최근 획득 시간
	public DateTime lastRollingDtm;                 // Event Roulette최근 획득 시간
	public Dictionary < string, int > tokenMap;
	public DailyInitList<string> usedList;
}
