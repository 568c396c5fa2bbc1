/*
 * Holds string lookup tables and a day-of-week list, with no behavior.
 */
using System.Collections.Generic;

public class CEventST
{
    public Dictionary<string, string> events;
    public Dictionary<string, string> feverTypeDesc;

    public Dictionary<string, string> eventTokens;
    public List<string> dayOfWeek;
}
