// Where the HTTP packets and asset bundles go, from the session's config.
public static class HttpServer
{
	private static Session session;

	/// <summary>
	/// Must run before any getter: until then session is null and every member here throws.
	/// </summary>
	public static void Init(Session session)
	{
		HttpServer.session = session;
	}

	public static string GetAssetBundleURL(string assetBundle)
	{
		return session.GetConfig().assetBundleUrl + assetBundle;
	}

	public static string GetApiURL(string packetName)
	{
		return session.GetConfig().apiUrl + "/" + packetName;
	}

	// the id the server gave at login; null before
	public static string sessionId
	{
		get { return session.sessionId; }
	}
}
