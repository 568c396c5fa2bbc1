/// <summary>
/// An enum with no named values, so any value is a cast int.
/// </summary>
public enum LogCode
{
}
