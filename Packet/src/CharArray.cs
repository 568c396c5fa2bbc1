/// <summary>
/// 문자열 빈 곳 처리
/// </summary>
public static class CharArray
{
    /// <summary>
    /// Pads the string with spaces up to index, then writes value as one hex character, or a space
    /// for -1; only the first hex digit is kept, so 11 becomes 'b'.
    /// </summary>
    public static string Set(string str, int index, int value)
    {
        str = str ?? string.Empty;

        while (index >= str.Length)
        {
            str += ' ';
        }

        if (value == -1)
        {
            str = str.Replace(index, ' ');
        }
        else
        {
            str = str.Replace(index, value.ToString("x")[0]);
        }

        return str;
    }

    public static int Get(string str, int index)
    {
        if (str == null)
        {
            return -1;
        }
        if (index >= str.Length)
        {
            return -1;
        }
        if (str[index] == ' ')
        {
            return -1;
        }
        else
        {
            // Parses the single character as hex, so 'b' gives 11; a null string, a position past
            // the end or a space gives -1.
            return System.Convert.ToInt32(str[index].ToString(), 16);
        }
    }
}
