/*
 * Fetches the appraisal history, blocking input through the default doModal. A returned list
 * replaces GameData's, while nameMap stays in the response for the caller.
 */
using System.Collections.Generic;

namespace Packet
{
	public class PictorialAppraisedHistoryGet : Packet<PictorialAppraisedHistoryGet.SendData, PictorialAppraisedHistoryGet.ReceiveData>
	{
		public PictorialAppraisedHistoryGet()
			: base(association: false, sendData: new SendData(), encrypt: false)
		{ }

		protected override void OnResponse(ReceiveData data)
		{
			if (data.appraisedHistory != null)
				GameData.PictorialAppraisedHistory = data.appraisedHistory;
		}

		public class SendData : SendDataBase
		{
		}

		public class ReceiveData : ReceiveDataBase
		{
			public List<CPictorialAppraisal> appraisedHistory;
			public StringMap nameMap;	// assessor account id => name
		}
	}
}
