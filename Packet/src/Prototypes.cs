/*
 * Holds game definition data for NPC animations, pictorial and contest content, rankings, rewards,
 * roulettes, single-mode stages and the shop, with helpers that derive values from it. Many
 * helpers look up a list by a count clamped to its last index, so any count past the end reuses
 * the final entry. Time-based choices read Util.SyncUtcNow. CStockCommonDefinition.OnLateCreate
 * must run after the costume definitions exist and before the stock and purchase getters are used.
 * It links special-box stocks to their sets, builds the list adapters, and copies map keys into
 * the pid and name fields that those getters return.
 */
using System.Collections.Generic;

using UnityEngine;

public class NpcAniPrototype
{
    public NpcAniSeqType type;
    //===========================================================예약한 애니 리스트가 있으면 쉼표로 구분
    //---------- 1. rnd : 해당 scene에서 즉석에서 1회성으로 애니를 재생하는 경우
    //               랜덤으로 재생할 애니 리스트에서 하나를 재생하고 끝난다
    //examples@    "GalaShowRandomPlay" : { "type"="rnd", ani=["GalaShow_ani_stand","GalaShow_ani_happy","GalaShow_ani_blush","GalaShow_ani_surprised","GalaShow_ani_sulk"] },
    //---------- 2. rndLoop : Directing에서 지정된 애니 종료 후 애니를 계속 랜덤 반복
    //               지정된 애니를 끝까지 재생한 후 리스트에 있는 애니를 랜덤으로 죽 재생힌다
    //example@     "FirstDating": { "type":"rndLoop", "ani":["FirstDating_happy1", "FirstDating_happy2", "FirstDating_happy3",
    //------------         Directing에서 "FirstDating_ani_T3-1"=> "FirstDating_happy1" + ["FirstDating_happy2","FirstDating_happy3"]
    public List<string> ani;        //리터럴로 입력한다.<= 상수가 아니라면 복수개일 경우 어레이 type을 따로 만들어둬야 한다.

    /// <summary>
    /// The rnd type plays one clip picked from the list, so it counts as 1. The other four types
    /// play every entry, so they report ani.Count. Any other type value gives 0.
    /// </summary>
    public int GetAniCnt()
    {
        switch (this.type)
        {
            case NpcAniSeqType.rnd:
                return 1;
            case NpcAniSeqType.seq:
            case NpcAniSeqType.loop:
            case NpcAniSeqType.rndLoop:
            case NpcAniSeqType.rndLoop1:
                return ani.Count;
        }

        return 0;
    }

    /// <summary>
    /// Stores each loaded clip set under actionKeyPrefix plus a running index that starts at 0 on
    /// every call. In appendMode, keys with the same prefix are overwritten rather than added
    /// after. Each name is loaded from the asset bundle as "&lt;name&gt;.fbx". The list needs at
    /// least one entry, because the final idle lookup reads the key at index idx minus one.
    /// </summary>
    public void GetAnimSequence(out AnimationClipHolder idle, ref Dictionary<string, EmotionAnimationClipInfo> emotionAnimationClipMap, string actionKeyPrefix = "action", bool appendMode = false)
    {
        // The map is replaced when it is null or when not appending. Because it is passed by ref,
        // the caller receives the new instance.
        if (emotionAnimationClipMap == null || !appendMode)
            emotionAnimationClipMap = new Dictionary<string, EmotionAnimationClipInfo>();   // clear
        idle = null;

        var idx = 0;
        switch (type)
        {
            case NpcAniSeqType.rnd:
                //---------
                var _r_ani = ABManager.LoadAsset<AnimationClipHolder>(ani.GetRandom() + ".fbx");
                // With the default prefix, the single randomly chosen clip set lands under
                // "action0".
                emotionAnimationClipMap[actionKeyPrefix + idx] = new EmotionAnimationClipInfo { clips = _r_ani.animationClips };
                ++idx;
                break;
            case NpcAniSeqType.seq:
            case NpcAniSeqType.loop:
            case NpcAniSeqType.rndLoop:
            case NpcAniSeqType.rndLoop1:
                //---------
                for (var i = 0; i < ani.Count; ++i)
                {
                    var _s_ani = ABManager.LoadAsset<AnimationClipHolder>(ani[i] + ".fbx");
                    emotionAnimationClipMap[actionKeyPrefix + idx] = new EmotionAnimationClipInfo { clips = _s_ani.animationClips };
                    ++idx;
                }

                break;
        }

        // For example, a seq with three names fills "action0" through "action2", and idle then
        // shares the clip array of "action2".
        idle = new AnimationClipHolder { animationClips = emotionAnimationClipMap[actionKeyPrefix + (idx - 1)].clips };   //handler 실행하므로, 여기서 마지막놈 합쳐 준다. by NpcActionDirecting.PlayAnimationAndHandler
    }
}

//NpcNameHide
public class NpcNameHidePrototype
{
    public int stage;   //bt==1, sc==2, sh==3
    public int phase;   //input? tap? 
}

public class CNpcDefinition
{
	public string memorialBackColor;
	public Dictionary<string, JobPrototype> jobs;
	public Dictionary<string, NpcPrototype> npcs;
	public Dictionary<string, NpcActionPrototype> npcActions;
	public Dictionary<string, NpcActionDirectingPrototype> npcActionDirecting;
    public Dictionary<string, Dictionary<string, NpcBgRectAndBlurPrototype>> npcBgs;//<규칙(plan @ abstract_screen v2020.1.16) @ data<해상도<scr, content>>>, 어드레스용 1차원 딕셔너리
    //애니매이션&대사 array <= data-driven화를 목표로
    public Dictionary<string, NpcAniPrototype> npcAnis;
    //stage보다, 화면 top과 bottom에 걸려 있는 것이 우선한다.
    public Dictionary<string, NpcNameHidePrototype> npcNameHide;
	/// <summary>
	/// Reads the first six characters as RRGGBB hex pairs, and alpha is fixed at 255. For example,
	/// "FF8000" gives (255, 128, 0, 255). A leading '#' is not skipped, and a string shorter than
	/// six characters makes Substring throw.
	/// </summary>
	public Color32 GetMemorialBackColor()
	{
        byte r = System.Convert.ToByte(memorialBackColor.Substring(0, 2), 16);
        byte g = System.Convert.ToByte(memorialBackColor.Substring(2, 2), 16);
        byte b = System.Convert.ToByte(memorialBackColor.Substring(4, 2), 16);

        return new Color32(r, g, b, 255);
	}
}

public class CNpcST
{
	public Dictionary<string, string> npcJobs;
	public Dictionary<string, string> npcSubtitles;
	public Dictionary<string, string> npcNames;
	public Dictionary<string, string> npcTalks;
}
//-------------

	public class CPictorialDefinition
	{
		public class DecoMenuOptionPrototype
		{
			public string description;
		}

		public class ModelPrototype
		{
			public string fbx;
			public int index;
			/// <summary>
			/// Joins the two fields with '@', so fbx "pose" with index 3 prints "pose@3".
			/// </summary>
			public override string ToString()
			{
				return fbx + "@" + index;
			}
		}

		public class DecoPosePrototype : DecoMenuOptionPrototype
		{
			public ModelPrototype w;
			public ModelPrototype m;
			public ModelPrototype GetModel(Gender g)
			{
				// Any gender other than w gets the m model.
				return (g == Gender.w) ? w : m;
			}
		}

public class DecoLightPrototype : DecoMenuOptionPrototype
{
	public string iconName;
	public string shaderSettingName;
}

    public class ContestPrototype
		{
			public System.DateTime contestDate;
			public Gender gender;
			public string theme;
			public string tweet;
			public string demoImageName;
		}
		
		public class TopicSchedulePrototype
		{
			public System.DateTime dateFrom;
			public System.DateTime dateTo;
			public string topic;
		}
		
		public class TopicPrototype
		{
			public string desc;
			public string bg;
		}
		public int ptTicketCountForTakeShoot;
		public int questPictorial_periodMin;
		public int bonusBoxOpen;
		public int banReportCritic;
		public Dictionary<string, List<CReward>> rewards;
		
		public Map<DecoPosePrototype> pose;
		public Map<DecoMenuOptionPrototype> face;
		public Map<DecoLightPrototype> light;
		public List<TopicSchedulePrototype> topicSchedules;
		
		public Map<TopicPrototype> topics;
		
		/// <summary>
		/// Scans from the last schedule back to the first, so where ranges overlap, the later list
		/// entry wins. Each range is half-open: dateFrom is included and dateTo is excluded. If no
		/// schedule covers the current synced UTC time, it throws instead of returning null.
		/// </summary>
		public TopicSchedulePrototype GetAppliedTopicSchedule()
		{
			TopicSchedulePrototype result = null;
			var now = Util.SyncUtcNow;
			for (int i = topicSchedules.Count - 1; i >= 0; --i)
			{
				if (topicSchedules[i].dateFrom <= now && now < topicSchedules[i].dateTo)
				{
					result = topicSchedules[i];
					break;
				}
			}
			if (result == null)
				throw new System.Exception("can't find applied schedule!");
			
			return result;
		}
	}
//-------------
    public class CRankingDefinition
    {
        public class AniListPrototype
        {
            public List<string> rankerAni;
            public List<string> ani;
        }

        public class BorderSetConditionPrototype
        {
            public string type; //"rank"
            public int param;   //if param = 3 => rank 3
        }

        public class RewardBorderPrototype
        {
            public BorderSetConditionPrototype condition;
            public string border;
        }

        public int basicDisplayRanking;
        public int rankingDisplayThreashold;
        public Dictionary<Gender, AniListPrototype> aniList;
        public List<RewardBorderPrototype> rewBorder;
        /// <summary>
        /// Returns the border of the first entry whose param is at least the rank, so entries must
        /// be ordered by ascending param. For example, params [1, 3, 10] with rank 2 pick the
        /// second entry, and rank 11 matches nothing and returns an empty string. The condition
        /// type is not checked.
        /// </summary>
        public string GetBorderNameByRanking(int rank)
        {
            var border = string.Empty;
            for (var i = 0; i < rewBorder.Count; ++i)
            {
                if (rank <= rewBorder[i].condition.param)
                {
                    border = rewBorder[i].border;
                    break;
                }
            }

            return border;
        }
    }
//-------------

public class ResearchQuestionPrototype
{
    public string q;
    public List<string> a;
}

public class CResearchDefinition
{
    public List<ResearchQuestionPrototype> cbtResearch;
}
//-------------

	public class CRewardDefinition
	{
		public class KakaoInviteRewardPrototype
		{
			public int inviteCnt;
			public CReward reward;
		}
		public class KakaoShareRewardPrototype
		{
			public int dayLimit;
			public CReward reward;
		}
		public List<float> rewBonusByLev;
		public List<float> rewBonusByNewItem;
		public List<KakaoInviteRewardPrototype> rewardByKakaoInvite;
		public List<KakaoShareRewardPrototype> rewardByKakaoShare;
		public KakaoShareRewardPrototype getCurrentRewardByKakaoShare()
		{
			// Rotates through the list by day of year. With three entries, day 40 gives 40 % 3 =
			// 1, the second entry. The list must be non-empty, or the modulo divides by zero.
			return rewardByKakaoShare[Util.SyncUtcNow.DayOfYear % rewardByKakaoShare.Count];
		}
	}
//-------------

	public class CRouletteDefinition
	{
		public class RoulettesPrototype
		{
			// 추첨 상품의 희소성 등급
			public string grade;

			// 추첨 상품에 포함된 추첨권 이외의 다른 상품들
			public List<CReward> rewards;
		}

		public Dictionary<string, CRouletteDefinition.RoulettesPrototype> roulettes;

		// 추첨 상품을 획득했을 때 각 추첨 상품별로 획득할 수 있는 추첨권의 갯수
		public List<Dictionary<string, string>> rewRouletteCnt;

		public Dictionary<string /* roulette id */, int> GetRouletteObtainCnt(int brandNewCnt, bool containZero = false)
		{
			// Picks the row for brandNewCnt, capped at the last row. With five rows, a count of 9
			// reads row 4. The "nameKey" entry is skipped. Every other value is parsed as an int,
			// and int.Parse throws on non-numeric text. Zero counts are dropped unless containZero
			// is set.
			var d = rewRouletteCnt[Mathf.Min(brandNewCnt, rewRouletteCnt.Count - 1)];
			var ret = new Dictionary<string, int>();
			foreach (var it in d)
			{
				if (it.Key == "nameKey")
					continue;

				var v = int.Parse(it.Value);
				if (v == 0 && containZero == false)
					continue;
				ret[it.Key] = v;
			}

			return ret;
		}

		// cbt 쿠폰으로부터 획득할 상품의 이름 문자열 생성
		public string GenObtainableRouletteString(int brandNewProduct)
		{
			// Reads through the static Def.rouletteDefinition rather than this instance. Zero
			// counts are kept, so every roulette key appears in the text.
			var d = Def.rouletteDefinition.GetRouletteObtainCnt(brandNewProduct, true);
			var sb = new System.Text.StringBuilder();

			var kvs = new List<KeyValuePair<string, int>>();
			foreach (var e in d)
				kvs.Add(e);
			// Output order is the reverse of the order the dictionary yields its entries.
			kvs.Reverse();

			foreach (var e in kvs)
			{
				if (sb.Length > 0)
					sb.Append(", ");

				// Only non-zero counts get wrapped in a color tag that uses the key as a grade.
				// For example, gold with 2 becomes "<color=#FFB68BFF>{name}x2</color>", while a
				// zero count stays plain as "{name}x0".
				if (e.Value > 0)
				{
					var colorCode = GetColorCode(e.Key);
					sb.Append("<color=").Append(colorCode).Append(">");
				}

				sb.Append(ST.GetRouletteST(e.Key)).Append("x").Append(e.Value);

				if (e.Value > 0)
					sb.Append("</color>");
			}

			return sb.ToString();
		}

		/// <summary>
		/// Maps the five grade names to RGBA hex strings for rich-text tags. Any other grade
		/// returns null.
		/// </summary>
		private string GetColorCode(string grade)
		{
			switch (grade)
			{
			case "diamond":
				return "#D78CDEFF";
			case "platinum":
				return "#66CBB9FF";
			case "gold":
				return "#FFB68BFF";
			case "silver":
				return "#808080FF";
			case "bronze":
				return "#FF999DFF";
			}

			return null;
		}

		// cbt에서 쿠폰의 희소성 등급을 알아내는 코드
		public string GetRouletteGrade(int brandNewProduct)
		{
			// Zero counts are excluded, so this returns the highest grade with a non-zero count,
			// checked from diamond down to silver. Bronze is the fallback even when bronze itself
			// has no entry.
			var d = Def.rouletteDefinition.GetRouletteObtainCnt(brandNewProduct, false);
			if (d.ContainsKey("diamond")) return "diamond";
			if (d.ContainsKey("platinum")) return "platinum";
			if (d.ContainsKey("gold")) return "gold";
			if (d.ContainsKey("silver")) return "silver";
			return "bronze"; 
		}

		public string GetRouletteGradeByRouletteId(string rouletteId)
		{
			// The dictionary indexer throws KeyNotFoundException for an unknown id.
			return roulettes[rouletteId].grade;
		}
	}
//-------------

public class ChapterUiColorPrototype
{
	public string bg;
	public string stone;
}

public class ChapterPrototype
{
	public string title;
	public int npcCnt;	//chapter에 속한 npc수
	public List<ChapterUiColorPrototype> uiColor;
}

public class SingleModeTasteCatchInfoPrototype
{
    public string id;               // thumbnail id ( thumbnail id = $"{id}_{출제 slot}")
    public int ex_start;
    public int qst_cnt;             // number of questions
    public enum CostumeInfoOrder
    {
        TopToBottom,
        BottomToTop
    }
    /// <summary>
    /// Covers slots ex_start through ex_start + qst_cnt inclusive, which is qst_cnt + 1 entries.
    /// BottomToTop inserts at the front, which reverses the order. For example, ex_start 2 and
    /// qst_cnt 3 give slots 2 to 5, returned as 5, 4, 3, 2. Slots whose asset is missing add a null
    /// entry rather than being skipped.
    /// </summary>
    public List<NPCCostumeInfo> GetCostumeInfos(CostumeInfoOrder order = CostumeInfoOrder.BottomToTop)
    {
        List<NPCCostumeInfo> infos = new List<NPCCostumeInfo>();
        for(int slot = ex_start; slot < ex_start + qst_cnt + 1; slot++)
        {
            NPCCostumeInfo info = GetNpcCostumeInfo(slot);
            switch(order)
            {
                case CostumeInfoOrder.TopToBottom:
                    infos.Add(info);
                    break;
                case CostumeInfoOrder.BottomToTop:
                    infos.Insert(0, info);
                    break;
            }
        }

        return infos;
    }

    public  NPCCostumeInfo GetNpcCostumeInfo(int slot)
    {
        // The asset name comes from GetNpcCostumeInfoId. A missing asset, or one that is not a
        // TextAsset, returns null.
        TextAsset textAsset = ABManager.LoadAsset(GetNpcCostumeInfoId(slot), typeof(TextAsset)) as TextAsset;
        if (textAsset == null)
            return null;

        NPCCostumeInfo info = JsonMapper.Deserialize<NPCCostumeInfo>(textAsset.text);
        return info;
    }

    public List<int> GetSlotList()
    {
        List<int> result = new List<int>();
        // Uses the same inclusive slot range as GetCostumeInfos, always in ascending order.
        for (int slot = ex_start; slot < ex_start + qst_cnt + 1; slot++)
            result.Add(slot);
        return result;
    }

    public string GetNpcCostumeInfoId(int slot)
    {
        // Pads the slot to at least two digits, so id "tc" with slot 3 gives "tc_03" and slot 12
        // gives "tc_12".
        return $"{id}_{slot:00}";
    }

    /// <summary>
    /// Maps a list position to the slot that GetCostumeInfos puts there for the same order. With
    /// ex_start 2 and qst_cnt 3, BottomToTop position 1 gives slot 4, while TopToBottom position 1
    /// gives slot 3.
    /// </summary>
    public string GetNpcCostumeInfoIdByNpcIdx(int order, CostumeInfoOrder orderType = CostumeInfoOrder.BottomToTop)
    {
        if (orderType == CostumeInfoOrder.BottomToTop)
            return GetNpcCostumeInfoId(ex_start + qst_cnt - order);

        return GetNpcCostumeInfoId(ex_start + order);
    }
}

public class SingleModeFashionShowInfoPrototype
{
    //-------키워드
    //댄디 : d
    //단정 : n
    //러블리 : l
    //활기 : a
    //우아 : e
    //섹시 : s

    public List<int> base_score;        //단계별 기본 점수

    public int round_cnt;               //심사 회차 : 1일때 심사 단계가 없고 , 10분 이상의 긴 시간이 주어짐

    //-------쇼 스텟 기능 관련
    public int tot_fan;                 // 총 관심도
    public int mov_fan;                 // 행동별 소모 관심도 산술식 : 행동별 소모 관심도 = max(mov_fan - 추가된 레벨업 보상들 총합,  0)
    public List<int> score_range;       //스코어1O 타입별 스코어 나눗셈 인자
    public float hscore_multi;          //고득점 보너스
    public float score_stat;            //쇼 스텟 보상
    public float score_bonus;           //스타일 보상
    public int minStatGauge;            //쇼 스탯 게이지 최소값
    public int maxStatGauge;            //쇼 스탯 게이지 기본 최대값
    public int fullStatGauge;           //쇼 스탯 풀 게이지

    //추가 ver 2
    public List<int> bonusBaseScore;    //스타일 보너스 단계 스코어
    public List<int> minBonusGauge;     //스타일 보너스 게이지 최소
    public List<int> maxBonusGauge;     //스타일 보너스 게이지 기본 최대

    public int maxStat;                 //능력치 최대값

    //추가 ver 3
    public float desireItemBonus;       //최애템 1개를 입을 때 배율
    public float badConceptPenalty;     //엿될 컨셉을 입을 때 배율

    //심사 대사
    public List<string> tc;             //심사 대사
    //~~~~~~~~~~~~~~~~~~~~~~~~디테일4 추가 - 심사단계 완료 조건
    public Dictionary<int, List<string>> photoTimeNote;
    public List<string> photoTimeAni;   
}

public class SingleModeNpcActionInfoPrototype
{
    public string main;     //평소 애니매이션(재생 속도 조절)
    public string suc1;     //베스트 드레서
    public string suc2;     //워스트 드레서
    public string suc3;     //노말 드레서
    public string fail;     //실패 드레서
    public string outro;    //결과창 대화에서 보여줄 애니매이션
}

public class SingleModeRewardInfoPrototype
{
    public int star;
    public RewardType type;         //1차원 프로토
    public List<object> param;      //가변 어레Y
    public int prob;
}

//운용용
public class SingleModeStagePrototype
{
    public enum SingleModeType
    {
        bt = 0,
        sc = 1,
        sh = 2,
        o = 3
    }

    public int chapter;
    public string job;             //mommcard의 jla_id = job@
    public string npc;
    public SingleModeType mode;
    public string bg;

    public SingleModeTasteCatchInfoPrototype tc;
    public SingleModeFashionShowInfoPrototype fs;
    public SingleModeNpcActionInfoPrototype npcAction;
    public List<int> clear_cond;    //소리 조각 주는 3단계 점수
    public List<string> desireItems;                   //최애템 = item@(jli)    ver 3
    public List<string> recommendItems;				//강추템 = item@(jli)	ver4
        public string fbEnemy;                              //fb. list이름만 적어 놓고, 프리허브에서 주제에 맞는 애들 가져오는 변수, 예: "playGoUFO"
    public List<SingleModeRewardInfoPrototype> rewards;           //단계별 거추장스러워진다.

    //추가 프로토 지원 함수
    public int GetRewardStarCntByScore(int score)
    {
        int reward = 0;
        // Checks the highest threshold first, so clear_cond needs at least three ascending scores.
        // For example, [100, 200, 300] gives 2 stars for score 250 and 0 stars for score 50.
        if(clear_cond[2] <= score)
        {
            reward = 3;
        }
        else if(clear_cond[1] <= score)
        {
            reward = 2;
        }
        else if(clear_cond[0] <= score)
        {
            reward = 1;
        }

        return reward;
    }

    /// <summary>
    /// Desire items come before recommend items. Null or empty lists are skipped, and an item
    /// present in both lists appears twice.
    /// </summary>
    public List<string> GetDesireAndRecommendItems()
    {
        List<string> tmp = new List<string>();
        if (!desireItems.IsNullOrEmpty())
        {
            tmp.AddRange(desireItems);
        }

        if (!recommendItems.IsNullOrEmpty())
        {
            tmp.AddRange(recommendItems);
        }

        return tmp;
    }
}

public class SingleModeDirectingPrototype
{
    public string bg;               //shapshot시 얘가 수정 되었으면 아래 변수로 얘를 override
    public string bgm;
    public string walkingAni;       //플레이 씬 들어갈떄 애니매이션
    public string contestAni;       //플레이 씬 동안 유지하는 대기 애니메이션
}

//ex config
public class PhotoTimeNoteElemPrototype
{
    public int x;
    public int y;
    public int t;
}

public class PhotoTimeNotePrototype
{
    public List<PhotoTimeNoteElemPrototype> note;
}

public class PhotoTimeScorePrototype
{
    public int range;
    public int scorePct;
    public int baseScore;
    public int effCnt;
}

public class PhotoTimeConstPrototype
{
    public int noteCenterOfX;   //playScene 제스쳐 중심 x
    public int noteCenterOfY;   //playScene 제스쳐 중심 y
    public float distOfPhotoCam;        //셀카 모델수 카메라 z거리        
    public float heightOfPhotoCam;      //셀카 모델수 카메라 y거리        
    public float moveCamBeforeTimeSec;  //셀카 모델->이전인 카메라 이동 딜레이, 왼쪽에서 오른쪽으로는 딜레이 없다, 마지막 좌표 도달 시에 value 이동
    public float factorOfAngleH;        //playScene 좌표 상대위치에 곱해진다.
    public float factorOfAngleUpper;    //playScene 좌표 상대위치에 곱해진다(위방향, 인자가 크면 위로쏠림)
    public float factorOfAngleLower;    //playScene 좌표 상대위치에 곱해진다(아래방향)
    public float distTimeBetweenNoteGroup;  //다음 노트까지 거리 / 시간
}

public class StarRewardElemPrototype : CReward
{
    public int starCnt;
}

public class StarRewardPrototype
{
    public List<StarRewardElemPrototype> rewards;
}

public class NpcRequestPrototype
{
    public int chapter;
    public string costume;
    public List<CReward> rewards;
    public string startText;
    public string endText;
}

public class CSingleModeDefinition
{
	public const int NPC_STAGE_CNT = 5;	// 4 stages and the outro for each npc
	public List<int> clearCountResetPrice;	// 각 Chapter 는 독립된 reset 카운트를 갖으며, clear count 를 reset 할 때 마다 reset 가격을 제공하는 배열에서 다음 번째 가격을 읽어 가격을 갱신한다. 할인을 적용한다.
	public int resetTimeHour;

	public int lastChapterIndex;
	public Dictionary<int /*chapter idx*/, ChapterPrototype> chapters;
	public Dictionary<string /*plan@single_mode_stage key*/, SingleModeStagePrototype> stages;
    public Dictionary<CostumeStatType, SingleModeDirectingPrototype> directing;

//ex config
    public Dictionary<string, PhotoTimeNotePrototype> photoTimeNote;
    public Dictionary<PhotoTimeNoteScoreKind, PhotoTimeScorePrototype> photoTimeScore;
    public Dictionary<string, float> maxStatRatioByItemPart;

    public PhotoTimeConstPrototype photoTimeConst;

    public Dictionary<int, StarRewardPrototype> starRewards;


    //====================json data의 task를 바로 프로토타입으로 반영해 준다.
    public Dictionary<int, NpcRequestPrototype> npcRequests;

    public List<string> soundList;    //추가 ver 2

    public static int GetStagePK(int chapter, int npcIdx, int stageNum)
    {
        // Packs three indices into decimal digit groups. For example, (3, 12, 4) gives 31204.
        // npcIdx and stageNum must each stay within 0 to 99, or they spill into the neighbouring
        // group and ConvertStagePK no longer recovers them.
        return chapter * 10000 + npcIdx * 100 + stageNum;
    }

    public static List<int> ConvertStagePK(int stagePK)
    {
        // Reverses GetStagePK, so 31204 yields [3, 12, 4].
        return new List<int>() { stagePK / 10000, stagePK % 10000 / 100, stagePK % 100 };
    }

    //외부 코드에서 이 stages 키값에 대한 tricky 연산을 알 필요가 없도록 함수화 해 둔다.
    public SingleModeStagePrototype GetStageInfo(int chapter, int npcIdx, int stageNum)
    {
        // Stage keys are the decimal string of the packed key, and an absent stage throws
        // KeyNotFoundException.
        return stages[GetStagePK(chapter, npcIdx, stageNum).ToString()];
    }

    public List<SingleModeStagePrototype> GetStageListByChapterIdx(int chapterIdx)
    {
        List<SingleModeStagePrototype> result = new List<SingleModeStagePrototype>();
        // This is a full scan in dictionary order, so cost grows with the total number of stages.
        foreach (var kv in stages)
        {
            if (kv.Value.chapter == chapterIdx) result.Add(kv.Value);
        }
        return result;
    }

    public int GetClearResetPrice(int resetCnt)
	{
		// Once the reset count passes the end of the list, the last price repeats. For example,
		// prices [100, 200, 300] with resetCnt 5 give 300.
		return clearCountResetPrice[Mathf.Min(resetCnt, clearCountResetPrice.Count - 1)];
	}
}
//-------------
	public class PricePrototype
	{
		public Currency currency;
		public float fake;
		public float actual;
		
		public float AdjustedPrice
		{
			// Gem prices are returned as stored. Every other currency goes through Util.GetDCPrice
			// with the current GameData.DCRate, so the result can change between reads.
			get
			{
				
				if (currency == Currency.gem)
				{
					return actual;
				}
				else
				{
					return Util.GetDCPrice(actual, GameData.DCRate);
				}
			}
		}
		private float GetPrice (string priceType)
		{
			float v = this.GetField<float>(priceType);
			return v;
		}
		public static string GetCurrencyString(Currency cr)
		{
			// Only KRW and USD have symbols; every other currency yields an empty string.
			switch (cr) {
			case Currency.KRW:
				return "₩";
			case Currency.USD:
				return "$";
			default:
				return string.Empty;
			}
		}
	}

	public class SpecialBoxStockPrototype : StockPrototypeBase
	{		
		public string setId;
		public int w;
		public int gp;
	}
//-------------
	public class ShopItemPricePrototype : PricePrototype
	{
		//10바가지. 대체 리롤때마다 가격을 바꾸는 방법을 만들어 본다.
		public float[] repurchase;
		public int[] repurchaseNeedNewItemCnt;

		public float GetPriceOfRepurchase(int repurchaseCount)
		{
			// Picks the repurchase price for this count, capped at the last entry. For example,
			// [0, 10, 20] with count 7 gives 20. The same gem versus discounted rule as
			// AdjustedPrice applies. Without a repurchase table it falls back to AdjustedPrice.
			if (repurchase != null && repurchase.Length > 0)
			{
				var repulist = repurchase[System.Math.Min(repurchase.Length - 1, repurchaseCount)];

				if (this.currency == Currency.gem)
				{
					return repulist;
				}
				else
				{
					return Util.GetDCPrice(repulist, GameData.DCRate);
				}
			}
			else
			{
				return this.AdjustedPrice;
			}
		}

		//대체구매 비용(원)이 부족해 대체구매가 불가능한 경우의 early-return에 활용
		public bool EnsureShopItemRepurchase(int repurchaseCount)
		{
			// The required brand-new item count is clamped in the same way and compared with
			// GameData.BrandNewItemCnt. On a shortfall it shows a message box with that count
			// formatted into the text and returns false. With no table there is no requirement.
			if (repurchaseNeedNewItemCnt != null && repurchaseNeedNewItemCnt.Length > 0)
			{
                var cost = repurchaseNeedNewItemCnt[System.Math.Min(repurchaseNeedNewItemCnt.Length - 1, repurchaseCount)];

                if(GameData.BrandNewItemCnt >= cost)
                {
                    return true;
                }
                else
                {
                    UI.ShowMessageBox(ST.Get("titleNotEnoughRepurchaseCnt"),
                        string.Format(ST.Get("textNotEnoughRepurchaseCnt"), cost));
                    return false;
                }
			}
			else
			{
				return true;
			}
		}
	}

	public class SpecialBoxSetPrototype
	{
		public System.DateTime startDate;
		public System.DateTime endDate;
		public string @event;
		public string anim_w;
		public string anim_m;
		public List<float> pos_w;
		public List<float> pos_m;
		public List<float> rot_w;
		public List<float> rot_m;

		//10바가지2
		public string backImg;
        /// <summary>
        /// Starts as an empty dictionary so that OnLateCreate can add the set's costumes directly.
        /// </summary>
        public Dictionary<string, CostumePrototype> costumes = new Dictionary<string, CostumePrototype>();
	}
//-------------
	public class MainStockPrototype
	{
		public string id;
		public Gender gender;
	}
//-------------
	public class GachaPrototype
	{
		public PricePrototype price;
		public int maxFreeForD;	// mileage 차감 없이 무료로 보낼 수 있는 최대값의 default 값, director_setting 에 get 을 설정해야 한다.
		public int freeRechargeM; // mileage 차감 없이 무료로 보낼 수 있는 최대값을 증가 시키는 신호가 2회 도착하면 1 증가
	}

	public struct CFirstPurchaseEventInfo
	{
		int bonusRate;
		
		public CFirstPurchaseEventInfo (Dictionary<string, object> promo)
		{
			// The cast unboxes, so "bonus_rate" must hold a boxed int; any other boxed numeric
			// type throws InvalidCastException.
			bonusRate = (int)promo["bonus_rate"];
		}
		public int GetMultiplyRate()
		{
			return (bonusRate + 100) / 100; //100->2;   15->1;	125->2; 	200->3
		}

	}

	public class IAPProductPrototype : AssetGemPurchaseBtnListItemAdapter, AssetPurchaseBtnListItemAdapter
	{
		public List<string> seltariaProductIds;
		public IAPProductType productType;
		
		public int orgCount; // bonusCount 가 있는 경우에만 의미있는 값으로 사용 
		public int bonusCount;
		
		public int count;

		public PricePrototype androidPrice;
		public PricePrototype iosPrice;
		
		public string icon;
		
		public int vipExp;

		public string pid;
		public string name;
		
		public PricePrototype price
		{
			get
			{
				// Only the Local build type uses the Android price; all other builds use the iOS
				// price. The fake, actual and currency getters below all go through this choice.
				if (MainScene.buildType == MainScene.BuildType.Local)
					return androidPrice;
				else
					return iosPrice;
			}
		}
		public string GetPid()
		{
			return pid;
		}
		public string GetStockName()
		{
			return name;
		}
		public int GetCount()
		{
			return count;
		}
		public float GetPriceFake()
		{
			return price.fake;
		}
		public float GetPriceActual()
		{
			// Returns the raw actual price with no discount, unlike ShopItemPrototype.
			return price.actual;
		}
		public string GetIconName()
		{
			return icon;
		}
		public Currency GetCurrency()
		{
			return price.currency;
		}
        public int GetOrgCount()
        {
            return orgCount;
        }

        public int GetBonusCount()
        {
            return bonusCount;
        }

		public CFirstPurchaseEventInfo? GetFirstPurchaseEventInfo ()
		{
			// Relies on pid, which OnLateCreate fills from the product's map key. Returns null
			// when GameData has no normal product info for it.
			AssetGemPurchaseBtnListItemAdapter p = GameData.SeltariaProductsInfo.GetNormalProductInfo(this.pid);
			if (p == null)
				return null;
			
			return p.GetFirstPurchaseEventInfo();
		}
	}

//-------------
	public class ShopItemPrototype : AssetPurchaseBtnListItemAdapter
	{
		//"count": 4,
		public ShopItemProductType productType;
		public int count;
		
		public ShopItemPricePrototype price;
		
		public string icon;
		
		//"tag": "[82,0,0],",
		//"tagDesc": "[0xffffff,0xffffff,0xffffff,0xffffff]"
		public string tag;
		public string tagDesc;

		public string pid;
		public string name;
		
		public string GetPid()
		{
			return pid;
		}
		public string GetStockName()
		{
			return name;
		}
		public int GetCount()
		{
			return count;
		}
		public float GetPriceFake()
		{
			return price.fake;
		}
		public float GetPriceActual()
		{
			// Returns the adjusted price, so non-gem items show the discounted value.
			return price.AdjustedPrice;
		}
		public string GetIconName()
		{
			return icon;
		}
		public Currency GetCurrency()
		{
			return price.currency;
		}
	}
//-------------
	public class BuyConditionPrototype
	{
		public int needCnt;
		public List<string> items;
	}
//-------------	
	public class LevelupPakagePrototype
	{
		public int level;
		public List<CReward> rewards;
	}
	
	public class CStockCommonDefinition : IDef2
	{
		public int maxVipLev;
		public string levelupPkgNpc;
		public string levelupPkgNpcAnim;
		public string monthlyVipPid;
		public string levelupPkgPid;

		//special box
		public Dictionary<string, SpecialBoxStockPrototype> sStockList;
		public List<int> upgradeSlotConsts;
		//Special Box S_STOCK
		public List<StockListItemAdapter> sStockShopListItemAdapter = new List<StockListItemAdapter>();

		public Dictionary<string, BuyConditionPrototype> buyConditions;
		public List<int> gachaRefreshCosts;
		public List<MainStockPrototype> main;
		public Dictionary<string, SpecialBoxSetPrototype> sSetList;

		//Purchase Btn
		public Map<IAPProductPrototype> iapProducts;
		public Map<ShopItemPrototype> shopItems;

		public Map<string> gemIcons;

		public List<LevelupPakagePrototype> levelupPkg;

		public void OnCreate()
		{
		}

		/// <summary>
		/// Reads Def.costumeDefinition, so costumes must already be loaded. The stock key doubles
		/// as the costume id. A stock is attached to its set's costumes only when both the set and
		/// the costume exist; otherwise a warning is logged for each missing piece.
		/// </summary>
		public void OnLateCreate()
		{
			//-------------
			//Special Box
			sStockShopListItemAdapter.Clear();
			foreach (var sStock in sStockList)
			{
				if (sSetList.ContainsKey(sStock.Value.setId) && Def.costumeDefinition.costumes.ContainsKey(sStock.Key))
				{
					sSetList[sStock.Value.setId].costumes.Add(sStock.Key , Def.costumeDefinition.costumes[sStock.Key]);
				}
				else
				{
					if (!sSetList.ContainsKey (sStock.Value.setId))
						Log.WarnFormat("Special Stock {0} has InalidSetID {1}", sStock.Key, sStock.Value.setId);
					if (!Def.costumeDefinition.costumes.ContainsKey(sStock.Key))
						Log.WarnFormat("Special Stock {0} set contains Unregistered costume {1}", sStock.Value.setId, sStock.Key);
				}
			}
			//Special Box S_STOCK
			
			foreach (var kv in sStockList)
			{
				sStockShopListItemAdapter.Add(new StockBasePrototypeAdapter (kv.Key, kv.Value));
			}
			
			
			//-------------
			//Purchase Btn
			
			normalGemProducts.Clear();
			
			// Overwrites pid and name with the map key. Gem products are collected into the list.
			// The monthly and levelup fields hold a single product, so if several products share
			// one of those types, the last one enumerated wins.
			foreach (var kv in iapProducts)
			{
				kv.Value.pid = kv.Key;
				kv.Value.name = kv.Key;
				if (kv.Value.productType == IAPProductType.gem)
				{
					normalGemProducts.Add(kv.Value);
				}
				else if (kv.Value.productType == IAPProductType.monthly)
				{
					monthlyGemProduct = kv.Value;
					monthlyVipPid = kv.Key;
				}
				else if (kv.Value.productType == IAPProductType.levelup)
				{
					levelupPkgPid = kv.Key;
				}
			}
			
			
			// Only the name is taken from the key here; shop item pid is left as loaded.
			foreach (var kv in shopItems)
			{
				kv.Value.name = kv.Key;
			}
			
		}

		/// <summary>
		/// Filled by OnLateCreate, which clears it first, so each call rebuilds it.
		/// </summary>
		public List<IAPProductPrototype> normalGemProducts = new List<IAPProductPrototype>();
		public IAPProductPrototype monthlyGemProduct;

		public int GetGachaRefreshCost(int prevRefreshCnt)
		{
			// Past the end of the list, the last refresh cost repeats.
			return gachaRefreshCosts[Mathf.Min(prevRefreshCnt, gachaRefreshCosts.Count - 1)];
		}

		public string GetIapIdBySeltariaProductId(string seltariaProductId)
		{
			// Returns the key of the first product whose id list contains the given id, or null
			// when none matches. Products without a list are skipped.
			foreach (var kv in iapProducts)
			{
				if (!kv.Value.seltariaProductIds.IsNullOrEmpty() && kv.Value.seltariaProductIds.Contains(seltariaProductId))
				{
					return kv.Key;
				}
			}
			return null;
		}

		public bool IsNewArrivalCostume(string costumeId)
		{
            if(sStockList.ContainsKey(costumeId))
            {
				// Both bounds are strict, so a stock is new only between its release and end
				// dates, exclusive. Only ids in the special stock list can qualify.
				return Util.SyncUtcNow > sStockList[costumeId].releaseDate && Util.SyncUtcNow < sStockList[costumeId].endDate;
			}
			return false;
		}
	}
//-------------
	
	public class StockPrototypeBase
	{
		public string icon;
		public string category;
		public string gender;	//"a", "w", "m"
		public string @event;	// ex) s_stock
		public PricePrototype price;
		public System.DateTime releaseDate;
		public System.DateTime endDate;
		
		public bool IsEnsureGender(Gender targetGender)
		{
			// "w" and "m" match only that gender, and "a" matches any gender. Any other value,
			// including null, matches none.
			if ("w" == gender) return targetGender == Gender.w;
			if ("m" == gender) return targetGender == Gender.m;
			if ("a" == gender) return true;
			return false;
		}
	}
	
	public class StockBasePrototypeAdapter : StockListItemAdapter
	{
		string stockId;
		Gender gender;
		public StockBasePrototypeAdapter (string stockId, StockPrototypeBase proto)
		{
			this.stockId = stockId;
			// Parses the stock's gender string as a Gender member name; Enum.Parse throws if it
			// names no member.
			gender = (Gender)System.Enum.Parse(typeof(Gender), proto.gender);
		}
		string StockListItemAdapter.GetStockId()
		{
			return stockId;
		}
		bool StockListItemAdapter.IsExpired()
		{
			return false;
		}
		bool StockListItemAdapter.IsSameGender()
		{
			// Compares with the current character's gender at the time of the call, not when the
			// adapter was built.
			return GameData.Character.gender == gender;
		}
	}
	
	
	public class EventStockPrototype : StockPrototypeBase
	{
		public int cost;
		public string tokenIconName;
	}
	
	public class NormalStockPrototype : StockPrototypeBase
	{
		public int unlockLev;
	}
