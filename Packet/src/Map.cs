/*
 * A Dictionary keyed by strings, adding no members of its own.
 */
using System.Collections.Generic;

public class Map<T> : Dictionary<string, T>
{
}
