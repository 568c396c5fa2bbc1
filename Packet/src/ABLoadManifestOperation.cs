// Fetches the manifest (every bundle with its CRC, dependencies and assets) and hands it to ABManager.
public class ABLoadManifestOperation : ABManager.ABOperation
{
	private bool done;

	public ABLoadManifestOperation(string url)
	{
		string json = null;
		// The first delegate blocks on the HTTP fetch; the second gets its exception, or null
		// after a successful fetch.
		ThreadedAction.StartCoroutine(() =>
		{
			json = ABManager.http.GetStringAsync(url).GetAwaiter().GetResult();
		}, error =>
		{
			if (error != null)
			{
				UnityEngine.Debug.LogError("asset bundle manifest " + url + ": " + error.Message);
			}
			else
			{
				ABManager.SetManifest(json);
			}
			// Set on failure too, so a failed fetch still ends the operation and the previous
			// manifest stays.
			done = true;
		});
	}

	public override bool isDone
	{
		get { return done; }
	}

	public override bool Update()
	{
		return !done;
	}
}
