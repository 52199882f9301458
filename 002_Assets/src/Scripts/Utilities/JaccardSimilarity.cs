/*
 * Scores two strings by their distinct characters as shared over total. For example, "abc" and
 * "bcd" give 2/4 = 0.5, and two empty strings give 0/0, which is NaN.
 */
using System.Collections.Generic;

public static class JaccardSimilarity
{
    public static float Calculate(string str1, string str2)
    {
        var set1 = new HashSet<char>(str1);
        var set2 = new HashSet<char>(str2);

        var intersection = new HashSet<char>(set1);
        intersection.IntersectWith(set2);

        var union = new HashSet<char>(set1);
        union.UnionWith(set2);

        return (float)intersection.Count / union.Count;
    }
}
