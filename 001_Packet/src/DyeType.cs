public enum DyeType
{
	costume,
}
