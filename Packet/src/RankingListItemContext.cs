/*
 * Displays one row of a ranking list. Assigning Data writes the rank, level, name, score,
 * rank-change indicator, selection border and profile image into the serialized UI references in
 * one pass. DataPrototype is a value carrier whose GetWith helpers return copies with one field
 * changed, so a caller updates a row by building a new struct and assigning it again. OnClick
 * forwards the row's Idx through onClick.
 */
using System;

using UnityEngine;
using UnityEngine.UI;


/// <summary>
/// ランキングリストアイテムのコンテキストクラス
/// </summary>
public class RankingListItemContext : ListItemContext
{
    [SerializeField]
    Text _textRank;

    [SerializeField]
    GameObject[] _areaText;

    [SerializeField]
    Image _border;

    [SerializeField]
    RankingDeltaContext _rankingDelta;

    [SerializeField]
    SnsProfileImageLoader _snsProfileImage;

    public struct DataPrototype
    {
		public RankingDataSource.RankDelta rankDelta;
		public int lev;
        public string name;
        public string accountId;
		public double score;
        public RankingDataSource.RankingType rankingType;
        public ProfileImageInfo? profileImageInfo;
        public bool isSelect;

        public DataPrototype(RankingDataSource.RankDelta rankDelta, int lev, 
            string name, string accountId, double score, RankingDataSource.RankingType rankingType,
            ProfileImageInfo? profileImageInfo, bool isSelect)
        {
			this.rankDelta = rankDelta;
            this.lev = lev;
            this.name = name;
            this.accountId = accountId;
            this.score = score;
            this.rankingType = rankingType;
            this.profileImageInfo = profileImageInfo;
            this.isSelect = isSelect;
        }

        /// <summary>
        /// Returns a copy with only isSelect replaced. Because DataPrototype is a struct, the row
        /// does not redraw until the copy is assigned back to Data.
        /// </summary>
        public DataPrototype GetWithIsSelect(bool isSelect)
        {
            return new DataPrototype(this.rankDelta, this.lev, this.name, this.accountId,
                this.score, this.rankingType, this.profileImageInfo, isSelect);
        }

        public DataPrototype GetWithRankingType(RankingDataSource.RankingType rankingType)
        {
            return new DataPrototype(this.rankDelta, this.lev, this.name, this.accountId,
                                     this.score, rankingType, this.profileImageInfo, this.isSelect);
        }
	}
    
    public struct ProfileImageInfo
    {
        public string avatarIconUrl;
        public string snsProfileUrl;
        public KakaoPicStatus snsPicStatus;
        public int ranking;
        public string frameId;
    }

    DataPrototype _data;

	public DataPrototype Data
	{
		get { return _data; }
        set
        {
            _data = value;

            _textRank.text = string.Format(ST.Get("format_rank"), _data.rankDelta.rank);
            // Index 0 of _areaText is the layout for the All ranking and index 1 is for every
            // other type, so the array needs at least two entries. The other layout is hidden, so
            // only one shows at a time.
            int areaIdx = _data.rankingType == RankingDataSource.RankingType.All ? 0 : 1;
            _areaText[areaIdx].SetActive(true);
            _areaText[1 - areaIdx].SetActive(false);

            // Children are found by name, so each layout must contain children named t-lev and
            // t-name. If Find returns null, GetComponent throws here.
            _areaText[areaIdx].transform.Find("t-lev").GetComponent<Text>().text = string.Format(ST.Get("format_level"), _data.lev);
            _areaText[areaIdx].transform.Find("t-name").GetComponent<Text>().text = _data.name;

            // The All layout gets no score text. Its t-score child, if it has one, keeps whatever
            // text it had before.
            if (_data.rankingType != RankingDataSource.RankingType.All)
            {
                string formatKey = _data.rankingType == RankingDataSource.RankingType.Costume ? "formatRankingListCostume" : "formatRankingListDefault";

                if (_data.rankingType == RankingDataSource.RankingType.Costume)
                {
                    // Costume scores are shown using the double's default string form, without
                    // scaling.
                    _areaText[areaIdx].transform.Find("t-score").GetComponent<Text>().text = string.Format(ST.Get(formatKey), _data.score.ToString());
                }
                else
                {
                    // Other scores are divided by 100000 and then rounded. For example, 1,250,000
                    // gives 12.5, which Math.Round's default to-even rule turns into 12.
                    _areaText[areaIdx].transform.Find("t-score").GetComponent<Text>().text = string.Format(ST.Get(formatKey), Math.Round(_data.score / 100000d).ToString());
                }
            }

            _rankingDelta.SetDelta(_data.rankDelta.GetDelta());
            _border.gameObject.SetActive(_data.isSelect);

            // The loader is only initialised when profile info is present. With null, it is left
            // untouched.
            if (_data.profileImageInfo != null)
            {
                _snsProfileImage.InitWithProfileImageInfo(_data.accountId, _data.profileImageInfo.Value);
            }
        }
	}

    /// <summary>
    /// OnClick invokes this with Idx and a fixed false.
    /// </summary>
    public Action<int, bool> onClick;

    /// <summary>
    /// Set by whoever fills the list, and passed back when the row is clicked.
    /// </summary>
    public int Idx;

    public void OnClick()
    {
        onClick.CallIfNotNull(Idx, false);
    }

    /// <summary>
    /// The profile image loader is disposed after the base cleanup.
    /// </summary>
    public override void Dispose()
    {
        base.Dispose();

        _snsProfileImage.Dispose();
    }

}
