/*
 * Lets PartInfo lists serve as hash keys: equality uses IsListEqual, and the hash folds element
 * hashes with multiplier 89.
 */
using System.Collections.Generic;

public class PartInfoEqualityComparer :IEqualityComparer<List<PartInfo>> {
    
    private const int _multiplier = 89;

    public bool Equals(List<PartInfo> x, List<PartInfo> y) {
        return x.IsListEqual(y);
    }

    public int GetHashCode(List<PartInfo> obj) {
        unchecked {
            int hash = obj.Count;
            foreach (PartInfo part in obj) {
                // Starts from the count: two elements with hashes a, b give (2·89 + a)·89 + b.
                hash = hash * _multiplier + (part == null ? 0 : part.GetHashCode());
            }
            return hash;
        }
    }
}
