/*
 * Sends the list of integer answers, as passed, for the research identified by researchId. The
 * reply has no fields and OnResponse changes nothing locally.
 */
using System.Collections.Generic;

namespace Packet
{
    public class ResearchAnswerSend: Packet<ResearchAnswerSend.SendData, ResearchAnswerSend.ReceiveData>
    {
        public ResearchAnswerSend(string researchId, List<int> answers) : base(association: true,
            sendData: new SendData
            {
                researchId = researchId,
                answers = answers
            }, encrypt: false)
        {
        }

        protected override void OnResponse(ReceiveData data)
        {
        }

        public class SendData : SendDataBase
        {
            public string researchId;
            public List<int> answers;
        }

        public class ReceiveData : ReceiveDataBase
        {
        }
    }
}
