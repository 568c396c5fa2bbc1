/*
 * Request with empty send data whose response carries one messenger talk element; OnResponse does
 * nothing with it.
 */
namespace Packet
{
    public class TutorialRouletteGet : Packet<TutorialRouletteGet.SendData, TutorialRouletteGet.ReceiveData>
    {
        public TutorialRouletteGet() : base(false, new SendData(), false, true) { }        
        protected override void OnResponse(ReceiveData data) { }
        public class SendData : SendDataBase { }

        public class ReceiveData : ReceiveDataBase
        {
            public CMessengerTalkElem talkElem;
        }
    }
}
