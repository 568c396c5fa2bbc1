/// <summary>
/// Direction for moving between folders; Next is its only value.
/// </summary>
public enum FolderMoveDirection
{
	Next,
}
