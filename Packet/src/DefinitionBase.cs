using System;
using System.IO;
using System.Text;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using B83.ExpressionParser;

/// <summary>
/// 정의서 항목. json 문자열과 crc 값을 보유한다.
/// </summary>
public class DefinitionJson
{
	/// <summary>
	/// 정의서 내용
	/// </summary>
	public string jsonString;
	/// <summary>
	/// crc 값
	/// </summary>
	public int crc;

	/// <summary>
	/// Used by EnsureCRCs for names not yet cached; json stays null and crc stays 0.
	/// </summary>
	public DefinitionJson()
	{ }

	public DefinitionJson(string jsonString, int crc)
	{
		this.jsonString = jsonString;
		this.crc = crc;
	}
}

/// <summary>
/// 정수의 최소값과 최대값을 보유한다.
/// </summary>
public class CMinMax
{
	/// <summary>
	/// 정수의 최소값
	/// </summary>
	public int min;
	/// <summary>
	/// 정수의 최대값 
	/// </summary>
	public int max;

	/// <summary>
	/// 지정한 정수가 최소값과 최대값 사이에 존재하는지 검사한다.
	/// </summary>
	/// <param name="v">최소값 ~ 최대값 사이인지를 검사하는 정수</param>
	public bool Contains(int v)
	{
		// Both bounds are inclusive; when min > max no value is contained.
		return v >= this.min && v <= this.max;
	}
}

/// <summary>
/// thrown in OnReceiveDefinitionGet(
/// </summary>
public class DefException : Exception
{
	private Exception realException;
	public DefException(string message, Exception realException) : base(message)
	{
		this.realException = realException;
	}
	/// <summary>
	/// Reports the wrapped exception's trace, so logs point at the deserialization failure.
	/// realException must not be null or this getter throws.
	/// </summary>
	public override string StackTrace
	{
		get
		{
			return realException.StackTrace;
		}
	}
}

/// <summary>
/// 정의서 로드 및 관리를 담당한다.
/// </summary>
public static class Def
{
	#region Defintion Properties
	/// <summary>
	/// 정의서를 동적으로 관리하기 위한 정의서 항목에 대한 Reflection 자료구조
	/// </summary>
	private static Dictionary<string, PropertyInfo> definitionPropertyMap = null;
	/// <summary>
	/// 로컬 캐시에서 읽은 json과 crc의 자료구조
	/// </summary>
	private static Dictionary<string, DefinitionJson> definitionJson = new Dictionary<string, DefinitionJson>();
    /// <summary>
    /// 하드 코딩된 정의서 항목에 대한 자료 구조
    /// </summary>
    private static Dictionary<string, object> embededDefinitionMap = new Dictionary<string, object>();
	/// <summary>
	/// 로딩이 완료된 정의서 목록
	/// 어플 재시작을 하지 않는 이상 목록은 갱신되지 않는다.
	/// </summary>
	private static List<string> dataReadiness = new List<string>();

	/// <summary>
	/// Every writable static property becomes a definition slot keyed by its name and gets a
	/// default instance, so reads before loading do not see null. The gender selectors have no
	/// setter and are excluded. The map must exist before LoadEmbededTable, which overwrites these
	/// defaults.
	/// </summary>
	static Def()
	{
		// get all definition property list
		definitionPropertyMap = new Dictionary<string, PropertyInfo>();

		// get all definition properties and create instances
		foreach (var pi in typeof(Def).GetProperties())
		{
			if (pi.CanWrite)
			{
				definitionPropertyMap[pi.Name] = pi;
                pi.SetValue(null, Activator.CreateInstance(pi.PropertyType), null);
			}
		}

        // load embedded tables
        LoadEmbededTable();
	}

    /// <summary>
	/// 기본 정의서
	/// </summary>
	public static CGeneralDefinition generalDefinition { get; set; }
    /// <summary>
    /// ui 정의서
    /// </summary>
    public static CUIConsts uiConsts { get; set; }
	/// <summary>
	/// 공용 상점 정의서
	/// </summary>
	public static CStockCommonDefinition stockDefinition_c { get; set; }
	/// <summary>
	/// 남자 상점 정의서
	/// </summary>
	public static CStockDefinition stockDefinition_m { get; set; }
	/// <summary>
	/// 여자 상점 정의서
	/// </summary>
	public static CStockDefinition stockDefinition_w { get; set; }
	/// <summary>
	/// 의상 정의서
	/// </summary>
	public static CCostumeDefinition costumeDefinition { get; set; }
    /// <summary>
    /// 애니메이션 정의서
    /// </summary>
    public static CAnimDefinition animDefinition { get; set; }
	/// <summary>
	/// 멤버쉽 정의서
	/// </summary>
	public static CMembershipDefinition membershipDefinition { get; set; }
	/// <summary>
	/// 이벤트 정의서
	/// </summary>
	public static CEventDefinition eventDefinition { get; set; }
	/// <summary>
	/// 도감 정의서
	/// </summary>
	public static CPictorialDefinition pictorialDefinition { get; set; }
	/// <summary>
	/// 컨테스트 남성 정의서
	/// </summary>
	public static CContestDefinition contestDefinition_m { get; set; }
	/// <summary>
	/// 컨테스트 여성 정의서
	/// </summary>
	public static CContestDefinition contestDefinition_w { get; set; }
	/// <summary>
	/// 룰렛 정의서
	/// </summary>
	public static CRouletteDefinition rouletteDefinition { get; set; }
	/// <summary>
	/// 색상 정의서
	/// </summary>
	public static ColorDefinition colorDefinition { get; set; }
	/// <summary>
	/// 싱글 모드 여성 정의서
	/// </summary>
	public static CSingleModeDefinition singleModeDefinition_w { get; set; }
	/// <summary>
	/// 싱글 모드 남성 정의서
	/// </summary>
	public static CSingleModeDefinition singleModeDefinition_m { get; set; }
	/// <summary>
	/// npc 여성 정의서
	/// </summary>
	public static CNpcDefinition npcDefinition_w { get; set; }
	/// <summary>
	/// npc 남성 정의서
	/// </summary>
	public static CNpcDefinition npcDefinition_m { get; set; }
	/// <summary>
	/// 테이스트 캐치 여성 정의서
	/// </summary>
	public static CTasteCatchDefinition tasteCatchDefinition_w { get; set; }
	/// <summary>
	/// 테이스트 캐치 남성 정의서
	/// </summary>
	public static CTasteCatchDefinition tasteCatchDefinition_m { get; set; }
	/// <summary>
	/// 패밀리 정의서
	/// </summary>
	public static CFamilyDefinition familyDefinition { get; set; }
	/// <summary>
	/// 튜토리얼 정의서
	/// </summary>
	public static CTutorialDefinition tutorialDefinition { get; set; }
	/// <summary>
	/// 보상 정의서
	/// </summary>
	public static CRewardDefinition rewardDefinition { get; set; }
	/// <summary>
	/// 경험치, 레벨 정의서
	/// </summary>
	public static CExpDefinition expDefinition { get; set; }
	/// <summary>
	/// 노티 정의서
	/// </summary>
	public static CNotiDefinition notiDefinition { get; set; }
	/// <summary>
	/// 메신저 정의서
	/// </summary>
	public static CMessengerDefinition messengerDefinition { get; set; }
	/// <summary>
	/// 컬렉션 정의서
	/// </summary>
	public static CCollectionDefinition collectionDefinition { get; set; }
	/// <summary>
	/// 미션 정의서
	/// </summary>
	public static CMissionDefinition missionDefinition { get; set; }
	/// <summary>
	/// 공지 정의서
	/// </summary>
	public static CNoticeDefinition noticeDefinition { get; set; }
	/// <summary>
	/// 연구 틴 정식 등록 정의서
	/// </summary>
	public static CResearchDefinition researchDefinition { get; set; }
	/// <summary>
	/// 틴 정장 등록 정의서
	/// </summary>
	public static CAuditionDefinition auditionDefinition { get; set; }
	/// <summary>
	/// 옷감 정의서
	/// </summary>
	public static CCostumeMaterialDefinition costumeMaterialDefinition { get; set; }
	/// <summary>
	/// 금칙어 정의서
	/// </summary>
	public static CNgWordDefinition ngWordDefinition { get; set; }
	/// <summary>
	/// 설문 정의서
    /// </summary>
    public static CEnqueteDefinition enqueteDefinition { get; set; }
    /// <summary>
    /// 랭킹 정의서
    /// </summary>
    public static CRankingDefinition rankingDefinition { get; set; }
    /// <summary>
    /// 아바타 ui 정보 정의서
    /// </summary>
    public static CAvatarUiDirecting avatarUiDirecting { get; set; }
    /// <summary>
    /// 등급 프레임 정의서
    /// </summary>
    public static CUserFrameDefinition userFrameDefinition { get; set; }
    /// <summary>
    /// Selects by the current character; any gender other than m yields the w definition.
    /// </summary>
    public static CSingleModeDefinition singleModeDefinition
    {
        get
        {
            if (GameData.Character.gender == Gender.m)
                return singleModeDefinition_m;
            else
                return singleModeDefinition_w;
        }
    }
    public static CSingleModeDefinition GetSingleModeDefinition(Gender gender)
    {
        // Tests for w, so any other gender yields m, the opposite default of the property above.
        return (gender == Gender.w) ? singleModeDefinition_w : singleModeDefinition_m;
    }
	
	public static CNpcDefinition npcDefinition
	{
		get
		{
			if (GameData.Character.gender == Gender.m)
				return npcDefinition_m;
			else
				return npcDefinition_w;
		}
	}
	public static CNpcDefinition GetNpcDefinition(Gender gender)
    {
        return (gender == Gender.w) ? npcDefinition_w : npcDefinition_m;
    }
	
	public static CTasteCatchDefinition tasteCatchDefinition
	{
		get
		{
			if (GameData.Character.gender == Gender.m)
				return tasteCatchDefinition_m;
			else
				return tasteCatchDefinition_w;
		}
	}
	/// <summary>
	/// Gender is a string here; only "w" selects the w table, and anything else, including null,
	/// gives m.
	/// </summary>
	public static CTasteCatchDefinition GetTasteCatchDefinition(string gender)
    {
        return (gender == "w") ? tasteCatchDefinition_w : tasteCatchDefinition_m;
    }
	
	/// <summary>
	/// 캐릭터 성별에 따른 컨테스트 정의서 항목
	/// </summary>
	public static CContestDefinition contestDefinition
	{
		get
		{
			if (GameData.Character.gender == Gender.m)
				return contestDefinition_m;
			else
				return contestDefinition_w;
		}
	}
    /// <summary>
    /// 성별에 따른 컨테스트 정의서 항목
    /// </summary>
    public static CContestDefinition GetContestDefinition(Gender gender)
    {
        return (gender == Gender.w) ? contestDefinition_w : contestDefinition_m;
    }
    public static CStockDefinition stockDefinition
    {
        get
        {
            if (GameData.Character.gender == Gender.m)
                return stockDefinition_m;
            else
                return stockDefinition_w;
        }
    }
	
	/// <summary>
	/// Searches w, then m, then common; an id in both gender tables resolves to the w entry.
	/// </summary>
	public static StockPrototypeBase GetStockInfo(string stockId)
	{
		StockPrototypeBase stockInfo = stockDefinition_w.GetStockInfo(stockId);
		if (stockInfo != null)
		{
			return stockInfo;
		}
		
		stockInfo = stockDefinition_m.GetStockInfo(stockId);
		if (stockInfo != null)
		{
			return stockInfo;
		}
		
		if (stockDefinition_c.sStockList.ContainsKey(stockId))
		{
			return stockDefinition_c.sStockList[stockId];
		}
		
		return null;
	}
	
	public static StringTable stringTable { get; set; }	
	public static StringMap stockST { get; set; }
	public static StringMap addressST { get; set; }
	public static CostumeST costumeST { get; set; }
	public static CEventST eventST { get; set; }
	public static CContestST contestST { get; set; }
	public static CTutorialST tutorialST { get; set; }
	public static StringMap missionST { get; set; }
	public static StringMap messengerST { get; set; }
	public static StringMap costumeMaterialST { get; set; }
	public static StringMap npcRequestST { get; set; }
	public static StringMap enqueteST { get; set; }
	public static StringMap pictorialST { get; set; }
	public static StringMap collectionST { get; set; }
	public static CFamilyST familyST { get; set; }
	public static CGeneralST generalST { get; set; }
	public static CNpcST npcST_m { get; set; }
	public static CNpcST npcST_w { get; set; }
	public static StringMap singleModeST { get; set; }
	public static CTasteCatchST tasteCatchST { get; set; }
	public static StringMap userFrameST { get; set; }
	#endregion
	
	public static StringMap urls { get; set; }
	
	/// <summary>
	/// Captured once at class initialization; each cache file is &lt;name&gt;.txt in this folder.
	/// </summary>
	private static string saveDataPath = Application.temporaryCachePath;
	
	/// <summary>
	/// 정의서 항목의 개수
	/// </summary>
	public static int getAllDefCount()
	{
		return definitionPropertyMap.Count;
	}
	/// <summary>
    /// 로딩 완료된 정의서 항목의 개수
	/// </summary>
	public static int getReadinessDefCount()
	{
		return dataReadiness.Count;
	}
	
	/// <summary>
    /// 로딩이 완료되었는지
	/// </summary>
	public static bool AllDataReady()
	{
		// True only when every slot name was marked ready; with no slots it returns true.
		foreach (var def in definitionPropertyMap)
		{
			if (!dataReadiness.Contains(def.Key))
			{
				return false;
			}
		}
		
		return true;
	}

	/// <summary>
	/// 정의서를 갱신한다.
    /// 로컬 캐시에서 json 문자열을 꺼낸 후 - definitionJson
    /// 서버로 변경분을 요청한다. - OnReceiveDefinitionGet
	/// </summary>
	public static void UpdateDefinitionDataFromServer()
	{
		// Returns immediately; progress is observed through AllDataReady and getReadinessDefCount.
		MonoSingleton<WWWHelper>.instance.StartCoroutine(UpdateDefinitionDataFromServerCoroutine());
	}
	
	/// <summary>
    /// 서버로 변경분 요청 콜루틴
    /// A1. 로컬 캐시에서 json 문자열을 꺼낸다. (A2)
    /// A2. json 문자열과 crc를 memory에 보관한다.
	/// </summary>
	private static IEnumerator UpdateDefinitionDataFromServerCoroutine()
	{
		var newItems = new List<string>();
		var existingItems = new Dictionary<string, int>();
		
		// Cleared first, so every definition counts as not ready until this pass's reply is
		// processed.
		dataReadiness.Clear();
		
		// 새로 다운로드 받을 정의서 목록 : newItems
		// 이미 다운로드 되어있는 정의서의 목록과 crc : existingItems
		foreach (var elem in definitionPropertyMap)
		{
			var which = elem.Key;
			
			// try load from cache
			string jsonString = null;
			bool alreadyExist = false;
			int crc = 0;
			
			// Loads one cached file at a time and waits for each before moving to the next.
			yield return ThreadedAction.StartCoroutine(delegate ()
			{
				alreadyExist = LoadData(which, out jsonString, out crc);
			}, null);
			
			// alreadyExist 캐싱 파일 조회 결과
			if (alreadyExist)
			{
				// 캐싱된 정의서 파일이 이미 조회된 경우
				if (alreadyExist)
				{
					// Kept in memory because a reply item without data is parsed from this stored
					// json.
					definitionJson[which] = new DefinitionJson(jsonString, crc);
				}
			}
            
            // 캐싱 파일 조회를 시도했는데, 해당 정의서 파일이 조회된 경우
			if (alreadyExist)
			{
                // 이미 다운로드 되어있는 정의서의 목록과 crc
                // 서버로 부터 받아온 crc와 갱신할 리스트들을 비교하기 위해서 필요하다.
				existingItems[which] = crc;
			}
			else
			{
                // 캐싱 파일 조회를 시도했는데, 해당 정의서 파일이 조회되지 않은 경우
                // 서버에서 새로 다운로드 받을 정의서 목록
				newItems.Add(which);
			}
		}

		// 정의서 변경 사항을 서버에 요청한다.
		new Packet.DefinitionGet(newItems, existingItems).Send(OnReceiveDefinitionGet, null);
		
		yield return 0;
	}
	
	/// <summary>
    /// 정의서의 crc 값들을  ddc 의 crc 값으로 비교한 후 
    /// 정의서에 변경 요청한다.
	/// </summary>
	/// <param name="ddc">엔진으로 부터 내려 받는 정의서의 crc</param>
	public static void EnsureCRCs(Dictionary<string, int> ddc)
	{
		// Only names that are definition slots are checked. The local crc, not the one in ddc, is
		// sent for each mismatch.
		var existingItems = new Dictionary<string, int>();
		
		// dictionary definitionJson 에서 ddc 와 값이 일치하는 항목을 제거하여
		// 값이 다른 항목에 대해서만 정의서를 요청한다.
		foreach (var elem in ddc)
		{
            // strTable 등
			var which = elem.Key;
			var crc = elem.Value;
			
			if (!definitionPropertyMap.ContainsKey(which))
			{
				continue;
			}
			
			if (!definitionJson.ContainsKey(which))
			{
				// Placeholder so the compare below has an entry; its crc is 0.
				definitionJson[which] = new DefinitionJson();
			}
			
			if (definitionJson[which].crc != crc)				
			{
				existingItems[which] = definitionJson[which].crc; 
			}
		}

		// 갱신된 항목에 대해서만 서버에 요청한다.
		if (existingItems.Count > 0)
		{
			new Packet.DefinitionGet(null, existingItems).Send(OnReceiveDefinitionGet, null);
		}
	}
	
	/// <summary>
	/// 코드에 임베딩 된 정의서에 대해서 로드한다.
	/// </summary>
	private static void LoadEmbededTable()
	{
        // get all embedded Definition resources and apply each
		foreach (var ta in Resources.LoadAll<TextAsset>("Definition"))
		{
			// if lang specific table, apply only selected lang resources
			if ((ta.name.CustomStartsWith("stringTable")) &&
				(ta.name.IndexOf(PhoneInterface.GetSelectedLang().ToString()) < 0))
			{
				continue;
			}

            // _ 기호를 제외한 문자열을 정의서 항목 이름으로 사용한다.
            // stringTable_ko.json -> stringTable
			var which = ta.name; 
			// Drops the part after the last underscore: stringTable_ko becomes stringTable, and
			// a_b_c becomes a_b.
			if (which.LastIndexOf('_') > -1)
			{
				which = which.Substring(0, which.LastIndexOf('_'));
			}
			
			if (definitionPropertyMap.ContainsKey(which))
			{
				var pi = definitionPropertyMap[which];
				var obj = JsonMapper.Deserialize(ta.text, pi.PropertyType);
				pi.SetValue(null, obj, null);
                
                // store embeded table
                embededDefinitionMap[which] = obj;
			}
		}
	}
	
	/// <summary>
	/// 정의서 조각을 병합하는
	/// </summary>
	private static void OnReceiveDefinitionGet(Packet.DefinitionGet.ReceiveData data)
	{
		MonoSingleton<WWWHelper>.instance.StartCoroutine(ProcessDefinitionDataCoroutine(data));
	}
	
	/// <summary>
	/// 정의서 데이타의 처리를 중단시킨다.
	/// </summary>
	public static void Suspend()
	{
		// Processing pauses between items, never inside one; the current item finishes first.
		suspended = true;
	}
	
	/// <summary>
	/// 다운로드한 정의서 데이타를 중단한 시점부터 재개한다.
	/// </summary>
	public static void Resume()
	{
		suspended = false;
	}
	
	private static bool busy = false;
	private static bool suspended = false;
	
	/// <summary>
	/// 정의서 데이타가 서버로 부터 합성되고 있는지 
	/// </summary>
	public static bool isBusy()
	{
		return busy;
	}
	
	/// <summary>
	/// 정의서를 처리하는 코루틴
	/// 서버로 부터 받은 정의서의 변경분을 합성한다.
	/// </summary>
	/// <param name="data">정의서가 포함된 응답 패킷</param>
	private static IEnumerator ProcessDefinitionDataCoroutine(Packet.DefinitionGet.ReceiveData data)
	{
		// A second reply waits, polling once per frame, until the one in progress finishes.
		while (busy)
		{
			yield return 0;
		}
		busy = true;
		
		var listIDef2 = new List<IDef2>();
		
		foreach (var item in data.changes)
		{
			if (item.Value != null)
			{
				var which = item.Key;
				string jsonString = null;

				// With data, the base64 zip is decoded and cached to disk. Without data, the json
				// already in definitionJson is reused, and it must exist.
				if (item.Value.data != null)
				{
					yield return ThreadedAction.StartCoroutine(delegate ()
						{
							jsonString = Util.Unzip(Convert.FromBase64String(item.Value.data));
							
							// Saves the zipped base64 form, which is what LoadData decodes.
							SaveData(which, item.Value.data);
						}, null);
						
					// save json string and crc
					definitionJson[which] = new DefinitionJson(jsonString, item.Value.crc);
				}

                // 두가지 방식을 지원한다.
                // 클래스가 Def 로 부터 생성될 경우
                // 1. OnCreate
                // Def.EmbededField 와 casting 하여 객체 캐시할 경우
                // 2. OnCreate(객체)
                 
				jsonString = definitionJson[which].jsonString;
				
				if (definitionPropertyMap.ContainsKey(which))
				{
					var pi = definitionPropertyMap[which];
					object parsed = null;

					yield return ThreadedAction.StartCoroutine(delegate ()
						{
							try
							{
								parsed = JsonMapper.Deserialize(jsonString, pi.PropertyType);
							}
							catch (Exception e)
							{
								// Wrapped so the message names the failing definition while
								// keeping the original stack trace.
								var ex = new DefException
								(String.Format("exception in definition: {0} log: {1}", which, e.Message), e);
								throw ex;
							}
						}, null);
					
					// Replaces the property with a new object; references to the previous instance
					// held elsewhere keep the old data.
					pi.SetValue(null, parsed, null);

                    // Def.xxx 구현에 대한 콜백
                    if (parsed is IDef)
                    {
                        (parsed as IDef).OnCreate();
                    }

					// OnLateCreate is deferred until every item of this reply is set; code that
					// reads other definitions belongs there.
					if (parsed is IDef2)
					{
						listIDef2.Add(parsed as IDef2);
					}

                    // Def.EmbededField 와 함께 호출되는 구현에 대한 콜백
					if ((parsed is IEmbededDef) &&
						(embededDefinitionMap.ContainsKey(which)))
					{
						(parsed as IEmbededDef).OnCreate(embededDefinitionMap[which]);
					}
				}
				
				dataReadiness.Add(item.Key);
			}
			else
			{
				// A null item clears the stored json and crc but leaves the current object in
				// place, and still counts as ready.
				definitionJson[item.Key] = new DefinitionJson(String.Empty, 0);
				dataReadiness.Add(item.Key);
			}
			// Suspension is checked after each item and polled once per frame.
			while (suspended)
			{
				yield return 0;
			}
		}

		// Late callbacks run in reply order once all items are applied.
		foreach (var item in listIDef2)
		{
			item.OnLateCreate();
		}

		busy = false;
		yield return 0;
	}
	
	private static void SaveData(string filename, string jsonZipBase64)
	{
        try
        {
            // Overwrites any previous file and writes UTF-8 without a BOM. Failures are ignored,
            // leaving the old cache or none.
            var sw = new StreamWriter(Def.saveDataPath + "/" + filename + ".txt", false, new UTF8Encoding(false));
            sw.Write(jsonZipBase64);
            sw.Close();
        }
	    catch (Exception)
        {
		    // do nothing
        }
	}
	
	/// <summary>
	/// Any failure, including a missing file, bad base64 or a bad archive, returns false with empty
	/// json and crc 0, so the name is requested as new.
	/// </summary>
	private static bool LoadData(string filename, out string jsonString, out int crc)
	{
		try
		{
			var sr = new StreamReader(Def.saveDataPath + "/" + filename + ".txt", new UTF8Encoding(false));
			jsonString = Util.Unzip(Convert.FromBase64String(sr.ReadToEnd()));
            crc = CRC32.Calc(jsonString);
			sr.Close();
			return true;
		}
		catch (System.IO.FileNotFoundException)
		{
			jsonString = String.Empty;
			crc = 0;
			return false;
		}
		catch (Exception)
		{
			jsonString = String.Empty;
			crc = 0;
			return false;
		}
	}
}
