/*
 * Handles the server's notice that it is ending this connection, and branches on the destroy type.
 * A user ban or a duplicate login marks the session as logged out and shows a localized message
 * whose close callback quits the application. Any type not listed in the switch falls through with
 * no action.
 */
namespace Tcp
{
    public class SConnectionDestroy : ServerPacket
    {
        public ConnectionDestroyType type;

        public SConnectionDestroy()
        {
        }

        public override void OnReceive()
        {
            switch (this.type)
            {
                case ConnectionDestroyType.UserBan:
                    MonoSingleton<Session>.instance.isLoggedIn = false;
                    UI.ShowMessageBoxST("ConnectionDestroyBySaction", null, false, null, b => UnityEngine.Application.Quit(), false);
                    break;

                case ConnectionDestroyType.DuplicateLogin:
                    MonoSingleton<Session>.instance.isLoggedIn = false;
                    UI.ShowMessageBoxST("ConnectionLostDuplicateLogin", null, false, null, b => UnityEngine.Application.Quit(), false);
                    break;

                case ConnectionDestroyType.ServerMaintenance:
                    // During maintenance, accounts the config allows onto maintenance servers keep
                    // their session; every other account is logged out and shown a message that
                    // quits on close.
                    if (!MonoSingleton<Session>.instance.GetConfig().GetAllowedMaintenanceServerEnter(PhoneInterface.authProvider.localUser.GetAccountId()))
                    {
                        MonoSingleton<Session>.instance.isLoggedIn = false;
                        UI.ShowMessageBoxST("ConnectionLostServerMaintenance", null, false, null, b => UnityEngine.Application.Quit(), false);
                    }
                    break;
            }
        }
    }
}
