using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// costume 클래스
/// </summary>
public class CostumeInfo : SimpleCostumeInfo
{
    /// <summary>
    /// Icon size lerp stored as a whole percentage, so 75 means 0.75. It must stay equal to the 75
    /// that GetNullRemovedDictionary skips, because JSON written with the default carries no "sl".
    /// </summary>
    public int sl = 75; // costume icon size lerp : default 0.75f
    /// <summary>
    /// Must stay equal to the 16 that GetNullRemovedDictionary skips, because JSON written with the
    /// default carries no "at".
    /// </summary>
    public int at = 16; // costume icon alpha threshold

    #region

    #region JSON-WRITE-ONLY

    /// <summary>
    /// 【JSON-ONLY 항목】body : Dictionary[카테고리명, 의상명] JSON 정보
    /// </summary>
    public Dictionary<string, string> b;
    /// <summary>
    /// 【JSON-ONLY 항목】face : Dictionary[카테고리명, 의상명] JSON 정보
    /// </summary>
    public Dictionary<string, string> f;
    /// <summary>
    /// 【JSON-ONLY 항목】skin : Dictionary[카테고리명, 의상명] JSON 정보
    /// </summary>
    public Dictionary<string, string> s;
    /// <summary>
    /// 【JSON-ONLY 항목】palettesCount : 팔레트별 픽셀수
    /// </summary>
    public List<int> pn;
    /// <summary>
    /// 【JSON-ONLY 항목】shader symmetric : 양면 옷
    /// </summary>
    public int ss;

    /// <summary>
    /// base [아바타 축, 카메라 위치] 값
    /// </summary>
    public string ps;

    /// <summary>
    /// tag
    /// </summary>
    public List<string> tag;
    /// <summary>
    /// concept
    /// </summary>
    public List<string> concept;
    /// <summary>
    /// materials
    /// </summary>
    public Dictionary<string, int> materials;
    #endregion

    #region JSON-WRITE-ONLY-Constructor

    /// <summary>
    /// CostumeInfo() → JSON-WRITE-ONLY 객체 생성
    /// </summary>
    public CostumeInfo()
    {
    }

    /// <summary>
    /// CostumeInfo(type, name, list) → CostumeImportProcessor JSON-WRITE 객체 생성
    /// </summary>
    public CostumeInfo(string type, string di, List<string> p, bool deepCopy)
    {
        this.type = type;
        // Until parts or a skin tone exist, this setter loads "<di>.txt" and overwrites the type
        // just assigned. The p below is assigned afterwards, so the list passed in wins.
        this.di = di;
        // A deep copy keeps later changes to the caller's list out of this costume. Otherwise both
        // share one list.
        if (deepCopy)
        {
            this.p = new List<string>();
            this.p.AddRange(p);
        }
        else
        {
            this.p = p;
        }
    }

    /// <summary>
    /// CostumeInfo(compose...) → costume 정보 생성
    /// 단, 피스북에서 읽어들일 때는 별도로 구현을 해줌
    /// </summary>
    public CostumeInfo(AvatarComposeInfo composeInfo, List<string> palettes, List<int> palettePixelCounts, bool forceTwoSided, string costumeDefId, CostumeTypeTag costumeTypeTag, CostumeConcept costumeConcept, CostumeMaterial materials, float iconSizeLerp, float iconBoundAlphaThreshold, string avatarBoneAndCameraPresetName)
    {
        // Only Body, Face and Skin are kept. A part with no non-default entries leaves its field
        // null.
        foreach (PartType part in Enum.GetValues(typeof(PartType)))
        {
            var partEntries = composeInfo.GetPartIgnoringDefault(part);
            if (partEntries.Count > 0)
            {
                switch (part)
                {
                    case PartType.Body:
                        b = partEntries; break;
                    case PartType.Face:
                        f = partEntries; break;
                    case PartType.Skin:
                        s = partEntries; break;
                }
            }
        }

        // With no part entries at all, the costume is a skin tone only, and pn and ss stay unset.
        if (b.IsNullOrEmpty() && f.IsNullOrEmpty() && s.IsNullOrEmpty())
        {
            this.st = composeInfo.GetSkinTone();
        }
        else
        {
            if (palettePixelCounts.Count > 0)
            {
                pn = palettePixelCounts;
            }
            // ss becomes 1 only when forceTwoSided is false. Otherwise it stays 0 and is left out
            // of the JSON.
            if (forceTwoSided == false)
            {
                ss = 1;
            }
        }

        // For example, 0.754 gives 75 and 16.4 gives 16.
        this.sl = UnityEngine.Mathf.RoundToInt(iconSizeLerp * 100);
        this.at = UnityEngine.Mathf.RoundToInt(iconBoundAlphaThreshold);

        // 아바타 축, 카메라 위치 기본값 추가저장
        ps = avatarBoneAndCameraPresetName;
        // A null or empty palette list leaves p unchanged.
        if (!palettes.IsNullOrEmpty())
            this.p = palettes;

        if (costumeTypeTag != null)
        {
            type = costumeTypeTag.Type;
            tag = costumeTypeTag.GetTagAsList();
        }
        if (costumeConcept != null)
        {
            concept = costumeConcept.GetConceptAsList();
        }
        if (materials != null)
        {
            this.materials = materials.GetMaterial();
        }
        // Assigned last, so when b, f, s and st are all empty, the setter's load replaces every
        // value set above.
        di = costumeDefId;
    }

    #endregion
    #endregion

    #region Get/Set

    /// <summary>
    /// 【JSON-ONLY 항목】PieceBook 의상 고유id only
    /// </summary>
    public string di
    {
        get
        {
            return _di;
        }

        set
        {
            this._di = value;
            // Loads from the asset only when no parts and no skin tone are held; otherwise only
            // _di changes. A missing asset or failed parse leaves the fields as they were. p and
            // di are never taken from the file.
            if (b.IsNullOrEmpty() && f.IsNullOrEmpty() && s.IsNullOrEmpty() && string.IsNullOrEmpty(st))
            {
                var textAsset = (TextAsset)MonoSingleton<CachedAsset>.instance.GetAssetNow<TextAsset>(AssetWhere.AssetBundle, this.di + ".txt", true);
                if (textAsset == null) return;
                CostumeInfo jsonInfo = JsonMapper.Deserialize<CostumeInfo>(textAsset.text);
                if (jsonInfo == null) return;
                this.b = jsonInfo.b;
                this.f = jsonInfo.f;
                this.s = jsonInfo.s;
                this.st = jsonInfo.st;
                this.pn = jsonInfo.pn;
                this.ss = jsonInfo.ss;
                this.sl = jsonInfo.sl;
                this.at = jsonInfo.at;
                this.ps = jsonInfo.ps;
                this.type = jsonInfo.type;
                this.tag = jsonInfo.tag;
                this.concept = jsonInfo.concept;
                this.materials = jsonInfo.materials;
            }
        }
    }
    /// <summary>
    /// The p list is shared with the result, not copied.
    /// </summary>
    public SimpleCostumeInfo GetSimpleCostumeInfo()
    {
        SimpleCostumeInfo simpleCostumeInfo = new SimpleCostumeInfo()
        {
            di = this.di,
            p = this.p,
            type = this.type
        };

        return simpleCostumeInfo;
    }

    #endregion

    /// <summary>
    /// CostumeInfo CLASS COMMON FUNCTION : 아바타 JSON 파일 생성
    /// </summary>
    public string ToJson()
    {
        return JsonMapper.Serialize(this.GetNullRemovedDictionary());
    }
    /// <summary>
    /// 아바타 Json을 파일에 쓰기 위해 Null 및 default 항목들을 제거하는 과정
    /// </summary>
    public Dictionary<string, object> GetNullRemovedDictionary()
    {
        // Null fields are omitted, and so are ss 0, sl 75 and at 16 as defaults. Empty collections
        // are still written.
        Dictionary<string, object> n = new Dictionary<string, object>();
        if (this.b != null) n.Add("b", this.b);
        if (this.f != null) n.Add("f", this.f);
        if (this.s != null) n.Add("s", this.s);
        if (this.st != null) n.Add("st", this.st);
        if (this.p != null) n.Add("p", this.p);

        if (this.pn != null) n.Add("pn", this.pn);
        if (this.ss != 0) n.Add("ss", this.ss);
        if (this.sl != 75) n.Add("sl", this.sl); // default to 0.75
        if (this.at != 16) n.Add("at", this.at);
        if (this.ps != null) n.Add("ps", this.ps);

        if (this.di != null) n.Add("di", this.di);
        if (this.type != null) n.Add("type", this.type);
        if (this.tag != null) n.Add("tag", this.tag);
        if (this.concept != null) n.Add("concept", this.concept);
        if (this.materials != null) n.Add("materials", this.materials);
        return n;
    }

    /// <summary>
    /// GetParts - part에 따른 DICTIONARY 조회
    /// </summary>
    public Dictionary<string, string> GetParts(PartType partType)
    {
        // Any other part type has no dictionary and gives null.
        switch (partType)
        {
            case PartType.Body:
                return this.b;
            case PartType.Face:
                return this.f;
            case PartType.Skin:
                return this.s;
            default:
                return null;
        }
    }

    /// <summary>
    /// 겹치는 파츠가 있으면 → True
    /// 상의-원피스 겹치지 않으면 → False
    /// 겹치면 → True
    /// 원피스가 겹치면 → True
    /// </summary>
    public bool HasCommonPart(CostumeInfo ci, bool ignoreOnepiece = false)
    {
        // Any category key shared within the same part is a conflict. With ignoreOnepiece, shared
        // keys do not count when this costume's type is "lbub".
        foreach (PartType pt in Enum.GetValues(typeof(PartType)))
        {
            Dictionary<string, string> partInfo1 = GetParts(pt);
            Dictionary<string, string> partInfo2 = ci.GetParts(pt);
            if (partInfo1 == null || partInfo2 == null)
                continue;

            foreach (var p1 in partInfo1)
            {
                // ignore onepiece
                if (ignoreOnepiece)
                {
                    if (partInfo2.ContainsKey(p1.Key) && this.type != "lbub")
                        return true;
                }
                else
                {
                    if (partInfo2.ContainsKey(p1.Key))
                        return true;
                }
            }

        }
        // Two skin tones always conflict.
        if (st != null && ci.st != null)
            return true;

        // 타입이 같으면 → 무조건
        if (this.type == ci.type) return true;

        // 피스북 원피스 처리
        if (ignoreOnepiece == false)
        {
            if (this.type == "lbub")
            {
                if ((ci.type == "lb") || (ci.type == "ub"))
                {
                    return true;
                }
            }
        }

        if (ci.type == "lbub")
        {
            if ((this.type == "lb") || (this.type == "ub"))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// 【피스북 API】의상별 같은 아이템인지 체크 (피스북서버 별도API 정보로 체크)
    /// </summary>
    public bool SameCostumesById(CostumeInfo other)
    {
        // Compares di only; parts and palettes are ignored.
        return (this.di == other.di);
    }

    /// <summary>
    /// 의상별 같은 아이템인지 체크
    /// </summary>
    public bool SameCostumes(CostumeInfo other, bool checkSamePalette = false)
    {
        if (other == null)
        {
            return false;
        }

        // Two skin colors are compared by di alone.
        if (this.type == "skinColor" && other.type == "skinColor")
        {
            return this.di == other.di; // skincolor 체크
        }

        // 차림새 체크
        if ((this.b.IsNullOrEmpty() && !other.b.IsNullOrEmpty()) || (!this.b.IsNullOrEmpty() && !this.b.IsSame(other.b)))
        {
            return false;
        }
        // 얼굴 체크
        if ((this.f.IsNullOrEmpty() && !other.f.IsNullOrEmpty()) || (!this.f.IsNullOrEmpty() && !this.f.IsSame(other.f)))
        {
            return false;
        }
        // 스킨 체크
        if ((this.s.IsNullOrEmpty() && !other.s.IsNullOrEmpty()) || (!this.s.IsNullOrEmpty() && !this.s.IsSame(other.s)))
        {
            return false;
        }

        // Palettes count only when asked, so recolors match by default.
        if (checkSamePalette)
        {
            // 팔레트 체크
            if ((this.p.IsNullOrEmpty() && !other.p.IsNullOrEmpty()) || (!this.p.IsNullOrEmpty() && !this.p.IsSame(other.p)))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// face 또는 skincolor 는 동시착용허용 (아바타 강제 출력 용)
    /// </summary>
    public bool IsKeepAllAvatarCostume()
    {
        return type == "face" || type == "skinColor";
    }
}
