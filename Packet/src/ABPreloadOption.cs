// How the batch downloads treat their bundles: Normal downloads them and reads them into memory to stay; DownloadOnly only fills the disk cache.
public enum ABPreloadOption
{
	/// <summary>
	/// Read when a batch is constructed; a later change affects only later batches.
	/// </summary>
	Normal,
	DownloadOnly,
}
