/*
 * Fills one appraisal row from a Data and, on the show button, rebuilds the appraisal's
 * participants as PictorialUrlInfos. It fetches their pictorials through PictorialManager and
 * opens PictorialAppraisalRankPanel with them. Init must run before OnClickShow, which reads the
 * stored data.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// An appraisal of the player's pictorial by another player: who, when, the grade given;
// its "show button" shows the appraisal's ranking.
public class PictorialAppraisalListItemContext : ListItemContext
{
	public class Data
	{
		public CPictorialAppraisal appraisal;
		public string assessorName;
		public PictorialAppraisalListItemContext listItemContext;	// the row showing it

		public Data(CPictorialAppraisal appraisal, string assessorName)
		{
			this.appraisal = appraisal;
			this.assessorName = assessorName;
		}
	}

	[SerializeField]
	Text _assessor;
	[SerializeField]
	Text _date;
	[SerializeField]
	Text _grade;
	[SerializeField]
	GameObject _rewardGot;

	private Data data;

	public void Init(Data data)
	{
		this.data = data;
		// Links the data back to the row showing it.
		data.listItemContext = this;
		var appraisal = data.appraisal;
		_assessor.text = data.assessorName;
		_date.text = Util.GetServerLocalDateTime(appraisal.GetCreatedTime()).ToString("yyyy.MM.dd HH:mm");
		// The grade shown is the one for the current account.
		_grade.text = string.Format(ST.Get("format_rank"), appraisal.GetGrade(GameData.Account.id));
		_rewardGot.SetActive(appraisal.CheckAlreadyGetReward(GameData.Account.id));
	}

	public void OnClickShow()
	{
		var urlInfos = new List<PictorialUrlInfo>();
		foreach (var p in data.appraisal.participants)
		{
			// Only the current player's own name is filled in; other participants get an empty
			// name.
			string name = p.accountId == GameData.Account.id ? GameData.Account.name : string.Empty;
			urlInfos.Add(new PictorialUrlInfo(p.accountId, name, p.gender, p.index, p.fileKey) { aUrl = p.aUrl, reportCnt = p.reportCnt });
		}
		string title = string.Format(ST.Get("formatPictorialAppraisalHistoryTitle"), data.assessorName);
		Singleton<PictorialManager>.instance.GetPictorials(this, urlInfos, pictorials =>
		{
			// The title and urlInfos captured above reach the panel once the pictorials have
			// arrived.
			UI.Appear<PictorialAppraisalRankPanel>(p => p.Init(pictorials, title, false, urlInfos));
		});
	}
}
