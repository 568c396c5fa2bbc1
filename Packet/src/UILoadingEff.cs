// The loading cover shown while a panel that uses it loads; while it is up there is no current panel.
public class UILoadingEff : MonoSingleton<UILoadingEff>
{
	private int coverCount;

	public void ShowLoadingCover()
	{
		this.coverCount++;
	}

	public void HideLoadingCover()
	{
		// Extra hides are ignored, so the count never goes below zero and a later show still
		// covers.
		if (this.coverCount > 0)
		{
			this.coverCount--;
		}
	}

	public bool IsLoadingCoverAcitive()
	{
		return this.coverCount > 0;
	}
}
