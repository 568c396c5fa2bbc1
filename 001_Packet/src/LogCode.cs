public enum LogCode
{
}
