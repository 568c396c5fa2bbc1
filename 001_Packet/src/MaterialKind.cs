public enum MaterialKind
{
}
