public enum FolderMoveDirection
{
	Next,
}
