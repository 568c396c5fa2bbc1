/// <summary>
/// Plain data holder for the messenger admin's id and picture.
/// </summary>
public class CMessengerDefinition {
    public string messengerAdminId;
    public string messengerAdminPic;
}
