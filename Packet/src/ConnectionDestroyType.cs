/// <summary>
/// The reasons a connection is ended: UserBan, DuplicateLogin and ServerMaintenance.
/// </summary>
public enum ConnectionDestroyType
{
	UserBan,
	DuplicateLogin,
	ServerMaintenance,
}
