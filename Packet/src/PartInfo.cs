/*
 * Orders PartInfo by part, then by data; any instance sorts after null.
 */
using System;

public class PartInfo : IComparable
{
    public string part;
    public string data;

    public int CompareTo(object obj) {
        PartInfo compare = (PartInfo)obj;
        int result = 0;

        if (compare == null) return 1;
        
        result = part.CompareTo(compare.part);
        if (result == 0) {
            result = data.CompareTo(compare.data);
        }

        return result;
    }

}
