/*
 * Parses whitespace-separated tokens into booleans: "true" in any case or "1" is true, and any
 * other token is false.
 */
using System.Text.RegularExpressions;

namespace WellaVia.Utilities.DataLibs;

public class BoolLib
{
    public static bool[] GetBoolArray(string val)
    {
        List<bool> boolVals = new List<bool>();

        // Only a space triggers splitting, so "1\t1" is one token and gives a single false.
        if (val.Contains(' '))
        {
            // Leading or trailing whitespace leaves empty tokens that become false: " 1" gives
            // [false, true], and "1 true x" gives [true, true, false].
            string[] vals = Regex.Split(val, @"\s+", RegexOptions.IgnoreCase);

            foreach (string valStr in vals)
            {
                boolVals.Add(string.Equals(valStr.ToLower(), "true") || string.Equals(valStr.ToLower(), "1"));
            }
        }
        else
        {
            boolVals.Add(string.Equals(val.ToLower(), "true") || string.Equals(val.ToLower(), "1"));
        }

        return boolVals.ToArray();
    }
}
