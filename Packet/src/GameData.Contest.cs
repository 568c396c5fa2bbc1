/*
 * Models a contest room: the room's phase, the contest's step and which panel is shown, plus the
 * ordered list of participants. A participant is either the local user, built from the global
 * account and character data, or a tutorial NPC or bot. GetTutorialGameRoom puts together a local
 * room with NPCs, the user and one bot, and uses the current contest settings for each gender. The
 * user's rank is read from their position in players.
 */
using System;
using System.Collections.Generic;

public class CContestGameRoom
{
	public enum State
	{
		Waiting = 0,
		Loading = 1,
		Playing = 2
	}

	public enum ContestState
	{
		Waiting = 0,
		AvatarLoading,
		AvatarLoadingDone,
		IngameAvatarCutScene,	// 30-31리
		IngameDecisionMaking,	// 45,46리
		IngameDecisionMakingResult,		//46리 이후
		LastCutScene,			// 62~74리
		EndStage
	}

	public enum PanelState
	{
		MyBag = 0,
		PreElection,
		FinalElection
	}


    public class Member
    {
        public string id;
        public string ownerId;
        public string ownerName;
        public int lev;
        public string name;
        public string gender;
        public List<CostumeInfo> costumesInGame;
        public string tcKey;    // costumesInGame중에 하나만 Taste Catch 옷을 포함해야한다. GenerateBotCostumeInfos 참조
        public bool ready;		// loading 완료 체크
        public bool isLoading;	// loading 체크
        public bool isPlaying;
		public bool isPause;	// 뒤로가기로 포기하고 나간 체스트~
        public bool isNPC;
        public bool isBot;
        public int npcIndex;

		/// <summary>
		/// Starts at -1, before any rank has been reached.
		/// </summary>
		public int prevMaxRank = -1;		// none, first, second, third..
		public float finalScore;			// decision making 할 때 사용
		public int choice;					// decision making 할 때 사용

		public RankingListItemContext.ProfileImageInfo? profileImageInfo;

		public Member() {}

		/// <summary>
		/// Builds a tutorial participant with the id "tuto-" plus idx and a name chosen by the
		/// local character's gender and idx. choice alternates with idx: 0 gives 1, 1 gives 0, 2
		/// gives 1.
		/// </summary>
		public Member(int idx, bool isBot)
		{
			id = "tuto-" + idx;
			ownerId = "tuto-" + idx;
			name = Def.contestST.AINames[GameData.Character.gender][idx];
			lev = 1;
			gender = "w";
			isNPC = true;
			this.isBot = isBot;
			npcIndex = idx;
			choice = 1 - (idx % 2);
			tcKey = Singleton<ContestGameData>.instance.Proto.tasteCatch;
		}

		public static Member CreateMeAsMember(List<CostumeInfo> costumeInfo) {
			return new Member() {
				ownerId = GameData.Account.id,
				id = GameData.Character.id,
				name = GameData.Character.name,
				ownerName = GameData.Account.name,
				lev = GameData.Account.GetLev(),
				gender = GameData.Character.gender.ToString(),
				choice = 0,
				profileImageInfo = new RankingListItemContext.ProfileImageInfo() {
					avatarIconUrl = GameData.avatarIconUrl,
					snsProfileUrl = PhoneInterface.authProvider.localUser.photoURL,
					snsPicStatus = GameData.GameSettings.KakaoPictureOption,
					ranking = GameData.MyRanking,
					frameId = GameData.FrameId
				},
				costumesInGame = costumeInfo.Clone(),
				isNPC = false,
				isBot = false,
                tcKey = Singleton<ContestGameData>.instance.Proto.tasteCatch
			};
		}
	};

	public int totalRound;
	public int currentRound;
	public State state;
	public ContestState contestState;
	public PanelState panelState;
	public List<Member> players;
	public string masterCharacterId;
	public string hostAndPort;
	public DateTime createdDtm;
	public string tasteCatchKey;	// 3명의 Member.tcKey중 맨 앞에꺼
	public Dictionary<Gender, CContestDefinition.ContestScheduleDetailInnerPrototype> detailInfos;


	public CContestGameRoom() {}

	public bool IsEmpty()
	{
		return players.Count < 1;
	}

	public bool IsFull()
	{
		// Counts bots and NPCs along with real users, even though the limit is the real-user
		// count.
		return players.Count == Def.contestDefinition.maxRealUserCnt;
	}

	public int GetMemberCount()
	{
		return players.Count;
	}

	public int GetRealUserCnt()
	{
		var realCnt = 0;

		for(var i = 0; i < players.Count; ++i)
		{
			if(!players[i].isBot && !players[i].isNPC)
			{
				realCnt++;
			}
		}

		return realCnt;
	}

	public void OnStartContestLoading()
	{
	}

	public void OnStartPreElection()
	{
	}

	public void OnStartFinalElection()
	{

	}

	public Member GetMeAsMember()
	{
		foreach(var m in players) {
			// Matches on the account id, and returns null when the user is not in the room.
			if (m.ownerId == GameData.Account.id) {
				return m;
			}
		}
		return null;
	}

	public int GetMyRank() {
		for (var i = 0; i < players.Count; ++i) {
			if (players [i].ownerId == GameData.Account.id) {
				// The first finalUserCnt positions rank in reverse. With finalUserCnt 3, index 0
				// is rank 3 and index 2 is rank 1. Later positions rank i + 1, and a user who is
				// not found gets maxUserCnt.
				if (i < Def.contestDefinition.finalUserCnt) {
					return Def.contestDefinition.finalUserCnt - i;
				} else {
					return i + 1;
				}
			}
		}

		return Def.contestDefinition.maxUserCnt;
	}

	public static CContestGameRoom GetTutorialGameRoom(List<CostumeInfo> costumeInfo)
	{
		var members = new List<Member>();
		for (var i = 0; i < Def.contestDefinition.finalUserCnt - 1; ++i) {
			members.Add(new Member(i, false));
		}
		// The user goes right after the finalUserCnt - 1 NPCs, so GetMyRank gives them rank 1.
		// With finalUserCnt 3, the user sits at index 2, which is rank 1, and the bot follows at
		// index 3.
		members.Add(Member.CreateMeAsMember(costumeInfo));
		members.Add(new Member(Def.contestDefinition.finalUserCnt - 1, true));

		var room = new CContestGameRoom();
		room.players = members;
		room.masterCharacterId = GameData.Character.id;
		room.createdDtm = Util.SyncUtcNow;
		room.detailInfos = new Dictionary< Gender, CContestDefinition.ContestScheduleDetailInnerPrototype >();
		// Women use the current contest prototype, while men use whichever contest definition
		// applies at the synced current time.
		room.detailInfos[Gender.w] = Singleton<ContestGameData>.instance.Proto;
		room.detailInfos[Gender.m] = Def.GetContestDefinition( Gender.m ).GetCurrentAppliedContestInfo(Util.SyncUtcNow);
		return room;
	}
};
