/*
 * Uploads the game settings' RemoteStore to the server. The reply is empty and OnResponse does
 * nothing, so local settings are not changed by the response.
 */
namespace Packet
{
    public class GameSettingsUpdate : Packet<GameSettingsUpdate.SendData, GameSettingsUpdate.ReceiveData>
    {
        public GameSettingsUpdate(GameSettings.RemoteStore gameSettings)
            : base(sendData: new SendData { gameSettings = gameSettings })
        { }

        protected override void OnResponse(ReceiveData data)
        { }

        public class SendData : SendDataBase
        {
            public GameSettings.RemoteStore gameSettings;
        }

        public class ReceiveData : ReceiveDataBase
        { }
    }
}
