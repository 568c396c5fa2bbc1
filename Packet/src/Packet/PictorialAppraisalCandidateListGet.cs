/*
 * Asks for pictorials to appraise, optionally drawn only from the given contacts; the
 * parameterless form sends no ids and no friend filter. Both forms block input, since doModal
 * keeps its default, and the reply's url infos are not stored here.
 */
using System.Collections.Generic;

namespace Packet
{
	public class PictorialAppraisalCandidateListGet : Packet<PictorialAppraisalCandidateListGet.SendData, PictorialAppraisalCandidateListGet.ReceiveData>
	{
		public PictorialAppraisalCandidateListGet()
			: this(null, false)
		{ }

		// userIds: the player's contacts as account ids; friendOnly: draw the candidates from them alone
		public PictorialAppraisalCandidateListGet(List<string> userIds, bool friendOnly)
			: base(association: false, sendData: new SendData { userIds = userIds, friendOnly = friendOnly }, encrypt: false)
		{ }

		protected override void OnResponse(ReceiveData data)
		{
		}

		public class SendData : SendDataBase
		{
			public List<string> userIds;
			public bool friendOnly;
		}

		public class ReceiveData : ReceiveDataBase
		{
			public List<PictorialUrlInfo> pictorialUrlInfos;
		}
	}
}
