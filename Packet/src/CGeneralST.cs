using System.Collections.Generic;

// postfix 는 st key.

public class CGeneralST {
    /// <summary>
    /// Start story texts are keyed by string, and tips is a list of text entries.
    /// </summary>
    public Dictionary<string, string> startStory;
    public List<string> tips;
}
